using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Xamarin.Forms;
using Xunit;

namespace ValtaZo.Tests
{
    /// <summary>The app's own code in this process, with Forms initialised as MainActivity does.</summary>
    static class App
    {
        public static readonly string Documents;
        static App()
        {
            string home = Built.TempDir();
            // HOME is set before Forms.Init and any app code runs, so files the app keeps under
            // Documents land in this temp directory.
            Environment.SetEnvironmentVariable("HOME", home);
            Documents = Path.Combine(home, "Documents");
            Directory.CreateDirectory(Documents);
            // Loads every type of the app assembly before Forms.Init.
            typeof(ValtaZo.Droid.MainActivity).Assembly.GetTypes();
            Forms.Init(Android.App.Application.Context, null);
            // A background thread, so the loop does not keep the test process alive.
            new Thread(StandIn.Device.RunMainLoop) { IsBackground = true }.Start();
        }
        /// <summary>
        /// Empty on purpose: calling it is enough to make the static constructor run.
        /// </summary>
        public static void Init() { }
    }

    public class GlobleConfigRuleTests
    {
        public GlobleConfigRuleTests() { App.Init(); }

        [Fact]
        public void ReadXmlNode_GivesFirstNodeValue_OrEmpty()
        {
            // Only the first node counts; a missing node gives "", not null.
            Assert.Equal("600000", GlobleConfig.ReadXmlNode("<nxtime>600000</nxtime><nxtime>1</nxtime>", "nxtime"));
            Assert.Equal("", GlobleConfig.ReadXmlNode("<other>1</other>", "nxtime"));
        }

        [Fact]
        public void ReadXmlNodeById_TakesEitherQuote_SkipsRestOfTag_OrEmpty()
        {
            // The id may use either quote and may sit among other attributes.
            Assert.Equal("sucess", GlobleConfig.ReadXmlNodeById("<div class='a' id=\"result\" style='x'>sucess</div>", "div", "result"));
            Assert.Equal("k1", GlobleConfig.ReadXmlNodeById("<div id='divnetkey'>k1</div><div id='divuserid'>u</div>", "div", "divnetkey"));
            Assert.Equal("", GlobleConfig.ReadXmlNodeById("<div id=\"other\">x</div>", "div", "result"));
        }

        [Fact]
        public void ReturnMessageListWithNxString_ParsesEachMessage_SkipsBrokenOnes()
        {
            // The "broken" messageid has no closing tag and must not produce an entry, so only the
            // two well-formed ids come back.
            string page = "<div id=\"msglist\"><messageid>202612010001</messageid><message>m1</message><showpara>1</showpara>" +
                "<createtime>2026-12-01 09:30:00</createtime><prdcatid>a0</prdcatid><messageid>broken<messageid>202612010002</messageid>" +
                "<message>m2</message><showpara>2</showpara><createtime>2026-12-01 10:00:00</createtime><prdcatid>a1</prdcatid></div>";
            var list = GlobleConfig.ReturnMessageListWithNxString(page);
            Assert.Equal(new[] { "202612010001", "202612010002" }, list.ConvertAll(m => m.messageid));
            // Parsed messages get showtype "msgbox" and start unread.
            Assert.Equal(("m2", "2", "2026-12-01 10:00:00", "a1", "msgbox", false),
                (list[1].message, list[1].showpara, list[1].createtime, list[1].prdcatid, list[1].showtype, list[1].IsRead));
            // A null page gives an empty list, not an exception.
            Assert.Empty(GlobleConfig.ReturnMessageListWithNxString(null));
        }

        [Fact]
        public void GetUrlHashParam_GivesValueUpToNextParameter_OrEmpty()
        {
            // The value stops at the next &; an absent parameter gives "".
            Assert.Equal("2", GlobleConfig.GetUrlHashParam("http://quote.zendelor.cn/quote.aspx?stockid=2&client=phone", "stockid"));
            Assert.Equal("", GlobleConfig.GetUrlHashParam("http://quote.zendelor.cn/quote.aspx?stockcode=600000", "client"));
        }

