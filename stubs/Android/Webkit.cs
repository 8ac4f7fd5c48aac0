// Stand-in for Android.Webkit: a WebView over real HTTP (GET, POST, headers, the CookieManager's
// cookies) that keeps its page, URL and history and calls its WebViewClient on the main thread.
// There is no JS engine: EvaluateJavascript answers document.body.innerHTML and shows other scripts.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Android.Content;
using StandIn;

namespace Android.Webkit
{
    public enum ClientError { Unknown = -1, HostLookup = -2, Connect = -6, Timeout = -8 }

    public interface IValueCallback
    {
        void OnReceiveValue(Java.Lang.Object value);
    }

    /// <summary>
    /// These settings are only stored in this stub and change nothing about how pages load, unlike
    /// Android's WebView, where they take effect.
    /// </summary>
    public class WebSettings : Java.Lang.Object
    {
        public bool JavaScriptEnabled { get; set; }
        public bool BuiltInZoomControls { get; set; }
        public bool DisplayZoomControls { get; set; }
        public bool UseWideViewPort { get; set; }
        public bool LoadWithOverviewMode { get; set; }
        public bool DomStorageEnabled { get; set; }
        public void SetSupportZoom(bool support) { }
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual void OnPageStarted(WebView view, string url, Android.Graphics.Bitmap favicon) { }
        public virtual void OnPageFinished(WebView view, string url) { }
        public virtual void OnReceivedError(WebView view, ClientError errorCode, string description, string failingUrl) { }
        public virtual bool ShouldOverrideUrlLoading(WebView view, string url) => false;
    }

    public class CookieManager : Java.Lang.Object
    {
        public static CookieManager Instance { get; } = new CookieManager();
        readonly Dictionary<string, Dictionary<string, string>> byHost = new Dictionary<string, Dictionary<string, string>>();

        /// <summary>
        /// The argument is ignored, so cookies are always kept, unlike Android, where passing false
        /// stops the CookieManager from accepting them.
        /// </summary>
        public void SetAcceptCookie(bool accept) { }
        public void Flush() { }

        public void SetCookie(string url, string value)
        {
            // Only the name=value pair is kept, per host, so Path, Domain, Expires and other
            // attributes are dropped, whereas Android's CookieManager honours them.
            string pair = value.Split(';')[0].Trim();
            int eq = pair.IndexOf('=');
            if (eq <= 0 || !Uri.TryCreate(url, UriKind.Absolute, out var uri)) return;
            lock (byHost)
            {
                if (!byHost.TryGetValue(uri.Host, out var cookies)) byHost[uri.Host] = cookies = new Dictionary<string, string>();
                cookies[pair.Substring(0, eq)] = pair.Substring(eq + 1);
            }
        }

        public string GetCookie(string url)
        {
            if (!Uri.TryCreate(url, UriKind.Absolute, out var uri)) return null;
            lock (byHost)
                return byHost.TryGetValue(uri.Host, out var cookies) && cookies.Count > 0
                    ? string.Join("; ", cookies.Select(c => c.Key + "=" + c.Value)) : null;
        }
    }

    public class WebView : Android.Views.View
    {
        static readonly HttpClient http = new HttpClient(new HttpClientHandler { UseCookies = false }) { Timeout = TimeSpan.FromSeconds(30) };
        static int count;
        class Entry { public string Url, Method, Html; public byte[] Body; public IDictionary<string, string> Headers; }
        readonly List<Entry> history = new List<Entry>();
        int index = -1, serial;
        WebViewClient client;

        public WebView(Context context) : base(context) { Number = ++count; }
        /// <summary>The web view's number on the device's output lines.</summary>
        public int Number { get; }
        public WebSettings Settings { get; } = new WebSettings();
        public string Url => index >= 0 ? history[index].Url : null;
        public string Html => index >= 0 ? history[index].Html : "";

        public void SetWebViewClient(WebViewClient client) { this.client = client; }
        public void LoadUrl(string url) => LoadUrl(url, null);
        public void LoadUrl(string url, IDictionary<string, string> additionalHttpHeaders) => Load(new Entry { Url = url, Method = "GET", Headers = additionalHttpHeaders }, true);
        public void PostUrl(string url, byte[] postData) => Load(new Entry { Url = url, Method = "POST", Body = postData }, true);

