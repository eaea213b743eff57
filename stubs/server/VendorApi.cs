// Stand-in: the vendor's server pages (software.php, taokouling.php, taourl.php, bridge.php, ordercmb*.php, followsend*.php, uploadfile.php, hotshare.php, updhotshare.php, list.php) and the public short-link services.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web;

namespace StubServer
{
    /// <summary>
    /// Every answer comes from the request and the files under Program.DataDir. Replies are
    /// "k=v&amp;k=v" (software.php and the other form posts) or the bare words the code tests
    /// ("ok", "okFOLDER", "fsizenotmach", tab- and line-separated lists).
    /// </summary>
    public static class VendorApi
    {
        const int OnlineSeconds = 600;

        public static string Handle(string path, NameValueCollection f, Upload file, string host)
        {
            switch (path)
            {
                case "/software.php": return Software(f, host);
                case "/taokouling.php": return Taokouling(f);
                case "/taourl.php":
                case "/shorturl.php": return TaoUrl(f, host, path == "/taourl.php" ? "taoshorturl" : "shorturl");
                case "/bridge.php": return Bridge(f);
                case "/ordercmb.php": return OrderCmb(f);
                case "/ordercmbupfile.php": return SaveUpload("ordercmb/" + Safe(f["pusername"]), file) ? "ok" : "ng";
                case "/followsend.php": return FollowSend(f, file);
                case "/followsendcheck.php": return FollowSendCheck(f);
                case "/uploadfile.php": return UploadFile(f, file);
                case "/hotshare.php": return HotShareApi(f);
                case "/updhotshare.php": return AddHotShare(f);
                case "/list.php": return List(f);
                case "/short_url/shorten.json": return ShortenJson(f, host);
                case "/create.php": return DwzCreate(f, host);
            }
            return null;
        }

        // ---- software.php: sign-in, heartbeat, config, paid check ----
        static string Software(NameValueCollection f, string host)
        {
            string user = f["user"] ?? "";
            switch (f["type"])
            {
                case "login":
                    if (user == "" || string.IsNullOrEmpty(f["pwd"])) return "result=ng&errmsg=请输入账号和密码";
                    string loginid = Guid.NewGuid().ToString("N").Substring(0, 16);
                    Write("sessions/" + Safe(user), loginid + "\t" + DateTime.Now.Ticks);
                    return "result=ok&loginid=" + loginid + "&feetype=" + (PaidUntil(user) >= DateTime.Today ? "1" : "2");
                case "heartbeat":
                    string[] session = Read("sessions/" + Safe(user)).Split('\t');
                    if (session.Length < 2) return "result=ng&errmsg=未登录";
                    bool dup = session[0] != f["loginid"];
                    if (!dup) Write("sessions/" + Safe(user), session[0] + "\t" + DateTime.Now.Ticks);
                    string camp = "appcamp=0&campid=&shopid=";
                    if (!dup && f["cmptaskflg"] == "1")
                    {
                        List<string> given = Lines("appcamp/" + Safe(user));
                        string plan = Lines("hide.txt").FirstOrDefault(p => !given.Contains(p));
                        if (plan != null)
                        {
                            Append("appcamp/" + Safe(user), plan);
                            string[] parts = plan.Split('_');
                            camp = "appcamp=1&campid=" + parts[2] + "&shopid=" + parts[0];
                        }
                    }
                    return "result=ok&onlinenum=" + OnlineCount() + "&duplogin=" + (dup ? "1" : "0")
                        + "&ordertask=" + TakeFlag("tasks/" + Safe(user) + ".ordertask") + "&orderdltask=" + TakeFlag("tasks/" + Safe(user) + ".orderdltask")
                        + "&" + camp + "&loginid=" + f["loginid"];
                case "logout":
                    if (Read("sessions/" + Safe(user)).Split('\t')[0] == f["loginid"]) File.Delete(Program.StorePath("sessions/" + Safe(user)));
                    return "result=ok";
                case "syscfg":
                    return "result=ok&" + string.Join("&", Config("syscfg.txt", SysCfgDefaults).Select(kv => kv.Replace("{host}", host)));
                case "getsysverb":
                    // Links go URL-encoded (the window decodes them), labels as they are.
                    return "result=ok&" + string.Join("&", Config("sysverb.txt", SysVerbDefaults).Select(kv => kv.Substring(0, kv.IndexOf('=') + 1)
                        + (kv.Contains("lnk=") ? HttpUtility.UrlEncode(kv.Substring(kv.IndexOf('=') + 1).Replace("{host}", host)) : kv.Substring(kv.IndexOf('=') + 1))));
                case "checkvip":
                    DateTime until = PaidUntil(user);
                    if (until == DateTime.MinValue) return "result=ng&errmsg=您还不是VIP会员，请先开通VIP";
                    return "result=ok&expiredate=" + until.ToString("yyyy-MM-dd HH:mm:ss") + "&sysdate=" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "&errmsg=VIP已过期，请续费";
                case "setpaid":
                    // For tests only: makes the account paid until expiredate (yyyy-MM-dd).
                    DateTime.Parse(f["expiredate"]);
                    Write("paid/" + Safe(user), f["expiredate"]);
                    return "result=ok";
            }
            return "result=ng&errmsg=未知请求";
        }

