namespace 鹊桥采集
{
    /// <summary>
    /// A scheduled send task (sendtask).
    /// </summary>
    public class SendTask
    {
        public int taskid = 0;
        public string taskdt = "";
        public string taskname = "";
    }
}
