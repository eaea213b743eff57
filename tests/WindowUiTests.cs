using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using 鹊桥采集;
using static tests.WindowFollowSendTests;

namespace tests
{
    // The window's smaller jobs (36-39, 41, 42).
    public class WindowUiTests
    {
        /// <summary>
        /// A short random suffix marks this run's shortcuts, groups and window names. The
        /// assertions keep only names ending in it, so other entries in the shared folders do not
        /// affect them.
        /// </summary>
        readonly string id = Guid.NewGuid().ToString("N").Substring(0, 8);

        // Groups come from the shortcut folder in the saved order; new ones follow, gone ones leave the order file.
        [Fact]
        public void QQGroupListFollowsTheSavedOrder()
        {
            string lnkDir = Path.Combine(Application.StartupPath, "群快捷方式"), orderFile = Path.Combine(Application.StartupPath, "config", "QQ群顺序.txt");
            string a = "a" + id, b = "b" + id;
            Encoding gb = Encoding.GetEncoding("GB2312");
            Directory.CreateDirectory(lnkDir);
            File.WriteAllText(Path.Combine(lnkDir, a + ".lnk"), "");
            File.WriteAllText(Path.Combine(lnkDir, b + ".lnk"), "");
            // The saved order puts b before a and lists a name with no shortcut. Since a has no
            // saved place it must come after b, and the gone name must drop out.
            File.WriteAllText(orderFile, b + "\r\ngone" + id + "\r\n", gb);
            try
            {
                WindowConvertTests.InWindow("wq" + id, "", f =>
                {
                    DataGridView grid = F<DataGridView>(f, "dataGridViewQQGrp");
                    // Only this run's names are compared, because the shortcut folder is shared
                    // with whatever else sits in it.
                    Assert.Equal(new[] { b, a }, grid.Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells[0].Value).Where(n => n.EndsWith(id)));
                });
                // The window rewrites the order file itself: the gone entry is removed and the new
                // one appended after the saved ones.
                Assert.Equal(new[] { b, a }, File.ReadAllLines(orderFile, gb).Where(n => n.EndsWith(id)));
            }
            finally
            {
                // Only the shortcuts are removed; the order file stays as the window last wrote
                // it.
                File.Delete(Path.Combine(lnkDir, a + ".lnk"));
                File.Delete(Path.Combine(lnkDir, b + ".lnk"));
            }
        }

        // The editors' menus. Text pasted into the send pane is copied by 复制全部 and sent by 发送 (to
        // the not-found branch: no WeChat here), and 清空 empties it; the conversion pane's menu pastes too.
        [Fact]
        public void EditorMenusPasteCopyClearAndSend()
        {
            // checkBoxWxPromot=1 sets wxMode on load, so 发送 takes the WeChat branch.
            WindowConvertTests.InWindow("we" + id, "checkBoxWxPromot=1\r\n", f =>
            {
                ContextMenuStrip ct = F<ContextMenuStrip>(f, "contextMenuStripCtEdit"), ut = F<ContextMenuStrip>(f, "contextMenuStripUrlTrans");
                Control send = F<Control>(f, "webBrowserSendContent"), convert = F<Control>(f, "webBrowserConvert");
                Assert.Equal(new[] { "粘贴图文", "复制全部", "清空" }, ct.Items.Cast<ToolStripItem>().Select(i => i.Text));
                Assert.Equal(new[] { "粘贴", "清空" }, ut.Items.Cast<ToolStripItem>().Select(i => i.Text));
                f.Show();
                WindowConvertTests.Activate(f);
                F<TabControl>(f, "tabControlMain").SelectedIndex = 1;
                Clipboard.SetText("<DIV>保温杯" + id + "</DIV>");
                ct.Items[0].PerformClick();
                Assert.True(Pump(() => send.Text == "<DIV>保温杯" + id + "</DIV>"), send.Text);
                ct.Items[1].PerformClick();
                // 复制全部 puts the pane on the clipboard as HTML, with the content between the
                // StartFragment and EndFragment markers.
                Assert.Contains("<!--StartFragment--><DIV>保温杯" + id + "</DIV><!--EndFragment-->", (string)Clipboard.GetData(DataFormats.Html));
                F<Button>(f, "buttonGrpSnd").PerformClick();
                Assert.True(Pump(() => Status(f).Contains("没有找到微信窗口，请先登录微信！")));
                // The pane's text is taken as sendWxContent even though no WeChat window is found.
                Assert.Equal(send.Text, F<string>(f, "sendWxContent"));
                ct.Items[2].PerformClick();
                Assert.Equal("", send.Text);
                // The conversion pane sits on the second send tab.
                F<TabControl>(f, "tabControlSnd").SelectedIndex = 1;
                Clipboard.SetText("<DIV>保温杯" + id + "</DIV>");
                ut.Items[0].PerformClick();
                Assert.True(Pump(() => convert.Text == "<DIV>保温杯" + id + "</DIV>"), convert.Text);
            });
        }

