/*
 * Turns pasted promotional text into the user's own promotion content. parseUrl finds every link
 * with urlReg and hands each one to changeUrl. changeUrl sorts the link by its text and, when that
 * fails, by the address TaobaoSvc.GetHttpURL returns for it, then converts it through itemUrlTrans
 * or AlimamaSvc. The resulting UrlChange list either rewrites the HTML in place (replaceUrl) or
 * fills channel templates (getContentByTemplate), and UrlConvert sends the finished HTML to a
 * browser control, the clipboard or hot-share processing depending on convertType. Form fields
 * such as changeUrlHtml, the hotShare* values, the taokouling strings, couponUrl and convertType
 * carry state between these steps, so parseUrl must reset them before changeUrl fills them again.
 */
using System;
using System.Collections;
using System.Linq;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Windows.Forms;
using mshtml;
using common;
using ThoughtWorks.QRCode.Codec;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace 鹊桥采集
{
    public partial class AliBridgeSmpForm : Form
    {
        #region 界面

        #region 转换内容

        /// <summary>
        /// Wraps the current ulandTaokouLing in a fixed share sentence. parseUrl and replaceUrl
        /// both clear that field, so if no 2-in-1 kouling was produced since then, the copied
        /// sentence has an empty slot where the code would be.
        /// </summary>
        private void buttonCp2in1Tkl_Click(object sender, EventArgs e)
        {
            Clipboard.Clear();
            Clipboard.SetText(("复制这条信息，" + ulandTaokouLing + "，打开【手机淘宝】即可【领券购买】"));
            message("复制【2合1淘口令】完成并且已经拷贝到剪切板！淘口令：【" + ulandTaokouLing + "】");
        }

        /// <summary>
        /// Works only in WeChat promotion mode. It sets convertType to 4, the branch in UrlConvert
        /// that copies the finished HTML to the clipboard and shows the moments message.
        /// </summary>
        private void buttonPengyouQuan_Click(object sender, EventArgs e)
        {
            if (!checkBoxWxPromot.Checked)
            {
                MessageBox.Show("请在【软件设置】里面选中【微信推广模式】，再生成朋友圈评价内容！");
                return;
            }
            convertType = 4;
            convertUrl();
        }

        #endregion

        #endregion

        #region 产品描述格式转换
        /// <summary>
        /// 解析产品描述，提取优惠券额度，优惠券链接，产品2跳转链接
        /// </summary>
        /// <param name="contentStr"></param>
        /// <returns></returns>
        public string parseCouponItemContentUrl(string contentStr)
        {
            // The content is rebuilt only when a uland link is found and checkPid rejects it. In
            // every other case the original text comes back unchanged, and null means an error
            // that has already been reported through message.
            try
            {
                ItemInfo itemInfo = new ItemInfo();
                // Fills itemInfo.ulandUrl (the last uland link found) and itemInfo.itemintrodesc
                // (the cleaned description) as side effects. If it fails, it only reports the
                // error.
                transCouponItemCmbToTwo(contentStr, itemInfo);

                if (!"".Equals(itemInfo.ulandUrl))
                {
                    if (checkPid(itemInfo.ulandUrl))
                    {
                        return contentStr;
                    }
                    // Reads the activityId and itemId query values, each marked by "name=" at the
                    // start and "&" at the end, from the uland link found in the text.
                    string activityId = Tools.getJsonValue(itemInfo.ulandUrl, 0, "activityId=", "&");
                    string itemId = Tools.getJsonValue(itemInfo.ulandUrl, 0, "itemId=", "&");
                    // Searches the alliance by item id. Only the first result is used, and its
                    // userNumberId becomes the sellerId of the new coupon link.
                    ArrayList arrCoupon = AlimamaSvc.schNewAlimamaByItemId(itemId, aliCookie, out errMsg);
                    if (arrCoupon == null || arrCoupon.Count == 0)
                    {
                        message("2合1链接出错！");
                        return null;
                    }
                    ItemInfoSchAlimama itemSchAlimama = (ItemInfoSchAlimama)arrCoupon[0];
                    String urlFormat = "优惠券：http://uland.taobao.com/quan/detail?activityId={activityId}&sellerId={sellerId}" +
                        "<BR>下单：http://item.taobao.com/item.htm?id={itemId}";
                    urlFormat = urlFormat.Replace("{activityId}", activityId).Replace(
                        "{sellerId}", itemSchAlimama.userNumberId).Replace("{itemId}", itemId);

                    // The returned text is the cleaned description, not the input. Its
                    // {couponItemUrl} placeholder is replaced with the coupon line and the order
                    // line, joined by <BR>.
                    contentStr = itemInfo.itemintrodesc.Replace("{couponItemUrl}", urlFormat);
                }
                return contentStr;
            }
            catch (Exception ex)
            {
                message("[parseCouponItemContentUrl]出错：" + ex.ToString());
                return null;
            }
        }

        public void transCouponItemCmbToTwo(string preContent, ItemInfo itemInfo)
        {
            try
            {
                // Flattens the HTML into plain lines. Closing tags are first forced to upper case
                // so that one replacement per tag catches both spellings, and the original \n and
                // \r are dropped so that only tag-derived breaks remain. "<br>" and "<BR>" become
                // "\n". Any other "<BR" form gets a newline in front and keeps the tag for
                // removeHtmlTag, so "a<BR/>b" becomes "a\n<BR/>b" and then "a\nb".
                preContent = processImageTag(preContent);
                preContent = preContent.Replace("</span>", "</SPAN>").Replace("</div>", "</DIV>").Replace("<img", "<IMG").Replace(
                    "\n", "").Replace("\r", "").Replace("<br>", "\n").Replace("<BR>", "\n").Replace("<BR", "\n<BR").Replace(
                    "</DIV>", "\n").Replace("</SPAN>", "\n").Replace("</P>", "\n").Replace("</p>", "\n");
                preContent = CharTool.removeHtmlTag(preContent);
                // Link detection runs on the text with image markers removed. Passing 3 as the
                // attempt counter allows at most two network retries: attempts run at 3, 4 and 5,
                // and the third failure is only reported.
                checkCouponAndItemCmbUrl(removeImageNewTag(preContent), itemInfo, 3);
                preContent = removeEmptyAndHttpLineForCouponItemCmb(preContent);
                preContent = preContent.Replace("{image}", "<IMG src=\"").Replace("{/image}", "\">");
                preContent = preContent.Replace("\n", "<BR>");
                itemInfo.itemintrodesc = preContent;
            }
            catch (Exception ex)
            {
                // On failure itemintrodesc is not assigned, and callers go on with whatever value
                // the ItemInfo already held.
                message("[transCouponItemCmbToTwo]出错：" + ex.ToString());
            }
        }

        public void checkCouponAndItemCmbUrl(string txt, ItemInfo itemInfo, int times)
        {
            try
            {
                // Decodes &nbsp; and &amp; so the regex sees real query separators instead of
                // escaped ones.
                txt = txt.Replace("&nbsp;", " ").Replace("&amp;", "&");
                Regex r = new Regex(urlReg);
                MatchCollection mc = r.Matches(txt);

                foreach (Match m in mc)
                {
                    string temUrl = m.Value;
                    // A link that already is a uland link is stored without a request. The
                    // continue also skips the pause. Each later uland hit overwrites the earlier
                    // one, so the last one in the text wins.
                    if (temUrl.Contains("uland.taobao.com"))
                    {
                        itemInfo.ulandUrl = temUrl;
                        continue;
                    }
                    // Any other link is resolved with TaobaoSvc.GetHttpURL, and the returned
                    // address is checked for the uland host. Each of these lookups is followed by
                    // a 200 ms pause.
                    string tempLocUrl = TaobaoSvc.GetHttpURL(temUrl, temUrl);
                    if (tempLocUrl.Contains("uland.taobao.com"))
                    {
                        itemInfo.ulandUrl = tempLocUrl;
                    }
                    Thread.Sleep(200);
                }
            }
            catch (Exception ex)
            {
                // Network failures are recognised by the exception text. The retry rescans the
                // whole text after 1.2 s, so links handled before the failure are resolved again.
                if (ex.ToString().Contains("System.Net.WebException") && times < 5)
                {
                    message("网络一时问题，正在重试。。。。");
                    Thread.Sleep(1200);
                    times++;
                    checkCouponAndItemCmbUrl(txt, itemInfo, times);
                }
                else
                {
                    message("[checkCouponAndItemCmbUrl]出错：" + ex.ToString());
                }
            }
        }

        public string getContentByTemplate(ItemInfo itemInfo, ArrayList urlChangeList, int sendContentUrlType, int type)
        {
            // The sendContentUrlType value comes from getSendContentType: 2 means coupon only, 3
            // item only, 4 both. For 0 or 1 neither branch assigns anything, and the previous
            // changeUrlHtml is returned unchanged. When tempcinmdl is false, the template output
            // is appended after the description. When it is true, the output replaces the
            // {couponItemUrl} placeholder inside itemdesc2in1.
            if (!tempcinmdl)
            {
                if (sendContentUrlType == 2)
                {
                    this.changeUrlHtml = itemInfo.itemintrodesc + "<BR>" + getCouponByTemplate(itemInfo, type);
                }
                else if (sendContentUrlType == 3)
                {
                    this.changeUrlHtml = itemInfo.itemintrodesc + "<BR>" + getItemByTemplate(itemInfo, urlChangeList, type);
                }
                else if (sendContentUrlType == 4)
                {
                    this.changeUrlHtml = itemInfo.itemintrodesc + "<BR>" + get2in1ByTemplate(itemInfo, type);
                }
            }
            else
            {
                if (sendContentUrlType == 2)
                {
                    this.changeUrlHtml = itemInfo.itemdesc2in1.Replace("{couponItemUrl}", getCouponByTemplate(itemInfo, type));
                }
                else if (sendContentUrlType == 3)
                {
                    this.changeUrlHtml = itemInfo.itemdesc2in1.Replace("{couponItemUrl}", getItemByTemplate(itemInfo, urlChangeList, type));
                }
                else if (sendContentUrlType == 4)
                {
                    this.changeUrlHtml = itemInfo.itemdesc2in1.Replace("{couponItemUrl}", get2in1ByTemplate(itemInfo, type));
                }
            }

            return this.changeUrlHtml;
        }

        public string getCouponByTemplate(ItemInfo itemInfo, int type)
        {
            // The template starts as the tempWx* text. A type of 1 picks the tempQQ* template and
            // 2 picks the tempST* template. Template newlines become <BR> because the result is
            // HTML.
            string tempStr = this.tempWxCouponOnly.Replace("\n", "<BR>");
            if (type == 1)
            {
                tempStr = this.tempQQCouponOnly.Replace("\n", "<BR>");
            }
            else if (type == 2)
            {
                tempStr = this.tempSTCouponOnly.Replace("\n", "<BR>");
            }

            // Each placeholder is filled only if the template contains it, so the coupon lookup
            // over the network is skipped when the amount is not shown.
            if (tempStr.Contains("#优惠券面额#"))
            {
                tempStr = tempStr.Replace("#优惠券面额#", getCouponCut(getCoupon(itemInfo.couponUrl)));
            }
            if (tempStr.Contains("#淘口令#"))
            {
                tempStr = tempStr.Replace("#淘口令#", getUrlTaokouling(itemInfo.couponUrl));
            }
            if (tempStr.Contains("#优惠券链接#"))
            {
                tempStr = tempStr.Replace("#优惠券链接#", itemInfo.couponUrl);
            }

            return tempStr;
        }

        public string getItemByTemplate(ItemInfo itemInfo, ArrayList urlChangeList, int type)
        {
            string tempStr = this.tempWxItemOnly.Replace("\n", "<BR>");
            if (type == 1)
            {
                tempStr = this.tempQQItemOnly.Replace("\n", "<BR>");
            }
            else if (type == 2)
            {
                tempStr = this.tempSTItemOnly.Replace("\n", "<BR>");
            }
            // Finds the list entry whose itemUrl contains this item's id. If changeUrl gave that
            // entry no kouling, one is generated and stored back on the entry, so later calls
            // reuse it.
            UrlChange tempUrlChange = getUrlChangeByUrl(itemInfo.itemUrl, urlChangeList);
            if (tempUrlChange.taokouLing.Equals(""))
            {
                tempUrlChange.taokouLing = getUrlTaokouling(tempUrlChange.newUrl);
            }
            if (tempStr.Contains("#淘口令#"))
            {
                tempStr = tempStr.Replace("#淘口令#", tempUrlChange.taokouLing);
            }
            if (tempStr.Contains("#推广链接#"))
            {
                tempStr = tempStr.Replace("#推广链接#", tempUrlChange.newUrl);
            }

            return tempStr;
        }

        public string get2in1ByTemplate(ItemInfo itemInfo, int type)
        {
            // The coupon is fetched at most once. If the amount placeholder already loaded it, the
            // after-coupon price reuses the same object.
            Coupon coupon = null;
            string tempStr = this.tempWx2in1.Replace("\n", "<BR>");
            if (type == 1)
            {
                tempStr = this.tempQQ2in1.Replace("\n", "<BR>");
            }
            else if (type == 2)
            {
                tempStr = this.tempST2in1.Replace("\n", "<BR>");
            }

            if (tempStr.Contains("#优惠券面额#"))
            {
                coupon = getCoupon(itemInfo.couponUrl);
                tempStr = tempStr.Replace("#优惠券面额#", getCouponCut(coupon));
            }
            if (tempStr.Contains("#淘口令#"))
            {
                // The kouling and mobile short link are read from itemInfo.koulingAndShortUrl,
                // which must already be filled before this runs.
                tempStr = tempStr.Replace("#淘口令#", itemInfo.koulingAndShortUrl.kouling);
            }
            if (tempStr.Contains("#手淘短网址#"))
            {
                tempStr = tempStr.Replace("#手淘短网址#", itemInfo.koulingAndShortUrl.shorturl);
            }
            if (tempStr.Contains("#2合1短网址#"))
            {
                tempStr = tempStr.Replace("#2合1短网址#", get2in1ShortUrl(itemInfo));
            }
            if (tempStr.Contains("#原价#"))
            {
                tempStr = tempStr.Replace("#原价#", hotSharePrice + "");
            }
            if (tempStr.Contains("#券后价#"))
            {
                if (coupon == null)
                { 
                    coupon = getCoupon(itemInfo.couponUrl); 
                }  
                // The after-coupon price is the hot-share price minus the coupon cut. For example,
                // 30 minus a cut of 5 prints "25".
                tempStr = tempStr.Replace("#券后价#", (hotSharePrice - coupon.cut) + "");
            }

            return tempStr;
        }

        public string get2in1ShortUrl(ItemInfo itemInfo)
        {
            // Replaces ulandUrl with its short form. A later call returns the stored value without
            // another request, as long as the short link no longer contains the uland host.
            if (itemInfo.ulandUrl.Contains("uland.taobao.com"))
            {
                itemInfo.ulandUrl = getTaobaoShortUrl(itemInfo.ulandUrl, 0);
            }
            return itemInfo.ulandUrl;
        }

        public Coupon getCoupon(string couponUrl)
        {
            return TaobaoSvc.getCoupon(couponUrl);
        }

        public string getCouponCut(Coupon coupon)
        {
            // A missing coupon or a cut that is not positive both give "0". A cut of 5 gives "5".
            if (coupon == null) coupon = new Coupon();
            if (coupon.cut > 0)
            { return coupon.cut + ""; }
            else { return "0"; }
        }

        #endregion

        #region 替换原文

        public string replaceUrl(ArrayList urlChangeList)
        {
            // Works on the changeUrlHtml field, which must already hold the content to rewrite.
            foreach (UrlChange urlChange in urlChangeList)
            {
                // Each link is replaced both raw and with "&" written as "&amp;", because pasted
                // HTML often carries the escaped form. Replacements run in list order, so an
                // orgUrl that is a prefix of a later one also alters that later one.
                changeUrlHtml = changeUrlHtml.Replace(urlChange.orgUrl,urlChange.newUrl).Replace(urlChange.orgUrl.Replace("&","&amp;"),urlChange.newUrl);
            }

            //QQ转换后的链接，补充淘口令
            if (!wxMode && qqaddkouling)
            {
                // In QQ mode with the kouling option on, the field is cleared first so that the
                // check below sees only a code produced from this result.
                ulandTaokouLing = "";
                getCouponItemContent(changeUrlHtml);
                if (!"".Equals(ulandTaokouLing))
                {
                    changeUrlHtml += "<BR>复制这条消息，" + ulandTaokouLing + "，打开【手机淘宝】即可领券并下单";
                }

            }

            return changeUrlHtml;
        }

        public UrlChange getUrlChangeByUrl(string url, ArrayList urlChangeList)
        {
            // Returns the first entry whose itemUrl contains the item id as a substring, or null
            // when no entry matches.
            String itemId = getItemId(url);
            foreach (UrlChange urlChange in urlChangeList)
            {
                if (urlChange.itemUrl.Contains(itemId))
                {
                    return urlChange;
                }
            }
            return null;
        }

        private bool checkHotShareAuth(int hottype)
        {
            try
            {
                // The reply is parsed as "key=value" pairs joined by "&". A result of "ng" shows
                // errmsg and returns false, and any other result returns true. A pair without "="
                // or a repeated key throws, which also ends in false.
                String response = postToSvc(httpSvc, hotShare_Url, "softwarename=alibridge&type=checkhotshareauth&username=" + userAgent.user+"&hottype="+hottype);
                string[] strArr = response.Split('&');
                Hashtable htResp = new Hashtable();
                foreach (string tempStr in strArr)
                {
                    string[] strArr2 = tempStr.Split('=');
                    htResp.Add(strArr2[0], strArr2[1]);
                }
                if ("ng".Equals(htResp["result"]))
                {
                    message((String)htResp["errmsg"]);
                    return false;
                }
                string timeleft = (String)htResp["timeleft"];
                return true;
            }
            catch (Exception ex)
            {
                message("[checkHotShareAuth]出错：" + ex.ToString());
                return false;
            }
        }

        #endregion

        #region 转换內容，URL

        /// <summary>
        /// 更改正在转换的html，主要指3次内容转换中的最终转换结果
        /// </summary>
        /// <param name="html"></param>
        public void ChgConvertWbContent(string html)
        {
            try
            {
                // Calls from worker threads are re-posted to the UI thread with BeginInvoke, which
                // does not wait. The method returns before the browser body changes.
                if (this.InvokeRequired)
                {
                    ChgConvertWbContentDelegate d = ChgConvertWbContent;
                    this.BeginInvoke(d, new object[] { html });
                    return;
                }
                // Replaces the whole body of the conversion browser with the given HTML.
                IHTMLDocument2 doc = (IHTMLDocument2)webBrowserConvert.Document.DomDocument;
                doc.body.innerHTML = html;
            }
            catch (Exception ex)
            {
                message("[ChgConvertWbContent]出错：" + ex.ToString());
            }
        }

        //同步控件
        public void UrlConvert(string html)
        {
            try
            {
                // Uses the same UI-thread marshaling as ChgConvertWbContent. The conversion
                // browser is always updated first, and convertType then picks the extra step. A
                // value outside 1 to 6 only updates that browser.
                if (this.InvokeRequired)
                {
                    UrlConvertDelegate d = UrlConvert;
                    this.BeginInvoke(d, new object[] { html });
                    return;
                }
                IHTMLDocument2 doc = (IHTMLDocument2)webBrowserConvert.Document.DomDocument;
                doc.body.innerHTML = html;

                if (convertType == 1)
                {
                    // Type 1 also copies the HTML into the send-content browser and switches to
                    // the send tab.
                    IHTMLDocument2 doc2 = (IHTMLDocument2)webBrowserSendContent.Document.DomDocument;
                    doc2.body.innerHTML = html;
                    tabControlMain.SelectedIndex = Util.TABIDX_SNDHP; //选中发送内容选项卡
                }
                else if (convertType == 2)
                {
                    // Types 2 and 4 put the HTML on the clipboard. The two types differ only in
                    // the success message.
                    bool b = Util.setHtmlToClipBoard(html, out errMsg);
                    if (!b)
                    {
                        message("复制失败！" + errMsg);
                    }
                    else
                    {
                        message("复制成功，可以直接粘贴！");
                    }

                }
                else if (convertType == 3)
                {
                    IHTMLDocument2 doc2 = (IHTMLDocument2)webBrowserSendContent.Document.DomDocument;
                    doc2.body.innerHTML = html;

                    tabControlMain.SelectedIndex = Util.TABIDX_SNDHP; //选中发送内容选项卡

                    // Type 3 does what type 1 does, then selects the first send sub-tab and
                    // empties the conversion browser.
                    tabControlSnd.SelectedIndex = 0;
                    IHTMLDocument2 convertHp = (IHTMLDocument2)webBrowserConvert.Document.DomDocument;
                    convertHp.body.innerHTML = "";
                }
                else if (convertType == 4)
                {
                    bool b = Util.setHtmlToClipBoard(html, out errMsg);
                    if (!b)
                    {
                        message("复制失败！" + errMsg);
                    }
                    else
                    {
                        message("生成朋友圈淘口令完成，可以点击下面的【优惠券】和【推广链接】直接复制！");
                    }
                }
                else if (convertType == 5)
                {
                    // Types 5 and 6 hand off to processHotShare with modes 3 and 4.
                    processHotShare(3);

                }
                else if (convertType == 6)
                {
                    processHotShare(4); //一键热销宝贝定时任务处理

                }
            }
            catch (Exception ex)
            {
                message("[UrlConvert]出错：" + ex.ToString());
            }
        }

        //替换文件内容中url为帐户联盟推广链接，非同步控件
        private ArrayList parseUrl(string txt)
        {
            try
            {
                //初始化变量
                hotShareItemId = "";
                // These shared fields are filled by changeUrl and later steps for a single run, so
                // each run must start with them cleared. Otherwise values from the previous
                // content would leak into this one.
                hotShareTitle = "";
                hotSharePic = "";
                hotSharePrice = 0.0f;
                hotShareCopon = 0.0f;
                hotShareCmsrate = 0.0f;
                couponTaokouling = "";
                promotTaokouLing = "";
                ulandTaokouLing = "";

                ArrayList urlChangeList = new ArrayList();
                Regex r = new Regex(urlReg);
                MatchCollection mc = r.Matches(txt);

                int count = 1;

                // Links are converted one by one in the order they appear, and the progress
                // message counts from 1.
                foreach (Match m in mc)
                {
                    message("正在处理第【" + count + "】个链接！");

                    UrlChange urlChange = new UrlChange();
                    urlChange.orgUrl = m.Value;

                    // radioButtonHiCms.Checked is passed as isHiCms to choose how item links are
                    // converted.
                    urlChange = changeUrl(urlChange, radioButtonHiCms.Checked);
                    if (urlChange == null || urlChange.newUrl == null || "".Equals(urlChange.newUrl.Trim()))
                    {
                        // A single failed or empty conversion abandons the whole batch with null
                        // instead of returning a partial list. Text with no links gives an empty
                        // list.
                        return null;
                    }
                    urlChangeList.Add(urlChange);

                    count++;
                }
                
                return urlChangeList;
            }
            catch (Exception ex)
            {
                message("[parseUrl]出错！" + ex.ToString());
                return null;
            }
        }

        //根据链接类型判断发送内容模式1普通模式 2优惠券模式 3产品模式 4手淘2合1模式
        public int getSendContentType(ArrayList urlChangeList)
        {
            // Entries of type 0 and 3 do not affect the result. Coupon plus item gives 4, coupon
            // only gives 2, item only gives 3, and a list with neither gives 1. A null or empty
            // list gives 0.
            if (urlChangeList == null || urlChangeList.Count == 0)
            {
                return 0;
            }
            bool hasCoupon = false;
            bool hasItem = false;
            foreach (UrlChange urlChange in urlChangeList)
            {
                if (urlChange.urlType == 1)
                    hasCoupon = true;
                if (urlChange.urlType == 2)
                    hasItem = true;
            }

            if (hasCoupon && hasItem)
            {
                return 4;
            }
            else if (hasCoupon && !hasItem)
            {
                return 2;
            }
            else if (!hasCoupon && hasItem)
            {
                return 3;
            }
            else
            {
                return 1;
            }
        }

        #endregion
        /// <summary>
        /// 转换url，链接类型：0：一般链接(无需转换)，1：优惠券链接，2：商品链接，3：活动推广链接/店铺推广链接
        /// </summary>
        /// <param name="urlChange"></param>
        /// <param name="isHiCms"></param>
        /// <returns></returns>
        private UrlChange changeUrl(UrlChange urlChange, bool isHiCms)//汇总分析转换的链接类型
        {
            // The link is classified in two passes. The first pass looks only at the link text. If
            // nothing matches, the second pass classifies the address that TaobaoSvc.GetHttpURL
            // returns for it. Within each pass the order of the checks decides the type, because
            // the later, broader host tests would also match the earlier cases.
            String url = urlChange.orgUrl;
            try
            {
                if ((url.Contains("taobao.com") || url.Contains("tmall.com") || url.Contains("yao.95095.com")) && url.Contains("item.htm") && url.Contains("id="))//汇总分析产品链接
                {
                    message("产品链接：" + url);
                    urlChange.urlType = 2;
                    // Pairs the link with its tracking-free form through addToPidRmArrList before
                    // conversion. The pass-two branches pair the original link with the cleaned
                    // resolved address.
                    addToPidRmArrList(url, Util.removeAliTrack(url));
                    ItemProUrl itemProUrl = itemUrlTrans(url, isHiCms, aliCookie);
                    urlChange.newUrl = itemProUrl.proUrl;
                    urlChange.itemUrl = url;
                    urlChange.taokouLing = itemProUrl.taokouling;

                    return urlChange;
                }
                else if (url.Contains("detail.ju.taobao.com"))
                {
                    message("聚划算链接：" + url);
                    urlChange.urlType = 2;
                    addToPidRmArrList(url, Util.removeAliTrack(url));
                    // wxMode selects the WeChat site and adzone ids; otherwise the cm ids are
                    // used. In WeChat mode the converted link also gets a kouling, which is stored
                    // in promotTaokouLing.
                    if (wxMode)
                    {
                        urlChange.newUrl = AlimamaSvc.urlTrans(wxSiteId, wxAdzoneId, Util.removeAliTrack(url), aliCookie);
                        promotTaokouLing = getTaokouling(urlChange.newUrl);
                        urlChange.taokouLing = promotTaokouLing;
                        return urlChange;

                    }
                    else
                    {
                        urlChange.newUrl = AlimamaSvc.urlTrans(cmSiteId, cmAdzoneId, Util.removeAliTrack(url), aliCookie);
                        return urlChange;
                    }

                }
                else if (url.Contains("uland.taobao.com/quan"))
                {
                    message("优惠券链接：" + url);
                    // Coupon links are not converted: newUrl keeps the link itself. The mobile and
                    // PC claim links are built from its seller and activity ids, and the coupon is
                    // recorded in hasCouponUrl and couponUrl.
                    urlChange.urlType = 1;
                    hasCouponUrl = true;
                    couponUrl = url;
                    urlChange.newUrl = url;
                    //优惠券链接转化，如果数字签名等有变化，代码就要改变，注意注意
                    urlChange.mbCouponUrl = genMbCoupon(url);
                    urlChange.pcCouponUrl = genPcCoupon(url);
                    if (wxMode)
                    {
                        // The kouling is requested with "&amp;" turned back into "&", so escaped
                        // HTML links give the same code as raw ones.
                        couponTaokouling = getTaokouling(url.Replace("&amp;", "&"));
                        urlChange.taokouLing = couponTaokouling;
                        return urlChange;
                    }
                    return urlChange;
                    
                }
                else if (url.Contains("pages.tmall.com") || url.Contains("pages.tmall.com/wow/a/act/tmall/tmc/24676") || url.Contains("1212.tmall.com") || url.Contains("huodong.taobao.com"))
                {
                    message("活动推广链接：" + url);
                    urlChange.urlType = 3;
                    addToPidRmArrList(url, Util.removeAliTrack(url));
                    if (wxMode)
                    {
                        urlChange.newUrl = AlimamaSvc.urlTrans(wxSiteId, wxAdzoneId, Util.removeAliTrack(url), aliCookie);
                        return urlChange;
                    }
                    else
                    {
                        urlChange.newUrl = AlimamaSvc.urlTrans(cmSiteId, cmAdzoneId, Util.removeAliTrack(url), aliCookie);
                        return urlChange;
                    }
                    
                }
                else if (url.Contains("err.taobao.com") || url.Contains("err.tmall.com"))
                {
                    // An error-page link returns null, which makes parseUrl abandon the whole
                    // batch.
                    message("淘宝错误页面：" + url);
                    return null;
                }
                // From here on the link is classified by the address GetHttpURL returns for it,
                // since short or redirecting links do not show their target in their text.
                String orgUrl = TaobaoSvc.GetHttpURL(url, url);
                if (orgUrl.Contains("uland.taobao.com/quan"))
                {
                    message("优惠券链接：" + orgUrl);
                    urlChange.urlType = 1;
                    hasCouponUrl = true;
                    couponUrl = orgUrl;
                    // newUrl stays the original short link, while couponUrl and the mobile and PC
                    // links are built from the resolved coupon address.
                    urlChange.newUrl = url;
                    urlChange.mbCouponUrl = genMbCoupon(orgUrl);
                    urlChange.pcCouponUrl = genPcCoupon(orgUrl);
                    if (wxMode)
                    {
                        couponTaokouling = getTaokouling(orgUrl.Replace("&amp;", "&"));
                        urlChange.taokouLing = couponTaokouling;
                        return urlChange;
                    }
                    return urlChange;
                }
                else if (orgUrl.Contains("detail.ju.taobao.com"))//聚划算链接
                {
                    message("聚划算链接：" + orgUrl);
                    urlChange.urlType = 2;
                    addToPidRmArrList(url, Util.removeAliTrack(orgUrl));
                    if (wxMode)
                    {
                        urlChange.newUrl = AlimamaSvc.urlTrans(wxSiteId, wxAdzoneId, Util.removeAliTrack(orgUrl), aliCookie);
                        promotTaokouLing = getTaokouling(urlChange.newUrl);
                        
                        urlChange.taokouLing = promotTaokouLing;
                        return urlChange;
                    }
                    else
                    {
                        urlChange.newUrl = AlimamaSvc.urlTrans(cmSiteId, cmAdzoneId, Util.removeAliTrack(orgUrl), aliCookie);
                        return urlChange;
                    }
                    
                }
                else if ((orgUrl.Contains("taobao.com") || orgUrl.Contains("tmall.com") || orgUrl.Contains("yao.95095.com")) && orgUrl.Contains("item.htm") && (orgUrl.Contains("id=")))//产品链接
                {
                    message("产品链接：" + orgUrl);
                    urlChange.urlType = 2;
                    addToPidRmArrList(url, Util.removeAliTrack(orgUrl));
                    ItemProUrl itemProUrl = itemUrlTrans(orgUrl, isHiCms, aliCookie);
                    urlChange.newUrl = itemProUrl.proUrl;
                    urlChange.itemUrl = orgUrl;
                    urlChange.taokouLing = itemProUrl.taokouling;
                 
                    return urlChange;
                }
                else if (orgUrl.Contains("item.htm?id="))//产品链接
                {
                    message("产品推广链接：" + orgUrl);
                    urlChange.urlType = 2;
                    addToPidRmArrList(url, Util.removeAliTrack(orgUrl));
                    ItemProUrl itemProUrl = itemUrlTrans(orgUrl, isHiCms, aliCookie);
                    urlChange.newUrl = itemProUrl.proUrl;
                    urlChange.itemUrl = orgUrl;
                    urlChange.taokouLing = itemProUrl.taokouling;

                    return urlChange;
                }
                //店铺推广链接
                else if (orgUrl.Contains("shop/view_shop.htm?user_number_id="))
                {
                    message("店铺推广链接：" + orgUrl);
                    urlChange.urlType = 3;
                    addToPidRmArrList(url, Util.removeAliTrack(orgUrl));
                    if (wxMode)
                    {
                        urlChange.newUrl = AlimamaSvc.urlTrans(wxSiteId, wxAdzoneId, Util.removeAliTrack(orgUrl), aliCookie);
                        return urlChange;
                    }
                    else
                    {
                        urlChange.newUrl = AlimamaSvc.urlTrans(cmSiteId, cmAdzoneId, Util.removeAliTrack(orgUrl), aliCookie);
                        return urlChange;
                    }
                    
                }
                else if (orgUrl.Contains("temai.taobao.com"))
                {
                    // These links are reported as unconvertible and kept unchanged with type 0, so
                    // they do not stop the batch.
                    message("鹊桥链接(无法转换)：" + url);
                    urlChange.urlType = 0;
                    urlChange.newUrl = url;
                    return urlChange;
                }
                else if (orgUrl.Contains("err.taobao.com") || orgUrl.Contains("err.tmall.com"))
                {
                    message("淘宝错误页面：" + orgUrl);
                    return null;
                }
                else if (orgUrl.Contains("pages.tmall.com") || orgUrl.Contains("1212.tmall.com") || orgUrl.Contains("pages.tmall.com/wow/a/act/tmall/tmc/24676") || orgUrl.Contains("huodong.taobao.com"))
                {
                    message("活动推广链接：" + orgUrl);
                    urlChange.urlType = 3;
                    addToPidRmArrList(url, Util.removeAliTrack(orgUrl));
                    if (wxMode)
                    {
                        urlChange.newUrl = AlimamaSvc.urlTrans(wxSiteId, wxAdzoneId, Util.removeAliTrack(orgUrl), aliCookie);
                        return urlChange;
                    }
                    else
                    {
                        urlChange.newUrl = AlimamaSvc.urlTrans(cmSiteId, cmAdzoneId, Util.removeAliTrack(orgUrl), aliCookie);
                        return urlChange;
                    }

                }
                else if (orgUrl.Contains("taobao.com") || orgUrl.Contains("tmall.com") || orgUrl.Contains("yao.95095.com") || orgUrl.Contains("alitrip.com"))//alitrip.com为机票链接
                {
                    message("活动推广链接：" + orgUrl);
                    urlChange.urlType = 3;
                    addToPidRmArrList(url, Util.removeAliTrack(orgUrl));
                    if (wxMode)
                    {
                        urlChange.newUrl = AlimamaSvc.urlTrans(wxSiteId, wxAdzoneId, Util.removeAliTrack(orgUrl), aliCookie);
                        return urlChange;
                    }
                    else
                    {
                        urlChange.newUrl = AlimamaSvc.urlTrans(cmSiteId, cmAdzoneId, Util.removeAliTrack(orgUrl), aliCookie);
                        return urlChange;
                    }

                }
                else
                {
                    // Links to other sites are kept as they are with type 0.
                    message("一般链接(无需转换)：" + orgUrl);
                    urlChange.urlType = 0;
                    urlChange.newUrl = url;
                    return urlChange;
                }
            }
            catch (Exception ex)
            {
                string exStr = ex.ToString();
                // Both failure paths return null, so any exception here abandons the batch in
                // parseUrl. Network errors get a shorter message suggesting that the user try
                // again.
                if (exStr.Contains("System.Net.WebException"))
                {
                    message("[changeUrl]出错，估计是一时网络问题，也可能是短网址问题，一般重试即可解决问题，需要转换的链接：【" + url + "】，");
                    return null;
                }
                message("[changeUrl]出错！需要转换的链接：【" + url + "】，" + ex.ToString());
                return null;
            }
        }
        //生成PC端优惠券领取链接
        public string genPcCoupon(string url)
        {
            // URL-decodes first, so encoded separators such as %3D become "=". It then renames
            // seller_id= and activity_id= to their camelCase forms, so seller_id=S9 becomes
            // sellerId=S9 and one extraction handles both spellings.
            string tempUrl = System.Web.HttpUtility.UrlDecode(url).Replace("seller_id=", "sellerId=").Replace("activity_id=", "activityId=");
            string seller_id = Tools.getJsonValue(tempUrl, 0, "sellerId=", "&");
            string activity_id = Tools.getJsonValue(tempUrl, 0, "activityId=", "&");
            // Builds the PC claim link with scene=taobao_shop from the two extracted ids. A
            // missing id leaves its slot filled with whatever getJsonValue returned.
            string couponUrlFormat = "http://taoquan.taobao.com/coupon/unify_apply.htm?sellerId={seller_id}&activityId={activity_id}&scene=taobao_shop";
            return couponUrlFormat.Replace("{seller_id}", seller_id).Replace("{activity_id}", activity_id);
        }
        //生成手机端优惠券链接
        public string genMbCoupon(string url)
        {
            // Uses the same decoding and renaming as genPcCoupon. Only the output format differs:
            // this one is the mobile uland detail link with sellerId listed before activityId.
            string tempUrl = System.Web.HttpUtility.UrlDecode(url).Replace("seller_id=", "sellerId=").Replace("activity_id=", "activityId=");
            string seller_id = Tools.getJsonValue(tempUrl, 0, "sellerId=", "&");
            string activity_id = Tools.getJsonValue(tempUrl, 0, "activityId=", "&");
            string couponUrlFormat = "http://uland.taobao.com/quan/detail?sellerId={seller_id}&activityId={activity_id}";
            return couponUrlFormat.Replace("{seller_id}", seller_id).Replace("{activity_id}", activity_id);
        }

    }
}
