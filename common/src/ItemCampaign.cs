namespace common
{
    /// <summary>
    /// The rate one targeted campaign pays for one item.
    /// </summary>
    public class ItemCampaign
    {
        public string CampaignID = "";
        public double commissionRate = 0;
    }
}
