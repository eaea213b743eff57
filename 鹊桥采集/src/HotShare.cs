namespace 鹊桥采集
{
    /// <summary>
    /// Price, cmsRate and num are kept as text, so they must be parsed before any arithmetic.
    /// </summary>
    public class HotShare
    {
        public string hid = "";
        public string title = "";
        public string itemid = "";
        public string price = "";
        public string cmsRate = "";
        public string num = "";
        public string pic = "";
        public string coupon = "";
        public bool newFlg = false;
        public int hot = 0;
        public int hottype = 0;
    }
}
