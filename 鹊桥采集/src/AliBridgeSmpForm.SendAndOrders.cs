using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Configuration;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Windows.Forms;
using common;
using Newtonsoft.Json.Linq;

namespace 鹊桥采集
{
    public partial class AliBridgeSmpForm
    {
        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        /// <summary>
        /// 转换过的链接：{原链接, 去掉跟踪参数的链接}
        /// </summary>
        public ArrayList pidRmArrList = new ArrayList();

        /// <summary>
        /// 窗口标题上是否已经显示了最新爆款提示
        /// </summary>
        private bool hotShareNotified = false;

        /// <summary>
        /// 每个爆款列表上次没有权限时服务器给的内容
        /// </summary>
        private string[] refusedHotShare = new string[5];

        #region 爆款

        /// <summary>
        /// 爆款后台轮询：自有、精选、分享、互推（hottype 1-4）四个列表各按自己的间隔刷新
        /// </summary>
        public void hotShare()
        {
            DateTime[] nextTime = new DateTime[5];
            while (true)
            {
                try
                {
                    for (int hottype = 1; hottype <= 4; hottype++)
                    {
                        if (DateTime.Now < nextTime[hottype])
                        {
                            continue;
                        }
                        refreshHotShare(hottype);
                        int interval = hottype == 1 ? hotshareinterval : hottype == 2 ? selhotshareinterval : hottype == 3 ? sharehotshareinterval : mutualhotshareinterval;
                        nextTime[hottype] = DateTime.Now.AddMilliseconds(interval);
                    }
                    CheckNewHotShare();
                    if (hasNewHotShare != hotShareNotified)
                    {
                        hotShareNotified = hasNewHotShare;
                        CheckShowHotShare();
                    }
                }
                catch (Exception e)
                {
                    if (!e.ToString().Contains("System.Threading.ThreadAbortException"))
                    {
                        message("[hotShare]出错：" + e.ToString());
                    }
                }
                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// 取一个爆款列表，有变化并且有权限时更新列表、本地文件夹和hid文件
        /// </summary>
        private void refreshHotShare(int hottype)
        {
            try
            {
                ArrayList oldList = mutualhotShareList;
                string hidFile = mutualhotShareHidFile;
                string lastFeedHid = lastMutualHid;
                if (hottype == 1)
                {
                    oldList = hotShareList;
                    hidFile = hotShareHidFile;
                    lastFeedHid = lastHid;
                }
                else if (hottype == 2)
                {
                    oldList = selhotShareList;
                    hidFile = selhotShareHidFile;
                    lastFeedHid = lastSelHid;
                }
                else if (hottype == 3)
                {
                    oldList = sharehotShareList;
                    hidFile = sharehotShareHidFile;
                    lastFeedHid = lastShareHid;
                }
                // 记录之间用';'分开，字段为"key:value,"
                string rst = httpService.postHotShare(hotShare_Url, "softwarename=alibridge&type=gethotshare&hottype=" + hottype + "&user=" + userAgent.user + "&loginid=" + userAgent.loginid);
                ArrayList strList = new ArrayList();
                foreach (string str in rst.Split(';'))
                {
                    if (str.Contains("hid:"))
                    {
                        strList.Add(str);
                    }
                }
                string[] hotShareStrs = (string[])strList.ToArray(typeof(string));
                if (isNotModified(hotShareStrs, oldList))
                {
                    return;
                }
                // 付费检查：没有权限的帐号不更新爆款，同样的列表不再重复检查
                string feedStrs = String.Join(";", hotShareStrs);
                if (feedStrs.Equals(refusedHotShare[hottype]))
                {
                    return;
                }
                if (!checkHotShareAuth(hottype))
                {
                    refusedHotShare[hottype] = feedStrs;
                    return;
                }
                ArrayList newList = new ArrayList();
                string newestHid = lastFeedHid;
                foreach (string str in hotShareStrs)
                {
                    HotShare hs = new HotShare();
                    hs.hid = Tools.getJsonValue(str, 0, "hid:", ",");
                    hs.hottype = hottype;
                    hs.itemid = Tools.getJsonValue(str, 0, "itemid:", ",");
                    hs.title = Tools.getJsonValue(str, 0, "title:", ",");
                    hs.price = Tools.getJsonValue(str, 0, "price:", ",");
                    hs.cmsRate = Tools.getJsonValue(str, 0, "cmsRate:", ",");
                    int hot = 0;
                    int.TryParse(Tools.getJsonValue(str, 0, "hot:", ","), out hot);
                    hs.hot = hot;
                    // 自有爆款按已看过的hid判断，其他列表按上次最新的hid判断
                    hs.newFlg = hottype == 1 ? isNew(hs.hid) : (!"".Equals(lastFeedHid) && String.CompareOrdinal(hs.hid, lastFeedHid) > 0);
                    if (String.CompareOrdinal(hs.hid, newestHid) > 0)
                    {
                        newestHid = hs.hid;
                    }
                    newList.Add(hs);
                }
                if (hottype == 1)
                {
                    hotShareList = newList;
                    lastHid = newestHid;
                }
                else if (hottype == 2)
                {
                    selhotShareList = newList;
                    lastSelHid = newestHid;
                }
                else if (hottype == 3)
                {
                    sharehotShareList = newList;
                    lastShareHid = newestHid;
                }
                else
                {
                    mutualhotShareList = newList;
                    lastMutualHid = newestHid;
                }
                deleteInvalidHotShare(getHotShareLocalFolder(hottype), newList);
                saveHotShareHid(hidFile, newList);
                if (preSelectedTabIdx == hottype - 1)
                {
                    ShowHotShare(newList);
                }
            }
            catch (Exception e)
            {
                // 网络问题下次再取
                if (!e.ToString().Contains("System.Net.WebException"))
                {
                    message("[refreshHotShare]出错：" + e.ToString());
                }
            }
        }

        /// <summary>
        /// 有新爆款时在窗口标题后面加上提示，没有时去掉
        /// </summary>
        public bool CheckShowHotShare()
        {
            try
            {
                if (this.InvokeRequired)
                {
                    CheckShowHotShareDelegate d = new CheckShowHotShareDelegate(CheckShowHotShare);
                    this.BeginInvoke(d);
                    return hasNewHotShare;
                }
                string title = GetFormTitle();
                this.Text = hasNewHotShare ? title + NOTIFY_STR : title;
                return hasNewHotShare;
            }
            catch (Exception e)
            {
                message("[CheckShowHotShare]出错：" + e.ToString());
                return false;
            }
        }

        private HotShare getCurHotShare()
        {
            HotShare hs = new HotShare();
            hs.itemid = hotShareItemId;
            hs.title = hotShareTitle;
            hs.pic = hotSharePic;
            hs.price = hotSharePrice + "";
            hs.coupon = hotShareCopon + "";
            hs.cmsRate = hotShareCmsrate + "";
            return hs;
        }

        /// <summary>
        /// 把转换好的内容发布成爆款（界面线程调用，上传放到后台线程）
        /// </summary>
        public void processHotShare(int type)
        {
            try
            {
                if ("".Equals(hotShareItemId))
                {
                    message("没有找到宝贝，不能发布爆款！");
                    return;
                }
                Thread t = new Thread(new ParameterizedThreadStart(uploadHotShareItem));
                t.IsBackground = true;
                t.Start(new object[] { getCurHotShare(), changeUrlHtml, type });
            }
            catch (Exception e)
            {
                message("[processHotShare]出错：" + e.ToString());
            }
        }

        /// <summary>
        /// 跟发时把当前发送的内容发布成爆款
        /// </summary>
        public void processHotShareNew(int type)
        {
            if ("".Equals(hotShareItemId))
            {
                message("没有找到宝贝，不发布爆款！");
                return;
            }
            uploadHotShareItem(new object[] { getCurHotShare(), sendQQContent, type });
        }

        private void uploadHotShareItem(object args)
        {
            try
            {
                object[] arr = (object[])args;
                HotShare hs = (HotShare)arr[0];
                string err;
                if (UploadFollowSend.uploadHotShare(userAgent.user, hs, (string)arr[1], (int)arr[2], out err))
                {
                    message("发布爆款【" + hs.title + "】成功！");
                }
                else
                {
                    message("发布爆款【" + hs.title + "】失败！" + err);
                }
            }
            catch (Exception e)
            {
                message("[uploadHotShareItem]出错：" + e.ToString());
            }
        }

        #endregion

        #region PID

        /// <summary>
        /// PID格式mm_会员ID_网站ID_推广位ID，格式不对返回null
        /// </summary>
        private string[] splitPid(string pid)
        {
            pid = (pid + "").Trim();
            if (!Regex.IsMatch(pid, "^mm_[0-9]+_[0-9]+_[0-9]+$"))
            {
                return null;
            }
            return pid.Split('_');
        }

        public bool checkCmAliPid()
        {
            string[] ids = splitPid(alimamaCmPid);
            if (ids == null)
            {
                message("通用推广PID【" + alimamaCmPid + "】没有设置或者格式不对！在【软件设置】里面填上PID（mm_xxx_xxx_xxx），点【保存】。");
                return false;
            }
            cmSiteId = ids[2];
            cmAdzoneId = ids[3];
            return true;
        }

        public bool checkWxAliPid()
        {
            string[] ids = splitPid(alimamaWxPid);
            if (ids == null)
            {
                message("微信推广PID【" + alimamaWxPid + "】没有设置或者格式不对！在【软件设置】里面填上PID（mm_xxx_xxx_xxx），点【保存】。");
                return false;
            }
            wxSiteId = ids[2];
            wxAdzoneId = ids[3];
            return true;
        }

        /// <summary>
        /// uland链接里的pid是不是自己的PID
        /// </summary>
        public bool checkPid(string ulandUrl)
        {
            try
            {
                Match m = Regex.Match(HttpUtility.UrlDecode(ulandUrl), "pid=(mm_[0-9]+_[0-9]+_[0-9]+)");
                if (!m.Success)
                {
                    return false;
                }
                string pid = m.Groups[1].Value;
                return pid.Equals((alimamaCmPid + "").Trim()) || pid.Equals((alimamaWxPid + "").Trim());
            }
            catch (Exception e)
            {
                message("[checkPid]出错：" + e.ToString());
                return false;
            }
        }

        public void addToPidRmArrList(string url, string cleanUrl)
        {
            lock (pidRmArrList)
            {
                foreach (string[] pair in pidRmArrList)
                {
                    if (pair[0].Equals(url))
                    {
                        return;
                    }
                }
                pidRmArrList.Add(new string[] { url, cleanUrl });
            }
        }

        public string getDB12Url()
        {
            string pid = wxMode ? alimamaWxPid : alimamaCmPid;
            return db12Api.Replace("{pid}", (pid + "").Trim());
        }

        #endregion

        #region 转换内容

        /// <summary>
        /// 转换【转换内容】里的链接，后台线程转换，结果交给UrlConvert
        /// </summary>
        public void convertUrl()
        {
            try
            {
                string html = webBrowserConvert.Document.Body.InnerHtml;
                if (html == null || "".Equals(html.Trim()))
                {
                    message("没有需要转换的内容！");
                    return;
                }
                message("开始转换链接。。。");
                Thread t = new Thread(new ParameterizedThreadStart(convertUrlContent));
                t.IsBackground = true;
                t.Start(html);
            }
            catch (Exception e)
            {
                message("[convertUrl]出错：" + e.ToString());
            }
        }

        private void convertUrlContent(object content)
        {
            try
            {
                string html = (string)content;
                if (!AlimamaSvc.checkAlimamaLogin(aliCookie))
                {
                    message("没有登录阿里妈妈，不能转换！");
                    loginded = false;
                    openLoginForm();
                    return;
                }
                html = parseCouponItemContentUrl(html);
                if (html == null)
                {
                    return;
                }
                this.changeUrlText = CharTool.removeHtmlTag(html.Replace("<", " <").Replace(">", "> ")).Replace("&nbsp;", " ");
                this.changeUrlHtml = html;
                hasCouponUrl = false;
                couponUrl = "";
                ArrayList urlList = parseUrl(this.changeUrlText);
                if (urlList == null)
                {
                    message("转换链接失败！");
                    return;
                }
                this.sendContentUrlType = getSendContentType(urlList);
                this.changeUrlHtml = this.changeUrlHtml.Replace("￥", "$");
                couponitemcmbed = false;
                // 朋友圈和微信推广模式用微信模板，其他用QQ模板
                int type = (convertType == 4 || wxMode) ? 0 : 1;
                if ((usetemplate || couponitemcmb) && this.sendContentUrlType >= 2)
                {
                    ItemInfo itemInfo = getCouponItemContent(this.changeUrlHtml);
                    if (usetemplate)
                    {
                        getContentByTemplate(itemInfo, urlList, this.sendContentUrlType, type);
                    }
                    else if (couponitemcmbed)
                    {
                        this.changeUrlHtml = itemInfo.itemdesc2in1.Replace("{couponItemUrl}", "【领券下单地址】" + get2in1ShortUrl(itemInfo));
                    }
                    else
                    {
                        replaceUrl(urlList);
                    }
                }
                else
                {
                    replaceUrl(urlList);
                }
                UrlConvert(this.changeUrlHtml);
                message("转换链接完成！");
            }
            catch (Exception e)
            {
                message("[convertUrlContent]出错：" + e.ToString());
            }
        }

        /// <summary>
        /// 解析优惠券+产品内容：描述、优惠券链接、产品链接；有优惠券和产品时生成自己PID的2合1链接、淘口令和短网址
        /// </summary>
        public ItemInfo getCouponItemContent(string html)
        {
            ItemInfo itemInfo = new ItemInfo();
            try
            {
                string text = processImageTag(html);
                text = text.Replace("</span>", "</SPAN>").Replace("</div>", "</DIV>").Replace("\n", "").Replace("\r", "").Replace(
                    "<br>", "\n").Replace("<BR>", "\n").Replace("<BR", "\n<BR").Replace("</DIV>", "\n").Replace("</SPAN>", "\n").Replace(
                    "</P>", "\n").Replace("</p>", "\n");
                text = CharTool.removeHtmlTag(text);
                MatchCollection mc = new Regex(urlReg).Matches(removeImageNewTag(text).Replace("&nbsp;", " ").Replace("&amp;", "&"));
                foreach (Match m in mc)
                {
                    if ("".Equals(itemInfo.couponUrl) && m.Value.Contains("uland.taobao.com"))
                    {
                        itemInfo.couponUrl = m.Value;
                    }
                    else if ("".Equals(itemInfo.itemUrl) && m.Value.Contains("item.htm") && m.Value.Contains("id="))
                    {
                        itemInfo.itemUrl = m.Value;
                    }
                }
                // 短链接在转换时已经解析过
                if ("".Equals(itemInfo.couponUrl) && hasCouponUrl)
                {
                    itemInfo.couponUrl = couponUrl;
                }
                if ("".Equals(itemInfo.itemUrl) && !"".Equals(hotShareItemId))
                {
                    itemInfo.itemUrl = "http://item.taobao.com/item.htm?id=" + hotShareItemId;
                }
                string desc = removeEmptyAndHttpLineForCouponItemCmb(text);
                if (!desc.Contains("{couponItemUrl}"))
                {
                    desc = desc + "\n{couponItemUrl}";
                }
                desc = desc.Replace("{image}", "<IMG src=\"").Replace("{/image}", "\">").Replace("\n", "<BR>");
                itemInfo.itemdesc2in1 = desc;
                itemInfo.itemintrodesc = desc.Replace("<BR>{couponItemUrl}", "").Replace("{couponItemUrl}<BR>", "").Replace("{couponItemUrl}", "");

                string activityId = Tools.getJsonValue(HttpUtility.UrlDecode(itemInfo.couponUrl).Replace("activity_id=", "activityId=") + "&", 0, "activityId=", "&");
                string itemId = !"".Equals(hotShareItemId) ? hotShareItemId : ("".Equals(itemInfo.itemUrl) ? "" : getItemId(itemInfo.itemUrl));
                string pid = ((wxMode ? alimamaWxPid : alimamaCmPid) + "").Trim();
                if (!"".Equals(activityId) && !"".Equals(itemId) && !"".Equals(pid))
                {
                    itemInfo.ulandUrl = "https://uland.taobao.com/quan/edetail?activityId=" + activityId + "&pid=" + pid + "&itemId=" + itemId + (itemDxCms ? "&dx=1" : "");
                    itemInfo.koulingAndShortUrl.kouling = getUrlTaokouling(itemInfo.ulandUrl) ?? "";
                    itemInfo.koulingAndShortUrl.shorturl = getTaobaoShortUrl(itemInfo.ulandUrl, 0) ?? "";
                    ulandTaokouLing = itemInfo.koulingAndShortUrl.kouling;
                    couponitemcmbed = true;
                }
            }
            catch (Exception e)
            {
                message("[getCouponItemContent]出错：" + e.ToString());
            }
            return itemInfo;
        }

        /// <summary>
        /// &lt;IMG src="x"&gt; 变成 {image}x{/image}，去掉标签后图片还在
        /// </summary>
        public string processImageTag(string html)
        {
            return Regex.Replace(html, "<img[^>]*?\\ssrc\\s*=\\s*(?:\"([^\"]*)\"|'([^']*)'|([^\\s>]+))[^>]*>", "{image}$1$2$3{/image}", RegexOptions.IgnoreCase);
        }

        public string removeImageNewTag(string text)
        {
            return Regex.Replace(text, "\\{image\\}.*?\\{/image\\}", "", RegexOptions.Singleline);
        }

        /// <summary>
        /// 去掉空行和链接行，第一处链接行换成{couponItemUrl}
        /// </summary>
        public string removeEmptyAndHttpLineForCouponItemCmb(string text)
        {
            StringBuilder sb = new StringBuilder();
            bool hasSlot = false;
            foreach (string line in text.Replace("\r", "").Split('\n'))
            {
                if ("".Equals(line.Replace("&nbsp;", " ").Trim()))
                {
                    continue;
                }
                if (Regex.IsMatch(removeImageNewTag(line), urlReg))
                {
                    if (!hasSlot)
                    {
                        sb.Append("{couponItemUrl}\n");
                        hasSlot = true;
                    }
                    continue;
                }
                sb.Append(line + "\n");
            }
            return sb.ToString().TrimEnd('\n');
        }

        /// <summary>
        /// 检查去掉标签的内容里有没有优惠券链接，有的话记到couponUrl
        /// </summary>
        public bool couponUrlCheck(string text)
        {
            couponUrl = "";
            MatchCollection mc = new Regex(urlReg).Matches(text.Replace("&amp;", "&"));
            foreach (Match m in mc)
            {
                try
                {
                    string url = m.Value;
                    if (!url.Contains("uland.taobao.com") && !url.Contains("item.htm"))
                    {
                        url = TaobaoSvc.GetHttpURL(url, url);
                    }
                    string decodedUrl = HttpUtility.UrlDecode(url);
                    if (url.Contains("uland.taobao.com") || decodedUrl.Contains("activityId=") || decodedUrl.Contains("activity_id="))
                    {
                        couponUrl = url;
                        return true;
                    }
                }
                catch (Exception e)
                {
                    message("[couponUrlCheck]出错，链接：【" + m.Value + "】" + e.ToString());
                }
            }
            return false;
        }

        /// <summary>
        /// 千语短网址，域名由服务器配置（shorturldomain）
        /// </summary>
        private string getQyShortUrl(string longUrl)
        {
            try
            {
                if (String.IsNullOrEmpty(shorturlDomain))
                {
                    message("[千语短网址]服务器没有配置短网址域名！原网址：【" + longUrl + "】");
                    return "error";
                }
                string host = shorturlDomain.StartsWith("http") ? shorturlDomain : "http://" + shorturlDomain;
                string rst = postToSvc(httpSvc, host + "/shorturl.php", "user=" + userAgent.user + "&type=shorturl&url=" + HttpUtility.UrlEncode(longUrl));
                Hashtable rsttbl = parseAPIRstToTbl(rst);
                if (!"ok".Equals(rsttbl["result"]) || String.IsNullOrEmpty((string)rsttbl["shorturl"]))
                {
                    message("[千语短网址]获取出错！" + rsttbl["errmsg"] + "，原网址：【" + longUrl + "】");
                    return "error";
                }
                return (string)rsttbl["shorturl"];
            }
            catch (Exception e)
            {
                message("[getQyShortUrl]出错：" + e.ToString());
                return "error";
            }
        }

        #endregion

        #region 跟发

        /// <summary>
        /// 机器人采集上传跟发：把这条内容上传给跟发本帐号的用户
        /// </summary>
        public void processFollowSend()
        {
            try
            {
                string html = checkBoxChgFwSndPid.Checked ? htmlBeforeChgPid : sendQQContent;
                string err;
                if (UploadFollowSend.uploadFollowSend(userAgent.user, html, false, out err))
                {
                    message("上传跟发内容成功！");
                }
                else
                {
                    message("上传跟发内容失败！" + err);
                }
            }
            catch (Exception e)
            {
                message("[processFollowSend]出错：" + e.ToString());
            }
        }

        /// <summary>
        /// 把sendWxContent/sendQQContent发到群聊天窗口，在autoSendThread里面发，Ctrl+F12可以停止
        /// </summary>
        public void autoSendWeixin()
        {
            try
            {
                this.autoSendThread = new Thread(new ThreadStart(this.sendGroupContent));
                this.autoSendThread.IsBackground = true;
                this.autoSendThread.SetApartmentState(ApartmentState.STA);
                this.autoSendThread.Start();
                this.autoSendThread.Join();
            }
            catch (Exception e)
            {
                message("[autoSendWeixin]出错：" + e.ToString());
            }
        }

        private void sendGroupContent()
        {
            try
            {
                BtnGrpSnd(1, false, "正在发送");
                BtnGrpSnd(2, true, "暂停");
                BtnGrpSnd(3, true, "停止");
                string content = wxMode ? sendWxContent : sendQQContent;
                if (sndAddStrFlg)
                {
                    content = content + "<BR>" + sndAddStr;
                }
                if (sndAddTime)
                {
                    content = content + "<BR>" + DateTime.Now.ToString("HH:mm:ss");
                }
                if (sndAddRdm)
                {
                    content = content + "<BR>" + CharTool.genRdmChar(4);
                }
                if (wxMode)
                {
                    sendWeixinGroups(content);
                }
                else
                {
                    sendQQGroups(content);
                }
            }
            catch (Exception e)
            {
                if (!e.ToString().Contains("System.Threading.ThreadAbortException"))
                {
                    message("[autoSendWeixin]出错：" + e.ToString());
                }
            }
            finally
            {
                BtnGrpSnd(1, true, "发送");
                BtnGrpSnd(2, false, "");
                BtnGrpSnd(3, false, "");
            }
        }

        private void sendWeixinGroups(string content)
        {
            wxWindowPtr = FindWindow("WeChatMainWndForPC", null);
            if (wxWindowPtr == IntPtr.Zero)
            {
                message("没有找到微信窗口，请先登录微信！");
                return;
            }
            // 没有设置微信群时发到当前打开的聊天
            int grpCnt = wxGrpList.Count > 0 ? wxGrpList.Count : 1;
            for (; curWxGrpIdx < grpCnt; curWxGrpIdx++)
            {
                if (FORCE_STOP)
                {
                    message("发送已停止！");
                    return;
                }
                string grp = wxGrpList.Count > 0 ? (string)wxGrpList[curWxGrpIdx] : "";
                activateWindow(wxWindowPtr);
                if (!"".Equals(grp))
                {
                    // 搜索群名打开群聊天
                    SendKeys.SendWait("^f");
                    Clipboard.SetText(grp);
                    MockInput.MultiKey_Ctrl_V();
                    Thread.Sleep(1000);
                    SendKeys.SendWait("{ENTER}");
                    Thread.Sleep(tmswwindow);
                }
                pasteAndSend(content);
                message("发送微信群【" + grp + "】完成！");
            }
        }

        private void sendQQGroups(string content)
        {
            if (qqGrpList.Count == 0)
            {
                message("没有找到QQ群！把QQ群快捷方式放到【群快捷方式】文件夹里面。");
                return;
            }
            for (curQQGrpIdx = 0; curQQGrpIdx < qqGrpList.Count; curQQGrpIdx++)
            {
                if (FORCE_STOP)
                {
                    message("发送已停止！");
                    return;
                }
                string grp = (string)qqGrpList[curQQGrpIdx];
                IntPtr hwnd = FindWindow(null, grp);
                if (hwnd == IntPtr.Zero)
                {
                    // 用群快捷方式打开群聊天窗口
                    try
                    {
                        string[] lnks = Directory.GetFiles(dirQQGrpLnk, grp + ".*lnk");
                        if (lnks.Length > 0)
                        {
                            Process.Start(lnks[0]);
                            Thread.Sleep(tmswwindow + 2000);
                            hwnd = FindWindow(null, grp);
                        }
                    }
                    catch
                    {
                    }
                }
                if (hwnd == IntPtr.Zero)
                {
                    message("没有找到QQ群【" + grp + "】的聊天窗口，跳过！");
                    continue;
                }
                activateWindow(hwnd);
                pasteAndSend(content);
                message("发送QQ群【" + grp + "】完成！");
            }
        }

        private void activateWindow(IntPtr hwnd)
        {
            ShowWindow(hwnd, 9);
            SetForegroundWindow(hwnd);
            Thread.Sleep(tmswwindow);
        }

        private void pasteAndSend(string content)
        {
            string err;
            if (!Util.setHtmlToClipBoard(content, out err))
            {
                message("复制发送内容失败！" + err);
                return;
            }
            MockInput.MultiKey_Ctrl_V();
            Thread.Sleep(tmpaste + (content.ToUpper().Contains("<IMG") ? wxpicdelay : 0));
            SendKeys.SendWait(sndenter ? "{ENTER}" : "^{ENTER}");
            Thread.Sleep(tmsnd);
        }

        #endregion

        #region 订单

        /// <summary>
        /// 下载阿里妈妈订单（日期yyyy-MM-dd），失败返回null
        /// </summary>
        public ArrayList downloadAlimama(string sttDate, string endDate)
        {
            try
            {
                if (!AlimamaSvc.checkAlimamaLogin(aliCookie))
                {
                    message("没有登录阿里妈妈，不能下载订单！");
                    loginded = false;
                    openLoginForm();
                    return null;
                }
                // 订单报表：ALIMAMA_HOST（AlimamaSvc的地址）/report/orders，回答{"ok":..,"msg":..,"data":{"list":[订单]}}
                WebClient wc = new WebClient();
                wc.Encoding = Encoding.UTF8;
                wc.Headers.Add("Cookie", aliCookie);
                string answer = wc.DownloadString(ConfigurationManager.AppSettings["ALIMAMA_HOST"] + "/report/orders?startTime="
                    + HttpUtility.UrlEncode(sttDate) + "&endTime=" + HttpUtility.UrlEncode(endDate));
                JObject jo = JObject.Parse(answer);
                if ((bool?)jo["ok"] != true)
                {
                    message("下载阿里妈妈订单失败！" + (string)jo["msg"]);
                    return null;
                }
                ArrayList orders = new ArrayList();
                foreach (JToken t in jo["data"]["list"])
                {
                    orders.Add(t.ToObject<AlimamaOrder>());
                }
                return orders;
            }
            catch (Exception e)
            {
                message("[downloadAlimama]出错：" + e.ToString());
                return null;
            }
        }

        /// <summary>
        /// 订单存到订单数据库，返回保存的条数
        /// </summary>
        public int syncData(ArrayList orders, string alimamaAccount)
        {
            int cnt = 0;
            try
            {
                foreach (AlimamaOrder order in orders)
                {
                    order.alimamaAccount = alimamaAccount;
                    if (dbSvcAliOdr.insertOrder(order, out errMsg))
                    {
                        cnt++;
                    }
                    else
                    {
                        message("保存订单【" + order.taobaoTradeId + "】出错：" + errMsg);
                    }
                }
            }
            catch (Exception e)
            {
                message("[syncData]出错：" + e.ToString());
            }
            return cnt;
        }

        /// <summary>
        /// 下载子帐号上传到服务器的订单文件（uploadAliOrder的格式），解压后存到订单数据库
        /// </summary>
        public void downloadSubAliOrder()
        {
            try
            {
                string rst = postToSvc(httpService, ODR_API, "softwarename=alibridge&type=getsubfiles&user=" + userAgent.user);
                Hashtable rsttbl = parseAPIRstToTbl(rst);
                if (!"ok".Equals(rsttbl["result"]))
                {
                    message("下载子帐号订单失败！" + rsttbl["errmsg"]);
                    return;
                }
                WebClient wc = new WebClient();
                foreach (string file in ((string)rsttbl["files"]).Split(','))
                {
                    if ("".Equals(file.Trim()))
                    {
                        continue;
                    }
                    byte[] data = wc.DownloadData(orderUrl + "/" + userAgent.user + "/" + file);
                    string text = CharTool.parseHtmlGzip(data, Encoding.UTF8);
                    // 帐号\r 订单行\n... \r 商品ID\t标题\n...
                    string[] parts = text.Split('\r');
                    Hashtable titles = new Hashtable();
                    if (parts.Length > 2)
                    {
                        foreach (string line in parts[2].Split('\n'))
                        {
                            string[] f = line.Split('\t');
                            if (f.Length >= 2 && !titles.ContainsKey(f[0]))
                            {
                                titles.Add(f[0], f[1]);
                            }
                        }
                    }
                    ArrayList orders = new ArrayList();
                    if (parts.Length > 1)
                    {
                        foreach (string line in parts[1].Split('\n'))
                        {
                            string[] f = line.Split('\t');
                            if (f.Length < 7)
                            {
                                continue;
                            }
                            AlimamaOrder order = new AlimamaOrder();
                            order.taobaoTradeId = f[0];
                            order.auctionId = f[1];
                            order.payStatus = f[2];
                            order.totalAlipayFeeString = f[3];
                            order.feeString = f[4];
                            order.discountAndSubsidyToString = f[5];
                            order.tbTradeCreateTime = f[6];
                            order.auctionTitle = titles.ContainsKey(f[1]) ? (string)titles[f[1]] : "";
                            order.exShopTitle = "";
                            orders.Add(order);
                        }
                    }
                    int cnt = syncData(orders, parts[0]);
                    message("子帐号【" + parts[0] + "】的订单保存了【" + cnt + "】条！");
                    postToSvc(httpService, ODR_API, "softwarename=alibridge&type=completedownload&user=" + userAgent.user + "&filename=" + file);
                }
            }
            catch (Exception e)
            {
                message("[downloadSubAliOrder]出错！" + e.ToString());
            }
        }

        #endregion
    }
}