        static string[] SysCfgDefaults = { "syscfginterval=600000", "heartbeatinterval=60000", "hotshareinterval=60000", "selhotshareinterval=600000",
            "sharehotshareinterval=180000", "mutualhotshareinterval=60000", "followsendinterval=60000", "adminfollowsendinterval=30000",
            "appCmsResonPreFixNew=推广渠道：QQ群、微信群；", "shorturldomain={host}" };
        static string[] SysVerbDefaults = { "fwqqgrplbl=跟发交流群", "fwqqgrplnk=http://{host}/list.php", "fwqyfwintrolbl=跟发说明", "fwqyfwintrolnk=http://{host}/list.php", "linkcolor=1" };

        static DateTime PaidUntil(string user)
        {
            DateTime until;
            return DateTime.TryParse(Read("paid/" + Safe(user)), out until) ? until.Date.AddDays(1).AddSeconds(-1) : DateTime.MinValue;
        }

        static int OnlineCount()
        {
            string dir = Program.StorePath("sessions");
            if (!Directory.Exists(dir)) return 0;
            return Directory.GetFiles(dir).Count(p =>
            {
                string[] s = File.ReadAllText(p).Split('\t');
                return s.Length > 1 && new DateTime(long.Parse(s[1])) > DateTime.Now.AddSeconds(-OnlineSeconds);
            });
        }

        static string TakeFlag(string rel)
        {
            string p = Program.StorePath(rel);
            if (!File.Exists(p)) return "0";
            File.Delete(p);
            return "1";
        }

        // ---- tao-kouling and short links ----
        static string Taokouling(NameValueCollection f)
        {
            string url;
            if (f["type"] == "coupon")
            {
                if (string.IsNullOrEmpty(f["seller_id"]) || string.IsNullOrEmpty(f["activity_id"])) return "result=ng&errmsg=优惠券参数不全";
                url = "https://uland.taobao.com/quan/detail?sellerId=" + f["seller_id"] + "&activityId=" + f["activity_id"];
            }
            else
            {
                url = f["url"] ?? "";
                // The Taobao stand-in's pages (/taobao/… on this server) count as Taobao's.
                if (!url.Contains("taobao.com") && !url.Contains("tmall.com") && !url.Contains("/taobao/")) return "result=ng&errmsg=不是淘宝链接";
            }
            return "result=ok&taokouling=￥" + Code("kouling.txt", url, 11) + "￥";
        }

        // taourl.php answers taoshorturl, shorturl.php (the short-link domain of syscfg) shorturl.
        static string TaoUrl(NameValueCollection f, string host, string key)
        {
            string url = f["url"] ?? "";
            if (f["type"] != "shorturl" || !url.StartsWith("http")) return "result=ng&errmsg=网址不正确";
            return "result=ok&" + key + "=http://" + host + "/t/" + Code("shorturl.txt", url, 8);
        }

        // The public short-link services the window can choose (shortUrlType 0 and 1), reached under their
        // own host names (start.sh maps them here); their links are this server's /t/ links too.
        static string ShortenJson(NameValueCollection f, string host)
        {
            string url = f["url_long"] ?? "";
            if (!url.StartsWith("http")) return "{\"error\":\"url_long is invalid\",\"error_code\":21506}";
            return "[{\"url_short\":\"http://" + host + "/t/" + Code("shorturl.txt", url, 8) + "\",\"type\":0}]";
        }

