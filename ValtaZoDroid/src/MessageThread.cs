/*
 * A background Java thread that polls the message server and passes new messages to subscribers.
 * It wakes every 10 seconds and, once 300 seconds have passed since the last poll, reloads its
 * settings from the "AppConfig" preferences and asks the server for the newest message id. Only
 * when that id is larger than the stored one does it fetch the list. A non-empty list updates the
 * stored id and raises NotifyMessage on this thread.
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
using System.Threading;

namespace ValtaZo.Droid
{
    /// <summary>
    /// 消息交互器，与服务器通讯,获取服务器上的消息，并进行显示
    /// </summary>
    public delegate void NotifyMessage(List<ylHybridMessage> content);
    public class MessageThread : Java.Lang.Thread
    {
        Context context;
        /// <summary>
        /// Static, so every instance shares the schedule; starting six minutes back means the first
        /// wake-up after ten seconds (370 s elapsed) already passes the 300-second check.
        /// </summary>
        static DateTime serviceLastRunTime = System.DateTime.Now.AddMinutes(-6);
        string localLastId = "0";//本地记录的最新的消息ID
        string machinecode = "";//机器码
        string appVersion = "";//app版本
        string pwd = "";//访问服务器密钥
        string pushServerPath = "push.example:4080/ylhttp";//服务器缺省值

        public MessageThread(Context context)
        {
            this.context = context;
        }
        public event NotifyMessage NotifyMessage;

        public override void Run()
        {
            base.Run();
            while (true)
            {
                Java.Lang.Thread.Sleep(10000);
                bool isCheckTime = false;
                DateTime currentTime = System.DateTime.Now;
                if (currentTime.Subtract(serviceLastRunTime).TotalSeconds >= 300)
                {
                    serviceLastRunTime = currentTime;
                    isCheckTime = true;
                }
                if (isCheckTime)
                {
                    try
                    {
                        //刷新参数
                        RefreshArgs();

                        // Both the user-name and machine-code arguments get machinecode; an empty
                        // reply skips the fetch.
                        string lastMsgid = ylHybridMsgConfig.GetLastMessagaid(pushServerPath, machinecode, pwd, machinecode);
                        bool hasNewThirdMsg = false;
                        // Ids compare as 64-bit numbers, e.g. server "125" against local "120"
                        // triggers a fetch; a non-numeric id throws into the catch below and ends
                        // only this poll.
                        if (!string.IsNullOrEmpty(lastMsgid) && Convert.ToInt64(lastMsgid) > Convert.ToInt64(localLastId))
                        {
                            hasNewThirdMsg = true;
                        }
                        if (hasNewThirdMsg)
                        {
                            List<ylHybridMessage> msgList = ylHybridMsgConfig.GetMessageListWithLastMessagaid(pushServerPath,
                                                machinecode, pwd, machinecode, localLastId, appVersion);
                            if (msgList.Count > 0)
                            {
                                // The saved id is the server's newest id, not the id of the last
                                // listed message; an empty list saves nothing, so the next poll
                                // asks again from the old id.
                                localLastId = lastMsgid;
                                UpdateLocalLastId();
                                if (NotifyMessage != null)
                                {
                                    NotifyMessage(msgList);
                                }
                            }
                        }
                    }
                    catch (System.Exception ex)
                    {

                    }
                }

            }
        }

        /// <summary>
        /// 刷新名称参数
        /// </summary>
        void RefreshArgs()
        {
            //刷新名称参数
            ISharedPreferences settings = global::Android.App.Application.Context.GetSharedPreferences("AppConfig", FileCreationMode.Private);
            //获取配置数据   
            localLastId = settings.GetString("lastmsgid", "0");
            // Missing keys fall back to empty strings, which are still sent to the server.
            machinecode = settings.GetString("machinecode", "");
            appVersion = settings.GetString("appversion", "");
            pushServerPath = "push.example:4080/ylhttp";
            //刷新密钥
            pwd = ylHybridMsgConfig.EncodeMd5("<message-client-key>");
        }

        /// <summary>
        /// 更新本地最新消息Id
        /// </summary>
        void UpdateLocalLastId()
        {
            ISharedPreferences settings = global::Android.App.Application.Context.GetSharedPreferences("AppConfig", FileCreationMode.Private);
            ISharedPreferencesEditor editor = settings.Edit();
            editor.PutString("lastmsgid", localLastId);
            editor.Commit();
        }

    }
}
