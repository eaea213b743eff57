namespace common
{
    /// <summary>
    /// Per-shop tally: shopname with ordercnt, starting from 0.
    /// </summary>
    public class OrderSort
    {
        public string shopname = "";
        public int ordercnt = 0;
    }
}
