namespace common
{
    /// <summary>
    /// An item of 淘抢购 with the bridge and campaign commission found for it.
    /// </summary>
    public class TaobaoQiang
    {
        public string dataBatchId = "";
        public string dataStartTime = "";
        public string dataEndTime = "";
        public string itemId = "";
        public string qiangTitle = "";
        public string originalPrice = "";
        public string promoPrice = "";
        public int totalNum = 0;
        public double cmsplanrate = 0;
        public string brdgid = "";
        public double brdgcmsrate = 0;
        public string picurl = "";
    }
}
