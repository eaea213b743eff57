using System;
using System.Collections.Generic;
using System.Text;
using common;
using System.IO;
using Newtonsoft.Json;
using System.Data;
using System.Collections;
using System.Web;
using System.Net;
using System.Threading;

namespace 鹊桥采集
{
    /// <summary>
    /// Every member is static, so the fields below are shared by every thread that runs one of the
    /// loops.
    /// </summary>
    public class UploadFollowSend
    {
        public static float ZIPPER = 0.8f;
        /// <summary>
        /// Endpoint that uploadHotShare posts the hot-share record to once its files are on the
        /// server; built from CUtil.QY_SELHOT_HOST when the class is first used.
        /// </summary>
        public static String selHotShare_Url = "http://" + CUtil.QY_SELHOT_HOST + ":80/updhotshare.php";


        /// <summary>
        /// Milliseconds between polling passes of the download loops, 60000 being one minute. The
        /// loops overwrite it with adminfollowsendinterval whenever an admin.txt file sits in the
        /// working directory.
        /// </summary>
        public static int followsendinterval = 60000;
        public static int adminfollowsendinterval = 60000;

        /// <summary>
        /// Last answer of the getlastfollowsndid query. downloadFollowSend skips fetching the list
        /// while the server keeps returning this same value.
        /// </summary>
        public static String lastFollowSndId = "";

        /// <summary>
        /// Map from item id to ItemCheck, replaced by a fresh table on every pass of
        /// downloadFollowCheck; only the first line seen for an id is kept.
        /// </summary>
        public static Hashtable restrictItemTbl = new Hashtable();

        /// <summary>
        /// Shape of the top-list JSON read by downloadFollowSendXuandan; all values are kept as
        /// strings, and error is tested on the raw reply text before deserializing.
        /// </summary>
        public class XuandanBangDanObject
        {
            public String error;
            public String total_num;
            public List<XuandanBangDanItem> data;
        }
        /// <summary>
        /// One entry of that list; GoodsLink also feeds getItemId, and ActLink is HTML-escaped
        /// before it goes into the post.
        /// </summary>
        public class XuandanBangDanItem
        {
            public String GoodsName;
            public String GoodsLink;
            public String ActLink;
            public String GoodsPrice;
            public String LastPrice;
            public String TjRemark;
            public String ImgUrl;
        }

        /// <summary>
        /// Uploads one HTML post with its local pictures and returns true once the server has
        /// accepted every file and the completion call. An exception returns false with its text in
        /// errMsg. The upload and completion loops have no attempt limit, so the call blocks until
        /// the server answers ok.
        /// </summary>
        public static bool uploadFollowSend(String username, String html, bool isFirst, out String errMsg)
        {
            // A first upload is always filed under a fixed account name instead of the caller's.
            if (isFirst) { username = "sampleuser"; }

            String tmpFollowsendDir = Directory.GetCurrentDirectory() + "\\config\\临时文件夹\\followsend";
            if (!Directory.Exists(tmpFollowsendDir))
            {
                Directory.CreateDirectory(tmpFollowsendDir);
            }
            // fid is a second-resolution timestamp that names both the temporary folder and the
            // upload batch on the server; two calls in the same second share one folder.
            String fid = Tools.getDateStr("yyyyMMddHHmmss");
            String fidTmpDir = tmpFollowsendDir + "\\" + fid;
            if (!Directory.Exists(fidTmpDir))
            {
                Directory.CreateDirectory(fidTmpDir);
            }
            try
            {
                //替换html代码 把<img 替换成<IMG
                html = html.Replace("<img", "<IMG").Replace("<IMG", "<IMG {fsize}");
                //复制图片到临时文件夹 并替换图片真实地址到代码中图片地址
                int imgTagBeginIndex = 0;

                // Every IMG tag first gets a {fsize} placeholder, filled below with its own copied
                // file's byte count so the receiving side can check its downloads.
                while ((imgTagBeginIndex = html.IndexOf("<IMG", imgTagBeginIndex)) != -1)
                {
                    String imgSrc = getImgSrc(html, imgTagBeginIndex);
                    if (imgSrc.StartsWith("file:///"))
                    {   //<img xxx src=file:///C:/xx.jpg />
                        String sourceFilename = HttpUtility.UrlDecode(imgSrc.Replace("file:///", "").Replace("/", "\\")).Replace("%20", " ");
                        // The copy gets a millisecond timestamp name with the source extension, so
                        // two pictures named a.jpg in different source folders cannot collide in
                        // the flat batch folder.
                        String destFilename = fidTmpDir + "\\" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + sourceFilename.Substring(sourceFilename.LastIndexOf("."));
                        bool fileExists = File.Exists(destFilename);
                        // If that name is already taken, a name with the millisecond part plus one
                        // is tried until a free one turns up.
                        while (fileExists)
                        {
                            destFilename = fidTmpDir + "\\" + DateTime.Now.ToString("yyyyMMddHHmmss") + (int.Parse(DateTime.Now.ToString("fff")) + 1) + sourceFilename.Substring(sourceFilename.LastIndexOf("."));
                            fileExists = File.Exists(destFilename);
                        }
                        try
                        {
                            // A picture that cannot be copied keeps its original src and an
                            // unfilled {fsize} placeholder; the empty catch lets the loop go on.
                            File.Copy(sourceFilename, destFilename);

                            html = html.Replace(imgSrc, "{LCL_DIR}" + destFilename.Substring(destFilename.LastIndexOf("\\") + 1));
                            // Searching from this tag's start finds this tag's own placeholder,
                            // because each IMG got one directly after its name.
                            int fsizeIdx = html.IndexOf("{fsize}", imgTagBeginIndex);
                            html = html.Remove(fsizeIdx, 7).Insert(fsizeIdx, " fsize=\"" + new FileInfo(destFilename).Length + "\" ");
                        }
                        catch (Exception)
                        {
                        }
                    }
                    // Stepping one past the tag start makes the next IndexOf find the following
                    // tag instead of this one again.
                    imgTagBeginIndex++;
                }
                //存储内容文件
                String contFilename = fidTmpDir + "\\content.html";
                //删除div标签
                html = html.Replace("<DIV>", "").Replace("</DIV>", "").Replace("<div>", "").Replace("</div>", "");

                // content.html is written in GB2312, the encoding getImglist later reads it with.
                FileUtil.writeToFile(contFilename, html, System.Text.Encoding.GetEncoding("GB2312"));
                //依次上传文件到服务器

                String result = "";
                // Every file in the batch folder is sent, pictures and content.html alike, each
                // with its byte size so the server can compare what it received.
                foreach (String source in Directory.GetFiles(fidTmpDir))
                {
                    while (true)
                    {
                        HttpRequestClient hrc = new HttpRequestClient();
                        FileInfo source_info = new FileInfo(source);
                        hrc.SetFieldValue("data", "type=uploadfile&username=" + username + "&fid=" + fid + "&fsize=" + source_info.Length);
                        hrc.SetFieldValue("upfile", source, "application/octet-stream");

                        // fsizenotmach means the server got a different size, and the file is sent
                        // again at once; any answer other than ok waits 1.5 seconds before the
                        // next try.
                        hrc.Upload(CUtil.QY_FOLLOW_SEND, out result);
                        //fsizenotmach 文件大小不对
                        if ("fsizenotmach".Equals(result))
                        {
                            continue;
                        }
                        if ("ok".Equals(result))
                        {
                            break;
                        }
                        Thread.Sleep(1500);
                    }
                }
                //完成本次上传
                while (true)
                {
                    HttpRequestClient hrc = new HttpRequestClient();
                    // The completion call tells the server the batch is whole; a first upload uses
                    // its own type and an isFirst flag.
                    if (isFirst)
                    {
                        hrc.SetFieldValue("data", "type=completeuploadfirst&datatype=followsend&username=" + username + "&fid=" + fid
                            + "&isFirst=" + 1);
                    }
                    else
                    {
                        hrc.SetFieldValue("data", "type=completeupload&datatype=followsend&username=" + username + "&fid=" + fid);
                    }
                    hrc.Upload(CUtil.QY_FOLLOW_SEND, out result);
                    if ("ok".Equals(result))
                    {
                        break;
                    }
                    Thread.Sleep(1500);
                }
                errMsg = "";
                return true;
            }
            catch (Exception e)
            {
                errMsg = e.ToString();
                return false;
            }
        }

