namespace common
{
    /// <summary>
    /// An item as Alimama's item search returns it.
    /// </summary>
    public class ItemInfoSchAlimama
    {
        public string commissionRatePercent = "";
        public string userNumberId = "";
        public string itemTitle = "";
        public string itemimg = "";
        public string zkPrice = "";
        public string wangwangName = "";
    }
}
