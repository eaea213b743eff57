namespace 鹊桥采集
{
    /// <summary>
    /// A QQ group a member is in: number (gc) and name (gn).
    /// </summary>
    public class QQGroup
    {
        public string gc = "";
        public string gn = "";
    }
}