        /// <summary>
        /// Uploads a hot-share post. Pictures are copied into a batch folder and their src values
        /// rewritten, the files are sent to the upload page, and then a record for hotShare is
        /// posted to selHotShare_Url. Each file upload and the record post get one retry; a second
        /// failure returns false with the server's answer in errMsg, and an exception returns false
        /// with its text.
        /// </summary>
        public static bool uploadHotShare(String username, HotShare hotShare, String html, int type, out String errMsg)
        {
            String tmpFollowsendDir = Directory.GetCurrentDirectory() + "\\config\\临时文件夹\\addHotShare";
            if (!Directory.Exists(tmpFollowsendDir))
            {
                Directory.CreateDirectory(tmpFollowsendDir);
            }
            String fid = Tools.getDateStr("yyyyMMddHHmmss");
            String fidTmpDir = tmpFollowsendDir + "\\" + fid;
            if (!Directory.Exists(fidTmpDir))
            {
                Directory.CreateDirectory(fidTmpDir);
            }
            try
            {
                //替换html代码 把<img 替换成<IMG
                html = html.Replace("<img", "<IMG");
                //复制图片到临时文件夹 并替换图片真实地址到代码中图片地址
                if (type == 0)//拷贝文字模式图片
                {
                    // With type 0 every copied picture's src is set to hotShare.pic, so the post
                    // shows the item's own picture address while the copies are still uploaded.
                    int imgTagBeginIndex = 0;
                    while ((imgTagBeginIndex = html.IndexOf("<IMG", imgTagBeginIndex)) != -1)
                    {
                        String imgSrc = getImgSrc(html, imgTagBeginIndex);
                        if (imgSrc.StartsWith("file:///"))
                        {   //<img xxx src=file:///C:/xx.jpg />
                            String sourceFilename = HttpUtility.UrlDecode(imgSrc.Replace("file:///", "").Replace("/", "\\")).Replace("%20", " ");
                            // The four random characters after the millisecond stamp keep names
                            // apart when several pictures are copied within the same millisecond.
                            String destFilename = fidTmpDir + "\\" + Tools.getDateStr("yyyyMMddHHmmssfff") + CharTool.genRdmChar(4) + Tools.getFileExt(sourceFilename);
                            try
                            {
                                File.Copy(sourceFilename, destFilename);
                                html = html.Replace(imgSrc, hotShare.pic);
                            }
                            catch (Exception)
                            {
                            }
                        }
                        imgTagBeginIndex++;
                    }
                }
                else //拷贝好物爆款和公司专属的图片
                {
                    // Any other type writes into the HTML the address each file will have once
                    // uploaded into the selhotshare/<fid> folder.
                    int imgTagBeginIndex = 0;
                    while ((imgTagBeginIndex = html.IndexOf("<IMG", imgTagBeginIndex)) != -1)
                    {
                        String imgSrc = getImgSrc(html, imgTagBeginIndex);
                        if (imgSrc.StartsWith("file:///"))
                        {   //<img xxx src=file:///C:/xx.jpg />
                            String sourceFilename = HttpUtility.UrlDecode(imgSrc.Replace("file:///", "").Replace("/", "\\")).Replace("%20", " ");
                            String imgFileName = Tools.getDateStr("yyyyMMddHHmmssfff") + CharTool.genRdmChar(4) + Tools.getFileExt(sourceFilename);
                            String destFilename = fidTmpDir + "\\" + imgFileName;
                            try
                            {
                                File.Copy(sourceFilename, destFilename);
                                html = html.Replace(imgSrc, "http://hot.selhot.example/selhotshare/" + fid + "/" + imgFileName);
                            }
                            catch (Exception)
                            {
                            }
                        }
                        imgTagBeginIndex++;
                    }
                }

                //存储内容文件
                String contFilename = fidTmpDir + "\\hot.html";
                FileUtil.writeToFile(contFilename, html, System.Text.Encoding.GetEncoding("GB2312"));
                //依次上传文件到服务器

                String result = "";
                // Files are sent one by one into the selhotshare/<fid> folder on the upload page.
                foreach (String source in Directory.GetFiles(fidTmpDir))
                {
                    // With type 0 only .jpg and .png copies are sent and hot.html stays local; the
                    // test looks for the extension anywhere in the lowercased path, and a path
                    // containing .gif is always skipped.
                    if (type == 0)
                    {
                        if ((!source.ToLower().Contains(".jpg") && !source.ToLower().Contains(".png"))
                            || source.ToLower().Contains(".gif"))
                        {
                            continue;
                        }
                    }
                    HttpRequestClient hrc = new HttpRequestClient();
                    hrc.SetFieldValue("data", "type=uploadfile&destfolder=selhotshare/" + fid);
                    hrc.SetFieldValue("upfile", source, "application/octet-stream");

                    hrc.Upload("http://" + CUtil.QY_SELHOT_HOST + "/uploadfile.php", out result);
                    // One retry with a fresh client; a second non-ok answer stops the whole
                    // upload.
                    if (!"ok".Equals(result))
                    {
                        //重试一次
                        hrc = new HttpRequestClient();
                        hrc.SetFieldValue("data", "type=uploadfile&destfolder=selhotshare/" + fid);
                        hrc.SetFieldValue("upfile", source, "application/octet-stream");
                        hrc.Upload("http://" + CUtil.QY_SELHOT_HOST + "/uploadfile.php", out result);
                        if (!"ok".Equals(result))
                        {
                            errMsg = result;
                            return false;
                        }
                    }
                }
                HttpService hs = new HttpService();

                // hid carries the batch fid so the record points at the uploaded folder; hottype 9
                // and typeid 99 are sent as fixed values.
                result = hs.postHotShare(selHotShare_Url, "softwarename=alibridge&type=addhotshare&hottype=9&username=" + username + "&hid=" + fid + "&itemid=" + hotShare.itemid + "&title=" + hotShare.title + "&coupon=" + hotShare.coupon + "&price=" + hotShare.price + "&cmsRate=" + hotShare.cmsRate + "&picurl=" + hotShare.pic + "&typeid=99");

                if (!"ok".Equals(result))
                {
                    //重试一次
                    result = hs.postHotShare(selHotShare_Url, "softwarename=alibridge&type=addhotshare&hottype=9&username=" + username + "&hid=" + fid + "&itemid=" + hotShare.itemid + "&title=" + hotShare.title + "&coupon=" + hotShare.coupon + "&price=" + hotShare.price + "&cmsRate=" + hotShare.cmsRate + "&picurl=" + hotShare.pic + "&typeid=99");
                    if (!"ok".Equals(result))
                    {
                        errMsg = result;
                        return false;
                    }
                }
                errMsg = "";
                return true;
            }
            catch (Exception e)
            {
                errMsg = e.ToString();
                return false;
            }
        }

