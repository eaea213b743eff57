using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using common;
using Xunit;
using 鹊桥采集;

namespace tests
{
    // The follow-send page: the window is built and driven on its own STA thread.
    public class WindowFollowSendTests
    {
        const BindingFlags All = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;
        readonly string id = Guid.NewGuid().ToString("N").Substring(0, 8);
        static readonly string FollowDir = Path.Combine(Directory.GetCurrentDirectory(), "config", "临时文件夹", "follow");

        internal static T F<T>(AliBridgeSmpForm f, string name) { return (T)typeof(AliBridgeSmpForm).GetField(name, All).GetValue(f); }
        internal static void Set(AliBridgeSmpForm f, string name, object v) { typeof(AliBridgeSmpForm).GetField(name, All).SetValue(f, v); }
        internal static object Call(AliBridgeSmpForm f, string name, params object[] args) { return typeof(AliBridgeSmpForm).GetMethod(name, All).Invoke(f, args); }
        internal static void Click(AliBridgeSmpForm f, string handler) { Call(f, handler, null, EventArgs.Empty); }
        internal static string Status(AliBridgeSmpForm f) { return F<RichTextBox>(f, "richTextBoxSts").Text; }

        // Handles the window's messages (worker threads hand their work to it) until done or timeout.
        internal static bool Pump(Func<bool> done, int ms = 30000)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (!done() && sw.ElapsedMilliseconds < ms) { Application.DoEvents(); Thread.Sleep(50); }
            return done();
        }

        // A row the send worker read while it was being inserted can lack its item for a moment; the worker then clears the grid and the loader fills it again.
        static int Row(DataGridView grid, string text)
        {
            for (int i = 0; i < grid.Rows.Count; i++)
                if (grid[0, i].Tag is FollowSendItem fsi && fsi.fcontent.Contains(text)) return i;
            return -1;
        }

        // Follow send in main-account mode and the grid's 删除 menu: the post reaches the grid, 删除 marks it skipped.
        [Fact]
        public void ListeningLoadsTheMainAccountsPostAndTheGridMenuSkipsIt()
        {
            string main = "wm" + id, text = "跟发" + id, err;
            Assert.True(UploadFollowSend.uploadFollowSend(main, "<DIV>" + text + "</DIV>", false, out err), err);
            WindowConvertTests.InWindow("wf" + id, "", f =>
            {
                F<TextBox>(f, "textBoxFwMainUser").Text = main;
                F<RadioButton>(f, "radioButtonSvrFollow").Checked = true;
                Click(f, "buttonFollowSend_Click");
                DataGridView grid = F<DataGridView>(f, "dataGridViewFollowSnd");
                Assert.True(Pump(() => Row(grid, text) >= 0), Status(f));
                string fid = ((FollowSendItem)grid[0, Row(grid, text)].Tag).fid;
                grid.CurrentCell = grid[0, Row(grid, text)];
                F<ContextMenuStrip>(f, "contextMenuStripFwSnd").Items[0].PerformClick();
                Assert.True(File.Exists(Path.Combine(FollowDir, fid, "2.txt")));
                Assert.Equal(-1, Row(grid, text));
                Click(f, "buttonStpFollowSend_Click");
                Assert.True(F<Thread>(f, "followContentThread").Join(5000));
                Assert.True(F<Button>(f, "buttonFollowSend").Enabled);
            });
        }

