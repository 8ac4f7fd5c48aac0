// Stand-in for the phone that runs the app: the one main thread, the screen's output lines, and the
// device state (network, settings) that the Android stand-in classes read. The console program in
// stubs/AndroidDevice drives it.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace StandIn
{
    public static class Device
    {
        static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        public static Thread MainThread;
        public static bool NetworkOn = true;
        public static Android.App.Activity Activity;
        public static TextWriter Out = Console.Out;
        /// <summary>Runs after each main-thread item: the device shows what changed.</summary>
        public static Action AfterEachItem;
        public static readonly Dictionary<string, string> Settings = new Dictionary<string, string>();
        public static readonly List<Dialog> Dialogs = new List<Dialog>();
        public static readonly SortedDictionary<int, Android.App.Notification> Notifications = new SortedDictionary<int, Android.App.Notification>();

        public static void Print(string tag, string text)
        {
            lock (Out) { Out.WriteLine("[" + tag + "] " + (text ?? "").Replace("\r", " ").Replace("\n", " ")); Out.Flush(); }
        }

        public static void Post(Action action) => queue.Add(action);

        public static bool IsMainThread => Thread.CurrentThread == MainThread;

        /// <summary>Runs the main loop on the calling thread until Quit.</summary>
        public static void RunMainLoop()
        {
            MainThread = Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(new MainContext());
            foreach (var action in queue.GetConsumingEnumerable())
            {
                try { action(); }
                catch (Exception ex) { Print("error", ex.GetType().Name + ": " + ex.Message); }
                try { AfterEachItem?.Invoke(); }
                catch (Exception ex) { Print("error", ex.GetType().Name + ": " + ex.Message); }
                if (stopped) return;
            }
        }

        /// <summary>Ends the main loop after what is queued before it.</summary>
        public static void Quit() => queue.Add(() => stopped = true);
        static volatile bool stopped;

        public static string Setting(string key, string fallback) => Settings.TryGetValue(key, out var v) ? v : fallback;

        sealed class MainContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => queue.Add(() => d(state));
            public override void Send(SendOrPostCallback d, object state)
            {
                if (IsMainThread) d(state);
                else { var done = new ManualResetEventSlim(); queue.Add(() => { try { d(state); } finally { done.Set(); } }); done.Wait(); }
            }
            public override SynchronizationContext CreateCopy() => this;
        }
    }

    /// <summary>A dialog or sheet on the screen, answered by one of its buttons.</summary>
    public class Dialog
    {
        public string Text;
        public List<KeyValuePair<string, Action>> Buttons = new List<KeyValuePair<string, Action>>();

        public void Show(string tag)
        {
            Device.Dialogs.Add(this);
            var names = new List<string>();
            foreach (var b in Buttons) names.Add(b.Key);
            Device.Print(tag, Text + " {" + string.Join(" | ", names) + "}");
        }

        public bool Answer(string button)
        {
            foreach (var b in Buttons)
            {
                if (b.Key == button) { Device.Dialogs.Remove(this); b.Value?.Invoke(); return true; }
            }
            return false;
        }
    }
}