        /// <summary>
        /// Downloads every picture of topItemContent into path, points each tag at its saved copy
        /// through Tools.getHttpPath, saves the rewritten HTML as filename in GB2312 and returns
        /// it. Any failure, such as a download error or a src without a dot, returns an empty
        /// string and leaves the files saved so far.
        /// </summary>
        public static String downloadTopItem(String path, String filename, String topItemContent)
        {
            try
            {
                if (!System.IO.Directory.Exists(path))
                    System.IO.Directory.CreateDirectory(path);

                System.Net.WebClient wc = new System.Net.WebClient();

                topItemContent = topItemContent.Replace("<img", "<IMG");
                //复制图片到临时文件夹 并替换图片真实地址到代码中图片地址

                int imgTagBeginIndex = 0;
                // Unlike the upload methods, every src is fetched with WebClient, whatever its
                // scheme.
                while ((imgTagBeginIndex = topItemContent.IndexOf("<IMG", imgTagBeginIndex)) != -1)
                {
                    String imgSrc = getImgSrc(topItemContent, imgTagBeginIndex);

                    // The saved name is a millisecond timestamp, four random characters and the
                    // extension taken from the last dot of the src.
                    String destFilename = path + "\\" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + CharTool.genRdmChar(4) + imgSrc.Substring(imgSrc.LastIndexOf("."));
                    wc.DownloadFile(imgSrc, destFilename);
                    topItemContent = topItemContent.Replace(imgSrc, Tools.getHttpPath(destFilename));
                    imgTagBeginIndex++;
                }
                //存储内容文件
                String contFilename = path + "\\" + filename;
                FileUtil.writeToFile(contFilename, topItemContent, System.Text.Encoding.GetEncoding("GB2312"));
                return topItemContent;
            }
            catch (Exception)
            {
            }
            return "";
        }

