using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using common;
using Xunit;
using 鹊桥采集;

namespace tests
{
    // UploadFollowSend against the stand-in server; pollers run on background threads.
    public class VendorFollowSendTests : IDisposable
    {
        /// <summary>
        /// This id tags everything the test sends to the server and the shared folders, which
        /// outlive the test, so runs don't pick up each other's posts.
        /// </summary>
        readonly string id = Guid.NewGuid().ToString("N").Substring(0, 8);
        readonly string dir;
        /// <summary>
        /// Shared by all tests and never cleaned, so lookups filter by the test's id.
        /// </summary>
        static readonly string FollowDir = Path.Combine(Directory.GetCurrentDirectory(), "config", "临时文件夹", "follow");

        public VendorFollowSendTests()
        {
            dir = Path.Combine(Directory.GetCurrentDirectory(), "vendor" + id);
            Directory.CreateDirectory(dir);
            // This is static: pollers wait 300 ms during these tests, and Dispose restores 60000.
            UploadFollowSend.followsendinterval = 300;
        }

        public void Dispose()
        {
            UploadFollowSend.followsendinterval = 60000;
            Directory.Delete(dir, true);
            // Post and hot-share ids are yyyyMMddHHmmss: the next test's uploads get another second.
            Thread.Sleep(1000);
        }

        string Photo(string name, int w, int h)
        {
            string p = Path.Combine(dir, name);
            // PNG keeps the file unchanged, so downloads are compared byte for byte.
            using (Bitmap b = new Bitmap(w, h)) b.Save(p, ImageFormat.Png);
            return p;
        }

        // Finished follow folders (0.txt, and priority.txt when asked) whose file holds text.
        static string[] FollowFolders(string file, string text, bool priority = false)
        {
            return Directory.Exists(FollowDir) ? Directory.GetDirectories(FollowDir).Where(d =>
            {
                try
                {
                    // A poller may still be writing the folder. A file in use counts as not
                    // finished yet.
                    return File.Exists(Path.Combine(d, "0.txt")) && (!priority || File.Exists(Path.Combine(d, "priority.txt")))
                        && FileUtil.readFile(Path.Combine(d, file)).Contains(text);
                }
                catch (IOException) { return false; }
            }).ToArray() : new string[0];
        }

        [Fact]
        public void FollowSendPostIsUploadedThenDownloadedByThePoller()
        {
            string main = "fm" + id, img = Photo("a.png", 40, 30), err;
            Assert.True(UploadFollowSend.uploadFollowSend(main, "<DIV>跟发" + id + "<img src=\"file:///" + img + "\"></DIV>", false, out err), err);
            // The poller takes "main\tsub" as one tab-separated argument.
            new Thread(UploadFollowSend.downloadFollowSend) { IsBackground = true }.Start(main + "\tsub" + id);
            string[] got = null;
            VendorSignInTests.WaitFor(() => (got = FollowFolders("content.html", "跟发" + id)).Length == 1);
            string html = FileUtil.readFile(Path.Combine(got[0], "content.html"));
            // The saved HTML has upper-case tags, hence the search for "<IMG".
            string src = UploadFollowSend.getImgSrc(html, html.IndexOf("<IMG"));
            Assert.StartsWith("file:///", src);
            // The picture link is rewritten to point at a file inside that post's own follow
            // folder.
            Assert.EndsWith("/follow/" + Path.GetFileName(got[0]) + "/" + Path.GetFileName(src), src);
            Assert.Equal(File.ReadAllBytes(img), File.ReadAllBytes(Path.Combine(got[0], Path.GetFileName(src))));
        }

