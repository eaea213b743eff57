// Stand-in: the Alimama and Taobao web API part of the stand-in server, the requests of common.AlimamaSvc (under /alimama/) and common.TaobaoSvc (under /taobao/).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace StubServer
{
    // Shops, items, bridge events, campaigns, coupons and orders come from alimama-seed.txt (event dates are
    // days from today). What the account does is kept in the server's store (Program.DataDir) under
    // alimama/: joined/<md5 of the session cookie>.txt (id, campaignId, AppStatus) and
    // links/<code>.txt (the address a short link leads to). Any non-empty Cookie header is a
    // signed-in session of the seed's member.
    static class AlimamaApi
    {
        const int PAGE = 10;
        static readonly object lk = new object();
        static List<string[]> seed;
        static string store;

        class Raw { public string s; public Raw(string s) { this.s = s; } }

        // Answers the request when it is one of the Alimama/Taobao web API's; false leaves it to the other handlers.
        public static bool Handle(HttpListenerContext ctx)
        {
            string path = ctx.Request.Url.AbsolutePath;
            if (!path.StartsWith("/alimama/") && !path.StartsWith("/taobao/")) return false;
            int status = 200;
            string body, location = null, type = "application/json; charset=utf-8";
            try
            {
                lock (lk)
                {
                    Load();
                    Dictionary<string, string> q = Params(ctx.Request);
                    string cookie = ctx.Request.Headers["Cookie"];
                    string bse = ctx.Request.Url.GetLeftPart(UriPartial.Authority);
                    if (path.StartsWith("/alimama/t/"))
                    {
                        string f = Path.Combine(store, "links", Path.GetFileName(path) + ".txt");
                        if (File.Exists(f)) { status = 302; location = File.ReadAllText(f); body = ""; }
                        else { status = 404; body = Ng("短链接不存在"); }
                    }
                    else if (path == "/taobao/coupon/get")
                    {
                        string[] c = Rec("coupon").FirstOrDefault(r => r[1] == Q(q, "sellerId") && r[2] == Q(q, "activityId"));
                        body = c == null ? Ng("优惠券不存在") : Ok(Obj("cut", D(c[3]), "rest", int.Parse(c[4])));
                    }
                    else if (path == "/taobao/item.htm" && Item(Q(q, "id")) != null)
                    {
                        type = "text/html; charset=utf-8";
                        body = "<html><title>" + Item(Q(q, "id"))[3] + "</title></html>";
                    }
                    else if (path.StartsWith("/taobao/")) { status = 404; body = Ng("页面不存在"); }
                    else if (String.IsNullOrEmpty(cookie)) body = Ng("未登录阿里妈妈");
                    else body = Alimama(path.Substring(8), q, cookie, bse, ref status);
                }
            }
            catch (Exception e)
            {
                status = 500;
                body = Ng(e.Message);
            }
            byte[] b = Encoding.UTF8.GetBytes(body);
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = type;
            if (location != null) ctx.Response.AddHeader("Location", location);
            ctx.Response.ContentLength64 = b.Length;
            ctx.Response.OutputStream.Write(b, 0, b.Length);
            ctx.Response.Close();
            return true;
        }

        static string Alimama(string path, Dictionary<string, string> q, string cookie, string bse, ref int status)
        {
            int today = Day(0);
            string pid = "mm_" + Rec("member")[0][1] + "_" + Q(q, "siteId") + "_" + Q(q, "adzoneId");
            string itemHtm = bse + "/taobao/item.htm?id=";
            List<string[]> joined = Joined(cookie);
            switch (path)
            {
                case "/login/check":
                    return Ok(Obj("memberId", Rec("member")[0][1]));
                case "/bridge/list":
                    {
                        List<string[]> evs = Rec("event").Where(r => Day(r[3]) >= today).ToList();
                        int page = Math.Max(1, int.Parse(Q(q, "pageNo", "1")));
                        return Ok(Obj("pageNo", page, "hasNext", evs.Count > page * PAGE,
                            "list", Arr(evs.Skip((page - 1) * PAGE).Take(PAGE).Select(EventObj))));
                    }
                case "/bridge/detail":
                    {
                        string[] ev = Rec("event").FirstOrDefault(r => r[1] == Q(q, "eventId"));
                        return ev == null ? Ng("鹊桥活动不存在") : Ok(EventObj(ev));
                    }
                case "/bridge/items":
                    {
                        string eventId = Q(q, "eventId");
                        if (!Rec("event").Any(r => r[1] == eventId)) return Ng("鹊桥活动不存在");
                        return Ok(Obj("eventId", eventId, "list", Arr(Rec("bitem").Where(r => r[1] == eventId).Select(r =>
                        {
                            string[] it = Item(r[2]);
                            return Obj("eventId", eventId, "itemId", it[1], "itemTitle", it[3], "sellerId", it[2], "picUrl", it[4],
                                "commissionRate", D(r[3]), "auctionPrice", it[5], "discountPrice", D(it[6]),
                                "discountRate", Math.Round(D(it[6]) * 10 / D(it[5]), 1).ToString(CultureInfo.InvariantCulture),
                                "soldQuantity", int.Parse(it[7]), "mall", int.Parse(it[8]), "isSoldOut", 0, "excellence", 0,
                                "clickUrl", itemHtm + it[1] + "&ali_trackid=2:" + Q(q, "pid") + ":" + eventId);
                        }))));
                    }
                case "/bridge/item":
                case "/bridge/prourl":
                    {
                        // The running event (started, not ended) that pays most for the item.
                        string[] best = Rec("bitem").Where(r => r[2] == Q(q, "itemId")).Where(r =>
                        {
                            string[] ev = Rec("event").First(e => e[1] == r[1]);
                            return Day(ev[2]) <= today && Day(ev[3]) >= today;
                        }).OrderByDescending(r => D(r[3])).FirstOrDefault();
                        if (best == null) return Ng("商品没有参加进行中的鹊桥活动");
                        if (path == "/bridge/item") return Ok(Obj("eventId", best[1], "eventRate", D(best[3])));
                        string code = Save(itemHtm + best[2] + "&ali_trackid=2:" + pid + ":" + best[1]);
                        return Ok(Obj("shortUrl", bse + "/alimama/t/" + code, "taoToken", "￥" + code.ToUpper() + "￥"));
                    }
                case "/common/code":
                case "/common/item":
                    {
                        string target;
                        if (path == "/common/code")
                        {
                            target = Q(q, "url");
                            if (target == "") return Ng("链接不能为空");
                            target += (target.Contains("?") ? "&" : "?") + "ali_trackid=2:" + pid;
                        }
                        else
                        {
                            if (Item(Q(q, "itemId")) == null) return Ng("商品不存在");
                            target = itemHtm + Q(q, "itemId") + "&ali_trackid=2:" + pid;
                        }
                        string code = Save(target);
                        return Ok(Obj("clickUrl", target, "shortLinkUrl", bse + "/alimama/t/" + code, "taoToken", "￥" + code.ToUpper() + "￥"));
                    }
                case "/items/search":
                    {
                        string[] it = Item(Q(q, "itemId"));
                        return Ok(Obj("list", Arr(it == null ? new string[0] : new[] { ItemObj(it, it[9]) })));
                    }
                case "/campaign/list":
                    return Ok(Obj("list", Arr(Rec("campaign").Where(c => c[2] == Q(q, "userNumberId") && c[8] == "0")
                        .Select(c => CampaignObj(c, joined.FirstOrDefault(j => j[1] == c[1]))))));
                case "/campaign/item":
                    return Ok(Obj("list", Arr(Rec("citem").Where(r => r[2] == Q(q, "itemId")).Select(r => Obj("CampaignID", r[1], "commissionRate", D(r[3]))))));
                case "/campaign/items":
                    {
                        if (Campaign(q) == null) return Ng("计划不存在");
                        int page = Math.Max(1, int.Parse(Q(q, "pageNo", "1")));
                        return Ok(Obj("list", Arr(Rec("citem").Where(r => r[1] == Q(q, "campaignId")).Skip((page - 1) * PAGE).Take(PAGE)
                            .Select(r => ItemObj(Item(r[2]), r[3])))));
                    }
                case "/campaign/detail":
                    {
                        string[] c = Campaign(q);
                        return c == null ? Ng("计划不存在") : Ok(Obj("campaignName", c[3], "campaignComments", c[9]));
                    }
                case "/campaign/joined":
                    {
                        IEnumerable<string[]> js = joined;
                        if (q.ContainsKey("nick")) js = js.Where(j => Shop(Rec("campaign").First(c => c[1] == j[1])[2])[3] == q["nick"]);
                        if (q.ContainsKey("pageNo")) js = js.Skip((Math.Max(1, int.Parse(q["pageNo"])) - 1) * PAGE).Take(PAGE);
                        return Ok(Obj("list", Arr(js.Select(j => CampaignObj(Rec("campaign").First(c => c[1] == j[1]), j)))));
                    }
                case "/campaign/apply":
                    {
                        q["campaignId"] = Q(q, "campId");
                        string[] c = Campaign(q);
                        if (c == null) return Ng("计划不存在");
                        if (c[4] == "1") return Ng("通用计划无需申请");
                        if (c[7] != "1") return Ng("计划已结束");
                        if (joined.Any(j => j[1] == c[1])) return Ng("已经申请过该计划");
                        if (Q(q, "applyreason") == "") return Ng("申请理由不能为空");
                        string id = (joined.Select(j => int.Parse(j[0])).DefaultIfEmpty(0).Max() + 1).ToString();
                        joined.Add(new[] { id, c[1], c[5] == "1" ? "2" : "1" });
                        SaveJoined(cookie, joined);
                        return Ok(Obj("id", id));
                    }
                case "/campaign/exit":
                    if (joined.RemoveAll(j => j[0] == Q(q, "id")) == 0) return Ng("没有加入该计划");
                    SaveJoined(cookie, joined);
                    return Ok(Obj());
                case "/report/orders":
                    {
                        // Orders created from startTime to endTime (yyyy-MM-dd), the window's downloadAlimama.
                        Func<string[], string> date = o => DateTime.Now.AddDays(int.Parse(o[7])).ToString("yyyy-MM-dd");
                        return Ok(Obj("list", Arr(Rec("order").Where(o => String.CompareOrdinal(date(o), Q(q, "startTime")) >= 0
                            && String.CompareOrdinal(date(o), Q(q, "endTime")) <= 0).Select(o =>
                        {
                            string[] it = Item(o[2]);
                            string time = date(o) + " " + o[8];
                            return Obj("taobaoTradeId", o[1], "auctionId", o[2], "auctionTitle", it[3], "exShopTitle", Shop(it[2])[3], "payStatus", o[4],
                                "auctionNum", o[3], "totalAlipayFeeString", o[5], "feeString", o[6], "discountAndSubsidyToString", "", "tbTradeCreateTime", time,
                                "payPubTime", o[4] == "3" ? time : "", "terminalType", o[9]);
                        }))));
                    }
            }
            status = 404;
            return Ng("接口不存在");
        }

        static string EventObj(string[] r)
        {
            return Obj("eventId", r[1], "startTime", Day(r[2]), "endTime", Day(r[3]), "avgCommission", D(r[4]), "shareRate", D(r[5]));
        }

        static string ItemObj(string[] it, string rate)
        {
            return Obj("itemId", it[1], "itemTitle", it[3], "itemimg", it[4], "zkPrice", it[6], "commissionRatePercent", rate,
                "userNumberId", it[2], "wangwangName", Shop(it[2])[3]);
        }

        static string CampaignObj(string[] c, string[] j)
        {
            return Obj("id", j == null ? "" : j[0], "CampaignID", c[1], "CampaignName", c[3], "CampaignType", c[4], "Properties", c[5],
                "AvgCommission", D(c[6]), "campaignStatus", c[7], "invalideCampaign", false, "CampaignComments", c[9],
                "userNumberId", c[2], "ShopKeeperID", Shop(c[2])[2], "AppStatus", j == null ? "" : j[2]);
        }

        static string[] Item(string id) { return Rec("item").FirstOrDefault(r => r[1] == id); }
        static string[] Shop(string sellerId) { return Rec("shop").First(r => r[1] == sellerId); }

        // The campaign of q's campaignId, when it belongs to the shop keeper q names.
        static string[] Campaign(Dictionary<string, string> q)
        {
            return Rec("campaign").FirstOrDefault(c => c[1] == Q(q, "campaignId") && Shop(c[2])[2] == Q(q, "shopKeeperId"));
        }

        static int Day(string offset) { return Day(int.Parse(offset)); }
        static int Day(int offset) { return int.Parse(DateTime.Now.AddDays(offset).ToString("yyyyMMdd")); }
        static double D(string s) { return double.Parse(s, CultureInfo.InvariantCulture); }
        static string Q(Dictionary<string, string> q, string k, string def = "") { string v; return q.TryGetValue(k, out v) ? v : def; }
        static List<string[]> Rec(string kind) { return seed.Where(r => r[0] == kind).ToList(); }

        static string Md5(string s)
        {
            using (MD5 md5 = MD5.Create())
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(s))).Replace("-", "").ToLower();
        }

        // Keeps the address a short link leads to; the code comes from the address itself.
        static string Save(string target)
        {
            string code = Md5(target).Substring(0, 10);
            Directory.CreateDirectory(Path.Combine(store, "links"));
            File.WriteAllText(Path.Combine(store, "links", code + ".txt"), new Uri(target).AbsoluteUri);
            return code;
        }

        static string JoinedFile(string cookie) { return Path.Combine(store, "joined", Md5(cookie) + ".txt"); }

        static List<string[]> Joined(string cookie)
        {
            string f = JoinedFile(cookie);
            return File.Exists(f) ? File.ReadAllLines(f).Where(l => l != "").Select(l => l.Split('\t')).ToList() : new List<string[]>();
        }

        static void SaveJoined(string cookie, List<string[]> joined)
        {
            Directory.CreateDirectory(Path.Combine(store, "joined"));
            File.WriteAllLines(JoinedFile(cookie), joined.Select(j => String.Join("\t", j)));
        }

        static void Load()
        {
            if (seed != null) return;
            store = Path.Combine(Program.DataDir, "alimama");
            foreach (string start in new[] { AppDomain.CurrentDomain.BaseDirectory, Directory.GetCurrentDirectory() })
                for (DirectoryInfo d = new DirectoryInfo(start); d != null && seed == null; d = d.Parent)
                    foreach (string f in new[] { Path.Combine(d.FullName, "alimama-seed.txt"), Path.Combine(d.FullName, "stubs", "server", "alimama-seed.txt") })
                        if (seed == null && File.Exists(f))
                            seed = File.ReadAllLines(f, Encoding.UTF8).Where(l => l != "" && !l.StartsWith("#")).Select(l => l.Split('\t')).ToList();
            if (seed == null) throw new FileNotFoundException("alimama-seed.txt");
        }

        // Query string and form body, decoded as UTF-8 (Program.Form); a key without '=' keeps "" as its value.
        static Dictionary<string, string> Params(HttpListenerRequest req)
        {
            Upload file;
            System.Collections.Specialized.NameValueCollection f = Program.Form(req, out file);
            Dictionary<string, string> q = new Dictionary<string, string>();
            foreach (string k in f.AllKeys)
            {
                if (k == null) foreach (string bare in f.GetValues(k)) q[bare] = "";
                else q[k] = f.GetValues(k).Last();
            }
            return q;
        }

        static string Ok(string data) { return Obj("ok", true, "msg", "", "data", new Raw(data)); }
        static string Ng(string msg) { return Obj("ok", false, "msg", msg); }
        static Raw Arr(IEnumerable<string> objs) { return new Raw("[" + String.Join(",", objs) + "]"); }

        static string Obj(params object[] kv)
        {
            StringBuilder sb = new StringBuilder("{");
            for (int i = 0; i < kv.Length; i += 2)
            {
                if (i > 0) sb.Append(',');
                object v = kv[i + 1];
                sb.Append(Str((string)kv[i])).Append(':').Append(
                    v is Raw ? ((Raw)v).s : v is bool ? ((bool)v ? "true" : "false") :
                    v is int || v is double ? Convert.ToString(v, CultureInfo.InvariantCulture) : Str(Convert.ToString(v)));
            }
            return sb.Append('}').ToString();
        }

        static string Str(string s)
        {
            StringBuilder sb = new StringBuilder("\"");
            foreach (char c in s)
            {
                if (c == '"' || c == '\\') sb.Append('\\').Append(c);
                else if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
                else sb.Append(c);
            }
            return sb.Append('"').ToString();
        }
    }
}
