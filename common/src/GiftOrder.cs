namespace common
{
    /// <summary>
    /// One giftorder row. insertGiftOrder assigns gid itself, and updateGiftOrder never changes
    /// odatatime.
    /// </summary>
    public class GiftOrder
    {
        public int gid = 0;
        public long odatatime = 0;
        public int giftsts = 0;
        public string nickname = "";
        public string qqnum = "";
        public string uname = "";
        public string giftname = "";
        public string giftaddr = "";
        public string buyaccount = "";
        public string giftorder = "";
        public string giftrmk = "";
    }
}
