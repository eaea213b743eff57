using System;

namespace 鹊桥采集
{
    /// <summary>
    /// The picture of a bridge item in an event, as kept in bridgeitemurl or the event's bridge file.
    /// </summary>
    public class AliBridgeItemUrl
    {
        public string eventId = "";
        public string itemId = "";
        public string picUrl = "";
    }
}
