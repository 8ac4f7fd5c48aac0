// Stand-in for the Android system (Android.App, Android.Content, Android.OS): contexts, activities,
// services found by intent filter, pending intents, the repeating alarm, notifications, dialogs,
// toasts and shared preferences. Only the members that the app calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.Content;
using Android.OS;
using StandIn;

namespace Android.Content
{
    public enum FileCreationMode { Private = 0 }

    public class ComponentName : Java.Lang.Object
    {
        public ComponentName(string packageName, string className) { PackageName = packageName; ClassName = className; }
        public string PackageName { get; }
        public string ClassName { get; }
    }

    public class ContentResolver : Java.Lang.Object { }

    public class DialogClickEventArgs : EventArgs { }

    public class Intent : Java.Lang.Object
    {
        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(Context packageContext, Type type) { ComponentType = type; }
        public string Action { get; private set; }
        public string Package { get; private set; }
        public Android.Net.Uri Data { get; private set; }
        public Bundle Extras { get; private set; }
        /// <summary>The class an explicit intent names.</summary>
        public Type ComponentType { get; }
        public Intent SetAction(string action) { Action = action; return this; }
        public Intent SetPackage(string packageName) { Package = packageName; return this; }
        public Intent SetData(Android.Net.Uri data) { Data = data; return this; }
        public Intent PutExtras(Bundle extras) { Extras = extras; return this; }
        readonly Dictionary<string, bool> flags = new Dictionary<string, bool>();
        public Intent PutExtra(string name, bool value) { flags[name] = value; return this; }
        public bool GetBooleanExtra(string name, bool defaultValue) => flags.TryGetValue(name, out var v) ? v : defaultValue;
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);
        bool Commit();
    }

    public interface ISharedPreferences
    {
        string GetString(string key, string defValue);
        ISharedPreferencesEditor Edit();
    }

    /// <summary>Preferences kept as key=value lines in HOME/shared_prefs/NAME.</summary>
    class SharedPreferences : ISharedPreferences, ISharedPreferencesEditor
    {
        static readonly object fileLock = new object();
        readonly string path;
        readonly Dictionary<string, string> edits = new Dictionary<string, string>();
        public SharedPreferences(string name)
        {
            path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "shared_prefs", name);
        }
        Dictionary<string, string> Read()
        {
            var values = new Dictionary<string, string>();
            if (File.Exists(path))
                foreach (var line in File.ReadAllLines(path))
                {
                    int eq = line.IndexOf('=');
                    if (eq > 0) values[line.Substring(0, eq)] = Uri.UnescapeDataString(line.Substring(eq + 1));
                }
            return values;
        }
        public string GetString(string key, string defValue) { lock (fileLock) return Read().TryGetValue(key, out var v) ? v : defValue; }
        public ISharedPreferencesEditor Edit() => new SharedPreferences(Path.GetFileName(path));
        public ISharedPreferencesEditor PutString(string key, string value) { edits[key] = value; return this; }
        public bool Commit()
        {
            lock (fileLock)
            {
                var values = Read();
                foreach (var e in edits) values[e.Key] = e.Value;
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllLines(path, values.Select(v => v.Key + "=" + Uri.EscapeDataString(v.Value ?? "")));
            }
            // Always returns true, while Android's Commit returns false when the write fails.
            return true;
        }
    }

    public class Context : Java.Lang.Object
    {
        public const string ActivityService = "activity";
        public const string AlarmService = "alarm";
        public const string NotificationService = "notification";
        public const string AudioService = "audio";
        public const string VibratorService = "vibrator";
        public const string ConnectivityService = "connectivity";
        public const string TelephonyService = "phone";

        static readonly Dictionary<Type, Android.App.Service> running = new Dictionary<Type, Android.App.Service>();
        static int startId;

        public string PackageName => StandIn.Device.Setting("package", "com.valtazo.app");
        public ContentResolver ContentResolver { get; } = new ContentResolver();

        public Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case ActivityService: return new Android.App.ActivityManager(running);
                case AlarmService: return Android.App.AlarmManager.Instance;
                case NotificationService: return new Android.App.NotificationManager();
                case AudioService: return new Android.Media.AudioManager();
                case VibratorService: return new Vibrator();
                case ConnectivityService: return new Android.Net.ConnectivityManager();
                case TelephonyService: return new Android.Telephony.TelephonyManager();
            }
            return null;
        }

        public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => new SharedPreferences(name);

        /// <summary>Finds the app's [Service] class by the intent's class or action, and starts it.</summary>
        public ComponentName StartService(Intent service) => Start(service, false);

        /// <summary>From API 26 the started service must call StartForeground within 5 s, or the app is stopped.</summary>
        public ComponentName StartForegroundService(Intent service) => Start(service, (int)Build.VERSION.SdkInt >= 26);

        ComponentName Start(Intent service, bool foreground)
        {
            Type type = service.ComponentType ?? AppTypes().FirstOrDefault(t =>
                t.GetCustomAttributes<Android.App.IntentFilterAttribute>().Any(f => f.Actions.Contains(service.Action)));
            if (type == null || type.GetCustomAttribute<Android.App.ServiceAttribute>() == null) return null;
            Android.App.Service instance;
            lock (running)
            {
                if (!running.TryGetValue(type, out instance))
                {
                    instance = (Android.App.Service)Activator.CreateInstance(type);
                    running[type] = instance;
                    instance.OnCreate();
                }
            }
            StandIn.Device.Print("service", "start " + Android.App.Service.JavaName(type));
            if (foreground) instance.RequireForeground();
            // Called synchronously inside StartService on the caller's thread, while Android
            // delivers onStartCommand later on the main thread.
            instance.OnStartCommand(service, 0, Interlocked.Increment(ref startId));
            return new ComponentName(PackageName, Android.App.Service.JavaName(type));
        }

        /// <summary>The system destroys a running service (as it does when memory runs low).</summary>
        public static void DestroyService(string javaName)
        {
            Android.App.Service service;
            lock (running) service = running.Values.FirstOrDefault(s => Android.App.Service.JavaName(s.GetType()) == javaName);
            if (service == null) StandIn.Device.Print("error", "no running service " + javaName);
            else service.StopSelf();
        }

        internal static void Stopped(Android.App.Service service)
        {
            lock (running) running.Remove(service.GetType());
            StandIn.Device.Print("service", "stop " + Android.App.Service.JavaName(service.GetType()));
        }

        public static IEnumerable<Type> AppTypes() =>
            AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).SelectMany(a =>
            {
                try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
            });
    }

    public class ContextWrapper : Context { }
}

