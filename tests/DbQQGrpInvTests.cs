using System.Collections;
using System.IO;
using Xunit;
using 鹊桥采集;

namespace tests
{
    public class DbQQGrpInvTests
    {
        /// <summary>
        /// Every order belongs to buyer q1 and item A1, and its trade id is "T" plus oid, so oid 2
        /// is found as "T2".
        /// </summary>
        static AlimamaOrderPoi Order(int oid, int payStatus, int refundAmount)
        {
            return new AlimamaOrderPoi { oid = oid, taobaoTradeId = "T" + oid, auctionId = "A1", auctionTitle = "t", exShopTitle = "s", qq = "q1", payStatus = payStatus, refundAmount = refundAmount };
        }

        /// <summary>
        /// Shared by the Access and MySQL stores. The steps build on each other: the orders
        /// inserted here feed the balance, points and refund checks further down.
        /// </summary>
        static void KeepsGroupsOrdersUsersAndPoints(DBSvcQQGrpInv db)
        {
            string e;
            Assert.True(db.insertQQGroupInvite1(new QQGroupInvite { qid = "1", qqgroup = "g1", qq = "q1", inviteqq = "q0" }, out e), e);
            Assert.Equal("q0", ((QQGroupInvite)db.selectQQGroupInvite("select * from qqgroupinvite where qqgroup='g1'", out e)[0]).inviteqq);
            Assert.Equal("1", ((QQGroupCnt)db.selectQQGroupCnt1("select qqgroup, count(*) as cnt from qqgroupinvite group by qqgroup")[0]).cnt);
            Assert.Equal("q1", ((QQInGroupCnt)db.selectQQInGroupCnt1("select qq, count(*) as cnt from qqgroupinvite group by qq")[0]).qq);
            Assert.True(db.deleteQQGroupInvite1(new QQGroupInvite { qid = "1" }, out e), e);
            Assert.Empty(db.selectQQGroupInvite("select * from qqgroupinvite", out e));

            Assert.True(db.insertQQGroupMng(new QQGroupMng { qqgroup = "g1", groupname = "group", owner = "o1" }, out e), e);
            // The apostrophe in "group's" is dropped on the way in, so the name reads back as
            // "groups".
            Assert.True(db.updateQQGroupMng(new QQGroupMng { qqgroup = "g1", groupname = "group's", owner = "o2" }));
            QQGroupMng mng = (QQGroupMng)db.selectQQGroupMng("select * from qqgroupmng", out e)[0];
            Assert.Equal("groups/o2", mng.groupname + "/" + mng.owner);
            Assert.True(db.deletetQQGroupMng(mng, out e), e);

            Assert.True(db.insertOrder(Order(1, 14, 500)));
            Assert.True(db.insertOrder(Order(2, 12, 70)));
            Assert.Single(db.selectOrderByOId(1, out e));
            Assert.Single(db.selectOrderByOrderId("T2", out e));
            Assert.Equal(2, db.selectOrderByItemId("A1", out e).Count);
            Assert.Equal(2, db.selectOrderByQQ("q1", out e).Count);
            OrderPoiSort sort = (OrderPoiSort)db.selectOrderPoiSort("select qq, count(*) as odrnum, sum(refundAmount) as odrpoi from aliorder group by qq", out e)[0];
            Assert.Equal(2, sort.odrnum);
            // 570 is 500 + 70 from the two orders.
            Assert.Equal(570f, sort.odrpoi);

            Assert.True(db.insertQQUser1(new QQUser { qq = "q1", refundamount = 200 }, out e), e);
            QQUser user = (QQUser)db.selectQQUser("select * from qquser", out e)[0];
            // 300 is the 500 on the status-14 order less the user's 200 already refunded. The 70
            // on the status-12 order shows up as payrefundamount.
            Assert.Equal(300, user.balance);
            Assert.Equal(70, user.payrefundamount);
            Assert.True(db.insertUserPoi(new UserPoi { qq = "q1", poidatetime = "202401010000", poiamount = 50, remark = "r" }, out e), e);
            // A second point row with the same qq and poidatetime is refused, whatever its amount.
            Assert.False(db.insertUserPoi(new UserPoi { qq = "q1", poidatetime = "202401010000", poiamount = 5, remark = "r" }, out e));
            Assert.Single(db.selectUserPoi("select * from adduserpoi", out e));
            Assert.True(db.insertUserPoi(new UserPoi { qq = "q1", poidatetime = "202401020000", poiamount = 0.75f, remark = "r" }, out e), e);
            // 300 + 50 + 0.75 = 350.75 comes back as 351, so the sum is rounded rather than cut
            // off.
            Assert.Equal(351, ((QQUser)db.bindUserPoi(new ArrayList { user }, out e)[0]).balance);

            // Returning order 1 flags it and copies it into aliorder_refund_bak. Its 500 comes off
            // the 300 balance, leaving -200.
            Assert.True(db.retunOrderFund(db.selectOrderByOId(1, out e), out e), e);
            Assert.Equal(1, ((AlimamaOrderPoi)db.selectOrderByOId(1, out e)[0]).refundStatus);
            Assert.Equal(1, ((AlimamaOrderPoi)db.selectOrderBySql("select * from aliorder_refund_bak", out e)[0]).oid);
            Assert.Equal(-200, ((QQUser)db.selectQQUser("select * from qquser", out e)[0]).balance);

            Assert.True(db.insertRefund(new Refund { qq = "q1", refundamount = 1.5f, refunddatetime = "d", remark = "r" }, out e), e);
            Assert.Equal(1.5f, ((Refund)db.selectRefundQQ("select * from refund", out e)[0]).refundamount);
            Assert.True(db.deleteOrder(new AlimamaOrder { oid = 2 }, out e));
            Assert.True(db.updateOrderBySql("delete from aliorder"));
            Assert.True(db.updateQQUserBySql("update qquser set updflg=1"));
            Assert.True(db.deleteQQUser(user, out e));
            Assert.Empty(db.selectQQUser("select * from qquser", out e));
            Assert.True(db.checkTableExist("adduserpoi", out e));
            Assert.False(db.checkTableExist("nosuchtable", out e));
        }

        [Fact]
        public void AccessGroupStore()
        {
            DBAccessSvcQQGrpInv db = new DBAccessSvcQQGrpInv(Directory.GetCurrentDirectory() + "\\config\\qqgrpinv.mdb");
            try
            {
                KeepsGroupsOrdersUsersAndPoints(db);
                // After closeConn the store still answers queries, here against the now empty
                // qquser.
                db.closeConn();
                string e;
                Assert.Empty(db.selectQQUser("select * from qquser", out e));
            }
            finally
            {
                // The store is closed again before the delete so the file is not held open.
                // Removing it lets the next run start from a new file.
                db.closeConn();
                File.Delete("config/qqgrpinv.mdb");
            }
        }

        [Fact]
        public void MysqlGroupStore()
        {
            // Each run gets a fresh utf8mb4 database, loaded from config/qqgrpinv.sql in the same
            // multi-statement call.
            DbRefundBakTests.Mysql("drop database if exists qqgrpinv_test; create database qqgrpinv_test character set utf8mb4; use qqgrpinv_test; " + File.ReadAllText("config/qqgrpinv.sql"));
            try
            {
                DBMysqlSvcQQGrpInv db = new DBMysqlSvcQQGrpInv("127.0.0.1", "root", "", "qqgrpinv_test");
                KeepsGroupsOrdersUsersAndPoints(db);
                db.closeConn();
            }
            finally
            {
                DbRefundBakTests.Mysql("drop database qqgrpinv_test");
            }
        }
    }
}
