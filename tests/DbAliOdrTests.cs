using System;
using System.IO;
using System.Linq;
using Xunit;
using 鹊桥采集;

namespace tests
{
    public class DbAliOdrTests
    {
        [Fact]
        public void OrderStoreKeepsOrdersTasksCampaignsMembersAndFeeOrders()
        {
            // The default file is deleted in finally, so every test starts from a newly built
            // store.
            DBAccessSvcAliOdr db = new DBAccessSvcAliOdr();
            try
            {
                string e;
                // A quote and a newline in the title are removed on insert. isThird is stored as a
                // flag and read back as a bool.
                AlimamaOrder order = new AlimamaOrder { taobaoTradeId = "T1", auctionId = "A1", auctionTitle = "it's\nnew", payStatus = "3", isThird = true, promotPosition = "pos" };
                Assert.True(db.insertOrder(order, out e), e);
                AlimamaOrder got = (AlimamaOrder)db.selectOrderBySql("select * from aliorder where taobaoTradeId='T1'", out e)[0];
                Assert.True(got.isThird);
                Assert.Equal("3", got.payStatus);
                Assert.Equal("itsnew", got.auctionTitle);

                Assert.True(db.insertSendTask(new SendTask { taskdt = "0102030405", taskname = "a" }, out e), e);
                SendTask task = (SendTask)db.selectTaskBySql("select * from sendtask", out e)[0];
                // A ten-digit taskdt gets the current year prepended on insert.
                Assert.Equal(DateTime.Now.ToString("yyyy") + "0102030405", task.taskdt);
                task.taskname = "b";
                Assert.True(db.updateSendTask(task, out e), e);
                task = (SendTask)db.selectTaskBySql("select * from sendtask", out e)[0];
                Assert.Equal("b", task.taskname);
                // Updating does not prepend the year a second time.
                Assert.Equal(DateTime.Now.ToString("yyyy") + "0102030405", task.taskdt);
                Assert.True(db.deleteSendTask(task, out e), e);
                Assert.Empty(db.selectTaskBySql("select * from sendtask", out e));

                // With no matching plan the result is null, not an empty object.
                Assert.Null(db.selectHideCmsPlan("s1", "u1", "c1", out e));
                Assert.True(db.insertHideCmsPlan("s1", "u1", "c1", out e), e);
                // A second insert of the same triple fails.
                Assert.False(db.insertHideCmsPlan("s1", "u1", "c1", out e));
                Assert.Equal("c1", db.selectHideCmsPlan("s1", "u1", "c1", out e).campaignid);

                Assert.True(db.insertQQGroupMember("g1", "group 1", new QQGroupMember { uin = "q1" }, out e), e);
                Assert.True(db.insertQQGroupMember("g2", "group 2", new QQGroupMember { uin = "q1" }, out e), e);
                // One uin in two groups gives an ingrpnum of 2.
                Assert.Equal(2, ((QQGroupMember)db.selectQQGrpMemberList(out e)[0]).ingrpnum);
                Assert.Equal("group 2", ((QQGroup)db.selectGrpOfQQ("q1", out e)[1]).gn);
                // Without arguments, every member row is removed.
                Assert.True(db.deleteQQGrpMember(out e), e);
                Assert.Empty(db.selectGrpOfQQ("q1", out e));

                ExcelUtil.AlimamaTuanZhangOrder fee = new ExcelUtil.AlimamaTuanZhangOrder { taobaoTradeId = "Z1", auctionId = "A9", tbTradeCreateTime = "2024-01-02 03:04:05", tbTradeClickTime = "2024-01-02 03:00:00" };
                Assert.True(db.insertTuanZhangOrder(fee, out e), e);
                // A fee order inserted without totalAlipayFeeString reads back as "0".
                Assert.Equal("0", db.selectTuanZhangOrderBySql("select * from alifeeorder", out e)[0].totalAlipayFeeString);
                // The dictionary is keyed by auctionId, and each key holds that item's orders.
                Assert.Equal("Z1", db.selectOrderBySqlDictionary("select * from alifeeorder", out e)["A9"][0].taobaoTradeId);
                Assert.True(db.updateTuanZhangBySql("delete from alifeeorder", out e), e);

                // The store stays usable after Compact, and got.oid still addresses the same row.
                db.Compact();
                Assert.True(db.updateBySql("delete from aliorder where oid=" + got.oid, out e), e);
                Assert.Empty(db.selectOrderBySql("select * from aliorder", out e));
            }
            finally
            {
                // The connection is closed first so the file is released before it is deleted.
                db.closeDbConn();
                File.Delete("config/阿里妈妈订单.mdb");
            }
        }

        [Fact]
        public void FeeOrderGroupsAreThoseOfEachQuery()
        {
            DBAccessSvcAliOdr db = new DBAccessSvcAliOdr();
            try
            {
                string e;
                foreach (string a in new[] { "A1", "A1", "B1" })
                    Assert.True(db.insertTuanZhangOrder(new ExcelUtil.AlimamaTuanZhangOrder { taobaoTradeId = "Z1", auctionId = a, tbTradeCreateTime = "2024-01-02 03:04:05", tbTradeClickTime = "2024-01-02 03:00:00" }, out e), e);
                // The result of the first call is discarded. The groups of the second call must
                // not include its rows, so the counts are 2 and 1, not 4 and 2.
                db.selectOrderBySqlDictionary("select * from alifeeorder", out e);
                var groups = db.selectOrderBySqlDictionary("select * from alifeeorder", out e);
                Assert.Equal(new[] { 2, 1 }, new[] { groups["A1"].Count, groups["B1"].Count });
            }
            finally
            {
                db.closeDbConn();
                File.Delete("config/阿里妈妈订单.mdb");
            }
        }

        [Fact]
        public void OldOrderStoreGetsThePromotionPositionColumn()
        {
            Directory.CreateDirectory("oldodr");
            // When old.mdb does not exist, the store builds it from old.sql beside it. This schema
            // has no promotPosition column.
            File.WriteAllText("oldodr/old.sql", "CREATE TABLE aliorder (oid int NOT NULL AUTO_INCREMENT, taobaoTradeId varchar(50), auctionId varchar(50), auctionTitle varchar(255), exShopTitle varchar(255), payStatus varchar(10), auctionNum varchar(10), totalAlipayFeeString varchar(20), feeString varchar(20), discountAndSubsidyToString varchar(20), tbTradeCreateTime varchar(30), payPubTime varchar(30), terminalType varchar(20), alimamaAccount varchar(50), PRIMARY KEY (oid)); INSERT INTO aliorder (taobaoTradeId) VALUES ('T0')");
            DBAccessSvcAliOdr db = new DBAccessSvcAliOdr(Directory.GetCurrentDirectory() + "\\oldodr\\old.mdb");
            try
            {
                string e;
                // Opening the store leaves the old schema unchanged.
                Assert.False(db.checkColomnExist("aliorder", "promotPosition", out e));
                Assert.True(db.insertOrder(new AlimamaOrder { taobaoTradeId = "T1", promotPosition = "pos" }, out e), e);
                db.Compact();
                // The row from before the column existed reads back as "".
                Assert.Equal(new[] { "", "pos" }, db.selectOrderBySql("select * from aliorder order by oid", out e).Cast<AlimamaOrder>().Select(o => o.promotPosition));
            }
            finally
            {
                db.closeDbConn();
                Directory.Delete("oldodr", true);
            }
        }
    }
}
