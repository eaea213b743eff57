/*
 * Runs the form's follow-send feature, which reposts items from per-item folders under FOLLOW_DIR
 * to the user's groups. A click on the follow button starts a content source for the chosen mode
 * (a downloader thread or the QQ robot process) and starts loadFollowSnd, which polls FOLLOW_DIR
 * every second and adds new items to the grid. A second thread runs followSend, which takes one
 * grid row at a time and passes it to sendFollow. sendFollow can rewrite the links, then filters
 * by a repeat window, commission and coupon stock, sends, and marks the folder with 1.txt (sent)
 * or 2.txt (skipped). Repeat sends are tracked in fwSendItemList, which is mirrored to dupFwFile.
 * Threads are stopped with Thread.Abort, and the workers keep ThreadAbortException out of the log.
 */
using common;
using Microsoft.Win32;
using Newtonsoft.Json;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using System;
using System.Collections;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Web;
using System.Windows.Forms;
using 鹊桥采集;
using System.Runtime.CompilerServices;

namespace 鹊桥采集
{
    public partial class AliBridgeSmpForm : Form
    {
        /// <summary>
        /// Looks up a top-level window by its exact title; with a null class name only the title
        /// must match, and IntPtr.Zero means no such window.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "FindWindow", SetLastError = true)]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        private common.UserAgent userAgent;
        private WebClient webClient = new WebClient();
        public string aliCookie;
        /// <summary>
        /// Cache for getUrlItemForUpload: it is reused while both eventId and itemId match the last
        /// request and is replaced for any other pair.
        /// </summary>
        private AliBridgeItemUrl urlItem;
        private string errMsg;
        private DBAccessSvcItemUrl dbSvcItemUrl = new DBAccessSvcItemUrl();
        private Button buttonLoadQQGrpList;
        private System.Windows.Forms.OpenFileDialog openFileDialog1;
        private DataGridView dataGridViewFollowSnd;
        private Button buttonFollowSend;
        private TextBox textBoxFollowSndInteval;
        private CheckBox checkBoxChgFwSndPid;
        private RadioButton radioButtonQQFollow;
        private RadioButton radioButtonSvrFollow;
        private TextBox textBoxFwMainUser;
        private Button buttonStpFollowSend;
        private RadioButton radioButtonQYFollow;
        public bool couponitemcmb;
        private TextBox textBoxFwCouponLwNum;
        private CheckBox checkBoxUpHotShare;
        public bool qqaddkouling;
        public bool couponitemcmbed;
        public bool usetemplate;
        public string basePath;
        public bool adddb12;
        public string db12Url;
        /// <summary>
        /// Contents that sendFollow prepares for the current item, from conversion types 0 and 1 of
        /// the same source HTML; the send routines called after it read these fields.
        /// </summary>
        private string sendWxContent;
        private string sendQQContent;
        private bool upHotshareFlg;
        private CheckBox checkBoxNoLnkNoFw;
        private TextBox textBoxNotFwHour;
        private CheckBox checkBoxQQGrpFw;
        private string htmlBeforeChgPid;
        public common.Coupon curCoupon;
        private ArrayList htmlUploadUrlList;
        private int curWxGrpIdx;
        /// <summary>
        /// The stop button sets this before it aborts the sender. sendFollow clears it just before
        /// each send, so a stop request from an earlier run does not end a new send.
        /// </summary>
        private bool FORCE_STOP;
        private Thread downloadThread;
        private Thread qqPlusThread;
        private Thread followContentThread;
        /// <summary>
        /// Root of the per-item folders. Each folder holds content.html, needs 0.txt to be picked
        /// up, may hold priority.txt, and gets 1.txt when sent or 2.txt when skipped.
        /// </summary>
        private string FOLLOW_DIR;
        /// <summary>
        /// Milliseconds between sends, converted from seconds typed in the UI; the default is
        /// 60000.
        /// </summary>
        private int followSndInteval;
        private int fwlowestCoupon;
        private float lowestfwcms;
        /// <summary>
        /// Repeat window in hours; checkDupFw multiplies it by 60 and compares in minutes.
        /// </summary>
        private int notfwdupInteval;
        private bool qqgrpFollow;
        private Thread followThread;
        public string dupFwFile;
        /// <summary>
        /// DupFw records (item id and a yyyyMMddHHmmss send time), filled by loadDupFw and kept in
        /// step with dupFwFile by addDupFw.
        /// </summary>
        public ArrayList fwSendItemList;
        public bool alimamaWait;
        /// <summary>
        /// sendFollow resets this to empty before each link conversion; while it is empty, the
        /// commission check, the repeat check and the recording of a send are all skipped.
        /// </summary>
        public string urlchgItemid;
        private RadioButton radioButtonSelHotShare;
        private RadioButton radioButtonQYFcFollow;
        private TextBox textBoxLowestFwCms;
        private RadioButton radioButtonQYWxFollow;
        private bool wxMode;
        private float hotShareCopon;
        private float hotShareCmsrate;
        private string changeUrlText;
        private string changeUrlHtml;
        public int sendContentUrlType;
        private bool hasCouponUrl;
        private string couponUrl;
        private TextBox textBoxQQPlusPath;

