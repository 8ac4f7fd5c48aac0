/*
 * Checks message handling on a logged-in or freshly started phone. The cases are NX messages
 * fetched with the session cookies and shown as a notification, a label and the message center;
 * push messages opened by their show type; a tapped NX notification; and the push service with its
 * alarm. An NX data line is id|createtime|prdcatid|showpara|message, as NxPage reads it, and a
 * push line is id|showtype|showpara|createtime|message, as PushMessages reads it. Both servers
 * return only lines whose id is above the lastmsgid sent.
 */
using System;
using System.Linq;
using Xunit;

namespace ValtaZo.Tests
{
    /// <summary>NX messages, push messages, a tapped NX notification, the alarm.</summary>
    public class MessageJobTests
    {
        /// <summary>
        /// Each item line ends with its first label's TextColor in hex; the tests take blue as
        /// unread and black as read.
        /// </summary>
        const string Blue = "(#FF0000FF)", Black = "(#FF000000)";

        [Fact]
        public void NxMessages_NotifyAndShowInLabelAndCenter_NewLineOnTimer_CloseMarksRead()
        {
            using var backend = new Backend();
            // The NX login sets two cookies; the message requests must send both back.
            using var phone = Phone.LoggedIn(backend, Phone.Login("zhangsan", "pass1234"), "[notification 1] 内线消息:09:30:00 早盘内线提示：银行板块走强");
            phone.Screen(Phone.Showing("label 09:30:00 早盘内线提示：银行板块走强"));
            phone.Do("tap 09:30:00 早盘内线提示：银行板块走强");
            Assert.Contains(phone.Screen(), l => l.EndsWith("item 早盘内线提示：银行板块走强 | 2026-12-01 09:30:00 " + Blue));
            phone.Do("tap 关闭");
            // NxPage returns this line only once the app's lastmsgid is below its id.
            backend.Append("nxmessages.txt", "202612030002|2026-12-03 14:05:00|a0a1|2|午后内线提示：券商异动");
            phone.WaitFor("[notification 2] 内线消息:14:05:00 午后内线提示：券商异动", 0, 90);
            // One unread message: the first was marked read on closing the center.
            phone.Screen(Phone.Showing("label 14:05:00 午后内线提示：券商异动"));
            phone.Do("tap 14:05:00 午后内线提示：券商异动");
            var center = phone.Screen();
            int read = center.FindIndex(l => l.EndsWith("item 早盘内线提示：银行板块走强 | 2026-12-01 09:30:00 " + Black));
            int unread = center.FindIndex(l => l.EndsWith("item 午后内线提示：券商异动 | 2026-12-03 14:05:00 " + Blue));
            // The unread message must be listed above the read one.
            Assert.True(unread >= 0 && read > unread, string.Join("\n", center));
        }

        [Fact]
        public void NxMessages_PhoneAnswersWhileTheMessageServerIsSlow()
        {
            using var backend = new Backend();
            using var proxy = new HoldingProxy(backend, "POST http://vipdx1.market.example/messageget.aspx");
            using var phone = Phone.LoggedIn(backend, Phone.Login("zhangsan", "pass1234"), "[page] MainContentPage");
            Assert.True(proxy.Held.Wait(TimeSpan.FromSeconds(40)));
            phone.Screen();
            proxy.Release.Set();
            // The held fetch brings the message. A frozen phone answers the screen only after the
            // fetch's 10 s time-out, and the next fetch comes with the NX timer a minute later.
            phone.WaitFor("[notification 1]", 0, 30);
        }

        [Fact]
        public void TappedNxNotification_AlertsAndMarksRead()
        {
            using var backend = new Backend();
            using var phone = Phone.LoggedIn(backend, Phone.Login("zhangsan", "pass1234"), "[notification 1]");
            phone.Do("notification 1");
            phone.WaitFor("[alert] 内线消息: 09:30:00 早盘内线提示：银行板块走强 {确定}");
            phone.Do("answer 确定");
            phone.Screen(Phone.Showing("label 点击查看消息列表！"));
            phone.Do("tap 点击查看消息列表！");
            // Once the notification's alert is answered, the message is listed in black, as read.
            Assert.Contains(phone.Screen(), l => l.EndsWith("item 早盘内线提示：银行板块走强 | 2026-12-01 09:30:00 " + Black));
        }

        [Fact]
        public void PushMessages_NotifyAndOpenByShowType()
        {
            using var backend = new Backend(b =>
            {
                // Show type cfinews with showpara 7: View opens newspage.aspx?id=7, where WebSite
                // finds the message body by that showpara.
                b.Append("pushmessages.txt", "202612020012|cfinews|7|2026-12-02 11:00:00|央行降准0.5个百分点");
                // Show type redirect: the showpara address is handed to a VIEW intent.
                b.Append("pushmessages.txt", "202612020013|redirect|http://www.news.example/special.html|2026-12-02 12:00:00|年度策略会");
            });
            using var phone = Phone.LoggedIn(backend, Phone.GuestLogin, "[notification 13] 年度策略会");
            phone.Do("notification 11");
            phone.WaitFor("[alert] 消息提示: 系统维护通知 {确定}");
            phone.Do("answer 确定", "notification 12");
            phone.WaitFor("[alert] 消息提示: 央行降准0.5个百分点 {查看 | 取消}");
            phone.Do("answer 查看");
            // The app adds optype=android to the news address.
            phone.WaitFor("finished http://www.news.example/newspage.aspx?id=7&optype=android");
            phone.Do("notification 13");
            phone.WaitFor("[alert] 消息提示: 年度策略会 {跳转 | 取消}");
            phone.Do("answer 跳转");
            phone.WaitFor("[intent] android.intent.action.VIEW http://www.news.example/special.html");
        }

        [Fact]
        public void PushNewsMessage_NotLoggedIn_AsksToLogIn()
        {
            using var backend = new Backend(b => b.Append("pushmessages.txt", "202612020012|cfinews|7|2026-12-02 11:00:00|央行降准0.5个百分点"));
            using var phone = new Phone(backend);
            phone.WaitFor("[notification 12]");
            phone.Do("notification 12");
            // Without a login, a news message only gives a toast.
            phone.WaitFor("[toast] 请先登录！");
        }

        [Fact]
        public void Alarm_FindsPushServiceRunning_AndStartsNoSecond()
        {
            using var backend = new Backend();
            using var phone = new Phone(backend);
            int check = phone.WaitFor("[service] start ValtaZo.Droid.ylHybridCheckPushService");
            // The check service is expected to stop after it has run.
            phone.WaitFor("[service] stop ValtaZo.Droid.ylHybridCheckPushService", check);
            // Exactly one start of the push service, so the alarm's check started no second one.
            Assert.Equal(1, phone.Count("[service] start com.cfiir.ylhybridpushservice"));
        }

        [Fact]
        public void PushService_DestroyedBySystem_RestartsItselfInTheForeground()
        {
            using var backend = new Backend();
            using var phone = new Phone(backend);
            phone.WaitFor("[service] start com.cfiir.ylhybridpushservice");
            phone.Do("destroy com.cfiir.ylhybridpushservice");
            int stop = phone.WaitFor("[service] stop com.cfiir.ylhybridpushservice");
            // Waiting from the stop line means the foreground start counts only if it comes after
            // the stop.
            phone.WaitFor("[service] foreground com.cfiir.ylhybridpushservice", stop);
        }
    }
}
