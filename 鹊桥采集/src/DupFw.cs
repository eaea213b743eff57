namespace 鹊桥采集
{
    /// <summary>
    /// An item already sent by follow-send and when (yyyyMMddHHmmss).
    /// </summary>
    public class DupFw
    {
        public string itemid = "";
        public string fwsendtime = "";
    }
}