namespace Android.OS
{
    public enum BuildVersionCodes { O = 26, P = 28, Q = 29 }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// Taken from a setting that defaults to 29, not from a device.
            /// </summary>
            public static BuildVersionCodes SdkInt => (BuildVersionCodes)int.Parse(StandIn.Device.Setting("sdk", "29"));
        }
    }

    public class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, string> values = new Dictionary<string, string>();
        public void PutString(string key, string value) => values[key] = value;
        public string GetString(string key) => values.TryGetValue(key, out var v) ? v : null;
    }

    public interface IBinder { }

    public class VibrationEffect : Java.Lang.Object
    {
        public const int DefaultAmplitude = -1;
        public long Milliseconds { get; private set; }
        /// <summary>
        /// The amplitude is ignored; only the duration is kept.
        /// </summary>
        public static VibrationEffect CreateOneShot(long milliseconds, int amplitude) => new VibrationEffect { Milliseconds = milliseconds };
    }

    public class Vibrator : Java.Lang.Object
    {
        /// <summary>
        /// Always true, while on Android it depends on the hardware.
        /// </summary>
        public bool HasVibrator => true;
        public void Vibrate(VibrationEffect effect) => StandIn.Device.Print("vibrate", effect.Milliseconds + " ms");
    }
}

namespace Android.App
{
    public enum StartCommandResult { NotSticky = 2, Sticky = 1 }
    [Flags] public enum StartCommandFlags { Redelivery = 1, Retry = 2 }
    [Flags] public enum PendingIntentFlags { CancelCurrent = 0x10000000, UpdateCurrent = 0x08000000 }
    public enum AlarmType { Rtc = 1, RtcWakeup = 0 }
    public enum NotificationImportance { Default = 3, High = 4 }
    [Flags] public enum NotificationFlags { AutoCancel = 16 }
    [Flags] public enum NotificationDefaults { Sound = 1, Vibrate = 2, Lights = 4, All = -1 }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public Android.Content.PM.LaunchMode LaunchMode { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public string Name { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
    }

    public class Application : ContextWrapper
    {
        public static Context Context { get; } = new Application();
    }

    public class Activity : ContextWrapper
    {
        public Android.Views.Window Window { get; } = new Android.Views.Window();
        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnNewIntent(Intent intent) { }
        protected virtual void OnDestroy() { }
        public void RunOnUiThread(Action action) => StandIn.Device.Post(action);
        public virtual bool OnKeyDown([Android.Runtime.GeneratedEnum] Android.Views.Keycode keyCode, Android.Views.KeyEvent e) => false;
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [Android.Runtime.GeneratedEnum] Android.Content.PM.Permission[] grantResults) { }
        /// <summary>
        /// Only prints the action and data; no activity is started.
        /// </summary>
        public void StartActivity(Intent intent) => StandIn.Device.Print("intent", intent.Action + " " + intent.Data);

        /// <summary>The system's start of the activity (Android's performCreate).</summary>
        public void PerformCreate(Bundle savedInstanceState) { StandIn.Device.Activity = this; OnCreate(savedInstanceState); }
        public void PerformNewIntent(Intent intent) => OnNewIntent(intent);
    }

