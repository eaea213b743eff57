/*
 * Turns an item link into a promotion link and, where asked, a share token ("taokouling"),
 * choosing between the item's general bridge-event commission and the seller's directed campaigns.
 * itemUrlTrans calls getItemCmsPlan, which rebuilds the shared fields cmpList and hiCmsList, fills
 * the hotShare* item fields, and joins or exits campaigns as a side effect; so hiCmsList is only
 * valid after that call. Share tokens come from a remote API in getTaokouling. The rest are form
 * handlers and background loops: one checks the affiliate login once a minute, and one watches
 * userAgent flags to download, compress and upload order data.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Web;
using System.Windows.Forms;
using System.Net;
using mshtml;
using common;
using System.Collections;
using Microsoft.Win32;
using System.Data.SQLite;
using MySql.Data.MySqlClient;
using ThoughtWorks.QRCode.Codec;


namespace 鹊桥采集 {
    public partial class AliBridgeSmpForm : Form {

        /// <summary>
        /// Returns the promotion URL (and token in wxMode) for newUrl, or null when any step gives
        /// up or throws. It sets itemDxCms, hotShareCmsrate and hasInAudit along the way, so
        /// callers can see which route was taken.
        /// </summary>
        private ItemProUrl itemUrlTrans(String newUrl, bool isHiCms, String aliCookie) {
            try {
                itemDxCms = false;
                String itemId = getItemId(newUrl);
                // Both fields get the parsed item id before any network call, so they are set even
                // when this method later returns null.
                hotShareItemId = itemId;
                urlchgItemid = itemId;
                ItemProUrl itemProUrl = new ItemProUrl();
                //根据宝贝ID获取计划
                float cms = 0;
                // The general-event commission is discounted by 5% before it is compared. For
                // example, an eventRate of 20 gives cms 19.0, which then has to beat the best
                // directed rate.
                ItemAliBridge aliItems = AlimamaSvc.getSchItemAliBridge(aliCookie, itemId, out errMsg);
                if (aliItems != null) {
                    cms = (float)(aliItems.eventRate * 0.95);
                    //查询公司渠道推销和无线推广
                    if (wxMode) {
                        // wxMode uses the wx adzone and site and keeps the returned token in two
                        // places: on the result and in promotTaokouLing. The other branch uses the
                        // cm ids and keeps only the short URL.
                        BridgeProUrl bridgeProUrl = AlimamaSvc.getItemBridgeProUrl(aliCookie, itemId, wxAdzoneId, wxSiteId, out errMsg);
                        if (bridgeProUrl != null) {
                            itemProUrl.proUrl = bridgeProUrl.shortUrl;
                            itemProUrl.taokouling = bridgeProUrl.taoToken;
                            promotTaokouLing = bridgeProUrl.taoToken;
                        }
                    } else {
                        BridgeProUrl bridgeProUrl = AlimamaSvc.getItemBridgeProUrl(aliCookie, itemId, cmAdzoneId, cmSiteId, out errMsg);
                        if (bridgeProUrl != null) {
                            itemProUrl.proUrl = bridgeProUrl.shortUrl;
                        }
                    }
                }
                //根据宝贝ID获取计划,定向计划
                ArrayList cmsPlanList = getItemCmsPlan(itemId, isHiCms);
                // A null list means getItemCmsPlan threw. An empty list leaves campCms at 0, so
                // any positive cms takes the general route.
                if (cmsPlanList == null) return null;
                float campCms = 0;
                int appStatus = 0;//1.已推广，2.已申请，3.未申请，4.未申请没有计划
                CampaignBean theMaxCms = null;
                // The list comes back sorted by rate, highest first. Each pass overwrites
                // theMaxCms and campCms before it checks the status, so the loop stops on the
                // first entry whose status is "2", "1", empty or "5". If no entry matches, the
                // last entry examined is used.
                foreach (CampaignBean cmp in cmsPlanList) {
                    theMaxCms = cmp;
                    campCms = (float)cmp.commissionRate;
                    if (cmp.AppStatus.Equals("2")) {
                        appStatus = 1;
                        break;
                    } else if (cmp.AppStatus.Equals("1")) {
                        appStatus = 2;
                        break;
                    } else if (String.IsNullOrEmpty(cmp.AppStatus) || "".Equals(cmp.AppStatus) || cmp.AppStatus.Equals("5")) {
                        if (cmp.Properties.Equals("1")) {
                            appStatus = 3;
                        } else {
                            appStatus = 4;
                        }
                        break;
                    } else if (cmp.AppStatus.Equals("3") || cmp.AppStatus.Equals("4")) {
                        continue;
                    }
                }
                // On a tie the directed plan wins, because the test is strictly greater. For
                // example, cms 19 against campCms 19 goes to the else branch.
                if (cms > campCms) {//通用计划(鹊桥活动)佣金比例高,生成淘宝客推广网址
                    itemDxCms = false;
                    message("产品【" + itemId + "】鹊桥活动最高佣金【" + cms + "%】定向计划最高佣金【" + campCms + "%】，走鹊桥活动!");
                    hotShareCmsrate = cms;
                    // URLs over 50 characters are shortened only when the checkbox is ticked.
                    // getShortUrl reports failure with the literal "error".
                    if (itemProUrl.proUrl.Length > 50 && checkBoxShortUrl.Checked) {
                        // There are three attempts, 500 ms apart. Returning inside the loop skips
                        // the failure message. After the third failure nothing is sent, so the
                        // method returns null.
                        for (int i = 0; i < 3; i++) {
                            newUrl = getShortUrl(itemProUrl.proUrl);
                            if (!"error".Equals(newUrl)) {
                                itemProUrl.proUrl = newUrl;
                                return itemProUrl;
                            }
                            Thread.Sleep(500);
                        }
                        message("短链接转换出错重试【3】次失败，不发送！");
                        return null;
                    } else {
                        return itemProUrl;
                    }
                } else {
                    itemDxCms = true;
                    message("产品【" + itemId + "】鹊桥活动最高佣金【" + cms + "%】定向计划最高佣金【" + campCms + "%】，走定向计划!");
                    hotShareCmsrate = campCms;
                    // An application is sent when the plan is unapplied (status 3) and its
                    // CampaignType is not "1", or when it is case 4. Without a saved reason the
                    // method stops here, before any API call.
                    if ((appStatus == 3 && !theMaxCms.CampaignType.Equals("1")) || appStatus == 4) {
                        if (String.IsNullOrEmpty(appCmsReson)) {
                            message("没有申请理由！在【软件设置】页面【申请高佣金理由】栏填上申请高佣金理由，点【保存】。");
                            return null;
                        } else {
                            bool succ = AlimamaSvc.applySingleCampaign(theMaxCms.CampaignID, theMaxCms.ShopKeeperID, appCmsResonPreFix, appCmsReson, aliCookie, out errMsg);
                            // An error text that contains the explicit failure marker ends the
                            // attempt at once. Only texts that contain the generic error word go
                            // into the retry loop below.
                            if (!succ && errMsg.Contains("申请高佣金计划【失败】")) {
                                message(errMsg);
                                return null;
                            }
                            // t counts retries, 2 seconds apart. The method returns null once t
                            // passes 3, which is after the fourth retry.
                            int t = 0;
                            //没申请成功重试三次
                            while (!succ && errMsg.Contains("出错")) {
                                t++;
                                message("阿里妈妈抽风，申请定向计划失败，等待2秒重试！");
                                Thread.Sleep(2000);
                                succ = AlimamaSvc.applySingleCampaign(theMaxCms.CampaignID, theMaxCms.ShopKeeperID, appCmsResonPreFix, appCmsReson, aliCookie, out errMsg);
                                if (t > 3) {
                                    message("重试3次失败，跳过！" + errMsg);
                                    return null;
                                }
                            }
                        }
                    }
                    // Cases 2 and 4 mean approval is still pending, so hasInAudit is set. Until
                    // approval, commission is earned at the general rate.
                    if (appStatus == 2 || appStatus == 4) {
                        message("自动申请定向佣金计划【" + theMaxCms.CampaignName + "(" + theMaxCms.CampaignID + ")，佣金比例(" + theMaxCms.commissionRate + "%)】，审核通过前将按【通用计划】佣金计算！");
                        hasInAudit = true;
                    } else {
                        message("自动申请定向佣金计划【" + theMaxCms.CampaignName + "(" + theMaxCms.CampaignID + ")，佣金比例(" + theMaxCms.commissionRate + "%)】,审核通过！");
                    }
                    int m = 0;
                    if (wxMode) {
                        newUrl = AlimamaSvc.getItemShortTKLnk(AlimamaSvc.getItemTkJson(itemId, wxAdzoneId, wxSiteId, aliCookie));
                    } else {
                        newUrl = AlimamaSvc.getItemShortTKLnk(AlimamaSvc.getItemTkJson(itemId, cmAdzoneId, cmSiteId, aliCookie));
                    }
                    //获取不到推广链接，重试三次
                    while (newUrl == null || newUrl.Equals("")) {
                        m++;
                        message("阿里妈妈抽风，获取不到推广链接，等待2秒重试！");
                        Thread.Sleep(2000);
                        if (wxMode) {
                            newUrl = AlimamaSvc.getItemShortTKLnk(AlimamaSvc.getItemTkJson(itemId, wxAdzoneId, wxSiteId, aliCookie));
                        } else {
                            newUrl = AlimamaSvc.getItemShortTKLnk(AlimamaSvc.getItemTkJson(itemId, cmAdzoneId, cmSiteId, aliCookie));
                        }
                        if (m > 3) {
                            message("重试3次失败，跳过！");
                            break;
                        }
                    }
                    itemProUrl.proUrl = newUrl;
                    if (wxMode) {
                        // In wxMode the token is made from the new directed link through
                        // getTaokouling. It goes into both promotTaokouLing and the result.
                        promotTaokouLing = getTaokouling(newUrl);
                        itemProUrl.taokouling = promotTaokouLing;
                    }
                    //申请最高佣金计划
                    if (!isHiCms) {
                        // hiCmsList is sorted by rate, highest first. Walking it stops at the
                        // first plan that does not beat campCms, because no later plan can.
                        foreach (CampaignBean campaignBean in hiCmsList) {
                            //当前计划佣金最高
                            if (campaignBean.commissionRate > campCms) {
                                // Status "3" plans are skipped. Status "1" means one is already
                                // pending, so nothing more is applied for.
                                if ("3".Equals(campaignBean.AppStatus)) {
                                    continue;
                                } else if ("1".Equals(campaignBean.AppStatus)) {
                                    message("已经同时申请【需要审核】的最高佣金计划，计划名称：【" + campaignBean.CampaignName + "】，佣金比例：【" + campaignBean.commissionRate + "%】");
                                    break;
                                } else {
                                    // Applying stops at the first success. An explicit failure
                                    // moves on to the next plan. Any other failure also falls
                                    // through to the next plan.
                                    bool succ = AlimamaSvc.applySingleCampaign(campaignBean.CampaignID, campaignBean.ShopKeeperID, appCmsResonPreFix, appCmsReson, aliCookie, out errMsg);
                                    if (succ) {
                                        message("先申请【不要审核】的最高佣金计划，再申请【需要审核】的最高佣金计划，万一过了呢。佣金比例：【" + campaignBean.commissionRate + "%】" + errMsg);
                                        break;
                                    } else if (!succ && errMsg.Contains("申请高佣金计划【失败】")) {
                                        message(errMsg);
                                        continue;
                                    }
                                }
                            } else {
                                break;
                            }
                        }
                    }
                    return itemProUrl;
                }
            } catch (Exception e) {
                // Every exception in the routing is reported with the input URL and turned into a
                // null result.
                message("[itemUrlTrans]出错！需要转换的链接：【" + newUrl + "】，" + e.ToString());
                return null;
            }
        }




        /// <summary>
        /// Returns "" for empty input, null when the API answers "ng" or anything throws, and
        /// otherwise the "taokouling" entry from the parsed reply.
        /// </summary>
        public String getTaokouling(String url) {
            try {
                if (String.IsNullOrEmpty(url)) {
                    return "";
                }
                // Links outside the two shop domains are first passed through
                // TaobaoSvc.GetHttpURL. The domain checks and parsing below then run on its
                // result.
                if (!url.Contains("taobao.com") && !url.Contains("tmall.com")) {
                    url = TaobaoSvc.GetHttpURL(url, url);
                }
                url = HttpUtility.UrlDecode(url);
                String postdata = "";
                if (url.Contains("uland.taobao.com/quan")) {
                    // Both snake_case and camelCase parameter spellings are rewritten to
                    // camelCase, so one pair of extractions handles either form. Each value is
                    // read up to the next "&".
                    String unifiedUrl = url.Replace("seller_id=", "sellerId=").Replace("activity_id=", "activityId=");
                    String sellerId = Tools.getJsonValue(unifiedUrl, 0, "sellerId=", "&");
                    String activityId = Tools.getJsonValue(unifiedUrl, 0, "activityId=", "&");
                    postdata = "user={user}&type=coupon&coupontype={coupontype}&seller_id={seller_id}&activity_id={activity_id}";
                    postdata = postdata.Replace("{user}", userAgent.user).Replace("{coupontype}", "0").Replace("{seller_id}", sellerId).Replace("{activity_id}", activityId);
                } else {
                    postdata = "user={user}&type=url&url={url}";
                    postdata = postdata.Replace("{user}", userAgent.user).Replace("{url}", HttpUtility.UrlEncode(url));
                }
                // The reply is parsed into a Hashtable. A result of "ng" carries an errmsg entry,
                // which is logged together with the decoded URL.
                String rstStr = postToSvc(httpSvc, TAOKOULING_API, postdata);
                Hashtable rsttbl = parseAPIRstToTbl(rstStr);
                if ("ng".Equals(rsttbl["result"])) {
                    message("生成淘口令失败：" + (String)rsttbl["errmsg"] + ",原网址：" + url);
                    return null;
                }
                return (String)rsttbl["taokouling"];
            } catch (Exception e) {
                message("[getTaokouling]出错！原网址：【" + url + "】" + e.ToString());
                return null;
            }
        }

        /// <summary>
        /// Same request as the url branch of getTaokouling, with no coupon branch and no empty
        /// check. A null url throws at Contains and ends up in the catch as null.
        /// </summary>
        public String getUrlTaokouling(String url) {
            try {
                if (!url.Contains("taobao.com") && !url.Contains("tmall.com")) {
                    url = TaobaoSvc.GetHttpURL(url, url);
                }
                url = HttpUtility.UrlDecode(url);
                String postdata = "user={user}&type=url&url={url}";
                postdata = postdata.Replace("{user}", userAgent.user).Replace("{url}", HttpUtility.UrlEncode(url));
                String rstStr = postToSvc(httpSvc, TAOKOULING_API, postdata);
                Hashtable rsttbl = parseAPIRstToTbl(rstStr);
                if ("ng".Equals(rsttbl["result"])) {
                    message("生成淘口令失败：" + (String)rsttbl["errmsg"] + ",原网址：" + url);
                    return null;
                }
                return (String)rsttbl["taokouling"];
            } catch (Exception e) {
                message("[getTaokouling]出错！原网址：【" + url + "】" + e.ToString());
                return null;
            }
        }

        /// <summary>
        /// Builds the seller's directed-plan list for the item with item-specific rates. It stores
        /// the list in cmpList and returns it. When isHiCms is false, plans with Properties "3"
        /// that are not yet promoted go into hiCmsList instead. Returns an empty list when the item
        /// search finds nothing, and null on any exception.
        /// </summary>
        private ArrayList getItemCmsPlan(String itemId, bool isHiCms) {
            try {
                // hiCmsList is reset on every call, so itemUrlTrans always walks the candidates
                // for the current item only.
                hiCmsList = new ArrayList();
                ArrayList schList = AlimamaSvc.schNewAlimamaByItemId(itemId, aliCookie, out errMsg);
                if (schList.Count == 0) {
                    return new ArrayList();
                }
                ItemInfoSchAlimama itemInfo = (ItemInfoSchAlimama)schList[0];
                // Only the first search hit is used. Newlines, tabs and the characters & = ' are
                // stripped from the title before it is stored.
                hotShareTitle = itemInfo.itemTitle.Replace("\n", "").Replace("\t", "").Replace("&", "").Replace("=", "").Replace("'", "");
                hotSharePic = itemInfo.itemimg + "_350x350.jpg";
                // float.Parse throws on a non-numeric price, which ends the whole method in the
                // catch with a null result.
                hotSharePrice = float.Parse(itemInfo.zkPrice);
                cmpList = AlimamaSvc.getCampaignList(itemInfo.userNumberId, aliCookie, out errMsg);
                ArrayList itemCmpList = AlimamaSvc.getItemCampaign(aliCookie, itemId, out errMsg);
                // A null item-campaign list is requested once more only when the error came from a
                // WebException. After that, or for any other error, an empty list is used so the
                // merge below still runs.
                if (itemCmpList == null) {
                    if (errMsg.Contains("System.Net.WebException")) {
                        itemCmpList = AlimamaSvc.getItemCampaign(aliCookie, itemId, out errMsg);
                        if (itemCmpList == null) {
                            message("只是为了修复搜定向计划问题才显示的，不影响使用，把这个内容拷贝发给:123456789," + errMsg);
                            itemCmpList = new ArrayList();
                        }
                    } else {
                        message("只是为了修复搜定向计划问题才显示的，不影响使用，把这个内容拷贝发给:123456789," + errMsg);
                        itemCmpList = new ArrayList();
                    }
                }
                // Each seller plan takes the rate of the item campaign with the same CampaignID.
                // Plans still at zero or below have their rate computed by getActCms, using
                // totalPageNum.
                foreach (CampaignBean cmp in cmpList) {
                    foreach (ItemCampaign itemCmp in itemCmpList) {
                        if (itemCmp.CampaignID.Equals(cmp.CampaignID)) {
                            cmp.commissionRate = itemCmp.commissionRate;
                            break;
                        }
                    }
                    if (cmp.commissionRate <= 0) {
                        cmp.commissionRate = getActCms(itemId, cmp, itemInfo.commissionRatePercent, totalPageNum);
                    }
                }
                // Removing at i shifts the next element into slot i. The i-- makes sure that
                // element is still checked.
                if (!isHiCms) {
                    for (int i = 0; i < cmpList.Count; i++) {
                        CampaignBean cmp = (CampaignBean)cmpList[i];
                        if ("3".Equals(cmp.Properties) && !"2".Equals(cmp.AppStatus)) {
                            hiCmsList.Add(cmpList[i]);
                            cmpList.RemoveAt(i);
                            i--;
                        }
                    }
                }
                ArrayList joinedList = AlimamaSvc.getJoinedCampaignsList(itemInfo.wangwangName, aliCookie, out errMsg);
                foreach (CampaignBean joined in joinedList) {
                    // A plan that is invalid or not in status "1" is priced with a page count of
                    // 10. It is exited if a plan named as the general plan pays more and its
                    // AppStatus is "1", "2" or "4". The inner loop stops after that first exit
                    // attempt.
                    if (joined.invalideCampaign || !"1".Equals(joined.campaignStatus)) {
                        if (cmpList.Count >= 1) {
                            joined.commissionRate = getActCms(itemId, joined, itemInfo.commissionRatePercent, 10);
                            foreach (CampaignBean cmp in cmpList) {
                                if ("通用计划".Equals(cmp.CampaignName) && cmp.commissionRate > joined.commissionRate) {
                                    if ("1".Equals(joined.AppStatus) || "2".Equals(joined.AppStatus) || "4".Equals(joined.AppStatus)) {
                                        AlimamaSvc.exitCampaign(joined.id, aliCookie, out errMsg);
                                        if (errMsg.Contains("退出高佣金计划【失败】")) {
                                            message(errMsg);
                                        } else {
                                            message("【" + joined.CampaignName + "】佣金【" + joined.commissionRate + "】比【通用计划】佣金【" + cmp.commissionRate + "】低，自动退出！");
                                        }
                                        break;
                                    }
                                }
                            }
                        }
                    } else {
                        bool exist = existInCmpList(joined.CampaignID, cmpList);
                        if (!exist) exist = existInCmpList(joined.CampaignID, hiCmsList);
                        if (!exist) {
                            joined.CampaignType = "3";
                            joined.commissionRate = getActCms(itemId, joined, itemInfo.commissionRatePercent, totalPageNum);
                            if (!isHiCms && !joined.AppStatus.Equals("2")) {
                                hiCmsList.Add(joined);
                            } else {
                                cmpList.Add(joined);
                            }
                            // The plan is reported to the server as a hidden plan. A failed report
                            // is ignored so the listing can continue.
                            try {
                                String hideData = joined.ShopKeeperID + "_" + joined.userNumberId + "_" + joined.CampaignID;
                                postAppHighCms(httpService, ON_SCH_API, "user=" + userAgent.user + "&type=uphide&data=" + hideData);
                            } catch {
                            }
                        }
                    }
                }
                // The server answers "noplan" or dash-separated entries of the form
                // shopKeeperId_userNumberId_campaignId. For example, "a_b_c-d_e_f" gives two
                // plans. An entry with fewer than three parts throws IndexOutOfRange and ends the
                // method with null.
                String hideRst = postAppHighCms(httpService, ON_SCH_API, "user=" + userAgent.user + "&type=dlhide&usernumberid=" + itemInfo.userNumberId);
                if (!"noplan".Equals(hideRst)) {
                    String[] hidePlans = hideRst.Split('-');
                    foreach (String hidePlan in hidePlans) {
                        String[] planParts = hidePlan.Split('_');
                        String shopKeeperId = planParts[0];
                        String userNumberId = planParts[1];
                        String campaignId = planParts[2];
                        bool exist = existInCmpList(campaignId, cmpList);
                        if (!exist) exist = existInCmpList(campaignId, hiCmsList);
                        if (!exist) {
                            CampaignBean hideCmp = new CampaignBean();
                            hideCmp.ShopKeeperID = shopKeeperId;
                            hideCmp.userNumberId = userNumberId;
                            hideCmp.CampaignID = campaignId;
                            hideCmp.CampaignType = "3";
                            // Server-listed plans that are missing from both lists are filled in
                            // with their name and comments from the plan detail. Their AppStatus
                            // is left unset.
                            AlimamaPlanDetail planDetail = AlimamaSvc.getCampainPlan(aliCookie, campaignId, shopKeeperId, out errMsg);
                            hideCmp.CampaignName = planDetail.campaignName;
                            hideCmp.CampaignComments = planDetail.campaignComments;
                            hideCmp.commissionRate = getActCms(itemId, hideCmp, itemInfo.commissionRatePercent, totalPageNum);
                            // Unlike joined plans, these are sorted only by isHiCms: into cmpList
                            // when it is true, otherwise into hiCmsList.
                            if (isHiCms) {
                                cmpList.Add(hideCmp);
                            } else {
                                hiCmsList.Add(hideCmp);
                            }
                        }
                    }
                }
                //按佣金从高到低排序
                for (int i = 0; i < cmpList.Count - 1; i++) {
                    // This is an exchange sort, highest rate first. On a tie, an entry later in
                    // the list that is promoted ("2") or has Properties "1" moves ahead. For
                    // example, rates [5, 8, 8 with status 2] become [8 with status 2, 8, 5], so
                    // itemUrlTrans prefers the promoted plan among equals.
                    for (int j = i; j < cmpList.Count; j++) {
                        CampaignBean first = (CampaignBean)cmpList[i];
                        CampaignBean second = (CampaignBean)cmpList[j];
                        if (first.commissionRate < second.commissionRate || first.commissionRate == second.commissionRate && ("2".Equals(second.AppStatus) || "1".Equals(second.Properties))) {
                            CampaignBean tmp = (CampaignBean)cmpList[i];
                            cmpList[i] = cmpList[j];
                            cmpList[j] = tmp;
                        }
                    }
                }
                // hiCmsList is sorted by rate alone, so ties keep no particular preference.
                for (int i = 0; i < hiCmsList.Count - 1; i++) {
                    for (int j = i; j < hiCmsList.Count; j++) {
                        CampaignBean first = (CampaignBean)hiCmsList[i];
                        CampaignBean second = (CampaignBean)hiCmsList[j];
                        if (first.commissionRate < second.commissionRate) {
                            CampaignBean tmp = (CampaignBean)hiCmsList[i];
                            hiCmsList[i] = hiCmsList[j];
                            hiCmsList[j] = tmp;
                        }
                    }
                }
                // When the general plan pays more than a joined or pending plan (status "1", "2"
                // or "4"), that plan is exited. Only the first such plan is exited per call,
                // because of the break.
                if (cmpList.Count > 1) {
                    CampaignBean generalCmp = null;
                    foreach (CampaignBean cmp in cmpList) {
                        if ("通用计划".Equals(cmp.CampaignName)) {
                            generalCmp = cmp;
                            break;
                        }
                    }
                    foreach (CampaignBean cmp in cmpList) {
                        if (!"通用计划".Equals(cmp.CampaignName) && generalCmp != null && generalCmp.commissionRate > cmp.commissionRate && ("1".Equals(cmp.AppStatus) || "2".Equals(cmp.AppStatus) || "4".Equals(cmp.AppStatus))) {
                            AlimamaSvc.exitCampaign(cmp.id, aliCookie, out errMsg);
                            if (errMsg.Contains("退出高佣金计划【失败】")) {
                                message(errMsg);
                            } else {
                                message("【" + cmp.CampaignName + "】佣金【" + cmp.commissionRate + "】比【通用计划】佣金【" + generalCmp.commissionRate + "】低，自动退出！");
                            }
                            break;
                        }
                    }
                }
                // The exit step can leave the exited plan in cmpList, and itemUrlTrans still reads
                // its rate and status from this list.
                return cmpList;
            } catch (Exception e) {
                message("[changeUrlCmsPlan]出错！" + e.ToString());
                return null;
            }
        }

        /// <summary>
        /// Linear search by CampaignID. campaignid must not be null, because Equals is called on
        /// it.
        /// </summary>
        public bool existInCmpList(String campaignid, ArrayList list) {
            foreach (CampaignBean cmp in list) {
                if (campaignid.Equals(cmp.CampaignID)) {
                    return true;
                }
            }
            return false;
        }

        private void PasteUrlTransContent_Click(Object sender, EventArgs e) {
            try {
                // The browser control is focused before the simulated Ctrl+V, so the clipboard
                // lands in its editor and not in whatever had focus.
                webBrowserConvert.Select();
                MockInput.MultiKey_Ctrl_V();
                message("粘贴图文成功！");
            } catch (Exception err) {
                message("[PasteUrlTransContent_Click]出错：" + err.ToString());
            }
        }

        private void ClearUrlTransContent_Click(Object sender, EventArgs e) {
            try {
                // The page is cleared through the MSHTML DOM by emptying the body's innerHTML.
                // This throws, and is logged, if no document is loaded.
                IHTMLDocument2 doc = (IHTMLDocument2)webBrowserConvert.Document.DomDocument;
                doc.body.innerHTML = "";
                message("清空成功！");
            } catch (Exception err) {
                message("[ClearUrlTransContent_Click]出错：" + err.ToString());
            }
        }


        private void checkBoxFollowSend_CheckedChanged(Object sender, EventArgs e) {
            if (checkBoxFollowSend.Checked) {
                if (!checkUserVip(1)) {
                    MessageBox.Show("没有开通VIP权限，不能使用主帐号跟发模式！");
                    checkBoxFollowSend.Checked = false;
                    return;
                }
            }
        }

        /// <summary>
        /// Shakes the window 20 times by 10 px, with 30 ms between steps, on the calling thread.
        /// This blocks it for about 600 ms, and then the original position is restored.
        /// </summary>
        private void Play() {
            int l = this.Left;
            int t = this.Top;
            for (int i = 0; i < 20; i++) {
                if (i % 2 == 0) {
                    this.Left += 10;
                } else {
                    this.Left -= 10;
                }
                if (i % 2 == 0) {
                    this.Top += 10;
                } else {
                    this.Top -= 10;
                }
                System.Threading.Thread.Sleep(30);
            }
            this.Left = l;
            this.Top = t;
        }

        public bool checkQQPlusFileExist() {
            try {
                String qqpath = textBoxQQPlusPath.Text;
                // The path must exist and end with one of the two executable names. Otherwise
                // false is returned without any download.
                if (!File.Exists(qqpath) || !(qqpath.EndsWith("QQPlus.exe") || qqpath.EndsWith("Coco.exe"))) {
                    return false;
                }
                // The two database files are expected in a config folder next to the executable,
                // whose folder is taken up to the last backslash.
                String qqgpbot = qqpath.Substring(0, qqpath.LastIndexOf("\\")) + "\\config\\QQ群智能机器人.mdb";
                String qqcpmdb = qqpath.Substring(0, qqpath.LastIndexOf("\\")) + "\\config\\积分兑换.mdb";
                // A missing database is downloaded from the update host. Any download failure
                // gives false, and true means both files are present.
                if (!File.Exists(qqgpbot)) {
                    try {
                        webClient.DownloadFile("http://" + CUtil.QY_SEVER_HOST + "/update/QQ群智能机器人.mdb", qqgpbot);
                    } catch {
                        return false;
                    }
                }
                if (!File.Exists(qqcpmdb)) {
                    try {
                        webClient.DownloadFile("http://" + CUtil.QY_SEVER_HOST + "/update/积分兑换.mdb", qqcpmdb);
                    } catch {
                        return false;
                    }
                }
                return true;
            } catch (Exception ex) {
                message("[checkQQPlusFileExist]" + ex.ToString());
                return false;
            }

        }

        private void button1_Click(object sender, EventArgs e)
        {
            // Opens the hot-share view with no preselected item.
            showClickHotShareNew(null);
        }

        /// <summary>
        /// Downloads the previous day's hot items into dlList, then calls downloadHotShare for each
        /// one, 100 ms apart.
        /// </summary>
        public void dlHot()
        {
            dlList = new ArrayList();
            String dlrst = httpService.postHotShare(hotShare_Url, "softwarename=alibridge&type=downlastdayhot&hottype=1&user=" + userAgent.user + "&loginid=" + userAgent.loginid);
            // Records are separated by ";" and each field is read as "name:value," text. A record
            // without numeric hottype or hot throws in Int32.Parse, and this method does not catch
            // that.
            String[] hotStrs = dlrst.Split(';');
            foreach (String hotStr in hotStrs)
            {
                HotShare hs = new HotShare();
                hs.hid = Tools.getJsonValue(hotStr, 0, "hid:", ",");
                hs.hottype = Int32.Parse(Tools.getJsonValue(hotStr, 0, "hottype:", ","));
                hs.itemid = Tools.getJsonValue(hotStr, 0, "itemid:", ",");
                hs.title = Tools.getJsonValue(hotStr, 0, "title:", ",");
                hs.price = Tools.getJsonValue(hotStr, 0, "price:", ",");
                hs.cmsRate = Tools.getJsonValue(hotStr, 0, "cmsRate:", ",");
                hs.hot = Int32.Parse(Tools.getJsonValue(hotStr, 0, "hot:", ","));
                dlList.Add(hs);
            }
            message("共有【" + dlList.Count + "】条数据！开始下载");
            for (int i = 0; i < dlList.Count; i++)
            {
                HotShare hs = (HotShare)dlList[i];
                downloadHotShare(hs);
                Thread.Sleep(100);
                // i is zero-based, so the first message reads 0/N.
                message("正在下载第【" + i + "/" + dlList.Count + "】条！");
            }
        }



        /// <summary>
        /// Sends a GET for a fixed coupon page with browser-like headers and the current aliCookie.
        /// The body is read as UTF-8 into rst.
        /// </summary>
        private void getTaokouling1() {
            String url = "https://uland.taobao.com/quan/edetail?activityId=e121e18f2dbc4f9aab529c8b1a15457c&pid=YOUR_PID&itemId=524861807377&src=njrt_qytk&dx=1";
            System.Net.WebClient client = new WebClient();

            client.Headers.Add("Accept", "application/json, text/javascript, */*; q=0.01");
            client.Headers.Add("X-Requested-With", "XMLHttpRequest");
            client.Headers.Add("User-Agent", "Mozilla/5.0 (Windows NT 6.1; WOW64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/31.0.1650.63 Safari/537.36");
            client.Headers.Add("Content-Type", "application/x-www-form-urlencoded; charset=UTF-8");
            client.Headers.Add("Referer", "http://pub.alimama.com/myunion.htm");
            client.Headers.Add("Accept-Encoding", "gzip,deflate,sdch");
            client.Headers.Add("Accept-Language", "zh-CN,zh;q=0.8");
            client.Headers.Add("Cookie", aliCookie);

            String rst = "";
            byte[] buffer = client.DownloadData(url);
            String contentEncoding = client.ResponseHeaders["Content-Encoding"];
            // gzip bodies are unpacked by CharTool.parseHtmlGzip. Any other Content-Encoding,
            // including none, is decoded directly.
            if ("gzip".Equals(contentEncoding)) {
                rst = CharTool.parseHtmlGzip(buffer, Encoding.UTF8);
            }else {
                rst = Encoding.UTF8.GetString(buffer);
            }
        }

        private void checkBoxCouponItem_CheckedChanged(object sender, EventArgs e)
        {
            // The rules notice is shown only for a user check. While initCheckBoxCouponItemCheck
            // is set, setting the box from code stays silent.
            if (checkBoxCouponItem.Checked && !initCheckBoxCouponItemCheck) {
                message("规则声明：上传至该页面的商品与优惠券信息，会被阿里妈妈官方收录并给其他推广者使用。上传者上传此类信息的，表明上传者已与商家达成一致，即商家同意官方收录且给其他推广者使用。如商家不同意，请上传者不要上传，如否导致的纠纷由上传者解决并承担责任。");
            }
        }

        private void buttonSetMainAcc_Click(object sender, EventArgs e) {
            try {
                // The config is saved before the request, so the typed main account is stored even
                // if the server rejects it.
                saveConfig();
                String rst = postToSvc(httpService, ODR_API, "softwarename=alibridge&type=setmainacc&user=" + userAgent.user + "&puser=" + textBoxOrderMainAcc.Text.Trim());
                // Success is detected by the substring "result=ok" anywhere in the reply.
                // Otherwise the raw reply is logged.
                if (rst.Contains("result=ok")) {
                    message("设定主账号成功！");
                } else {
                    message("设定主账号失败！" + rst);
                }
            } catch (Exception err) {
                message("[buttonSetMainAcc_Click]出错！" + err.ToString());
            }
        }
        private void buttonCoSubOrder_Click(object sender, EventArgs e) {
            try {
                // The button is disabled before the worker starts. coSubOrder enables it again
                // after any reply or an exception.
                EnableOdrLinkBtn(false);
                // The config is saved on the UI thread before the worker starts, so coSubOrder
                // runs with the saved settings.
                saveConfig();
                Thread t = new Thread(coSubOrder);
                t.Start();
            } catch (Exception err) {
                EnableOdrLinkBtn(true);
                message("[buttonCoSubOrder_Click]出错！" + err.ToString());
            }
        }

        /// <summary>
        /// Runs on the worker thread started by buttonCoSubOrder_Click. Every outcome re-enables
        /// the button.
        /// </summary>
        private void coSubOrder() {
            try {
                String rst = postToSvc(httpService, ODR_API, "softwarename=alibridge&type=addtask&puser=" + userAgent.user);
                if (rst.Contains("result=ok")) {
                    // The wait is 2.5 heartbeat intervals. For example, a heartBeatInterval of
                    // 20000 ms shows 50 seconds and sleeps for 50000 ms before the button comes
                    // back.
                    message("开启收集子帐号线程，请耐心等待【" + (userAgent.heartBeatInterval / 1000 * 2.5) + "】秒后点击【查询】！");
                    System.Threading.Thread.Sleep((int)(userAgent.heartBeatInterval * 2.5));
                    EnableOdrLinkBtn(true);
                } else if (rst.Contains("nosubacc")) {
                    message("该帐号没有子账号！");
                    EnableOdrLinkBtn(true);
                } else {
                    // Replies that are neither ok nor nosubacc re-enable the button silently.
                    EnableOdrLinkBtn(true);
                }
            } catch (Exception err) {
                EnableOdrLinkBtn(true);
                message("[coSubOrder]出错！" + err.ToString());
            }
        }

        /// <summary>
        /// 定时保持阿里妈妈在线
        /// </summary>
        private void checkOnlineTask()
        {
            // Calls checkAlimamaLogin with the current cookie once a minute, forever. Exceptions
            // are swallowed so the loop never ends.
            while (true)
            {
                try {
                    if (AlimamaSvc.checkAlimamaLogin(aliCookie)) {
                    }
                }
                catch { }
                System.Threading.Thread.Sleep(60000);
            }
        }
        //订单监控
        private void checkOrderTask() {
            // Every 50 seconds it handles the two flags in userAgent. Any exception is swallowed,
            // so a flag left at 1 is retried on the next pass.
            while (true) {
                try {
                    //上传自己的帐号任务
                    if (userAgent.ordertask == 1) {
                        message("检查到需要上传该帐号的订单！");
                        //检查阿里妈妈是否在线
                        int ct = 0;
                        // Up to 30 login prompts, 20 s apart, about ten minutes in all. After that the
                        // download below fails and the task waits for the next pass.
                        while (!AlimamaSvc.checkAlimamaLogin(aliCookie)) {
                            if (ct < 30) {
                                ct++;
                                openLoginForm(true);
                                System.Threading.Thread.Sleep(20000);
                            } else {
                                message("登录阿里妈妈失败！");
                                break;
                            }
                        }
                        // Today's date is used as both the start and the end, so only the current
                        // day's orders are downloaded.
                        String datestr = DateTime.Now.ToString("yyyy-MM-dd");
                        orderList = downloadAlimama(datestr, datestr);
                        // A failed download (null) or upload leaves the flag set, so the next pass
                        // tries again.
                        if (orderList != null && uploadAliOrder(orderList)) {
                            userAgent.ordertask = 0;
                            message("上传该帐号的订单完成！");
                        }
                    }
                    //下载子帐号订单任务
                    if (userAgent.orderdltask == 1) {
                        message("检查到可以下载子帐号的订单！");
                        downloadSubAliOrder();
                        // The flag is cleared whether or not the download found anything. Only an
                        // exception in downloadSubAliOrder leaves it set for another try.
                        userAgent.orderdltask = 0;
                        message("下载子帐号的订单完成！");
                    }
                }
                catch { }
                System.Threading.Thread.Sleep(50000);
            }
        }

        /// <summary>
        /// True once the file is uploaded and the server has taken it (completeupload).
        /// </summary>
        public bool uploadAliOrder(ArrayList orderList) {
            // Builds a text payload: the account, "\r", one tab-separated line per order, "\r",
            // then one "id\ttitle" line per distinct item. For example, two orders for the same
            // item give two order lines and one item line.
            try {
                ArrayList idlist = new ArrayList();
                Hashtable tmptbl = new Hashtable();
                StringBuilder sb = new StringBuilder();
                sb.Append(alimamaAccount);
                sb.Append("\r");
                foreach (AlimamaOrder alio in orderList) {
                    // The Hashtable removes duplicate item ids, and idlist keeps them in
                    // first-seen order for the title section.
                    if (!tmptbl.ContainsKey(alio.auctionId)) {
                        tmptbl.Add(alio.auctionId, alio.auctionTitle);
                        idlist.Add(alio.auctionId);
                    }
                    sb.Append(alio.taobaoTradeId + "\t");
                    sb.Append(alio.auctionId + "\t");
                    sb.Append(alio.payStatus + "\t");
                    sb.Append(alio.totalAlipayFeeString + "\t");
                    sb.Append(alio.feeString + "\t");
                    sb.Append(alio.discountAndSubsidyToString + "\t");
                    sb.Append(alio.tbTradeCreateTime + "\n");
                }
                sb.Append("\r");
                foreach (String id in idlist) {
                    String title = (String)tmptbl[id];
                    // Tabs and line breaks are removed from titles, because they are the field and
                    // record separators of the payload.
                    title = title.Replace("\t", "").Replace("\n", "").Replace("\r", "");
                    sb.Append(id + "\t" + title + "\n");
                }
                String str = sb.ToString();
                byte[] data = CharTool.Compress(str, Encoding.UTF8);
                String tmpchar = CharTool.genRdmChar(8);
                tmpchar = tmpchar.Replace("\t", "").Replace("\n", "").Replace("\r", "");
                String tmpfile = basePath + "\\config\\临时文件夹\\" + userAgent.user + "_" + tmpchar + ".zip";
                FileUtil.writeByteToFile(tmpfile, data);
                String rst = "";
                HttpRequestClient client = new HttpRequestClient();
                client.SetFieldValue("data", "type=uploadfile&pusername=" + ordercmbMainAcc);
                client.SetFieldValue("upfile", tmpfile, "application/octet-stream");
                // The upload must answer exactly "ok" before completeupload is posted.
                client.Upload("http://" + CUtil.QY_SEVER_HOST + "/ordercmbupfile.php", out rst);
                if ("ok".Equals(rst)) {
                    String rst1 = postToSvc(httpService, ODR_API, "softwarename=alibridge&type=completeupload&user=" + userAgent.user + "&filename=" + tmpchar);
                    if (rst1.Contains("result=ok")) {
                        // The temp file is deleted only after both steps succeed. After a failure
                        // it stays on disk.
                        File.Delete(tmpfile);
                        message("上传订单文件成功！");
                        return true;
                    }
                }
                return false;
            } catch (Exception err) {
                message("[uploadAliOrder]出错！" + err.ToString());
                return false;
            }
        }


    }
}
