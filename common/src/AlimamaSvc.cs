using System;
using System.Collections;
using System.Configuration;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace common
{
    /// <summary>
    /// Alimama's web API, called with the session cookie that the login program hands back. The
    /// base address is the ALIMAMA_HOST setting. Each answer is JSON {"ok":..,"msg":..,"data":..};
    /// ok=false gives null/false/"" with msg in errMsg, an exception gives its ToString() in errMsg
    /// (callers look for "System.Net.WebException" there). The three bridge list calls have no
    /// errMsg: a failed request throws, a refused one gives an empty list.
    /// </summary>
    public static class AlimamaSvc
    {
        static string host { get { return ConfigurationManager.AppSettings["ALIMAMA_HOST"]; } }

        static string request(string path, string postData, string cookie)
        {
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(host + path);
            req.Timeout = 30000;
            if (!String.IsNullOrEmpty(cookie)) req.Headers.Add("Cookie", cookie);
            if (postData != null)
            {
                req.Method = "POST";
                req.ContentType = "application/x-www-form-urlencoded";
                byte[] b = Encoding.UTF8.GetBytes(postData);
                using (Stream s = req.GetRequestStream()) s.Write(b, 0, b.Length);
            }
            WebResponse rsp;
            try
            {
                rsp = req.GetResponse();
            }
            catch (WebException e)
            {
                // A refusal (404, 500) still carries the JSON answer.
                if (e.Response == null) throw;
                rsp = e.Response;
            }
            using (rsp)
            using (StreamReader sr = new StreamReader(rsp.GetResponseStream(), Encoding.UTF8))
            {
                return sr.ReadToEnd();
            }
        }

        static string enc(string s)
        {
            // Not HttpUtility: under Mono its encoder empties the appSettings of a second AppDomain (the test runner's).
            return Uri.EscapeDataString(s ?? "");
        }

        // The data of an ok answer; null with the answer's msg otherwise.
        static JToken data(string answer, out string errMsg)
        {
            JObject jo = JObject.Parse(answer);
            errMsg = "";
            if ((bool?)jo["ok"] == true) return jo["data"] ?? new JObject();
            errMsg = (string)jo["msg"];
            return null;
        }

        static ArrayList toList<T>(JToken arr)
        {
            ArrayList list = new ArrayList();
            foreach (JToken t in arr) list.Add(t.ToObject<T>());
            return list;
        }

        static ArrayList list<T>(string path, string cookie, out string errMsg)
        {
            try
            {
                JToken d = data(request(path, null, cookie), out errMsg);
                return d == null ? null : toList<T>(d["list"]);
            }
            catch (Exception e)
            {
                errMsg = e.ToString();
                return null;
            }
        }

        static T one<T>(string path, string postData, string cookie, out string errMsg) where T : class
        {
            try
            {
                JToken d = data(request(path, postData, cookie), out errMsg);
                return d == null ? null : d.ToObject<T>();
            }
            catch (Exception e)
            {
                errMsg = e.ToString();
                return null;
            }
        }

        public static bool checkAlimamaLogin(string cookie)
        {
            bool wait;
            return checkAlimamaLogin(cookie, out wait);
        }

        /// <summary>
        /// True while the cookie's session is signed in. wait is true when Alimama refuses the check
        /// because of too many requests, so the caller waits instead of signing in again.
        /// </summary>
        public static bool checkAlimamaLogin(string cookie, out bool wait)
        {
            wait = false;
            try
            {
                JObject jo = JObject.Parse(request("/login/check", null, cookie));
                wait = (bool?)jo["wait"] == true;
                return (bool?)jo["ok"] == true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Keeps the session of the cookie (the thread's argument) alive: visits Alimama every five
        /// minutes until the session is gone. The window aborts the thread when a new login comes.
        /// </summary>
        public static void refresh(object cookie)
        {
            while (checkAlimamaLogin((string)cookie))
            {
                Thread.Sleep(5 * 60 * 1000);
            }
        }

        /// <summary>
        /// One page of the running bridge events; next tells whether another page follows.
        /// </summary>
        public static ArrayList getAliBridgeInfosByPageNo(int pageNo, out bool next, string cookie)
        {
            string errMsg;
            JToken d = data(request("/bridge/list?pageNo=" + pageNo, null, cookie), out errMsg);
            next = d != null && (bool)d["hasNext"];
            return d == null ? new ArrayList() : toList<AliBridgeInfo>(d["list"]);
        }

        /// <summary>
        /// The event of that id as a one-element list; empty when Alimama does not know it.
        /// </summary>
        public static ArrayList getAliBridgeInfoDetail(string eventId, string cookie)
        {
            string errMsg;
            ArrayList list = new ArrayList();
            JToken d = data(request("/bridge/detail?eventId=" + enc(eventId), null, cookie), out errMsg);
            if (d != null) list.Add(d.ToObject<AliBridgeInfo>());
            return list;
        }

        /// <summary>
        /// The items of a bridge event with their promotion links for the bridge PID; json is the
        /// whole answer, which BridgeFileUtil keeps.
        /// </summary>
        public static ArrayList getAliBridgeItems(string eventId, string pid, string cookie, out string json)
        {
            string errMsg;
            json = request("/bridge/items?eventId=" + enc(eventId) + "&pid=" + enc(pid), null, cookie);
            JToken d = data(json, out errMsg);
            ArrayList items = d == null ? new ArrayList() : toList<AliBridgeItem>(d["list"]);
            foreach (AliBridgeItem item in items) item.eventId = eventId;
            return items;
        }

        /// <summary>
        /// The running bridge event that pays most for the item; null when it is in none.
        /// </summary>
        public static ItemAliBridge getSchItemAliBridge(string cookie, string itemId, out string errMsg)
        {
            return one<ItemAliBridge>("/bridge/item?itemId=" + enc(itemId), null, cookie, out errMsg);
        }

        public static BridgeProUrl getItemBridgeProUrl(string cookie, string itemId, string adzoneId, string siteId, out string errMsg)
        {
            return one<BridgeProUrl>("/bridge/prourl?itemId=" + enc(itemId) + "&adzoneId=" + enc(adzoneId) + "&siteId=" + enc(siteId), null, cookie, out errMsg);
        }

        /// <summary>
        /// The short promotion link of any Taobao/Tmall page for the site and adzone; "" on failure.
        /// </summary>
        public static string urlTrans(string siteId, string adzoneId, string url, string cookie)
        {
            return getItemShortTKLnk(tkJson("/common/code?url=" + enc(url), adzoneId, siteId, cookie));
        }

        /// <summary>
        /// Alimama's answer with the promotion links of an item for the adzone and site; "" on failure.
        /// </summary>
        public static string getItemTkJson(string itemId, string adzoneId, string siteId, string cookie)
        {
            return tkJson("/common/item?itemId=" + enc(itemId), adzoneId, siteId, cookie);
        }

        static string tkJson(string path, string adzoneId, string siteId, string cookie)
        {
            try
            {
                return request(path + "&adzoneId=" + enc(adzoneId) + "&siteId=" + enc(siteId), null, cookie);
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// The short link in an answer of getItemTkJson; "" when there is none.
        /// </summary>
        public static string getItemShortTKLnk(string json)
        {
            try
            {
                string errMsg;
                JToken d = data(json, out errMsg);
                return d == null ? "" : (string)d["shortLinkUrl"];
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Alimama's item search by item id: a list of ItemInfoSchAlimama, empty when no item matches.
        /// </summary>
        public static ArrayList schNewAlimamaByItemId(string itemId, string cookie, out string errMsg)
        {
            return list<ItemInfoSchAlimama>("/items/search?itemId=" + enc(itemId), cookie, out errMsg);
        }

        /// <summary>
        /// The targeted campaigns that name a rate for this item (ItemCampaign).
        /// </summary>
        public static ArrayList getItemCampaign(string cookie, string itemId, out string errMsg)
        {
            return list<ItemCampaign>("/campaign/item?itemId=" + enc(itemId), cookie, out errMsg);
        }

        /// <summary>
        /// The shop's public campaigns (通用计划 included) with this account's application status.
        /// </summary>
        public static ArrayList getCampaignList(string userNumberId, string cookie, out string errMsg)
        {
            return list<CampaignBean>("/campaign/list?userNumberId=" + enc(userNumberId), cookie, out errMsg);
        }

        /// <summary>
        /// The campaigns this account has joined with the shop of that wangwang name.
        /// </summary>
        public static ArrayList getJoinedCampaignsList(string wangwangName, string cookie, out string errMsg)
        {
            return list<CampaignBean>("/campaign/joined?nick=" + enc(wangwangName), cookie, out errMsg);
        }

        /// <summary>
        /// One page of all campaigns this account has joined; empty past the last page.
        /// </summary>
        public static ArrayList getJoinedCampaignsListByPage(int pageNo, string cookie, out string errMsg)
        {
            return list<CampaignBean>("/campaign/joined?pageNo=" + pageNo, cookie, out errMsg);
        }

        /// <summary>
        /// Looks for the item in the campaign's item list, pages 1 to tpage; its commissionRatePercent
        /// is the campaign's rate for it. null when it is not on those pages.
        /// </summary>
        public static ItemInfoSchAlimama getCampainItemByCmpIdItemId(string cookie, string itemId, string campaignId, string shopKeeperId, string userNumberId, int tpage, out string errMsg)
        {
            try
            {
                for (int page = 1; page <= tpage; page++)
                {
                    JToken d = data(request("/campaign/items?campaignId=" + enc(campaignId) + "&shopKeeperId=" + enc(shopKeeperId) + "&pageNo=" + page, null, cookie), out errMsg);
                    if (d == null) return null;
                    if (!d["list"].HasValues) break;
                    foreach (JToken t in d["list"])
                    {
                        if (itemId.Equals((string)t["itemId"])) return t.ToObject<ItemInfoSchAlimama>();
                    }
                }
                errMsg = "计划【" + campaignId + "】里没有商品【" + itemId + "】";
                return null;
            }
            catch (Exception e)
            {
                errMsg = e.ToString();
                return null;
            }
        }

        public static AlimamaPlanDetail getCampainPlan(string cookie, string campaignId, string shopKeeperId, out string errMsg)
        {
            return one<AlimamaPlanDetail>("/campaign/detail?campaignId=" + enc(campaignId) + "&shopKeeperId=" + enc(shopKeeperId), null, cookie, out errMsg);
        }

        /// <summary>
        /// Applies for a targeted campaign with the reason (prefix + reason). A refusal gives
        /// "申请高佣金计划【失败】…" in errMsg, a failed request "申请高佣金计划出错…" (callers retry on "出错").
        /// </summary>
        public static bool applySingleCampaign(string campaignId, string shopKeeperId, string reasonPrefix, string reason, string cookie, out string errMsg)
        {
            try
            {
                string post = "campId=" + enc(campaignId) + "&shopKeeperId=" + enc(shopKeeperId) + "&applyreason=" + enc(reasonPrefix + reason);
                if (data(request("/campaign/apply", post, cookie), out errMsg) == null)
                {
                    errMsg = "申请高佣金计划【失败】：" + errMsg;
                    return false;
                }
                errMsg = "";
                return true;
            }
            catch (Exception e)
            {
                errMsg = "申请高佣金计划出错：" + e.ToString();
                return false;
            }
        }

        /// <summary>
        /// Leaves a joined campaign (id of the joined entry); errMsg is "" on success, otherwise it
        /// starts with "退出高佣金计划【失败】".
        /// </summary>
        public static void exitCampaign(string id, string cookie, out string errMsg)
        {
            try
            {
                if (data(request("/campaign/exit", "id=" + enc(id), cookie), out errMsg) != null) return;
            }
            catch (Exception e)
            {
                errMsg = e.ToString();
            }
            errMsg = "退出高佣金计划【失败】：" + errMsg;
        }
    }
}
