namespace common
{
    /// <summary>
    /// Order record keyed by oid. Strings start as "" rather than null, and numbers start at 0.
    /// </summary>
    public class TaobaoOrder
    {
        public int oid = 0;
        public long odatatime = 0;
        public string selforder = "";
        public int ordersts = 0;
        public string selfshopname = "";
        public string shoporder = "";
        public string buyaccount = "";
        public string producturl = "";
        public string addr = "";
        public string postcompany = "";
        public string postnum = "";
        public string remark = "";
        public string tuipostcompany = "";
        public string tuipostnum = "";
    }
}
