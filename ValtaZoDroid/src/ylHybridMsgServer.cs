/*
 * A started Android service that owns the polling MessageThread and turns the messages it reports
 * into status-bar notifications. OnStartCommand creates the thread once per service instance and
 * returns Sticky. OnDestroy drops the thread and starts the service again as a foreground service
 * with a "foreground" extra, which makes the next OnStartCommand post the ongoing notification.
 * Message notifications are built on the polling thread, each with an id taken from its message
 * id.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Java.Lang;
using Android.Views;

namespace ValtaZo.Droid
{
    [Service(Name = "com.cfiir.ylhybridpushservice")]
    [IntentFilter(new string[] { ylHybridMsgServer.PushServerAction })]
    public class ylHybridMsgServer : Service
    {
        public const string PushServerAction = "com.cfiir.service.pushmessageservice";

        public static readonly string CHANNEL_ID = "cficn_notification";
        //以前台服务重启时的常驻通知Id
        public const int ForegroundNotifyId = int.MaxValue;

        // Null until the first OnStartCommand, and null again after OnDestroy.
        public MessageThread messageThread;
        public NotificationManager messageNotificationManager;


        public override IBinder OnBind(Intent intent)
        {
            return null;
        }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            //实例化通知栏
            messageNotificationManager = (NotificationManager)GetSystemService(Context.NotificationService);
            //由OnDestroy以前台服务重启时，须调用StartForeground，否则Android 8及以上几秒后结束应用
            if (intent != null && intent.GetBooleanExtra("foreground", false))
            {
                // A null intent, which is what a Sticky restart by the system delivers, skips
                // this, so only the restart from OnDestroy posts the ongoing notification under
                // the fixed id int.MaxValue.
                StartForeground(ForegroundNotifyId, new Android.Support.V4.App.NotificationCompat.Builder(this, CHANNEL_ID)
                    .SetSmallIcon(Resource.Drawable.cficnLogo).SetContentTitle("行情资讯").SetContentText("消息推送服务运行中").Build());
            }
            //开启线程，服务运行中再次启动时沿用已开启的线程
            if (messageThread == null)
            {
                // The handler is attached before Start so that no report is raised without a
                // subscriber.
                messageThread = new MessageThread(this);
                messageThread.NotifyMessage += messageThread_NotifyMessage;
                messageThread.Start();
            }
            base.OnStartCommand(intent, flags, startId);
            // Sticky asks the system to recreate the service after it is killed.
            return StartCommandResult.Sticky;
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            //销毁线程
            if (messageThread != null)
            {
                messageThread.Dispose();
                messageThread = null;
            }
            Intent localIntent = new Intent(this, typeof(ylHybridMsgServer));
            // Read back in OnStartCommand to decide whether to call StartForeground.
            localIntent.PutExtra("foreground", true);
            //启动自己
            StartForegroundService(localIntent);
        }

        void messageThread_NotifyMessage(List<ylHybridMessage> msgList)
        {
            if (msgList == null) { return; }
            if (msgList.Count <= 0) { return; }
            //检查消息列表数量
            for (int index = 0; index < msgList.Count; index++)
            {
                ylHybridMessage curMsg = msgList[index];
                if (!string.IsNullOrEmpty(curMsg.messageid) && !string.IsNullOrEmpty(curMsg.message))
                {
                    //创建一个通知PendingIntent并发送
                    PendingIntent contentIntent = ylHybridMsgConfig.getPendingIntent(this, curMsg.showtype, curMsg.message, curMsg.messageid, "cficn");

                    //构造一个通知对象
                    Notification notification = new Android.Support.V4.App.NotificationCompat.Builder(this,CHANNEL_ID)
                    .SetSmallIcon(Resource.Drawable.cficnLogo)
                    .SetTicker("您有新消息，请查收！")
                    .SetContentTitle(curMsg.message)
                    .SetContentText("点击查看具体内容!")
                    .SetContentIntent(contentIntent)
                    .SetNumber(1)
                    .Build()
                    ;
                    // AutoCancel removes the notification when it is tapped; Defaults.All adds the
                    // default sound, vibration and lights.
                    notification.Flags = NotificationFlags.AutoCancel;
                    notification.Defaults = NotificationDefaults.All;
                    // Same derivation as the request code in getPendingIntent, e.g. "ABCDEFGH42"
                    // gives id 42, so a later message with the same tail replaces the earlier
                    // notification.
                    string noteId = curMsg.messageid.Remove(0, 8);
                   
                    //发送通知
                    try
                    {
                        messageNotificationManager.Notify(Convert.ToInt32(noteId), notification);
                    }
                    catch (System.Exception ex)
                    {

                    }
                   
                }
            }
        }
    }
}
