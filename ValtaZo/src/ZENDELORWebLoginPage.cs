/*
 * Shows a login form as generated HTML inside a web view and handles what the user submits from it
 * in native code. When the page appears it waits half a second, then loads a server-list page into
 * a hidden web view. The body HTML that comes back through the JavaScript callback is parsed by
 * IntialServerInfo into two server lists. If that fails, it falls back to a saved copy and then to
 * a built-in list. CreateLoginHtml turns those lists into the form, whose script reports actions
 * by navigating to "winform:" URLs that LoginWebView_MyShouldStartLoadEvent intercepts. LoginFunc
 * records the credentials in GlobleConfig.CurUserInfo, posts an hq login through a second hidden
 * web view, then LoginNxServerFun logs into the nx server off the UI thread before pushing
 * MainContentPage, with hudView showing progress at each stage.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ValtaZo
{
    /// <summary>
    /// Page holding three web views stacked full size in one AbsoluteLayout, plus a progress
    /// overlay; only LoginWebView is ever shown, the other two do background requests whose results
    /// arrive through their events.
    /// </summary>
    public class ZENDELORWebLoginPage : ContentPage
    {
        /// <summary>
        /// Visible view showing the generated form; it alone handles MyShouldStartLoadEvent, which
        /// is how the form's buttons reach native code.
        /// </summary>
        private MyWebBrowser LoginWebView { get; set; }
        /// <summary>
        /// Hidden view that loads the server-list page; its finished event asks for the body HTML,
        /// which returns through GetJSValueCallBackEvent into IntialServerInfo.
        /// </summary>
        private MyWebBrowser ServerWebview { get; set; }
        /// <summary>
        /// Hidden view used only to POST the hq login; its callback reads a result div and alerts
        /// on anything other than the expected success text.
        /// </summary>
        private MyWebBrowser HqLoginWebview { get; set; }

        /// <summary>
        /// Shared progress overlay; most Show and Dismiss calls are wrapped in
        /// Device.BeginInvokeOnMainThread so they run on the UI thread whichever thread raised the
        /// event.
        /// </summary>
        private HudView hudView;
        /// <summary>
        /// Position in this list equals the option value written into the nx select, and LoginFunc
        /// indexes the list with that value; IntialServerInfo replaces the list with a new one
        /// rather than clearing it.
        /// </summary>
        private List<ServerAddressItem> NxServerList;
        /// <summary>
        /// Same index rule as NxServerList, for the hq select; the two lists are always filled
        /// together and are used as a pair.
        /// </summary>
        private List<ServerAddressItem> HqServerList;
        public ZENDELORWebLoginPage()
        {
            // Start empty rather than null so count checks in CreateLoginHtml and IntialServerInfo
            // see zero before any server data has arrived.
            NxServerList = new List<ServerAddressItem>();
            HqServerList = new List<ServerAddressItem>();
            this.Title = "用户登录";
            
            // Both hidden views get zoom support, the same four handlers pattern and MyTimerOut of
            // 10, which LoginWebView does not set.
            ServerWebview = new MyWebBrowser();
            ServerWebview.MySetSupportZoomFun(true);
            // Load chain for the server list: started shows the overlay, finished requests the
            // body HTML, error alerts and falls back, and the JS callback passes the HTML on.
            ServerWebview.MyLoadStartedEvent += ServerWebview_MyLoadStartedEvent;
            ServerWebview.MyLoadFinishedEvent += ServerWebview_MyLoadFinishedEvent;
            ServerWebview.MyLoadErrorEvent += ServerWebview_MyLoadErrorEvent;
            ServerWebview.GetJSValueCallBackEvent += ServerWebview_GetJSValueCallBackEvent;
            ServerWebview.MyTimerOut = 10;
            ServerWebview.IsVisible = false;


            HqLoginWebview = new MyWebBrowser();
            HqLoginWebview.MySetSupportZoomFun(true);
            HqLoginWebview.MyLoadStartedEvent += HqLoginWebview_MyLoadStartedEvent;
            HqLoginWebview.MyLoadFinishedEvent += HqLoginWebview_MyLoadFinishedEvent;
            HqLoginWebview.MyLoadErrorEvent += HqLoginWebview_MyLoadErrorEvent;
            HqLoginWebview.GetJSValueCallBackEvent += HqLoginWebview_GetJSValueCallBackEvent;
            HqLoginWebview.MyTimerOut = 10;
            HqLoginWebview.IsVisible = false;


            // LoginWebView has no GetJSValueCallBackEvent; all data from its page comes in through
            // the URLs it tries to open.
            LoginWebView = new MyWebBrowser();
            LoginWebView.MyLoadStartedEvent += LoginWebView_MyLoadStartedEvent;
            LoginWebView.MyLoadFinishedEvent += LoginWebView_MyLoadFinishedEvent;
            LoginWebView.MyLoadErrorEvent += LoginWebView_MyLoadErrorEvent;
            LoginWebView.MyShouldStartLoadEvent += LoginWebView_MyShouldStartLoadEvent;
            LoginWebView.VerticalOptions = LayoutOptions.FillAndExpand;

            // Proportional bounds of (0,0,1,1) with flags All make each web view cover the whole
            // layout.
            AbsoluteLayout.SetLayoutBounds(ServerWebview, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(ServerWebview, AbsoluteLayoutFlags.All);


            AbsoluteLayout.SetLayoutBounds(HqLoginWebview, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(HqLoginWebview, AbsoluteLayoutFlags.All);

            AbsoluteLayout.SetLayoutBounds(LoginWebView, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(LoginWebView, AbsoluteLayoutFlags.All);


            AbsoluteLayout abLayout = new AbsoluteLayout();
            abLayout.VerticalOptions = LayoutOptions.FillAndExpand;
            // Later children draw above earlier ones, so ServerWebview would be on top; RaiseChild
            // then moves LoginWebView above both hidden views.
            abLayout.Children.Add(LoginWebView);
            abLayout.Children.Add(HqLoginWebview);
            abLayout.Children.Add(ServerWebview);
            abLayout.RaiseChild(LoginWebView);


            // The overlay is added last so it draws above LoginWebView; it starts dismissed until
            // a load begins.
            hudView = new HudView();
            hudView.Dismiss();
            // PositionProportional with (0.5, 0.7) centers the overlay horizontally at seventy
            // percent of the height, sized to its content.
            AbsoluteLayout.SetLayoutBounds(hudView, new Rectangle(0.5, 0.7, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutFlags(hudView, AbsoluteLayoutFlags.PositionProportional);
            abLayout.Children.Add(hudView);


            // The AbsoluteLayout fills the StackLayout through its FillAndExpand vertical option.
            StackLayout mySL = new StackLayout();
            mySL.Children.Add(abLayout);
            this.Content = mySL;
        }

        /// <summary>
        /// Overlay text is queued to the main thread because the web view may raise this event from
        /// another thread.
        /// </summary>
        private void ServerWebview_MyLoadStartedEvent(object obj, string url)
        {
            Device.BeginInvokeOnMainThread(() => {
                hudView.Show("正在获取服务器列表...");
            });

        }
        /// <summary>
        /// The HTML is not returned here; GetDocumentBodyInnerHtmlFun answers later through
        /// ServerWebview_GetJSValueCallBackEvent.
        /// </summary>
        private void ServerWebview_MyLoadFinishedEvent(object obj, string url)
        {
            ServerWebview.GetDocumentBodyInnerHtmlFun();
        }

        /// <summary>
        /// The alert is not awaited, so IntialServerInfo("") runs at once and builds the form from
        /// saved or built-in servers.
        /// </summary>
        private void ServerWebview_MyLoadErrorEvent(object obj, string url, string strParam)
        {

            DisplayAlert("提示", "服务器获取失败,请重新登陆！错误：" + strParam, "确定");
            IntialServerInfo("");
        }

        /// <summary>
        /// The whole body is lowercased before parsing, so tag names match in lower case and server
        /// names, addresses and update_url also reach IntialServerInfo in lower case.
        /// </summary>
        void ServerWebview_GetJSValueCallBackEvent(object obj, string strParam)
        {
            IntialServerInfo(strParam.ToLower());
        }

        /// <summary>
        /// Load errors on the form only hide the overlay; no message is shown.
        /// </summary>
        private void LoginWebView_MyLoadErrorEvent(object obj, string url, string strParam)
        {
            Device.BeginInvokeOnMainThread(() => {
                hudView.Dismiss();
            });

        }

        private void LoginWebView_MyLoadFinishedEvent(object obj, string url)
        {
            Device.BeginInvokeOnMainThread(() => {
                hudView.Dismiss();
            });
        }

        /// <summary>
        /// Fires for every load of the form, including each regeneration after OnAppearing.
        /// </summary>
        private void LoginWebView_MyLoadStartedEvent(object obj, string url)
        {
            Device.BeginInvokeOnMainThread(() => {
                hudView.Show("正在读取用户配置信息...");
            });

        }
        /// <summary>
        /// Returns false for any URL containing "winform:" and true for every other URL. The checks
        /// run in order, so only URLs matching none of forgetpwd, registered or cancel reach the
        /// login branch. The cancel case ignores the navigation that each form's action would cause
        /// on submit, since the forms' onsubmit already runs the page's LoginFun.
        /// </summary>
        private bool LoginWebView_MyShouldStartLoadEvent(object obj, string urlParam)
        {
            if (urlParam.Contains("winform:"))
            {
                if (urlParam.Contains("winform:forgetpwd"))
                {
                    // The forgot-password and register links open ZENDELORWebLoginConfigPage with
                    // a mode string and push it onto the navigation stack.
                    ZENDELORWebLoginConfigPage cgPage = new ZENDELORWebLoginConfigPage("forgetpwd");
                    this.Navigation.PushAsync(cgPage,true);
                }
                else if (urlParam.Contains("winform:registered"))
                {
                    ZENDELORWebLoginConfigPage cgPage = new ZENDELORWebLoginConfigPage("registered");
                    this.Navigation.PushAsync(cgPage, true);
                }
                else if (urlParam.Contains("winform:cancel"))
                {
                    //quxiao
                }
                else
                {
                    //userloginfun
                    string userName = GlobleConfig.ReadXmlNode(urlParam, "username");
                    // The URL carries tags built by the page's LoginFun, for example
                    // winform:<hqselect>1
                    // </hqselect><nxselect>0</nxselect><username>…</username><pwd>…</pwd><ischeck>true</ischeck>;
                    // the values are read back with GlobleConfig.ReadXmlNode.
                    string pwdStr = GlobleConfig.ReadXmlNode(urlParam, "pwd");
                    int hqSelectIndex = 0;
                    // The hq value is written with a trailing space, which Int32.TryParse accepts
                    // by default; if parsing fails the out value is 0, the first server.
                    Int32.TryParse(GlobleConfig.ReadXmlNode(urlParam, "hqselect"), out hqSelectIndex);

                    int nxSelectIndex = 0;
                    Int32.TryParse(GlobleConfig.ReadXmlNode(urlParam, "nxselect"), out nxSelectIndex);
                    bool isRem = false;
                    // The page sends JavaScript's "true" or "false", which bool.TryParse reads;
                    // anything else leaves isRem false.
                    bool.TryParse(GlobleConfig.ReadXmlNode(urlParam, "ischeck"), out isRem);
                    Device.BeginInvokeOnMainThread(() => {
                        hudView.Show("正在登陆...");
                    });
                    // Deferring LoginFunc by 0.8 seconds lets this navigation callback return
                    // first; returning false makes the timer fire once, and isRun keeps the body
                    // from running LoginFunc more than once.
                    bool isRun = false;

                    Device.StartTimer(TimeSpan.FromSeconds(0.8),
                    () =>
                    {
                        if (!isRun)
                        {
                            isRun = true;

                            LoginFunc(hqSelectIndex, nxSelectIndex, userName, pwdStr, isRem);
                        }
                        return false;
                    });
                }

                // Every winform: URL, handled or not, returns false here.
                return false;
            }
            else
                return true;
        }

        void HqLoginWebview_GetJSValueCallBackEvent(object obj, string strParam)
        {
            // The hq login page reports its status in a div with id "result"; its text is trimmed
            // and lowercased, then compared with the literal below, and any other text is shown in
            // an alert.
            string codeStr = GlobleConfig.ReadXmlNodeById(strParam, "div", "result");
            if (codeStr.ToLower().Trim() != "sucess")
            {
                DisplayAlert("提示", "行情登陆失败，错误:" + codeStr, "确定");
            }
        }

        void HqLoginWebview_MyLoadErrorEvent(object obj, string url, string postDataStr)
        {
            DisplayAlert("提示", "行情登陆失败，错误:" + postDataStr, "确定");
        }

        /// <summary>
        /// Requests the body HTML for the result check above and hides the overlay directly,
        /// without queuing to the main thread as the other handlers do.
        /// </summary>
        void HqLoginWebview_MyLoadFinishedEvent(object obj, string strParam)
        {
            HqLoginWebview.GetDocumentBodyInnerHtmlFun();
            hudView.Dismiss();
        }

        void HqLoginWebview_MyLoadStartedEvent(object obj, string strParam)
        {
            Device.BeginInvokeOnMainThread(()=> {
                hudView.Show("正在登陆行情服务器...");
            });
        }

        /// <summary>
        /// Awaiting the alert delays the fallback until the user closes it; IntialServerInfo("")
        /// then uses saved or built-in servers.
        /// </summary>
        private async void OutlintAddressServer()
        {
            await DisplayAlert("提示", "网络连接异常，请检测网络是否畅通！", "确定");
            IntialServerInfo("");
        }

        /// <summary>
        /// Only entry point that starts the server-list download; without a network, the offline
        /// path still leads to a form built from fallback data.
        /// </summary>
        public void InitailServerFunc()
        {
            if (DependencyService.Get<INetWork>().IsNetworkAvailable())
            {
                // The tm parameter is the current time to the second, so two calls made in
                // different seconds request different URLs; version, client, OS and device type
                // come from GlobleConfig.
                string tempUrl = "http://www.serverlist.example/ylwebsetnx.htm?tm=" + DateTime.Now.ToString("yyyyMMddHHmmss") + "&version=" + GlobleConfig.curVersion + "&clienttype=" + GlobleConfig.ClientType + "&ostype=" + GlobleConfig.OsType+ "&dtype=" + GlobleConfig.CurDeviceType;
                Device.BeginInvokeOnMainThread(() => {
                    hudView.Show("正在获取服务器列表...");
                });
                ServerWebview.myLoadUrl(tempUrl);
            }
            else
            {
                OutlintAddressServer();
            }
        }

        /// <summary>
        /// Runs each time the page appears, including on return from pushed or modal pages, so the
        /// server list is fetched again and the form is rebuilt every time.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // A one-shot timer of half a second delays the fetch, since the callback returns
            // false.
            Device.StartTimer(TimeSpan.FromSeconds(0.5),
            () =>
            {

                InitailServerFunc();
                return false;
                
            });
        }
        /// <summary>
        /// Builds the complete login page as one string. It defaults to guest/guest, remember on
        /// and index 0, and overrides these from the saved user config when that file is not empty.
        /// It must run after the server lists are filled, because it clamps the saved indexes
        /// against their current counts and writes one option per list entry.
        /// </summary>
        private string CreateLoginHtml()
        {
            string userNameStr = "guest";
            string pwd = "guest";
            bool isRemenberUser = true;
            int hqSelectIndex = 0;
            int nxSelectIndex = 0;
            // The saved text uses the tags that LoginFunc writes when "remember" is checked;
            // LoginFunc writes an empty string otherwise, which skips this block.
            string loginInfoStr = DependencyService.Get<ISaveAndLoad>().LoadText(GlobleConfig.UserConfigPath);
            if (loginInfoStr != "")
            {
                userNameStr = GlobleConfig.ReadXmlNode(loginInfoStr, "username");
                // The password is saved encrypted with EncryptUser and decrypted here so it can be
                // filled into the password box.
                pwd = DependencyService.Get<IClsCrypto>().DecryptUser(GlobleConfig.ReadXmlNode(loginInfoStr, "userpwd"));
                isRemenberUser = Convert.ToBoolean(GlobleConfig.ReadXmlNode(loginInfoStr, "isremenberuser"));
                hqSelectIndex = Convert.ToInt32(GlobleConfig.ReadXmlNode(loginInfoStr, "selecthqindex"));
                nxSelectIndex = Convert.ToInt32(GlobleConfig.ReadXmlNode(loginInfoStr, "selectnxindex"));
                // Only the upper bound is checked; for example, a saved selecthqindex of 5 with
                // four hq servers becomes 0.
                if (hqSelectIndex >= HqServerList.Count)
                {
                    hqSelectIndex = 0;
                }
                if (nxSelectIndex >= NxServerList.Count)
                {
                    nxSelectIndex = 0;
                }
            }

            StringBuilder sb = new StringBuilder();
            // The script wires all form controls on load. LoginFun disables the button, then 100
            // ms later joins the selected option values, username, password and remember flag into
            // tags and navigates to "winform:" plus that text for native code to intercept. The
            // guest box fills and locks guest/guest or clears and unlocks the fields. The register
            // button is null-checked because it is only emitted when IsShowRegister is true.
            sb.Append("<!DOCTYPE html>\r\n" +
"<html lang='en' xmlns='http://www.w3.org/1999/xhtml'>\r\n" +
"<head>\r\n" +
"    <meta charset='utf-8' />\r\n" +
@"  <meta name='viewport' content='width=device-width'>
<meta name='viewport' content='width=device-width, initial-scale=1.0, minimum-scale=1.0, maximum-scale=1.0, user-scalable=no'>
" +
"    <title></title>\r\n" +
"    <style>\r\n" +
"        div, body {\r\n" +
"        padding:0;\r\n" +
"        margin:0;\r\n" +
"        }\r\n" +
"    </style>\r\n" +
"    <script>\r\n" +
"        window.onload = function () {\r\n" +

 "           \r\n"+
                  
"            var LoginBtn = document.getElementById('loginBtn');\r\n" +
"            var User_Txt = document.getElementById('user_text');\r\n" +
"            var Pwd_Txt = document.getElementById('pwd_text');\r\n" +
"            var CheckBtn = document.getElementById('checkBtn');\r\n" +
"            var Hq_SelectBtn = document.getElementById('hq_selectBtn');\r\n" +
"            var Nx_SelectBtn = document.getElementById('nx_selectBtn');\r\n" +
"            var registeredBtn = document.getElementById('registeredBtn');\r\n"+

 "\r\n"+
 "            var user_textformNode = document.getElementById('user_textform');\r\n" +
"            var passwordformNode = document.getElementById('passwordform');\r\n"  +
 
"            if(registeredBtn!=undefined&&registeredBtn!=null)\r\n" +
"            {\r\n" +
"              registeredBtn.onclick = function () {\r\n" +
"                            window.location.href = 'winform:registered';\r\n" +
"                        }\r\n" +
"            }  \r\n"+
 "          \r\n"+
            "            var LoginFun= function () {\r\n" +
"                LoginBtn.value = '正在登陆';\r\n" +
"                LoginBtn.disabled = 'disabled';\r\n" +
 "\r\n"+
"                setTimeout(function () { var navCodeStr = '<hqselect>' + Hq_SelectBtn.options[Hq_SelectBtn.selectedIndex].value.toString() + ' </hqselect><nxselect>' +\r\n" +
"                Nx_SelectBtn.options[Nx_SelectBtn.selectedIndex].value.toString() +\r\n" +
 "                    '</nxselect><username>' + User_Txt.value.toString() + '</username>' + '<pwd>' + Pwd_Txt.value.toString() + '</pwd><ischeck>' + CheckBtn.checked.toString() + '</ischeck>';\r\n" +
"                window.location.href = 'winform:' + navCodeStr; }, 100);\r\n" +
"            };\r\n" +
            "            var isGuestCheckNode = document.getElementById('isguest');\r\n" +
"            isGuestCheckNode.onclick = function () {\r\n" +
"                if (isGuestCheckNode.checked == true)\r\n" +
"                {\r\n" +
"                    User_Txt.value = 'guest';\r\n" +
"                    Pwd_Txt.value = 'guest';\r\n" +
"                   User_Txt.readOnly = 'readOnly';\r\n" +
"                    Pwd_Txt.readOnly = 'readOnly';\r\n" +
"                }\r\n" +
"                else {\r\n" +
"                    User_Txt.value = '';\r\n" +
"                    Pwd_Txt.value = '';\r\n" +
"                   User_Txt.readOnly = false;\r\n" +
"                    Pwd_Txt.readOnly = false;\r\n" +
"                }\r\n" +
"            }\r\n" +
"            User_Txt.onclick = function () {\r\n" +
"                if (isGuestCheckNode.checked == true) {\r\n" +
"                    alert('设置用户名或密码请先取消“游客登录”勾选框!');\r\n" +
"                }\r\n" +
"            }\r\n" +
"            Pwd_Txt.onclick = function () {\r\n" +
"                if (isGuestCheckNode.checked == true) {\r\n" +
"                    alert('设置用户名或密码请先取消“游客登录”勾选框!');\r\n" +
"                }\r\n" +
"            }\r\n"+

  "            user_textformNode.onsubmit=LoginFun;\r\n" +
"            passwordformNode.onsubmit=LoginFun;\r\n" +

"            LoginBtn.onclick =LoginFun;\r\n" +
"        };\r\n" +
"    </script>\r\n" +
"</head>\r\n" +
"<body style='background-color:black; padding-top:20px;'>\r\n" +
"    <div style='padding:20px;" +

 "margin:0 auto; border:1px solid white; width:250px; border-radius:10px;'>");

            // Each option's value is its list index, which is what LoginFunc later uses to index
            // HqServerList; server names are HTML-encoded.
            sb.Append(" <div style='color:white;'>数据服务器:</div> <div style='margin-left:20px;margin-top:5px;'><select id='hq_selectBtn' style='width:200px;height:30px;'>");

            for (int i = 0; i < HqServerList.Count; i++)
            {
                // Exactly one option gets selected, the clamped saved index or 0.
                if (i == hqSelectIndex)
                {
                    sb.Append("<option value='" + i + "' selected='selected'>" + WebUtility.HtmlEncode(HqServerList[i].ServerName) + "</option>");
                }
                else
                {
                    sb.Append("<option value='" + i + "'>" + WebUtility.HtmlEncode(HqServerList[i].ServerName) + "</option>");

                }

            }
            sb.Append(" </select> </div>");


            // Same layout as the hq select, built from NxServerList and nxSelectIndex.
            sb.Append(" <div style='color:white;margin-top:10px;'>内线服务器:</div><div style='margin-left:20px;margin-top:5px;'><select id='nx_selectBtn' style='width:200px;height:30px;'>");
            for (int i = 0; i < NxServerList.Count; i++)
            {
                if (i == nxSelectIndex)
                {
                    sb.Append("<option value='" + i + "' selected='selected'>" + WebUtility.HtmlEncode(NxServerList[i].ServerName) + "</option>");
                }
                else
                {
                    sb.Append("<option value='" + i + "'>" + WebUtility.HtmlEncode(NxServerList[i].ServerName) + "</option>");
                }
                   
            }
            sb.Append(" </select> </div>");


            // Guest detection ignores case; a guest name locks both inputs and pre-checks the
            // guest box, matching what the script does when the box is clicked.
            string isReadOnlyStr = "";
            string checkStr = "";
            if (userNameStr.ToLower() == "guest")
            {
                isReadOnlyStr = "readOnly = 'readOnly'";
                checkStr = "checked='checked'";
            }
            sb.Append(" <div style ='color:white;margin-top:10px;'>用户名:<input type='checkbox'  id='isguest' " + checkStr + " />" +
                "<span style='color:white;'>游客登录</span></div><div style='margin-left:20px;margin-top:5px;'>");

            // HtmlEncode escapes quotes, angle brackets and ampersands, so the username stays
            // inside the single-quoted value attribute.
            sb.Append("<form id='user_textform' action='winform:cancel'> <input id='user_text' type='text' " + isReadOnlyStr + " autocomplete='off' style='width:195px;height:30px;' value='" + WebUtility.HtmlEncode(userNameStr) + "' /></form>");


            sb.Append("</div>");
            sb.Append(" <div style='margin-top:10px;color:white;'>密码:</div> <div style='margin-left:20px;margin-top:5px;'>");


            // The decrypted saved password is pre-filled the same way, locked when the user is
            // guest.
            sb.Append("<form id='passwordform' action='winform:cancel'> <input id='pwd_text' type='password' " + isReadOnlyStr + " autocomplete='off' style='width:195px;height:30px;' value='" + WebUtility.HtmlEncode(pwd) + "' /></form>");

            sb.Append("</div>");
            sb.Append(" <div style='text-align:right; padding-right:20px;margin-top:15px;'>");
            sb.Append(" <a href='winform:forgetpwd' style='color:gray;'>忘记密码</a>&nbsp;&nbsp;");
            // Reflects the saved isremenberuser value, or true when nothing is saved.
            sb.Append(" <input type='checkbox' " + (isRemenberUser == true ? "checked='checked'" : "") + "id='checkBtn'/><span style='color:white;'>是否记住密码</span>");
            sb.Append("</div>");
            sb.Append(" <div style='text-align:center;margin-top:20px;'>");
            // IsShowRegister can be turned off by the server's "parament" data in
            // IntialServerInfo; with the register button the login button is 100px wide, without
            // it 200px.
            if (GlobleConfig.CurUserInfo.IsShowRegister)
            {
                sb.Append(" <input type='button' id='registeredBtn' value='注册' style='letter-spacing:10px;color:white; background-color:#2E8B57; border:1px solid white;border-radius:10px; width:100px;height:30px;' />&nbsp;&nbsp;");
                sb.Append("  <input type='button' id='loginBtn' value='登陆' style='letter-spacing:10px;color:white; background-color:#2E8B57; border:1px solid white;border-radius:10px; width:100px;height:30px;'/>");

            }
            else
            {
                sb.Append("  <input type='button' id='loginBtn' value='登陆' style='letter-spacing:10px;color:white; background-color:#2E8B57; border:1px solid white;border-radius:10px; width:200px;height:30px;'/>");

            }
            sb.Append("</div>");//footer

            // Closes the bordered container div opened in the first block, then body and html.
            sb.Append("</div></body></html>");


            return sb.ToString();
        }

        /// <summary>
        /// Fills both server lists in up to three tiers: the downloaded body, then the saved copy,
        /// then a built-in list. Each tier runs only while either list is empty. Entries are
        /// comma-separated "name|address" pairs; for example "a|x,b|y" yields two items named a and
        /// b. Each entry needs both parts, since index 1 is read directly. It ends by rebuilding
        /// the login HTML on the main thread, whichever tier supplied the data.
        /// </summary>
        private async void IntialServerInfo(string bodyInnerHtmlStr)
        {
            if (bodyInnerHtmlStr != null && bodyInnerHtmlStr != "")
            {
                string AllNxServerAddressStr = GlobleConfig.ReadXmlNode(bodyInnerHtmlStr, "nxserver");

                string AllHqServerAddressStr = GlobleConfig.ReadXmlNode(bodyInnerHtmlStr, "hqserver");

                // The download counts only when both nxserver and hqserver are non-empty;
                // otherwise the existing lists are kept and the later checks decide.
                if (!String.IsNullOrEmpty(AllNxServerAddressStr) && !String.IsNullOrEmpty(AllHqServerAddressStr))
                {
                    // If an update_url div is present, the awaited prompt comes before the lists
                    // are rebuilt; accepting opens the URL through Launcher.OpenAsync and then the
                    // method carries on.
                    string update_url = GlobleConfig.ReadXmlNodeById(bodyInnerHtmlStr, "div", "update_url");
                    if (update_url != "")
                    {
                        if ( await DisplayAlert("提示", "发现新版本，是否升级？", "升级", "取消"))
                        {
                           await Launcher.OpenAsync(update_url);
                        }
                    }

                    string parament = GlobleConfig.ReadXmlNodeById(bodyInnerHtmlStr, "div", "parament");
                    if (!String.IsNullOrEmpty(parament))
                    {
                        // A "no" value turns these flags off; no other value changes them here.
                        if (GlobleConfig.ReadXmlNode(parament, "showrgst") == "no")
                        {
                            GlobleConfig.CurUserInfo.IsShowRegister = false;
                        }
                        if (GlobleConfig.ReadXmlNode(parament, "showvippage") == "no")
                        {
                            GlobleConfig.CurUserInfo.IsShowVipPage = false;
                        }
                    }

                    string xmlNx = "<nxserver>" + AllNxServerAddressStr + "</nxserver>";

                    string xmlHq = "<hqserver>" + AllHqServerAddressStr + "</hqserver>";

                    string totalStrData = xmlNx + xmlHq;

                    // Saves the raw strings wrapped in nxserver and hqserver tags, the same format
                    // the saved-copy tier reads back.
                    DependencyService.Get<ISaveAndLoad>().SaveText(GlobleConfig.ServerConfigPath, totalStrData);


                    HqServerList = new List<ServerAddressItem>();


                    // RemoveEmptyEntries drops empty pieces, so a trailing comma or a doubled "||"
                    // adds no entry.
                    string[] HqArray = AllHqServerAddressStr.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);

                    foreach (string item in HqArray)
                    {
                        string[] itemArray = item.Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
                        HqServerList.Add(new ServerAddressItem() { ServerName = itemArray[0], ServerAddress = itemArray[1] });

                    }

                    NxServerList = new List<ServerAddressItem>();

                    string[] NxArray = AllNxServerAddressStr.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);

                    foreach (string item in NxArray)
                    {
                        string[] itemArray = item.Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
                        NxServerList.Add(new ServerAddressItem() { ServerName = itemArray[0], ServerAddress = itemArray[1] });

                    }

                }

            }

            // Reached with empty lists when the input was empty or lacked either tag; the saved
            // copy from an earlier successful download is then used.
            if (HqServerList == null || HqServerList.Count == 0 || NxServerList == null || NxServerList.Count == 0)
            {

                string myData = DependencyService.Get<ISaveAndLoad>().LoadText(GlobleConfig.ServerConfigPath);
                if (myData != "")
                {
                    string nxServerAddressStr = GlobleConfig.ReadXmlNode(myData, "nxserver");

                    string hqServerAddressStr = GlobleConfig.ReadXmlNode(myData, "hqserver");
                    if (!String.IsNullOrEmpty(nxServerAddressStr) && !String.IsNullOrEmpty(hqServerAddressStr))
                    {
                        HqServerList = new List<ServerAddressItem>();


                        string[] HqArray = hqServerAddressStr.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);

                        foreach (string item in HqArray)
                        {
                            string[] itemArray = item.Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
                            HqServerList.Add(new ServerAddressItem() { ServerName = itemArray[0], ServerAddress = itemArray[1] });

                        }

                        NxServerList = new List<ServerAddressItem>();

                        string[] NxArray = nxServerAddressStr.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);

                        foreach (string item in NxArray)
                        {
                            string[] itemArray = item.Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
                            NxServerList.Add(new ServerAddressItem() { ServerName = itemArray[0], ServerAddress = itemArray[1] });

                        }

                    }
                }
            }


            // Last resort with four hq and four nx entries in matching order, so both selects
            // always offer options.
            if (HqServerList == null || HqServerList.Count == 0 || NxServerList == null || NxServerList.Count == 0)
            {
                HqServerList = new List<ServerAddressItem>();
                HqServerList.Add(new ServerAddressItem() { ServerName = "中国电信1", ServerAddress = "http://ylwebdx1.market.example:4080/ylhttp/web/v450" });
                HqServerList.Add(new ServerAddressItem() { ServerName = "中国电信2", ServerAddress = "http://ylwebdx2.market.example:4080/ylhttp/web/v450" });
                HqServerList.Add(new ServerAddressItem() { ServerName = "中国网通1", ServerAddress = "http://ylwebwt1.market.example:4080/ylhttp/web/v450" });
                HqServerList.Add(new ServerAddressItem() { ServerName = "测试", ServerAddress = "http://203.0.113.6:4080/ylhttp/web/v450" });


                NxServerList = new List<ServerAddressItem>();
                NxServerList.Add(new ServerAddressItem() { ServerName = "中国电信1", ServerAddress = "http://vipdx1.market.example" });
                NxServerList.Add(new ServerAddressItem() { ServerName = "中国电信2", ServerAddress = "http://vipdx2.market.example" });
                NxServerList.Add(new ServerAddressItem() { ServerName = "中国网通1", ServerAddress = "http://vipwt1.market.example" });
                NxServerList.Add(new ServerAddressItem() { ServerName = "测试", ServerAddress = "http://viptest.market.example" });
            }





            // HTML generation and loading are queued to the main thread because this method can be
            // reached from web view callbacks.
            Device.BeginInvokeOnMainThread(() => {
                string loginHtmlStr = CreateLoginHtml();
                LoginWebView.myLoadHtml(loginHtmlStr);
            });





        }

        /// <summary>
        /// Runs once per form submission. IsShowNx is reset first so only a successful nx login in
        /// LoginNxServerFun sets it again. With a non-empty name and password it stores the name
        /// and encrypted password in CurUserInfo and picks both servers by the indexes from the
        /// page. The indexes are only valid while the lists match the options the page was built
        /// from. The button reset script restores the label and re-enables the button that the
        /// page's LoginFun disabled.
        /// </summary>
        private async void LoginFunc(int hqSelectIndex, int nxSelectIndex, string userName, string pwd, bool isRemenber)
        {
            GlobleConfig.CurUserInfo.IsShowNx = false;
            if (!String.IsNullOrEmpty(userName) && !String.IsNullOrEmpty(pwd))
            {
                GlobleConfig.CurUserInfo.UserLoginName = userName;
                GlobleConfig.CurUserInfo.UserLoginPwd = DependencyService.Get<IClsCrypto>().EncryptUser(pwd);
                // The indexes come from the option values CreateLoginHtml wrote from these same
                // lists.
                string hqServerStr = HqServerList[hqSelectIndex].ServerAddress;
                string nxServerStr = NxServerList[nxSelectIndex].ServerAddress;

                GlobleConfig.CurUserInfo.SelectHqServerAddress = hqServerStr;
                GlobleConfig.CurUserInfo.SelectNXServerAddress = nxServerStr;

                if (DependencyService.Get<INetWork>().IsNetworkAvailable())
                {
                    // Saves the tags CreateLoginHtml reads back, with the password already
                    // encrypted; the "true" literal means a saved file always re-checks the
                    // remember box.
                    if (isRemenber)
                    {
                        string tempUserInfoData = "<username>" + GlobleConfig.CurUserInfo.UserLoginName + "</username>";
                        string pwdStr = "<userpwd>" + GlobleConfig.CurUserInfo.UserLoginPwd + "</userpwd>";
                        string hqIndexStr = "<selecthqindex>" + hqSelectIndex + "</selecthqindex>";
                        string nxIndexStr = "<selectnxindex>" + nxSelectIndex + "</selectnxindex>";
                        string isRemeberUserStr = "<isremenberuser>true</isremenberuser>";
                        string strData = tempUserInfoData + pwdStr + hqIndexStr + nxIndexStr + isRemeberUserStr;
                        DependencyService.Get<ISaveAndLoad>().SaveText(GlobleConfig.UserConfigPath, strData);
                    }
                    else
                    {
                        //不记住密码时清除以前保存的帐号
                        DependencyService.Get<ISaveAndLoad>().SaveText(GlobleConfig.UserConfigPath, "");
                    }

                    // Guest logins skip both server logins and open MainContentPage at once; 5
                    // seconds later the button is reset so the form works again when the modal
                    // page is closed.
                    if (GlobleConfig.CurUserInfo.UserLoginName.ToLower().Trim() == "guest")
                    {
                                await this.Navigation.PushModalAsync(new MainContentPage(), false);
                                Device.StartTimer(TimeSpan.FromSeconds(5),
                                () =>
                                {
                                    string js = "document.getElementById('loginBtn').value='登陆';document.getElementById('loginBtn').removeAttribute('disabled');";
                                    LoginWebView.myEvalJavaScript(js);
                                    return false;

                                });
                       
                    }
                    else
                    {

                   
                    Device.BeginInvokeOnMainThread(()=> {
                        hudView.Show("正在登陆行情服务器...");
                        });
                        // Keeps the hq address up to "/web/" and appends the login page; for an
                        // address ending in "/ylhttp/web/v450" the result ends in
                        // "/ylhttp/xlogin.aspx?…". An address without "/web/" gives IndexOf -1,
                        // and Substring then throws.
                        string loginUrl = hqServerStr.Substring(0, hqServerStr.IndexOf("/web/")) +
                        "/xlogin.aspx?clienttype=" + GlobleConfig.ClientType +
                            "&version=" + GlobleConfig.curVersion +
                            "&ostype=" + GlobleConfig.OsType +
                            "&dtype=" + GlobleConfig.CurDeviceType;

                        // The post body carries the user id, the encrypted password and the chosen
                        // nx server address, with gourl left empty.
                        string postData = "userid=" + GlobleConfig.CurUserInfo.UserLoginName +
                            "&en_psw=" + GlobleConfig.CurUserInfo.UserLoginPwd +
                            "&vipserver=" + nxServerStr +
                            "&gourl=";


                        // The hq POST is queued and LoginNxServerFun starts straight after,
                        // without waiting; hq failures are reported separately by the
                        // HqLoginWebview handlers.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            HqLoginWebview.MyLoadUrlPostFun(loginUrl, postData);
                        });



                        LoginNxServerFun();
                        }
                




                    // Runs for both the guest path and the server-login path once they have been
                    // started.
                    Device.BeginInvokeOnMainThread(() => {
                        hudView.Dismiss();
                    });
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() => {
                        hudView.Show("正在登陆...");
                    });
                    // Without a network the user can still open MainContentPage offline; choosing
                    // the other button only resets the login button.
                    if (await DisplayAlert("提示", "网络连接异常,请检查网络是否畅通!是否继续离线浏览？", "离线浏览", "取消"))
                    {
                        await this.Navigation.PushModalAsync(new MainContentPage(), false);
                        Device.StartTimer(TimeSpan.FromSeconds(5),
                        () =>
                        {
                            string js = "document.getElementById('loginBtn').value='登陆';document.getElementById('loginBtn').removeAttribute('disabled');";
                            LoginWebView.myEvalJavaScript(js);
                            return false;

                        });
                    }
                    else
                    {
                        string js = "document.getElementById('loginBtn').value='登陆';document.getElementById('loginBtn').removeAttribute('disabled');";
                        LoginWebView.myEvalJavaScript(js);
                    }
                    Device.BeginInvokeOnMainThread(() => {
                        hudView.Dismiss();
                    });
                }
            }
            else
            {
                // An empty name or password only alerts and resets the button; nothing is saved
                // and no request is made.
                await DisplayAlert("提示", "密码或用户名有误！", "确定");
                string js = "document.getElementById('loginBtn').value='登陆';document.getElementById('loginBtn').removeAttribute('disabled');";
                LoginWebView.myEvalJavaScript(js);
                Device.BeginInvokeOnMainThread(() => {
                    hudView.Dismiss();
                });
            }

        }




        /// <summary>
        /// Logs into the nx server and decides whether to open MainContentPage. It builds the login
        /// URL from SelectNXServerAddress, a key/value list of device and app details, and a form
        /// string with the user id and encrypted password. It runs INxLoginHelper.LoginNx on a
        /// worker thread so the UI is not blocked.
        /// </summary>
        private async void LoginNxServerFun()
        {
            Device.BeginInvokeOnMainThread(()=> {
                hudView.Show("正在登陆内线服务器...");

            });
           
            // Same query string as the hq login, appended to the full nx address rather than to a
            // cut prefix.
            string nxServerCmdStr = GlobleConfig.CurUserInfo.SelectNXServerAddress +
    "/xlogin.aspx?clienttype=" + GlobleConfig.ClientType +
        "&version=" + GlobleConfig.curVersion +
        "&ostype=" + GlobleConfig.OsType +
        "&dtype=" + GlobleConfig.CurDeviceType;

            List<KeyValueDataItem> MyDevLoginList = new List<KeyValueDataItem>();

            // pmsn carries PushMsn only on iOS; other platforms send the literal text "null".
            if (Device.RuntimePlatform == Device.iOS)
            {
                MyDevLoginList.Add(new KeyValueDataItem { MyKey = "pmsn", MyValue = GlobleConfig.CurUserInfo.PushMsn });
            }
            else
            {
                MyDevLoginList.Add(new KeyValueDataItem { MyKey = "pmsn", MyValue = "null" });
            }

            // The phone number entry is added only on Android, so the list has one more item
            // there.
            if (Device.RuntimePlatform == Device.Android)
            {
                MyDevLoginList.Add(new KeyValueDataItem { MyKey = "tel", MyValue = DependencyService.Get<ICustomDeviceInfo>().GetCustomDevicePhoneNum() });
            }

            MyDevLoginList.Add(new KeyValueDataItem { MyKey = "secstring", MyValue = GlobleConfig.CurUserInfo.Secstring });
            MyDevLoginList.Add(new KeyValueDataItem { MyKey = "softtype", MyValue = GlobleConfig.CurUserInfo.Softtype });
            MyDevLoginList.Add(new KeyValueDataItem { MyKey = "version", MyValue = GlobleConfig.CurUserInfo.Version });
            MyDevLoginList.Add(new KeyValueDataItem { MyKey = "clientype", MyValue = GlobleConfig.CurUserInfo.Clientype });
            MyDevLoginList.Add(new KeyValueDataItem { MyKey = "softsn", MyValue = GlobleConfig.CurUserInfo.Softsn });
            MyDevLoginList.Add(new KeyValueDataItem { MyKey = "app", MyValue = GlobleConfig.CurUserInfo.AppName });
            MyDevLoginList.Add(new KeyValueDataItem { MyKey = "ostype", MyValue = GlobleConfig.OsType });
            MyDevLoginList.Add(new KeyValueDataItem { MyKey = "dtype", MyValue = GlobleConfig.CurDeviceType.ToString() });


            string dataPama = "txuserid=" + GlobleConfig.CurUserInfo.UserLoginName +
                "&txpassword=" + GlobleConfig.CurUserInfo.UserLoginPwd +
                "&softtype=" + GlobleConfig.CurUserInfo.Softtype;

            //登陆请求在后台线程执行，不阻塞界面
            string dataResult = await Task.Run(() => DependencyService.Get<INxLoginHelper>().LoginNx(nxServerCmdStr, MyDevLoginList, dataPama));


            // Every branch below assigns this. In each failure alert the accept button returns
            // true, which keeps the user on the form, while the other button returns false and
            // continues to MainContentPage.
            bool isToLogin = true;
            // Checks run in order: an "error" prefix (shown as M0 with "error:" removed), empty
            // NxLoginCookies (M1), an empty result (M2), no divnetkey text (M3), then parsing.
            if (dataResult.StartsWith("error"))
            {
                isToLogin = await DisplayAlert("提示", "内线服务器登陆失败，是否重新登陆？M0" + dataResult.Replace("error:", ""), "重新登陆", "继续");
            }
            else if (String.IsNullOrEmpty(GlobleConfig.CurUserInfo.NxLoginCookies))
            {
                isToLogin = await DisplayAlert("提示", "身份验证失败，是否重新登陆？M1", "重新登陆", "继续");
            }
            else if (String.IsNullOrEmpty(dataResult))
            {
                isToLogin = await DisplayAlert("提示", "内线服务器登陆失败，是否重新登陆？M2", "重新登陆", "继续");
            }
            else if (dataResult.IndexOf("divnetkey") < 0)
            {
                isToLogin = await DisplayAlert("提示", "内线服务器登陆失败，是否重新登陆？M3", "重新登陆", "继续");
            }
            else
            {
                string netKeyData = GlobleConfig.ReadXmlNodeById(dataResult, "div", "divnetkey");
                string userIdData = GlobleConfig.ReadXmlNodeById(dataResult, "div", "divuserid");
                // divmsg is stripped of markup by GlobleConfig.striphtml before it can be used as
                // alert text.
                string msgData = GlobleConfig.striphtml(GlobleConfig.ReadXmlNodeById(dataResult, "div", "divmsg"));

                if (String.IsNullOrEmpty(netKeyData) || String.IsNullOrEmpty(userIdData))
                {
                    // A server message, when present, replaces the generic M4 text and gets the
                    // retry question appended.
                    string alertMsgStr = (String.IsNullOrEmpty(msgData)) ? "内线服务器登陆失败，是否重新登陆？M4" : msgData+"是否重新登陆？";
                    isToLogin = await DisplayAlert("提示", alertMsgStr, "重新登陆", "继续");
                }
                else
                {
                    // Success enables the nx features, stores NetKey and Userid, and skips the
                    // prompt.
                    GlobleConfig.CurUserInfo.IsShowNx = true;
                    isToLogin = false;
                    GlobleConfig.CurUserInfo.NetKey = netKeyData;
                    GlobleConfig.CurUserInfo.Userid = userIdData;
                }



            }
            // Continuing opens MainContentPage and resets the button 5 seconds later; retrying
            // resets it at once so the user can submit again.
            if (!isToLogin)
            {
                await this.Navigation.PushModalAsync(new MainContentPage(), false);
                Device.StartTimer(TimeSpan.FromSeconds(5),
                () =>
                {
                    string js = "document.getElementById('loginBtn').value='登陆';document.getElementById('loginBtn').removeAttribute('disabled');";
                    LoginWebView.myEvalJavaScript(js);
                    return false;

                });
            }
            else
            {
                string js = "document.getElementById('loginBtn').value='登陆';document.getElementById('loginBtn').removeAttribute('disabled');";
                LoginWebView.myEvalJavaScript(js);
            }
            Device.BeginInvokeOnMainThread(() => { 
                hudView.Dismiss();
            });

        }

    }
}
