/*
 * An IntentService registered for its own action. Each intent it handles on its worker thread
 * calls StartPushService, which starts the message push service unless it is already running.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Java.Lang;

namespace ValtaZo.Droid
{
    [Service]
    [IntentFilter(new string[] { ylHybridCheckPushService.PushServerAction })]
    public class ylHybridCheckPushService : IntentService
    {
        public const string PushServerAction = "com.cfiir.service.checkpushservice";

        public ylHybridCheckPushService()
        {
        }

        public override Android.OS.IBinder OnBind(Intent intent)
        {
            return null;
        }
        protected override void OnHandleIntent(Intent intent)
        {
            ylHybridMsgConfig.StartPushService(this);
        }
    }
}
