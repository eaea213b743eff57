using System.Collections;

namespace 鹊桥采集
{
    /// <summary>
    /// The bridge items of one item ID; idx keeps the order the IDs were first met in, isSgl is set when one item is left.
    /// </summary>
    public class ItemIdList
    {
        public int idx = 0;
        public string itemId = "";
        public bool isSgl = false;
        public ArrayList itemList = new ArrayList();
    }
}
