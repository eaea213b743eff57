namespace common
{
    /// <summary>
    /// ItemInfo's itemid, itemname and tklnk plus shopname. All four start as empty strings.
    /// </summary>
    public class ItemShopOrder
    {
        public string shopname = "";
        public string itemid = "";
        public string itemname = "";
        public string tklnk = ""; 
    }
}
