/*
 * Checks the main page after a login: link rewriting and the hidden VIP page in the main web view,
 * NX browsing across numbered web views, the settings sheet and its saved file, the Back key, and
 * sleep and resume. Each test starts from Phone.LoggedIn with a login action and the line that
 * marks the login as done. Later waits pass a start index, taken from Lines.Count or from an
 * earlier WaitFor, so that output from before the action cannot match.
 */
using System.Linq;
using Xunit;

namespace ValtaZo.Tests
{
    /// <summary>The main page's web views, settings, Back key, sleep and resume.</summary>
    public class MainPageJobTests
    {
        [Fact]
        public void MainWebView_RewritesQuoteLinks_HidesVipPages_ReloadsHome()
        {
            using var backend = new Backend(b => b.Set("serverlist.txt", "showvippage", "no"));
            using var phone = Phone.LoggedIn(backend, Phone.GuestLogin, "finished http://zendelor.cn/bcA0A4127A5531.html");
            int from = phone.Lines.Count;
            // Each quote address is rewritten to quote.aspx with its code or id and client=phone;
            // for example, quote_600000.html becomes quote.aspx?stockcode=600000&client=phone.
            phone.Do("go http://quote.zendelor.cn/quote_600000.html");
            phone.WaitFor("finished http://quote.zendelor.cn/quote.aspx?stockcode=600000&client=phone", from);
            phone.Do("go http://quote.zendelor.cn/quote.aspx?stockid=2");
            phone.WaitFor("finished http://quote.zendelor.cn/quote.aspx?stockid=2&client=phone", from);
            // A data-site address with a stockcode is turned into the same quote page.
            phone.Do("go http://data.zendelor.cn/cfidata.aspx?stockcode=600519");
            phone.WaitFor("finished http://quote.zendelor.cn/quote.aspx?stockcode=600519&client=phone", from);
            from = phone.Lines.Count;
            phone.Do("go http://vip.zendelor.cn/indexvip.aspx");
            // With showvippage set to no, the VIP address brings back the home page, and no GET to
            // the VIP host may appear after from.
            phone.WaitFor("finished http://zendelor.cn/bcA0A4127A5531.html", from);
            Assert.DoesNotContain(phone.Lines.Skip(from), l => l.Contains("load GET http://vip.zendelor.cn"));
            from = phone.Lines.Count;
            // Tap falls back to containment when no text is equal, so this picks the first shown
            // label, button text or image file that contains ZENDELOR.CN.
            phone.Do("tap ZENDELOR.CN");
            phone.WaitFor("finished http://zendelor.cn/bcA0A4127A5531.html", from);
        }

        [Fact]
        public void BackKey_GoesBackInTheMainWebView()
        {
            using var backend = new Backend();
            using var phone = Phone.LoggedIn(backend, Phone.GuestLogin, "finished http://zendelor.cn/bcA0A4127A5531.html");
            phone.Do("go http://www.zendelor.cn/news/20261201.html");
            int news = phone.WaitFor("finished http://www.zendelor.cn/news/20261201.html");
            phone.Do("back");
            phone.WaitFor("finished http://zendelor.cn/bcA0A4127A5531.html", news);
        }

