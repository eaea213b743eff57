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
    }
}