        /// <summary>
        /// Finds the link record for an event and item. It tries the cached urlItem first, then the
        /// database, then the files under the current BridgeFileUtil.PID, then the files under
        /// every other PID folder. It returns null on any exception.
        /// </summary>
        private AliBridgeItemUrl getUrlItemForUpload(string eventId, string itemId)
        {
            try
            {
                // The cache is used only when both keys match; any other pair triggers a fresh
                // lookup.
                if (urlItem == null || !urlItem.eventId.Equals(eventId) || !urlItem.itemId.Equals(itemId))
                {
                    ArrayList items = dbSvcItemUrl.selectBridgeItemUrlsByEventIdItemId(eventId, itemId, out errMsg);
                    // An empty database result falls through to the file store under the PID that
                    // is currently set.
                    if (items.Count <= 0)
                    {
                        urlItem = BridgeFileUtil.getBridgeItemUrl(eventId, itemId);
                        if (urlItem == null)
                        {
                            // Each subfolder name of the data folder is tried in turn as the
                            // global PID. The first folder that holds the item stays selected for
                            // later callers; if none holds it, PID is left at the last folder
                            // tried.
                            string oldPid = BridgeFileUtil.PID;
                            string numPath = basePath + "\\config\\鹊桥数据\\";
                            string[] dirPaths = Directory.GetDirectories(numPath);
                            foreach (string dp in dirPaths)
                            {
                                BridgeFileUtil.PID = Path.GetFileName(dp);
                                urlItem = BridgeFileUtil.getBridgeItemUrl(eventId, itemId);
                                if (urlItem != null)
                                {
                                    message("切换PID成功，旧【" + oldPid + "】 -> 新【" + BridgeFileUtil.PID + "】");
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        // When the database returns several rows, only the first is used.
                        urlItem = (AliBridgeItemUrl)items[0];
                    }
                }
                return urlItem;
            }
            catch (Exception ex)
            {
                message("[getUrlItemForUpload]出错：" + ex.ToString());
                return null;
            }
        }

        /// <summary>
        /// Takes six digits starting at the third: 12345678 becomes "345678". Values with fewer
        /// than eight digits make Substring throw, which is logged, and the method returns "".
        /// </summary>
        private string getShortDate(int longDate)
        {
            try
            {
                string str = longDate.ToString();
                return str.Substring(2, 6);
            }
            catch (Exception ex)
            {
                message("[gST]出错：" + ex.ToString());
                return "";
            }
        }

        private void buttonFollowSend_Click(object sender, EventArgs e)
        {
            if (radioButtonQQFollow.Checked)
            {
                // The membership check applies only in QQ group mode; the other modes skip it.
                if (!checkUserVip(1))
                {
                    return;
                }
            }
            try
            {
                // Settings are saved before any thread starts, so the threads see what is
                // currently on screen.
                saveConfig();
                if (radioButtonSvrFollow.Checked)
                {
                    string mainUser = textBoxFwMainUser.Text.Trim();
                    if (mainUser.Equals(""))
                    {
                        message("输入主账号用户名！");
                        buttonFollowSend.Enabled = true;
                        this.buttonFollowSend.Text = "加载跟发内容";
                        return;
                    }
                    // The downloader gets a single string argument: the main account name and this
                    // user's name, separated by a tab.
                    this.downloadThread = new Thread(new ParameterizedThreadStart(UploadFollowSend.downloadFollowSend));
                    this.downloadThread.Start(mainUser + "\t" + this.userAgent.user);
                }
                else if (radioButtonQQFollow.Checked)
                {
                    if (!File.Exists(textBoxQQPlusPath.Text))
                    {
                        message("机器人文件不存在，无法打开QQ群数据库！在【软件设置】里面【机器人路径】点【打开】，找到【Coco.exe】");
                        return;
                    }
                    string pPath = textBoxQQPlusPath.Text;
                    // The robot's folder is the chosen file's folder ('\\' on Windows, '/' under Mono).
                    common.FileUtil.writeToFile(Path.GetDirectoryName(pPath) + "\\config\\mainprocesspath.txt", this.basePath + "\\千语淘客助手.exe");
                    // The robot check runs once on its own thread because it can sleep for more
                    // than 30 seconds.
                    this.qqPlusThread = new Thread(new ThreadStart(this.checkQQPlusFollowProcess));
                    this.qqPlusThread.Start();
                }
                else if (radioButtonQYFollow.Checked)
                {
                    // Asks the server which main account to follow for ftype 0. The request is
                    // retried once, and a second reply without the "ok" prefix ends the click
                    // without starting any thread.
                    string response = "";
                    HttpRequestClient client = new HttpRequestClient();
                    client.SetFieldValue("data", "type=qianyumainuser&ftype=0&username=" + this.userAgent.user);
                    client.Upload("http://" + CUtil.QY_SEVER_HOST + "/followsend.php", out response);
                    if (!response.StartsWith("ok"))
                    {
                        client = new HttpRequestClient();
                        client.SetFieldValue("data", "type=qianyumainuser&ftype=0&username=" + this.userAgent.user);
                        client.Upload("http://" + CUtil.QY_SEVER_HOST + "/followsend.php", out response);
                        if (!response.StartsWith("ok"))
                        {
                            message("等会再试试吧！");
                            return;
                        }
                    }
                    // The reply is "ok" followed by the account name, so "okabc" yields "abc".
                    string user = response.Substring(2);
                    this.downloadThread = new Thread(new ParameterizedThreadStart(UploadFollowSend.downloadFollowSend));
                    this.downloadThread.Start(user + "\t" + this.userAgent.user);
                }
                else if (!radioButtonSelHotShare.Checked)
                {
                    if (radioButtonQYFcFollow.Checked)
                    {
                        string response = "";
                        HttpRequestClient client = new HttpRequestClient();
                        // Same request and single retry as above, with ftype 1.
                        client.SetFieldValue("data", "type=qianyumainuser&ftype=1&username=" + this.userAgent.user);
                        client.Upload("http://" + CUtil.QY_SEVER_HOST + "/followsend.php", out response);
                        if (!response.StartsWith("ok"))
                        {
                            client = new HttpRequestClient();
                            client.SetFieldValue("data", "type=qianyumainuser&ftype=1&username=" + this.userAgent.user);
                            client.Upload("http://" + CUtil.QY_SEVER_HOST + "/followsend.php", out response);
                            if (!response.StartsWith("ok"))
                            {
                                message("等会再试试吧！");
                                return;
                            }
                        }
                        string user = response.Substring(2);
                        this.downloadThread = new Thread(new ParameterizedThreadStart(UploadFollowSend.downloadFollowSend));
                        this.downloadThread.Start(user + "\t" + this.userAgent.user);
                    }
                    else if (radioButtonQYWxFollow.Checked)
                    {
                        string response = "";
                        HttpRequestClient client = new HttpRequestClient();
                        // Same request and single retry as above, with ftype 2.
                        client.SetFieldValue("data", "type=qianyumainuser&ftype=2&username=" + this.userAgent.user);
                        client.Upload("http://" + CUtil.QY_SEVER_HOST + "/followsend.php", out response);
                        if (!response.StartsWith("ok"))
                        {
                            client = new HttpRequestClient();
                            client.SetFieldValue("data", "type=qianyumainuser&ftype=2&username=" + this.userAgent.user);
                            client.Upload("http://" + CUtil.QY_SEVER_HOST + "/followsend.php", out response);
                            if (!response.StartsWith("ok"))
                            {
                                message("等会再试试吧！");
                                return;
                            }
                        }
                        string user = response.Substring(2);
                        this.downloadThread = new Thread(new ParameterizedThreadStart(UploadFollowSend.downloadFollowSend));
                        this.downloadThread.Start(user + "\t" + this.userAgent.user);
                    }
                    else
                    {
                        message("跟发模式选择不正确，退出跟发！");
                        return;
                    }
                }
                // Every mode that gets this far starts the loader that turns FOLLOW_DIR folders
                // into grid rows.
                this.followContentThread = new Thread(new ThreadStart(this.loadFollowSnd));
                this.followContentThread.Start();
                message("开始跟发内容监听！");
                // The follow controls are locked while listening; buttonStpFollowSend_Click
                // unlocks them again.
                this.buttonFollowSend.Text = "正在跟发";
                this.buttonFollowSend.Enabled = false;
                this.textBoxFwMainUser.Enabled = false;
                this.buttonStpFollowSend.Enabled = true;
                this.radioButtonSvrFollow.Enabled = false;
                this.radioButtonQQFollow.Enabled = false;
                this.radioButtonQYFollow.Enabled = false;
                this.radioButtonQYFcFollow.Enabled = false;
                this.radioButtonSelHotShare.Enabled = false;
                this.buttonLoadQQGrpList.Focus();
            }
            catch (Exception ex)
            {
                message("[buttonFollowSend_Click]出错：" + ex.ToString());
            }
        }

        /// <summary>
        /// Makes sure the QQ robot program is running with a visible main window, starting it, or
        /// killing and restarting it, from the path in textBoxQQPlusPath. It runs once per follow
        /// start and does not keep watching afterwards.
        /// </summary>
        private void checkQQPlusFollowProcess()
        {
            try
            {
                try
                {
                    // When neither robot process name is running, the program is launched and
                    // given 30 seconds to come up.
                    if ((Process.GetProcessesByName("QQPlus").Length == 0) && (Process.GetProcessesByName("Coco").Length == 0))
                    {
                        Process.Start(textBoxQQPlusPath.Text);
                        Thread.Sleep(30000);
                    }
                    else
                    {
                        bool windowFound = false;
                        // FindWindow needs the whole title, so each version suffix from 1 to 99 is
                        // tried until one window is found.
                        for (int i = 1; i < 100; i++)
                        {
                            if (FindWindow(null, "QQ群智能机器人V" + i) != IntPtr.Zero)
                            {
                                windowFound = true;
                                break;
                            }
                        }
                        // A robot process with no matching window is treated as hung: the first
                        // process of each name is killed, then after 3 seconds the program is
                        // launched again.
                        if (!windowFound)
                        {
                            try
                            {
                                Process[] ps = Process.GetProcessesByName("Coco");
                                if (ps.Length > 0)
                                    ps[0].Kill();
                            }
                            catch { }
                            try
                            {
                                Process[] ps = Process.GetProcessesByName("QQPlus");
                                if (ps.Length > 0)
                                    ps[0].Kill();
                            }
                            catch { }
                            Thread.Sleep(3000);
                            Process.Start(textBoxQQPlusPath.Text);
                            Thread.Sleep(30000);
                        }
                    }
                }
                catch (Exception exception)
                {
                    message("[checkQQPlusFollowProcess]出错1：" + exception.ToString());
                }
            }
            catch (Exception ex)
            {
                // Thread.Abort raises ThreadAbortException, which the inner catch also receives
                // and then re-throws at its end. This filter keeps that normal stop out of the
                // log.
                if (!ex.ToString().Contains("System.Threading.ThreadAbortException"))
                {
                    message("[checkQQPlusFollowProcess]出错2：" + ex.ToString());
                }
            }
        }

        /// <summary>
        /// Stops the follow listeners and restores the controls. Each Abort has its own try, so a
        /// thread that was never created (null) or has already ended does not keep the others
        /// running.
        /// </summary>
        private void buttonStpFollowSend_Click(object sender, EventArgs e)
        {
            try
            {
                downloadThread.Abort();
            }
            catch { }
            try
            {
                followContentThread.Abort();
            }
            catch { }
            try
            {
                qqPlusThread.Abort();
            }
            catch { }
            message("停止跟发内容监听！");
            this.buttonFollowSend.Text = "加载跟发内容";
            this.buttonFollowSend.Enabled = true;
            this.buttonStpFollowSend.Enabled = false;
            this.textBoxFwMainUser.Enabled = true;
            this.radioButtonSvrFollow.Enabled = true;
            this.radioButtonQQFollow.Enabled = true;
            this.radioButtonQYFollow.Enabled = true;
            this.radioButtonQYFcFollow.Enabled = true;
            this.radioButtonSelHotShare.Enabled = true;
            this.buttonLoadQQGrpList.Focus();
        }

        /// <summary>
        /// Lets the user pick the robot executable. It accepts only paths ending in one of the two
        /// expected file names, makes sure the robot database exists in its config folder, and
        /// records this program's path there.
        /// </summary>
        private void buttonOpenQQPlus_Click(object sender, EventArgs e)
        {
            if (!checkUserVip(1))
            {
                return;
            }
            this.openFileDialog1.Filter = "Coco文件(*.exe)|*.exe";
            this.openFileDialog1.Title = "打开Coco文件路径";
            if (this.openFileDialog1.ShowDialog() == DialogResult.OK)
            {
                this.textBoxQQPlusPath.Text = this.openFileDialog1.FileName;
                if (this.textBoxQQPlusPath.Text.EndsWith("QQPlus.exe") || this.textBoxQQPlusPath.Text.EndsWith("Coco.exe"))
                {
                    string fPath = Path.GetDirectoryName(this.textBoxQQPlusPath.Text);
                    string mdbFile = fPath + "\\config\\QQ群智能机器人.mdb";
                    // A missing database file is fetched from the program's server. A failed
                    // download still keeps the chosen path but reports that the database is
                    // missing.
                    if (File.Exists(mdbFile))
                    {
                        message("打开机器人文件路径成功！");
                    }
                    else
                    {
                        try
                        {
                            webClient.DownloadFile("http://" + CUtil.QY_SEVER_HOST + "/update/QQ群智能机器人.mdb", mdbFile);
                            message("打开机器人文件路径成功！");
                        }
                        catch
                        {
                            message("打开机器人文件路径成功，但是数据库不存在！");
                        }
                    }
                    // Writes this program's executable path into the robot's config folder and
                    // saves the chosen path with the other settings.
                    common.FileUtil.writeToFile(fPath + "\\config\\千语主程序路径.txt", this.basePath + "\\千语淘客助手.exe");
                    saveConfig();
                }
                else
                {
                    message("打开机器人文件错误！");
                }
            } else {
                message("没有打开机器人文件！");
            }
        }

        /// <summary>
        /// Starts the sending side. Both PID checks must pass first. It then reads the numeric
        /// settings with fallbacks and starts followSend on its own thread.
        /// </summary>
        private void buttonFollowSndStart_Click(object sender, EventArgs e)
        {
            if (!checkCmAliPid())
            {
                return;
            }
            if (!checkWxAliPid())
            {
                return;
            }
            try
            {
                saveConfig();
                // Button group 2 is the only one left enabled while sending;
                // buttonFollowSndStop_Click and the not-logged-in case in sendFollow switch the
                // groups back.
                this.FollowSendBtnCtl(1, false);
                this.FollowSendBtnCtl(3, false);
                this.FollowSendBtnCtl(4, false);
                this.FollowSendBtnCtl(5, false);
                this.FollowSendBtnCtl(6, false);
                this.FollowSendBtnCtl(7, false);
                this.FollowSendBtnCtl(8, false);
                this.FollowSendBtnCtl(9, false);
                this.FollowSendBtnCtl(2, true);
                try
                {
                    // Each setting that fails to parse falls back to a default, and the default is
                    // written back into its box so the screen shows the value in use.
                    this.fwlowestCoupon = int.Parse(this.textBoxFwCouponLwNum.Text.Trim());
                }
                catch
                {
                    this.fwlowestCoupon = 10;
                    this.textBoxFwCouponLwNum.Text = "10";
                }
                try
                {
                    this.lowestfwcms = float.Parse(this.textBoxLowestFwCms.Text.Trim());
                }
                catch
                {
                    this.lowestfwcms = 10f;
                    this.textBoxLowestFwCms.Text = "10";
                }
                try
                {
                    // The box holds seconds: "30" becomes 30000 ms, and anything unparsable
                    // becomes 60 s.
                    this.followSndInteval = int.Parse(this.textBoxFollowSndInteval.Text) * 1000;
                }
                catch
                {
                    this.followSndInteval = 60000;
                    this.textBoxFollowSndInteval.Text = "60";
                }
                try
                {
                    this.notfwdupInteval = int.Parse(this.textBoxNotFwHour.Text);
                }
                catch
                {
                    this.notfwdupInteval = 1;
                    this.textBoxNotFwHour.Text = "1";
                }
                // Robot upload-follow is honoured only in QQ group mode; in any other mode the box
                // is unticked and the flag cleared.
                if (this.checkBoxQQGrpFw.Checked)
                {
                    if (!this.radioButtonQQFollow.Checked)
                    {
                        this.checkBoxQQGrpFw.Checked = false;
                        this.qqgrpFollow = false;
                        message("只有【QQ群跟发】模式下才能勾选【机器人采集上传跟发】！");
                    }
                    else
                    {
                        this.qqgrpFollow = true;
                    }
                }
                else
                {
                    this.qqgrpFollow = false;
                }
                // The checkbox is copied into a field here, so ticking or unticking it later does
                // not affect the run that is starting.
                this.upHotshareFlg = this.checkBoxUpHotShare.Checked;
                this.followThread = new Thread(new ThreadStart(this.followSend));
                this.followThread.Start();
                message("启动跟发群发！");
                this.buttonLoadQQGrpList.Focus();
            }
            catch (Exception exception)
            {
                message("[buttonFollowSndStart_Click]出错：" + exception.ToString());
            }
        }

        /// <summary>
        /// Stops the sender and restores the button groups. If the thread was never started, Abort
        /// on null throws and is swallowed, and the buttons are still restored.
        /// </summary>
        private void buttonFollowSndStop_Click(object sender, EventArgs e)
        {
            try
            {
                // Set before the abort so that a send already under way can notice the stop
                // request through this flag.
                this.FORCE_STOP = true;
                this.followThread.Abort();
                this.buttonLoadQQGrpList.Focus();
            }
            catch { }
            this.FollowSendBtnCtl(1, true);
            this.FollowSendBtnCtl(3, true);
            this.FollowSendBtnCtl(4, true);
            this.FollowSendBtnCtl(5, true);
            this.FollowSendBtnCtl(6, true);
            this.FollowSendBtnCtl(7, true);
            this.FollowSendBtnCtl(8, true);
            this.FollowSendBtnCtl(9, true);
            this.FollowSendBtnCtl(2, false);
        }

        /// <summary>
        /// The sender loop. Each pass rescans the grid from the top, handles at most one eligible
        /// row, sleeps for a time chosen by sendFollow's result, and starts over. It ends only on
        /// -1 or any other unknown code from sendFollow, or on an abort.
        /// </summary>
        private void followSend()
        {
            try
            {
                while (true)
                {
                    try
                    {
                        if (this.dataGridViewFollowSnd.Rows.Count > 0)
                        {
                            for (int rowIdx = 0; rowIdx < this.dataGridViewFollowSnd.Rows.Count; rowIdx++)
                            {
                                try
                                {
                                    // Rows whose third column reads the failure marker are passed
                                    // over and never sent.
                                    if ("失败".Equals(this.dataGridViewFollowSnd[2, rowIdx].Value))
                                    {
                                        continue;
                                    }
                                    // Each row carries its FollowSendItem in the Tag of its first
                                    // cell.
                                    FollowSendItem fsi = (FollowSendItem)this.dataGridViewFollowSnd[0, rowIdx].Tag;
                                    if (checkBoxNoLnkNoFw.Checked)
                                    {
                                        // With the no-link option on, content with neither an http
                                        // nor an https link is marked skipped (2.txt) and its row
                                        // removed.
                                        if (!fsi.fcontent.Contains("http://") && !fsi.fcontent.Contains("https://"))
                                        {
                                            message("跟发【" + fsi.fid + "】没有链接不跟发，跳过！");
                                            common.FileUtil.writeToFile(FOLLOW_DIR + "\\" + fsi.fid + "\\2.txt", "");
                                            deleteDataGridViewFollowSnd(fsi.fid);
                                            Thread.Sleep(2000);
                                            continue;
                                        }
                                    }
                                    // Results: 0 means sent, or dropped after a failed conversion,
                                    // and waits the full interval; 1 means too few coupons; 2
                                    // means a repeat within the window; 3 means commission too
                                    // low. Codes 2 and 3 are marked skipped here.
                                    int sendFlg = sendFollow(fsi);
                                    if (sendFlg == 0)
                                    {
                                        Thread.Sleep(this.followSndInteval);
                                    }
                                    else if (sendFlg == 1)
                                    {
                                        Thread.Sleep(1000);
                                    }
                                    else if (sendFlg == 2)
                                    {
                                        message("跟发【" + fsi.fid + "】产品ID【" + urlchgItemid + "】距离上次发送不足【" + notfwdupInteval + "】小时，跳过！");
                                        common.FileUtil.writeToFile(FOLLOW_DIR + "\\" + fsi.fid + "\\2.txt", "");
                                        deleteDataGridViewFollowSnd(fsi.fid);
                                        Thread.Sleep(2000);
                                    }
                                    else if (sendFlg == 3)
                                    {
                                        message("跟发【" + fsi.fid + "】产品ID【" + urlchgItemid + "】佣金比例【" + hotShareCmsrate + "】<最低佣金比例【" + lowestfwcms + "】，跳过！");
                                        common.FileUtil.writeToFile(FOLLOW_DIR + "\\" + fsi.fid + "\\2.txt", "");
                                        deleteDataGridViewFollowSnd(fsi.fid);
                                        Thread.Sleep(2000);
                                    }
                                    else
                                    {
                                        // Any other code, such as -1 for a failed login, ends the
                                        // sender thread.
                                        return;
                                    }
                                    // Only one row is handled per pass, so the next pass starts
                                    // again from the first row.
                                    break;
                                }
                                catch (Exception exception)
                                {
                                    message("跟发中出点问题ex2，" + exception.ToString());
                                    // After an error the grid is emptied. Folders without 1.txt or
                                    // 2.txt are added again by loadFollowSnd on its next pass.
                                    this.clearDataGridViewFollowSnd();
                                    break;
                                }
                            }
                        }
                        else
                        {
                            Thread.Sleep(1000);
                        }
                    }
                    catch (Exception ex)
                    {
                        if (!ex.ToString().Contains("System.Threading.ThreadAbortException"))
                        {
                            message("跟发中出点问题ex1，" + ex.ToString());
                            this.clearDataGridViewFollowSnd();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (!ex.ToString().Contains("System.Threading.ThreadAbortException"))
                {
                    message("[followSend]出错：" + ex.ToString());
                }
            }
        }

        /// <summary>
        /// Prepares and sends one follow item and returns a code for followSend. When link changing
        /// is on, both contents are converted first and may be rejected. Then the coupon stock is
        /// checked, the send is recorded, optional extras run, autoSendWeixin is called, and the
        /// folder is marked sent.
        /// </summary>
        public int sendFollow(FollowSendItem fsi)
        {
            if (this.checkBoxChgFwSndPid.Checked)
            {
                // Both conversions run changeFollowSndPid, so the login check and the link parsing
                // happen twice, once for type 0 and once for type 1.
                urlchgItemid = "";
                sendWxContent = changeFollowSndPid(fsi.fcontent, 0);
                sendQQContent = changeFollowSndPid(fsi.fcontent, 1);
                // A failed conversion marks the folder skipped (2.txt) but returns 0, so the
                // sender still waits the full interval.
                if (sendWxContent == null || sendQQContent == null)
                {
                    deleteDataGridViewFollowSnd(fsi.fid);
                    common.FileUtil.writeToFile(FOLLOW_DIR + "\\" + fsi.fid + "\\2.txt", "");
                    return 0;
                }
                // A failed login re-enables button group 1, disables group 2 and returns -1, which
                // ends followSend.
                if ("notlogin".Equals(sendWxContent) || "notlogin".Equals(sendQQContent))
                {
                    FollowSendBtnCtl(1, true);
                    FollowSendBtnCtl(2, false);
                    return -1;
                }
                if ("lowestcms".Equals(sendQQContent) || "lowestcms".Equals(sendWxContent))
                {
                    return 3;
                }
                // The repeat check uses the item id found during conversion; an empty id always
                // passes.
                if (!checkDupFw(urlchgItemid))
                {
                    return 2;
                }
            }
            else
            {
                sendWxContent = fsi.fcontent;
                sendQQContent = fsi.fcontent;
            }
            // Spaces are put around every tag before the tags are stripped, so text from
            // neighbouring elements does not run together when the coupon link is looked for.
            hasCouponUrl = couponUrlCheck(common.CharTool.removeHtmlTag(fsi.fcontent.Replace("<", " <").Replace(">", "> ")).Replace("&nbsp;", " "));
            if (hasCouponUrl)
            {
                try
                {
                    this.curCoupon = common.TaobaoSvc.getCoupon(couponUrl);
                    hotShareCopon = this.curCoupon.cut;
                    // With a minimum of 10 and 7 coupons left, the item is marked skipped and 1 is
                    // returned.
                    if (this.curCoupon.rest < this.fwlowestCoupon)
                    {
                        message("优惠券数量不够，跳过发送！******" + this.curCoupon.toString() + "******");
                        common.FileUtil.writeToFile(FOLLOW_DIR + "\\" + fsi.fid + "\\2.txt", "");
                        deleteDataGridViewFollowSnd(fsi.fid);
                        return 1;
                    }
                    message("优惠券数量提醒！******" + this.curCoupon.toString() + "******");
                }
                catch
                {
                    // When the stock lookup fails, sending goes on without a coupon check.
                    message("没有查出来优惠券数量，但是继续发送！");
                }
            }
            // The item is recorded as sent only once the coupon check has let it through.
            if (this.checkBoxChgFwSndPid.Checked && !"".Equals(urlchgItemid))
            {
                addDupFw(urlchgItemid);
            }
            if (qqgrpFollow)
            {
                // Each optional step runs only when its flag is set.
                processFollowSend();
            }
            if (this.upHotshareFlg)
            {
                processHotShareNew(1);
            }
            if (adddb12)
            {
                db12Url = getDB12Url();
                // The link from getDB12Url is appended to both contents, so both channels get the
                // same extra line.
                sendWxContent = sendWxContent + "<BR>点击进入双12主会场抢红包：" + db12Url;
                sendQQContent = sendQQContent + "<BR>点击进入双12主会场抢红包：" + db12Url;
            }
            // Sending starts from the first WeChat group index.
            curWxGrpIdx = 0;
            FORCE_STOP = false;
            autoSendWeixin();
            // 1.txt marks the folder as sent, so loadFollowSnd never loads it again, even after
            // the grid is cleared.
            common.FileUtil.writeToFile(FOLLOW_DIR + "\\" + fsi.fid + "\\1.txt", "");
            this.deleteDataGridViewFollowSnd(fsi.fid);
            return 0;
        }

        /// <summary>
        /// Returns false when the same item id was recorded within the last notfwdupInteval hours.
        /// An empty id always passes.
        /// </summary>
        public bool checkDupFw(string urlchgItemid)
        {
            if ("".Equals(urlchgItemid))
            {
                return true;
            }
            foreach (DupFw fwItem in this.fwSendItemList)
            {
                if (fwItem.itemid.Equals(urlchgItemid))
                {
                    // With a window of 1 hour, a record made 45 minutes ago gives 45 < 60 and
                    // blocks the item; one made 61 minutes ago does not block it. A stored time in
                    // another format makes ParseExact throw to the caller.
                    DateTime sendTime = DateTime.ParseExact(fwItem.fwsendtime, "yyyyMMddHHmmss", CultureInfo.CurrentCulture);
                    if (((DateTime.Now - sendTime).TotalMinutes < (this.notfwdupInteval * 60)))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Records a send and keeps dupFwFile matching the list. Records from days other than today
        /// are dropped on every call.
        /// </summary>
        public void addDupFw(string urlchgItemid)
        {
            DupFw dupFw = new DupFw();
            dupFw.itemid = urlchgItemid;
            dupFw.fwsendtime = DateTime.Now.ToString("yyyyMMddHHmmss");
            this.fwSendItemList.Add(dupFw);
            bool rFlg = false;
            for (int i = 0; i < this.fwSendItemList.Count; i++)
            {
                DupFw item = (DupFw)this.fwSendItemList[i];
                // The new record carries today's date, so it is never the one removed.
                if (!item.fwsendtime.StartsWith(DateTime.Now.ToString("yyyyMMdd")))
                {
                    // i is stepped back after RemoveAt so that the entry shifted into slot i is
                    // checked too.
                    this.fwSendItemList.RemoveAt(i);
                    rFlg = true;
                    i--;
                }
            }
            // If nothing was pruned, appending one line keeps the file in step; after pruning, the
            // whole file is rewritten from the list.
            if (!rFlg)
            {
                common.FileUtil.appendToFile(this.dupFwFile, dupFw.itemid + "\t" + dupFw.fwsendtime + "\n");
            }
            else
            {
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < this.fwSendItemList.Count; i++)
                {
                    DupFw item = (DupFw)this.fwSendItemList[i];
                    sb.Append(item.itemid + "\t" + item.fwsendtime + "\n");
                }
                common.FileUtil.writeToFile(this.dupFwFile, sb.ToString());
            }
        }

        /// <summary>
        /// Rebuilds fwSendItemList from dupFwFile. Each non-blank line holds an item id and a send
        /// time separated by a tab.
        /// </summary>
        public void loadDupFw()
        {
            this.fwSendItemList = new ArrayList();
            this.dupFwFile = this.basePath + "\\config\\临时文件夹\\dupfwfile.txt";
            string allItemStr = common.FileUtil.readFile(this.dupFwFile);
            string[] items = allItemStr.Split(new char[] { '\n' });
            foreach (string item in items)
            {
                if (!item.Trim().Equals(""))
                {
                    // A non-blank line without a tab has no second field, and reading subItem[1]
                    // then throws out of this method.
                    string[] subItem = item.Split(new char[] { '\t' });
                    DupFw dupFw = new DupFw();
                    dupFw.itemid = subItem[0];
                    dupFw.fwsendtime = subItem[1];
                    this.fwSendItemList.Add(dupFw);
                }
            }
        }

        public void showLoginForm()
        {
        }

        /// <summary>
        /// Converts one follow item's HTML for sending; type 0 is used for WeChat content and type
        /// 1 for QQ content. It returns the converted HTML, or one of three results: null for a
        /// failure, "notlogin", or "lowestcms" when the commission is below the minimum.
        /// </summary>
        private string changeFollowSndPid(string followHtml, int type)
        {
            try
            {
                int i = 0;
                // Waits for a valid Alimama login. When the site reports too many requests, it
                // waits 30 s with no limit on retries. Otherwise it opens the login form up to 30
                // times, 20 s apart (about 10 minutes in all), before giving up.
                while (!common.AlimamaSvc.checkAlimamaLogin(aliCookie, out alimamaWait))
                {
                    if (alimamaWait)
                    {
                        message("阿里妈妈显示请求频繁，等待30秒再试！");
                        Thread.Sleep(30000);
                    }
                    else if (i < 30)
                    {
                        i++;
                        openLoginForm(true);
                        Thread.Sleep(20000);
                    }
                    else
                    {
                        message("登录阿里妈妈失败！");
                        return "notlogin";
                    }
                }
                followHtml = common.QQUtil.RemoveLinkPic(followHtml);
                followHtml = common.QQUtil.ReplaceQQEmotion(followHtml);
                string parseRs = parseCouponItemContentUrl(followHtml);
                if (parseRs == null)
                {
                    return null;
                }
                followHtml = parseRs;
                // Spaces are put around tags before stripping them, and &nbsp; becomes a space, so
                // the plain text keeps word breaks for parseUrl.
                this.changeUrlText = common.CharTool.removeHtmlTag(followHtml.Replace("<", " <").Replace(">", "> ")).Replace("&nbsp;", " ");
                this.changeUrlHtml = followHtml;
                htmlBeforeChgPid = this.changeUrlHtml;
                htmlUploadUrlList = new ArrayList();
                // Coupon state from the previous item is cleared before the links are parsed.
                hasCouponUrl = false;
                couponUrl = "";
                int cnt = 0;
                ArrayList urlList = null;
                // parseUrl is tried up to four times: a first attempt and three retries, 10 s
                // apart. The fourth null returns null.
                while ((urlList = parseUrl(this.changeUrlText)) == null)
                {
                    if (cnt < 3)
                    {
                        message("PID转换第【" + (cnt + 1) + "】次失败，正在重试！");
                        Thread.Sleep(10000);
                        cnt++;
                    }
                    else
                    {
                        message("PID转换失败【3】次，跳过！");
                        return null;
                    }
                }
                // Uses hotShareCmsrate and urlchgItemid as they stand after parseUrl. For example,
                // a minimum of 10 against a rate of 8 returns "lowestcms" when an item id is
                // known.
                if (this.lowestfwcms > this.hotShareCmsrate && !"".Equals(this.urlchgItemid))
                {
                    return "lowestcms";
                }
                this.sendContentUrlType = this.getSendContentType(urlList);
                // Every full-width yuan sign in the HTML becomes a dollar sign before any of the
                // content branches below runs.
                this.changeUrlHtml = this.changeUrlHtml.Replace("￥", "$");
                ItemInfo itemInfo = null;
                // Cleared first, so the 2-in-1 branch below runs only if getCouponItemContent sets
                // it to true.
                couponitemcmbed = false;
                if (this.couponitemcmb || this.usetemplate)
                {
                    itemInfo = getCouponItemContent(this.changeUrlHtml);
                    // The template option takes precedence over the coupon-item merge when both
                    // are on.
                    if (usetemplate)
                    {
                        getContentByTemplate(itemInfo, urlList, this.sendContentUrlType, type);
                    }
                    else if (couponitemcmbed)
                    {
                        // The {couponItemUrl} placeholder in the 2-in-1 description is replaced by
                        // a label followed by the short link from get2in1ShortUrl.
                        this.changeUrlHtml = itemInfo.itemdesc2in1.Replace("{couponItemUrl}", "【领券下单地址】" + get2in1ShortUrl(itemInfo));
                        // The Taobao password text is added only outside WeChat mode, when
                        // qqaddkouling is on and the URL type is 4.
                        if (!this.wxMode && this.qqaddkouling && this.sendContentUrlType == 4)
                        {
                            this.changeUrlHtml = this.changeUrlHtml + "<BR>复制这条信息，打开[手机淘宝]，即可领券购买!" + itemInfo.koulingAndShortUrl.kouling;
                        }
                    }
                    else
                    {
                        this.changeUrlHtml = this.replaceUrl(urlList);
                    }
                }
                else
                {
                    this.changeUrlHtml = this.replaceUrl(urlList);
                }
                return this.changeUrlHtml;
            }
            catch (Exception exception)
            {
                message("[changeFollowSndPid]出错：" + exception.ToString());
                return null;
            }
        }

        /// <summary>
        /// Reads a follow content file as GB2312 text. Any read error is logged and gives "", which
        /// is then treated as empty content.
        /// </summary>
        private string loadFollowSendContent(string followFile)
        {
            try
            {
                System.IO.StreamReader sr = new System.IO.StreamReader(followFile, Encoding.GetEncoding("GB2312"));
                String content = sr.ReadToEnd();
                sr.Close();
                sr.Dispose();
                return content;
            }
            catch (Exception exception)
            {
                message("[loadFollowSendContent]出错：" + exception.ToString());
                return "";
            }
        }

        /// <summary>
        /// Polls FOLLOW_DIR every second and hands newly eligible item folders to the grid. It also
        /// deletes folders not dated today, and it runs until the thread is aborted.
        /// </summary>
        private void loadFollowSnd()
        {
            try
            {
                if (!System.IO.Directory.Exists(FOLLOW_DIR))
                {
                    System.IO.Directory.CreateDirectory(FOLLOW_DIR);
                }
                while (true)
                {
                    ArrayList newFollowSendItem = new ArrayList();
                    try
                    {
                        string[] fSendDirectories = System.IO.Directory.GetDirectories(FOLLOW_DIR);
                        ArrayList sortFwDir = new ArrayList(fSendDirectories);
                        // Folder names are sorted, so with date-prefixed names the older folders
                        // are read first.
                        sortFwDir.Sort();
                        foreach (string fp in sortFwDir)
                        {
                            string fpName = Path.GetFileName(fp);
                            // Only folders whose names start with today's yyyyMMdd are kept; all
                            // others are deleted.
                            if (!fpName.StartsWith(DateTime.Now.ToString("yyyyMMdd")))
                            {
                                // A folder that cannot be deleted yet (a file still in use) is
                                // tried again on the next pass; the folders after it still load.
                                try { System.IO.Directory.Delete(fp, true); } catch { }
                                continue;
                            }
                            // A folder counts only once 0.txt exists and neither the sent marker
                            // (1.txt) nor the skipped marker (2.txt) is present.
                            if (!System.IO.File.Exists(fp + "\\0.txt"))
                            {
                                continue;
                            }
                            if (System.IO.File.Exists(fp + "\\1.txt"))
                            {
                                continue;
                            }
                            if (System.IO.File.Exists(fp + "\\2.txt"))
                            {
                                continue;
                            }
                            // Folders already shown in the grid are matched by name against fid
                            // and are not added twice.
                            bool findFlg = false;
                            ArrayList itemList = getDataGridViewFollowSndItmeList();
                            foreach (FollowSendItem fsi in itemList)
                            {
                                if (fsi.fid.Equals(fpName))
                                {
                                    findFlg = true;
                                    break;
                                }
                            }
                            if (findFlg)
                            {
                                continue;
                            }
                            string followHtml = loadFollowSendContent(fp + "\\content.html");
                            // Content that holds both of these script words is marked skipped, so
                            // it is not read again on later passes.
                            if (followHtml.Contains("setTimeout") && followHtml.Contains("XMLHttpRequest"))
                            {
                                message("此跟发内容有乱码，跳过！");
                                common.FileUtil.writeToFile(FOLLOW_DIR + "\\" + fpName + "\\2.txt", "");
                                System.Threading.Thread.Sleep(100);
                                continue;
                            }
                            FollowSendItem newItem = new FollowSendItem();
                            newItem.fid = fpName;
                            newItem.fcontent = followHtml;
                            // Both marker files were ruled out above, so status normally ends up
                            // "0" here.
                            if (System.IO.File.Exists(fp + "\\1.txt"))
                            {
                                newItem.status = "1";
                            }
                            if (System.IO.File.Exists(fp + "\\2.txt"))
                            {
                                newItem.status = "2";
                            }
                            else
                            {
                                newItem.status = "0";
                            }
                            try
                            {
                                // A missing or non-numeric priority.txt gives priority 0, and the
                                // file is rewritten with "0".
                                newItem.priority = int.Parse(common.FileUtil.readFile(fp + "\\priority.txt"));
                            }
                            catch
                            {
                                newItem.priority = 0;
                                common.FileUtil.writeToFile(fp + "\\priority.txt", "0");
                            }
                            newFollowSendItem.Add(newItem);
                        }
                    }
                    catch { }
                    // Runs even when the scan threw part way through, so the items gathered before
                    // the error are still added.
                    this.addDataGridViewFollowSnd(newFollowSendItem);
                    System.Threading.Thread.Sleep(1000);
                }
            }
            catch (Exception exception)
            {
                if (!exception.ToString().Contains("System.Threading.ThreadAbortException"))
                {
                    message("[loadFollowSnd]出错：" + exception.ToString());
                }
            }
        }
    }
}