        static string DwzCreate(NameValueCollection f, string host)
        {
            string url = f["url"] ?? "";
            if (!url.StartsWith("http")) return "{\"status\":-1,\"err_msg\":\"invalid url\"}";
            return "{\"tinyurl\":\"http:\\/\\/" + host + "\\/t\\/" + Code("shorturl.txt", url, 8) + "\",\"status\":0}";
        }

        /// <summary>
        /// Where a /t/ short link of this server leads; null when the code is unknown.
        /// </summary>
        public static string ShortLink(string path)
        {
            if (!path.StartsWith("/t/")) return null;
            string line = Lines("shorturl.txt").FirstOrDefault(l => l.StartsWith(path.Substring(3) + "\t"));
            return line == null ? null : line.Substring(line.IndexOf('\t') + 1);
        }

        /// <summary>
        /// The code kept for url in the store file, or a new one made from its hash.
        /// </summary>
        static string Code(string store, string url, int len)
        {
            foreach (string line in Lines(store))
                if (line.Substring(line.IndexOf('\t') + 1) == url) return line.Substring(0, line.IndexOf('\t'));
            const string chars = "abcdefghijkmnpqrstuvwxyzABCDEFGHJKLMNPQRSTUVWXYZ23456789";
            byte[] hash = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(url + Lines(store).Count));
            string code = new string(hash.Take(len).Select(b => chars[b % chars.Length]).ToArray());
            Append(store, code + "\t" + url);
            return code;
        }

        // ---- bridge.php: hidden campaigns shopKeeperId_userNumberId_campaignId ----
        static string Bridge(NameValueCollection f)
        {
            if (f["type"] == "uphide")
            {
                string data = f["data"] ?? "";
                if (data.Split('_').Length != 3) return "ng";
                if (!Lines("hide.txt").Contains(data)) Append("hide.txt", data);
                return "ok";
            }
            if (f["type"] == "dlhide")
            {
                List<string> plans = Lines("hide.txt").Where(p => p.Split('_')[1] == f["usernumberid"]).ToList();
                return plans.Count == 0 ? "noplan" : string.Join("-", plans);
            }
            return "ng";
        }

        // ---- ordercmb.php: sub-accounts upload their orders for their main account ----
        static string OrderCmb(NameValueCollection f)
        {
            string user = f["user"] ?? "", puser = f["puser"] ?? "";
            switch (f["type"])
            {
                case "setmainacc":
                    if (user == "" || puser == "") return "result=ng&errmsg=账号为空";
                    Write("ordermain/" + Safe(user), puser);
                    return "result=ok";
                case "addtask":
                    List<string> subs = SubAccounts(puser);
                    foreach (string sub in subs) Write("tasks/" + Safe(sub) + ".ordertask", puser);
                    return subs.Count == 0 ? "result=nosubacc" : "result=ok";
                case "completeupload":
                    string main = Read("ordermain/" + Safe(user));
                    string zip = Program.StorePath("ordercmb/" + Safe(main) + "/" + Safe(user) + "_" + Safe(f["filename"]) + ".zip");
                    if (main == "" || !File.Exists(zip)) return "result=ng&errmsg=订单文件不存在";
                    Write("tasks/" + Safe(main) + ".orderdltask", user);
                    return "result=ok";
                case "getsubfiles":
                    // The order files sub-accounts uploaded for this main account (served under /ordercmb/<user>/).
                    string mine = Program.StorePath("ordercmb/" + Safe(user));
                    return "result=ok&files=" + (mine != null && Directory.Exists(mine) ? string.Join(",", Directory.GetFiles(mine).Select(Path.GetFileName)) : "");
                case "completedownload":
                    string done = Program.StorePath("ordercmb/" + Safe(user) + "/" + Safe(f["filename"]));
                    if (done == null || !File.Exists(done)) return "result=ng&errmsg=订单文件不存在";
                    File.Delete(done);
                    return "result=ok";
            }
            return "result=ng&errmsg=未知请求";
        }

        static List<string> SubAccounts(string main)
        {
            string dir = Program.StorePath("ordermain");
            if (main == "" || !Directory.Exists(dir)) return new List<string>();
            return Directory.GetFiles(dir).Where(p => File.ReadAllText(p) == main).Select(Path.GetFileName).ToList();
        }

