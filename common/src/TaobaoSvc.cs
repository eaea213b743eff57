using System;
using System.Configuration;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace common
{
    /// <summary>
    /// Taobao's side: where a link leads, and the coupon API (base address: TAOBAO_HOST setting).
    /// </summary>
    public static class TaobaoSvc
    {
        static string host { get { return ConfigurationManager.AppSettings["TAOBAO_HOST"]; } }

        /// <summary>
        /// Follows the link's redirects and returns the address it finally leads to (the last one
        /// named, when that one cannot be opened); defUrl when the link itself cannot be opened.
        /// </summary>
        public static string GetHttpURL(string url, string defUrl)
        {
            string cur = url;
            try
            {
                for (int i = 0; i < 10; i++)
                {
                    HttpWebRequest req = (HttpWebRequest)WebRequest.Create(cur);
                    req.AllowAutoRedirect = false;
                    req.Timeout = 15000;
                    using (HttpWebResponse rsp = (HttpWebResponse)req.GetResponse())
                    {
                        string loc = rsp.Headers["Location"];
                        if ((int)rsp.StatusCode / 100 != 3 || String.IsNullOrEmpty(loc)) return cur;
                        cur = new Uri(new Uri(cur), loc).AbsoluteUri;
                    }
                }
                return cur;
            }
            catch (WebException e)
            {
                if (e.Response == null) return cur != url ? cur : defUrl;
                e.Response.Close();
                return cur;
            }
            catch
            {
                return cur != url ? cur : defUrl;
            }
        }

        static string param(string url, string name)
        {
            Match m = Regex.Match(url, "[?&]" + name + "=([^&]*)", RegexOptions.IgnoreCase);
            return m.Success ? m.Groups[1].Value : "";
        }

        /// <summary>
        /// The coupon of a coupon link (sellerId/activityId or seller_id/activity_id); null when
        /// Taobao does not know it or cannot be reached.
        /// </summary>
        public static Coupon getCoupon(string url)
        {
            try
            {
                string u = Uri.UnescapeDataString(url).Replace("&amp;", "&").Replace("seller_id=", "sellerId=").Replace("activity_id=", "activityId=");
                string q = "/coupon/get?sellerId=" + Uri.EscapeDataString(param(u, "sellerId")) + "&activityId=" + Uri.EscapeDataString(param(u, "activityId"));
                using (WebClient wc = new WebClient())
                {
                    wc.Encoding = Encoding.UTF8;
                    JObject jo = JObject.Parse(wc.DownloadString(host + q));
                    return (bool?)jo["ok"] == true ? jo["data"].ToObject<Coupon>() : null;
                }
            }
            catch
            {
                return null;
            }
        }
    }
}
