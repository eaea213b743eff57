namespace common
{
    /// <summary>
    /// Account record keyed by aid. addtime and gettime are held as long, not DateTime.
    /// </summary>
    public class AccountMng
    {
        public int aid = 0;
        public string acc = "";
        public string apwd = "";
        public int acctype = 0;
        public int astutas = 0;
        public long addtime = 0;
        public long gettime = 0;
    }
}
