namespace 鹊桥采集
{
    /// <summary>
    /// An Alimama order as downloaded or imported (aliorder); payStatus is the code of ExcelUtil.getOrderSts.
    /// </summary>
    public class AlimamaOrder
    {
        public int oid = 0;
        public bool isThird = false;
        public string taobaoTradeId = "";
        public string auctionId = "";
        public string auctionTitle = "";
        public string exShopTitle = "";
        public string payStatus = "";
        public string auctionNum = "";
        public string totalAlipayFeeString = "";
        public string feeString = "";
        public string discountAndSubsidyToString = "";
        public string tbTradeCreateTime = "";
        public string payPubTime = "";
        public string terminalType = "";
        public string promotPosition = "";
        public string alimamaAccount = "";
        public string relationid = "";
    }
}
