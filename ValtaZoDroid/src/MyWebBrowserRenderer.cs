/*
 * Backs each MyWebBrowser with one Android WebView. JavaScript and DOM storage are on, and a
 * MyWebViewClient turns page start, finish and error callbacks into calls on the shared element.
 * Commands go the other way: the element raises events such as zoom, back, reload, load HTML, URL,
 * POST or URL with headers, run script, set cookies and the timer events, and Subscribe ties them
 * to handlers that act on Control. When the element changes, the old element's events are detached
 * and its timer is stopped before the new one is attached. Two counters, timerNumber and
 * loadNumber, go up on every start, so a Device.StartTimer callback left over from an earlier
 * start sees a different number and does nothing.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Android.Content;
using Android.Graphics;
using Android.Webkit;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using ValtaZo;
using ValtaZo.Droid;

[assembly: ExportRenderer(typeof(MyWebBrowser), typeof(MyWebBrowserRenderer))]
namespace ValtaZo.Droid
{
    /// <summary>
    /// Android web view behind MyWebBrowser: carries out the events that the shared page raises and
    /// reports the web view's loads back to it.
    /// </summary>
    public class MyWebBrowserRenderer : ViewRenderer<MyWebBrowser, Android.Webkit.WebView>
    {
        /// <summary>
        /// A timer callback goes on only while this is true and the number it captured still equals
        /// timerNumber.
        /// </summary>
        private bool isTimerRunning;
        private int timerNumber;
        /// <summary>
        /// In milliseconds. StartTimer reads it only when it starts, so SetTimerInterval affects
        /// the next start and not a timer already running.
        /// </summary>
        private double timerInterval = 1000;
        /// <summary>
        /// isLoading and loadNumber decide whether a pending load-timeout check still refers to the
        /// current, unfinished load.
        /// </summary>
        private bool isLoading;
        private int loadNumber;

        public MyWebBrowserRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<MyWebBrowser> e)
        {
            base.OnElementChanged(e);
            // The old element is detached first, so its events no longer drive this web view and
            // its timer ends.
            if (e.OldElement != null)
            {
                Subscribe(e.OldElement, false);
            }
            if (e.NewElement != null)
            {
                // The native view is built only once; a later element reuses the same WebView with
                // its history and settings.
                if (Control == null)
                {
                    var webView = new Android.Webkit.WebView(Context);
                    webView.Settings.JavaScriptEnabled = true;
                    webView.Settings.DomStorageEnabled = true;
                    // With no element every URL may load; otherwise the element's
                    // myShouldStartLoad decides, and MyWebViewClient turns a false from it into a
                    // blocked navigation.
                    webView.SetWebViewClient(new MyWebViewClient
                    {
                        PageStarted = OnLoadStarted,
                        PageFinished = OnLoadFinished,
                        ReceivedError = OnLoadError,
                        ShouldStartLoad = (obj, url) => Element == null || Element.myShouldStartLoad(url)
                    });
                    SetNativeControl(webView);
                }
                Subscribe(e.NewElement, true);
            }
        }

        /// <summary>
        /// The two branches must list the same handlers, or a detached element would keep calling
        /// into this renderer.
        /// </summary>
        private void Subscribe(MyWebBrowser web, bool add)
        {
            if (add)
            {
                web.MySetSupportZoomEvent += SetSupportZoom;
                web.MyGoBackEvent += GoBack;
                web.MyReloadEvent += Reload;
                web.MyLoadhtmlEvent += LoadHtml;
                web.MyLoadUrlEvent += LoadUrl;
                web.MyLoadUrlPostEvent += LoadUrlPost;
                web.MyLoadUrlWithHeaderEvent += LoadUrlWithHeader;
                web.MyEvalJavaScriptEvent += EvalJavaScript;
                web.GetDocumentBodyInnerHtmlEvent += GetDocumentBodyInnerHtml;
                web.SynWebviewCookieEvent += SynWebviewCookie;
                web.InitialTimerEvent += InitialTimer;
                web.SetTimerIntervalEvent += SetTimerInterval;
                web.StartTimerEvent += StartTimer;
                web.StopTimerEvent += StopTimer;
            }
            else
            {
                web.MySetSupportZoomEvent -= SetSupportZoom;
                web.MyGoBackEvent -= GoBack;
                web.MyReloadEvent -= Reload;
                web.MyLoadhtmlEvent -= LoadHtml;
                web.MyLoadUrlEvent -= LoadUrl;
                web.MyLoadUrlPostEvent -= LoadUrlPost;
                web.MyLoadUrlWithHeaderEvent -= LoadUrlWithHeader;
                web.MyEvalJavaScriptEvent -= EvalJavaScript;
                web.GetDocumentBodyInnerHtmlEvent -= GetDocumentBodyInnerHtml;
                web.SynWebviewCookieEvent -= SynWebviewCookie;
                web.InitialTimerEvent -= InitialTimer;
                web.SetTimerIntervalEvent -= SetTimerInterval;
                web.StartTimerEvent -= StartTimer;
                web.StopTimerEvent -= StopTimer;
                // StopTimer raises timerNumber, so the old element's running timer ends at its
                // next tick.
                StopTimer(web);
            }
        }

        private void SetSupportZoom(object obj, bool isSupportZoom)
        {
            Control.Settings.SetSupportZoom(isSupportZoom);
            Control.Settings.BuiltInZoomControls = isSupportZoom;
            // Pinch zoom follows isSupportZoom, but the on-screen zoom buttons stay hidden.
            Control.Settings.DisplayZoomControls = false;
        }

        private void GoBack(object obj)
        {
            // With no history to go back to, the call does nothing.
            if (Control.CanGoBack())
            {
                Control.GoBack();
            }
        }

        private void Reload(object obj)
        {
            Control.Reload();
        }

        private void LoadHtml(object obj, string htmlStr)
        {
            Control.LoadDataWithBaseURL(null, htmlStr, "text/html", "utf-8", null);
        }

        private void LoadUrl(object obj, string url)
        {
            Control.LoadUrl(url);
        }

        private void LoadUrlPost(object obj, string url, string postDataStr)
        {
            // The body is sent as UTF-8 bytes; null post data sends an empty body.
            Control.PostUrl(url, Encoding.UTF8.GetBytes(postDataStr ?? ""));
        }

        private void LoadUrlWithHeader(object obj, string url, List<KeyValueDataItem> headerData)
        {
            var headers = new Dictionary<string, string>();
            foreach (var item in headerData)
            {
                // If two items share a key, the later one wins; a null value is sent as an empty
                // header value.
                headers[item.MyKey] = item.MyValue ?? "";
            }
            Control.LoadUrl(url, headers);
        }

        private void EvalJavaScript(object obj, string jsStr)
        {
            // The script's result is not used; GetDocumentBodyInnerHtml is the call that reads a
            // value back.
            Control.EvaluateJavascript(jsStr, null);
        }

        /// <summary>
        /// The web view answers with the HTML as a JSON string; the page gets the HTML itself.
        /// </summary>
        private void GetDocumentBodyInnerHtml(object obj)
        {
            Control.EvaluateJavascript("document.body.innerHTML", new JsValueCallback(value =>
            {
                // For a body of <p>a</p> the callback gets the JSON text "<p>a</p>" with its
                // quotes, which is deserialized back to <p>a</p>. A null, empty or literal null
                // answer gives "".
                string html = string.IsNullOrEmpty(value) || value == "null" ? "" : System.Text.Json.JsonSerializer.Deserialize<string>(value);
                Element?.GetJSValueCallBackFun(html);
            }));
        }

        private void SynWebviewCookie(object obj, string url, string cookieStr)
        {
            // A null or empty cookie string leaves the cookie manager untouched.
            if (string.IsNullOrEmpty(cookieStr))
            {
                return;
            }
            CookieManager cookieManager = CookieManager.Instance;
            cookieManager.SetAcceptCookie(true);
            // Example: "a=1; b=2" sets "a=1" and then "b=2" for the same url. Blank parts, such as
            // the one after a trailing semicolon, are skipped.
            foreach (string cookie in cookieStr.Split(';'))
            {
                if (cookie.Trim() != "")
                {
                    cookieManager.SetCookie(url, cookie.Trim());
                }
            }
            // Flush writes the cookies to storage so they are not lost if the app stops soon
            // after.
            cookieManager.Flush();
        }

        private void InitialTimer(object obj)
        {
            // Stops any running timer and puts the interval back to 1000 ms.
            StopTimer(obj);
            timerInterval = 1000;
        }

        private void SetTimerInterval(object obj, double intervalTime)
        {
            timerInterval = intervalTime;
        }

        /// <summary>
        /// Calls TimerElapsedFun on the main thread every interval (milliseconds) until stopped; a
        /// new start ends the earlier run.
        /// </summary>
        private void StartTimer(object obj)
        {
            isTimerRunning = true;
            // Example: a first start captures 1 and a second start captures 2, so at its next tick
            // the first timer sees 1 ≠ 2 and returns false, which ends it.
            int number = ++timerNumber;
            Device.StartTimer(TimeSpan.FromMilliseconds(timerInterval), () =>
            {
                if (!isTimerRunning || number != timerNumber || Element == null)
                {
                    return false;
                }
                Element.TimerElapsedFun();
                // Returning true makes Device.StartTimer call again after the same interval.
                return true;
            });
        }

        private void StopTimer(object obj)
        {
            isTimerRunning = false;
            // The increment also ends a timer that is stopped and then restarted between two
            // ticks, because the restart gets a newer number.
            timerNumber++;
        }

        /// <summary>
        /// A load that has not finished after MyTimerOut seconds is stopped and reported as an error.
        /// </summary>
        private void OnLoadStarted(object obj, string url)
        {
            isLoading = true;
            // Example with MyTimerOut 30: load A starts and captures 1, and a redirect starts B at
            // 5 s, which captures 2. At 30 s A's check sees 1 ≠ 2 and does nothing, and at 35 s
            // B's check reports a timeout if B is still loading.
            int number = ++loadNumber;
            // Without an element, isLoading is set but no timeout is armed and nothing is
            // reported.
            if (Element == null)
            {
                return;
            }
            Device.StartTimer(TimeSpan.FromSeconds(Element.MyTimerOut), () =>
            {
                if (isLoading && number == loadNumber && Element != null)
                {
                    isLoading = false;
                    Control.StopLoading();
                    Element.myLoadError(url, "timeout");
                }
                // The check runs once; returning false ends the timer whether or not it reported.
                return false;
            });
            Element.myLoadStarted(url);
        }

        private void OnLoadFinished(object obj, string url)
        {
            isLoading = false;
            if (Element != null)
            {
                // CurUrl is set before myLoadFinished, so the element's handler already sees the
                // finished URL.
                Element.CurUrl = url;
                Element.myLoadFinished(url);
            }
        }

        private void OnLoadError(object obj, string url, string strParam)
        {
            // Clearing isLoading keeps the pending timeout check from also reporting this load.
            isLoading = false;
            Element?.myLoadError(url, strParam);
        }

        /// <summary>
        /// Adapts the Java value callback to a .NET action. value.ToString() gives the JSON text of
        /// the result, and a null value is passed on as null.
        /// </summary>
        private class JsValueCallback : Java.Lang.Object, IValueCallback
        {
            private readonly Action<string> received;

            public JsValueCallback(Action<string> received)
            {
                this.received = received;
            }

            public void OnReceiveValue(Java.Lang.Object value)
            {
                received(value?.ToString());
            }
        }
    }

    /// <summary>
    /// Hands the web view's page events to the renderer.
    /// </summary>
    public class MyWebViewClient : WebViewClient
    {
        /// <summary>
        /// The renderer fills these in; any left null is skipped by the overrides below.
        /// </summary>
        public VoidEventParam PageStarted;
        public VoidEventParam PageFinished;
        public VoidEventParam1 ReceivedError;
        public BoolEventParam ShouldStartLoad;

        public override void OnPageStarted(Android.Webkit.WebView view, string url, Bitmap favicon)
        {
            base.OnPageStarted(view, url, favicon);
            PageStarted?.Invoke(view, url);
        }

        public override void OnPageFinished(Android.Webkit.WebView view, string url)
        {
            base.OnPageFinished(view, url);
            PageFinished?.Invoke(view, url);
        }

        public override void OnReceivedError(Android.Webkit.WebView view, ClientError errorCode, string description, string failingUrl)
        {
            base.OnReceivedError(view, errorCode, description, failingUrl);
            // The element receives the failing URL and the error description, not the error code.
            ReceivedError?.Invoke(view, failingUrl, description);
        }

        /// <summary>
        /// True keeps the web view where it is: the page said the URL must not load here.
        /// </summary>
        public override bool ShouldOverrideUrlLoading(Android.Webkit.WebView view, string url)
        {
            // With no ShouldStartLoad delegate this returns false, so the web view loads the URL
            // itself.
            return ShouldStartLoad != null && !ShouldStartLoad(view, url);
        }
    }
}
