using System.Collections;
using System.IO;
using common;
using Xunit;
using 鹊桥采集;

namespace tests
{
    public class DbOtherTests
    {
        [Fact]
        public void OtherStoreMarksTaokeQQAndDropsItsTables()
        {
            DBAccessSvcOther db = new DBAccessSvcOther();
            try
            {
                string e;
                Assert.True(db.insertTaokeQQ("q1", out e), e);
                // A second insert of the same QQ fails.
                Assert.False(db.insertTaokeQQ("q1", out e));
                Assert.True(db.checkTaokeQQ("q1", out e));
                Assert.False(db.checkTaokeQQ("q2", out e));
                ArrayList members = new ArrayList { new QQGroupMember { uin = "q2" }, new QQGroupMember { uin = "q1" } };
                // Members are marked in place: a known QQ gets istaoke "1", any other gets "", and
                // the list order is kept.
                db.selectTaokeQQList(members, out e);
                Assert.Equal(new[] { "", "1" }, new[] { ((QQGroupMember)members[0]).istaoke, ((QQGroupMember)members[1]).istaoke });
                db.Compact();
                Assert.True(db.checkTaokeQQ("q1", out e));
                db.dropAllTable(out e);
                // dropAllTable must remove taokeqq.
                Assert.False(db.checkTableExist("taokeqq", out e));
            }
            finally
            {
                db.closeDbConn();
                File.Delete("config/其他数据库.mdb");
            }
        }

        [Fact]
        public void OtherStoreOpenedOnAFileCompactsThatFile()
        {
            // The explicit path must be the file that Compact rebuilds and reopens.
            DBAccessSvcOther db = new DBAccessSvcOther(Directory.GetCurrentDirectory() + "\\config\\其他数据库.mdb");
            try
            {
                string e;
                Assert.True(db.insertTaokeQQ("q9", out e), e);
                db.Compact();
                Assert.True(db.checkTaokeQQ("q9", out e));
            }
            finally
            {
                db.closeDbConn();
                File.Delete("config/其他数据库.mdb");
            }
        }

        [Fact]
        public void TaoQiangQingStoreReturnsTheItemsHiddenPlans()
        {
            DBAccessSvcTaoQiangQing db = new DBAccessSvcTaoQiangQing();
            try
            {
                string e;
                Assert.True(db.insertHiCmsPlan(new CampaignBean { itemId = "i8", id = "h8", CampaignID = "c8", AvgCommission = 1.5 }, out e), e);
                CampaignBean got = (CampaignBean)Assert.Single(db.selectHiCmsPlan("i8", out e));
                // id, CampaignID and the double AvgCommission survive the round trip.
                Assert.Equal(new object[] { "h8", "c8", 1.5 }, new object[] { got.id, got.CampaignID, got.AvgCommission });
            }
            finally
            {
                db.closeDbConn();
                File.Delete("config/淘清仓淘抢购.mdb");
            }
        }

        [Fact]
        public void TaoQiangQingStoreOpenedOnAFileKeepsThatFileAfterAnError()
        {
            Directory.CreateDirectory("tqq");
            // The store builds t.mdb from the t.sql copied beside it.
            File.Copy("config/淘清仓淘抢购.sql", "tqq/t.sql", true);
            DBAccessSvcTaoQiangQing db = new DBAccessSvcTaoQiangQing(Directory.GetCurrentDirectory() + "\\tqq\\t.mdb");
            try
            {
                string e;
                Assert.True(db.insertHiCmsPlan(new CampaignBean { itemId = "i7", CampaignID = "c7" }, out e), e);
                Assert.False(db.updateBySql("delete from nosuchtable", out e));
                // A failed statement does not lose the connection or the earlier row.
                Assert.Single(db.selectHiCmsPlan("i7", out e));
            }
            finally
            {
                db.closeDbConn();
                Directory.Delete("tqq", true);
                File.Delete("config/淘清仓淘抢购.mdb");
            }
        }

        [Fact]
        public void TaoQiangQingStoreKeepsItemsUpdatesAndPlansAndIsTheOtherStoresTemplate()
        {
            DBAccessSvcTaoQiangQing db = new DBAccessSvcTaoQiangQing();
            try
            {
                string e;
                Assert.True(db.insertHiCmsPlan(new CampaignBean { itemId = "i1", CampaignID = "c1", AvgCommission = 1.5 }, out e), e);
                Assert.True(db.updateBySql("delete from hicmsplan where CampaignID='c1'", out e), e);
                Assert.True(db.insertUpdDate(new TQQUpd { datatype = "qiang", upddatatime = "20240101", foldername = "f1" }, out e), e);
                Assert.True(db.insertUpdDate(new TQQUpd { datatype = "qiang", upddatatime = "20240102", foldername = "f2" }, out e), e);
                // Of two updates for one datatype, the newer, f2, comes first.
                Assert.Equal("f2", ((TQQUpd)db.selectUpdDate("qiang", out e)[0]).foldername);
                // Every update of that datatype is removed.
                Assert.True(db.deleteUpdDate("qiang", out e), e);
                Assert.Empty(db.selectUpdDate("qiang", out e));

                Assert.True(db.insertTaobaoQiang(new TaobaoQiang { itemId = "i1", qiangTitle = "it's", totalNum = 5, cmsplanrate = 20, brdgcmsrate = 5 }, out e), e);
                // An item with rates 20 and 5 passes a limit of 10 but not 30.
                Assert.Single(db.selectAllTaobaoQiangItemsByLCms(10, out e));
                Assert.Empty(db.selectAllTaobaoQiangItemsByLCms(30, out e));
                Assert.True(db.insertTaobaoQing(new TaobaoQing { itemId = "i2", title = "t", totalNum = 3, brdgcmsrate = 40.5 }, out e), e);
                Assert.Equal(40.5, ((TaobaoQing)db.selectAllTaobaoQingItemsByLCms(30, out e)[0]).brdgcmsrate);
                db.Compact();
                Assert.True(db.deleteAllTaobaoQiang(out e) && db.deleteAllTaobaoQing(out e), e);
                Assert.Empty(db.selectAllTaobaoQiangItems(out e));
                Assert.Empty(db.selectAllTaobaoQingItems(out e));
                // Closed here so the next store can open. It is closed again in finally, so a
                // second close must not throw.
                db.closeDbConn();

                DBAccessSvcOther other = new DBAccessSvcOther(Directory.GetCurrentDirectory() + "\\config\\other_t.mdb");
                // A new Other store is built with this store's tables and leaves no temp.mdb
                // behind.
                Assert.True(other.checkTableExist("taobaoqiang", out e));
                Assert.False(File.Exists("config/temp.mdb"));
                other.closeDbConn();
            }
            finally
            {
                db.closeDbConn();
                File.Delete("config/淘清仓淘抢购.mdb");
                File.Delete("config/other_t.mdb");
            }
        }
    }
}
