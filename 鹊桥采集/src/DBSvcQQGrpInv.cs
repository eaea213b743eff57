using System.Collections;

namespace 鹊桥采集
{
    /// <summary>
    /// The store of group invites, group owners, point orders, users, refunds and points, kept in
    /// Access (DBAccessSvcQQGrpInv) or MySQL (DBMysqlSvcQQGrpInv).
    /// </summary>
    public abstract class DBSvcQQGrpInv
    {
        /// <summary>
        /// Most operations hand back an error message through an out parameter; those without one
        /// give the caller only the bool or the list.
        /// </summary>
        public abstract bool insertQQGroupInvite1(QQGroupInvite sdb, out string msg);
        public abstract bool deleteQQGroupInvite1(QQGroupInvite sdb, out string msg);
        /// <summary>
        /// Methods taking a sql string run the caller's text as written, so it must suit whichever
        /// backend the subclass wraps, Access or MySQL.
        /// </summary>
        public abstract ArrayList selectQQGroupInvite(string sql, out string errMsg);
        /// <summary>
        /// The ArrayList results are untyped, so callers cast each element to the row type they
        /// expect.
        /// </summary>
        public abstract ArrayList selectQQInGroupCnt1(string sql);
        public abstract ArrayList selectQQGroupCnt1(string sql);
        public abstract bool updateBySql(string sql, out string errMsg);
        public abstract bool insertQQGroupMng(QQGroupMng sdb, out string errMsg);
        public abstract bool updateQQGroupMng(QQGroupMng sdb);
        public abstract bool deletetQQGroupMng(QQGroupMng sdb, out string msg);
        public abstract ArrayList selectQQGroupMng(string sql, out string errMsg);
        /// <summary>
        /// There is no message out parameter here, so a failed insert shows only as false.
        /// </summary>
        public abstract bool insertOrder(AlimamaOrderPoi lDb);
        public abstract string getInsertOrderForRtnBack(AlimamaOrderPoi lDb);
        public abstract bool retunOrderFund(ArrayList rtnOidList, out string errMsg);
        public abstract bool updateOrderBySql(string sql);
        public abstract bool deleteOrder(AlimamaOrder sdb, out string msg);
        public abstract ArrayList selectOrderByOId(int Oid, out string errMsg);
        public abstract ArrayList selectOrderByOrderId(string orderId, out string errMsg);
        public abstract ArrayList selectOrderByItemId(string itemId, out string errMsg);
        public abstract ArrayList selectOrderByQQ(string qq, out string errMsg);
        public abstract ArrayList selectOrderBySql(string sql, out string errMsg);
        public abstract ArrayList selectOrderPoiSort(string sql, out string errMsg);
        public abstract bool insertQQUser1(QQUser db, out string msg);
        public abstract bool updateQQUserBySql(string sql);
        public abstract bool deleteQQUser(QQUser sdb, out string msg);
        public abstract ArrayList selectQQUser(string sql, out string errMsg);
        public abstract ArrayList selectRefundQQ(string sql, out string errMsg);
        public abstract bool insertRefund(Refund db, out string msg);
        public abstract ArrayList bindUserPoi(ArrayList userList, out string errMsg);
        public abstract ArrayList selectUserPoi(string sql, out string errMsg);
        public abstract bool insertUserPoi(UserPoi db, out string errMsg);
        public abstract bool checkTableExist(string tableName, out string errMsg);
        /// <summary>
        /// This returns nothing, so errMsg is the only sign of whether creating the table failed.
        /// </summary>
        public abstract void createAddUserPoiTableIfNotExist(out string errMsg);
    }
}