    public abstract class Service : ContextWrapper
    {
        public virtual void OnCreate() { }
        public abstract Android.OS.IBinder OnBind(Intent intent);
        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;
        public virtual void OnDestroy() { }
        /// <summary>
        /// Removes the service and calls OnDestroy at once, while Android destroys a stopped
        /// service later on its main thread.
        /// </summary>
        public void StopSelf() { Context.Stopped(this); OnDestroy(); }
        bool foreground;
        Timer deadline;
        public void StartForeground(int id, Notification notification)
        {
            foreground = true;
            StandIn.Device.Print("service", "foreground " + JavaName(GetType()) + " " + notification.Title + " | " + notification.Text);
        }
        internal void RequireForeground() => deadline = new Timer(_ =>
        {
            if (foreground) return;
            StandIn.Device.Print("error", "RemoteServiceException: Context.startForegroundService() did not then call Service.startForeground()");
            StandIn.Device.Quit();
        }, null, 5000, Timeout.Infinite);
        public static string JavaName(Type type) => type.GetCustomAttribute<ServiceAttribute>()?.Name ?? type.FullName;
    }

    public abstract class IntentService : Service
    {
        protected abstract void OnHandleIntent(Intent intent);
        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            // Each intent gets its own thread and may run at the same time as others, and
            // OnDestroy is never called. Android's IntentService handles intents one by one on a
            // single worker thread and destroys the service when the queue is empty.
            new Thread(() =>
            {
                try { OnHandleIntent(intent); }
                catch (Exception ex) { StandIn.Device.Print("error", ex.GetType().Name + ": " + ex.Message); }
                Context.Stopped(this);
            }) { IsBackground = true }.Start();
            return StartCommandResult.NotSticky;
        }
    }

    public class ActivityManager : Java.Lang.Object
    {
        readonly Dictionary<Type, Service> running;
        internal ActivityManager(Dictionary<Type, Service> running) { this.running = running; }

        public class RunningServiceInfo : Java.Lang.Object
        {
            public ComponentName Service { get; internal set; }
        }

        public IList<RunningServiceInfo> GetRunningServices(int maxNum)
        {
            lock (running)
                return running.Keys.Take(maxNum).Select(t => new RunningServiceInfo { Service = new ComponentName(Application.Context.PackageName, Service.JavaName(t)) }).ToList();
        }
    }

    public class PendingIntent : Java.Lang.Object
    {
        Context context; Intent intent; bool activity;
        /// <summary>
        /// The request code and flags are ignored and every call gives a new object, while Android
        /// returns the same token for an equal intent and request code, and the flags change it.
        /// </summary>
        public static PendingIntent GetService(Context context, int requestCode, Intent intent, PendingIntentFlags flags) =>
            new PendingIntent { context = context, intent = intent };
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) =>
            new PendingIntent { context = context, intent = intent, activity = true };
        internal Intent Intent => intent;

        /// <summary>Starts the service, or hands the intent to the running single-task activity.</summary>
        public void Send()
        {
            if (!activity) context.StartService(intent);
            else if (StandIn.Device.Activity != null) StandIn.Device.Activity.PerformNewIntent(intent);
        }
    }

    public class AlarmManager : Java.Lang.Object
    {
        internal static readonly AlarmManager Instance = new AlarmManager();
        readonly Dictionary<string, Timer> alarms = new Dictionary<string, Timer>();

        /// <summary>
        /// The alarm type is ignored and timing is exact, while Android has treated repeating
        /// alarms as inexact since API 19. An alarm replaces an earlier one by the intent's action
        /// or class, not by Android's PendingIntent equality.
        /// </summary>
        public void SetRepeating(AlarmType type, long triggerAtMillis, long intervalMillis, PendingIntent operation)
        {
            long due = Math.Max(0, triggerAtMillis - DateTimeOffset.Now.ToUnixTimeMilliseconds());
            var timer = new Timer(_ => StandIn.Device.Post(operation.Send), null, due, intervalMillis);
            lock (alarms)
            {
                string key = operation.Intent.Action ?? operation.Intent.ComponentType?.FullName ?? "";
                if (alarms.TryGetValue(key, out var old)) old.Dispose();
                alarms[key] = timer;
            }
        }
    }

    public class NotificationChannel : Java.Lang.Object
    {
        /// <summary>
        /// The name and importance are ignored.
        /// </summary>
        public NotificationChannel(string id, string name, NotificationImportance importance) { Id = id; }
        public string Id { get; }
        public string Description { get; set; }
    }

    public class Notification : Java.Lang.Object
    {
        public NotificationFlags Flags;
        public NotificationDefaults Defaults;
        public string Title, Text, Ticker;
        public PendingIntent ContentIntent;
    }

    public class NotificationManager : Java.Lang.Object
    {
        /// <summary>
        /// Channels are not kept, so a notification is recorded even if its channel was never
        /// created, unlike Android 8 and later, which does not show such a notification.
        /// </summary>
        public void CreateNotificationChannel(NotificationChannel channel) { }
        public void Notify(int id, Notification notification)
        {
            lock (StandIn.Device.Notifications) StandIn.Device.Notifications[id] = notification;
            StandIn.Device.Print("notification " + id, notification.Title + " | " + notification.Text);
        }
    }

    public class AlertDialog : Java.Lang.Object
    {
        public class Builder : Java.Lang.Object
        {
            readonly Dialog dialog = new Dialog();
            string title, message;
            /// <summary>
            /// The context is ignored, and both button kinds go into one list in the order they are
            /// added.
            /// </summary>
            public Builder(Context context) { }
            public Builder SetTitle(string title) { this.title = title; return this; }
            public Builder SetMessage(string message) { this.message = message; return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => Add(text, handler);
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => Add(text, handler);
            Builder Add(string text, EventHandler<DialogClickEventArgs> handler)
            {
                dialog.Buttons.Add(new KeyValuePair<string, Action>(text, () => handler?.Invoke(this, new DialogClickEventArgs())));
                return this;
            }
            public AlertDialog Show()
            {
                dialog.Text = title + " " + message;
                dialog.Show("alert");
                return new AlertDialog();
            }
        }
    }
}

