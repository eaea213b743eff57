namespace 鹊桥采集
{
    /// <summary>
    /// An order that earns its QQ member points or a refund (aliorder of the QQ-group store).
    /// </summary>
    public class AlimamaOrderPoi
    {
        public int oid = 0;
        public string taobaoTradeId = "";
        public string auctionId = "";
        public string auctionTitle = "";
        public string exShopTitle = "";
        public int payStatus = 0;
        public int auctionNum = 0;
        public string totalAlipayFeeString = "";
        public string feeString = "";
        public string discountAndSubsidyToString = "";
        public string tbTradeCreateTime = "";
        public string payPubTime = "";
        public string terminalType = "";
        public string alimamaAccount = "";
        public string qq = "";
        public int refundAmount = 0;
        public int extRefundAmount = 0;
        public int refundStatus = 0;
        public int refundId = 0;
        public int updflg = 0;
    }
}
