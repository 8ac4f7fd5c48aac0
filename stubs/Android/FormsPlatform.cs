// Stand-in for Xamarin.Forms.Platform.Android and the Android part of Xamarin.Essentials: Forms.Init
// with its platform services, LoadApplication, the modal stack, alerts and action sheets, and
// renderers made for the elements of the page that is shown.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        // As in Forms: handler is the element's type, target the renderer's.
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { HandlerType = handler; TargetType = target; }
        public Type HandlerType { get; }
        public Type TargetType { get; }
    }

    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            if (IsInitialized) return;
            Device.PlatformServices = new Platform.Android.AndroidPlatformServices();
            // The idiom is always Phone in this stub, whereas Forms on Android picks it from the
            // device, for example Tablet on a wide screen.
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, Platform.Android.SystemResources>();
            IsInitialized = true;
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public interface IVisualElementRenderer
    {
        VisualElement Element { get; }
        void SetElement(VisualElement element);
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement) { OldElement = oldElement; NewElement = newElement; }
        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public abstract class ViewRenderer<TView, TNativeView> : global::Android.Views.View, IVisualElementRenderer
        where TView : View where TNativeView : global::Android.Views.View
    {
        protected ViewRenderer(Context context) : base(context) { }
        public TView Element { get; private set; }
        public TNativeView Control { get; private set; }
        VisualElement IVisualElementRenderer.Element => Element;

        public void SetElement(VisualElement element)
        {
            var old = Element;
            Element = (TView)element;
            OnElementChanged(new ElementChangedEventArgs<TView>(old, Element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TView> e) { }
        protected void SetNativeControl(TNativeView control) { Control = control; }
    }

    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        Application application;
        Page shown;

        protected void LoadApplication(Application application)
        {
            this.application = application;
            Application.Current = application;
            application.NavigationProxy.Inner = new ModalNavigation();
            // Alerts and action sheets become StandIn dialogs written to the device's output and
            // answered through Dialog.Answer, not Android dialogs on the screen.
            MessagingCenter.Subscribe<Page, AlertArguments>(this, "Xamarin.SendAlert", (page, args) =>
            {
                var dialog = new StandIn.Dialog { Text = args.Title + " " + args.Message };
                if (args.Accept != null) dialog.Buttons.Add(new KeyValuePair<string, Action>(args.Accept, () => args.SetResult(true)));
                dialog.Buttons.Add(new KeyValuePair<string, Action>(args.Cancel, () => args.SetResult(false)));
                dialog.Show("alert");
            });
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, "Xamarin.ShowActionSheet", (page, args) =>
            {
                var dialog = new StandIn.Dialog { Text = args.Title };
                foreach (var b in new[] { args.Destruction }.Concat(args.Buttons).Concat(new[] { args.Cancel }).Where(b => b != null))
                    dialog.Buttons.Add(new KeyValuePair<string, Action>(b, () => args.SetResult(b)));
                dialog.Show("sheet");
            });
            StandIn.Device.AfterEachItem = ShowTopPage;
            application.SendStart();
        }

        /// <summary>The page on the screen: the top modal page, else the main page, inside any NavigationPage.</summary>
        public Page TopPage
        {
            get
            {
                var modal = application?.NavigationProxy.ModalStack;
                Page page = modal != null && modal.Count > 0 ? modal[modal.Count - 1] : application?.MainPage;
                while (page is NavigationPage nav && nav.CurrentPage != null) page = nav.CurrentPage;
                return page;
            }
        }

        /// <summary>Gives the shown page its renderers and platform, and its appearing.</summary>
        void ShowTopPage()
        {
            var top = TopPage;
            if (top == null) return;
            for (Element e = top; e != null; e = e.Parent) if (e is VisualElement v) v.IsPlatformEnabled = true;
            Renderers.Attach(top, this);
            if (top == shown) return;
            shown?.SendDisappearing();
            shown = top;
            StandIn.Device.Print("page", top.Title ?? top.GetType().Name);
            top.SendAppearing();
        }

        class ModalNavigation : INavigation
        {
            readonly List<Page> modal = new List<Page>();
            public IReadOnlyList<Page> ModalStack => modal;
            public IReadOnlyList<Page> NavigationStack => new List<Page>();
            public Task PushModalAsync(Page page) => PushModalAsync(page, true);
            public Task PushModalAsync(Page page, bool animated) { modal.Add(page); return Task.CompletedTask; }
            public Task<Page> PopModalAsync() => PopModalAsync(true);
            public Task<Page> PopModalAsync(bool animated)
            {
                var page = modal.Last();
                modal.RemoveAt(modal.Count - 1);
                return Task.FromResult(page);
            }
            public void InsertPageBefore(Page page, Page before) => throw new NotSupportedException();
            public Task<Page> PopAsync() => throw new NotSupportedException();
            public Task<Page> PopAsync(bool animated) => throw new NotSupportedException();
            public Task PopToRootAsync() => throw new NotSupportedException();
            public Task PopToRootAsync(bool animated) => throw new NotSupportedException();
            public Task PushAsync(Page page) => throw new NotSupportedException();
            public Task PushAsync(Page page, bool animated) => throw new NotSupportedException();
            public void RemovePage(Page page) => throw new NotSupportedException();
        }
    }

    /// <summary>The renderers registered with [assembly: ExportRenderer], one made for each element.</summary>
    public static class Renderers
    {
        static readonly Dictionary<Element, IVisualElementRenderer> made = new Dictionary<Element, IVisualElementRenderer>();
        static Dictionary<Type, Type> registered;

        public static IVisualElementRenderer Get(Element element) => made.TryGetValue(element, out var r) ? r : null;

        public static void Attach(Element element, Context context)
        {
            registered ??= AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic)
                .SelectMany(a => a.GetCustomAttributes<ExportRendererAttribute>())
                .ToDictionary(a => a.HandlerType, a => a.TargetType);
            if (element is VisualElement visual && !made.ContainsKey(element))
            {
                for (var t = element.GetType(); t != null; t = t.BaseType)
                {
                    if (registered.TryGetValue(t, out var handler))
                    {
                        var renderer = (IVisualElementRenderer)Activator.CreateInstance(handler, context);
                        made[element] = renderer;
                        renderer.SetElement(visual);
                        break;
                    }
                }
            }
            foreach (var child in element.LogicalChildren.ToList()) Attach(child, context);
        }
    }

    class SystemResources : ISystemResourcesProvider
    {
        /// <summary>
        /// The dictionary is empty in this stub, so the Device.Styles keys find nothing, unlike
        /// Forms on Android, which fills them with platform styles.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    class NullTicker : Ticker
    {
        /// <summary>
        /// The timer is never started, so Ticker-driven animations never advance in this stub,
        /// unlike Forms on Android, which drives its ticker from the display's frames.
        /// </summary>
        protected override void EnableTimer() { }
        protected override void DisableTimer() { }
    }

    class AndroidPlatformServices : IPlatformServices
    {
        static readonly HashSet<Timer> timers = new HashSet<Timer>();
        public bool IsInvokeRequired => !StandIn.Device.IsMainThread;
        /// <summary>
        /// The theme is fixed at Light in this stub, whereas Forms on Android reads it from the
        /// device's night-mode setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        public string RuntimePlatform => Device.Android;
        public void BeginInvokeOnMainThread(Action action) => StandIn.Device.Post(action);
        public Ticker CreateTicker() => new NullTicker();
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string input) => GetMD5Hash(input);
        public string GetMD5Hash(string input) => BitConverter.ToString(MD5.HashData(Encoding.UTF8.GetBytes(input))).Replace("-", "").ToLower();
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) =>
            size switch { NamedSize.Micro => 10, NamedSize.Small => 14, NamedSize.Medium => 17, NamedSize.Large => 22, _ => 14 };
        public Color GetNamedColor(string name) => Color.Default;
        public async Task<System.IO.Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => await new HttpClient().GetStreamAsync(uri, cancellationToken);
        /// <summary>
        /// This stub throws, unlike Forms on Android, which returns a store in the app's files
        /// folder.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
        public void OpenUriAction(Uri uri) => StandIn.Device.Print("intent", "android.intent.action.VIEW " + uri);
        public void QuitApplication() => StandIn.Device.Quit();
        /// <summary>
        /// Every element measures as 100 by 40 whatever the constraints, unlike Forms on Android,
        /// which measures the native view.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(100, 40));

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => StandIn.Device.Post(() =>
            {
                bool again = false;
                try { again = callback(); }
                finally
                {
                    if (again) timer.Change(interval, Timeout.InfiniteTimeSpan);
                    else lock (timers) { timers.Remove(timer); timer.Dispose(); }
                }
            }));
            lock (timers) timers.Add(timer);
            timer.Change(interval, Timeout.InfiniteTimeSpan);
        }
    }
}

namespace Xamarin.Essentials
{
    public static class Platform
    {
        /// <summary>
        /// Both methods do nothing in this stub, whereas Xamarin.Essentials keeps the activity and
        /// passes permission results to pending permission requests.
        /// </summary>
        public static void Init(global::Android.App.Activity activity, Bundle bundle) { }
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, global::Android.Content.PM.Permission[] grantResults) { }
    }
}
