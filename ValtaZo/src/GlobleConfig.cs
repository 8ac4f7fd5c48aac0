/*
 * Holds app-wide settings in static fields and offers helpers that pull values out of XML-like
 * text by plain substring search rather than a parser. ReturnMessageListWithNxString combines
 * ReadXmlNodeById and ReadXmlNode to turn a downloaded page into ylHybridMessage objects, and
 * UserInfo.IntialUserInfo uses ReadXmlNode on the settings file loaded through the ISaveAndLoad
 * dependency service. The JSON helpers wrap DataContractJsonSerializer, and ReadAppInfoObject uses
 * them to restore an AppInfoState from its file. CurUserInfo is the shared current user that
 * GetEncryptPwd reads.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Xamarin.Forms;
using System.Runtime.Serialization.Json;
using System.IO;
using System.Security.Cryptography;
using System.Text.RegularExpressions;

namespace ValtaZo
{
    public class GlobleConfig
    {
        //帐号的路径
        public static string SettingConfigPath = "settingconfig.cfg";//app的设置文件
        public static string UserConfigPath = "userConfig.cfg";//用户配置路径
        public static string ServerConfigPath = "serverConfig.cfg";//服务器列表的路径
        public static string SelfStockidPath = "mystockidlist.cfg";//自选股的存储文件
        public static string ZENDELORCloudAppInfoPath = "cfiirappinfo.cfg";//zendelor app的配置文件
        /// <summary>
        /// Copied into UserInfo.Version by IntialUserInfo.
        /// </summary>
        public static string curVersion = "5.4";//取loadingpage
        public static UserInfo CurUserInfo { get; set; }
        public static CustomDeviceType CurDeviceType = CustomDeviceType.phone;
        /// <summary>
        /// Starts as the lower-cased runtime platform name; IntialUserInfo reassigns it for Android
        /// and iOS.
        /// </summary>
        public static string OsType = Device.RuntimePlatform.ToLower();
        public static string ClientType = "winform";
        /// <summary>
        /// Evaluates to 600000.0; IntialUserInfo falls back to it when the nxtime setting is
        /// absent, unparsable or zero.
        /// </summary>
        public static double DefaultNxTimerInterval = 10.0 * 60.0 * 1000.0;//牛信消息刷新时间间隔(10分钟)
        
        /// <summary>
        /// 根据标签名，读取相关xml的值
        /// </summary>
        public static string ReadXmlNode(string configString, string nodeName)
        {
            // Matches only the bare opening tag, so a tag written with attributes or extra spaces
            // is not found, and only the first occurrence counts.
            int nodeIndex = configString.IndexOf("<" + nodeName + ">");
            if (nodeIndex > -1)
            {
                // Example: for "<nxtime>600</nxtime>" and "nxtime", the value starts at 0+6+2=8
                // and the closing tag is at 11, giving "600". The closing tag is searched from the
                // start of the string, so it must come after the opening one; if it is missing,
                // endIndex is -1 and Substring throws.
                int endIndex = configString.IndexOf("</" + nodeName + ">");
                // Skips the opening tag. The method returns "" when the tag is absent.
                return configString.Substring(nodeIndex + nodeName.Length + 2, endIndex - (nodeIndex + nodeName.Length + 2));
            }
            else
            {
                return "";
            }
        }
        
        /// <summary>
        /// 根据标签名，读取相关xml的值
        /// </summary>
        public static string ReadXmlNodeById(string configString, string nodeName,string id)
        {
            // Looks for the id in double quotes first, then in single quotes; the element name is
            // not checked here, so whatever element carries that id is used.
            string idFlagStr = "id=\"" + id + "\"";
            string idFlagStr2 = "id='" + id + "'";
            int nodeIndex = configString.IndexOf(idFlagStr);
            int nodeIndex2 = configString.IndexOf(idFlagStr2);
            int nodeIndex3 = -1;
            string role = "";
            if (nodeIndex > -1)
            {
                nodeIndex3 = nodeIndex;
                role = idFlagStr;
            }
            else if (nodeIndex2 > -1)
            {
                nodeIndex3 = nodeIndex2;
                role = idFlagStr2;
            }
            if (nodeIndex3 > -1)
            {
                // The value ends at the first closing tag after the id, so a nested element of the
                // same name cuts it short. The rest of the opening tag, up to the first ">", is
                // then dropped.
                int endIndex = configString.IndexOf("</" + nodeName + ">", nodeIndex3);
                // Example: in <div class="x" id="msglist">A</div> the slice after the id is ">A",
                // and cutting through the first ">" leaves "A". If the slice holds no ">", IndexOf
                // gives -1 and the whole slice is returned.
                string retValue = configString.Substring(nodeIndex3 + role.Length, endIndex - (nodeIndex3 + role.Length));
                int startIndex = retValue.IndexOf(">");
                return retValue.Substring(startIndex + 1);              
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// 去除字符串中的html标签
        /// </summary>
        /// <param name="strhtml"></param>
        /// <returns></returns>
        public static string striphtml(string strhtml)
        {
            if (!string.IsNullOrEmpty(strhtml))
            {
                string result = strhtml;
                // Removes every run from "<" to the next ">", so plain text containing "<" and a
                // later ">" loses that part too, while entities such as &amp; are left as they
                // are; null or empty input gives "".
                Regex html = new Regex("<[^>]+>|</[^>]+>");
                result = html.Replace(result, "");
                return result;
            }
            else {
                return "";
            }
        }

        /// <summary>
        /// 返回牛信字符串的消息列表
        /// </summary>
        /// <returns></returns>
        public static List<ylHybridMessage> ReturnMessageListWithNxString(string nxMessageStr)
        {
            List<ylHybridMessage> retList = new List<ylHybridMessage>();
            if (!string.IsNullOrEmpty(nxMessageStr))
            {
                // Only the inner content of the element with id msglist is parsed, not the whole
                // input.
                string reallistContent = GlobleConfig.ReadXmlNodeById(nxMessageStr, "div", "msglist");
                if (reallistContent.IndexOf("<messageid>") >= 0)
                {
                    // RemoveEmptyEntries drops the empty piece before the first <messageid>, so
                    // each remaining piece begins with one message id.
                    string[] arrays = reallistContent.Split(new string[] { "<messageid>" }, StringSplitOptions.RemoveEmptyEntries);
                    for (int j = 0; j < arrays.Length; j++)
                    {
                        if (arrays[j].IndexOf("</messageid>") >= 0)
                        {
                            // Example: "7</messageid><message>hi</message>" splits into "7" and
                            // "<message>hi</message>", giving messageid "7", message "hi" and ""
                            // for each other field that is absent. Pieces without a closing id
                            // tag, or with nothing after it, are skipped.
                            string[] childs = arrays[j].Split(new string[] { "</messageid>" }, StringSplitOptions.RemoveEmptyEntries);
                            if (childs.Length >= 2)
                            {
                                ylHybridMessage ylObj = new ylHybridMessage();
                                ylObj.messageid = childs[0];
                                ylObj.message = GlobleConfig.ReadXmlNode(childs[1], "message");
                                // Every parsed message gets showtype "msgbox" and starts unread.
                                ylObj.showtype = "msgbox";
                                ylObj.showpara = GlobleConfig.ReadXmlNode(childs[1], "showpara");
                                ylObj.createtime = GlobleConfig.ReadXmlNode(childs[1], "createtime");
                                ylObj.prdcatid = GlobleConfig.ReadXmlNode(childs[1], "prdcatid");
                                ylObj.IsRead = false;
                                retList.Add(ylObj);
                            }
                        }
                    }
                }
            }
            return retList;
        }

        /// <summary>
        /// 获取url中的#&后的参数
        /// </summary>
        /// <param name="url"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public static string GetUrlHashParam(string url, string name)
        {
            // Returns the value of the first name=value match that starts the string or follows ?,
            // # or &, up to the next & or the end of the string, or "" if there is none.
            Match m = Regex.Match(url, @"(?:^|\?|#|&)" + name + @"=([^&]*)(?:&|$)");
            // Example: for "page.html#id=5&t=2" and name "t", the match is "&t=2" and group 1
            // holds "2".
            if (m.Success)
            {
                return m.Groups[1].Value;
            }
            return "";
        }

        /// <summary>
        /// 把对象转成json格式的字符串
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static string ObjectToJson(object obj)
        {
            // The serializer is built for the runtime type of obj, so obj must not be null and
            // that type must be serializable by DataContractJsonSerializer.
            DataContractJsonSerializer json = new DataContractJsonSerializer(obj.GetType());
            //序列化  
            MemoryStream stream = new MemoryStream();
            json.WriteObject(stream, obj);
            byte[] dataBytes = new byte[stream.Length];
            // WriteObject leaves the position at the end; rewinding to 0 lets the single Read copy
            // all written bytes, which are then decoded as UTF-8.
            stream.Position = 0;
            stream.Read(dataBytes, 0, (int)stream.Length);
            return Encoding.UTF8.GetString(dataBytes, 0, dataBytes.Length);
        }

        /// <summary>
        /// 把Json格式的字符串转成对象
        /// </summary>
        /// <param name="jsonString"></param>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static object JsonToObject(string jsonString, object obj)
        {
            // obj only supplies the type to deserialize; its contents are ignored and a new object
            // is returned, which callers cast back.
            DataContractJsonSerializer json = new DataContractJsonSerializer(obj.GetType());
            MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(jsonString));
            return json.ReadObject(stream);
        }

        /// <summary>
        /// 读取指定的信息
        /// </summary>
        /// <returns></returns>
        public static AppInfoState ReadAppInfoObject()
        {
            // Returns null when the file text is null or empty; otherwise malformed JSON makes
            // ReadObject throw, and that is not caught in this method.
            string jsonStr = DependencyService.Get<ISaveAndLoad>().LoadText(GlobleConfig.ZENDELORCloudAppInfoPath);
            if (!string.IsNullOrEmpty(jsonStr))
            {
                AppInfoState objInfo = new AppInfoState();
                objInfo = GlobleConfig.JsonToObject(jsonStr, objInfo) as AppInfoState;
                return objInfo;
            }
            else
            {
                return null;
            }
        }
    }

    /// <summary>
    /// Per-user session data and preferences; GlobleConfig.CurUserInfo is the shared instance that
    /// GetEncryptPwd reads.
    /// </summary>
    public class UserInfo
    {
        public string UserLoginName { get; set; }
        public string PushMsn { get; set; }
        public string UserLoginPwd { get; set; }
        public string NetKey { get; set; }
        public string Userid { get; set; }
        public string Secstring { get; set; }
        public string Softtype { get; set; }
        public string Version { get; set; }
        public string Clientype { get; set; }
        public string Softsn { get; set; }
        public string AppName { get; set; }
        public string SelectHqServerAddress { get; set; }//选择使用的hq服务器地址
        public string SelectNXServerAddress { get; set; }//选择使用的牛信服务器地址
        public string NxLoginCookies { get; set; }//牛信的cookies数据
        public double IntervalTime { get; set; }//获取牛信消息时间间隔
        public bool IsRefrashNxWeb { get; set; }//标识是否刷新牛信网页
        public bool IsGetNxMessage { get; set; }//标识是否获取牛信消息
        public bool IsHasSound { get; set; }//标识是否有声音
        public bool IsHasVibrator { get; set; }//标识是否有震动
        public bool IsHasNews { get; set; }//标识是否有新牛信消息
        public bool IsShowRegister { get; set; }//标识是否显示注册按钮
        public bool IsShowVipPage { get; set; }//标识是否显示牛信的VIP页
        public List<ylHybridMessage> NxMessagaList { get; set; }//自己记录的牛信的消息
        public bool IsShowNx { get; set; }//标识牛信窗口已显示

        /// <summary>
        /// Resets the object in order: flags, device UDID from ICustomDeviceInfo, a random
        /// Secstring, version and client fields, then the nxtime and four boolean preferences from
        /// the settings file, each with its own fallback.
        /// </summary>
        public void IntialUserInfo()
        {
            IsShowNx = false;
            PushMsn = "null";
            Softsn = DependencyService.Get<ICustomDeviceInfo>().GetCustomDeviceUDID();
            RandomNumberGenerator ram = RandomNumberGenerator.Create();
            byte[] randomByte = new byte[1];
            string randomStr = "";
            // Produces ten digits, each 1 to 8, from a random byte mod 8 plus 1.
            for (int index = 0; index < 10; index++)
            {
                ram.GetBytes(randomByte);
                // 256 is a multiple of 8, so each digit from 1 to 8 is equally likely.
                randomStr += (randomByte[0] % 8 + 1).ToString();
            }
            this.Secstring = randomStr;
            this.Version = GlobleConfig.curVersion;
            // Stores the enum name of CurDeviceType, "phone" by default.
            this.Clientype = GlobleConfig.CurDeviceType.ToString();
            this.Softtype = "cficloud";
            this.AppName = "cfiir";
            if (Device.RuntimePlatform == "Android")
            {
                GlobleConfig.OsType = "android";
            }
            else if (Device.RuntimePlatform == "iOS")
            {
                GlobleConfig.OsType = "ios";
            }
            //默认是都显示
            this.IsShowRegister = true;
            this.IsShowVipPage = true;
            this.NxMessagaList = new List<ylHybridMessage>();//获取牛信消息
            this.IsHasNews = false;
            //此处读取设置信息
            string settingContent = DependencyService.Get<ISaveAndLoad>().LoadText(GlobleConfig.SettingConfigPath);
            // Example: "<nxtime>300000</nxtime>" sets IntervalTime to 300000; a missing tag, text
            // that TryParse rejects (leaving 0) or an explicit 0 all give DefaultNxTimerInterval.
            // Negative values are kept.
            string curNumNxtime = GlobleConfig.ReadXmlNode(settingContent, "nxtime");
            if (!string.IsNullOrEmpty(curNumNxtime))
            {
                double nxTimerInterval = 0.0;
                double.TryParse(curNumNxtime, out nxTimerInterval);
                if (nxTimerInterval != 0.0)
                {
                    this.IntervalTime = nxTimerInterval;
                }
                else
                {
                    this.IntervalTime = GlobleConfig.DefaultNxTimerInterval;
                }
            }
            else
            {
                this.IntervalTime = GlobleConfig.DefaultNxTimerInterval;
            }

            string curRefresh = GlobleConfig.ReadXmlNode(settingContent, "isrefrashnxweb");
            if (!string.IsNullOrEmpty(curRefresh))
            {
                bool isRefrash = true;
                // TryParse sets its out value to false on failure, so any non-empty text other
                // than true or false (in any case) gives false; only an absent or empty tag gives
                // the default true. The three checks below follow the same rule.
                bool.TryParse(curRefresh, out isRefrash);
                this.IsRefrashNxWeb = isRefrash;
            }
            else
            {
                this.IsRefrashNxWeb = true;
            }
            string curGetNxMessage = GlobleConfig.ReadXmlNode(settingContent, "isgetnxmessage");
            if (!string.IsNullOrEmpty(curGetNxMessage))
            {
                bool isGetNxMessage = true;
                bool.TryParse(curGetNxMessage, out isGetNxMessage);
                this.IsGetNxMessage = isGetNxMessage;
            }
            else
            {
                this.IsGetNxMessage = true;
            }

            string curNeedHasSound = GlobleConfig.ReadXmlNode(settingContent, "ishassound");
            if (!string.IsNullOrEmpty(curNeedHasSound))
            {
                bool isHasSound = true;
                bool.TryParse(curNeedHasSound, out isHasSound);
                this.IsHasSound = isHasSound;
            }
            else
            {
                this.IsHasSound = true;
            }
            string curNeedHasVibrator = GlobleConfig.ReadXmlNode(settingContent, "ishasvibrator");
            if (!string.IsNullOrEmpty(curNeedHasVibrator))
            {
                bool isHasVibrator = true;
                bool.TryParse(curNeedHasVibrator, out isHasVibrator);
                this.IsHasVibrator = isHasVibrator;
            }
            else
            {
                this.IsHasVibrator = true;
            }
        }

        /// <summary>
        /// 根据NetKey和Userid生成加密后的密码
        /// </summary>
        /// <returns></returns>
        public string GetEncryptPwd()
        {
            // Reads the shared GlobleConfig.CurUserInfo, not this instance, so that must be set;
            // an empty NetKey or Userid returns "".
            if (string.IsNullOrEmpty(GlobleConfig.CurUserInfo.NetKey) || string.IsNullOrEmpty(GlobleConfig.CurUserInfo.Userid))
            {
                return "";
            }
            else
            {
                // Interleaves 11 characters: the last digit of the four-digit year, NetKey
                // characters 0,2,4,6,8, Userid characters 1,3,5,7, then the first digit of the
                // month. Example: NetKey "ABCDEFGHI" and Userid "01234567" give the year digit +
                // "A1C3E5G7I" + the month digit, where months 1 and 10 to 12 all yield "1". NetKey
                // needs at least 9 characters and Userid 8, or Substring throws.
                string wsid = "" + DateTime.Now.ToString("yyyy").Substring(3, 1) + GlobleConfig.CurUserInfo.NetKey.Substring(0, 1) + GlobleConfig.CurUserInfo.Userid.Substring(1, 1) + GlobleConfig.CurUserInfo.NetKey.Substring(2, 1) + GlobleConfig.CurUserInfo.Userid.Substring(3, 1) + GlobleConfig.CurUserInfo.NetKey.Substring(4, 1) + GlobleConfig.CurUserInfo.Userid.Substring(5, 1) + GlobleConfig.CurUserInfo.NetKey.Substring(6, 1) + GlobleConfig.CurUserInfo.Userid.Substring(7, 1) + GlobleConfig.CurUserInfo.NetKey.Substring(8, 1) + DateTime.Now.Month.ToString().Substring(0, 1);
                return wsid;
            }
        }
    }
}
