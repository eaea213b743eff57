namespace 鹊桥采集
{
    /// <summary>
    /// Who invited whom into which QQ group (qqgroupinvite).
    /// </summary>
    public class QQGroupInvite
    {
        public string qid = "";
        public string qqgroup = "";
        public string qq = "";
        public string inviteqq = "";
        public string authadimqq = "";
        public string ingroupflg = "";
        public string exitflg = "";
        public string deladmin = "";
        public string entertime = "";
        public string exittime = "";
    }
}
