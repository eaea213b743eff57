namespace common
{
    /// <summary>
    /// One row of selectItempromot3: empname with its count column.
    /// </summary>
    public class JiedanOrderRank
    {
        public string empname = "";
        public int count = 0;
    }
}
