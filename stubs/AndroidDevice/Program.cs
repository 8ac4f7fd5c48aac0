// Stand-in for the phone: starts the app's MainLauncher activity, prints what the phone shows on
// tagged lines and takes the user's actions from standard input, one a line:
// screen, tap TEXT, go URL, answer TEXT, back, notification ID, sleep, resume,
// network on|off, destroy SERVICE, wait SECONDS, quit.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using Android.App;
using Android.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using StandInDevice = StandIn.Device;

class Program
{
    static FormsAppCompatActivity activity;
    static IWebProxy online;

    static int Main()
    {
        string settings = Path.Combine(AppContext.BaseDirectory, "device.settings");
        foreach (var line in File.ReadAllLines(settings).Where(l => l.Contains('=') && !l.StartsWith("#")))
            StandInDevice.Settings[line.Substring(0, line.IndexOf('='))] = line.Substring(line.IndexOf('=') + 1);
        // The app's own folder (Environment.SpecialFolder.Personal) is HOME/Documents.
        Directory.CreateDirectory(Path.Combine(Environment.GetEnvironmentVariable("HOME") ?? ".", "Documents"));
        Assembly.Load("ValtaZo.Droid");
        Type main = Android.Content.Context.AppTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
        StandInDevice.Post(() =>
        {
            activity = (FormsAppCompatActivity)Activator.CreateInstance(main);
            activity.PerformCreate(null);
        });
        new Thread(ReadActions) { IsBackground = true }.Start();
        StandInDevice.RunMainLoop();
        return 0;
    }

