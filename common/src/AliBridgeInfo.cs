namespace common
{
    /// <summary>
    /// A bridge (鹊桥) event, as stored in bridgeinfo. Times are yyyyMMdd numbers.
    /// </summary>
    public class AliBridgeInfo
    {
        public int beid = 0;
        public string eventId = "";
        public int startTime = 0;
        public int endTime = 0;
        public double avgCommission = 0;
        public double shareRate = 0;
    }
}
