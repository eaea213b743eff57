namespace 鹊桥采集
{
    /// <summary>
    /// The UU captcha account the window keeps (uuName/uuPwd are handed to the Alimama login program); no member of it is called.
    /// </summary>
    public class UUWise
    {
    }
}
