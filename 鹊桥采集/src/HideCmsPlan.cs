namespace 鹊桥采集
{
    /// <summary>
    /// A hidden campaign already found (campaign).
    /// </summary>
    public class HideCmsPlan
    {
        public string shopkeeperid = "";
        public string usernumberid = "";
        public string campaignid = "";
    }
}