        public static bool uploadItemImg(String username, String itemid, String html, out String result)
        {

            //首先把第一张图片上传到服务器
            String tmpFollowsendDir = Directory.GetCurrentDirectory() + "\\config\\临时文件夹\\topitem";
            if (!Directory.Exists(tmpFollowsendDir))
            {
                Directory.CreateDirectory(tmpFollowsendDir);
            }
            // fid follows the same 14-character pattern as the other batch names but is taken
            // straight from DateTime.Now.
            String fid = DateTime.Now.ToString("yyyyMMddHHmmss");
            String fidTmpDir = tmpFollowsendDir + "\\" + fid;
            if (!Directory.Exists(fidTmpDir))
            {
                Directory.CreateDirectory(fidTmpDir);
            }
            try
            {
                System.Drawing.Image image_haodanku = null;
                // Looks the item up by id in an external keyword-item API; the failure text in its
                // reply means no record, and then no replacement picture is prepared.
                String haodanku_json = common.HttpService.PostHttp("http://v2.api.haodanku.com/get_keyword_items/apikey/YOUR_API_KEY/keyword/" + itemid + "/back/10/sort/0/cid/0", "",
                        "application/x-www-form-urlencoded; charset=UTF-8");
                if (!haodanku_json.Contains("数据已获取完毕或获取数据失败"))
                {
                    AliBridgeSmpForm.HaoDanKuObj haodanku_obj = JsonConvert.DeserializeObject<AliBridgeSmpForm.HaoDanKuObj>(haodanku_json);
                    // The replacement picture's address is built from the record's itempic_copy
                    // field.
                    String image_haodanku_url = "http://img.haodanku.com/" + haodanku_obj.data.itempic_copy;
                    WebRequest req_haodanku = WebRequest.Create(image_haodanku_url);
                    // The picture is read into memory so the response can be closed; an image
                    // needs its stream for as long as it lives.
                    WebResponse rsp_haodanku = req_haodanku.GetResponse();
                    MemoryStream s_haodanku = new MemoryStream();
                    rsp_haodanku.GetResponseStream().CopyTo(s_haodanku);
                    rsp_haodanku.Close();
                    image_haodanku = System.Drawing.Image.FromStream(s_haodanku);
                }

                // Only HTML with local pictures takes the upload path; HTML that holds only web
                // content goes to getTopItemContent in the else branch.
                if (html.Contains("file:///")||html.Contains("FILE:///"))
                {
                    //替换html代码 把<img 替换成<IMG
                    html = html.Replace("<img", "<IMG").Replace("<IMG", "<IMG {fsize}");
                    //复制图片到临时文件夹 并替换图片真实地址到代码中图片地址

                    int imgTagBeginIndex = 0;
                    while ((imgTagBeginIndex = html.IndexOf("<IMG", imgTagBeginIndex)) != -1)
                    {
                        String imgSrc = getImgSrc(html, imgTagBeginIndex);
                        if (imgSrc.StartsWith("file:///"))
                        {   //<img xxx src=file:///C:/xx.jpg />
                            String sourceFilename = HttpUtility.UrlDecode(imgSrc.Replace("file:///", "").Replace("/", "\\")).Replace("%20", " ");

                            // When the looked-up picture is not square, it overwrites the local
                            // source file, so the steps below test and upload that picture instead
                            // of the pasted one.
                            if (image_haodanku != null && image_haodanku.Height != image_haodanku.Width)
                            {
                                image_haodanku.Save(sourceFilename);
                            }
                            // The file is opened through a file WebRequest built from its full
                            // path, and only its size in pixels is read. A square picture ends the
                            // whole method with false and an empty result, even after earlier
                            // pictures were uploaded.
                            WebRequest req = WebRequest.Create(Path.GetFullPath(sourceFilename));
                            using (Stream s = req.GetResponse().GetResponseStream())
                            using (System.Drawing.Image image = System.Drawing.Image.FromStream(s))
                            {
                                if (image.Height == image.Width)//天猫商品
                                {
                                    result = "";
                                    return false;
                                }
                            }


                            // Upload names put username and itemid before the millisecond stamp,
                            // e.g. u_123_ followed by the stamp and .jpg.
                            String destFilename = username+"_"+itemid + "_" + Tools.getDateStr("yyyyMMddHHmmssfff") + Tools.getFileExt(sourceFilename);
                            String destDir = fidTmpDir + "\\" + destFilename;

                            try
                            {
                                File.Copy(sourceFilename, destDir);
                                //调用服务器页面上传文件
                                String uploadResult = "";
                                // Up to three upload attempts, three seconds apart.
                                for (int i = 0; i < 3; i++)
                                {
                                    HttpRequestClient hrc = new HttpRequestClient();
                                    hrc.SetFieldValue("data", "type=uploadtopitemfile2&username="+username);
                                    hrc.SetFieldValue("upfile", destDir, "application/octet-stream");

                                    hrc.Upload("http://" + CUtil.QY_SEVER_HOST + "/uploadfile.php", out uploadResult);
                                    if (uploadResult.StartsWith("ok"))
                                    {
                                        break;
                                    }
                                    Thread.Sleep(3000);
                                }
                                if (uploadResult.StartsWith("ok"))
                                {
                                    // An answer such as okimg means success with the server folder
                                    // img: the two letters are cut off and the rest becomes the
                                    // path, giving an http src of <host>/img/<name>.
                                    uploadResult = uploadResult.Substring(2);
                                    //替换html
                                    html = html.Replace(imgSrc, "http://" + CUtil.QY_SEVER_HOST + "/" + uploadResult + "/" + destFilename);

                                    // A failed upload skips this block, so that tag keeps its
                                    // local src and an unfilled placeholder.
                                    System.Drawing.Image upImage = System.Drawing.Image.FromFile(Path.GetFullPath(destDir));
                                    // The display width is capped at 500 px: an 800 px image gets
                                    // width="500", while a 320 px one keeps 320. Only this tag's
                                    // placeholder is filled.
                                    int fsizeIdx = html.IndexOf("{fsize}", imgTagBeginIndex);
                                    if (upImage.Width > 500)
                                    {
                                        html = html.Remove(fsizeIdx, 7).Insert(fsizeIdx, " width=\"500\" ");
                                    }
                                    else
                                    {
                                        html = html.Remove(fsizeIdx, 7).Insert(fsizeIdx, " width=\"" + upImage.Width + "\" ");
                                    }
                                    upImage.Dispose();
                                }

                            }
                            catch (Exception)
                            {
                            }
                        }
                        imgTagBeginIndex++;
                    }
                    // result holds the rewritten HTML; pictures whose copy or upload failed keep
                    // their local addresses.
                    result = html;
                    if (image_haodanku != null) { image_haodanku.Dispose(); }
                    return true;
                }
                else
                {
                    // HTML holding only web content is flattened to text lines and pictures; the
                    // sentinel answer marks content in a form that is not handled and becomes
                    // false.
                    result = getTopItemContent(html);
                    if (image_haodanku != null) { image_haodanku.Dispose(); }
                    if ("lantaoke.net".Equals(result))
                    {
                        return false;
                    }
                    return true;
                }
            }
            catch (Exception e)
            {
                result = e.ToString();
                return false;
            }
        }

        /// <summary>
        /// Reduces description HTML to plain lines joined by &lt;BR&gt;, with pictures put back at
        /// width 500. Content from one source host is refused, and that host name comes back as a
        /// sentinel answer. Two other hosts get a line break added after their first picture or
        /// after each link before the common cleanup.
        /// </summary>
        public static String getTopItemContent(String conStr)
        {
            if (conStr.Contains("lantaoke.net"))
            {//不支持兰桃课的图片形式
                return "lantaoke.net";
            }
            else if (conStr.Contains("zhfile.com"))
            {
                // Puts <BR> right after the first <IMG ...> tag so the picture sits on its own
                // line once breaks turn into newlines.
                int endImgIndex = conStr.IndexOf(">", conStr.IndexOf("<IMG")) + 1;
                conStr = conStr.Substring(0, endImgIndex) + "<BR>" + conStr.Substring(endImgIndex);
            }
            else if (conStr.Contains("taoyunku.com"))
            {
                // Drops single-quoted src openings and adds a break after each closing link tag.
                conStr = conStr.Replace("src='", "").Replace("</A>", "</A><BR>");
            }
            conStr = Util.processImageTag(conStr);
            // Existing newlines are removed first, so afterwards only <br>, <BR> and </p> produce
            // line breaks; the spaces added before IMG and DIV keep words apart once tags are
            // stripped.
            conStr = conStr.Replace("<img", " <IMG").Replace("<div", " <DIV").Replace("\n", "").Replace("\r", "").Replace("<br>", "\n").Replace("<BR>", "\n").Replace("<BR", "\n<BR")
                .Replace("</P>", "\n").Replace("</p>", "\n");
            conStr = CharTool.removeHtmlTag(conStr);
            // Blank lines left after tag removal are dropped here.
            conStr = removeEmptyLine(conStr);

            // {image}...{/image} markers still in the text become IMG tags with the marked text as
            // src, all shown 500 pixels wide.
            conStr = conStr.Replace("{image}", "<IMG width=\"500\" src=\"").Replace("{/image}", "\">");

            // Newlines go back to <BR> only after blank-line removal, so the result has no empty
            // lines between breaks.
            conStr = conStr.Replace("\n", "<BR>");
            return conStr;
        }

