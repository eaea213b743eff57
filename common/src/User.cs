namespace common
{
    /// <summary>
    /// One user row as read by selectAllUsers and selectByXingming.
    /// </summary>
    public class User
    {
        public string uid="";
        public string username="";
        public string mingzi="";
    }
}
