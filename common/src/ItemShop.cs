namespace common
{
    /// <summary>
    /// Links an itemid to its shopname. Both start as empty strings.
    /// </summary>
    public class ItemShop
    {
        public string shopname = "";
        public string itemid = "";

    }
}
