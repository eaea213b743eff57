namespace common
{
    /// <summary>
    /// One row of selectItempromot2: empname with its amount column as a double.
    /// </summary>
    public class JiedanMoneyRank
    {
        public string empname = "";
        public double amount = 0;
    }
}
