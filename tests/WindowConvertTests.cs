using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Web;
using System.Windows.Forms;
using common;
using Xunit;
using 鹊桥采集;

namespace tests
{
    // The window's start-up jobs and its conversion jobs against the stand-in server.
    public class WindowConvertTests
    {
        const BindingFlags All = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;
        internal static object F(object o, string n) { return typeof(AliBridgeSmpForm).GetField(n, All).GetValue(o); }
        internal static void S(object o, string n, object v) { typeof(AliBridgeSmpForm).GetField(n, All).SetValue(o, v); }
        internal static object M(object o, string n, params object[] a) { return typeof(AliBridgeSmpForm).GetMethod(n, All).Invoke(o, a); }
        internal static string Log(object f) { return ((RichTextBox)F(f, "richTextBoxSts")).Text; }
        internal static string Post(string page, string data) { return new HttpService().post("http://" + CUtil.QY_SEVER_HOST + ":80/" + page, data); }
        internal static string NewUser(string pre) { return pre + Guid.NewGuid().ToString("N").Substring(0, 8); }

        // Pumps the window's thread until done() or about 15 s.
        internal static bool Until(Func<bool> done)
        {
            for (int i = 0; i < 150 && !done(); i++) { Application.DoEvents(); Thread.Sleep(100); }
            return done();
        }

        // Gives the shown window the display's focus, as a click on it does, so that keys typed reach it.
        internal static void Activate(Form f)
        {
            Process.Start("xdotool", "windowfocus " + f.Handle).WaitForExit();
            Until(() => Form.ActiveForm == f);
        }

