using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Media;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;
using System.Web;
using System.Windows.Forms;
using common;
using ThoughtWorks.QRCode.Codec;
using mshtml;
using System.Text;

namespace 鹊桥采集
{
    public partial class AliBridgeSmpForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Returns true only when the hid values pulled from the raw strings, joined with no
        /// separator, equal the hids of tempList joined the same way, so order and count must
        /// match. For example, raw strings "hid:a1," and "hid:b2," give "a1b2", which equals a list
        /// holding a1 then b2. An entry with an empty title forces false so that the caller treats
        /// the list as changed; any exception also yields false.
        /// </summary>
        bool isNotModified(string[] hotShareStrs, ArrayList tempList)
        {
            try
            {
                string hids = "";
                foreach (string hotShareStr in hotShareStrs)
                {
                    // Takes the text between "hid:" and the next comma in each raw string.
                    hids+=Tools.getJsonValue(hotShareStr, 0, "hid:", ",");
                }
                string lids = "";
                foreach (HotShare hs in tempList)
                {
                    if(hs.title.Equals("")) return false;
                    lids+=hs.hid;
                }
                return hids.Equals(lids);
            }
            catch (Exception e)
            {
                message("[isNotModified]出点小错，不影响使用！");
                return false;
            }
        }
        
        /// <summary>
        /// Removes every subfolder of hotShareLocalFolder whose name matches no hid in
        /// hotShareList, together with all its contents. With an empty list, every subfolder is
        /// deleted. Errors only produce a message, so a failure part way through leaves the
        /// remaining folders in place.
        /// </summary>
        void deleteInvalidHotShare(string hotShareLocalFolder, ArrayList hotShareList)
        {
            try
            {
                string[] allFolders = Directory.GetDirectories(hotShareLocalFolder);
                if(allFolders == null) return ;
                foreach (string folder in allFolders)
                {
                    // The folder name is the part after the last backslash, which is compared with
                    // each hid exactly and with case.
                    string sfile = folder.Substring(folder.LastIndexOf("\\")+1);
                    bool isExist = false;
                    foreach (HotShare hs in hotShareList)
                    {
                        if (sfile.Equals(hs.hid))
                        {
                            isExist = true;
                            break;
                        }
                    }
                    if (!isExist)
                    {
                        Directory.Delete(folder, true);
                    }
                }
            }
            catch (Exception e)
            {
                message("[deleteInvalidHotShare]出点小错，不影响使用！");
            }
        }

