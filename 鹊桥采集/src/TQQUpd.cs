namespace 鹊桥采集
{
    /// <summary>
    /// One update of the 淘抢购/淘清仓 data (tqqupd).
    /// </summary>
    public class TQQUpd
    {
        public string datatype = "";
        public string upddatatime = "";
        public string foldername = "";
    }
}