        [Fact]
        public void AppInfoState_SurvivesJsonRoundTrip()
        {
            var state = new AppInfoState
            {
                SaveTime = new DateTime(2026, 12, 1, 9, 30, 0, DateTimeKind.Utc), SaveUserName = "zhangsan", ZENDELORWebUrlString = "http://sj.zendelor.cn/",
                CFINXWebScrollTop = 120.5, CFINXHistoryUrlList = new List<string> { "a", "b" }, CurViewState = CustomViewState.CFINX
            };
            // JsonToObject takes a target instance and returns object, hence the cast.
            var back = (AppInfoState)GlobleConfig.JsonToObject(GlobleConfig.ObjectToJson(state), new AppInfoState());
            // SaveTime is compared in UTC, so the check holds whatever Kind the parsed value has.
            Assert.Equal((state.SaveTime, "zhangsan", "http://sj.zendelor.cn/", 120.5, CustomViewState.CFINX), (back.SaveTime.ToUniversalTime(), back.SaveUserName, back.ZENDELORWebUrlString, back.CFINXWebScrollTop, back.CurViewState));
            Assert.Equal(state.CFINXHistoryUrlList, back.CFINXHistoryUrlList);
        }
    }

    public class HudViewRuleTests
    {
        public HudViewRuleTests() { App.Init(); }

        [Fact]
        public void ShowThenDismiss_AtOnce_LeavesTheOverlayHidden()
        {
            // A hundred overlays are shown and dismissed at once; the loop allows up to 20 seconds
            // for late updates, after which none may be visible.
            var huds = Enumerable.Range(0, 100).Select(_ => new HudView()).ToList();
            foreach (var hud in huds) { hud.Show("正在加载..."); hud.Dismiss(); }
            var until = DateTime.Now.AddSeconds(20);
            while (huds.Any(h => h.IsVisible) && DateTime.Now < until) Thread.Sleep(50);
            Assert.DoesNotContain(huds, h => h.IsVisible);
        }
    }

    public class UserInfoRuleTests
    {
        public UserInfoRuleTests() { App.Init(); }

        static UserInfo Read(string settings)
        {
            // A null argument deletes the settings file so every value falls back to its default;
            // otherwise the text becomes the whole file.
            string path = Path.Combine(App.Documents, GlobleConfig.SettingConfigPath);
            if (settings == null) File.Delete(path); else File.WriteAllText(path, settings);
            var user = new UserInfo();
            user.IntialUserInfo();
            return user;
        }

        [Fact]
        public void IntialUserInfo_ReadsSettings_MissingKeysDefault_UnreadableOnesTurnOff()
        {
            var none = Read(null);
            // Defaults: 600000 ms interval and all four switches on.
            Assert.Equal((600000.0, true, true, true, true), (none.IntervalTime, none.IsRefrashNxWeb, none.IsGetNxMessage, none.IsHasSound, none.IsHasVibrator));
            // With no settings, Secstring is ten digits, each from 1 to 8.
            Assert.Matches("^[1-8]{10}$", none.Secstring);
            var saved = Read("<nxtime>300000</nxtime><isrefrashnxweb>True</isrefrashnxweb><ishassound>False</ishassound>");
            // isgetnxmessage and ishasvibrator are absent and stay on; ishassound False is read as
            // off.
            Assert.Equal((300000.0, true, true, false, true), (saved.IntervalTime, saved.IsRefrashNxWeb, saved.IsGetNxMessage, saved.IsHasSound, saved.IsHasVibrator));
            var unreadable = Read("<nxtime>abc</nxtime><isrefrashnxweb>yes</isrefrashnxweb>");
            // An unreadable number falls back to 600000, while an unreadable switch turns off.
            Assert.Equal((600000.0, false), (unreadable.IntervalTime, unreadable.IsRefrashNxWeb));
        }

