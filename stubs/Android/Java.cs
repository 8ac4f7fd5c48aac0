// Stand-in for the Java bridge of Mono.Android (Java.Lang, Java.IO, Java.Interop): only what the app calls.
using System;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        /// <summary>
        /// Dispose does nothing in this stub, unlike Mono.Android, where it releases the handle to
        /// the object's Java peer.
        /// </summary>
        public virtual void Dispose() { }
    }

    public class String : Object
    {
        readonly string value;
        public String(string value) { this.value = value; }
        public override string ToString() => value;
    }

    public class SecurityException : System.Exception { }

    public class Thread : Object
    {
        System.Threading.Thread thread;
        public virtual void Run() { }
        public void Start()
        {
            thread = new System.Threading.Thread(Run) { IsBackground = true };
            thread.Start();
        }
        public static void Sleep(long millis) => System.Threading.Thread.Sleep(TimeSpan.FromMilliseconds(millis));
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object { }
}

namespace Java.Interop
{
    [AttributeUsage(AttributeTargets.Method)]
    public class ExportAttribute : Attribute { }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public class GeneratedEnumAttribute : Attribute { }
}
