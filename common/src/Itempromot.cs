using System;

namespace common
{
    /// <summary>
    /// One itempromot row. oid is ignored on insert and assigned from max(oid) + 1.
    /// </summary>
    public class Itempromot
    {
        public int oid = 0;
        public string shopqq = "";
        public string empname = "";
        public string itemid = "";
        public string itemurl = "";
        public string itemtitle = "";
        public float amount = 0;
        public string remark = "";
        public int sts = 0;
        public DateTime adddate;
        public DateTime prodate;
        public DateTime cmpdate;

    }
}
