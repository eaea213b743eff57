using System.Collections;

namespace 鹊桥采集
{
    /// <summary>
    /// Sorts ItemIdList entries by idx, the order their item IDs were first met in.
    /// </summary>
    public class myCompare : IComparer
    {
        public int Compare(object x, object y)
        {
            return ((ItemIdList)x).idx.CompareTo(((ItemIdList)y).idx);
        }
    }
}