namespace Android.Content.PM
{
    public enum LaunchMode { Multiple = 0, SingleTop = 1, SingleTask = 2, SingleInstance = 3 }
    [Flags] public enum ConfigChanges { Orientation = 128, ScreenSize = 1024 }
    public enum Permission { Denied = -1, Granted = 0 }
}

namespace Android.Widget
{
    public enum ToastLength { Short = 0, Long = 1 }

    public class Toast : Java.Lang.Object
    {
        string text;
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast { text = text };
        /// <summary>
        /// Gravity is ignored.
        /// </summary>
        public void SetGravity(Android.Views.GravityFlags gravity, int xOffset, int yOffset) { }
        public void Show() => StandIn.Device.Print("toast", text);
    }
}

namespace Android.Views
{
    public enum Keycode { Back = 4 }
    public enum KeyEventActions { Down = 0, Up = 1 }
    [Flags] public enum GravityFlags { Center = 17 }
    public enum LayoutInDisplayCutoutMode { Default = 0, ShortEdges = 1, Never = 2 }

    public class KeyEvent : Java.Lang.Object
    {
        public KeyEvent(KeyEventActions action, Keycode code) { Action = action; KeyCode = code; }
        public KeyEventActions Action { get; }
        public Keycode KeyCode { get; }
    }