        public void LoadDataWithBaseURL(string baseUrl, string data, string mimeType, string encoding, string historyUrl)
        {
            var entry = new Entry { Url = historyUrl ?? "about:blank", Html = data };
            int mine = ++serial;
            Device.Print("web " + Number, "load html");
            Device.Post(() => client?.OnPageStarted(this, entry.Url, null));
            Device.Post(() => Finish(mine, entry, true));
        }

        public bool CanGoBack() => index > 0;
        public void GoBack() { if (index > 0) { index--; Load(history[index], false); } }
        public void Reload() { if (index >= 0) Load(history[index], false); }
        public void StopLoading() { serial++; }

        public void EvaluateJavascript(string script, IValueCallback resultCallback)
        {
            string result = "null";
            if (script.Trim().TrimEnd(';') == "document.body.innerHTML")
            {
                var body = Regex.Match(Html, "<body[^>]*>(.*)</body>", RegexOptions.Singleline | RegexOptions.IgnoreCase);
                result = System.Text.Json.JsonSerializer.Serialize(body.Success ? body.Groups[1].Value : Html);
            }
            else Device.Print("web " + Number, "js " + script);
            Device.Post(() => resultCallback?.OnReceiveValue(new Java.Lang.String(result)));
        }

        /// <summary>The user follows a link or form of the page: the client may take it over.</summary>
        public void UserNavigate(string url)
        {
            if (!Regex.IsMatch(url, "^[a-zA-Z][a-zA-Z0-9+.-]*:") && Uri.TryCreate(Url, UriKind.Absolute, out var page)) url = new Uri(page, url).ToString();
            if (client == null || !client.ShouldOverrideUrlLoading(this, url)) LoadUrl(url);
        }

        void Load(Entry entry, bool isNew)
        {
            int mine = ++serial;
            Device.Print("web " + Number, "load " + entry.Method + " " + entry.Url);
            Device.Post(() => client?.OnPageStarted(this, entry.Url, null));
            Task.Run(async () =>
            {
                try
                {
                    if (!Device.NetworkOn) throw new HttpRequestException("net::ERR_INTERNET_DISCONNECTED");
                    var request = new HttpRequestMessage(new HttpMethod(entry.Method), entry.Url);
                    if (entry.Body != null)
                        request.Content = new ByteArrayContent(entry.Body) { Headers = { { "Content-Type", "application/x-www-form-urlencoded" } } };
                    foreach (var h in entry.Headers ?? new Dictionary<string, string>()) request.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    string cookie = CookieManager.Instance.GetCookie(entry.Url);
                    if (cookie != null) request.Headers.TryAddWithoutValidation("Cookie", cookie);
                    var response = await http.SendAsync(request);
                    if (response.Headers.TryGetValues("Set-Cookie", out var setCookies))
                        foreach (var c in setCookies) CookieManager.Instance.SetCookie(entry.Url, c);
                    var page = new Entry { Url = response.RequestMessage.RequestUri.ToString(), Method = entry.Method, Body = entry.Body, Headers = entry.Headers, Html = await response.Content.ReadAsStringAsync() };
                    Device.Post(() => Finish(mine, page, isNew));
                }
                catch (Exception ex)
                {
                    Device.Post(() =>
                    {
                        if (mine != serial) return;
                        Device.Print("web " + Number, "error " + entry.Url + " " + ex.Message);
                        // Every failure is reported as either Timeout, for a cancelled request
                        // such as one that passes the 30-second limit, or Connect, so a host that
                        // cannot be resolved gives Connect here, not the HostLookup that Android's
                        // WebView reports.
                        client?.OnReceivedError(this, ex is TaskCanceledException ? ClientError.Timeout : ClientError.Connect, ex.Message, entry.Url);
                    });
                }
            });
        }

        void Finish(int mine, Entry page, bool isNew)
        {
            if (mine != serial) return;
            if (isNew)
            {
                history.RemoveRange(index + 1, history.Count - index - 1);
                history.Add(page);
                index = history.Count - 1;
            }
            else history[index] = page;
            Device.Print("web " + Number, "finished " + page.Url);
            client?.OnPageFinished(this, page.Url);
        }
    }
}
