namespace 鹊桥采集
{
    /// <summary>
    /// Addtime is kept as text, so it needs parsing before any time comparison.
    /// </summary>
    public class ItemCheck
    {
        public string itemid = "";
        public string itemtitle = "";
        public string addtime = "";
    }
}