    public class WindowManagerLayoutParams : Java.Lang.Object
    {
        public LayoutInDisplayCutoutMode LayoutInDisplayCutoutMode { get; set; }
    }

    public class Window : Java.Lang.Object
    {
        public WindowManagerLayoutParams Attributes { get; } = new WindowManagerLayoutParams();
    }

    public class View : Java.Lang.Object
    {
        public View(Context context) { Context = context; }
        public Context Context { get; }
    }
}

namespace Android.Media
{
    public enum Stream { Music = 3 }

    public class AudioAttributes : Java.Lang.Object
    {
        public class Builder : Java.Lang.Object
        {
            public Builder SetLegacyStreamType(Stream streamType) => this;
            public AudioAttributes Build() => new AudioAttributes();
        }
    }

    public class SoundPool : Java.Lang.Object
    {
        readonly List<int> sounds = new List<int>();
        public class Builder : Java.Lang.Object
        {
            public Builder SetMaxStreams(int maxStreams) => this;
            public Builder SetAudioAttributes(AudioAttributes attributes) => this;
            public SoundPool Build() => new SoundPool();
        }
        /// <summary>
        /// Sound ids are 1-based positions in the load order.
        /// </summary>
        public int Load(Context context, int resId, int priority) { sounds.Add(resId); return sounds.Count; }
        /// <summary>
        /// Always returns 1. A sound id that was never loaded throws here, while Android's play
        /// returns 0.
        /// </summary>
        public int Play(int soundID, float leftVolume, float rightVolume, int priority, int loop, float rate)
        {
            StandIn.Device.Print("sound", "resource 0x" + sounds[soundID - 1].ToString("x") + " volume " + leftVolume.ToString("0.00"));
            return 1;
        }
    }

    public class AudioManager : Java.Lang.Object
    {
        public int GetStreamVolume(Stream streamType) => int.Parse(StandIn.Device.Setting("volume", "10"));
        /// <summary>
        /// A fixed 15, while on Android the maximum depends on the device.
        /// </summary>
        public int GetStreamMaxVolume(Stream streamType) => 15;
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        string text;
        public static Uri Parse(string uriString) => new Uri { text = uriString };
        public override string ToString() => text;
    }

    public class NetworkInfo : Java.Lang.Object
    {
        public bool IsConnected => StandIn.Device.NetworkOn;
    }

    public class ConnectivityManager : Java.Lang.Object
    {
        public NetworkInfo ActiveNetworkInfo => StandIn.Device.NetworkOn ? new NetworkInfo() : null;
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public static class Secure
        {
            public const string AndroidId = "android_id";
            public static string GetString(ContentResolver resolver, string name) => StandIn.Device.Setting(name, null);
        }
    }
}

namespace Android.Telephony
{
    public class TelephonyManager : Java.Lang.Object
    {
        /// <summary>
        /// Never throws, unlike Android, which throws SecurityException when the phone-state
        /// permission is missing; an unset value gives "".
        /// </summary>
        public string Line1Number => StandIn.Device.Setting("line1number", "");
    }
}

namespace Android.Graphics
{
    public class Bitmap : Java.Lang.Object { }
}

namespace Android.Support.V4.App
{
    public class NotificationCompat
    {
        public class Builder : Java.Lang.Object
        {
            readonly Android.App.Notification n = new Android.App.Notification();
            public Builder(Context context, string channelId) { }
            public Builder SetSmallIcon(int icon) => this;
            public Builder SetTicker(string tickerText) { n.Ticker = tickerText; return this; }
            public Builder SetContentTitle(string title) { n.Title = title; return this; }
            public Builder SetContentText(string text) { n.Text = text; return this; }
            public Builder SetContentIntent(Android.App.PendingIntent intent) { n.ContentIntent = intent; return this; }
            /// <summary>
            /// The number is ignored.
            /// </summary>
            public Builder SetNumber(int number) => this;
            /// <summary>
            /// Each call returns the same Notification, so setters called after Build change
            /// notifications that were already built; Android builds a new one each time.
            /// </summary>
            public Android.App.Notification Build() => n;
        }
    }
}
