using System;

namespace 鹊桥采集
{
    /// <summary>
    /// Where the promotion link and picture of a bridge item are kept.
    /// </summary>
    public class AliBridgeItemUrl
    {
        public string eventId = "";
        public string itemId = "";
        public string picUrl = "";
    }
}