        [Fact]
        public void NxBrowsing_ReloadsNxLinks_QuotesInThirdView_GoesBack_Refreshes_Relogins()
        {
            using var backend = new Backend();
            using var phone = Phone.LoggedIn(backend, Phone.Login("zhangsan", "pass1234"), "会员 zhangsan 的内线内容");
            // go acts on the last web view among the shown elements, which is why the NX label is
            // tapped first.
            phone.Do("tap 中财内线", "go http://vipdx1.market.example/vipnews.aspx?catid=1");
            int news = phone.WaitFor("[web 5] finished http://vipdx1.market.example/vipnews.aspx?catid=1&tm=");
            phone.WaitFor("内线 \\/vipnews.aspx", news);
            phone.Do("go http://quote.zendelor.cn/quote_600036.html");
            // A quote link followed from the NX view finishes in a separate view, numbered 6.
            int quote = phone.WaitFor("[web 6] finished http://quote.zendelor.cn/quote.aspx?stockcode=600036&client=phone", news);
            Assert.Contains(phone.Screen(Phone.Loaded), l => l.Contains("web 6 text quote 行情 600036"));
            // Two Back presses leave the quote view and return to the NX home page in view 5.
            phone.Do("back", "back");
            int back = phone.WaitFor("[web 5] finished http://vipdx1.market.example/vip2008.aspx?tm=", quote);
            phone.Do("go winform:refresh");
            // Starting one past the back line keeps that line from satisfying the refresh wait.
            phone.WaitFor("[web 5] finished http://vipdx1.market.example/vip2008.aspx?tm=", back + 1);
            phone.Do("go winform:relogin");
            phone.WaitFor("[page] 用户登录", back);
        }

        [Fact]
        public void SettingsSheet_SavesRefreshTimeAndRing_PlaysThem_ShowsService_Relogins()
        {
            using var backend = new Backend();
            using var phone = Phone.LoggedIn(backend, Phone.Login("zhangsan", "pass1234"), "会员 zhangsan 的内线内容");
            phone.Do("tap settingBtn.png", "answer 设置内线自动刷新时间");
            // √ marks the saved choice: ten minutes is checked before any change.
            phone.WaitFor("[sheet] 选择内线更新时间 {一分钟 | 五分钟 | 十分钟√ | 不自动刷新 | 取消}");
            phone.Do("answer 五分钟", "tap settingBtn.png", "answer 设置消息接收响铃震动", "answer 接收消息(震动)");
            // The vibrate-only choice gives a 500 ms vibration and no sound line.
            phone.WaitFor("[vibrate] 500 ms");
            Assert.Equal(0, phone.Count("[sound]"));
            phone.Do("tap settingBtn.png", "answer 设置消息接收响铃震动", "answer 接收消息(响铃)");
            phone.WaitFor("[sound] resource 0x7f030000");
            // Five minutes is saved as 300000, that is 5 × 60 × 1000 ms, and the ring choice made
            // last leaves ishasvibrator False.
            Assert.Equal("<nxtime>300000</nxtime><isrefrashnxweb>True</isrefrashnxweb><isgetnxmessage>True</isgetnxmessage><ishassound>True</ishassound><ishasvibrator>False</ishasvibrator>",
                phone.Documents("settingconfig.cfg"));
            phone.Do("tap settingBtn.png", "answer 设置内线自动刷新时间");
            // Reopening the sheet shows the new choice checked.
            phone.WaitFor("{一分钟 | 五分钟√ | 十分钟 | 不自动刷新 | 取消}");
            phone.Do("answer 取消", "tap settingBtn.png", "answer 客户服务");
            phone.Screen(Phone.Showing("label 版本号：5.4"));
            phone.Do("tap 确定", "tap settingBtn.png", "answer 重新登陆");
            phone.WaitFor("[page] 用户登录", 1);
        }

        [Fact]
        public void SleepAndResume_AskTheNxScrollTop_AndTheAppGoesOn()
        {
            using var backend = new Backend();
            using var phone = Phone.LoggedIn(backend, Phone.Login("zhangsan", "pass1234"), "会员 zhangsan 的内线内容");
            phone.Do("sleep");
            // On sleep the NX view is made to navigate to a winform: address that asks for its
            // scroll top.
            phone.WaitFor("[web 5] js  window.location.href= 'winform:cfinxweb:getvalue:scrolltop:'");
            phone.Do("resume", "tap 中财内线", "go winform:refresh");
            // Searching from Lines.Count means that only a refresh after resume counts.
            phone.WaitFor("[web 5] finished http://vipdx1.market.example/vip2008.aspx?tm=", phone.Lines.Count);
        }
    }
}
