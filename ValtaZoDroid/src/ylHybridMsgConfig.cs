/*
 * Shared helpers for the push feature: checking for and starting the push service, building the
 * tap intent for a message notification, and talking to the message server over HTTP. The three
 * server calls build a query URL on ylmessage.aspx with URL-encoded credentials and download it
 * with ylHybridServerClient under a timeout. When the download fails they return an empty string
 * or an empty list instead of throwing. MessageThread calls GetLastMessagaid first and calls
 * GetMessageListWithLastMessagaid only when the id has grown; EncodeMd5 produces the password
 * value they send.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Java.Lang;
using System.Text;
using System.Net;

namespace ValtaZo.Droid
{
    public class ylHybridMsgConfig
    {
        /// <summary>
        /// 判断服务是否已经启动
        /// </summary>
        /// <param name="context">上下文环境变量</param>
        /// <param name="serviceName">服务全名</param>
        /// <returns></returns>
        public static bool isServiceStarted(Context context, string serviceName)
        {
            // Returns false both when no match is found and when the query throws
            // SecurityException.
            bool isStarted = false;
            try
            {
                ActivityManager myManager = (ActivityManager)context.GetSystemService(Context.ActivityService);
                // int.MaxValue asks for every running service; matching is on the fully qualified
                // class name, which must equal the Name in the service's attribute.
                IList<ActivityManager.RunningServiceInfo> runningService = myManager.GetRunningServices(int.MaxValue);
                foreach (ActivityManager.RunningServiceInfo runService in runningService)
                {
                    if (runService.Service.ClassName.Equals(serviceName))
                    {
                        isStarted = true;
                        break;
                    }
                }
            }
            catch (Java.Lang.SecurityException ex)
            {

            }
            return isStarted;
        }

        //启动手机消息推送后台服务
        public static void StartPushService(Context curContext)
        {
            //已启动的服务按mainfest注册里的服务名称(ylHybridMsgServer的Service Name)查找，启动时按服务的action
            if (!isServiceStarted(curContext, "com.cfiir.ylhybridpushservice"))
            {
                // Repeated calls start the service only while it is not running; Android 5.0 and
                // later refuse to start a service from an implicit intent, which the package set
                // below avoids.
                Intent intent = new Intent(ylHybridMsgServer.PushServerAction);
                //因为服务名称是唯一的，这样在手机安装到其他应用的时候能保证能够找到
                intent.SetPackage(curContext.PackageName);
                curContext.StartService(intent);
            }
        }



        public static PendingIntent getPendingIntent(Context context, string showType, string message, string messageid, string notifyType)
        {
            // The extras carry the message to MainActivity, which is launched when the
            // notification is tapped.
            Intent intent = new Intent(context, typeof(MainActivity));
            //触发消息，打开一个Activity界面
            var bundle = new Bundle();
            bundle.PutString("notifytype", notifyType);
            bundle.PutString("message", message);
            bundle.PutString("messageid", messageid);
            bundle.PutString("showtype", showType);
            intent.PutExtras(bundle);
            // Drops the first eight characters and parses the rest as the request code, e.g.
            // "ABCDEFGH42" gives 42; a shorter id, a non-numeric tail or a value beyond Int32
            // throws to the caller. ylHybridMsgServer derives its notification id the same way.
            string id = messageid.Remove(0, 8);

            // A distinct request code per message keeps a separate PendingIntent for each
            // notification, since intents differing only in extras would otherwise match;
            // CancelCurrent replaces an older one with the same code so its extras are current.
            return PendingIntent.GetActivity(context, Convert.ToInt32(id), intent, PendingIntentFlags.CancelCurrent);
        }


        #region 服务器交互方法

        /// <summary>
        /// 获取服务器上指定msgid之后的未读消息
        /// </summary>
        /// <param name="serverAddress">服务器地址</param>
        /// <param name="userName">消息客户端IMEI</param>
        /// <param name="userPwd">消息客户端密码</param>
        /// <param name="msn">消息客户端机器码</param>
        /// <param name="msgid">消息ID</param>
        /// <returns></returns>
        public static List<ylHybridMessage> GetMessageWithMessagaid(string serverAddress, string userName, string userPwd, string msn, string msgid,string appVersion)
        {
            List<ylHybridMessage> msgList = new List<ylHybridMessage>();
            // uid is the fixed prefix "ph-a" followed by the encoded user name; this variant sends
            // the id as msgid, while GetMessageListWithLastMessagaid sends lastmsgid with
            // identical parsing.
            string Url = string.Format("http://{0}/ylmessage.aspx?uid=ph-a{1}&psw={2}&msn={3}&msgid={4}&ver={5}",
                    serverAddress, WebUtility.UrlEncode(userName), WebUtility.UrlEncode(userPwd), WebUtility.UrlEncode(msn), WebUtility.UrlEncode(msgid), WebUtility.UrlEncode(appVersion));
            string msg = string.Empty;
            ylHybridServerClient downClient = new ylHybridServerClient();
            // Milliseconds, applied by ylHybridServerClient to both Timeout and ReadWriteTimeout
            // of the request.
            downClient.TimeOut = 10000;//设置超时时间
            try
            {
                msg = downClient.DownloadString(Url);
            }
            catch (System.Exception ex)
            {

            }
            // A failed download leaves msg empty, and the method returns an empty list, never
            // null.
            if (!string.IsNullOrEmpty(msg) && msg.Contains("<msglist>"))
            {
                // The tags are removed wherever they appear and the rest is split on '|', e.g.
                // "<msglist>A||B</msglist>" yields two records because empty pieces are dropped.
                msg = msg.Replace("<msglist>", "").Replace("</msglist>", "");
                string[] msgArr = msg.Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
                int length = msgArr.Length;
                for (int index = 0; index < length; index++)
                {
                    ylHybridMessage msgModel = new ylHybridMessage();
                    string curMsg = msgArr[index];
                    // Each record is handed to GlobleConfig.ReadXmlNode once per field name.
                    msgModel.messageid = GlobleConfig.ReadXmlNode(curMsg, "messageid");
                    msgModel.showtype = GlobleConfig.ReadXmlNode(curMsg, "showtype");
                    msgModel.showpara = GlobleConfig.ReadXmlNode(curMsg, "showpara");
                    msgModel.message = GlobleConfig.ReadXmlNode(curMsg, "message");
                    msgModel.createtime = GlobleConfig.ReadXmlNode(curMsg, "createtime");
                    msgModel.prdcatid = GlobleConfig.ReadXmlNode(curMsg, "prdcatid");
                    msgList.Add(msgModel);
                }
            }
            return msgList;
        }


        /// <summary>
        /// 获取服务器上指定msgid之后的未读消息
        /// </summary>
        /// <param name="serverAddress">服务器地址</param>
        /// <param name="userName">消息客户端IMEI</param>
        /// <param name="userPwd">消息客户端密码</param>
        /// <param name="msn">消息客户端机器码</param>
        /// <param name="lastMsgid">消息ID</param>
        /// <returns></returns>
        public static List<ylHybridMessage> GetMessageListWithLastMessagaid(string serverAddress, string userName, string userPwd, string msn, string lastMsgid,string appVersion)
        {
            List<ylHybridMessage> msgList = new List<ylHybridMessage>();
            // Same request and parsing as GetMessageWithMessagaid, except that the id goes out as
            // lastmsgid; MessageThread passes its stored id here.
            string Url = string.Format("http://{0}/ylmessage.aspx?uid=ph-a{1}&psw={2}&msn={3}&lastmsgid={4}&ver={5}",
                    serverAddress, WebUtility.UrlEncode(userName), WebUtility.UrlEncode(userPwd), WebUtility.UrlEncode(msn), WebUtility.UrlEncode(lastMsgid), WebUtility.UrlEncode(appVersion));
            string msg = string.Empty;
            ylHybridServerClient downClient = new ylHybridServerClient();
            downClient.TimeOut = 10000;//设置超时时间
            try
            {
                msg = downClient.DownloadString(Url);
            }
            catch (System.Exception ex)
            {

            }
            if (!string.IsNullOrEmpty(msg) && msg.Contains("<msglist>"))
            {
                msg = msg.Replace("<msglist>", "").Replace("</msglist>", "");
                string[] msgArr = msg.Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
                int length = msgArr.Length;
                for (int index = 0; index < length; index++)
                {
                    ylHybridMessage msgModel = new ylHybridMessage();
                    string curMsg = msgArr[index];
                    msgModel.messageid = GlobleConfig.ReadXmlNode(curMsg, "messageid");
                    msgModel.showtype = GlobleConfig.ReadXmlNode(curMsg, "showtype");
                    msgModel.showpara = GlobleConfig.ReadXmlNode(curMsg, "showpara");
                    msgModel.message = GlobleConfig.ReadXmlNode(curMsg, "message");
                    msgModel.createtime = GlobleConfig.ReadXmlNode(curMsg, "createtime");
                    msgModel.prdcatid = GlobleConfig.ReadXmlNode(curMsg, "prdcatid");
                    msgList.Add(msgModel);
                }
            }
            return msgList;
        }


        /// <summary>
        /// 获取服务器上的最新消息ID
        /// </summary>
        /// <param name="serverAddress">服务器地址</param>
        /// <param name="userName">消息客户端IMEI</param>
        /// <param name="userPwd">消息客户端密码</param>
        /// <param name="msn">消息客户端机器码</param>
        /// <returns></returns>
        public static string GetLastMessagaid(string serverAddress, string userName, string userPwd, string msn)
        {
            string lastmsgid = string.Empty;
            string Url = string.Format("http://{0}/ylmessage.aspx?uid=ph-a{1}&psw={2}&msn={3}&getlastmessageid=true",
                                serverAddress, WebUtility.UrlEncode(userName), WebUtility.UrlEncode(userPwd), WebUtility.UrlEncode(msn));
            string msg = string.Empty;
            ylHybridServerClient downClient = new ylHybridServerClient();
            // A shorter 2-second timeout, as this call runs on every poll before any list is
            // fetched.
            downClient.TimeOut = 2000;//设置超时时间
            try
            {
                msg = downClient.DownloadString(Url);
            }
            catch (System.Exception ex)
            {

            }
            if (!string.IsNullOrEmpty(msg))
            {
                // The whole reply is read for the msglist node, so the id is taken from that
                // node's content; an empty result tells MessageThread there is nothing new.
                lastmsgid = GlobleConfig.ReadXmlNode(msg, "msglist");//获取服务器最新消息ID
            }
            return lastmsgid;
        }
        #endregion



        #region 基础方法
        /// <summary>
        /// md5加密
        /// </summary>
        /// <param name="encodeStr">加密字符串</param>
        /// <returns></returns>
        public static string EncodeMd5(string encodeStr)
        {
            System.Security.Cryptography.MD5CryptoServiceProvider MD5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
            // The 16-byte hash becomes dash-separated uppercase hex such as "9E-10-..."; removing
            // the dashes leaves 32 characters.
            string pwd = BitConverter.ToString(MD5.ComputeHash(Encoding.Default.GetBytes(encodeStr)));
            pwd = pwd.Replace("-", "");
            return pwd;
        }
        #endregion

    }




}
