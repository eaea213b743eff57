// Stand-in: the item-data sites UploadFollowSend calls (the keyword search and picture host, the favourites and top-500 lists).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace StubServer
{
    /// <summary>
    /// Item data is what the server holds: pictures uploaded as item pictures (topitem/, named
    /// user_itemid_stamp.ext) and the published hot shares (favourites of their publisher,
    /// top list by views).
    /// </summary>
    public static class ItemSites
    {
        public static string Handle(string path, NameValueCollection f)
        {
            if (path.StartsWith("/get_keyword_items/")) return KeywordItems(path);
            if (path == "/ProvideApi/GetCollectionGoods") return Favourites(f["UserName"] ?? "");
            if (path == "/DataApi/GetTop500") return Top500();
            return null;
        }

        // Item picture by item id: the newest uploaded picture of that item.
        static string KeywordItems(string path)
        {
            string[] parts = path.Split('/');
            int k = Array.IndexOf(parts, "keyword");
            string itemid = k > 0 && k + 1 < parts.Length ? parts[k + 1] : "";
            string dir = Program.StorePath("topitem");
            string pic = itemid == "" || !Directory.Exists(dir) ? null : Directory.GetFiles(dir, "*_" + itemid + "_*", SearchOption.AllDirectories)
                .OrderByDescending(p => Path.GetFileName(p).Substring(Path.GetFileName(p).LastIndexOf('_'))).FirstOrDefault();
            if (pic == null) return JsonConvert.SerializeObject(new { code = 0, msg = "数据已获取完毕或获取数据失败" });
            string rel = pic.Substring(Path.GetFullPath(Program.DataDir).TrimEnd('/').Length + 1);
            return JsonConvert.SerializeObject(new { code = 1, msg = "ok", data = new { itemid = itemid, itempic_copy = rel } });
        }

        static double Num(string s)
        {
            double d;
            return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d : 0;
        }

        static string Favourites(string user)
        {
            List<string[]> mine = VendorApi.HotShares().Where(h => h[2] == user && h[2] != "").ToList();
            if (mine.Count == 0) return "用户暂时没有收藏";
            return JsonConvert.SerializeObject(mine.Select(h => new
            {
                CreateDateTime = h[0],
                MarketImage = h[8],
                GoodsName = h[4],
                LastPrice = (Num(h[6]) - Num(h[5])).ToString(CultureInfo.InvariantCulture),
                ActMoney = Num(h[5]).ToString(CultureInfo.InvariantCulture),
                ActLink = "https://uland.taobao.com/quan/detail?itemId=" + h[3],
                GoodsLink = "https://item.taobao.com/item.htm?id=" + h[3],
                TjRemark = "佣金" + h[7] + "%",
                GoodId = h[3]
            }));
        }

        // The most viewed hot shares that have a picture.
        static string Top500()
        {
            List<string[]> top = VendorApi.HotShares().Where(h => h[8] != "").OrderByDescending(h => int.Parse(h[10])).ThenByDescending(h => h[0]).Take(500).ToList();
            if (top.Count == 0) return JsonConvert.SerializeObject(new { error = 1, msg = "暂无数据" });
            return JsonConvert.SerializeObject(new
            {
                error = 0,
                total_num = top.Count,
                data = top.Select(h => new
                {
                    GoodsName = h[4],
                    GoodsLink = "https://item.taobao.com/item.htm?id=" + h[3],
                    ActLink = "https://uland.taobao.com/quan/detail?itemId=" + h[3],
                    GoodsPrice = h[6],
                    LastPrice = (Num(h[6]) - Num(h[5])).ToString(CultureInfo.InvariantCulture),
                    TjRemark = "佣金" + h[7] + "%",
                    ImgUrl = h[8]
                })
            });
        }
    }
}
