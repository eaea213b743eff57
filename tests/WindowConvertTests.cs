using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Web;
using System.Windows.Forms;
using Xunit;
using 鹊桥采集;

namespace tests
{
    // Conversion jobs of the main window (jobs 3-7, 25-31) against the stand-in server.
    public class WindowConvertTests
    {
        const BindingFlags All = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;
        internal static object F(object o, string n) { return typeof(AliBridgeSmpForm).GetField(n, All).GetValue(o); }
        internal static void S(object o, string n, object v) { typeof(AliBridgeSmpForm).GetField(n, All).SetValue(o, v); }
        internal static object M(object o, string n, params object[] a) { return typeof(AliBridgeSmpForm).GetMethod(n, All).Invoke(o, a); }

        // Runs act on the thread of a new window signed in as user with config.ini = ini.
        internal static void InWindow(string user, string ini, Action<AliBridgeSmpForm> act)
        {
            HttpUtility.UrlEncode("x");
            AlimamaSvcTests.RestoreAppSettings();
            string dir = Path.Combine(Application.StartupPath, "config");
            string account = Path.Combine(dir, "account.txt"), iniFile = Path.Combine(dir, "config.ini");
            Directory.CreateDirectory(dir);
            File.WriteAllText(account, user + "\npwd\n");
            File.WriteAllText(iniFile, ini);
            Exception err = null;
            Thread t = new Thread(() =>
            {
                try
                {
                    AliBridgeSmpForm form = new AliBridgeSmpForm();
                    try { act(form); } finally { form.Dispose(); }
                }
                catch (Exception e) { err = e; }
            });
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
            bool done = t.Join(300000);
            File.AppendAllText("/tmp/explore.txt", "\nJOINED");
            File.Delete(account);
            File.Delete(iniFile);
            Assert.True(done, "window thread did not finish");
            if (err != null) throw new Exception("window: " + err.Message, err);
        }

        internal static string Log(AliBridgeSmpForm f) { return ((RichTextBox)F(f, "richTextBoxSts")).Text; }

        [Fact]
        public void Explore()
        {
            string user = "cv" + Guid.NewGuid().ToString("N").Substring(0, 8);
            InWindow(user, "alimamaCmPid=mm_10001_22_333\r\nalimamaWxPid=mm_10001_44_555\r\nappCmsReson=test\r\ncheckBoxWxPromot=1\r\n", f =>
            {
                S(f, "aliCookie", "ck=" + user);
                File.WriteAllText("/tmp/explore0.txt", "host=" + System.Configuration.ConfigurationManager.AppSettings["ALIMAMA_HOST"]);
                AlimamaSvcTests.RestoreAppSettings();
                string html = "<DIV>不锈钢保温杯 限时特价<BR>领券下单：https://uland.taobao.com/quan/edetail?activityId=a0001&amp;itemId=520000001&amp;pid=mm_99_1_2<BR>另一个：https://item.taobao.com/item.htm?id=520000003</DIV>";
                S(f, "convertType", 4);
                M(f, "convertUrlContent", html);
                File.WriteAllText("/tmp/explore.txt", F(f, "changeUrlHtml") + "\n----\n" + Log(f));
                File.AppendAllText("/tmp/explore.txt", "\nACT DONE " + F(f,"ulandTaokouLing")+" "+F(f,"promotTaokouLing")+" "+F(f,"couponTaokouling"));
            });
        }
    }
}
