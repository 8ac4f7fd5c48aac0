/*
 * Drives the app through Phone against Backend and checks the lines the phone prints: the login
 * page at start, the effects of the server list, guest and member login, error alerts, remembered
 * credentials and the forgot-password and register pages. Each test builds a Backend, whose data
 * files it can edit in the callback, then starts a Phone on it, and both are disposed at the end
 * of the test. WaitFor returns the index in Lines of the matching line. Passing such an index back
 * as the second argument looks only at later lines, so earlier output cannot satisfy the wait.
 */
using System;
using System.Linq;
using System.Threading;
using Xunit;

namespace ValtaZo.Tests
{
    /// <summary>Start, server list, guest and member login, remember me, forgot password and register.</summary>
    public class LoginJobTests
    {
        [Fact]
        public void Start_ShowsLoginPage_AndStartsPushServiceAndItsAlarm()
        {
            using var backend = new Backend();
            using var phone = new Phone(backend);
            phone.WaitFor("[page] 用户登录");
            phone.WaitFor("[service] start com.cfiir.ylhybridpushservice");
            phone.WaitFor("[service] start ValtaZo.Droid.ylHybridCheckPushService");
        }

        [Fact]
        public void ServerList_FillsForm_OffersUpgrade_HidesRegister()
        {
            using var backend = new Backend(b =>
            {
                // Any client version below 9.9 makes ServerList add the update_url block, and the
                // upgrade alert awaited below depends on it.
                b.Set("serverlist.txt", "version", "9.9");
                b.Set("serverlist.txt", "showrgst", "no");
                // nxserver holds comma-separated name|url pairs, as HostIn parses them, so this
                // single entry makes vipdx1.market.example the only NX host.
                b.Set("serverlist.txt", "nxserver", "内线甲|http://vipdx1.market.example");
            });
            using var phone = new Phone(backend);
            phone.WaitFor("[alert] 提示 发现新版本，是否升级？");
            phone.Do("answer 取消");
            phone.WaitFor(Phone.FormShown);
            var screen = phone.Screen(Phone.Loaded);
            // The screen prints an option's value and a colon before its text, so the entry with
            // value 0 reads 0:内线甲.
            Assert.Contains(screen, l => l.Contains("0:内线甲"));
            // With showrgst set to no, no shown line may mention registeredBtn.
            Assert.DoesNotContain(screen, l => l.Contains("registeredBtn"));
        }

        [Fact]
        public void ServerList_NetworkOff_AlertsAndUsesBuiltInList_ThenTheSavedOne()
        {
            using var backend = new Backend(b => b.Set("serverlist.txt", "nxserver", "内线甲|http://vipdx1.market.example"));
            string home;
            using (var phone = new Phone(backend, null, "network off"))
            {
                home = phone.Home;
                phone.WaitFor("[alert] 提示 网络连接异常，请检测网络是否畅通！");
                phone.Do("answer 确定");
                phone.WaitFor(Phone.FormShown);
                // The network is off from the first action, so this entry is filled in without the
                // server's answer.
                Assert.Contains(phone.Screen(Phone.Loaded), l => l.Contains("2:中国网通1"));
            }
            // Reusing home keeps the app's Documents folder, so this online start can save the
            // fetched list for the offline start that follows.
            using (var online = new Phone(backend, home))
                online.WaitFor(Phone.FormShown);
            using var offline = new Phone(backend, home, "network off");
            offline.WaitFor("[alert] 提示 网络连接异常");
            offline.Do("answer 确定");
            offline.WaitFor(Phone.FormShown);
            // The offline start now shows the saved entry from the server, not the value-2 list
            // seen before.
            Assert.Contains(offline.Screen(Phone.Loaded), l => l.Contains("0:内线甲"));
        }

        [Fact]
        public void GuestLogin_OpensMainPageWithZendelorHome()
        {
            using var backend = new Backend();
            using var phone = new Phone(backend);
            phone.WaitFor(Phone.FormShown);
            phone.Do(Phone.GuestLogin);
            int main = phone.WaitFor("[page] MainContentPage");
            // The path's case differs from the server's lowercase literal; the server lowercases
            // the request path before comparing, so this URL still gets the home page.
            phone.WaitFor("finished http://zendelor.cn/bcA0A4127A5531.html", main);
            Assert.DoesNotContain(phone.Screen(Phone.Loaded), l => l.Contains("中财内线"));
        }

        [Fact]
        public void MemberLogin_LogsInToHqAndNx_AndShowsDecryptedNxPage()
        {
            using var backend = new Backend();
            using var phone = new Phone(backend);
            phone.WaitFor(Phone.FormShown);
            phone.Do(Phone.Login("zhangsan", "pass1234"));
            // HqLogin is chosen because the path ends in /xlogin.aspx on an hqserver host, so the
            // /ylhttp prefix and the port do not matter.
            phone.WaitFor("load POST http://ylwebdx1.market.example:4080/ylhttp/xlogin.aspx");
            int main = phone.WaitFor("[page] MainContentPage");
            // NxPage enciphers this text under a key built from the session's netkey and userid,
            // so it can only appear on screen once the app has deciphered it with the values from
            // the NX login.
            phone.WaitFor("会员 zhangsan 的内线内容", main);
            Assert.Contains(phone.Screen(Phone.Loaded), l => l.Contains("label 中财内线"));
            Assert.Equal(0, phone.Count("[alert]"));
        }

