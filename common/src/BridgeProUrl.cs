namespace common
{
    /// <summary>
    /// The promotion link of an item through its bridge (鹊桥) event, short form and tao-kouling.
    /// </summary>
    public class BridgeProUrl
    {
        public string shortUrl = "";
        public string taoToken = "";
    }
}
