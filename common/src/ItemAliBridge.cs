namespace common
{
    /// <summary>
    /// The bridge (鹊桥) event that pays most for an item, as Alimama's bridge item search gives it.
    /// </summary>
    public class ItemAliBridge
    {
        public double eventRate = 0;
    }
}
