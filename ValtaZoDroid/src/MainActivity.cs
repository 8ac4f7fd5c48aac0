/*
 * Hosts the Xamarin.Forms app as the launcher activity and connects Android platform events to it.
 * OnCreate initialises Essentials and Forms, sets up sound and the notification channel, loads
 * App, starts the push service and schedules a service to run every minute. The Back key and
 * tapped notifications are routed to the topmost modal page, but only when that page is a
 * MainContentPage, whose own methods do the navigation, refresh or command handling. Notification
 * intents reach OnNewIntent, which handles "cfinx" messages from the user's cached list and hands
 * every other type to PushMessageHandle. The mainApp field, set in OnCreate, is the state all
 * these handlers read.
 */
using System;
using System.Linq;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Xamarin.Forms.Platform.Android;
using Android.Widget;
using Android.Views;

namespace ValtaZo.Droid
{
    /// <summary>
    /// SingleTask makes a relaunch from a notification reuse this instance and deliver its intent
    /// through OnNewIntent. Listing ScreenSize and Orientation keeps a rotation from recreating the
    /// activity and rebuilding mainApp.
    /// </summary>
    [Activity(Label = "行情资讯", Theme = "@style/MainTheme", MainLauncher = true,
        LaunchMode = LaunchMode.SingleTask, ConfigurationChanges = ConfigChanges.ScreenSize
    | ConfigChanges.Orientation)]
    public class MainActivity : FormsAppCompatActivity
    {
        /// <summary>
        /// Assigned once in OnCreate; the key and message handlers read its RootNavigate modal
        /// stack, so they depend on OnCreate having run first.
        /// </summary>
        private App mainApp = null;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Both Init calls come before App is constructed, since Forms pages and Essentials
            // APIs need the platform set up first.
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            Xamarin.Forms.Forms.Init(this, savedInstanceState);

            SoundConfigAndroid.InitialSound();
            // Created before the push service starts, so notifications posted under this channel
            // id on API 26+ already have a channel.
            CreateNotificationChannel();
            // LayoutInDisplayCutoutMode exists only from API 28; Never keeps the window content
            // out of any display cutout area.
            if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.P)
            {
                Window.Attributes.LayoutInDisplayCutoutMode = Android.Views.LayoutInDisplayCutoutMode.Never;
            }
            mainApp = new App();
            LoadApplication(mainApp);
            //启动消息推送服务
            ylHybridMsgConfig.StartPushService(this);
            //启动定时服务
            var alarm = (AlarmManager)Application.Context.GetSystemService(Context.AlarmService);
            // The service is addressed by its action string, so it must declare a matching intent
            // filter.
            var alarmIntent = new Intent(ylHybridCheckPushService.PushServerAction);
            // CancelCurrent cancels any earlier PendingIntent for the same intent and request code
            // 0, so a second run of OnCreate does not leave the old one active.
            PendingIntent pintent = PendingIntent.GetService(Application.Context, 0, alarmIntent, PendingIntentFlags.CancelCurrent);
            // A trigger time of 0 is already past, so the first check fires at once and then
            // repeats every minute. Rtc does not wake the device; alarms
            // due while it sleeps are delivered on wake.
            alarm.SetRepeating(AlarmType.Rtc, 0, 60*1000, pintent);

