namespace 鹊桥采集
{
    /// <summary>
    /// A member of a QQ group: the number, how many groups it is in, and whether it is marked 淘客 ("1").
    /// </summary>
    public class QQGroupMember
    {
        public string uin = "";
        public int ingrpnum = 0;
        public string istaoke = "";
    }
}
