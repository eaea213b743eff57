namespace 鹊桥采集
{
    /// <summary>
    /// A new instance has an empty imgFile, not null, and an fsize of 0 until one is set.
    /// </summary>
    public class ImgDlInfo
    {
        public string imgFile = "";
        public int fsize = 0;
    }
}