        // Runs act on the thread of a new window signed in as user with config.ini = ini, once its start-up
        // jobs have answered (getSysVerb sets the follow-send link and its label).
        internal static void InWindow(string user, string ini, Action<AliBridgeSmpForm> act)
        {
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
                    AliBridgeSmpForm f = new AliBridgeSmpForm();
                    try
                    {
                        Until(() => F(f, "fwQQGrpLnk") != null && ((string)F(f, "fwQQGrpLnk")).StartsWith("http") && ((LinkLabel)F(f, "linkLabelFwQQGrp")).Text != "");
                        AlimamaSvcTests.RestoreAppSettings();
                        act(f);
                    }
                    finally { f.Dispose(); }
                }
                catch (Exception e) { err = e; }
            });
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
            bool done = t.Join(300000);
            File.Delete(account);
            File.Delete(iniFile);
            Assert.True(done, "window thread did not finish");
            if (err != null) throw new Exception(err.Message, err);
        }

        // Server config, online count, paid-check label (not paid, then paid), server links, remote campaign apply.
        [Fact]
        public void StartUpJobsTakeTheServersConfigLinksCountsPaidStateAndCampaignTask()
        {
            string user = NewUser("su"), ck = "ck=" + user;
            InWindow(user, "", f =>
            {
                Assert.Equal("跟发交流群", ((LinkLabel)F(f, "linkLabelFwQQGrp")).Text);
                Assert.Equal(CUtil.QY_SEVER_HOST, F(f, "shorturlDomain"));
                Assert.Equal("推广渠道：QQ群、微信群；", F(f, "appCmsResonPreFix"));
                Thread online = new Thread(() => M(f, "showOnlineNumber")) { IsBackground = true };
                online.Start();
                Assert.True(Until(() => ((LinkLabel)F(f, "linkLabelCurUserNum")).Text.EndsWith("]") && !((LinkLabel)F(f, "linkLabelCurUserNum")).Text.EndsWith("[-]")));
                online.Abort();

                Assert.False((bool)F(f, "showVip"));
                string until = DateTime.Now.AddDays(9).ToString("yyyy-MM-dd");
                Post("software.php", "type=setpaid&user=" + user + "&expiredate=" + until);
                M(f, "showVipExp");
                Assert.Equal("VIP有效期：" + until, ((Label)F(f, "lblVip")).Text);
                Assert.True((bool)F(f, "showVip"));

                // The heartbeat hands the server's campaign task over; the window applies with the session of aliCookie.
                S(f, "aliCookie", ck);
                UserAgent ua = (UserAgent)F(f, "userAgent");
                ua.campid = "C9003";
                ua.shopid = "3001";
                ua.isAppCamp = true;
                Assert.True(Until(() => !ua.isAppCamp));
                string e;
                Assert.Contains(AlimamaSvc.getJoinedCampaignsList("好物小店", ck, out e).Cast<CampaignBean>(), c => c.CampaignID == "C9003" && c.AppStatus == "1");
            });
        }

        // From the sign-in: 登录阿里妈妈 with no Alimama account comes back unsigned, with the saved account the
        // login program hands the session back; the post pasted into the conversion pane is converted by the Moments
        // button with the WeChat 2-in-1 template into the pane and the clipboard; the 2-in-1 tao-kouling is copied.
        [Fact]
        public void SignInThenMomentsContentFromThePaneAndTwoInOneKouling()
        {
            string user = NewUser("cv");
            InWindow(user, "alimamaCmPid=mm_10001_22_333\r\nalimamaWxPid=mm_10001_44_555\r\ncheckBoxWxPromot=1\r\n", f =>
            {
                Func<bool> loginClosed = () => Process.GetProcessesByName("AlimamaLogin").Length == 0;
                M(f, "buttonLoginAlimama_Click", null, EventArgs.Empty);
                Assert.True(Until(() => Log(f).Contains("登录窗口被手动关闭，并且没有登录成功！")) && Until(loginClosed), Log(f));
                ((TextBox)F(f, "textBoxAlimamaAccount")).Text = user;
                M(f, "buttonSaveConfig_Click", null, EventArgs.Empty);
                M(f, "buttonLoginAlimama_Click", null, EventArgs.Empty);
                Assert.True(Until(() => Log(f).Contains("【登录成功】")), Log(f));
                Until(loginClosed);

                f.Show();
                Activate(f);
                ((TabControl)F(f, "tabControlMain")).SelectedIndex = Util.TABIDX_SNDHP;
                ((TabControl)F(f, "tabControlSnd")).SelectedIndex = 1;
                Control pane = (Control)F(f, "webBrowserConvert");
                Clipboard.SetText("<DIV>不锈钢保温杯 限时特价<BR>领券下单：https://uland.taobao.com/quan/edetail?activityId=a0001&amp;itemId=520000001&amp;pid=mm_99_1_2</DIV>");
                ((ContextMenuStrip)F(f, "contextMenuStripUrlTrans")).Items[0].PerformClick();
                Assert.True(Until(() => pane.Text.StartsWith("<DIV>")), pane.Text);
                M(f, "buttonPengyouQuan_Click", null, EventArgs.Empty);
                Assert.True(Until(() => Log(f).Contains("转换链接完成")), Log(f));
                string kouling = (string)F(f, "ulandTaokouLing");
                Assert.Matches("^￥\\w+￥$", kouling);
                Assert.Equal("不锈钢保温杯 限时特价<BR>原价59元，券后49元（10元券）<BR>复制这条信息" + kouling + "，打开【手机淘宝】领券下单<BR>领券下单：https://" + CUtil.QY_SEVER_HOST + "/t/", pane.Text.Substring(0, pane.Text.LastIndexOf('/') + 1));
                Assert.Contains("<!--StartFragment-->" + pane.Text + "<!--EndFragment-->", (string)Clipboard.GetData(DataFormats.Html));
                M(f, "buttonCp2in1Tkl_Click", null, EventArgs.Empty);
                Assert.Equal("复制这条信息，" + kouling + "，打开【手机淘宝】即可【领券购买】", Clipboard.GetText());
            });
        }

        // A joined plan missing from the shop's public list is shared (uphide); another account
        // converting that shop's item in high-rate mode gets it (dlhide), applies and links through it.
        [Fact]
        public void HiddenPlanIsSharedAndTakenForAnItemLink()
        {
            string user = NewUser("hc"), ckA = "ckA=" + user, ckB = "ckB=" + user, e;
            InWindow(user, "alimamaCmPid=mm_10001_22_333\r\nappCmsReson=测试\r\nradioButtonHiCms=1\r\n", f =>
            {
                Assert.True(AlimamaSvc.applySingleCampaign("C9004", "3001", "", "r", ckA, out e), e);
                DBAccessSvcAliOdr db = (DBAccessSvcAliOdr)F(f, "dbSvcAliOdr");
                db.updateBySql("delete from campaign where campaignid='C9004'", out e);
                S(f, "aliCookie", ckA);
                f.getAllHideCms();
                Assert.NotNull(db.selectHideCmsPlan("3001", "2001", "C9004", out e));
                Assert.Contains("3001_2001_C9004", Post("bridge.php", "user=" + user + "&type=dlhide&usernumberid=2001").Split('-'));

                S(f, "aliCookie", ckB);
                M(f, "convertUrlContent", "<DIV>保温杯<BR>https://item.taobao.com/item.htm?id=520000001</DIV>");
                Assert.Contains("定向计划最高佣金【40%】，走定向计划", Log(f));
                Assert.Matches("^保温杯<BR>购买：http://\\S+/alimama/t/\\w+<BR>淘口令：￥\\w+￥$", (string)F(f, "changeUrlHtml"));
                Assert.Contains(AlimamaSvc.getJoinedCampaignsList("好物小店", ckB, out e).Cast<CampaignBean>(), c => c.CampaignID == "C9004");
                // The same item as a Tmall Global link, taken by the address it leads to, fills the template too.
                M(f, "convertUrlContent", "<DIV>保温杯<BR>https://detail.tmall.hk/hk/item.htm?id=520000001</DIV>");
                Assert.Matches("^保温杯<BR>购买：http://\\S+/alimama/t/\\w+<BR>淘口令：￥\\w+￥$", (string)F(f, "changeUrlHtml"));
            });
        }

        // Each short-link service gives a link that leads back; tao-kouling of a coupon. The plan
        // menu follows the selected plan row; ticking the coupon-item box shows the rule notice.
        [Fact]
        public void ShortLinksKoulingPlanMenuAndCouponNotice()
        {
            InWindow(NewUser("sl"), "", f =>
            {
                string item = "https://item.taobao.com/item.htm?id=520000003&spm=" + new string('x', 40);
                for (int type = 0; type <= 2; type++)
                {
                    S(f, "shortUrlType", type);
                    string link = (string)M(f, "getShortUrl", item);
                    Assert.True(link.StartsWith("http") && link.Length < 50, link);
                    Assert.Equal(item, TaobaoSvc.GetHttpURL(link, ""));
                }
                Assert.StartsWith("https://", (string)M(f, "getTaobaoShortUrl", item, 0));
                Assert.Matches("^￥\\w+￥$", (string)M(f, "getTaokouling", "https://uland.taobao.com/quan/detail?sellerId=2001&activityId=a0001"));
                S(f, "shorturlDomain", "");
                Assert.Equal("error", M(f, "getShortUrl", item));

                DataGridView grid = (DataGridView)F(f, "dataGridViewCmsPlan");
                ContextMenuStrip menu = (ContextMenuStrip)F(f, "contextMenuStripHiCms");
                grid.Rows.Add("保温杯定向", "定向计划", "否", "未申请", "20");
                grid.Rows.Add("通用计划", "通用计划", "否", "已通过", "5.5");
                foreach (int row in new[] { 0, 1 })
                {
                    grid.CurrentCell = grid[0, row];
                    M(f, "contextMenuStripHiCms_Opening", menu, new CancelEventArgs());
                    Assert.Equal(new[] { row == 0, row == 1, false }, new[] { menu.Items[0].Enabled, menu.Items[1].Enabled, menu.Items[3].Enabled });
                }
                ((CheckBox)F(f, "checkBoxCouponItem")).Checked = true;
                Assert.Contains("规则声明", Log(f));
            });
        }
    }
}