        [Fact]
        public void FollowSendPostTagsCarryTheirOwnPictureSizes()
        {
            string err, html = "<img src=\"file:///" + Photo("a.png", 10, 10) + "\"><img src=\"file:///" + Photo("b.png", 300, 200) + "\">" + id;
            Assert.True(UploadFollowSend.uploadFollowSend("fm" + id, html, false, out err), err);
            // The upload stages its content.html under followsend, and the id picks out this
            // test's copy.
            string file = Directory.GetFiles(Path.Combine(Directory.GetCurrentDirectory(), "config", "临时文件夹", "followsend"), "content.html", SearchOption.AllDirectories).Single(f => FileUtil.readFile(f).Contains(id));
            ArrayList imgs = UploadFollowSend.getImglist(file, "x");
            Assert.Equal(2, imgs.Count);
            // Each tag's fsize is the size of its own file, not the first one's.
            Assert.All(imgs.Cast<ImgDlInfo>(), i => Assert.Equal(new FileInfo(Path.Combine(Path.GetDirectoryName(file), i.imgFile)).Length, i.fsize));
        }

        [Fact]
        public void ItemPictureTagsCarryTheirOwnWidths()
        {
            string res, html = "<p><img src=\"file:///" + Photo("a.png", 800, 600) + "\"><img src=\"file:///" + Photo("b.png", 320, 200) + "\"></p>";
            // The item id is 6 followed by the tick count mod 10^9, so repeated runs don't reuse
            // one.
            Assert.True(UploadFollowSend.uploadItemImg("hs" + id, "6" + DateTime.Now.Ticks % 1000000000, html, out res), res);
            // The 800-wide picture is written with width 500, while the 320-wide one keeps 320.
            Assert.Equal(new[] { "500", "320" }, Regex.Matches(res, "width=\"(\\d+)\"").Cast<Match>().Select(m => m.Groups[1].Value));
        }

        [Fact]
        public void ItemPictureHotShareAndXuandanPollers()
        {
            string item = "6" + DateTime.Now.Ticks % 1000000000, user = "hs" + id, img = Photo("b.png", 60, 40), res, err;
            Assert.True(UploadFollowSend.uploadItemImg(user, item, "<p><img src=\"file:///" + img + "\"></p>", out res), res);
            string picUrl = UploadFollowSend.getImgSrc(res, res.IndexOf("<IMG"));
            // Item pictures go to the server's topitem folder, and a 60-wide picture keeps width
            // 60.
            Assert.StartsWith("http://" + CUtil.QY_SEVER_HOST + "/topitem/", picUrl);
            Assert.Contains("width=\"60\"", res);

            HotShare hs = new HotShare { itemid = item, title = "好物" + item, coupon = "5", price = "25.5", cmsRate = "20", pic = picUrl };
            Assert.True(UploadFollowSend.uploadHotShare(user, hs, "<p>" + hs.title + "<img src=\"file:///" + img + "\"></p>", 1, out err), err);
            WebClient wc = new WebClient();
            // This searches the list by title, opens the first link's page and compares its
            // picture with the upload.
            string list = wc.DownloadString("http://" + CUtil.QY_SELHOT_HOST + ":80/list.php?&q=" + hs.title);
            string hot = wc.DownloadString("http://" + CUtil.QY_SELHOT_HOST + Tools.getJsonValue(list, 0, "href=\"", "\""));
            Assert.Equal(File.ReadAllBytes(img), wc.DownloadData(UploadFollowSend.getImgSrc(hot, hot.IndexOf("<IMG"))));

            // Favourites of the publisher (priority 9) and the top list (priority 0) land in the follow folder.
            new Thread(UploadFollowSend.downloadFollowSend2) { IsBackground = true }.Start("m\tu\t" + user);
            Thread top = new Thread(UploadFollowSend.downloadFollowSendXuandan) { IsBackground = true };
            // The top-list poller takes the current hour.
            top.Start(DateTime.Now.Hour);
            try
            {
                // Both pollers have to write a finished folder with priority.txt.
                VendorSignInTests.WaitFor(() => FollowFolders("0.txt", item, true).Length == 2);
            }
            finally
            {
                // Its catch sleeps 30 min, where the test domain's unload cannot abort it: a second interrupt there ends it.
                for (int i = 0; i < 5 && !top.Join(300); i++) top.Interrupt();
            }
            Assert.Equal(new[] { "0", "9" }, FollowFolders("0.txt", item).Select(d => FileUtil.readFile(Path.Combine(d, "priority.txt"))).OrderBy(p => p));
            // The 25.5 price less the 5 coupon is 20.5.
            Assert.All(FollowFolders("0.txt", item), d => Assert.Contains("券后【20.5】元", FileUtil.readFile(Path.Combine(d, "content.html"))));
        }

