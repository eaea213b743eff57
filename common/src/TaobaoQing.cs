namespace common
{
    /// <summary>
    /// An item of 淘清仓 with the bridge and campaign commission found for it.
    /// </summary>
    public class TaobaoQing
    {
        public string itemId = "";
        public string title = "";
        public string actPrice = "";
        public string sellerId = "";
        public int totalNum = 0;
        public double cmsplanrate = 0;
        public string brdgid = "";
        public double brdgcmsrate = 0;
        public string picurl = "";
    }
}
