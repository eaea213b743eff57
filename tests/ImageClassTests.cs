using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using Xunit;
using ZXing;
using 鹊桥采集;

namespace tests
{
    // Pictures go beside their input, or (WeChat layouts) to <first two characters of StartupPath>/qianyuweixinimg.
    public class ImageClassTests : IDisposable
    {
        const string Link = "https://s.click.taobao.com/t?e=m%3D2%26s%3Dq1w2e3";
        readonly string dir = Path.Combine(Directory.GetCurrentDirectory(), "imgtests");
        /// <summary>
        /// madeTop records whether this root already existed, so Dispose removes it only if this
        /// fixture made it.
        /// </summary>
        readonly string top = Application.StartupPath.Substring(0, 2);
        readonly bool madeTop;

        public ImageClassTests()
        {
            madeTop = !Directory.Exists(top);
            Directory.CreateDirectory(top + "/qianyuweixinimg");
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
            if (madeTop) Directory.Delete(top, true);
        }

        // A 72-dpi JPEG photo (Mono stores it without dpi): padding re-samples it through GetHbitmap/DeleteObject.
        string Photo(string name, int w, int h)
        {
            string p = Path.Combine(dir, name);
            using (var b = new Bitmap(w, h))
            {
                using (var g = Graphics.FromImage(b)) g.Clear(Color.SteelBlue);
                b.SetResolution(72, 72);
                b.Save(p, ImageFormat.Jpeg);
            }
            return p;
        }

        static void Check(string path, int w, int h)
        {
            using (var b = new Bitmap(path))
            {
                Assert.Equal(new Size(w, h), b.Size);
                // The QR code must decode back to exactly Link.
                Assert.Equal(Link, new BarcodeReader { Options = { TryHarder = true } }.Decode(b)?.Text);
            }
            // Because the file is deleted here, two builds that returned the same path fail on the
            // second Check.
            File.Delete(path);
        }

        // Two pictures built back to back from the start of a second, so both fall within it.
        static string[] Twice(Func<string> build)
        {
            // This spins until the clock's second changes, so both builds run within one second
            // and must still return different paths.
            for (int s = DateTime.Now.Second; s == DateTime.Now.Second; ) System.Threading.Thread.Sleep(1);
            return new[] { build(), build() };
        }

        [Fact]
        public void ImageClassBuildsWeChatPictureInEachLayout()
        {
            var c = new ImageClass();
            string e = null;
            // Each layout has a fixed output size whatever the photo: 520 wide, and 773, 964, 964
            // or 783 high.
            foreach (string p in Twice(() => c.mergeImgIntroSmall("天猫", Photo("a.jpg", 400, 400), "标题", 99, 89.5, Link))) Check(p, 520, 773);
            foreach (string p in Twice(() => c.mergeImgIntroLong("天猫", Photo("b.jpg", 400, 800), "标题", 99, 89.5, Link))) Check(p, 520, 964);
            foreach (string p in Twice(() => c.mergeImgNoIntroLong("天猫", Photo("c.jpg", 940, 620), "标题", 99, 89.5, Link, out e))) Check(p, 520, 964);
            // e stays empty on success.
            Assert.Equal("", e);
            foreach (string p in Twice(() => c.mergeImgNoIntroSmall("天猫", Photo("d.jpg", 800, 400), "标题", 99, 89.5, Link, out e))) Check(p, 520, 783);
            Assert.Equal("", e);
        }

        [Fact]
        public void ImageClass2BuildsDouble11Picture()
        {
            var c = new ImageClass2();
            Check(c.mergeImg1111(Photo("a.jpg", 400, 400), Link), 400, 660);
            // An upper-case extension is accepted as input.
            Check(c.mergeImg1111(Photo("b.JPG", 400, 400), Link), 400, 660);
            // Overlays made in quick succession, several within one millisecond, each keep their own file.
            string mark = Photo("m.jpg", 4, 4);
            var names = new System.Collections.Generic.HashSet<string>();
            // Twenty overlays of the same picture in a tight loop must all get distinct names.
            for (int i = 0; i < 20; i++) Assert.True(names.Add(c.ImageWatermark(mark, mark, "LT")));
        }

        [Fact]
        public void ImageClassOldBuilds400And1111Pictures()
        {
            var c = new ImageClassOld();
            // A title far longer than one line still gives a 400 x 660 picture.
            Check(c.mergeImg_400X400(Photo("a.jpg", 400, 400), "一个很长很长的标题一个很长很长的标题一个很长很长的标题一个很长很长的标题", 99, 10, 89, Link, "推荐"), 400, 660);
            Check(c.mergeImg1111(Photo("b.jpg", 400, 400), Link), 400, 660);
        }

