namespace common
{
    /// <summary>
    /// Title paired with dtstr, which is kept as text, not parsed.
    /// </summary>
    public class TaobaoTitle
    {
        public string dtstr = "";
        public string title = "";
    }
}
