using System;
using System.Collections;
using System.Configuration;
using System.Linq;
using System.Reflection;
using common;
using Xunit;

namespace tests
{
    // Against the stand-in server (stubs/server/AlimamaApi.cs, data alimama-seed.txt) at ALIMAMA_HOST/TAOBAO_HOST.
    public class AlimamaSvcTests
    {
        // An own session, so the campaigns it joins are its own.
        readonly string ck = "cookie2=t" + DateTime.Now.Ticks;
        /// <summary>
        /// Error text of the last call that has an out parameter.
        /// </summary>
        string e;

        /// <summary>
        /// xUnit makes a new instance for every test, so appSettings are restored before each one.
        /// </summary>
        public AlimamaSvcTests()
        {
            RestoreAppSettings();
        }

        // Mono: in the runner's AppDomain (no entry assembly) the first System.Web HttpUtility.UrlEncode of any test swaps in
        // System.Web's configuration system, which has no appSettings; put the client one back (tests.dll.config).
        internal static void RestoreAppSettings()
        {
            if (ConfigurationManager.AppSettings["ALIMAMA_HOST"] != null) return;
            Type t = typeof(ConfigurationManager).Assembly.GetType("System.Configuration.ClientConfigurationSystem");
            // This relies on Mono's private field name and internal type name; the true argument
            // lets Activator use the non-public constructor.
            typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, Activator.CreateInstance(t, true));
        }

        [Fact]
        public void BridgeEventsPageByPage()
        {
            ArrayList all = new ArrayList();
            bool next = true;
            int pages = 0;
            // The loop stops once a call reports no next page, so pages counts every page fetched,
            // the last one included.
            for (int i = 1; next; i++, pages++) all.AddRange(AlimamaSvc.getAliBridgeInfosByPageNo(i, out next, ck));
            var ids = all.Cast<AliBridgeInfo>().Select(b => b.eventId).ToList();
            Assert.Equal(2, pages);
            // Distinct lets an event that shows up on both pages count once.
            Assert.Equal(11, ids.Distinct().Count());
            Assert.DoesNotContain("E0901", ids); // ended
            var d = (AliBridgeInfo)AlimamaSvc.getAliBridgeInfoDetail("E1001", ck)[0];
            Assert.Equal(50, d.shareRate);
            // endTime is a yyyyMMdd number, and the seed data sets E1001 to end thirty days after
            // today.
            Assert.Equal(int.Parse(DateTime.Now.AddDays(30).ToString("yyyyMMdd")), d.endTime);
            string json;
            ArrayList items = AlimamaSvc.getAliBridgeItems("E1001", "mm_1_2_3", ck, out json);
            var it = (AliBridgeItem)items[1];
            Assert.Equal(2, items.Count);
            Assert.Equal("520000002", it.itemId);
            Assert.Equal("E1001", it.eventId);
            Assert.Equal(25, it.commissionRate);
            Assert.Equal(29.9, it.discountPrice);
            Assert.Contains("ali_trackid=2:mm_1_2_3:E1001", json);
        }

        [Fact]
        public void PromotionLinksWithOwnPid()
        {
            string shop = ConfigurationManager.AppSettings["TAOBAO_HOST"] + "/shop/view_shop.htm?user_number_id=2001";
            // urlTrans takes the two pid parts as given. getItemTkJson and getItemBridgeProUrl
            // take them in the other order, and all three must yield mm_10001_11_22.
            string lnk = AlimamaSvc.urlTrans("11", "22", shop, ck);
            // GetHttpURL follows the short link to its landing URL. Its second argument is what
            // comes back when the request fails, as the last test shows.
            Assert.EndsWith("/taobao/shop/view_shop.htm?user_number_id=2001&ali_trackid=2:mm_10001_11_22", TaobaoSvc.GetHttpURL(lnk, lnk));
            lnk = AlimamaSvc.getItemShortTKLnk(AlimamaSvc.getItemTkJson("520000003", "22", "11", ck));
            Assert.EndsWith("/taobao/item.htm?id=520000003&ali_trackid=2:mm_10001_11_22", TaobaoSvc.GetHttpURL(lnk, lnk));
            // E1002 pays 35 but starts tomorrow: the running E1001 (30) is the item's event.
            Assert.Equal(30, AlimamaSvc.getSchItemAliBridge(ck, "520000001", out e).eventRate);
            BridgeProUrl b = AlimamaSvc.getItemBridgeProUrl(ck, "520000001", "22", "11", out e);
            Assert.EndsWith("id=520000001&ali_trackid=2:mm_10001_11_22:E1001", TaobaoSvc.GetHttpURL(b.shortUrl, b.shortUrl));
            Assert.StartsWith("￥", b.taoToken);
        }

