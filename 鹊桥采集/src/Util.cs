using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace 鹊桥采集
{
    public class Util
    {
        // Prefix of bridge item picture addresses, left out of the exported bridge data.
        public static string PIC_URL_PRE = "http://img.alicdn.com/bao/uploaded/";
        // tabControlMain page of the send content.
        public const int TABIDX_SNDHP = 1;
        // Line between the sections of a send template: 1 coupon only, 2 item only, 3 2-in-1.
        public const string TEMPLATE_SEPARATOR = "=====";

        /// <summary>
        /// Puts html on the clipboard as CF_HTML.
        /// </summary>
        public static bool setHtmlToClipBoard(string html, out string errMsg)
        {
            try
            {
                string pre = "<html><body><!--StartFragment-->";
                string post = "<!--EndFragment--></body></html>";
                string header = "Version:0.9\r\nStartHTML:{0:D10}\r\nEndHTML:{1:D10}\r\nStartFragment:{2:D10}\r\nEndFragment:{3:D10}\r\n";
                int headerLen = string.Format(header, 0, 0, 0, 0).Length;
                int startFragment = headerLen + Encoding.UTF8.GetByteCount(pre);
                int endFragment = startFragment + Encoding.UTF8.GetByteCount(html);
                int endHtml = endFragment + Encoding.UTF8.GetByteCount(post);
                string cfHtml = string.Format(header, headerLen, endHtml, startFragment, endFragment) + pre + html + post;
                DataObject data = new DataObject();
                data.SetData(DataFormats.Html, cfHtml);
                Clipboard.SetDataObject(data, true);
                errMsg = "";
                return true;
            }
            catch (Exception e)
            {
                errMsg = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Drops Alimama's tracking parameters (ali_trackid, ali_refid, spm) from a link.
        /// </summary>
        public static string removeAliTrack(string url)
        {
            int q = url.IndexOf('?');
            if (q == -1) return url;
            StringBuilder query = new StringBuilder();
            foreach (string param in url.Substring(q + 1).Replace("&amp;", "&").Split('&'))
            {
                string name = param.Split('=')[0];
                if (name == "" || name == "ali_trackid" || name == "ali_refid" || name == "spm") continue;
                query.Append(query.Length == 0 ? "?" : "&").Append(param);
            }
            return url.Substring(0, q) + query;
        }

        /// <summary>
        /// Section n (1 coupon only, 2 item only, 3 2-in-1) of a send template file (UTF-8), with
        /// its line breaks as &lt;BR&gt;; "" when the file or section is missing.
        /// </summary>
        public static string readTemplate(string path, int n)
        {
            try
            {
                string text = File.ReadAllText(path, Encoding.UTF8).Replace("\r\n", "\n");
                string[] sections = Regex.Split(text, "^" + TEMPLATE_SEPARATOR + "\\s*$", RegexOptions.Multiline);
                if (n < 1 || n > sections.Length) return "";
                return sections[n - 1].Trim('\n').Replace("\n", "<BR>");
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Turns each picture tag into {image}src{/image}, which survives removeHtmlTag.
        /// </summary>
        public static string processImageTag(string html)
        {
            return Regex.Replace(html, "<img[^>]*?src\\s*=\\s*[\"']?([^\"'\\s>]+)[\"']?[^>]*>", "{image}$1{/image}", RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Thread body: fetches the updater from the server's update folder beside the program.
        /// </summary>
        public void update()
        {
            updateFile("AutoUpd.exe");
        }

        /// <summary>
        /// Thread body: fetches the Alimama login program from the server's update folder.
        /// </summary>
        public void updateAlimamaLogin()
        {
            updateFile("AlimamaLogin.exe");
        }

        private void updateFile(string name)
        {
            try
            {
                byte[] data = new WebClient().DownloadData("http://" + CUtil.QY_SEVER_HOST + "/update/" + name);
                File.WriteAllBytes(Application.StartupPath + "\\" + name, data);
            }
            catch (Exception)
            {
            }
        }
    }
}
