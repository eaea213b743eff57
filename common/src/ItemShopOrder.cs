namespace common
{
    /// <summary>
    /// ItemInfo's fields plus shopname. All four start as empty strings.
    /// </summary>
    public class ItemShopOrder
    {
        public string shopname = "";
        public string itemid = "";
        public string itemname = "";
        public string tklnk = ""; 
    }
}