        [Fact]
        public void CampaignsApplyAndExit()
        {
            var s = (ItemInfoSchAlimama)AlimamaSvc.schNewAlimamaByItemId("520000001", ck, out e)[0];
            Assert.Equal("好物小店", s.wangwangName);
            Assert.Equal("5.5", s.commissionRatePercent);
            var cmps = AlimamaSvc.getCampaignList(s.userNumberId, ck, out e).Cast<CampaignBean>().ToList();
            Assert.Equal(new[] { "C9001", "C9002", "C9003" }, cmps.Select(c => c.CampaignID)); // C9004 is hidden
            Assert.Equal(40, AlimamaSvc.getItemCampaign(ck, "520000001", out e).Cast<ItemCampaign>().Single(c => c.CampaignID == "C9004").commissionRate);
            Assert.Equal("12", AlimamaSvc.getCampainItemByCmpIdItemId(ck, "520000002", "C9002", "3001", "2001", 1, out e).commissionRatePercent);
            Assert.Equal("隐藏计划", AlimamaSvc.getCampainPlan(ck, "C9004", "3001", out e).campaignName);
            // Skip(1) leaves out C9001, the general plan, which cannot be applied for.
            foreach (CampaignBean c in cmps.Skip(1)) Assert.True(AlimamaSvc.applySingleCampaign(c.CampaignID, c.ShopKeeperID, "理由：", "推广", ck, out e), e);
            var joined = AlimamaSvc.getJoinedCampaignsList(s.wangwangName, ck, out e).Cast<CampaignBean>().ToList();
            // No audit: promoted at once ("2"); audit: under audit ("1"). The shop's list shows it too.
            Assert.Equal("C9002:2 C9003:1", String.Join(" ", joined.Select(c => c.CampaignID + ":" + c.AppStatus)));
            Assert.Equal("2", ((CampaignBean)AlimamaSvc.getCampaignList("2001", ck, out e)[1]).AppStatus);
            // A second application to a campaign already joined fails.
            Assert.False(AlimamaSvc.applySingleCampaign("C9002", "3001", "理由：", "推广", ck, out e));
            Assert.StartsWith("申请高佣金计划【失败】", e);
            // Leaving C9002 must leave only C9003 on the first joined page and nothing on the
            // second.
            AlimamaSvc.exitCampaign(joined[0].id, ck, out e);
            Assert.Equal("", e);
            Assert.Equal("C9003", ((CampaignBean)AlimamaSvc.getJoinedCampaignsListByPage(1, ck, out e).Cast<CampaignBean>().Single()).CampaignID);
            Assert.Empty(AlimamaSvc.getJoinedCampaignsListByPage(2, ck, out e));
            AlimamaSvc.exitCampaign(joined[1].id, ck, out e);
        }

        [Fact]
        public void CouponOfLink()
        {
            // The link keeps the HTML-escaped &amp; from a page, and seller_id and activity_id
            // must still be found.
            Coupon c = TaobaoSvc.getCoupon("https://uland.taobao.com/quan/detail?seller_id=2001&amp;activity_id=a0001");
            Assert.Equal(10f, c.cut);
            Assert.Equal(150, c.rest);
            Assert.Contains("10元", c.toString());
            Assert.Contains("150张", c.toString());
        }

        [Fact]
        public void NoSession()
        {
            bool wait, next;
            Assert.True(AlimamaSvc.checkAlimamaLogin(ck));
            // The overload with wait reports whether to retry, and a dead session must not ask for
            // it.
            Assert.False(AlimamaSvc.checkAlimamaLogin("", out wait));
            Assert.False(wait);
            AlimamaSvc.refresh(""); // a dead session ends the keep-alive loop at once
            Assert.Empty(AlimamaSvc.getAliBridgeInfosByPageNo(1, out next, ""));
            Assert.False(next);
            Assert.Null(AlimamaSvc.getCampaignList("2001", "", out e));
            Assert.Equal("未登录阿里妈妈", e);
            Assert.Equal("", AlimamaSvc.urlTrans("11", "22", "http://a.example/", ""));
            Assert.False(AlimamaSvc.applySingleCampaign("C9002", "3001", "理由：", "推广", "", out e));
            Assert.StartsWith("申请高佣金计划【失败】", e);
        }

        [Fact]
        public void EmptyAnswers()
        {
            Assert.Empty(AlimamaSvc.getAliBridgeInfoDetail("E0000", ck));
            Assert.Null(AlimamaSvc.getSchItemAliBridge(ck, "520000004", out e)); // only in an ended event
            Assert.Empty(AlimamaSvc.schNewAlimamaByItemId("1", ck, out e));
            Assert.Null(AlimamaSvc.getCampainItemByCmpIdItemId(ck, "520000003", "C9002", "3001", "2001", 3, out e));
            Assert.Equal("", AlimamaSvc.getItemShortTKLnk(AlimamaSvc.getItemTkJson("1", "22", "11", ck)));
            Assert.False(AlimamaSvc.applySingleCampaign("C9001", "3001", "理由：", "推广", ck, out e)); // 通用计划
            AlimamaSvc.exitCampaign("999", ck, out e);
            Assert.StartsWith("退出高佣金计划【失败】", e);
            // An unknown activity id, here given in the camelCase parameter form, gives null.
            Assert.Null(TaobaoSvc.getCoupon("https://uland.taobao.com/quan/detail?sellerId=2001&activityId=x"));
            // Nothing is expected to answer on port 1, so the fallback argument comes back
            // unchanged.
            Assert.Equal("keep", TaobaoSvc.GetHttpURL("http://127.0.0.1:1/", "keep"));
        }
    }
}
