using System.IO;
using System.Windows.Forms;
using Xunit;
using 鹊桥采集;

namespace tests
{
    public class VendorUtilTests
    {
        /// <summary>
        /// Templates are read from the config folder beside the test binary, so these tests need
        /// the shipped template files.
        /// </summary>
        static string Template(string name)
        {
            return Path.Combine(Application.StartupPath, "config", name);
        }

        [Fact]
        public void ReadTemplateGivesEachSectionWithBreaks()
        {
            foreach (string name in new[] { "微信发群模板", "QQ发群模板", "手淘发群模板" })
            {
                // Section 1 holds the coupon text and section 2 the item text. Section 3 has both,
                // with its line breaks turned into <BR>. No section keeps a newline or the
                // separator.
                string coupon = Util.readTemplate(Template(name), 1), item = Util.readTemplate(Template(name), 2), both = Util.readTemplate(Template(name), 3);
                Assert.Contains("#淘口令#", coupon);
                Assert.Contains("#优惠券面额#", coupon);
                Assert.DoesNotContain("#原价#", coupon);
                Assert.Contains("#淘口令#", item);
                Assert.DoesNotContain("#优惠券面额#", item);
                Assert.Contains("#券后价#", both);
                Assert.Contains("<BR>", both);
                Assert.DoesNotContain("\n", both + coupon + item);
                Assert.DoesNotContain(Util.TEMPLATE_SEPARATOR, both + coupon + item);
            }
            Assert.Contains("#推广链接#", Util.readTemplate(Template("微信发群模板"), 2));
            Assert.Contains("#2合1短网址#", Util.readTemplate(Template("微信发群模板"), 3));
            // A missing template file gives an empty string, not an exception.
            Assert.Equal("", Util.readTemplate(Template("none"), 1));
        }

        [Fact]
        public void RemoveAliTrackKeepsOtherParameters()
        {
            // Both spm and ali_trackid are dropped, "&amp;" counts as a separator, and the other
            // parameters keep their order.
            Assert.Equal("https://item.taobao.com/item.htm?id=123&b=2",
                Util.removeAliTrack("https://item.taobao.com/item.htm?spm=a1.b&amp;id=123&ali_trackid=2:mm_1_2_3:xx&b=2"));
            // Once the only parameter is removed, the "?" goes with it.
            Assert.Equal("https://detail.ju.taobao.com/home.htm", Util.removeAliTrack("https://detail.ju.taobao.com/home.htm?ali_trackid=x"));
            Assert.Equal("http://a.b/c", Util.removeAliTrack("http://a.b/c"));
        }

        // CF_HTML: the header's offsets must point at the fragment.
        [Fact]
        public void HtmlOnClipboardIsCfHtml()
        {
            string err, html = "<b>copy</b><BR>me";
            Assert.True(Util.setHtmlToClipBoard(html, out err), err);
            string cf = (string)Clipboard.GetData(DataFormats.Html);
            // CF_HTML offsets count bytes; this fragment is ASCII, so they equal the character
            // indexes Substring takes.
            int start = int.Parse(Tools.getJsonValue(cf, 0, "StartFragment:", "\r")), end = int.Parse(Tools.getJsonValue(cf, 0, "EndFragment:", "\r"));
            Assert.Equal(html, cf.Substring(start, end - start));
        }

        [Fact]
        public void GetJsonValueReadsToEndOrGivesEmpty()
        {
            Assert.Equal("9", Tools.getJsonValue("a?sellerId=7&activityId=9", 0, "activityId=", "&"));
            Assert.Equal("7", Tools.getJsonValue("a?sellerId=7&activityId=9", 0, "sellerId=", "&"));
            Assert.Equal("", Tools.getJsonValue("hid:1,", 0, "hot:", ","));
            // A start of 3 skips the first "hid:", so the second value is read.
            Assert.Equal("2", Tools.getJsonValue("hid:1,hid:2,", 3, "hid:", ","));
        }
    }
}
