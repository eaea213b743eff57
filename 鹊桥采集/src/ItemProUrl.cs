namespace 鹊桥采集
{
    /// <summary>
    /// The promotion link and tao-kouling made for an item (see itemUrlTrans).
    /// </summary>
    public class ItemProUrl
    {
        public string proUrl = "";
        public string taokouling = "";
    }
}
