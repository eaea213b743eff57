namespace 鹊桥采集
{
    /// <summary>
    /// A QQ group member and the refund account kept for the member; balance is worked out from the orders.
    /// </summary>
    public class QQUser
    {
        public string qq = "";
        public string uname = "";
        public string uaddr = "";
        public string alipay = "";
        public string telno = "";
        public int balance = 0;
        public int refundamount = 0;
        public int payrefundamount = 0;
        public string referqq = "";
        public string uremark = "";
        public int updflg = 0;
    }
}