        // Closing hides the window (it stays alive in the tray); a left click on the tray icon shows it again.
        [Fact]
        public void CloseHidesToTrayAndTrayClickRestores()
        {
            WindowConvertTests.InWindow("wt" + id, "", f =>
            {
                f.Show();
                // Closing from the minimized state checks that the tray click restores the state
                // to Normal, not just visibility.
                f.WindowState = FormWindowState.Minimized;
                f.Close();
                Assert.False(f.Visible);
                Assert.False(f.IsDisposed);
                Call(f, "notifyIconTask_MouseClick", null, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
                Assert.True(f.Visible);
                Assert.Equal(FormWindowState.Normal, f.WindowState);
                Assert.Equal("退出", F<ContextMenuStrip>(f, "contextMenuStripTask").Items[0].Text);
            });
        }

        // Ctrl+F12 pressed on the display (the hot key registered at start-up) stops the group send and resets its buttons.
        [Fact]
        public void CtrlF12StopsSending()
        {
            WindowConvertTests.InWindow("wk" + id, "", f =>
            {
                // The thread sleeps a minute, so a join within 5 s shows the hot key ended it. It
                // runs in the background so a failed test cannot keep the process alive.
                Thread sending = new Thread(() => Thread.Sleep(60000)) { IsBackground = true };
                sending.Start();
                Set(f, "autoSendThread", sending);
                // The buttons are put in their sending state so that the reset can be seen.
                f.BtnGrpSnd(1, false, "正在发送");
                f.BtnGrpSnd(3, true, "停止");
                // The key goes through the display, so the registered hot key path runs rather
                // than a direct handler call.
                System.Diagnostics.Process.Start("xdotool", "key ctrl+F12").WaitForExit();
                Assert.True(Pump(() => Status(f).Contains("按CTRL+F12，停止！")));
                Assert.True(sending.Join(5000));
                Assert.True(F<bool>(f, "FORCE_STOP"));
                Assert.True(F<Button>(f, "buttonGrpSnd").Enabled);
                Assert.Equal("发送", F<Button>(f, "buttonGrpSnd").Text);
                Assert.False(F<Button>(f, "buttonGrpSndStop").Enabled);
            });
        }

        // Hovering over the order-download dates limits them to the last 90 days.
        [Fact]
        public void OrderDatePickersKeepToTheLastNinetyDays()
        {
            WindowConvertTests.InWindow("wp" + id, "", f =>
            {
                Click(f, "dateTimePickerDlStt_MouseHover");
                foreach (string name in new[] { "dateTimePickerDlStt", "dateTimePickerDlEnd" })
                {
                    Assert.Equal(DateTime.Today, F<DateTimePicker>(f, name).MaxDate.Date);
                    // .Date drops the time of day, which MaxDate may carry.
                    Assert.Equal(DateTime.Today.AddDays(-90), F<DateTimePicker>(f, name).MinDate.Date);
                }
            });
        }
    }
}
