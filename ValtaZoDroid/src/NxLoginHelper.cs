/*
 * Android implementations of a server login, a message-list fetch and local message notifications,
 * registered with the Xamarin.Forms dependency service. LoginNx posts form data with a fresh
 * cookie container and stores the resulting cookie header in
 * GlobleConfig.CurUserInfo.NxLoginCookies. GetNxMessagaList takes a cookie string of that shape
 * and sends it with an empty POST. Both requests use 10-second timeouts, read the body as UTF-8
 * and turn any exception into a return string instead of throwing. SetLocalNotification then posts
 * one Android notification for each message passed in.
 */
using System;
using System.Net;
using System.IO;
using System.Text;
using System.Collections.Generic;
using Android.Support.V4.App;
using Android.App;
using Android.Content;

[assembly: Xamarin.Forms.Dependency(typeof(ValtaZo.Droid.NxLoginHelper))]
namespace ValtaZo.Droid
{
    public class NxLoginHelper : INxLoginHelper
    {
        /// <summary>
        /// Returns the response body on success. Any exception yields text starting with "error:"
        /// plus the exception message, so callers tell failure by that prefix. This includes a
        /// timeout, a null postData and an HTTP error status, which GetResponse raises as a
        /// WebException.
        /// </summary>
        public string LoginNx(string url, List<KeyValueDataItem> headerData, string postData)
        {
            HttpWebRequest req = null;
            HttpWebResponse resp = null;
            try
            {
                GC.Collect();
                req = (HttpWebRequest)WebRequest.Create(url);
                // A new container is needed so that cookies the login response sets are captured
                // and can be read back after the response arrives.
                req.CookieContainer = new CookieContainer();
                req.ContentType = "application/x-www-form-urlencoded";
                req.Method = "POST";
                req.ServicePoint.ConnectionLimit = Int32.MaxValue;
                // 10000 ms is 10 seconds, both for getting the response and for each read or write
                // on the streams.
                req.Timeout = 10000;
                req.ReadWriteTimeout = 10000;
                // A null header list is skipped here, but GetNxMessagaList has no such check.
                if (headerData != null)
                {
                    for (int i = 0; i < headerData.Count; i++)
                    {
                        req.Headers.Add(headerData[i].MyKey, headerData[i].MyValue);
                    }
                }
                byte[] postBytes = Encoding.UTF8.GetBytes(postData);
                Stream writer = req.GetRequestStream();
                writer.Write(postBytes, 0, postBytes.Length);
                writer.Close();
                resp = (HttpWebResponse)req.GetResponse();
                // Gives only the cookies that match the request URI, joined as "a=1; b=2", or an
                // empty string if the server set none. It is stored before the body is read.
                GlobleConfig.CurUserInfo.NxLoginCookies = req.CookieContainer.GetCookieHeader(req.RequestUri);
                Stream respStream = resp.GetResponseStream();
                StreamReader respReader = new StreamReader(respStream, Encoding.UTF8);
                string res = respReader.ReadToEnd();
                respReader.Close();
                respStream.Close();
                req.Abort();
                resp.Close();
                return res;
            }
            catch (Exception ex)
            {
                if (req != null)
                {
                    req.Abort();
                }
                // resp is non-null only if GetResponse returned, so this closes it only when the
                // failure came later, while reading the body.
                if (resp != null)
                {
                    resp.Close();
                }
                return "error:登陆失败,错误原因：" + ex.Message;
            }
        }

        /// <summary>
        /// Returns the body, or an empty string on any failure, so an empty result can mean either
        /// a failure or an empty reply.
        /// </summary>
        public string GetNxMessagaList(string url, List<KeyValueDataItem> headerData, string cookieStr)
        {
            HttpWebRequest req = null;
            HttpWebResponse resp = null;
            try
            {
                GC.Collect();
                req = (HttpWebRequest)WebRequest.Create(url);
                req.CookieContainer = new CookieContainer();
                req.ContentType = "application/x-www-form-urlencoded";
                req.Method = "POST";
                // Replays the login session cookies against the same URL. cookieStr is a Cookie
                // header ("a=1; b=2") and SetCookies reads Set-Cookie syntax, which parts cookies by
                // commas; a malformed cookieStr throws and yields the empty string.
                req.CookieContainer.SetCookies(new Uri(url), cookieStr.Replace(';', ','));
                req.ServicePoint.ConnectionLimit = Int32.MaxValue;
                req.Timeout = 10000;
                req.ReadWriteTimeout = 10000;
                // A null headerData throws here and ends in the empty-string result.
                for (int i = 0; i < headerData.Count; i++)
                {
                    req.Headers.Add(headerData[i].MyKey, headerData[i].MyValue);
                }
                // The body is empty, but the request stream is still opened and closed so the POST
                // is sent with no content.
                byte[] postBytes = Encoding.UTF8.GetBytes("");
                Stream writer = req.GetRequestStream();
                writer.Write(postBytes, 0, postBytes.Length);
                writer.Close();
                resp = (HttpWebResponse)req.GetResponse();
                Stream respStream = resp.GetResponseStream();
                StreamReader respReader = new StreamReader(respStream, Encoding.UTF8);
                string res = respReader.ReadToEnd();
                respReader.Close();
                respStream.Close();
                req.Abort();
                resp.Close();
                return res;
            }
            catch (Exception)
            {
                if (req != null)
                {
                    req.Abort();
                }
                if (resp != null)
                {
                    resp.Close();
                }
                return "";
            }
        }

        /// <summary>
        /// A createtime that Convert.ToDateTime cannot parse throws out of this method and stops
        /// the remaining messages.
        /// </summary>
        public void SetLocalNotification(List<ylHybridMessage> notifyData, Action notifyClicked)
        {
            // The manager is fetched once and shared by every message in the loop.
            NotificationManager notificationManager = (NotificationManager)Application.Context.GetSystemService(Application.NotificationService);
            for (int i = 0; i < notifyData.Count; i++)
            {
                ylHybridMessage jh = notifyData[i];
                PendingIntent pendingIntent = ylHybridMsgConfig.getPendingIntent(Application.Context, jh.showtype, jh.message, jh.messageid, "cfinx");                
                Notification notification = new NotificationCompat.Builder(Application.Context,ylHybridMsgServer.CHANNEL_ID)
                .SetSmallIcon(Resource.Drawable.logo72img)
                .SetTicker("内线消息:" + Convert.ToDateTime(jh.createtime).ToString("HH:mm:ss") + " " + jh.message)
                .SetContentTitle("内线消息:" + Convert.ToDateTime(jh.createtime).ToString("HH:mm:ss") + " " + jh.message)
                .SetContentText("点击查看具体内容!")
                .SetContentIntent(pendingIntent)//点击后激活的Activity，参数2为PendingIntent参数，
                .SetNumber(1)
                .Build();
                // AutoCancel removes the notification once the user taps it.
                notification.Flags = Android.App.NotificationFlags.AutoCancel;
                // Every default: sound, vibration and lights.
                notification.Defaults = NotificationDefaults.All;
                // Drops the first eight characters of the message id so the rest fits the int
                // notification id; ids shorter than eight characters throw here.
                string noteId = jh.messageid.Remove(0, 8);//剔除服务端的日期部分
                try
                {
                    // If the trimmed id is not a number within int range, the error is swallowed
                    // and only this message goes unshown. Two messages with the same trimmed id
                    // share one notification slot, so the later one replaces the earlier.
                    notificationManager.Notify(Convert.ToInt32(noteId), notification);
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
