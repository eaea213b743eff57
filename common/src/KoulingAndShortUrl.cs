namespace common
{
    /// <summary>
    /// Tao-kouling and short URL of one 2-in-1 (coupon + item) link.
    /// </summary>
    public class KoulingAndShortUrl
    {
        public string kouling = "";
        public string shorturl = "";
    }
}
