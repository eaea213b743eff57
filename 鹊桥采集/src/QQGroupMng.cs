namespace 鹊桥采集
{
    /// <summary>
    /// A QQ group and its owner (qqgroupmng).
    /// </summary>
    public class QQGroupMng
    {
        public string qqgroup = "";
        public string groupname = "";
        public string owner = "";
    }
}