        // ---- followsend.php: posts of a main account, kept under sendtask/<user>/<fid>/ ----
        static string FollowSend(NameValueCollection f, Upload file)
        {
            string user = Safe(f["username"]);
            string list = "sendtask/" + user + "/list.txt";
            switch (f["type"])
            {
                case "uploadfile":
                    if (file == null || Program.StorePath("sendtask/" + user + "/" + Safe(f["fid"]) + "/" + file.Name) == null) return "ng";
                    if (file.Data.Length.ToString() != f["fsize"]) return "fsizenotmach";
                    return SaveUpload("sendtask/" + user + "/" + Safe(f["fid"]), file) ? "ok" : "ng";
                case "completeupload":
                case "completeuploadfirst":
                    string dir = Program.StorePath("sendtask/" + user + "/" + Safe(f["fid"]));
                    if (dir == null || !File.Exists(Path.Combine(dir, "content.html"))) return "ng";
                    if (!Lines(list).Contains(f["fid"])) Append(list, f["fid"]);
                    return "ok";
                case "getlastfollowsndid":
                    return Lines(list).LastOrDefault() ?? "";
                case "getlist":
                    string today = DateTime.Now.ToString("yyyyMMdd");
                    return string.Join("\t", Lines(list).Where(id => id.StartsWith(today)));
                case "qianyumainuser":
                    // The vendor's own feed is the account first uploads go to.
                    return Lines("sendtask/sampleuser/list.txt").Count > 0 ? "oksampleuser" : "ng";
            }
            return "ng";
        }

        // ---- followsendcheck.php: restricted items, "n\titemid\ttitle\taddtime" lines ----
        static string FollowSendCheck(NameValueCollection f)
        {
            string flag = f["restrictflg"] ?? "";
            if (f["type"] == "setitem")
            {
                // For tests only: adds an item to the list.
                if (string.IsNullOrEmpty(f["itemid"])) return "ng";
                Append("followsendcheck.txt", f["itemid"] + "\t" + (f["itemtitle"] ?? "").Replace("\t", " ") + "\t" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\t" + flag);
                return "ok";
            }
            if (f["type"] != "getitemlist") return "";
            List<string> items = Lines("followsendcheck.txt").Where(l => l.Split('\t')[3] == flag).ToList();
            return string.Join("\n", items.Select((l, i) => (i + 1) + "\t" + l.Substring(0, l.LastIndexOf('\t'))));
        }

        // ---- uploadfile.php: hot-share files and item pictures ----
        static string UploadFile(NameValueCollection f, Upload file)
        {
            if (f["type"] == "uploadfile")
            {
                string dest = f["destfolder"] ?? "";
                string top = dest.Split('/')[0];
                if (Folder(top) == null || dest.Split('/').Length != 2) return "ng";
                return SaveUpload(dest, file) ? "ok" : "ng";
            }
            if (f["type"] == "uploadtopitemfile2")
            {
                if (string.IsNullOrEmpty(f["username"])) return "ng";
                string folder = "topitem/" + DateTime.Now.ToString("yyyyMMdd");
                return SaveUpload(folder, file) ? "ok" + folder : "ng";
            }
            return "ng";
        }

        static bool SaveUpload(string folder, Upload file)
        {
            string path = file == null ? null : Program.StorePath(folder + "/" + file.Name);
            if (path == null || folder.EndsWith("/")) return false;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, file.Data);
            return true;
        }

        // ---- hot shares: hotshares.txt lines hid, hottype, username, itemid, title, coupon, price, cmsRate, picurl, typeid, hot ----
        static string AddHotShare(NameValueCollection f)
        {
            if (f["type"] != "addhotshare" || string.IsNullOrEmpty(f["hid"]) || string.IsNullOrEmpty(f["title"])) return "ng";
            string[] keys = { "hid", "hottype", "username", "itemid", "title", "coupon", "price", "cmsRate", "picurl", "typeid" };
            List<string> lines = Lines("hotshares.txt").Where(l => l.Split('\t')[0] != f["hid"]).ToList();
            lines.Add(string.Join("\t", keys.Select(k => (f[k] ?? "").Replace("\t", " "))) + "\t0");
            Write("hotshares.txt", string.Join("\n", lines) + "\n");
            return "ok";
        }

