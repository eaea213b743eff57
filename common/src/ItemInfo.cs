namespace common
{
    /// <summary>
    /// Item with name and tklnk. ItemShopOrder adds shopname to these.
    /// </summary>
    public class ItemInfo
    {
        public string itemid = "";
        public string itemname = "";
        public string tklnk = ""; 
        public string couponUrl = "";
        public string itemUrl = "";
        public string itemdesc2in1 = "";
        public string itemintrodesc = "";
        public string ulandUrl = "";
        public KoulingAndShortUrl koulingAndShortUrl = new KoulingAndShortUrl();
    }
}