    static void ReadActions()
    {
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line == "" || line.StartsWith("#")) continue;
            string verb = line.Split(' ')[0], arg = line.Substring(verb.Length).Trim();
            if (verb == "wait") { Thread.Sleep(TimeSpan.FromSeconds(double.Parse(arg))); continue; }
            if (verb == "quit") break;
            StandInDevice.Post(() => Act(verb, arg));
        }
        StandInDevice.Quit();
    }

    static void Act(string verb, string arg)
    {
        switch (verb)
        {
            case "screen": Screen(activity.TopPage); break;
            case "tap": Tap(arg); break;
            case "go": FrontWebView()?.UserNavigate(arg); break;
            case "answer":
                var dialog = StandInDevice.Dialogs.LastOrDefault(d => d.Buttons.Any(b => b.Key == arg))
                    ?? StandInDevice.Dialogs.LastOrDefault(d => d.Buttons.Any(b => b.Key?.StartsWith(arg) == true));
                if (dialog == null) StandInDevice.Print("error", "no dialog with " + arg);
                else dialog.Answer(dialog.Buttons.Select(b => b.Key).FirstOrDefault(k => k == arg) ?? dialog.Buttons.First(b => b.Key?.StartsWith(arg) == true).Key);
                break;
            case "back": activity.OnKeyDown(Keycode.Back, new KeyEvent(KeyEventActions.Down, Keycode.Back)); break;
            case "notification":
                Notification n;
                lock (StandInDevice.Notifications)
                {
                    if (!StandInDevice.Notifications.TryGetValue(int.Parse(arg), out n)) { StandInDevice.Print("error", "no notification " + arg); return; }
                    if (n.Flags.HasFlag(NotificationFlags.AutoCancel)) StandInDevice.Notifications.Remove(int.Parse(arg));
                }
                n.ContentIntent.Send();
                break;
            case "destroy": Android.Content.Context.DestroyService(arg); break;
            case "sleep": Xamarin.Forms.Application.Current.SendSleep(); break;
            case "resume": Xamarin.Forms.Application.Current.SendResume(); break;
            case "network":
                // Off: the app's own HTTP requests go to a port where nothing answers.
                StandInDevice.NetworkOn = arg == "on";
                online ??= WebRequest.DefaultWebProxy;
                // A phone with its network off has no connection at all, but here only the
                // NetworkOn flag is set and WebRequest's default proxy is pointed at port 9 on the
                // local host.
                WebRequest.DefaultWebProxy = StandInDevice.NetworkOn ? online : new WebProxy("http://127.0.0.1:9");
                StandInDevice.Print("network", arg);
                break;
            default: StandInDevice.Print("error", "unknown action " + verb); break;
        }
    }

    static System.Collections.Generic.IEnumerable<Element> ShownElements(Element e)
    {
        if (e is VisualElement v && !v.IsVisible) yield break;
        yield return e;
        foreach (var child in e.LogicalChildren.ToList())
            foreach (var d in ShownElements(child)) yield return d;
    }

    static Android.Webkit.WebView FrontWebView() =>
        ShownElements(activity.TopPage).Select(e => Renderers.Get(e)).OfType<ViewRenderer<ValtaZo.MyWebBrowser, Android.Webkit.WebView>>().LastOrDefault()?.Control;

    static void Screen(Page page)
    {
        StandInDevice.Print("screen", "page " + (page.Title ?? page.GetType().Name));
        foreach (var e in ShownElements(page))
        {
            if (e is Label l && !string.IsNullOrEmpty(l.Text)) StandInDevice.Print("screen", "label " + l.Text);
            else if (e is Button b) StandInDevice.Print("screen", "button " + b.Text);
            else if (e is Image i && i.Source is FileImageSource f) StandInDevice.Print("screen", "image " + f.File);
            else if (e is ListView list && list.ItemsSource != null)
            {
                foreach (var item in list.ItemsSource)
                {
                    var cell = (ViewCell)list.ItemTemplate.CreateContent();
                    cell.BindingContext = item;
                    var labels = ShownElements(cell.View).OfType<Label>().ToList();
                    StandInDevice.Print("screen", "item " + string.Join(" | ", labels.Select(x => x.Text)) + " (" + labels.FirstOrDefault()?.TextColor.ToHex() + ")");
                }
            }
            else if (Renderers.Get(e) is ViewRenderer<ValtaZo.MyWebBrowser, Android.Webkit.WebView> r)
            {
                var web = r.Control;
                StandInDevice.Print("screen", "web " + web.Number + " " + web.Url);
                string html = Regex.Replace(web.Html, "<(script|style)[^>]*>.*?</\\1>", " ", RegexOptions.Singleline | RegexOptions.IgnoreCase);
                html = Regex.Replace(html, "<option[^>]*value='([^']*)'[^>]*>", "$1:");
                string text = WebUtility.HtmlDecode(Regex.Replace(Regex.Replace(html, "<[^>]+>", " "), "\\s+", " ")).Trim();
                StandInDevice.Print("screen", "web " + web.Number + " text " + text);
                foreach (Match m in Regex.Matches(web.Html, "<input[^>]*id='([^']*)'[^>]*value='([^']*)'"))
                    StandInDevice.Print("screen", "web " + web.Number + " input " + m.Groups[1].Value + "=" + WebUtility.HtmlDecode(m.Groups[2].Value));
                foreach (Match m in Regex.Matches(web.Html, "<(?:a|form)\\s[^>]*(?:href|action)\\s*=\\s*[\"']([^\"']*)[\"']", RegexOptions.IgnoreCase))
                    StandInDevice.Print("screen", "web " + web.Number + " link " + WebUtility.HtmlDecode(m.Groups[1].Value));
            }
        }
        StandInDevice.Print("screen", "end");
    }

    static void Tap(string text)
    {
        var shown = ShownElements(activity.TopPage).ToList();
        Func<Element, string> name = e => e is Label l ? l.Text : e is Button b ? b.Text : e is Image i && i.Source is FileImageSource f ? f.File : null;
        var target = shown.FirstOrDefault(e => name(e) == text) ?? shown.FirstOrDefault(e => name(e)?.Contains(text) == true);
        if (target is Button button) { ((IButtonController)button).SendClicked(); return; }
        for (var e = target; e != null; e = e.Parent)
        {
            if (e is Xamarin.Forms.View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() is TapGestureRecognizer tap)
            {
                tap.SendTapped(view);
                return;
            }
        }
        StandInDevice.Print("error", "nothing to tap: " + text);
    }
}