        // Follow send in QQ robot mode, opening the robot and its path need VIP; a paid account gets the robot's path file and keeps the box ticked.
        [Fact]
        public void QQRobotModeAndMainAccountModeNeedVip()
        {
            string user = "wv" + id, robot = Path.Combine(Directory.GetCurrentDirectory(), "robot" + id), coco = Path.Combine(robot, "Coco.exe");
            string pathFile = Path.Combine(robot, "config", "mainprocesspath.txt");
            Directory.CreateDirectory(Path.Combine(robot, "config"));
            File.WriteAllText(coco, "");
            try
            {
                WindowConvertTests.InWindow(user, "", f =>
                {
                    F<TextBox>(f, "textBoxQQPlusPath").Text = coco;
                    F<RadioButton>(f, "radioButtonQQFollow").Checked = true;
                    Click(f, "buttonFollowSend_Click");
                    Click(f, "buttonOpenQQPlus_Click"); // refused before its file dialog
                    Assert.False(File.Exists(pathFile));
                    Assert.Equal(2, Status(f).Split('\n').Count(l => l.Contains("您还不是VIP会员")));
                    new HttpService().post("http://" + CUtil.QY_SEVER_HOST + ":80/software.php", "type=setpaid&user=" + user + "&expiredate=2099-12-31");
                    Click(f, "buttonFollowSend_Click");
                    Assert.True(File.Exists(pathFile), Status(f));
                    Assert.False(F<Button>(f, "buttonFollowSend").Enabled);
                    F<CheckBox>(f, "checkBoxFollowSend").Checked = true;
                    Assert.True(F<CheckBox>(f, "checkBoxFollowSend").Checked);
                    Click(f, "buttonStpFollowSend_Click");
                });
            }
            finally
            {
                Directory.Delete(robot, true);
            }
        }

        // A post is sent to each QQ group, whose chat window the stand-in desktop never has (the code's
        // not-found branch), then marked sent; in WeChat mode no WeChat window is found either.
        [Fact]
        public void GroupSendMarksThePostSentAndFindsNoChatWindow()
        {
            string grp = "群" + id, lnk = Path.Combine(Application.StartupPath, "群快捷方式", grp + ".lnk");
            string fid = DateTime.Now.ToString("yyyyMMdd") + "w" + id;
            Directory.CreateDirectory(Path.GetDirectoryName(lnk));
            File.WriteAllText(lnk, "");
            Directory.CreateDirectory(Path.Combine(FollowDir, fid));
            try
            {
                WindowConvertTests.InWindow("wg" + id, "alimamaCmPid=mm_1_2_3\r\nalimamaWxPid=mm_1_2_4\r\ncheckBoxChgFwSndPid=0\r\n", f =>
                {
                    Call(f, "addDataGridViewFollowSnd", new ArrayList { new FollowSendItem { fid = fid, fcontent = "<DIV>群发" + id + "</DIV>" } });
                    Click(f, "buttonFollowSndStart_Click");
                    Assert.True(Pump(() => File.Exists(Path.Combine(FollowDir, fid, "1.txt")) && Status(f).Contains("没有找到QQ群【" + grp + "】的聊天窗口")), Status(f));
                    Assert.Equal(0, F<DataGridView>(f, "dataGridViewFollowSnd").Rows.Count);
                    Click(f, "buttonFollowSndStop_Click");
                    Assert.True(F<Thread>(f, "followThread").Join(5000));
                    Assert.True(F<Button>(f, "buttonFollowSndStart").Enabled);

                    Set(f, "wxMode", true);
                    Assert.Equal(0, Call(f, "sendFollow", new FollowSendItem { fid = fid, fcontent = "微信" }));
                    Assert.True(Pump(() => Status(f).Contains("没有找到微信窗口")), Status(f));
                });
            }
            finally
            {
                File.Delete(lnk);
                Directory.Delete(Path.Combine(FollowDir, fid), true);
            }
        }

        // The group send's repeat rule: an item sent within notfwdupInteval hours is held back; other days' entries are dropped.
        [Fact]
        public void RecentlySentItemIsHeldBack()
        {
            WindowConvertTests.InWindow("wd" + id, "", f =>
            {
                Set(f, "notfwdupInteval", 1);
                F<ArrayList>(f, "fwSendItemList").Add(new DupFw { itemid = "old" + id, fwsendtime = DateTime.Now.AddDays(-1).ToString("yyyyMMddHHmmss") });
                Call(f, "addDupFw", "i" + id);
                Assert.False((bool)Call(f, "checkDupFw", "i" + id));
                Assert.True((bool)Call(f, "checkDupFw", "j" + id));
                Call(f, "loadDupFw");
                var ids = new System.Collections.Generic.List<string>();
                foreach (DupFw d in F<ArrayList>(f, "fwSendItemList")) ids.Add(d.itemid);
                Assert.Contains("i" + id, ids);
                Assert.DoesNotContain("old" + id, ids);
            });
        }
    }
}
