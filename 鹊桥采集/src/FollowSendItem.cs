namespace 鹊桥采集
{
    /// <summary>
    /// One follow-send post: its folder name under the follow folder, its content.html, status and priority.
    /// </summary>
    public class FollowSendItem
    {
        public string fid = "";
        public string fcontent = "";
        public string status = "0";
        public int priority = 0;
    }
}
