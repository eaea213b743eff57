namespace 鹊桥采集
{
    /// <summary>
    /// Orders and points of one QQ member, for ranking.
    /// </summary>
    public class OrderPoiSort
    {
        public string qq = "";
        public int odrnum = 0;
        public float odrpoi = 0;
    }
}