            //捕获线程异常
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
        }

        protected override void OnDestroy()
        {
            // The AppDomain outlives this activity; removing the handler stops it from holding the
            // destroyed activity and showing a Toast through it.
            AppDomain.CurrentDomain.UnhandledException -= CurrentDomain_UnhandledException;
            base.OnDestroy();
        }

        /// <summary>
        /// This only shows the error text; it does not keep the process from ending. The exception
        /// may come on any thread, and a Toast is made on the UI thread.
        /// </summary>
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            RunOnUiThread(() =>
            {
                Toast toast = Toast.MakeText(this, e.ExceptionObject.ToString(), ToastLength.Long);
                toast.SetGravity(GravityFlags.Center, 0, 0);
                toast.Show();
            });
        }

        /// <summary>
        /// Every Back key-down is consumed by returning true, so the system never closes the
        /// activity through Back. Only a topmost MainContentPage gets to act, through
        /// GoBackFunction.
        /// </summary>
        public override bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e)
        {
            if (keyCode == Keycode.Back && e.Action == KeyEventActions.Down)
            {
                if (mainApp.RootNavigate.Navigation.ModalStack!=null&&mainApp.RootNavigate.Navigation.ModalStack.Count > 0)
                {
                  var page=  mainApp.RootNavigate.Navigation.ModalStack[mainApp.RootNavigate.Navigation.ModalStack.Count - 1];
                   
                    // An exact type comparison, so a subclass of MainContentPage on top would not
                    // receive the Back press.
                    if(page.GetType()== typeof(MainContentPage))
                    {
                       MainContentPage mainPage = page as MainContentPage;
                        mainPage.GoBackFunction();
                    }
                }
                return true;
            }
            return base.OnKeyDown(keyCode, e);
        }

        private void CreateNotificationChannel()
        {
            if (Android.OS.Build.VERSION.SdkInt < BuildVersionCodes.O)
            {
                // Notification channels are new in API 26 (and not a part of the
                // support library). There is no need to create a notification
                // channel on older versions of Android.
                return;
            }

            // The same text is used as the channel name and description that the user sees in
            // system notification settings.
            string name = "行情资讯";
            string description = "行情资讯";
            // The id must match the one ylHybridMsgServer uses when posting. Creating a channel
            // whose id already exists does not add a second channel.
            var channel = new NotificationChannel(ylHybridMsgServer.CHANNEL_ID, name, NotificationImportance.Default)
            {
                Description = description
            };

            var notificationManager = (NotificationManager)GetSystemService(Android.Content.Context.NotificationService);
            notificationManager.CreateNotificationChannel(channel);
        }

        protected override void OnNewIntent(Android.Content.Intent intent)
        {
            base.OnNewIntent(intent);
            // GetString returns null for a missing key, so these may end up null rather than empty
            // when Extras exists.
            string mMessage = string.Empty;
            string mMessageid = string.Empty;
            string mShowtype = string.Empty;
            string mNotifyType = string.Empty;
            if (intent.Extras != null)
            {
                mMessage = intent.Extras.GetString("message");
                mMessageid = intent.Extras.GetString("messageid");
                mShowtype = intent.Extras.GetString("showtype");
                mNotifyType= intent.Extras.GetString("notifytype");

                // "cfinx" messages are shown from the locally held NxMessagaList rather than
                // fetched, and no dialog appears when no entry has the given messageid.
                if (mNotifyType=="cfinx")
                {
                    if(GlobleConfig.CurUserInfo.NxMessagaList!=null&& GlobleConfig.CurUserInfo.NxMessagaList.Count > 0)
                    {
                        // When several entries share the messageid, only the first is shown and
                        // marked read.
                        var findMessage = GlobleConfig.CurUserInfo.NxMessagaList.Where(q => q.messageid == mMessageid).ToList();
                        if (findMessage != null && findMessage.Count > 0)
                        {
                            AlertDialog.Builder alert = new AlertDialog.Builder(this);
                            alert.SetTitle("内线消息:");
                            // createtime is parsed by Convert.ToDateTime and reduced to time of
                            // day, so a message at 9:30:05 shows as "09:30:05 " followed by its
                            // text.
                            alert.SetMessage(Convert.ToDateTime(findMessage[0].createtime).ToString("HH:mm:ss") + " " + findMessage[0].message);
                            alert.SetPositiveButton("确定", (senderAlert, args) =>
                            {
                                // The message counts as read only once OK is pressed; the main
                                // page then reloads its list with the arguments (true, false).
                                findMessage[0].IsRead = true;
                                if (mainApp.RootNavigate.Navigation.ModalStack != null && mainApp.RootNavigate.Navigation.ModalStack.Count > 0)
                                {
                                    var page = mainApp.RootNavigate.Navigation.ModalStack[mainApp.RootNavigate.Navigation.ModalStack.Count - 1];

                                    if (page.GetType() == typeof(MainContentPage))
                                    {
                                        MainContentPage mainPage = page as MainContentPage;
                                        mainPage.RefreshMessageList(true, false);
                                    }
                                }

                            });
                            alert.Show();
                        }
                    }
                    
                }
                else
                {
                    // Every other notify type, including a missing one, is dispatched on showType.
                    PushMessageHandle(mShowtype, mMessageid, mMessage);
                }
            }
        }

        //消息处理
        public void PushMessageHandle(string showType, string messageid, string message)
        {
            if (showType == "msgbox")
            {
                AlertDialog.Builder alert = new AlertDialog.Builder(this);
                alert.SetTitle("消息提示:");
                alert.SetMessage(message);
                alert.SetPositiveButton("确定", (senderAlert, args) =>
                {
                   
                });
                alert.Show();
            }
            else if (showType == "cfinews")
            {
                // With no MainContentPage on top, the user is taken as not logged in, and a Toast
                // asking them to log in first is shown.
                if (mainApp.RootNavigate.Navigation.ModalStack != null && mainApp.RootNavigate.Navigation.ModalStack.Count > 0)
                {
                    var page = mainApp.RootNavigate.Navigation.ModalStack[mainApp.RootNavigate.Navigation.ModalStack.Count - 1];

                    if (page.GetType() == typeof(MainContentPage))
                    {
                        //此种消息类型点击后使用应用内窗口打开新闻
                        string messageUrl = "msg.news.example:4080/ylhttp";
                        // The auth value is the EncodeMd5 result of a fixed key, and Softsn is
                        // passed for two of the arguments.
                        string messageAuth = ylHybridMsgConfig.EncodeMd5("YOUR_MESSAGE_AUTH_KEY");
                        var getCurMessage = ylHybridMsgConfig.GetMessageWithMessagaid(messageUrl, GlobleConfig.CurUserInfo.Softsn, messageAuth, GlobleConfig.CurUserInfo.Softsn, messageid, GlobleConfig.curVersion);
                        // The dialog appears only when the lookup returns at least one entry, and
                        // only the first entry's showpara is used.
                        if (getCurMessage.Count > 0)
                        {
                            AlertDialog.Builder alert = new AlertDialog.Builder(this);
                            alert.SetTitle("消息提示:");
                            alert.SetMessage(message);
                            alert.SetPositiveButton("查看", (senderAlert, args) =>
                            {
                                // The top page is checked again on click, because the modal stack
                                // may have changed while the dialog was open.
                                if (mainApp.RootNavigate.Navigation.ModalStack != null && mainApp.RootNavigate.Navigation.ModalStack.Count > 0)
                                {
                                    var page1 = mainApp.RootNavigate.Navigation.ModalStack[mainApp.RootNavigate.Navigation.ModalStack.Count - 1];

                                    if (page1.GetType() == typeof(MainContentPage))
                                    {
                                        // showpara becomes the id query value: showpara "123"
                                        // gives "...newspage.aspx?id=123&optype=android" after the
                                        // command prefix, which ProcessingCommand parses.
                                        string clickUrl = "winform:other:jump:nothing:http://www.news.example/newspage.aspx?id=" + getCurMessage[0].showpara + "&optype=android";
                                        // Formal devices use the mobile host instead of the
                                        // default one.
                                        if (GlobleConfig.CurDeviceType == CustomDeviceType.Formal)
                                        {
                                            clickUrl = "winform:other:jump:nothing:http://m.news.example/newspage.aspx?id=" + getCurMessage[0].showpara + "&optype=android";
                                        }
                                       
                                        MainContentPage mainPage = page1 as MainContentPage;
                                        mainPage.ProcessingCommand(clickUrl, null);
                                    }
                                }
                            });
                            alert.SetNegativeButton("取消", (senderAlert, args) =>
                            {

                            });
                            alert.Show();
                        }
                    }
                    else
                    {
                        Toast.MakeText(this, "请先登录！", ToastLength.Long).Show();
                    }
                }
                else
                {
                    Toast.MakeText(this, "请先登录！", ToastLength.Long).Show();
                }
}
            else if (showType == "redirect")
            {
                // Unlike "cfinews", this path needs no MainContentPage on top before fetching the
                // message.
                string messageUrl = "msg.news.example:4080/ylhttp";
                string messageAuth = ylHybridMsgConfig.EncodeMd5("YOUR_MESSAGE_AUTH_KEY");
                var getCurMessage = ylHybridMsgConfig.GetMessageWithMessagaid(messageUrl, GlobleConfig.CurUserInfo.Softsn, messageAuth, GlobleConfig.CurUserInfo.Softsn, messageid, GlobleConfig.curVersion);
                if (getCurMessage.Count > 0)
                {
                    AlertDialog.Builder alert = new AlertDialog.Builder(this);
                    alert.SetTitle("消息提示:");
                    alert.SetMessage(message);
                    alert.SetPositiveButton("跳转", (senderAlert, args) =>
                    {
                        // showpara is treated here as a complete URI rather than an article id.
                        string clickUrl = getCurMessage[0].showpara;

                        // ACTION_VIEW with the URI as data lets Android pick an installed app that
                        // handles it, such as a browser for an http link.
                        Intent intent = new Intent();
                        intent.SetAction("android.intent.action.VIEW");
                        Android.Net.Uri content_url = Android.Net.Uri.Parse(clickUrl);
                        intent.SetData(content_url);
                        StartActivity(intent);
                    });
                    alert.SetNegativeButton("取消", (senderAlert, args) =>
                    {

                    });
                    alert.Show();
                }
            }
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            // Essentials gets the results first so its pending permission requests complete, then
            // the base activity handles them.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

      
    }
}