        [Fact]
        public void RestrictedItemPollerLoadsTheServerList()
        {
            string item = "7" + id;
            // This marks the item restricted on the server. The poller then loads it into the
            // static restrictItemTbl.
            new HttpService().post("http://" + CUtil.QY_SEVER_HOST + ":80/followsendcheck.php", "type=setitem&itemid=" + item + "&itemtitle=限发" + "&restrictflg=1");
            new Thread(UploadFollowSend.downloadFollowCheck) { IsBackground = true }.Start();
            VendorSignInTests.WaitFor(() => UploadFollowSend.restrictItemTbl.ContainsKey(item));
            Assert.Equal("限发", ((ItemCheck)UploadFollowSend.restrictItemTbl[item]).itemtitle);
        }

        [Fact]
        public void Helpers()
        {
            // Blank lines, whitespace-only lines and the trailing newline are removed. If nothing
            // is left, the result is null.
            Assert.Equal("a\nb", UploadFollowSend.removeEmptyLine("a\n \n\nb\n"));
            Assert.Null(UploadFollowSend.removeEmptyLine(" \n"));
            // The id is read across &amp; separators. Text without an id comes back unchanged.
            Assert.Equal("42", UploadFollowSend.getItemId("https://item.taobao.com/item.htm?spm=x&amp;id=42&amp;b=1"));
            Assert.Equal("noid", UploadFollowSend.getItemId("noid"));
            // SRC is matched in either case, and the first tag at or after the given index wins.
            Assert.Equal("b.png", UploadFollowSend.getImgSrc("<IMG x SRC=\"b.png\"><IMG src=\"c.png\">", 0));
            // 3 maps to sharehotshare and 9 maps to hotshare.
            Assert.Equal("sharehotshare", UploadFollowSend.getServerHotShareFolder(3));
            Assert.Equal("hotshare", UploadFollowSend.getServerHotShareFolder(9));

            string fid = "x" + id, file = Path.Combine(dir, "content.html");
            // {LCL_DIR} marks a local picture, and only those are listed. fsize is read from the
            // tag, and the marker is replaced in the file by this post's follow folder.
            FileUtil.writeToFile(file, "<IMG fsize=\"12\" src=\"{LCL_DIR}a.png\"><IMG src=\"http://h/b.png\">", System.Text.Encoding.GetEncoding("GB2312"));
            ArrayList imgs = UploadFollowSend.getImglist(file, fid);
            Assert.Equal("a.png", ((ImgDlInfo)Assert.Single(imgs)).imgFile);
            Assert.Equal(12, ((ImgDlInfo)imgs[0]).fsize);
            Assert.Contains("/config/临时文件夹/follow/" + fid + "/a.png\"", FileUtil.readFile(file));
        }

        [Fact]
        public void ItemIdAfterABareId()
        {
            // An "id=" inside "itemid=" matches as well.
            Assert.Equal("123", UploadFollowSend.getItemId("https://h/a.htm?itemid=123&x=1"));
        }

        [Fact]
        public void WebPictureBeforeALocalOneHasNoLocalFile()
        {
            string file = Path.Combine(dir, "content.html");
            FileUtil.writeToFile(file, "<IMG src=\"http://h/a.png\"><IMG fsize=\"5\" src=\"{LCL_DIR}b.png\">", System.Text.Encoding.GetEncoding("GB2312"));
            // A web picture ahead of a local one is skipped and does not shift the list.
            Assert.Equal("b.png", ((ImgDlInfo)Assert.Single(UploadFollowSend.getImglist(file, "x" + id))).imgFile);
        }
    }
}
