namespace common
{
    /// <summary>
    /// One item of a bridge (鹊桥) event, as stored in bridgeitem.
    /// </summary>
    public class AliBridgeItem
    {
        /// <summary>
        /// Every field starts at 0 or an empty string, so none is null until something sets it to
        /// null.
        /// </summary>
        public int biid = 0;
        public string eventId = "";
        public string itemId = "";
        public string itemTitle = "";
        public string sellerId = "";
        public double commissionRate = 0;
        public int isSoldOut = 0;
        public double discountPrice = 0;
        public string auctionPrice = "";
        public string discountRate = "";
        public int soldQuantity = 0;
        public int mall = 0;
        public double actCmsRate = 0;
        public double actEarn = 0;
        public int excellence = 0;
        public int startTime = 0;
    }
}