        [Fact]
        public void GetEncryptPwd_InterleavesNetKeyAndUserid_BetweenYearAndMonthDigits()
        {
            GlobleConfig.CurUserInfo = new UserInfo { NetKey = "ABCDEFGHIJ", Userid = "12345678" };
            // Last digit of the year, then NetKey's characters 0, 2, 4, 6 and 8 interleaved with
            // Userid's characters 1, 3, 5 and 7, giving "A2C4E6G8I", then the first digit of the
            // month, so month 12 adds "1".
            string expected = DateTime.Now.ToString("yyyy").Substring(3, 1) + "A2C4E6G8I" + DateTime.Now.Month.ToString().Substring(0, 1);
            Assert.Equal(expected, GlobleConfig.CurUserInfo.GetEncryptPwd());
            GlobleConfig.CurUserInfo = new UserInfo { NetKey = "", Userid = "12345678" };
            // An empty NetKey gives an empty result.
            Assert.Equal("", GlobleConfig.CurUserInfo.GetEncryptPwd());
        }
    }

    public class ClsCryptoRuleTests
    {
        public ClsCryptoRuleTests() { App.Init(); }

        [Fact]
        public void Cipher_GivesHexDigits_RoundTrips_AndWrongPasswordGivesNoText()
        {
            var crypto = DependencyService.Get<IClsCrypto>();
            string text = "<h3>内线</h3><p>会员内容</p>";
            // The key has the shape GetEncryptPwd produces; the cipher text must be uppercase hex,
            // and a key differing in its last character must not give the text back.
            string hex = crypto.Encrypt(text, "6A2C4E6G8I1");
            Assert.Matches("^[0-9A-F]+$", hex);
            Assert.Equal(text, crypto.Decrypt(hex, "6A2C4E6G8I1"));
            Assert.NotEqual(text, crypto.Decrypt(hex, "6A2C4E6G8I2"));
            // EncryptUser and DecryptUser take no key argument; decrypting their output with the
            // key "other" must not give the password.
            string user = crypto.EncryptUser("pass1234");
            Assert.Matches("^[0-9A-F]+$", user);
            Assert.Equal("pass1234", crypto.DecryptUser(user));
            Assert.NotEqual("pass1234", crypto.Decrypt(user, "other"));
        }
    }

    public class PushMessageRuleTests
    {
        public PushMessageRuleTests() { App.Init(); }

        [Fact]
        public void PushServer_LastId_MessagesAfterId_AndOneMessage_AreParsed()
        {
            using var backend = new Backend(b =>
            {
                // Fields split by "|": id, showtype, showpara, createtime and message, as the
                // assertions below read them.
                b.Append("pushmessages.txt", "202612020012|cfinews|7|2026-12-02 11:00:00|央行降准");
                b.Append("pushmessages.txt", "202612020013|redirect|http://www.news.example/s.html|2026-12-02 12:00:00|策略会");
            });
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + backend.Port);
            string server = "push.example:4080/ylhttp", psw = ValtaZo.Droid.ylHybridMsgConfig.EncodeMd5("key");
            // The last id is the highest one appended.
            Assert.Equal("202612020013", ValtaZo.Droid.ylHybridMsgConfig.GetLastMessagaid(server, "sn", psw, "sn"));
            // Both appended messages come after id 202612020011.
            var after = ValtaZo.Droid.ylHybridMsgConfig.GetMessageListWithLastMessagaid(server, "sn", psw, "sn", "202612020011", "5.4");
            Assert.Equal(new[] { "202612020012", "202612020013" }, after.ConvertAll(m => m.messageid));
            Assert.Equal(("redirect", "http://www.news.example/s.html", "策略会", "2026-12-02 12:00:00"), (after[1].showtype, after[1].showpara, after[1].message, after[1].createtime));
            // A different host also goes through the proxy and returns a single message.
            var one = ValtaZo.Droid.ylHybridMsgConfig.GetMessageWithMessagaid("msg.news.example:4080/ylhttp", "sn", psw, "sn", "202612020012", "5.4");
            Assert.Equal("7", Assert.Single(one).showpara);
        }

        [Fact]
        public void PushService_StartedAgainWhileRunning_KeepsItsOneMessageThread()
        {
            var service = new ValtaZo.Droid.ylHybridMsgServer();
            var intent = new Android.Content.Intent(ValtaZo.Droid.ylHybridMsgServer.PushServerAction);
            service.OnStartCommand(intent, 0, 1);
            var thread = service.messageThread;
            // A second start with a new startId must keep the same messageThread object.
            service.OnStartCommand(intent, 0, 2);
            Assert.Same(thread, service.messageThread);
        }
    }
}
