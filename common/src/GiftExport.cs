namespace common
{
    /// <summary>
    /// Built by exportGift. invitenum is never -1 here, because -1 aborts the export.
    /// </summary>
    public class GiftExport
    {
        public int gid = 0;
        public string uname = "";
        public int invitenum = 0;
        public string giftname = "";
        public string date = "";
    }
}
