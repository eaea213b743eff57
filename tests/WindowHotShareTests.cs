using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using common;
using Xunit;
using 鹊桥采集;
using static tests.WindowConvertTests;

namespace tests
{
    // The hot-share jobs of the main window against the stand-in server.
    public class WindowHotShareTests
    {
        /// <summary>
        /// Indexed by hottype 1 to 4; entry 0 is unused.
        /// </summary>
        static readonly string[] Folders = { "", "hotshare", "selhotshare", "sharehotshare", "mutualhotshare" };
        static readonly string[] Lists = { "", "hotShareList", "selhotShareList", "sharehotShareList", "mutualhotShareList" };

        // Publishes a hot share of hottype as the vendor does: hot.html (GB2312) and its picture in the
        // type's folder, then the list entry. 精选 pages name their pictures by address, the others by {LCL_DIR}.
        static void Publish(int hottype, string hid)
        {
            string dir = Path.Combine(Path.GetTempPath(), hid), pic = Path.Combine(dir, "p.png"), html = Path.Combine(dir, "hot.html");
            Directory.CreateDirectory(dir);
            File.Copy(Path.Combine(Application.StartupPath, "config", "erweimatmp.png"), pic, true);
            // Only hottype 2 (精选) addresses its picture by URL; the others use the {LCL_DIR}
            // placeholder.
            string src = hottype == 2 ? "http://" + CUtil.QY_SELHOT_HOST + "/selhotshare/" + hid + "/p.png" : "{LCL_DIR}p.png";
            // Written in GB2312, the encoding Local reads the downloaded page with.
            File.WriteAllText(html, "<p>爆款" + hid + "<IMG src=\"" + src + "\"></p>", Encoding.GetEncoding("GB2312"));
            foreach (string file in new[] { pic, html })
            {
                HttpRequestClient c = new HttpRequestClient();
                // Files go to the type's folder under the hid, the path picurl points to below.
                c.SetFieldValue("data", "type=uploadfile&destfolder=" + Folders[hottype] + "/" + hid);
                c.SetFieldValue("upfile", file, "application/octet-stream");
                string rst;
                Assert.True(c.Upload("http://" + CUtil.QY_SELHOT_HOST + "/uploadfile.php", out rst) && rst == "ok", rst);
            }
            Assert.Equal("ok", new HttpService().postHotShare("http://" + CUtil.QY_SELHOT_HOST + "/updhotshare.php",
                "type=addhotshare&hottype=" + hottype + "&hid=" + hid + "&username=pub&itemid=520000001&title=保温杯" + hottype + "&price=59&cmsRate=30&picurl=http://" + CUtil.QY_SELHOT_HOST + "/" + Folders[hottype] + "/" + hid + "/p.png"));
            Directory.Delete(dir, true);
        }

        static string Local(AliBridgeSmpForm f, int hottype, string hid)
        {
            // Gives an empty string when the share has not been downloaded.
            string page = f.getHotShareLocalFolder(hottype) + "\\" + hid + "\\hot.html";
            return File.Exists(page) ? File.ReadAllText(page, Encoding.GetEncoding("GB2312")) : "";
        }

        // A paid account's poller fills the four tabs and marks the new one in the title; the tabs
        // switch the grid; a click, the "最新爆款" button and dlHot download a hot share with its picture; search shows the list page of the keyword in the viewer.
        [Fact]
        public void PaidAccountsPollerFillsTheTabsAndHotSharesDownload()
        {
            // The time stamp makes each run's hids new, so shares left by earlier runs never
            // match; the hid is the stamp followed by the type.
            string user = NewUser("hs"), stamp = DateTime.Now.ToString("yyyyMMddHHmmss");
            for (int t = 1; t <= 4; t++) Publish(t, stamp + t);
            // The account is made paid for three days, so the poller fetches the lists.
            Post("software.php", "type=setpaid&user=" + user + "&expiredate=" + DateTime.Now.AddDays(3).ToString("yyyy-MM-dd"));
            InWindow(user, "", f =>
            {
                f.Show();
                ((TabControl)F(f, "tabControlMain")).SelectedIndex = 4;
                Func<int, HotShare> mine = t => ((ArrayList)F(f, Lists[t])).Cast<HotShare>().FirstOrDefault(h => h.hid == stamp + t);
                // The title ends with NOTIFY_STR once new shares have arrived.
                Assert.True(Until(() => Enumerable.Range(1, 4).All(t => mine(t) != null) && f.Text.EndsWith((string)F(f, "NOTIFY_STR"))));
                DataGridView grid = (DataGridView)F(f, "dataGridViewHotShare");
                TabControl tabs = (TabControl)F(f, "tabControlHotShare");
                Assert.Equal(((ArrayList)F(f, "hotShareList")).Count, grid.Rows.Count);

                tabs.SelectedIndex = 1;
                // DoEvents lets the tab-change handler run and move the grid onto the chosen tab.
                Application.DoEvents();
                Assert.Same(F(f, "tabPageSelHotShare"), grid.Parent);
                Assert.Equal(((ArrayList)F(f, "selhotShareList")).Count, grid.Rows.Count);
                grid.CurrentCell = grid[0, grid.Rows.Cast<DataGridViewRow>().First(r => r.Tag == mine(2)).Index];
                M(f, "dataGridViewHotShare_Click", grid, EventArgs.Empty);
                Assert.Contains("<p>爆款" + stamp + "2<IMG src=\"file:///", Local(f, 2, stamp + 2));
                Control viewer = (Control)F(f, "webBrowserHotShare");
                Assert.Equal(Local(f, 2, stamp + 2), viewer.Text);

                M(f, "button1_Click", null, EventArgs.Empty);
                Assert.Equal(0, tabs.SelectedIndex);
                Assert.Contains("爆款" + stamp + "1<IMG width=\"100%\"", Local(f, 1, stamp + 1));
                Assert.True(File.Exists(f.getHotShareLocalFolder(1) + "\\" + stamp + "1\\p.png"));
                // The folder is removed so dlHot has to download the share again.
                Directory.Delete(f.getHotShareLocalFolder(1) + "\\" + stamp + "1", true);
                f.dlHot();
                Assert.Contains("爆款" + stamp + "1", Local(f, 1, stamp + 1));

                Button send = (Button)F(f, "buttonSelHot");
                // Enabled first, so its being false afterwards shows the search turned it off.
                send.Enabled = true;
                ((TextBox)F(f, "textBoxHotShareKW")).Text = "保温杯2";
                M(f, "buttonSchHotShare_Click", null, EventArgs.Empty);
                Assert.False(send.Enabled);
                Assert.True(Until(() => viewer.Text.Contains(stamp + "2") && !viewer.Text.Contains(stamp + "1")), viewer.Text);
            });
        }
    }
}
