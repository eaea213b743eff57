namespace common
{
    /// <summary>
    /// A shop coupon: face value (元) and how many are left.
    /// </summary>
    public class Coupon
    {
        public float cut = 0;
        public int rest = 0;

        public string toString()
        {
            return "优惠券面额【" + cut + "元】，剩余【" + rest + "张】";
        }
    }
}
