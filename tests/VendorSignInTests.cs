using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using common;
using Xunit;
using 鹊桥采集;

namespace tests
{
    // Sign-in, server config, paid checks and link services against the stand-in server (stubs/server/start.sh).
    public class VendorSignInTests : IDisposable
    {
        static readonly string SoftwarePHP = "http://" + CUtil.QY_SEVER_HOST + ":80/software.php";
        /// <summary>
        /// Each test gets a fresh account name, so no server state is shared between tests.
        /// </summary>
        readonly string user = "u" + Guid.NewGuid().ToString("N").Substring(0, 10);
        readonly HttpService http = new HttpService();

        public VendorSignInTests()
        {
            // The account file holds the user on the first line and the password on the second.
            // Each test writes its own, and Dispose removes it.
            Directory.CreateDirectory(Path.GetDirectoryName(LoginForm.accountFile()));
            File.WriteAllLines(LoginForm.accountFile(), new[] { user, "secret" });
        }

        public void Dispose()
        {
            File.Delete(LoginForm.accountFile());
        }

        internal static void WaitFor(Func<bool> done)
        {
            // This polls up to 200 times at 100 ms, about 20 s. It then asserts once more, so a
            // timeout fails on the final state.
            for (int i = 0; i < 200 && !done(); i++) Thread.Sleep(100);
            Assert.True(done());
        }

        static UserAgent Agent()
        {
            // A 200 ms heartbeat keeps the waits short.
            return new UserAgent { reqUrl = SoftwarePHP, heartBeatInterval = 200 };
        }

        [Fact]
        public void SignInHeartbeatTasksDuplicateLoginAndLogout()
        {
            UserAgent a = Agent();
            Assert.True(a.login("alibridgesmp", "p.exe", "1", false));
            Assert.Equal(user, a.user);
            Assert.Equal("2", a.feetype);
            // The account's main account asks for its sub-accounts' orders: the heartbeat brings the task.
            string main = user + "m";
            // Linking the account to a main account and giving that account a task makes a's
            // heartbeat report ordertask 1.
            Assert.StartsWith("result=ok", http.post("http://" + CUtil.QY_SEVER_HOST + ":80/ordercmb.php", "softwarename=alibridge&type=setmainacc&user=" + user + "&puser=" + main));
            Assert.Equal("result=ok", http.post("http://" + CUtil.QY_SEVER_HOST + ":80/ordercmb.php", "softwarename=alibridge&type=addtask&puser=" + main));
            new Thread(a.heartbeat) { IsBackground = true }.Start();
            WaitFor(() => a.ordertask == 1 && a.onlineMemNumber > 0);
            Assert.False(a.dupLogined);

            // A second sign-in on the same account is seen by a's heartbeat as a duplicate login.
            UserAgent b = Agent();
            Assert.True(b.login("alibridgesmp", "p.exe", "1", false));
            WaitFor(() => a.dupLogined);
            b.logout();
            // After logout, b's loginid is refused.
            Assert.StartsWith("result=ng", http.post(SoftwarePHP, "type=heartbeat&user=" + user + "&loginid=" + b.loginid));
            // a's heartbeat thread is never stopped. The largest interval keeps it from posting
            // again later in the run.
            a.heartBeatInterval = int.MaxValue;
        }

