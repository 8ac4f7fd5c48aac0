/*
 * Gives shared code a web view whose operations are requests raised as events: each method passes
 * its arguments to the matching event and does nothing when no handler is attached, so the
 * subscribed code does the actual loading, script running, cookie syncing and timer work.
 * Notifications such as load started, finished and error travel the same way. The three methods
 * that return values take them from the handler and fall back to true, "" or null when there is
 * none, and myShouldStartLoad first sends some URLs to the system launcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ValtaZo
{
    public class MyWebBrowser : View
    {
        public event VoidEventParam1 MySetSupportZoomEvent;
        public void MySetSupportZoomFun(bool isSupportZoom)
        {
            if (this.MySetSupportZoomEvent != null)
            {
                this.MySetSupportZoomEvent(this, isSupportZoom);
            }
        }

        public event VoidEvent MyGoBackEvent;
        public void myGoBack()
        {
            if (this.MyGoBackEvent != null)
            {
                this.MyGoBackEvent(this);
            }
        }

        public event VoidEvent MyForwardEvent;
        public void myForward()
        {
            if (this.MyForwardEvent != null)
            {
                this.MyForwardEvent(this);
            }
        }

        public event VoidEvent MyReloadEvent;
        public void myReload()
        {
            if (this.MyReloadEvent != null)
            {
                this.MyReloadEvent(this);
            }
        }

        public event VoidEvent MyStopLoadingEvent;
        public void myStopLoading()
        {
            if (this.MyStopLoadingEvent != null)
            {
                this.MyStopLoadingEvent(this);
            }
        }

        public event VoidEventParam MyLoadhtmlEvent;
        public void myLoadHtml(string htmlStr)
        {
            if (this.MyLoadhtmlEvent != null)
            {
                this.MyLoadhtmlEvent(this, htmlStr);
            }
        }

        public event VoidEventParam MyLoadUrlEvent;
        public void myLoadUrl(string url)
        {
            if (this.MyLoadUrlEvent != null)
            {
                this.MyLoadUrlEvent(this, url);
            }
        }

        public event VoidEventParam2 MyLoadUrlPostEvent;
        public void MyLoadUrlPostFun(string url, string postDataStr)
        {
            if (this.MyLoadUrlPostEvent != null)
            {
                this.MyLoadUrlPostEvent(this, url, postDataStr);
            }
        }

        public event VoidEventParam4 MyLoadUrlWithHeaderEvent;
        public void MyLoadUrlWithHeaderFun(string url, List<KeyValueDataItem> headerData)
        {
            if (this.MyLoadUrlWithHeaderEvent != null)
            {
                this.MyLoadUrlWithHeaderEvent(this, url, headerData);
            }
        }

        public event VoidEventParam3 MyLoadUrlPostHeaderEvent;
        /// <summary>
        /// Unlike MyLoadUrlPostFun, this passes headers but no body string, and it raises a
        /// different event from MyLoadUrlWithHeaderFun.
        /// </summary>
        public void MyLoadUrlPostHeaderFun(string url, List<KeyValueDataItem> headerData)
        {
            if (this.MyLoadUrlPostHeaderEvent != null)
            {
                this.MyLoadUrlPostHeaderEvent(this, url,headerData);
            }
        }

        public event VoidEventParam MyLoadStartedEvent;
        public void myLoadStarted(string url)
        {
            if (this.MyLoadStartedEvent != null)
            {
                this.MyLoadStartedEvent(this, url);
            }
        }

        public event VoidEventParam MyLoadFinishedEvent;
        public void myLoadFinished(string url)
        {
            if (this.MyLoadFinishedEvent != null)
            {
                this.MyLoadFinishedEvent(this, url);
            }
        }

        public event VoidEventParam2 MyLoadErrorEvent;
        public void myLoadError(string url,string errorStr)
        {
            if (this.MyLoadErrorEvent != null)
            {
                this.MyLoadErrorEvent(this, url,errorStr);
            }
        }

        public event VoidEventParam MyEvalJavaScriptEvent;
        public void myEvalJavaScript(string jsStr)
        {
            if (this.MyEvalJavaScriptEvent != null)
            {
                this.MyEvalJavaScriptEvent(this, jsStr);
            }
        }

        public event BoolEventParam MyShouldStartLoadEvent;
        /// <summary>
        /// Decides whether the view should navigate to urlParam; true means go ahead.
        /// </summary>
        public bool myShouldStartLoad(string urlParam)
        {
            // With no handler attached, navigation is allowed.
            bool ret = true;
            // Substring tests: URLs containing "openwithie=true" go to Launcher.OpenAsync and
            // return false, except on iOS when the URL also contains "i=no", where the handler
            // decides as it does for any other URL. Example: "a?openwithie=true&i=no" opens
            // externally on Android but reaches the handler on iOS. A null urlParam throws.
            if (urlParam.Contains("openwithie=true"))
            {
                if (Device.RuntimePlatform == "iOS")
                {
                    if (urlParam.Contains("i=no"))
                    {
                        if (this.MyShouldStartLoadEvent != null)
                        {
                            ret = this.MyShouldStartLoadEvent(this, urlParam);
                        }
                    }
                    else {
                        // OpenAsync is not awaited, so false is returned before the launch
                        // completes.
                        Launcher.OpenAsync(urlParam);
                        ret = false;
                    }                    
                }
                else
                {
                    Launcher.OpenAsync(urlParam);
                    ret = false;
                }
            }
            else
            {
                if (this.MyShouldStartLoadEvent != null)
                {
                    // When several handlers are attached, the multicast call returns the last
                    // handler's result.
                    ret = this.MyShouldStartLoadEvent(this, urlParam);
                }
            }              
            return ret;
        }

        public event StringEventParam DecryptHtmlCodeFunEvent;
        /// <summary>
        /// The handler gets no sender, and "" is returned when none is attached.
        /// </summary>
        public string DecryptHtmlCodeFun(string htmlcode, string password)
        {
            string ret = "";
            if (this.DecryptHtmlCodeFunEvent != null)
            {
                ret = this.DecryptHtmlCodeFunEvent(htmlcode, password);
            }
            return ret;
        }

        public string CurUrl = "";
        public event VoidEventParam GetDivValueByHtmlIdEvent;
        /// <summary>
        /// Returns nothing: the handler receives only the id, and this call hands no value back.
        /// </summary>
        public void GetDivValueByHtmlId(string htmlid)
        {
            if (this.GetDivValueByHtmlIdEvent != null)
            {
                this.GetDivValueByHtmlIdEvent(this, htmlid);
            }
        }

        public event VoidEventParam GetJSValueCallBackEvent;
        public void GetJSValueCallBackFun(string jsReturnValue)
        {
            if (this.GetJSValueCallBackEvent != null)
            {
                this.GetJSValueCallBackEvent(this, jsReturnValue);
            }
        }

        public event VoidEvent GetDocumentBodyInnerHtmlEvent;
        public void GetDocumentBodyInnerHtmlFun()
        {
            if (this.GetDocumentBodyInnerHtmlEvent != null)
            {
                this.GetDocumentBodyInnerHtmlEvent(this);
            }
        }

        public event CustomImageSourceDelegate GetScreenShotImageSourceAtCurViewEvent;
        /// <summary>
        /// Returns the handler's ImageSource, or null when no handler is attached.
        /// </summary>
        public ImageSource GetScreenShotImageSourceAtCurViewFun()
        {
            ImageSource ret = null;
            if (this.GetScreenShotImageSourceAtCurViewEvent != null)
            {
                ret = this.GetScreenShotImageSourceAtCurViewEvent();
            }
            return ret;
        }

        public event VoidEventParam2 SynWebviewCookieEvent;
        /// <summary>
        /// Passes the URL and cookie string on to the handler; nothing is stored on this view.
        /// </summary>
        public void SynWebviewCookieFun(string url, string cookieStr)
        {
            if (this.SynWebviewCookieEvent != null)
            {
                this.SynWebviewCookieEvent(this, url, cookieStr);
            }
        }

        //定时延迟的事件
        public double MyTimerOut = 60.0;//定时器的时间间隔
        /// <summary>
        /// The timer methods only raise events for setup, start, stop, interval change and elapse;
        /// MyTimerOut, which starts at 60.0, is only stored by this class.
        /// </summary>
        public event VoidEvent InitialTimerEvent;
        public void InitialTimerFun()
        {
            if (this.InitialTimerEvent != null)
            {
                this.InitialTimerEvent(this);
            }
        }

        public event VoidEvent TimerElapsedEvent;
        /// <summary>
        /// Public, so any caller can raise TimerElapsedEvent, not just a timer.
        /// </summary>
        public void TimerElapsedFun()
        {
            if (this.TimerElapsedEvent != null)
            {
                this.TimerElapsedEvent(this);
            }
        }

        public event VoidEvent StartTimerEvent;
        public void StartTimerFun()
        {
            if (this.StartTimerEvent != null)
            {
                this.StartTimerEvent(this);
            }
        }

        public event VoidEvent StopTimerEvent;
        public void StopTimerFun()
        {
            if (this.StopTimerEvent != null)
            {
                this.StopTimerEvent(this);
            }
        }

        public event VoidEventParam5 SetTimerIntervalEvent;
        /// <summary>
        /// Passes the new interval through unchanged.
        /// </summary>
        public void SetTimerIntervalFun(double intervalTime)
        {
            if (this.SetTimerIntervalEvent != null)
            {
                this.SetTimerIntervalEvent(this, intervalTime);
            }
        }
    }
}
