namespace 鹊桥采集
{
    /// <summary>
    /// One link found in a post and what it was turned into (see parseUrl / changeUrl).
    /// </summary>
    public class UrlChange
    {
        public string orgUrl = "";
        public string newUrl = "";
        public string itemUrl = "";
        public string taokouLing = "";
        public string mbCouponUrl = "";
        public string pcCouponUrl = "";
        public int urlType = 0;
    }
}