        [Fact]
        public void SysCfgAndPaidChecksAnswerNotPaidUntilSetPaid()
        {
            string cfg = http.post(SoftwarePHP, "softwarename=alibridge&type=syscfg&user=" + user);
            Assert.StartsWith("result=ok&", cfg);
            // Both intervals must parse as positive numbers.
            Assert.True(int.Parse(Tools.getJsonValue(cfg, 0, "heartbeatinterval=", "&")) > 0);
            Assert.True(int.Parse(Tools.getJsonValue(cfg, 0, "followsendinterval=", "&")) > 0);

            string hotUrl = "http://" + CUtil.QY_SELHOT_HOST + ":80/hotshare.php";
            string vip = http.post(SoftwarePHP, "softwarename=alibridge&type=checkvip&user=" + user + "&viptype=1");
            // Both checks refuse an unpaid account until setpaid.
            Assert.StartsWith("result=ng&errmsg=", vip);
            Assert.StartsWith("result=ng&errmsg=", http.post(hotUrl, "softwarename=alibridge&type=checkhotshareauth&username=" + user + "&hottype=2"));

            // The expiry is sent as yyyy-MM-dd, 30 days out. It must come back unchanged, read up
            // to the first space.
            string until = DateTime.Now.AddDays(30).ToString("yyyy-MM-dd");
            http.post(SoftwarePHP, "type=setpaid&user=" + user + "&expiredate=" + until);
            vip = http.post(SoftwarePHP, "softwarename=alibridge&type=checkvip&user=" + user + "&viptype=1");
            Assert.StartsWith("result=ok", vip);
            Assert.Equal(until, Tools.getJsonValue(vip, 0, "expiredate=", " "));
            Assert.StartsWith("result=ok&timeleft=", http.post(hotUrl, "softwarename=alibridge&type=checkhotshareauth&username=" + user + "&hottype=2"));
        }

        [Fact]
        public void TaokoulingAndShortUrl()
        {
            string api = "http://" + CUtil.QY_SEVER_HOST + ":80/taokouling.php";
            string item = "https://item.taobao.com/item.htm?id=5551234";
            string k1 = http.post(api, "user=" + user + "&type=url&url=" + System.Web.HttpUtility.UrlEncode(item));
            // The code is 11 word characters between ￥ marks. The same URL gives the same code,
            // and a URL outside Taobao is refused.
            Assert.Matches("^result=ok&taokouling=￥\\w{11}￥$", k1);
            Assert.Equal(k1, http.post(api, "user=" + user + "&type=url&url=" + System.Web.HttpUtility.UrlEncode(item)));
            Assert.StartsWith("result=ng&errmsg=", http.post(api, "user=" + user + "&type=url&url=" + System.Web.HttpUtility.UrlEncode("http://example.com/x")));
            string coupon = "https://uland.taobao.com/quan/detail?sellerId=77&activityId=abc";
            // The seller and activity ids are taken from the coupon URL's query.
            string k2 = http.post(api, "user=" + user + "&type=coupon&coupontype=0&seller_id=" + Tools.getJsonValue(coupon, 0, "sellerId=", "&")
                + "&activity_id=" + Tools.getJsonValue(coupon, 0, "activityId=", "&"));
            Assert.StartsWith("result=ok&taokouling=￥", k2);
            Assert.NotEqual(k1, k2);

            string s = http.post("http://" + CUtil.QY_SEVER_HOST + ":80/taourl.php", "user=" + user + "&type=shorturl&url=" + System.Web.HttpUtility.UrlEncode(item));
            Assert.Matches("^result=ok&taoshorturl=http://[^&=]+$", s);
        }

        // A server that is down: posts throw WebException (postToSvc retries on it), uploads throw,
        // the saved account cannot sign in; an error status makes Upload false.
        [Fact]
        public void ServerDownAndErrorStatus()
        {
            // Port 1 has no listener, so nothing answers.
            string down = "http://" + CUtil.QY_SEVER_HOST + ":1/software.php";
            Assert.Throws<WebException>(() => http.post(down, "type=syscfg"));
            HttpRequestClient hrc = new HttpRequestClient();
            hrc.SetFieldValue("data", "type=getlist&username=x");
            string rst;
            Assert.Throws<WebException>(() => hrc.Upload(down, out rst));
            Assert.False(new UserAgent { reqUrl = down }.login("alibridgesmp", "p.exe", "1", false));
            // A page that does not exist makes Upload return false instead of throwing.
            Assert.False(hrc.Upload("http://" + CUtil.QY_SEVER_HOST + "/update/none.php", out rst));
        }
    }
}
