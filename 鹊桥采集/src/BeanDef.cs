/*
 * Plain data holders that the database access service fills from query rows and writes back as SQL
 * values; text fields default to empty strings, so unset values are stored as empty text.
 */
namespace 鹊桥采集
{    
    /// <summary>
    /// Filled by selectQQGroupCnt1, which sets only qqgroup and cnt, so inviteqq keeps its empty
    /// default.
    /// </summary>
    public class QQGroupCnt
    {
        public string qqgroup = "";
        public string inviteqq = "";
        public string cnt="";
    }

    // QQ user
    public class QQInGroupCnt
    {
        public string qq = "";
        public string cnt = "";
    }

    // QQgroup gift
    public class QQGroupGift
    {
        public string qqgroup = "";
        public string qqinvite = "";
        public string giftamount = "";
        public string alipay = "";
        public string giftdate = "";
        public string giftremark = "";
    }

    public class Refund
    {
        public int ID = 0;
        public string qq = "";
        /// <summary>
        /// Read with float.Parse in selectRefundQQ and written by insertRefund as an unquoted
        /// number in its default string form, for example 12.5.
        /// </summary>
        public float refundamount = 0;
        public string refunddatetime="";
        public string remark="";
        public int updflg = 0;
    }

    public class UserPoi
    {
        public string qq = "";
        public string poidatetime = "";
        /// <summary>
        /// Held as a float, although createAddUserPoiTableIfNotExist makes adduserpoi store it as varchar(30).
        /// </summary>
        public float poiamount = 0;
        public string remark="";
        public int updflg = 0;

    }
}
