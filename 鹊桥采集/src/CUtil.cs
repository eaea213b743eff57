using System;
using System.Configuration;

namespace 鹊桥采集
{
    /// <summary>
    /// Server hosts (from appSettings) and the message types the Alimama login program sends back.
    /// </summary>
    public class CUtil
    {
        public static string QY_SEVER_HOST = ConfigurationManager.AppSettings["QY_SEVER_HOST"];
        public static string QY_SELHOT_HOST = ConfigurationManager.AppSettings["QY_SELHOT_HOST"];
        public static string SEVER_HOST = ConfigurationManager.AppSettings["SEVER_HOST"];
        // Upload endpoint of follow-send posts.
        public static string QY_FOLLOW_SEND = "http://" + QY_SEVER_HOST + ":80/followsend.php";

        public const int FORM_MSG_TYPE_LOGINED = 1;
        public const int FORM_MSG_TYPE_NOTOPEN = 2;
        public const int FORM_MSG_TYPE_CHKTMOUT = 3;
        public const int FORM_MSG_TYPE_CLOSENOTLOGINED = 4;
    }
}