        public static List<string[]> HotShares()
        {
            return Lines("hotshares.txt").Select(l => l.Split('\t')).ToList();
        }

        /// <summary>
        /// A hot share's hot.html was fetched: one more view.
        /// </summary>
        public static void CountHot(string hid)
        {
            List<string[]> all = HotShares();
            foreach (string[] h in all) if (h[0] == hid) h[10] = (int.Parse(h[10]) + 1).ToString();
            Write("hotshares.txt", string.Join("", all.Select(h => string.Join("\t", h) + "\n")));
        }

        static string HotShareApi(NameValueCollection f)
        {
            if (f["type"] == "checkhotshareauth")
            {
                DateTime until = PaidUntil(f["username"] ?? "");
                if (until < DateTime.Now) return "result=ng&errmsg=您没有查看爆款的权限，请先开通VIP";
                return "result=ok&timeleft=" + (int)(until - DateTime.Now).TotalDays;
            }
            if (f["type"] == "gethotshare" || f["type"] == "downlastdayhot")
            {
                // The list of one hot-share folder, newest first; downlastdayhot only the last day's.
                string since = f["type"] == "gethotshare" ? "" : DateTime.Now.AddDays(-1).ToString("yyyyMMddHHmmss");
                string folder = Folder(f["hottype"] ?? "");
                return string.Join(";", HotShares().Where(h => folder != null && Folder(h[1]) == folder && string.Compare(h[0], since) >= 0).OrderByDescending(h => h[0]).Take(100)
                    .Select(h => "hid:" + h[0] + ",hottype:" + f["hottype"] + ",itemid:" + h[3] + ",title:" + h[4].Replace(",", "，") + ",price:" + h[6] + ",cmsRate:" + h[7] + ",hot:" + h[10] + ","));
            }
            return "result=ng&errmsg=未知请求";
        }

        public static string Folder(string hottypeOrName)
        {
            switch (hottypeOrName)
            {
                case "1": case "hotshare": return "hotshare";
                case "2": case "9": case "selhotshare": return "selhotshare";
                case "3": case "sharehotshare": return "sharehotshare";
                case "4": case "mutualhotshare": return "mutualhotshare";
            }
            return null;
        }

        // ---- list.php: the hot-share web page, searched with q ----
        static string List(NameValueCollection f)
        {
            string q = f["q"] ?? "";
            StringBuilder sb = new StringBuilder("<html><head><meta charset=\"utf-8\"></head><body><table>");
            foreach (string[] h in HotShares().Where(h => h[4].Contains(q)).OrderByDescending(h => h[0]))
                sb.Append("<tr><td><a href=\"/" + Folder(h[1]) + "/" + h[0] + "/hot.html\">" + HttpUtility.HtmlEncode(h[4]) + "</a></td><td>" + h[6] + "</td><td>" + h[7] + "</td></tr>");
            return sb.Append("</table></body></html>").ToString();
        }

        // ---- store helpers ----
        static string Safe(string name)
        {
            name = name ?? "";
            return name.IndexOfAny(new char[] { '/', '\\' }) >= 0 || name.StartsWith(".") ? "_" : name;
        }

        static List<string> Config(string rel, string[] defaults)
        {
            if (Program.StorePath(rel) == null || !File.Exists(Program.StorePath(rel))) Write(rel, string.Join("\n", defaults) + "\n");
            return Lines(rel).Where(l => l.Contains("=")).ToList();
        }

        static string Read(string rel)
        {
            string p = Program.StorePath(rel);
            return p != null && File.Exists(p) ? File.ReadAllText(p) : "";
        }

        static List<string> Lines(string rel)
        {
            return Read(rel).Split('\n').Where(l => l != "").ToList();
        }

        static void Write(string rel, string text)
        {
            string p = Program.StorePath(rel);
            Directory.CreateDirectory(Path.GetDirectoryName(p));
            File.WriteAllText(p, text);
        }

        static void Append(string rel, string line)
        {
            string p = Program.StorePath(rel);
            Directory.CreateDirectory(Path.GetDirectoryName(p));
            File.AppendAllText(p, line + "\n");
        }
    }
}
