namespace common
{
    /// <summary>
    /// Pairs selforder with its odatatime, held as a long like GiftOrder's.
    /// </summary>
    public class OrderSortByDate
    {
        public long odatatime = 0;
        public string selforder = "";
    }
}
