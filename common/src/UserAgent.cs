using System;
using System.Collections;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web;
using System.Windows.Forms;

namespace common
{
    /// <summary>
    /// The user's sign-in to the vendor's account service (reqUrl = software.php). Replies are
    /// "k=v&amp;k=v". The heartbeat keeps the session and brings the server's tasks.
    /// </summary>
    public class UserAgent
    {
        public string user = "";
        public string loginid = "";
        public string reqUrl = "";
        public string md5 = "";
        public string feetype = "";
        public string cmptaskflg = "0";
        public string campid = "";
        public string shopid = "";
        public int heartBeatInterval = 60000;
        public int ordertask = 0;
        public int orderdltask = 0;
        public int userGroup = 0;
        public int onlineMemNumber = 0;
        public bool dupLogined = false;
        public bool isAppCamp = false;

        private string softwareName = "";
        private HttpService http = new HttpService();

        /// <summary>
        /// Signs in with the saved account (config\account.txt beside the exe, written by the sign-in
        /// dialog) or, when there is none or relogin is set, with the account typed in the dialog.
        /// False when the user cancels or the server cannot be reached with the saved account.
        /// </summary>
        public bool login(string softwareName, string processName, string version, bool relogin)
        {
            this.softwareName = softwareName;
            string[] account = relogin ? null : LoginForm.readSavedAccount();
            string errMsg = relogin ? "账号已在别处登录，请重新登录！" : "";
            while (true)
            {
                bool saved = account != null;
                if (!saved)
                {
                    account = LoginForm.ask(user, errMsg);
                    if (account == null) return false;
                }
                Hashtable rst;
                try
                {
                    rst = parse(http.post(reqUrl, "softwarename=" + softwareName + "&type=login&user=" + HttpUtility.UrlEncode(account[0])
                        + "&pwd=" + getMd5(account[1]) + "&processname=" + HttpUtility.UrlEncode(processName) + "&ver=" + version + "&usergroup=" + userGroup));
                }
                catch (Exception e)
                {
                    if (saved) return false;
                    errMsg = "连接服务器失败：" + e.Message;
                    account = null;
                    continue;
                }
                if ("ok".Equals(rst["result"]))
                {
                    user = account[0];
                    loginid = (string)rst["loginid"];
                    feetype = (string)rst["feetype"] ?? "";
                    dupLogined = false;
                    return true;
                }
                errMsg = (string)rst["errmsg"] ?? "登录失败！";
                account = null;
            }
        }

        /// <summary>
        /// The OEM sign-in; userGroup (2) tells the server which brand signs in.
        /// </summary>
        public bool login2(string softwareName, string processName, string version, bool relogin)
        {
            return login(softwareName, processName, version, relogin);
        }

        public void logout()
        {
            try
            {
                http.post(reqUrl, "softwarename=" + softwareName + "&type=logout&user=" + HttpUtility.UrlEncode(user) + "&loginid=" + loginid);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Thread body: posts a heartbeat every heartBeatInterval ms and takes the online count, the
        /// duplicate-login flag and the server's tasks from the reply. Task flags are only set here;
        /// the window clears them when the task is done.
        /// </summary>
        public void heartbeat()
        {
            while (true)
            {
                try
                {
                    Hashtable rst = parse(http.post(reqUrl, "softwarename=" + softwareName + "&type=heartbeat&user=" + HttpUtility.UrlEncode(user)
                        + "&loginid=" + loginid + "&md5=" + md5 + "&cmptaskflg=" + cmptaskflg));
                    if ("ok".Equals(rst["result"]))
                    {
                        onlineMemNumber = int.Parse((string)rst["onlinenum"]);
                        if ("1".Equals(rst["duplogin"])) dupLogined = true;
                        if ("1".Equals(rst["ordertask"])) ordertask = 1;
                        if ("1".Equals(rst["orderdltask"])) orderdltask = 1;
                        if ("1".Equals(rst["appcamp"]))
                        {
                            campid = (string)rst["campid"];
                            shopid = (string)rst["shopid"];
                            isAppCamp = true;
                        }
                        if (rst.ContainsKey("loginid")) loginid = (string)rst["loginid"];
                    }
                }
                catch (Exception)
                {
                }
                Thread.Sleep(heartBeatInterval);
            }
        }

        private static Hashtable parse(string rst)
        {
            Hashtable tbl = new Hashtable();
            foreach (string pair in rst.Split('&'))
            {
                int idx = pair.IndexOf('=');
                if (idx > 0) tbl[pair.Substring(0, idx)] = pair.Substring(idx + 1);
            }
            return tbl;
        }

        private static string getMd5(string text)
        {
            using (MD5 md5 = MD5.Create())
            {
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-", "").ToLower();
            }
        }
    }
}
