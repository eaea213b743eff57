namespace common
{
    /// <summary>
    /// An Alimama targeted campaign (定向计划) of a shop.
    /// </summary>
    public class CampaignBean
    {
        /// <summary>
        /// Strings start as an empty string and numbers at 0 or false, so no field is null until
        /// something sets it.
        /// </summary>
        public string id = "";
        public string itemId = "";
        public string CampaignID = "";
        public string CampaignName = "";
        public string CampaignType = "";
        public double AvgCommission = 0;
        public string ShopKeeperID = "";
        public string userNumberId = "";
        public string Exist = "";
        public string AppStatus = "";
        public string Properties = "";
        public string RefuseReson = "";
        public string CampaignComments = "";
        public string campaignStatus = "";
        public double commissionRate = 0;
        public bool invalideCampaign = false;
    }
}
