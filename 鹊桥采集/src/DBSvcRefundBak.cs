using System.Collections;

namespace 鹊桥采集
{
    /// <summary>
    /// The refund store, kept in Access (DBAccessSvcRefundBak) or MySQL (DBMysqlSvcRefundBak).
    /// </summary>
    public abstract class DBSvcRefundBak
    {
        public abstract ArrayList selectRefundQQ(string sql, out string errMsg);
        public abstract bool insertRefund(Refund db, out string msg);
        public abstract bool updateRefund(string updSql, out string msg);
        public abstract bool updateBySql(string updatetSql, out string errMsg);
    }
}