        /// <summary>
        /// Drops every line that is empty or only whitespace and joins the rest with \n, e.g. "a\n
        /// \nb\n" becomes "a\nb". If no line remains, the Substring that cuts the final newline
        /// throws and the method returns null.
        /// </summary>
        public static String removeEmptyLine(String content)
        {
            try
            {
                StringBuilder newStr = new StringBuilder();
                String[] contentArray = content.Split('\n');
                foreach (String lineStr in contentArray)
                {
                    if (lineStr == null || "".Equals(lineStr.Trim()))
                    {
                        continue;
                    }
                    newStr.Append(lineStr + "\n");
                }
                String newStrRs = newStr.ToString();
                newStrRs = newStrRs.Substring(0, newStrRs.Length - 1);
                return newStrRs;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Maps a hot-share type number to its server folder: 1 hotshare, 2 selhotshare, 3
        /// sharehotshare, 4 mutualhotshare; any other number falls back to hotshare.
        /// </summary>
        public static String getServerHotShareFolder(int hottype)
        {
            if (hottype == 1)
                return "hotshare";
            else if (hottype == 2)
                return "selhotshare";
            else if (hottype == 3)
                return "sharehotshare";
            else if (hottype == 4)
                return "mutualhotshare";
            else return "hotshare";

        }

        /// <summary>
        /// Thread loop that mirrors one user's follow-send posts from the server. It expects
        /// "username\tuusername" and on each pass checks whether the latest post id changed. If it
        /// did, it fetches the tab-separated list of batch ids and downloads each new batch into
        /// its own folder. Exceptions inside a pass are swallowed, and the loop sleeps
        /// followsendinterval and tries again.
        /// </summary>
        public static void downloadFollowSend(object f)
        {
            String par = (String)f;
            String username = par.Split('\t')[0];
            String uusername = par.Split('\t')[1];
            //操作前先检查临时文件夹是否存在
            String tmpFollowsendDir = Directory.GetCurrentDirectory() + "\\config\\临时文件夹\\follow";
            try
            {
                if (!System.IO.Directory.Exists(tmpFollowsendDir))
                {
                    System.IO.Directory.CreateDirectory(tmpFollowsendDir);
                }
            }
            catch { }
            while (true)
            {
                try
                {
                    // The admin interval takes over from the next sleep whenever admin.txt exists;
                    // removing the file later does not bring back the old value.
                    if (System.IO.File.Exists(System.IO.Directory.GetCurrentDirectory() + "\\admin.txt")) followsendinterval = adminfollowsendinterval;
                    //先检测最近是否有跟单更新
                    HttpRequestClient hrc = new HttpRequestClient();
                    String dataStr = "";
                    hrc.SetFieldValue("data", "type=getlastfollowsndid&username=" + username + "&uusername=" + uusername);
                    hrc.Upload("http://" + CUtil.QY_SEVER_HOST + "/followsend.php", out dataStr);
                    // An id answer longer than 14 characters is sent once more, and the second
                    // answer is used whatever it holds.
                    if (dataStr != null && dataStr.Length > 14)
                    { 
                        //第二次操作
                        hrc = new HttpRequestClient();
                        hrc.SetFieldValue("data", "type=getlastfollowsndid&username=" + username + "&uusername=" + uusername);
                        hrc.Upload("http://" + CUtil.QY_SEVER_HOST + "/followsend.php", out dataStr);
                    }

                    if (dataStr == null || dataStr.Equals(""))
                    {
                        Thread.Sleep(followsendinterval);
                        continue;
                    }
                    // The same id as last time means nothing new; lastFollowSndId is static, so
                    // every thread running this loop shares it.
                    if (dataStr.Equals(lastFollowSndId))
                    {
                        Thread.Sleep(followsendinterval);
                        continue;
                    }
                    lastFollowSndId = dataStr;
                    // The list request reuses the client from the id query with its data field
                    // replaced; after a failed upload it is sent one more time.
                    hrc.SetFieldValue("data", "type=getlist&username=" + username + "&uusername=" + uusername);
                    bool hr = hrc.Upload("http://" + CUtil.QY_SEVER_HOST + "/followsend.php", out dataStr);
                    if (!hr)
                    {
                        hrc.Upload("http://" + CUtil.QY_SEVER_HOST + "/followsend.php", out dataStr);
                    }
                    if (!dataStr.Equals(""))
                    {
                        bool hasBadFid = false;
                        String[] fids_code = dataStr.Split('\t');
                        foreach (String ids_val in fids_code)
                        {
                            // Every batch id should have 14 characters, the length of the
                            // yyyyMMddHHmmss stamp uploadFollowSend uses. Any other length
                            // triggers one fresh list request, and its answer is used as it comes.
                            if (ids_val.Length != 14)
                            {
                                hasBadFid = true;
                                break;
                            }
                        }
                        if (hasBadFid)
                        {
                            hrc = new HttpRequestClient();
                            hrc.SetFieldValue("data", "type=getlist&username=" + username + "&uusername=" + uusername);
                            hrc.Upload("http://" + CUtil.QY_SEVER_HOST + "/followsend.php", out dataStr);
                        }
                    }
                    if (!dataStr.Equals(""))
                    {
                        String[] fids = dataStr.Split('\t');

                        foreach (String fid in fids)
                        {
                            String downDir = tmpFollowsendDir + "\\" + fid;
                            // Ids that would resolve outside the follow folder, such as ones with
                            // .. parts, are skipped.
                            if (!isInsideDir(tmpFollowsendDir, downDir)) continue;
                            // An existing folder means the batch was handled on an earlier pass,
                            // so it is not fetched again. The folder is created before any
                            // download, so a batch that failed is not retried later.
                            if (!System.IO.Directory.Exists(downDir))
                            {
                                System.IO.Directory.CreateDirectory(downDir);
                                System.Net.WebClient wc = new System.Net.WebClient();
                                if (System.IO.File.Exists(downDir + "\\content.html")) System.IO.File.Delete(downDir + "\\content.html");
                                try
                                {
                                    wc.DownloadFile("http://" + CUtil.QY_SEVER_HOST + "/sendtask/" + username + "/" + fid + "/content.html", downDir + "\\content.html");

                                    int dlint = 0;
                                    bool inwhite = false;
                                    // While content.html still mentions a certain host, it is
                                    // fetched again every three seconds. If it still mentions that
                                    // host after four re-fetches, the batch is marked with 2.txt
                                    // instead of 0.txt and its pictures are not downloaded.
                                    while (FileUtil.readFile(downDir + "\\content.html", System.Text.Encoding.GetEncoding("GB2312")).Contains("qy.xuandan.com"))
                                    {
                                        if (dlint > 3) { inwhite = true; break; }
                                        System.Threading.Thread.Sleep(3000);
                                        System.IO.File.Delete(downDir + "\\content.html");
                                        wc.DownloadFile("http://" + CUtil.QY_SEVER_HOST + "/sendtask/" + username + "/" + fid + "/content.html", downDir + "\\content.html");
                                        dlint++;
                                    }
                                    if (inwhite) { FileUtil.writeToFile(downDir + "\\2.txt", ""); continue; }//已经在白名单中的商品修改标识

                                }
                                catch
                                {
                                    // After any error in the fetch loop, the file is fetched once
                                    // more outside any local try, so a second failure ends this
                                    // pass through the outer catch.
                                    wc.DownloadFile("http://" + CUtil.QY_SEVER_HOST + "/sendtask/" + username + "/" + fid + "/content.html", downDir + "\\content.html");
                                }
                                //修改下载内容中图片目录并得到要下载文件列表
                                ArrayList imgFileArray = getImglist(downDir + "\\content.html", fid);
                                //依次下载图片文件
                                foreach (ImgDlInfo imgdi in imgFileArray)
                                {
                                    String imgFile = downDir + "\\" + imgdi.imgFile;
                                    // Picture names from the server that would land outside the
                                    // batch folder are skipped.
                                    if (!isInsideDir(downDir, imgFile)) continue;
                                    if (System.IO.File.Exists(imgFile)) System.IO.File.Delete(imgFile);
                                    int nowrloop = 0;
                                    // Up to four tries per picture, three seconds apart; a
                                    // download error or a size different from the recorded fsize
                                    // counts as a failed try. After the fourth the loop gives up
                                    // and keeps whatever file is there. 0.txt is written after the
                                    // picture loop whether or not every picture matched.
                                    while (true)
                                    {
                                        try
                                        {
                                            wc.DownloadFile("http://" + CUtil.QY_SEVER_HOST + "/sendtask/" + username + "/" + fid + "/" + imgdi.imgFile, imgFile);
                                        }
                                        catch
                                        {
                                            nowrloop++;
                                            if (nowrloop >= 4) break;
                                            System.Threading.Thread.Sleep(3000);
                                            continue;
                                        }
                                        System.IO.FileInfo fiinfo = new System.IO.FileInfo(imgFile);
                                        if (fiinfo.Length == imgdi.fsize) {
                                            break;
                                        }
                                        System.Threading.Thread.Sleep(3000);
                                        nowrloop++;
                                        if (nowrloop < 4)
                                        {
                                            if (System.IO.File.Exists(imgFile)) System.IO.File.Delete(imgFile);
                                        }
                                        else
                                        {
                                            break;
                                        }
                                    }

                                }
                                //下载完成标记加0.txt
                                FileUtil.writeToFile(downDir + "\\0.txt", "");
                            }
                        }
                    }

                }
                catch { }
                // A full pass ends with this one interval sleep; the no-news paths above sleep on
                // their own and skip it.
                System.Threading.Thread.Sleep(followsendinterval);
            }
        }

        /// <summary>
        /// Thread loop that turns an account's collected items, read from an external listing API,
        /// into local posts; the argument is three tab-separated parts, and the third names that
        /// account. Each row becomes a folder named by its CreateDateTime, holding the picture,
        /// content.html, a 0.txt with GoodId and a priority.txt with 9. Rows whose folder already
        /// exists are skipped.
        /// </summary>
        public static void downloadFollowSend2(object f)
        {
            try
            {
                String par = (String)f;
                String username = par.Split('\t')[0];
                String uusername = par.Split('\t')[1];
                String xuandan = par.Split('\t')[2];
                //操作前先检查临时文件夹是否存在
                String tmpFollowsendDir = Directory.GetCurrentDirectory() + "\\config\\临时文件夹\\follow";
                try
                {
                    if (!System.IO.Directory.Exists(tmpFollowsendDir))
                    {
                        System.IO.Directory.CreateDirectory(tmpFollowsendDir);
                    }
                }
                catch { }
                while (true)
                {
                    try
                    {
                        //首先获取鹊桥收藏的商品

                        HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create("http://www.xuandan.com/ProvideApi/GetCollectionGoods?UserName=" + xuandan);
                        webRequest.Method = "GET";
                        string retString = string.Empty;
                        using (WebResponse webResponse = webRequest.GetResponse())
                        using (Stream stream = webResponse.GetResponseStream())
                        {
                            StreamReader responseReader = new StreamReader(stream, System.Text.Encoding.UTF8);
                            retString = responseReader.ReadToEnd();
                        }
                        // The reply text for an empty collection skips the pass; any other reply
                        // is read as a JSON array of rows.
                        if (!retString.Contains("用户暂时没有收藏"))
                        {
                            DataTable dt = JsonConvert.DeserializeObject<DataTable>(retString);

                            WebClient wc = new WebClient();
                            for (int i = 0; i < dt.Rows.Count; i++)
                            {
                                // CreateDateTime serves as the batch id, so one row maps to one
                                // folder across passes; isInsideDir keeps ids with path parts
                                // inside the follow folder.
                                String fid = dt.Rows[i]["CreateDateTime"].ToString();
                                String downDir = Directory.GetCurrentDirectory() + "\\config\\临时文件夹\\follow\\" + fid;
                                if (!isInsideDir(tmpFollowsendDir, downDir)) continue;
                                if (!System.IO.Directory.Exists(downDir))
                                {
                                    System.IO.Directory.CreateDirectory(downDir);
                                    wc.DownloadFile(dt.Rows[i]["MarketImage"].ToString(), downDir + "\\" + fid + ".jpg");
                                    FileInfo fi = new FileInfo(downDir + "\\" + fid + ".jpg");
                                    String fsize = fi.Length.ToString();
                                    String content = "<div><IMG  fsize=\"" + fsize + "\"  fsize=\"" + fsize + "\"  src=\"file:///" + downDir + "\\" + fid + ".jpg\"><br>" + dt.Rows[i]["GoodsName"].ToString() + "<br>原价" + (double.Parse(dt.Rows[i]["LastPrice"].ToString()) + double.Parse(dt.Rows[i]["ActMoney"].ToString())) + "元券后【" + dt.Rows[i]["LastPrice"].ToString() + "】元<br>领券:" + dt.Rows[i]["ActLink"].ToString().Replace("&", "&amp;") + "<br>抢购:" + dt.Rows[i]["GoodsLink"].ToString() + "<br>" + dt.Rows[i]["TjRemark"].ToString() + "</div>";
                                    FileUtil.writeToFile(downDir + "\\content.html", content);
                                    // 0.txt holds the goods id and priority.txt a fixed 9;
                                    // top-list posts from downloadFollowSendXuandan get 0 instead.
                                    FileUtil.writeToFile(downDir + "\\0.txt", dt.Rows[i]["GoodId"].ToString());
                                    FileUtil.writeToFile(downDir + "\\priority.txt", "9");
                                    System.Threading.Thread.Sleep(100);
                                }
                            }
                        }
                        if (System.IO.File.Exists(System.IO.Directory.GetCurrentDirectory() + "\\admin.txt")) followsendinterval = adminfollowsendinterval;
                    }
                    catch { }
                    System.Threading.Thread.Sleep(followsendinterval);
                }
            }
            catch { }
        }
        /// <summary>
        /// Pulls the value of the id parameter out of an item link, e.g.
        /// item.htm?a=1&amp;amp;id=123&amp;b=2 gives 123. Entities are turned back into &amp;
        /// first, then ?id=, &amp;id=, ;id= and a bare id= are tried in that order. The value runs
        /// to the next &amp; or the end; a link without id= comes back whole, and an exception
        /// gives an empty string.
        /// </summary>
        public static String getItemId(String url)
        {
            try
            {
                String id_url = url.Replace("&amp;", "&").Replace("&nbsp;", "&");

                int startIndex = id_url.IndexOf("?id=");
                int idLen = 4;
                if (startIndex == -1) startIndex = id_url.IndexOf("&id=");
                if (startIndex == -1) startIndex = id_url.IndexOf(";id=");
                // A bare id= match has three characters to skip instead of four.
                if (startIndex == -1) { startIndex = id_url.IndexOf("id="); idLen = 3; }
                if (startIndex == -1) return id_url;
                startIndex = startIndex + idLen;
                int endIndex = id_url.IndexOf("&", startIndex);
                if (endIndex == -1) endIndex = id_url.Length;
                return id_url.Substring(startIndex, endIndex - startIndex);
            }
            catch (Exception)
            {
                return "";
            }
        }
        /// <summary>
        /// Thread loop that, once a day at the hour passed as its argument, fetches a top-items
        /// list and writes each item as a local post folder. It checks the clock every half hour,
        /// and after a run it sleeps 23 hours: a run at 9:10 wakes at 8:10 the next day and polls
        /// until 9 comes round. xuandanday holds the day of month of the last run; an exception
        /// before it is set leads to a new try half an hour later.
        /// </summary>
        public static void downloadFollowSendXuandan(object f)
        {
            try
            {
                int xuandanhour = int.Parse(f.ToString());
                int xuandanday = 0;
                String tmpFollowsendDir = Directory.GetCurrentDirectory() + "\\config\\临时文件夹\\follow";
                //操作前先检查临时文件夹是否存在
                try
                {
                    if (!System.IO.Directory.Exists(tmpFollowsendDir))
                    {
                        System.IO.Directory.CreateDirectory(tmpFollowsendDir);
                    }
                }
                catch { }
                while (true)
                {
                    try
                    {
                        if (DateTime.Now.Hour == xuandanhour && xuandanday != DateTime.Now.Day)
                        {
                            //获取榜单商品

                            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create("http://api.xuandan.com/DataApi/GetTop500?type=2");

                            webRequest.Method = "GET";
                            string retString = string.Empty;
                            using (WebResponse webResponse = webRequest.GetResponse())
                            using (Stream stream = webResponse.GetResponseStream())
                            {
                                StreamReader responseReader = new StreamReader(stream, System.Text.Encoding.UTF8);
                                retString = responseReader.ReadToEnd();
                            }

                            // Only a reply containing error 0 is parsed; any other reply still
                            // counts as this day's run.
                            if (retString.Contains("\"error\":0"))
                            {
                                XuandanBangDanObject bangDan = JsonConvert.DeserializeObject<XuandanBangDanObject>(retString);
                                WebClient wc = new WebClient();
                                foreach (XuandanBangDanItem item in bangDan.data)
                                {
                                    // Each item's batch id is a millisecond timestamp; the
                                    // one-second pause after each item keeps these ids distinct.
                                    String fid = DateTime.Now.ToString("yyyyMMddHHmmssfff");
                                    String downDir = Directory.GetCurrentDirectory() + "\\config\\临时文件夹\\follow\\" + fid;
                                    if (!System.IO.File.Exists(downDir))
                                    {
                                        System.IO.Directory.CreateDirectory(downDir);
                                        wc.DownloadFile(item.ImgUrl.ToString(), downDir + "\\" + fid + ".jpg");
                                        FileInfo fi = new FileInfo(downDir + "\\" + fid + ".jpg");
                                        String fsize = fi.Length.ToString();
                                        String content = "<div><IMG  fsize=\"" + fsize + "\"  fsize=\"" + fsize + "\"  src=\"file:///" + downDir + "\\" + fid + ".jpg\"><br>" + item.GoodsName.ToString() + "<br>原价" + item.GoodsPrice + "元  券后【" + item.LastPrice.ToString() + "】元<br>领券:" + item.ActLink.ToString().Replace("&", "&amp;") + "<br>抢购:" + item.GoodsLink + "<br>" + item.TjRemark.ToString() + "</div>";
                                        // The item id for 0.txt comes from the item link through
                                        // getItemId, and priority.txt is 0 for these posts.
                                        String itemId = getItemId(item.GoodsLink);
                                        FileUtil.writeToFile(downDir + "\\content.html", content);
                                        FileUtil.writeToFile(downDir + "\\0.txt", itemId);
                                        FileUtil.writeToFile(downDir + "\\priority.txt", "0");
                                        System.Threading.Thread.Sleep(1000);
                                    }
                                }
                            }
                            xuandanday = DateTime.Now.Day;
                            if (System.IO.File.Exists(System.IO.Directory.GetCurrentDirectory() + "\\admin.txt")) followsendinterval = adminfollowsendinterval;
                            System.Threading.Thread.Sleep(82800000);//下次一天以后
                        }
                        else
                        {
                            System.Threading.Thread.Sleep(1800000);
                        }
                    }
                    catch
                    {
                        System.Threading.Thread.Sleep(1800000);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Background loop that reloads the restricted-item list into restrictItemTbl every two
        /// minutes. Each reply line is tab-separated, with the item id, title and add time in
        /// fields 1 to 3; field 0 is not read. A line with fewer than four fields throws, and the
        /// catch ends that pass.
        /// </summary>
        public static void downloadFollowCheck()
        {
            String downurl = "http://" + CUtil.QY_SEVER_HOST + ":80/followsendcheck.php";
            common.HttpService http = new common.HttpService();
            while (true)
            {
                try
                {
                    // The table is replaced before the request, so after an empty or failed reply
                    // it stays empty until a later pass succeeds.
                    restrictItemTbl = new Hashtable();
                    String retVal = http.post(downurl, "type=getitemlist&restrictflg=1");
                    if (retVal == null || retVal.Equals(""))
                    {
                        // An empty reply waits two minutes here and skips the sleep at the end, so
                        // each pass still lasts two minutes.
                        Thread.Sleep(2 * 60 * 1000);
                        continue;
                    }
                    String[] itemsLine = retVal.Split('\n');
                    foreach (String itemLine in itemsLine)
                    {
                        ItemCheck itemInfo = new ItemCheck();
                        itemInfo.itemid = itemLine.Split('\t')[1];
                        itemInfo.itemtitle = itemLine.Split('\t')[2];
                        itemInfo.addtime = itemLine.Split('\t')[3];
                        if (!restrictItemTbl.ContainsKey(itemInfo.itemid))
                        {
                            restrictItemTbl.Add(itemInfo.itemid, itemInfo);
                        }
                    }
                }
                catch { }
                Thread.Sleep(2 * 60 * 1000);
            }
        }

        public static String getImgSrc(String html, int imgTagIdx)
        {
            try
            {
                //先判断用src还是SRC
                int srcIdx = html.IndexOf("src", imgTagIdx);
                int SRCIdx = html.IndexOf("SRC", imgTagIdx);
                int tagIdx = srcIdx;
                // SRC is used when src is missing or when SRC appears first.
                if (tagIdx == -1 || (tagIdx > SRCIdx && SRCIdx != -1))
                {
                    tagIdx = SRCIdx;
                }
                int imgSrcBegin = html.IndexOf("\"", tagIdx) + 1;
                return html.Substring(imgSrcBegin, html.IndexOf("\"", imgSrcBegin) - imgSrcBegin);
            }
            catch
            {
                return "";
            }
        }

        public static ArrayList getImglist(String htmlFile, String fid)
        {
            ArrayList retArray = new ArrayList();
            StreamReader sr = new StreamReader(htmlFile, System.Text.Encoding.GetEncoding("GB2312"));
            String html = sr.ReadToEnd();
            sr.Close();
            sr.Dispose();
            int imgTagBeginIndex = 0;
            while ((imgTagBeginIndex = html.IndexOf("<IMG", imgTagBeginIndex)) != -1)
            {
                //判断图片是否是从本地拷贝的
                int localFlgIdx = html.IndexOf("{LCL_DIR}", imgTagBeginIndex);
                // A marker counts only if it comes before this tag's closing >; otherwise it
                // belongs to a later tag or is absent, and the tag is skipped.
                if (localFlgIdx == -1 || localFlgIdx > html.IndexOf(">", imgTagBeginIndex))
                {
                    imgTagBeginIndex++;
                    continue;
                }
                else
                {
                    // 9 is the length of {LCL_DIR}: src="{LCL_DIR}x.jpg" yields x.jpg, which ends
                    // at the closing quote.
                    int imgFileLen = html.IndexOf("\"", localFlgIdx) - localFlgIdx - 9;
                    String imgFile = html.Substring(localFlgIdx + 9, imgFileLen);
                    ImgDlInfo imgdi = new ImgDlInfo();
                    imgdi.imgFile = imgFile;
                    // fsize is read from this tag onward with Tools.getJsonValue; a value
                    // int.Parse cannot read throws out of the method.
                    imgdi.fsize = int.Parse(Tools.getJsonValue(html, imgTagBeginIndex, "fsize=\"", "\""));
                    retArray.Add(imgdi);

                    imgTagBeginIndex++;
                }
            }
            //修改html文件中图片地址
            //begin:获取第一个文件存储路径，并拼接出html文件中对应路径
            String desPath = Directory.GetCurrentDirectory() + "\\config\\临时文件夹\\follow\\" + fid;
            desPath = desPath.Replace("\\", "/").Replace(" ", "%20");
            //end

            html = html.Replace("{LCL_DIR}", "file:///" + desPath + "/");
            FileUtil.writeToFile(htmlFile, html, System.Text.Encoding.GetEncoding("GB2312"));
            return retArray;
        }

        /// <summary>
        /// Tells whether path resolves to a place strictly below baseDir, comparing full paths
        /// without regard to case. A separator is added to the base so a sibling such as follow2
        /// does not pass for follow, and the length test rejects the base itself. For example,
        /// follow\..\x resolves outside the base and gives false. Paths that cannot be resolved
        /// also give false.
        /// </summary>
        private static bool isInsideDir(String baseDir, String path)
        {
            try
            {
                String fullBase = Path.GetFullPath(baseDir).TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
                String fullPath = Path.GetFullPath(path);
                return fullPath.Length > fullBase.Length && fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

    }
}