        /// <summary>
        /// Treats a hid as new unless hotShareList holds an entry with the same hid whose newFlg is
        /// already false. A hid that is not in the list counts as new, and an exception returns
        /// false.
        /// </summary>
        bool isNew(string hid)
        {
            try
            {
                foreach (HotShare hs in hotShareList)
                {
                    if (hs.hid.Equals(hid) && hs.newFlg == false)
                    {
                        return false;
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                message("[isNew]出错：" + e.ToString());
                return false;
            }
        }

        // 检查是否有新热销爆款
        public void CheckNewHotShare()
        {
            try
            {
                // Stops at the first entry flagged new. hasNewHotShare becomes false only when no
                // entry in hotShareList carries the flag, and this method never looks at the other
                // lists.
                for (int i = 0; i < hotShareList.Count; i++)
                {
                    if (((HotShare)hotShareList[i]).newFlg)
                    {
                        hasNewHotShare = true;
                        return;
                    }
                }
                hasNewHotShare = false;
            }
            catch
            {
                message("[CheckNewHotShare]出点小错，不影响使用！");
            }
        }

        public delegate void ShowHotShareDelegate(ArrayList hotShareList);
        /// <summary>
        /// Rebuilds the grid from the given list. Calls from other threads are queued to the UI
        /// thread through BeginInvoke and return at once, so the grid is filled later rather than
        /// before the caller continues.
        /// </summary>
        public void ShowHotShare(ArrayList hotShareList)
        {
            try
            {
                if (this.dataGridViewHotShare.InvokeRequired)
                {
                    ShowHotShareDelegate d = new ShowHotShareDelegate(ShowHotShare);
                    this.BeginInvoke(d, hotShareList);
                    return;
                }
                this.dataGridViewHotShare.Rows.Clear();
                int i = 0;
                // Each row's header shows its 1-based position, with "*" added for new entries,
                // and its Tag keeps the HotShare object so that clickHotShare can read it back.
                // The row number is also written into lp.num.
                foreach (HotShare lp in hotShareList)
                {
                    DataGridViewRow row = new DataGridViewRow();
                    this.dataGridViewHotShare.Rows.Add(row);
                    this.dataGridViewHotShare.Rows[i].HeaderCell.Value = i + 1 + (lp.newFlg ? "*" : "");
                    this.dataGridViewHotShare.Rows[i].Tag = lp;
                    this.dataGridViewHotShare[0, i].Value = lp.title;
                    this.dataGridViewHotShare[1, i].Value = lp.price;
                    this.dataGridViewHotShare[2, i].Value = lp.cmsRate;
                    // Reads the hid by position: characters 4–5 become the month, 6–7 the day, 8–9
                    // the hour and 10–11 the minute. A hid shorter than 12 characters throws, and
                    // the catch then leaves the grid partly filled.
                    this.dataGridViewHotShare[3, i].Value = lp.hid.Substring(4, 2) + "月" + lp.hid.Substring(6, 2)+"日 "+lp.hid.Substring(8, 2)+":"+lp.hid.Substring(10, 2);
                    lp.num = "" + (i + 1);
                    // Entries with a positive hot value are drawn in red.
                    if (lp.hot > 0)
                    {
                        this.dataGridViewHotShare.Rows[i].DefaultCellStyle.ForeColor = Color.Red;
                    }
                    i++;
                }
            }
            catch (Exception e)
            {
                message("[ShowHotShare]出点小错，不影响使用！");
            }
        }

        private void dataGridViewHotShare_Click(object sender, EventArgs e)
        {
            clickHotShare();
        }

        /// <summary>
        /// Shows the page saved for the current row. When the hid folder is missing, the page is
        /// downloaded first: entries with hottype 2 use downloadSelHotShare and all others use
        /// downloadHotShare. The page is then read as GB2312 and placed into the browser body. If a
        /// download is already running, the download call returns without writing hot.html, the
        /// read throws FileNotFoundException, and the catch starts the download again and asks the
        /// user to click once more.
        /// </summary>
        private void clickHotShare()
        {
            HotShare hs = null;
            try
            {
                if (dataGridViewHotShare.CurrentCell == null) return;
                hs = (HotShare)dataGridViewHotShare.CurrentRow.Tag;
                string localFolder = getHotShareLocalFolder(hs.hottype);
                string hotShareFolder = localFolder + "\\" + hs.hid;
                if (!Directory.Exists(hotShareFolder))
                {
                    if (hs.hottype == 2)
                    {
                        downloadSelHotShare(hs);
                    }
                    else
                    {
                        downloadHotShare(hs);
                    }            
                }
                string hothtml = FileUtil.readFile(localFolder + "/" + hs.hid + "/hot.html", Encoding.GetEncoding("GB2312"));
                IHTMLDocument2 doc = (IHTMLDocument2)webBrowserHotShare.Document.DomDocument;
                doc.body.innerHTML = hothtml;
                // Opening an entry clears its new flag, removes the "*" from the row header and
                // recomputes hasNewHotShare.
                hs.newFlg = false;
                dataGridViewHotShare.CurrentRow.HeaderCell.Value = dataGridViewHotShare.CurrentRow.HeaderCell.Value.ToString().Replace("*", "");
                CheckNewHotShare();
            }
            catch (Exception ex)
            {
                string errmsg = ex.ToString();
                // The exception is matched by its text, so only a missing file leads to a retry of
                // the download; every other error is just reported.
                if (errmsg.Contains("System.IO.FileNotFoundException"))
                {
                    if (hs.hottype == 2)
                    {
                        downloadSelHotShare(hs);
                    }
                    else
                    {
                        downloadHotShare(hs);
                    }
                    message("[dataGridViewHotShare_Click]爆款已经重新下载，再点一次试试！");
                }
                else
                {
                    message("[dataGridViewHotShare_Click]出错：" + ex.ToString());
                }
            }
        }

        public void downloadHotShare(HotShare hotShare)
        {
            try
            {
                if (isLoadHotShare) return;
                isLoadHotShare = true;
                string hotShareFolder = getHotShareFolder(hotShare.hottype);
                string localFolder = getHotShareLocalFolder(hotShare.hottype);
                string localHotShareFolder = localFolder + "\\" + hotShare.hid;
                if (!Directory.Exists(localHotShareFolder)) Directory.CreateDirectory(localHotShareFolder);
                // 爆款文件是GB2312（Mono的默认编码是UTF-8）
                webClient.Encoding = Encoding.GetEncoding("GB2312");
                string hothtml = webClient.DownloadString(hotShareFolder + "/" + hotShare.hid + "/hot.html");

                int curidx = 0;
                // The file name runs from just after the 9-character placeholder up to the next
                // double quote. For example, with "{LCL_DIR}a.jpg\"" found at index 100, the quote
                // is at 114, so eidx is 114-100-9 = 5 and the name is the substring at 109 of
                // length 5, "a.jpg".
                while ((curidx = hothtml.IndexOf("{LCL_DIR}", curidx)) != -1)
                {
                    int eidx = hothtml.IndexOf("\"", curidx)-curidx-9;
                    string sFile = hothtml.Substring(curidx+9, eidx);
                    string sLocaFile = localHotShareFolder + "\\" + sFile;
                    // Names that resolve outside the hid folder, such as those climbing out with
                    // "..", are skipped and not downloaded.
                    if (!isInsideFolder(localHotShareFolder, sLocaFile))
                    {
                        curidx++;
                        continue;
                    }
                    // Any existing copy is deleted first, so each download replaces the file.
                    if (File.Exists(sLocaFile)) File.Delete(sLocaFile);
                    webClient.DownloadFile(hotShareFolder + "/" + hotShare.hid + "/" + sFile, sLocaFile);
                    curidx++;
                }
                string navLocation = localHotShareFolder.Replace("\\", "/").Replace(" ", "%20");
                hothtml = hothtml.Replace("{LCL_DIR}", "file:///" + navLocation + "/");
                // Every "<IMG" tag gets width="100%" so that images fit the width of the browser
                // pane; only the upper-case spelling is matched.
                hothtml = hothtml.Replace("<IMG", "<IMG width=\"100%\" ");
                string hotSavedFile = localHotShareFolder + "\\hot.html";
                FileUtil.writeToFile(hotSavedFile, hothtml, Encoding.GetEncoding("GB2312"));
                isLoadHotShare = false;
            }
            catch (Exception ex)
            {
                isLoadHotShare = false;
                message("[downloadHotShare]出错：" + ex.ToString());
            }
        }


        /// <summary>
        /// Resolves both paths to full form and checks the prefix without regard to case. A
        /// trailing separator is added to the folder first so that a sibling folder such as
        /// "C:\x\ab" does not count as inside "C:\x\a".
        /// </summary>
        private static bool isInsideFolder(string folder, string path)
        {
            string baseFull = Path.GetFullPath(folder).TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(path);
            return full.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
        }

        public void downloadSelHotShare(HotShare hotShare)
        {
            try
            {
                if (isLoadHotShare) return;
                isLoadHotShare = true;
                string localHotShareFolder = selhotShareLocalFolder + "\\" + hotShare.hid;
                if (!Directory.Exists(localHotShareFolder)) Directory.CreateDirectory(localHotShareFolder);
                // 爆款文件是GB2312（Mono的默认编码是UTF-8）
                webClient.Encoding = Encoding.GetEncoding("GB2312");
                string hothtml = webClient.DownloadString(selhotShareFolderURL + "/" + hotShare.hid + "/hot.html");
                // Upper-casing the tag first lets a single search for "<IMG" find images written
                // in either case.
                hothtml = hothtml.Replace("<img", "<IMG");
                int curidx = 0;
                while ((curidx = hothtml.IndexOf("<IMG",curidx)) != -1)
                {
                    // Picks the earlier of "src" and "SRC" after the tag, ignoring whichever one
                    // is missing. For example, src at -1 and SRC at 50 gives 50, and src at 80
                    // with SRC at 60 gives 60. The value is then taken between the next two double
                    // quotes.
                    int sLocalValueIdx = hothtml.IndexOf("src", curidx);
                    int sLocalValueIdxC = hothtml.IndexOf("SRC", curidx);
                    int temp = sLocalValueIdx;
                    if (temp == -1 || (temp>sLocalValueIdxC && (sLocalValueIdxC!=-1)))
                    {
                        temp = sLocalValueIdxC;
                    }
                    int stIdx = hothtml.IndexOf("\"", temp) + 1;
                    int spIdx = hothtml.IndexOf("\"", stIdx);
                    string sFile = hothtml.Substring(stIdx, spIdx - stIdx);
                    string sLocaFile = localHotShareFolder + "\\" + System.DateTime.Now.ToString("yyyyMMddHHmmssfff") + sFile.Substring(sFile.LastIndexOf("."));
                    bool bl = File.Exists(sLocaFile);
                    // When a file with that time-based name already exists, the name is rebuilt
                    // from the seconds plus the millisecond count increased by one, and checked
                    // again until it is unused.
                    while (bl)
                    {
                        sLocaFile = localHotShareFolder + "\\" + System.DateTime.Now.ToString("yyyyMMddHHmmss") + (int.Parse(System.DateTime.Now.ToString("fff")) + 1) + sFile.Substring(sFile.LastIndexOf("."));
                        bl = File.Exists(sLocaFile);
                    }
                    webClient.DownloadFile(sFile, sLocaFile);
                    string navLocation = sLocaFile.Replace("\\", "/").Replace(" ","%20");
                    // Every copy of the source URL in the page is replaced, so an image used twice
                    // points to the same local file. Because the rewritten tag still begins with
                    // "<IMG", the search moves on by one character at a time.
                    hothtml = hothtml.Replace(sFile, "file:///" + navLocation);
                    curidx++;
                }
                string hotSavedFile = localHotShareFolder + "\\hot.html";
                FileUtil.writeToFile(hotSavedFile, hothtml, Encoding.GetEncoding("GB2312"));
                isLoadHotShare = false;
            }
            catch (Exception ex)
            {
                isLoadHotShare = false;
                message("[downloadSelHotShare]出错：" + ex.ToString());
            }
        }

        //搜索爆款
        private void buttonSchHotShare_Click(object sender, EventArgs e)
        {
            schHotShare();
        }

        public void focusWb(object sender, EventArgs e)
        {
            this.webBrowserHotShare.Focus();
        }

        /// <summary>
        /// Loads the search page in the browser with the keyword URL-encoded into the q parameter,
        /// then gives the browser focus.
        /// </summary>
        public void schHotShare()
        {
            webBrowserHotShare.Navigate(selhotShare_Url + "?&q=" + HttpUtility.UrlEncode(textBoxHotShareKW.Text));
            setSelHotBtn(false);
            webBrowserHotShare.Focus();
        }

        /// <summary>
        /// Searches the in-memory lists instead of the web page. With a blank keyword it reloads
        /// the list for the selected tab; otherwise it collects matches from all four lists into
        /// one result, so an entry held in more than one list appears more than once.
        /// </summary>
        public void schHotShare_old()
        {
            string schkw = textBoxHotShareKW.Text.Trim();
            if (schkw.Equals(""))
            {
                //重新加载
                if (tabControlHotShare.SelectedIndex == 0)
                {
                    ShowHotShare(hotShareList);
                }
                else if (tabControlHotShare.SelectedIndex == 1)
                {
                    ShowHotShare(selhotShareList);
                }
                else if (tabControlHotShare.SelectedIndex == 2)
                {
                    ShowHotShare(sharehotShareList);
                }
                else if (tabControlHotShare.SelectedIndex == 3)
                {
                    ShowHotShare(mutualhotShareList);
                }
            }
            else
            {
                ArrayList schHotShareList = new ArrayList();
                searchInHotShareList(schkw, hotShareList, schHotShareList);
                searchInHotShareList(schkw, selhotShareList, schHotShareList);
                searchInHotShareList(schkw, sharehotShareList, schHotShareList);
                searchInHotShareList(schkw, mutualhotShareList, schHotShareList);
                ShowHotShare(schHotShareList);
            }
        }

        /// <summary>
        /// Adds to schHotShareList every entry whose title contains all space-separated keywords,
        /// and returns that same list. A full-width space is first turned into an ordinary space so
        /// that either one separates keywords. Two spaces in a row produce an empty keyword, and
        /// because Contains("") is true, it matches every title.
        /// </summary>
        public ArrayList searchInHotShareList(string hotShareKW, ArrayList hotShareList, ArrayList schHotShareList)
        {
            hotShareKW = hotShareKW.Replace("　", " ");
            string[] kws = hotShareKW.Split(' ');
            foreach (HotShare hs in hotShareList)
            {
                int findc = 0;
                foreach (string kw in kws)
                {
                    // Stops checking at the first keyword that is missing, so findc equals the
                    // keyword count only when every keyword matched.
                    if (hs.title.Contains(kw))
                    {
                        findc++;
                    }
                    else
                    {
                        break;
                    }
                }
                if (findc == kws.Length)
                {
                    schHotShareList.Add(hs);
                }
            }
            return schHotShareList;
        }

        /// <summary>
        /// Replaces hotShareList with a new list before checking for the file, so a missing file
        /// leaves an empty list. Each non-empty line of the GB2312 file becomes a HotShare with
        /// only hid set, which is the layout saveHotShareHid writes.
        /// </summary>
        void loadSavedHotShareHid()
        {
            try
            {
                hotShareList = new ArrayList();
                if (!File.Exists(hotShareHidFile)) return;
                StreamReader sr = new StreamReader(hotShareHidFile, Encoding.GetEncoding("GB2312"));
                string line;
                while ((line = sr.ReadLine()) != null)
                {
                    if (!line.Equals(""))
                    {
                        HotShare hs = new HotShare();
                        hs.hid = line;
                        hotShareList.Add(hs);
                    }
                }
                sr.Close();
                sr.Dispose();
            }
            catch (Exception e)
            {
                message("[loadSavedHotShareHid]出点小错，不影响使用！");
            }
        }

        /// <summary>
        /// Rewrites the file from scratch with one hid per line in GB2312, the layout that
        /// loadSavedHotShareHid reads back.
        /// </summary>
        void saveHotShareHid(string hotShareHidFile, ArrayList hotShareList)
        {
            try
            {
                if (File.Exists(hotShareHidFile)) File.Delete(hotShareHidFile);
                FileStream fs = new FileStream(hotShareHidFile, FileMode.Create);
                StreamWriter sw = new StreamWriter(fs, Encoding.GetEncoding("GB2312"));
                foreach (HotShare hs in hotShareList)
                {
                    sw.WriteLine(hs.hid);
                }
                sw.Flush();
                sw.Close();
                sw.Dispose();
                fs.Close();
                fs.Dispose();
            }
            catch (Exception e)
            {
                message("[saveHotShareHid]出点小错，不影响使用！");
            }
        }

        void initWebBrowserHotSharee()
        {
            try
            {
                // Script errors are suppressed before the first navigation so that faulty pages do
                // not show error dialogs.
                this.webBrowserHotShare.ScriptErrorsSuppressed = true;

                webBrowserHotShare.Navigate(selhotShare_Url);
                webBrowserHotShare.IsWebBrowserContextMenuEnabled = false;//禁用网页浏览器组件的默认上下文菜单
            }
            catch (Exception e)
            {
                message("[initWebBrowserHotSharee]出错：" + e.ToString());
            }
        }

        /// <summary>
        /// The grid and groupBox37 are shared by all four tab pages. They are removed from the
        /// previously shown page, taken from preSelectedTabIdx, and added to the newly selected
        /// one. The tab's list is reloaded only when the keyword box is blank, so search results
        /// stay visible when switching tabs. preSelectedTabIdx must be updated last so the next
        /// switch removes the controls from the right page.
        /// </summary>
        private void tabControlHotShare_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (preSelectedTabIdx == 0)
            {
                tabPageSelfHotshare.Controls.Remove(groupBox37);
                tabPageSelfHotshare.Controls.Remove(dataGridViewHotShare);
            }
            else if (preSelectedTabIdx == 1)
            {
                tabPageSelHotShare.Controls.Remove(groupBox37);
                tabPageSelHotShare.Controls.Remove(dataGridViewHotShare);
            }
            else if (preSelectedTabIdx == 2)
            {
                tabPageShareHotShare.Controls.Remove(groupBox37);
                tabPageShareHotShare.Controls.Remove(dataGridViewHotShare);
            }
            else if (preSelectedTabIdx == 3)
            {
                tabPageMutualHotShare.Controls.Remove(groupBox37);
                tabPageMutualHotShare.Controls.Remove(dataGridViewHotShare);
            }

            if (tabControlHotShare.SelectedIndex == 0)
            {
                tabPageSelfHotshare.Controls.Add(groupBox37);
                tabPageSelfHotshare.Controls.Add(dataGridViewHotShare);
                if (textBoxHotShareKW.Text.Trim().Equals(""))
                {
                    ShowHotShare(hotShareList);
                }
            }
            else if (tabControlHotShare.SelectedIndex == 1)
            {
                tabPageSelHotShare.Controls.Add(groupBox37);
                tabPageSelHotShare.Controls.Add(dataGridViewHotShare);
                if (textBoxHotShareKW.Text.Trim().Equals(""))
                {
                    ShowHotShare(selhotShareList);
                }
            }
            else if (tabControlHotShare.SelectedIndex == 2)
            {
                tabPageShareHotShare.Controls.Add(groupBox37);
                tabPageShareHotShare.Controls.Add(dataGridViewHotShare);
                if (textBoxHotShareKW.Text.Trim().Equals(""))
                {
                    ShowHotShare(sharehotShareList);
                }
            }
            else if (tabControlHotShare.SelectedIndex == 3)
            {
                tabPageMutualHotShare.Controls.Add(groupBox37);
                tabPageMutualHotShare.Controls.Add(dataGridViewHotShare);
                if (textBoxHotShareKW.Text.Trim().Equals(""))
                {
                    ShowHotShare(mutualhotShareList);
                }
            }
            preSelectedTabIdx = tabControlHotShare.SelectedIndex;
        }

        /// <summary>
        /// Returns the URL unchanged when shortening is off. Otherwise it tries getShortUrl up to
        /// three times, waiting one second after each "error", and returns "error" if all three
        /// fail. An exception returns an empty string.
        /// </summary>
        private string getLink(string url)
        {
            try
            {
                if (checkBoxShortUrl.Checked)
                {
                    int cctimes = 0;
                    while (cctimes < 3)
                    {
                        string shortLink = getShortUrl(url);
                        if ("error".Equals(shortLink))
                        {
                            Thread.Sleep(1000);
                        }
                        else return shortLink;
                        cctimes++;
                    }
                    return "error";
                }
                else return url;
            }
            catch (Exception e)
            {
                message("[getLink]出错：" + e.ToString());
                return "";
            }
        }

        /// <summary>
        /// Passes null through unchanged, and shortens only URLs longer than 50 characters while
        /// shortening is on. There is no retry here, so the service's "error" result is returned as
        /// it is.
        /// </summary>
        private string getOnLink(string url)
        {
            try
            {
                if (url == null) return null;
                if (checkBoxShortUrl.Checked)
                {
                    if (url.Length > 50)
                    {
                        return getShortUrl(url);
                    }
                    else return url;
                }
                else return url;
            }
            catch (Exception e)
            {
                message("[getOnLink]出错：" + e.ToString());
                return "";
            }
        }

        /// <summary>
        /// Posts the URL-encoded long URL as a form field. Only a reply containing "status":0 is
        /// accepted, and its tinyurl value has backslashes removed so that JSON-escaped slashes
        /// such as "\/" become "/". Any other reply or any exception returns "error".
        /// </summary>
        private string getBaiduShortUrl(string longUrl)
        {
            try
            {
                WebClient wc = new WebClient();
                string postData = "url=" + HttpUtility.UrlEncode(longUrl);
                string url = "http://www.dwz.cn/create.php";
                wc.Headers.Add("Content-Type", "application/x-www-form-urlencoded");
                string html = wc.UploadString(url, "POST", postData);
                if (html.Contains("\"status\":0"))
                {
                    return Tools.getJsonValue(html, 0, "\"tinyurl\":\"", "\"").Replace("\\", "");
                }
                else
                {
                    message("[百度短链接]获取出错！原网址：【" + longUrl + "】");
                    return "error";
                }
            }
            catch (Exception e)
            {
                message("[getBaiduShortUrl]出错：" + e.ToString());
                return "error";
            }
        }

        private string getXinlangShortUrl(string longUrl)
        {
            try
            {
                if (!longUrl.StartsWith("http"))
                {
                    longUrl = "http://" + longUrl;
                }

                string queryAddress = "http://api.t.sina.com.cn/short_url/shorten.json?source=YOUR_SINA_APP_KEY&url_long=" + HttpUtility.UrlEncode(longUrl);
                WebClient wc = new WebClient();
                string html = wc.DownloadString(queryAddress);
                // Returns the url_short value from the JSON reply. How an absent key is handled
                // depends on Tools.getJsonValue.
                return Tools.getJsonValue(html, 0, "\"url_short\":\"", "\"");
            }
            catch (Exception e)
            {
                message("[getXinlangShortUrl]出错：" + e.ToString());
                return "error";
            }
        }
        

        /// <summary>
        /// Posts the long URL as a UTF-8 form field and extracts the short link from the returned
        /// HTML: the first link with the service's own prefix after the "txt-copy" marker, ending
        /// at the next "&lt;/b&gt;". The reply is decompressed when the response header says gzip,
        /// because the request advertises gzip.
        /// </summary>
        private string getYMBShortUrl(string longUrl)
        {
            try
            {
                if (!longUrl.StartsWith("http"))
                {
                    longUrl = "http://" + longUrl;
                }

                string reqUrl = "http://ymb.bz";
                WebClient wc = new WebClient();
                wc.Headers.Add("Accept", "application/json, text/javascript, */*; q=0.01");
                wc.Headers.Add("User-Agent", "Mozilla/5.0 (Windows NT 6.1; WOW64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/31.0.1650.63 Safari/537.36");
                wc.Headers.Add("Content-Type", "application/x-www-form-urlencoded; charset=UTF-8");
                wc.Headers.Add("Accept-Language", "zh-CN,zh;q=0.8");
                wc.Headers.Add("Accept-Encoding", "gzip,deflate,sdch");

                byte[] bHtml = wc.UploadData(reqUrl, "POST", System.Text.UTF8Encoding.UTF8.GetBytes("url=" + HttpUtility.UrlEncode(longUrl)));

                string rstHtml = "";
                string ctntEncoding = wc.ResponseHeaders["Content-Encoding"];
                if ("gzip".Equals(ctntEncoding))
                {
                    rstHtml = CharTool.parseHtmlGzip(bHtml, Encoding.UTF8);
                }
                else
                {
                    rstHtml = System.Text.UTF8Encoding.UTF8.GetString(bHtml);
                }
                
                int spIdx = 0;
                // For coupon links, the search starts at the "手机券" marker so that the link in that
                // section is taken. If that marker or "txt-copy" is missing, the -1 start index
                // makes IndexOf throw, and the method returns "error".
                if (longUrl.Contains("uland.taobao.com/quan"))
                {
                    spIdx = rstHtml.IndexOf("手机券");
                }

                int idx = rstHtml.IndexOf("http://ymb.bz/", rstHtml.IndexOf("txt-copy", spIdx));
                int len = rstHtml.IndexOf("</b>", idx) - idx;
                return rstHtml.Substring(idx, len);
            }
            catch (Exception e)
            {
                message("[getYMBShortUrl]出错：" + e.ToString());
                return "error";
            }
        }
    
        private void playSound(object sender, EventArgs e)
        {
            // Play loads and plays the wave file asynchronously, so the handler returns without
            // waiting for the sound to end.
            SoundPlayer sp = new SoundPlayer();
            sp.SoundLocation = @"e:\2.wav";
            sp.Play();
        }
        
        /// <summary>
        /// Chooses the shortening service by shortUrlType: 0, 1 and 2 each map to one service, and
        /// any other value returns "error" without a request.
        /// </summary>
        private string getShortUrl(string longUrl)
        {
            if (shortUrlType == 0)
            {
                return getXinlangShortUrl(longUrl);
            }
            else if (shortUrlType == 1)
            {
                return getBaiduShortUrl(longUrl);
            }
            else if (shortUrlType == 2)
            {
                return getQyShortUrl(longUrl);
            }
            return "error";
        }

        private string getTaobaoShortUrl(string url, int times)
        {
            try
            {
                string postdata = "user={user}&type=shorturl&url={url}";
                postdata = postdata.Replace("{user}", this.userAgent.user).Replace("{url}", HttpUtility.UrlEncode(url));
                string rst = postToSvc(httpSvc, TAOSHORTURL_API, postdata);
                Hashtable aparms = parseAPIRstToTbl(rst);
                if ("ng".Equals(aparms["result"]))
                {
                    message("生成淘宝短网址失败：" + aparms["errmsg"]);
                    return null;
                }
                string taoshorturl = (string)aparms["taoshorturl"];
                return taoshorturl.Replace("http://", "https://");
            }
            catch (Exception e)
            {
                if (times > 2)
                {
                    message("生成淘宝短网址失败！" + e.ToString());
                    return url;
                }
                return getTaobaoShortUrl(url, times + 1);
            }
        }

        /// <summary>
        /// Splits a reply such as "result=ok&amp;taoshorturl=x" into a table. Only the text between
        /// the first and second "=" becomes the value, so a value holding "=" is cut short. A part
        /// with no "=" throws IndexOutOfRangeException, and a repeated key makes Hashtable.Add
        /// throw.
        /// </summary>
        public Hashtable parseAPIRstToTbl(string rst)
        {
            string[] aparms = rst.Split('&');
            Hashtable atbl = new Hashtable();
            foreach (string aparm in aparms)
            {
                string[] kv = aparm.Split('=');
                atbl.Add(kv[0], kv[1]);
            }
            return atbl;
        }

        /// <summary>
        /// Enables menu items from the status in column 3 and the campaign type in column 1 of the
        /// current row. Item 0 is enabled only for unapplied campaigns that are not the general
        /// plan. Item 1 is enabled for approved campaigns or the general plan. Item 3 is enabled
        /// for approved campaigns other than the general plan, or for campaigns under review. Item
        /// 2 is never changed here.
        /// </summary>
        private void contextMenuStripHiCms_Opening(object sender, CancelEventArgs e)
        {
            try
            {
                if (dataGridViewCmsPlan.CurrentCell == null) return;
                string campaignType = dataGridViewCmsPlan[1, dataGridViewCmsPlan.CurrentCell.RowIndex].Value.ToString();
                string campaignStatus = dataGridViewCmsPlan[3, dataGridViewCmsPlan.CurrentCell.RowIndex].Value.ToString();
                if ("未申请".Equals(campaignStatus) && !"通用计划".Equals(campaignType))
                {
                    contextMenuStripHiCms.Items[0].Enabled = true;
                }
                else
                {
                    contextMenuStripHiCms.Items[0].Enabled = false;
                }
                if ("已通过".Equals(campaignStatus) || "通用计划".Equals(campaignType))
                {
                    contextMenuStripHiCms.Items[1].Enabled = true;
                }
                else
                {
                    contextMenuStripHiCms.Items[1].Enabled = false;
                }

                if (("已通过".Equals(campaignStatus) && !"通用计划".Equals(campaignType)) || "审核中".Equals(campaignStatus))
                {
                    contextMenuStripHiCms.Items[3].Enabled = true;
                }
                else
                {
                    contextMenuStripHiCms.Items[3].Enabled = false;
                }
            }
            catch (Exception ex)
            {
                message("[contextMenuStripHiCms_Opening]出错：" + ex.ToString());
            }
        }


        /// <summary>
        /// Blocks until the login check passes, polling every 180 seconds. It then walks the joined
        /// campaigns page by page from page 1 until a page comes back empty or the login is lost.
        /// Each active, valid campaign not yet recorded in the local table is checked once: when
        /// the shop's campaign list lacks its ID, ShopKeeperID_userNumberId_CampaignID is posted to
        /// the server with type=uphide. The campaign is then recorded so it is skipped on later
        /// runs. Any exception ends the method with no message.
        /// </summary>
        public void getAllHideCms()
        {
            try
            {
                while (true)
                {
                    if (AlimamaSvc.checkAlimamaLogin(aliCookie))
                    {
                        break;
                    }
                    System.Threading.Thread.Sleep(180 * 1000);
                }
                int curpage = 1;
                while (true)
                {
                    ArrayList campaignList = AlimamaSvc.getJoinedCampaignsListByPage(curpage, aliCookie, out errMsg);
                    if (campaignList.Count == 0)
                    {
                        break;
                    }
                    string postData = "";
                    foreach (CampaignBean cb in campaignList)
                    {
                        if (cb.invalideCampaign || !"1".Equals(cb.campaignStatus)) continue; // 过期、失效的计划，不需要判断是否被屏蔽
                        HideCmsPlan hideCmsPlan = dbSvcAliOdr.selectHideCmsPlan(cb.ShopKeeperID, cb.userNumberId, cb.CampaignID, out errMsg);
                        if (hideCmsPlan == null)
                        {
                            ArrayList cmpList = AlimamaSvc.getCampaignList(cb.userNumberId, aliCookie, out errMsg);
                            if (checkHiden(cb.CampaignID, cmpList))
                            {
                                postData = cb.ShopKeeperID + "_" + cb.userNumberId + "_" + cb.CampaignID;
                                postToSvc(httpService, ON_SCH_API, "user=" + userAgent.user + "&type=uphide&data=" + postData);
                            }
                            // The 10-second pause comes after each campaign-list lookup, so a page
                            // with many unchecked campaigns takes several minutes.
                            System.Threading.Thread.Sleep(10000);
                            dbSvcAliOdr.insertHideCmsPlan(cb.ShopKeeperID, cb.userNumberId, cb.CampaignID, out errMsg);
                        }
                    }
                    curpage++;
                    if (!AlimamaSvc.checkAlimamaLogin(aliCookie))
                    {
                        break;
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Returns true when cmpId appears in no entry of the list, so an empty list also gives
        /// true. An exception returns false.
        /// </summary>
        private bool checkHiden(string cmpId, ArrayList cmCmpList)
        {
            try
            {
                bool ishid = true;
                foreach (CampaignBean scpb in cmCmpList)
                {
                    if (cmpId.Equals(scpb.CampaignID))
                    {
                        ishid = false;
                        break;
                    }
                }
                return ishid;
            }
            catch (Exception e)
            {
                message("[checkHiden]出错：" + e.ToString());
                return false;
            }
        }


        /// <summary>
        /// For the campaign named "通用计划", the given commonCmsRate string is parsed and returned.
        /// Otherwise the item's rate is looked up for that campaign and parsed as a float. If that
        /// lookup or parse fails, the campaign's AvgCommission is used. An exception outside the
        /// inner try, such as an unparsable commonCmsRate, returns 0.
        /// </summary>
        private double getActCms(string itemId, common.CampaignBean campaignBean, string commonCmsRate, int tpage)
        {
            try
            {
                if ("通用计划".Equals(campaignBean.CampaignName))
                {
                    return double.Parse(commonCmsRate);
                }
                else
                {
                    try
                    {
                        common.ItemInfoSchAlimama itemInfo = AlimamaSvc.getCampainItemByCmpIdItemId(aliCookie, itemId, campaignBean.CampaignID, campaignBean.ShopKeeperID, campaignBean.userNumberId, tpage, out errMsg);
                        return float.Parse(itemInfo.commissionRatePercent);
                    }
                    catch
                    {
                    }
                }
                return campaignBean.AvgCommission;
            }
            catch (Exception e)
            {
                message("[getActCms]出错：" + e.ToString());
                return 0;
            }
        }

        /// <summary>
        /// Returns the first entry in cmpList whose name matches exactly, or null when none matches
        /// or the list throws.
        /// </summary>
        public common.CampaignBean getCmsPlanFromList(string campaignName)
        {
            try
            {
                foreach (common.CampaignBean cb in cmpList)
                {
                    if (cb.CampaignName.Equals(campaignName))
                    {
                        return cb;
                    }
                }
            }
            catch (Exception e)
            {
                message("[getCmsPlanFromList]出错：" + e.ToString());
            }
            return null;
        }

        /// <summary>
        /// The button stays disabled showing "处理中" until loadData calls EnUpData at its end, on
        /// both success and error, which prevents a second export from starting.
        /// </summary>
        private void buttonSaveToSvr_Click(object sender, EventArgs e)
        {
            this.buttonSaveToSvr.Enabled = false;
            this.buttonSaveToSvr.Text = "处理中";
            Thread th = new Thread(new ThreadStart(this.loadData));
            th.Start();
        }

        /// <summary>
        /// Runs on a worker thread. Unless the load-now box is checked, it first sleeps until 01:00
        /// the next day; for example, at 22:30:00 the difference is 2 h 30 min, so leftSec is 9000.
        /// It then deletes expired bridges and optimises the database only when rows were removed.
        /// Next it writes bridgeitem.txt with one line per item and alibridge.txt with one line per
        /// event-item row, both UTF-8 and tab-separated. Finally it starts the helper program in
        /// the upload folder and re-enables the button.
        /// </summary>
        public void loadData()
        {
            try
            {
                if (!checkBoxLoadDataNow.Checked)
                {
                    DateTime dt = System.DateTime.Now;
                    dt = dt.AddDays(1);
                    DateTime t1 = DateTime.ParseExact(dt.ToString("yyyyMMdd") + "010000", "yyyyMMddHHmmss", DateTimeFormatInfo.InvariantInfo);
                    TimeSpan ts = t1 - DateTime.Now;
                    message("离上传数据还有【" + ts.Hours + "】时【" + ts.Minutes + "】分【" + ts.Seconds + "】秒");
                    int leftSec = ts.Hours * 60 * 60 + ts.Minutes * 60 + ts.Seconds;
                    System.Threading.Thread.Sleep(leftSec * 1000);
                }
                message("开始删除失效的鹊桥！");
                int delRow = delDisableBrdgData();
                message("删除失效的鹊桥成功！共删除【" + delRow + "】个过期鹊桥");
                if (delRow != 0)
                {
                    optDB();
                }

                // The PID value is read before the export and written back just before the helper
                // starts.
                string PID = BridgeFileUtil.PID;

                // 导出热推产品
                if (File.Exists(basePath + "\\bridgeitem.txt"))
                {
                    File.Delete(basePath + "\\bridgeitem.txt");
                }

                if (File.Exists(basePath + "\\alibridge.txt"))
                {
                    File.Delete(basePath + "\\alibridge.txt");
                }

                FileStream fs = new FileStream(basePath + "\\bridgeitem.txt", FileMode.Create);
                StreamWriter sw = new StreamWriter(fs, Encoding.UTF8);

                FileStream fs2 = new FileStream(basePath + "\\alibridge.txt", FileMode.Create);
                StreamWriter sw2 = new StreamWriter(fs2, Encoding.UTF8);

                // Dates are compared as yyyyMMdd numbers, so events that have already started are
                // loaded. A repeated eventId would make bigEvents.Add throw and end the export
                // through the catch.
                string eventSql = "select * from bridgeinfo where startTime<=" + System.DateTime.Now.ToString("yyyyMMdd");
                ArrayList eventlist = dbSvcAliBrdg.selectBridgeInfos(eventSql, out errMsg);
                Hashtable bigEvents = new Hashtable();
                foreach (AliBridgeInfo ai in eventlist)
                {
                    bigEvents.Add(ai.eventId, ai);
                }


                // Only items with actCmsRate of at least 10 and a start date up to today are
                // exported.
                string sql = "select distinct itemId from bridgeitem where actCmsRate>=10 and startTime<=" + System.DateTime.Now.ToString("yyyyMMdd");
                ArrayList itemIdlist = dbSvcAliBrdg.selectBridgeItemIds(sql, out errMsg);
                message("共【" + itemIdlist.Count + "】个产品！");
                for (int j = 0; j < itemIdlist.Count; j++)
                {
                    common.AliBridgeItem cab = (common.AliBridgeItem)itemIdlist[j];
                    // Rows for an item come sorted by actCmsRate from high to low, so the line
                    // written to bridgeitem.txt comes from the highest-rate row whose event is
                    // loaded and whose upload URL data exists.
                    ArrayList abitemliest = dbSvcAliBrdg.selectBridgeItemsByItemId(cab.itemId, " and startTime<="+System.DateTime.Now.ToString("yyyyMMdd")+" order by actCmsRate desc ", out errMsg);
                    if (j % 100 == 99)
                    {
                        message("【" + (j + 1) + "/" + itemIdlist.Count + "】个产品！");
                    }
                    bool isgetcmsinfo = false;
                    for (int x = 0; x < abitemliest.Count; x++)
                    {
                        common.AliBridgeItem cai = (common.AliBridgeItem)abitemliest[x];
                        // Rows whose event is not among the started events are skipped in both
                        // files.
                        if (bigEvents[cai.eventId] == null)
                        {
                            continue;
                        }
                        if (!isgetcmsinfo)
                        {
                            // Once one row has produced a line, isgetcmsinfo stops further lines
                            // for the same item in bridgeitem.txt. If getUrlItemForUpload returns
                            // null, the next row is tried instead.
                            AliBridgeItemUrl abiu = getUrlItemForUpload(cai.eventId, cai.itemId);
                            if (abiu != null)
                            {
                                isgetcmsinfo = true;
                                sw.WriteLine(cai.itemId + "\t" + cai.itemTitle + "\t" + cai.soldQuantity + "\t" + cai.discountPrice + "\t" + cai.mall + "\t" + cai.eventId + "\t" + cai.commissionRate + "\t" + cai.actCmsRate + "\t" + getShortDate(((common.AliBridgeInfo)bigEvents[cai.eventId]).endTime) + "\t" + abiu.picUrl.Replace(Util.PIC_URL_PRE, ""));
                            }
                            if (j % 100 == 1) sw.Flush();
                        }
                        // Every row of a started event goes to alibridge.txt, whether or not its
                        // item reached bridgeitem.txt.
                        sw2.WriteLine(cai.eventId + "\t" + cai.itemId + "\t" + cai.commissionRate + "\t" + cai.actCmsRate + "\t" + getShortDate(((common.AliBridgeInfo)bigEvents[cai.eventId]).endTime));
                        if (j % 100 == 1) sw2.Flush();
                    }
                }
                sw.Flush();

                sw.Close();
                sw.Dispose();
                fs.Close();
                fs.Dispose();

                sw2.Flush();
                sw2.Close();
                sw2.Dispose();
                fs2.Close();
                fs2.Dispose();
                
                message("导出完成！启动上传程序！");
                BridgeFileUtil.PID = PID;
                // The helper program is started without waiting, so EnUpData runs while it is
                // still working.
                Process.Start(basePath + "\\自动上传数据\\鹊桥助手辅助工具.exe");
                EnUpData();
            }
            catch (Exception e)
            {
                message("[loadData]出错：" + e.ToString());
                EnUpData();
            }
        }

        public delegate void EnUpDataDelegate();
        /// <summary>
        /// Restores the save button's state and text. Calls from the worker thread are passed to
        /// the UI thread through BeginInvoke, because controls may only be changed on the thread
        /// that created them.
        /// </summary>
        public void EnUpData()
        {
            try
            {
                if (this.buttonSaveToSvr.InvokeRequired)
                {
                    EnUpDataDelegate d = new EnUpDataDelegate(EnUpData);
                    this.BeginInvoke(d);
                    return;
                }
               this.buttonSaveToSvr.Enabled = true;
               this.buttonSaveToSvr.Text = "保存到服务器";
            }
            catch (Exception e)
            {
                message("[EnUpData]出错：" + e.ToString());
            }
        }
    }
}