        [Fact]
        public void ImageClassOldLongBuildsSmallLongAndOldPictures()
        {
            var c = new ImageClassOldLong();
            string e = null;
            foreach (string p in Twice(() => c.mergeImgSmall("天猫", Photo("a.jpg", 400, 400), "标题", 99, 89, Link))) Check(p, 520, 778);
            foreach (string p in Twice(() => c.mergeImgLong("天猫", Photo("b.jpg", 400, 800), "标题", 99, 89, Link))) Check(p, 520, 968);
            Check(c.mergeImg(Photo("c.jpg", 500, 500), "标题", 99, 89, Link, out e), 500, 850);
            Check(c.mergeImg_400X400(Photo("d.jpg", 400, 400), "标题", 99, 89, Link, "推荐", out e), 400, 640);
        }

        [Fact]
        public void ImageClassXuanDanBlocksBuildPromoAndCouponPictures()
        {
            // The type is reached by name through reflection. GetMethod(string) below finds only
            // public methods.
            Type t = typeof(ImageClass).Assembly.GetType("鹊桥采集.ImageClassXuanDan");
            object x = Activator.CreateInstance(t);
            Func<string, object[], string> call = (m, a) => (string)t.GetMethod(m).Invoke(x, a);
            string pad = call("FillWhiteSpace", new object[] { dir, Photo("a.jpg", 400, 400), 260, null });
            string tmpl = call("ImageWatermark", new object[] { pad, Application.StartupPath + "/config/erweimatmp.png", "TOTAL" });
            string text = call("LetterWatermark_400_400_Moban", new object[] { tmpl, "标题", Color.Black, "LB_Moban", 160, "推荐" });
            // The 400-high photo plus 260 of padding gives 660.
            Check(call("ImageWatermark", new object[] { text, call("QrcodePicCreate_Moban", new object[] { Link, text }), "RT_Moban" }), 400, 660);
            // Output is written to c.jpg in the test folder. The coupon picture keeps the photo's
            // 500 x 800.
            string coupon = call("LetterWatermark_XinMoban", new object[] { dir + "/c.jpg", Photo("b.jpg", 500, 800), "标题", "99", "89", "10.00", "天猫" });
            string qr = call("QrcodePicCreate_XinMoban", new object[] { Link, coupon });
            Check(call("ImageWatermark_XinMoban3", new object[] { coupon, coupon, qr }), 500, 800);
            // A PNG's transparent parts come out white on the padded picture.
            string clear = Path.Combine(dir, "t.png");
            // A new Bitmap starts fully transparent, so the white at (5,5) comes from the padding
            // step.
            using (var b = new Bitmap(40, 40)) b.Save(clear, ImageFormat.Png);
            using (var b = new Bitmap(call("FillWhiteSpace", new object[] { dir, clear, 10, null })))
                Assert.Equal(Color.White.ToArgb(), b.GetPixel(5, 5).ToArgb());
        }

        [Fact]
        public void SharedBlocksPadOverlayWriteAndEncode()
        {
            var c = new ImageClass();
            string e, mark = Path.Combine(dir, "m.png");
            using (var m = new Bitmap(50, 50))
            {
                using (var g = Graphics.FromImage(m)) g.Clear(Color.Red);
                m.Save(mark, ImageFormat.Png);
            }
            // A 300 x 200 photo padded by 100 becomes 300 x 300. The white at y 205 shows the
            // padding goes below the photo.
            string pad = c.FillWhiteSpace(Photo("a.jpg", 300, 200), 100, out e);
            string text = c.LetterWatermark(c.ImageWatermark(pad, mark, "LT"), "Title 99", Color.Black, "LB", 100);
            using (var b = new Bitmap(text))
            {
                Assert.Equal(new Size(300, 300), b.Size);
                // The LT mark covers (30,30), and dark pixels from the LB text must land in the
                // lower-left band.
                Assert.Equal(Color.Red.ToArgb(), b.GetPixel(30, 30).ToArgb());
                Assert.Equal(Color.White.ToArgb(), b.GetPixel(290, 205).ToArgb());
                bool ink = false;
                for (int y = 200; y < 300; y++) for (int x = 0; x < 180; x++) ink |= b.GetPixel(x, y).R < 128;
                Assert.True(ink);
            }
            // The QR picture is 90 x 90.
            Check(c.QrcodePicCreate(Link, text), 90, 90);
            // An empty string comes back when the source cannot be loaded, here a .JPG name that
            // was never written.
            Assert.Equal("", c.ImageWatermark(Path.ChangeExtension(text, ".JPG"), mark, "LT"));
        }
    }
}