        [Fact]
        public void MemberLogin_PhoneAnswersWhileTheNxServerIsSlow()
        {
            using var backend = new Backend();
            using var proxy = new HoldingProxy(backend, "POST http://vipdx1.market.example/xlogin.aspx");
            using var phone = new Phone(backend);
            phone.WaitFor(Phone.FormShown);
            phone.Do(Phone.Login("zhangsan", "pass1234"));
            // Waits up to 40 s for the NX login to be held, then asks for the screen while that
            // request is still waiting.
            Assert.True(proxy.Held.Wait(TimeSpan.FromSeconds(40)));
            phone.Screen();
            // Answered while the NX login waits, before its 10 s time-out could end it in an alert.
            Assert.Equal(0, phone.Count("[alert]"));
            proxy.Release.Set();
            phone.WaitFor("会员 zhangsan 的内线内容");
        }

        [Fact]
        public void MemberLogin_ErrorPaths_EmptyName_WrongPassword_Offline_NxServerDown()
        {
            using var backend = new Backend();
            using var phone = new Phone(backend);
            phone.WaitFor(Phone.FormShown);
            phone.Do(Phone.Login("", "pass1234"));
            phone.WaitFor("[alert] 提示 密码或用户名有误！");
            phone.Do("answer 确定", Phone.Login("zhangsan", "wrong"));
            // HqLogin answers 密码错误, which appears in the quote-login alert, and NxLogin's message
            // 密码错误， heads the relogin prompt that follows.
            phone.WaitFor("[alert] 提示 行情登陆失败，错误:密码错误");
            phone.WaitFor("[alert] 提示 密码错误，是否重新登陆？");
            phone.Do("answer 重新登陆", "network off", Phone.Login("zhangsan", "pass1234"));
            phone.WaitFor("[alert] 提示 网络连接异常,请检查网络是否畅通!是否继续离线浏览？");
            phone.Do("answer 离线浏览");
            phone.WaitFor("[page] MainContentPage");
            phone.Do("network on", "tap settingBtn.png", "answer 重新登陆");
            // Searching from the current end of Lines skips the login page shown at start, so only
            // the page reached through relogin can match.
            int login = phone.WaitFor("[page] 用户登录", phone.Lines.Count);
            phone.WaitFor(Phone.FormShown, login);
            // After the backend is disposed, the NX login below is expected to fail with the
            // relogin prompt, searched for after the second login page.
            backend.Dispose();
            phone.Do(Phone.Login("zhangsan", "pass1234"));
            phone.WaitFor("内线服务器登陆失败，是否重新登陆？M0", login);
        }

        [Fact]
        public void RememberMe_SavesEncipheredPassword_AndNextStartFillsForm()
        {
            using var backend = new Backend();
            string home;
            using (var phone = new Phone(backend))
            {
                home = phone.Home;
                phone.WaitFor(Phone.FormShown);
                phone.Do(Phone.Login("zhangsan", "pass1234", remember: true));
                phone.WaitFor("会员 zhangsan 的内线内容");
                string saved = phone.Documents("userConfig.cfg");
                Assert.Contains("<username>zhangsan</username>", saved);
                Assert.DoesNotContain("pass1234", saved);
                // 64 hex digits fit the server's cipher layout for an 8-character password: 16 IV
                // bytes plus one 16-byte padded block make 32 bytes.
                Assert.Matches("<userpwd>[0-9A-F]{64}</userpwd>", saved);
            }
            // Same home, so this start reads the userConfig.cfg saved above.
            using var again = new Phone(backend, home);
            again.WaitFor(Phone.FormShown);
            var screen = again.Screen(Phone.Loaded);
            // Screen prints inputs by id and value, so the filled form shows the name and the
            // password in plain text.
            Assert.Contains(screen, l => l.EndsWith("input user_text=zhangsan"));
            Assert.Contains(screen, l => l.EndsWith("input pwd_text=pass1234"));
        }

        [Fact]
        public void ForgotPasswordAndRegister_OpenTheirPages()
        {
            using var backend = new Backend();
            foreach (var (command, title, url) in new[] {
                ("winform:forgetpwd", "找回密码", "https://dx.finportal.example/loginpage_sms.aspx"),
                ("winform:registered", "用户注册", "https://vip.finportal.example/register.aspx") })
            {
                // A fresh phone for each command, so each page is opened from the login form.
                using var phone = new Phone(backend);
                phone.WaitFor(Phone.FormShown);
                phone.Do("go " + command);
                int page = phone.WaitFor("[page] " + title);
                phone.WaitFor("load GET " + url, page);
            }
        }
    }
}
