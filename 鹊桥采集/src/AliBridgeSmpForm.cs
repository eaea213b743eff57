/*
 * Runs the startup of the main window and the server-polling loops that keep it up to date. The
 * constructor sets field defaults and builds endpoint URLs from the CUtil host constants. It then
 * makes sure an updater executable exists and launches it, and logs the user in, exiting the
 * process if login fails. Only after that does it create the controls, start the background
 * threads and build the local folders, grids and config. The threads (sysCfg, showOnlineNumber,
 * showVipExp, getSysVerb, autoAppCmsPlan) read '&'-separated key=value replies from postToSvc and
 * write the results into shared fields such as sysCfgTbl, the interval fields, showVip and
 * appCmsResonPreFix, without locking. Control updates coming from those threads pass through
 * SetControlText, SetVipExp, ShowOnlineMemNumLbl and ShowHideForm, which re-post themselves to the
 * UI thread with BeginInvoke. WndProc reacts to the Ctrl+F12 hotkey registered here by stopping
 * the auto-send thread.
 */
namespace 鹊桥采集
{
    using common;
    using Newtonsoft.Json;
    using System;
    using System.Collections;
    using System.Diagnostics;
    using System.Drawing;
    using System.IO;
    using System.Net;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Web;
    using System.Windows.Forms;
    using ThoughtWorks.QRCode.Codec;

    public partial class AliBridgeSmpForm : Form
    {
        /// <summary>
        /// Field defaults are assigned before the try block, so every field holds a value even if a
        /// later step throws. Any exception after that point is shown in a message box and the form
        /// is still constructed, possibly only partly set up. Login runs before
        /// InitializeComponent, so a failed login exits before any window exists.
        /// </summary>
        public AliBridgeSmpForm()
        {
            this.userAgent = new common.UserAgent();
            this.httpService = new HttpService();
            // Most endpoints are built on QY_SEVER_HOST. The hot-share, selected hot-share list
            // and update endpoints use QY_SELHOT_HOST instead, so the two hosts can point to
            // different servers.
            this.softwarePHP = "http://" + CUtil.QY_SEVER_HOST + ":80/software.php";
            this.TAOKOULING_API = "http://" + CUtil.QY_SEVER_HOST + ":80/taokouling.php";
            this.TAOSHORTURL_API = "http://" + CUtil.QY_SEVER_HOST + ":80/taourl.php";
            this.hotShare_Url = "http://" + CUtil.QY_SELHOT_HOST + ":80/hotshare.php";
            this.hotShareFolderURL = "http://" + CUtil.QY_SEVER_HOST + ":80/hotshare";
            // The local folder and id-file paths start empty. They are filled in further down the
            // constructor, after dirTemp has been created under the startup path.
            this.hotShareLocalFolder = "";
            this.selhotShareFolderURL = "http://" + CUtil.QY_SELHOT_HOST + ":80/selhotshare";
            this.selhotShareLocalFolder = "";
            this.selhotShare_Url = "http://" + CUtil.QY_SELHOT_HOST + ":80/list.php";
            this.getSelhotShare_Info = "http://" + CUtil.QY_SELHOT_HOST + ":80/updhotshare.php";
            this.sharehotShareFolderURL = "http://" + CUtil.QY_SEVER_HOST + ":80/sharehotshare";
            this.sharehotShareLocalFolder = "";
            this.mutualhotShareFolderURL = "http://" + CUtil.QY_SEVER_HOST + ":80/mutualhotshare";
            this.mutualhotShareLocalFolder = "";
            this.orderUrl = "http://" + CUtil.QY_SEVER_HOST + "/ordercmb";
            this.webClient = new WebClient();
            // softwareVersion, softwareName and processName are sent together both to the updater
            // as arguments and to the login call. processName is also the file hashed for the md5
            // value.
            this.softwareVersion = 1;
            this.softwareName = "alibridgesmp";
            this.processName = "千语淘客助手.exe";
            // OEM decides which login path is used and whether the product branding is replaced.
            // False uses userGroup 0 with login; true uses userGroup 2 with login2, and also hides
            // the promotional links.
            this.OEM = false;
            this.tempWxCouponOnly = "";
            this.tempWxItemOnly = "";
            this.tempWx2in1 = "";
            this.tempQQCouponOnly = "";
            this.tempQQItemOnly = "";
            this.tempQQ2in1 = "";
            this.tempSTCouponOnly = "";
            this.tempSTItemOnly = "";
            this.tempST2in1 = "";
            this.showVip = false;
            this.dbSvcSvcOther = null;
            this.fwQQGrpLnk = "";
            this.fwQyFwIntroLnk = "";
            this.sysCfgTbl = new Hashtable();
            // Default of 600000 ms, which is ten minutes between syscfg polls. The server value
            // syscfginterval replaces it whenever it parses.
            this.sysCfgInterval = 600000;
            // Countdown used by checkUserVip. Zero forces a server check; a positive value means
            // the next call is answered from the cached positive result.
            this.vipCheckTime = 0;
            this.loginded = false;
            this.aliCookie = "";
            this.idx = 0;
            this.bs = new char[5000];
            this.encode = new UnicodeEncoding();
            this.loginWindowClosed = false;
            this.refreshThread = null;
            this.httpSvc = new HttpService();
            this.qqGrpOrderFile = "";
            this.urlItem = null;
            this.lowestCmsRate = 0f;
            this.errMsg = "";
            this.dbSvcItemUrl = null;
            this.dbSvcAliBrdg = null;
            this.dbSvcAliOdr = null;
            this.sttDate = "";
            this.endDate = "";
            this.orderList = null;
            this.promotPositionList = new ArrayList();
            this.pTable = new Hashtable();
            this.firstMsg = true;
            this.cmSiteId = "";
            this.cmAdzoneId = "";
            this.alimamaCmPid = "";
            this.alimamaBrdgPid = "";
            this.wxSiteId = "";
            this.wxAdzoneId = "";
            this.alimamaWxPid = "";
            this.alimamaAccount = "";
            this.alimamaPassword = "";
            this.alimamaMemberId = "";
            this.appCmsReson = "";
            this.appCmsResonPreFix = "该申请通过千语淘客助手发出：";
            this.shorturlDomain = "";
            this.followSndType = 0;
            this.shortUrlType = 0;
            this.tqqlcms = 0.0;
            this.couponitemcmb = false;
            this.qqaddkouling = false;
            this.couponitemcmbed = false;
            this.usetemplate = true;
            this.tempcinmdl = true;
            this.ordercmbMainAcc = "";
            this.tmswwindow = 0;
            this.tmpaste = 0;
            this.tmsnd = 0;
            this.wxpicdelay = 0;
            this.sndenter = false;
            this.sndAddStrFlg = false;
            this.sndAddStr = "";
            this.sndAddTime = false;
            this.sndAddRdm = false;
            this.basePath = Application.StartupPath;
            this.iniFile = "";
            this.initbl = new Hashtable();
            this.wxWindowPtr = IntPtr.Zero;
            this.uuWise = new UUWise();
            this.m_softKey = "YOUR_UUWISE_SOFT_KEY";
            this.uuName = "";
            this.uuPwd = "";
            this.isUUWiseLogined = false;
            this.adddb12 = false;
            this.db12Api = @"http://s.click.taobao.com/t?e=m%3D2%26s%3D2X6mEUUjqYQcQipKwQzePCperVdZeJviLKpWJ%2Bin0XJRAdhuF14FMVVDUMFQBWObCB4k3IenQnWcI1zX3waUoXyKwiqD2WK0Bmf7LSR66ah9sLqZgfhqiHhFfjPlhOpnwFMQSe0DLrzeixitsS%2BNsOriign%2FSVqrklzFeKMz7CfbybS9RzLIsP3rx%2B5YEfzF%2BESjOeIkRibbICUMyH%2FCZmYMBhR2FIUJcMqe%2BgPpS4gZ7mVdTGEsBLGOKy9H9KPr38tJbCFyLEjaoL2q0dojAE4rcRkUpcsQcSpj5qSCmbA%3D&pid={pid}";
            this.db12Url = "";
            this.qqGrpList = new ArrayList();
            this.wxGrpList = new ArrayList();
            this.sendWxContent = "";
            this.sendQQContent = "";
            this.followSendFlg = false;
            this.upHotshareFlg = false;
            this.couponCheckFlg = false;
            this.lowestCoupon = 0;
            this.htmlBeforeChgPid = "";
            this.hasInAudit = false;
            this.preCheckFlg = true;
            this.htmlUploadUrlList = new ArrayList();
            this.autoSendThread = null;
            this.curGrpIdx = 0;
            this.curWxGrpIdx = 0;
            this.curQQGrpIdx = 0;
            this.isSuspending = false;
            this.FORCE_STOP = false;
            this.weixinPicTmpPath = "";
            this.dirQQGrpLnk = "";
            this.dirTask = "";
            this.dirTemp = "";
            this.formTitle = "";
            this.hasNewHotShare = false;
            this.NOTIFY_STR = " - 您有最新爆款消息！";
            // Default poll intervals in milliseconds: hot share 60000 (one minute), selected hot
            // share 600000 (ten minutes), shared 180000 (three minutes), mutual 60000. sysCfg
            // overwrites each one the server supplies.
            this.hotshareinterval = 60000;
            this.selhotshareinterval = 600000;
            this.sharehotshareinterval = 180000;
            this.mutualhotshareinterval = 60000;
            this.lastHid = "";
            this.hotShareHidFile = "";
            this.hotShareList = new ArrayList();
            this.lastSelHid = "";
            this.selhotShareHidFile = "";
            this.selhotShareList = new ArrayList();
            this.lastShareHid = "";
            this.sharehotShareHidFile = "";
            this.sharehotShareList = new ArrayList();
            this.lastMutualHid = "";
            this.mutualhotShareHidFile = "";
            this.mutualhotShareList = new ArrayList();
            this.isLoadHotShare = false;
            this.schSelHotShareTimer = new System.Windows.Forms.Timer();
            this.preSelectedTabIdx = 0;
            this.totalPageNum = 3;
            this.hidePlanClient = new WebClient();
            this.isProcessHiCmsPlan = false;
            this.cmsItemId = "";
            this.cmsType = 1;
            this.cmpList = new ArrayList();
            // Built from the current working directory rather than basePath, so it can point
            // somewhere else when the program is started with a different working directory.
            this.FOLLOW_DIR = System.IO.Directory.GetCurrentDirectory()+@"\config\临时文件夹\follow";
            this.followSndInteval = 0;
            this.fwlowestCoupon = 0;
            this.lowestfwcms = 0f;
            this.notfwdupInteval = 0;
            this.qqgrpFollow = false;
            this.followThread = null;
            this.dupFwFile = "";
            this.fwSendItemList = new ArrayList();
            this.alimamaWait = false;
            this.urlchgItemid = "";
            this.ON_SCH_API = "http://" + CUtil.QY_SEVER_HOST + "/bridge.php";
            this.bridgeItemList = new ArrayList();
            // Matches strings made only of digits. Because of '*', the empty string also matches.
            this.regNum = new Regex("^[0-9]*$");
            this.isCallMbTb = false;
            this.cmClkRdbBySttUp = false;
            this.cmPromotType = null;
            this.cmPromotMediaList = new ArrayList();
            this.wxPromotType = null;
            this.wxPromotMediaList = new ArrayList();
            this.wxMode = false;
            this.urlConvertMode = false;
            this.tem2in1 = "";
            this.couponTaokouling = "";
            this.promotTaokouLing = "";
            this.ulandTaokouLing = "";
            this.hotShareItemId = "";
            this.hotShareTitle = "";
            this.hotSharePic = "";
            this.hotSharePrice = 0f;
            this.hotShareCopon = 0f;
            this.hotShareCmsrate = 0f;
            this.convertType = 0;
            this.changeUrlText = "";
            this.changeUrlHtml = "";
            // Requires an http, ftp or https scheme. The host is either a dotted name ending in a
            // 2 to 6 letter label or four dotted groups of 1 to 3 digits, followed by optional
            // port parts and an optional path.
            this.urlReg = @"((http|ftp|https)://)(([a-zA-Z0-9\._-]+\.[a-zA-Z]{2,6})|([0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}))(:[0-9]{1,4})*(/[a-zA-Z0-9\&%_\./-~-]*)?";
            this.sendContentUrlType = 0;
            this.eventIdTable = null;
            this.hasCouponUrl = false;
            this.couponUrl = "";
            this.itemDxCms = false;
            this.hiCmsList = new ArrayList();
            this.dlList = new ArrayList();
            this.initCheckBoxCouponItemCheck = true;
            this.ODR_API = "http://" + CUtil.QY_SEVER_HOST + ":80/ordercmb.php";
            this.fromHotClk = false;
            this.components = null;
            try
            {
                // Runs before any update, login or window work.
                Tools.checkDupStart();
                try
                {
                    // The updater is downloaded only when it is missing, with exactly one retry.
                    // If the retry also throws, the empty catch further down swallows it, so the
                    // launch is skipped but startup and login go on.
                    if (!System.IO.File.Exists(this.basePath + @"\AutoUpd.exe"))
                    {
                        try
                        {
                            this.webClient.DownloadFile("http://" + CUtil.QY_SEVER_HOST + "/update/AutoUpd.exe", this.basePath + @"\AutoUpd.exe");
                        }
                        catch
                        {
                            this.webClient.DownloadFile("http://" + CUtil.QY_SEVER_HOST + "/update/AutoUpd.exe", this.basePath + @"\AutoUpd.exe");
                        }
                    }
                    // Query-string style arguments, for example
                    // serverhost=<host>&softwarename=alibridgesmp&curver=1&processname=千语淘客助手.exe.
                    string updateArgs = "serverhost=" + CUtil.QY_SEVER_HOST + "&softwarename=" + this.softwareName + "&curver=" + this.softwareVersion + "&processname=" + this.processName;
                    try
                    {
                        Process.Start(this.basePath + @"\AutoUpd.exe", updateArgs);
                    }
                    catch
                    {
                        // When launching fails, the existing file is deleted, downloaded again
                        // (with one retry) and launched again. A failure in this path also ends in
                        // the outer empty catch.
                        if (System.IO.File.Exists(this.basePath + @"\AutoUpd.exe"))
                        {
                            System.IO.File.Delete(this.basePath + @"\AutoUpd.exe");
                        }
                        try
                        {
                            this.webClient.DownloadFile("http://" + CUtil.QY_SEVER_HOST + "/update/AutoUpd.exe", this.basePath + @"\AutoUpd.exe");
                        }
                        catch
                        {
                            this.webClient.DownloadFile("http://" + CUtil.QY_SEVER_HOST + "/update/AutoUpd.exe", this.basePath + @"\AutoUpd.exe");
                        }
                        Process.Start(this.basePath + @"\AutoUpd.exe", updateArgs);
                    }
                }
                catch
                {
                }
                // The login result is checked before anything else: false ends the whole process
                // immediately through Environment.Exit.
                if (!this.OEM)
                {
                    this.userAgent.userGroup = 0;
                    this.userAgent.reqUrl = this.softwarePHP;
                    if (!this.userAgent.login(this.softwareName, this.processName, this.softwareVersion + "", false))
                    {
                        Environment.Exit(Environment.ExitCode);
                    }
                }
                else
                {
                    this.userAgent.userGroup = 2;
                    this.userAgent.reqUrl = this.softwarePHP;
                    if (!this.userAgent.login2(this.softwareName, this.processName, this.softwareVersion + "", false))
                    {
                        Environment.Exit(Environment.ExitCode);
                    }
                }
                // The hashes of the main executable and common.dll are joined with '_' and stored
                // on userAgent before the heartbeat thread starts, so that thread already finds
                // the value set.
                string exeMd5 = FileUtil.GetMD5HashFromFile(this.basePath + @"\" + this.processName);
                string commonMd5 = FileUtil.GetMD5HashFromFile(this.basePath + @"\common.dll");
                this.userAgent.md5 = exeMd5 + "_" + commonMd5;
                // Controls are created here, after login and before any thread that writes to
                // labels or the form is started.
                this.InitializeComponent();
                // Only the heartbeat thread is marked as a background thread. sysCfg,
                // showOnlineNumber and autoAppCmsPlan loop forever on foreground threads, so they
                // keep the process alive until Environment.Exit or something like it ends it.
                Thread heartbeatThread = new Thread(new ThreadStart(this.userAgent.heartbeat))
                {
                    IsBackground = true
                };
                heartbeatThread.Start();
                Thread sysCfgThread = new Thread(new ThreadStart(this.sysCfg));
                sysCfgThread.Start();
                Thread onlineNumberThread = new Thread(new ThreadStart(this.showOnlineNumber));
                onlineNumberThread.Start();
                Thread orderTaskThread = new Thread(new ThreadStart(this.checkOrderTask));
                orderTaskThread.Start();
                Thread vipExpThread = new Thread(new ThreadStart(this.showVipExp));
                vipExpThread.Start();
                Thread sysVerbThread = new Thread(new ThreadStart(this.getSysVerb));
                sysVerbThread.Start();
                Thread appCmsPlanThread = new Thread(new ThreadStart(this.autoAppCmsPlan));
                appCmsPlanThread.Start();
                Thread hideCmsThread = new Thread(new ThreadStart(this.getAllHideCms));
                hideCmsThread.Start();
                // Closing the form runs FormClosingProcess.
                base.FormClosing += new FormClosingEventHandler(this.FormClosingProcess);
                // OEM rebranding replaces the product name in the title, hides the guide, VIP,
                // promotion and 2-in-1 controls, and strips the token "dorladex" from several
                // captions.
                if (this.OEM)
                {
                    this.Text = this.Text.Replace("千语淘客助手", "brivoto");
                    this.linkLabelGuid.Visible = false;
                    this.linkLabel1.Visible = false;
                    this.linkLabelVipCharge.Visible = false;
                    this.linkLabelPromotPosition.Visible = false;
                    this.radioButton2in1Qyu.Visible = false;
                    this.radioButtonQYFollow.Text = this.radioButtonQYFollow.Text.Replace("dorladex", "");
                    this.radioButtonQYFcFollow.Text = this.radioButtonQYFcFollow.Text.Replace("dorladex", "");
                    this.groupBox26.Text = this.groupBox26.Text.Replace("dorladex", "");
                    this.groupBox44.Text = this.groupBox44.Text.Replace("dorladex", "");
                    this.groupBox43.Text = this.groupBox43.Text.Replace("dorladex", "");
                }
                // A fee type of "2" marks free use. The title gets that tag and the user name, and
                // the result is remembered in formTitle; in every other case formTitle stays
                // empty.
                if (this.userAgent.feetype.Equals("2"))
                {
                    this.Text = this.Text + "(软件免费使用) - " + this.userAgent.user;
                    this.formTitle = this.Text;
                }
                // A failure to open the SQLite store is ignored and leaves dbSvcAliBrdg null. The
                // three Access stores share one try, so if an earlier one throws, the later ones
                // stay null and only one error message is shown.
                try
                {
                    this.dbSvcAliBrdg = new DBSqlLiteSvcAliBrdg();
                }
                catch
                {
                }
                try
                {
                    this.dbSvcItemUrl = new DBAccessSvcItemUrl();
                    this.dbSvcAliOdr = new DBAccessSvcAliOdr();
                    this.dbSvcSvcOther = new DBAccessSvcOther();
                }
                catch (Exception dbException)
                {
                    this.message("打开数据库出错！" + dbException.ToString());
                }
                // An older folder named QQ群快捷方式 is renamed to 群快捷方式 when present. The target
                // folder is then created if it still does not exist.
                this.dirQQGrpLnk = this.basePath + @"\群快捷方式";
                string path = this.basePath + @"\QQ群快捷方式";
                if (Directory.Exists(path))
                {
                    Directory.Move(path, this.dirQQGrpLnk);
                }
                if (!Directory.Exists(this.dirQQGrpLnk))
                {
                    Directory.CreateDirectory(this.dirQQGrpLnk);
                }
                this.dirTask = this.basePath + @"\任务文件夹";
                if (!Directory.Exists(this.dirTask))
                {
                    Directory.CreateDirectory(this.dirTask);
                }
                // All temporary data sits under config\临时文件夹. The four hot-share folders below it
                // each keep their own hotsharehid.txt.
                this.dirTemp = this.basePath + @"\config\临时文件夹";
                if (!Directory.Exists(this.dirTemp))
                {
                    Directory.CreateDirectory(this.dirTemp);
                }
                this.hotShareLocalFolder = this.dirTemp + @"\hotshare";
                if (!Directory.Exists(this.hotShareLocalFolder))
                {
                    Directory.CreateDirectory(this.hotShareLocalFolder);
                }
                this.hotShareHidFile = this.hotShareLocalFolder + @"\hotsharehid.txt";
                this.selhotShareLocalFolder = this.dirTemp + @"\selhotshare";
                if (!Directory.Exists(this.selhotShareLocalFolder))
                {
                    Directory.CreateDirectory(this.selhotShareLocalFolder);
                }
                this.selhotShareHidFile = this.selhotShareLocalFolder + @"\hotsharehid.txt";
                this.sharehotShareLocalFolder = this.dirTemp + @"\sharehotshare";
                if (!Directory.Exists(this.sharehotShareLocalFolder))
                {
                    Directory.CreateDirectory(this.sharehotShareLocalFolder);
                }
                this.sharehotShareHidFile = this.sharehotShareLocalFolder + @"\hotsharehid.txt";
                this.mutualhotShareLocalFolder = this.dirTemp + @"\mutualhotshare";
                if (!Directory.Exists(this.mutualhotShareLocalFolder))
                {
                    Directory.CreateDirectory(this.mutualhotShareLocalFolder);
                }
                this.mutualhotShareHidFile = this.mutualhotShareLocalFolder + @"\hotsharehid.txt";
                // Grids and context menus are built before loadConfig, so the loaded settings can
                // be applied to controls that already exist.
                this.initdataBrdgGridView();
                this.initAliOdrGridView();
                this.initFollowSndGridView();
                this.initContentMenuTripFwSnd();
                this.initQQGrpGridView();
                this.initCmsPlanGridView();
                this.initContextMenuStripCtEdit();
                this.initContextMenuStripUrlTrans();
                this.initHotShareGridView();
                // Registers Ctrl+F12 under id 10. WndProc checks for this same id when the hotkey
                // message arrives.
                RegisterHotKey(this.Handle, 10, MODKEY.CTRL, Keys.F12);
                // The flag stays true only while loadConfig runs, so click handlers fired by
                // settings being applied can tell they were set off by startup rather than by the
                // user.
                this.cmClkRdbBySttUp = true;
                this.loadConfig();
                this.cmClkRdbBySttUp = false;
                // The stream is left open because an image made with Image.FromStream needs its
                // stream for as long as the image is used.
                this.pictureBoxWaiting.Image = Image.FromStream(File.OpenRead(this.basePath + @"\config\waiting.gif"));
                // The tray menu gets a single "退出" item. Index 0 works because the menu is
                // expected to be empty at this point.
                this.contextMenuStripTask.Items.Add("退出");
                this.contextMenuStripTask.Items[0].Click += new EventHandler(this.Exit_Click);
                this.initWbSndContent();
                // Saved hot-share ids are loaded before the hotShare thread starts, so the
                // background poll begins with them already in place.
                this.loadSavedHotShareHid();
                this.initWebBrowserHotSharee();
                Thread hotShareThread = new Thread(new ThreadStart(this.hotShare))
                {
                    IsBackground = true
                };
                hotShareThread.Start();
                this.loadDupFw();
                this.richTextBoxDscTQQ.Text = "1.点【显示最新数据】，显示佣金比例。 2.点【鹊桥佣金】或者【定向佣金】排序。\n3.双击鹊桥佣金数字，复制鹊桥产品链接推广。\n4.双击定向佣金数字，申请定向计划，通过后点【通用计划】行的【推广】。";
                // Each template group is read from its own folder under config: WeChat, QQ and
                // mobile Taobao.
                this.readWxTemplate();
                this.readQQTemplate();
                this.readSTTemplate();
                Util util = new Util();
                Thread updateThread = new Thread(new ThreadStart(util.update));
                updateThread.Start();
                Thread alimamaLoginThread = new Thread(new ThreadStart(util.updateAlimamaLogin));
                alimamaLoginThread.Start();
                // Only the existence of admin.txt is checked; its contents are not read. When
                // present, it turns on the admin buttons and group box.
                if (System.IO.File.Exists(this.basePath + @"\admin.txt"))
                {
                    this.buttonStt.Enabled = true;
                    this.buttonSaveToSvr.Visible = true;
                    this.checkBoxLoadDataNow.Visible = true;
                    this.checkBoxUpHotShare.Visible = true;
                    this.groupBoxQyAdmin.Visible = true;
                }
                // checkBoxAutoLogin has just been set by loadConfig. When it is checked, the
                // Alimama login window opens as the last startup step.
                if (this.checkBoxAutoLogin.Checked)
                {
                    this.loginded = false;
                    this.openLoginForm();
                }
                // Raises the whole process to High priority class.
                Process.GetCurrentProcess().PriorityClass = ProcessPriorityClass.High;
            }
            catch (Exception startException)
            {
                MessageBox.Show(startException.ToString(), "软件启动出错！");
            }
        }

        /// <summary>
        /// Slot 1 fills the coupon-only template, slot 2 the item-only template and slot 3 the
        /// 2-in-1 template, all read from the same folder. readSTTemplate and readWxTemplate follow
        /// the same layout.
        /// </summary>
        public void readQQTemplate()
        {
            this.tempQQCouponOnly = Util.readTemplate(this.basePath + @"\config\QQ发群模板", 1);
            this.tempQQItemOnly = Util.readTemplate(this.basePath + @"\config\QQ发群模板", 2);
            this.tempQQ2in1 = Util.readTemplate(this.basePath + @"\config\QQ发群模板", 3);
        }

        public void readSTTemplate()
        {
            this.tempSTCouponOnly = Util.readTemplate(this.basePath + @"\config\手淘发群模板", 1);
            this.tempSTItemOnly = Util.readTemplate(this.basePath + @"\config\手淘发群模板", 2);
            this.tempST2in1 = Util.readTemplate(this.basePath + @"\config\手淘发群模板", 3);
        }

        public void readWxTemplate()
        {
            this.tempWxCouponOnly = Util.readTemplate(this.basePath + @"\config\微信发群模板", 1);
            this.tempWxItemOnly = Util.readTemplate(this.basePath + @"\config\微信发群模板", 2);
            this.tempWx2in1 = Util.readTemplate(this.basePath + @"\config\微信发群模板", 3);
        }

        /// <summary>
        /// Endless loop that pulls server settings into sysCfgTbl and copies the known keys into
        /// interval fields, the heartbeat interval, UploadFollowSend's statics, the application
        /// reason prefix and the short-URL domain.
        /// </summary>
        private void sysCfg()
        {
            while (true)
            {
                try
                {
                    // The request always sends the literal softwarename=alibridge, not the
                    // softwareName field.
                    string response = this.postToSvc(this.httpService, this.softwarePHP, "softwarename=alibridge&type=syscfg&user=" + this.userAgent.user);
                    // Only replies starting with "result=ok" are applied. Any other reply leaves
                    // every setting as it was until the next round.
                    if (response.StartsWith("result=ok"))
                    {
                        string[] pairs = response.Split(new char[] { '&' });
                        foreach (string pair in pairs)
                        {
                            // Each pair is split on '='. A pair without '=' throws at keyValue[1],
                            // and the outer catch then drops the rest of this round. For a value
                            // that itself contains '=', only the part before the second '=' is
                            // kept.
                            string[] keyValue = pair.Split(new char[] { '=' });
                            // Existing keys are overwritten, so the table always holds the latest
                            // value for each key. Keys the server stops sending are never removed.
                            if (this.sysCfgTbl.ContainsKey(keyValue[0]))
                            {
                                this.sysCfgTbl[keyValue[0]] = keyValue[1];
                            }
                            else
                            {
                                this.sysCfgTbl.Add(keyValue[0], keyValue[1]);
                            }
                        }
                        // Each setting is parsed in its own try. A missing key (the Hashtable
                        // indexer returns null, so ToString throws) or a non-numeric value keeps
                        // only that field's previous value; the others still update.
                        try
                        {
                            this.sysCfgInterval = int.Parse(this.sysCfgTbl["syscfginterval"].ToString());
                        }
                        catch
                        {
                        }
                        try
                        {
                            this.userAgent.heartBeatInterval = int.Parse(this.sysCfgTbl["heartbeatinterval"].ToString());
                        }
                        catch
                        {
                        }
                        try
                        {
                            this.hotshareinterval = int.Parse(this.sysCfgTbl["hotshareinterval"].ToString());
                        }
                        catch
                        {
                        }
                        try
                        {
                            this.selhotshareinterval = int.Parse(this.sysCfgTbl["selhotshareinterval"].ToString());
                        }
                        catch
                        {
                        }
                        try
                        {
                            this.sharehotshareinterval = int.Parse(this.sysCfgTbl["sharehotshareinterval"].ToString());
                        }
                        catch
                        {
                        }
                        try
                        {
                            this.mutualhotshareinterval = int.Parse(this.sysCfgTbl["mutualhotshareinterval"].ToString());
                        }
                        catch
                        {
                        }
                        try
                        {
                            UploadFollowSend.followsendinterval = int.Parse(this.sysCfgTbl["followsendinterval"].ToString());
                        }
                        catch
                        {
                        }
                        try
                        {
                            UploadFollowSend.adminfollowsendinterval = int.Parse(this.sysCfgTbl["adminfollowsendinterval"].ToString());
                        }
                        catch
                        {
                        }
                        // VIP users get an empty prefix, everyone else gets the server's
                        // appCmsResonPreFixNew. showVip is set by showVipExp after a 2-second
                        // delay, so the first round here still sees false.
                        try
                        {
                            if (this.showVip)
                            {
                                this.appCmsResonPreFix = "";
                            }
                            else
                            {
                                this.appCmsResonPreFix = this.sysCfgTbl["appCmsResonPreFixNew"].ToString();
                            }
                        }
                        catch
                        {
                        }
                        // A missing shorturldomain clears the domain instead of keeping the old
                        // one.
                        try
                        {
                            this.shorturlDomain = this.sysCfgTbl["shorturldomain"].ToString();
                        }
                        catch
                        {
                            this.shorturlDomain = "";
                        }
                    }
                }
                catch
                {
                }
                // The wait uses the interval just read. For example, syscfginterval=300000 gives
                // five minutes between polls from the next round on.
                Thread.Sleep(this.sysCfgInterval);
            }
        }

        /// <summary>
        /// Endless loop, once every 60 seconds, that refreshes the online-count label and handles
        /// the duplicate-login flag on userAgent.
        /// </summary>
        private void showOnlineNumber()
        {
            while (true)
            {
                try
                {
                    // A count of zero or less shows "-" instead of a number.
                    if (this.userAgent.onlineMemNumber > 0)
                    {
                        this.ShowOnlineMemNumLbl("当前在线人数[" + this.userAgent.onlineMemNumber + "]");
                    }
                    else
                    {
                        this.ShowOnlineMemNumLbl("当前在线人数[-]");
                    }
                    // On a duplicate login, the form and tray icon are hidden and login is tried
                    // again with true as the last argument. Failure exits the process; success
                    // shows the window again and clears the flag.
                    if (this.userAgent.dupLogined)
                    {
                        this.ShowHideForm(false);
                        if (!this.userAgent.login(this.softwareName, this.processName, this.softwareVersion + "", true))
                        {
                            Environment.Exit(Environment.ExitCode);
                        }
                        this.ShowHideForm(true);
                        this.userAgent.dupLogined = false;
                    }
                }
                catch
                {
                }
                Thread.Sleep(60000);
            }
        }

        public void richTextBoxSts_LinkClicked(object sender, LinkClickedEventArgs e)
        {
            try
            {
            // The clicked link text is handed to the shell, which opens it with the default
            // handler. Errors only go to the message log.
            Process.Start(e.LinkText);
            }
            catch (Exception ex)
            {
                this.message("[richTextBoxSts_LinkClicked]出错，" + ex.ToString());
            }
        }

        /// <summary>
        /// One-time VIP check with viptype 1, run 2000 ms (0x7d0) after startup. It fills the VIP
        /// label and can set showVip.
        /// </summary>
        private void showVipExp()
        {
            try
            {
                Thread.Sleep(0x7d0);
                string response = this.postToSvc(this.httpSvc, this.softwarePHP, "softwarename=alibridge&type=checkvip&user=" + this.userAgent.user + "&viptype=" + 1);
                string[] pairs = response.Split(new char[] { '&' });
                Hashtable hashtable = new Hashtable();
                foreach (string pair in pairs)
                {
                    string[] keyValue = pair.Split(new char[] { '=' });
                    // Hashtable.Add throws on a repeated key, and a pair without '=' throws too.
                    // Either way the empty catch skips the whole check without any message.
                    hashtable.Add(keyValue[0], keyValue[1]);
                }
                if ("ok".Equals(hashtable["result"]))
                {
                    // The first ten characters of expiredate are taken as a yyyy-MM-dd date.
                    // Removing the dashes gives an eight-digit number that compares in date order.
                    string expireDate = ((string)hashtable["expiredate"]).Substring(0, 10);
                    this.SetVipExp("VIP有效期：" + expireDate ?? "");
                    // The comparison is inclusive, so an expiry date equal to today still counts
                    // as VIP. The local clock is used here, and showVip is never set back to false
                    // by this method.
                    if (int.Parse(expireDate.Replace("-", "")) >= int.Parse(DateTime.Now.ToString("yyyyMMdd")))
                    {
                        this.showVip = true;
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// One-time fetch, 3 seconds after startup, of the link captions, their URL-decoded targets
        /// and a link colour index.
        /// </summary>
        private void getSysVerb()
        {
            try
            {
                Thread.Sleep(3000);
                string response = this.postToSvc(this.httpSvc, this.softwarePHP, "softwarename=alibridge&type=getsysverb&user=" + this.userAgent.user);
                string[] pairs = response.Split(new char[] { '&' });
                Hashtable hashtable = new Hashtable();
                foreach (string pair in pairs)
                {
                    string[] keyValue = pair.Split(new char[] { '=' });
                    hashtable.Add(keyValue[0], keyValue[1]);
                }
                if ("ok".Equals(hashtable["result"]))
                {
                    this.SetControlText(1, (string)hashtable["fwqqgrplbl"]);
                    this.fwQQGrpLnk = HttpUtility.UrlDecode((string)hashtable["fwqqgrplnk"]);
                    this.SetControlText(2, (string)hashtable["fwqyfwintrolbl"]);
                    this.fwQyFwIntroLnk = HttpUtility.UrlDecode((string)hashtable["fwqyfwintrolnk"]);
                    this.SetControlText(3, (string)hashtable["linkcolor"]);
                    // Both this call and SetControlText(3) are posted to the UI thread in order.
                    // Red therefore runs last and overrides the server colour on linkLabelFwQQGrp,
                    // while the other three links keep the server colour.
                    this.BeginInvoke(new MethodInvoker(delegate { this.linkLabelFwQQGrp.LinkColor = Color.Red; }));
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Endless loop with a 10-second wait. It checks Alimama login status now and then and
        /// handles a pending campaign application request set on userAgent.
        /// </summary>
        private void autoAppCmsPlan()
        {
            int loopCount = 0;
            while (true)
            {
                try
                {
                    loopCount++;
                    // The counter reaches 30 on the 30th pass, before that pass's sleep. The first
                    // check therefore comes after 29 waits, about 290 seconds, and later checks
                    // come every 300 seconds. The result is reported as "1" or "0".
                    if (loopCount >= 30)
                    {
                        this.userAgent.cmptaskflg = AlimamaSvc.checkAlimamaLogin(this.aliCookie) ? "1" : "0";
                        loopCount = 0;
                    }
                    Thread.Sleep(10000);
                    // The flag is cleared after the call whatever the outcome, and only the error
                    // text is kept in errMsg. If the call throws, the flag stays set and the
                    // request is tried again after the next wait.
                    if (this.userAgent.isAppCamp)
                    {
                        AlimamaSvc.applySingleCampaign(this.userAgent.campid, this.userAgent.shopid, this.appCmsResonPreFix, "", this.aliCookie, out this.errMsg);
                        this.userAgent.isAppCamp = false;
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Index 1 sets the QQ group link text, 2 the intro link text, and 3 parses txt as a colour
        /// index for four link labels. Any other index does nothing. A call from another thread
        /// re-posts itself to the UI thread and returns at once.
        /// </summary>
        public void SetControlText(int controlIdx, string txt)
        {
            try
            {
                if (controlIdx == 1)
                {
                    if (this.linkLabelFwQQGrp.InvokeRequired)
                    {
                        SetControlTextDelegate method = new SetControlTextDelegate(this.SetControlText);
                        this.BeginInvoke(method, new object[] { controlIdx, txt });
                    }
                    else
                    {
                        this.linkLabelFwQQGrp.Text = txt;
                    }
                }
                else if (controlIdx == 2)
                {
                    if (this.linkLabelFwIntro.InvokeRequired)
                    {
                        SetControlTextDelegate introMethod = new SetControlTextDelegate(this.SetControlText);
                        this.BeginInvoke(introMethod, new object[] { controlIdx, txt });
                    }
                    else
                    {
                        this.linkLabelFwIntro.Text = txt;
                    }
                }
                else if (controlIdx == 3)
                {
                    if (this.InvokeRequired)
                    {
                        SetControlTextDelegate colorMethod = new SetControlTextDelegate(this.SetControlText);
                        this.BeginInvoke(colorMethod, new object[] { controlIdx, txt });
                    }
                    else
                    {
                        Color color;
                        // Mapping: 1 red, 2 blue, 3 black, 4 orange, any other number green. For
                        // example "2" gives blue and "9" gives green; a non-numeric value throws
                        // and is logged.
                        int colorIdx = int.Parse(txt);
                        if (colorIdx == 1)
                        {
                            color = Color.Red;
                        }
                        else if (colorIdx == 2)
                        {
                            color = Color.Blue;
                        }
                        else if (colorIdx == 3)
                        {
                            color = Color.Black;
                        }
                        else if (colorIdx == 4)
                        {
                            color = Color.Orange;
                        }
                        else
                        {
                            color = Color.Green;
                        }
                        this.linkLabelFwQQGrp.LinkColor = this.linkLabelFwIntro.LinkColor = this.linkLabelHot1.LinkColor = this.linkLabelHot2.LinkColor = color;
                    }
                }
            }
            catch (Exception exception)
            {
                this.message("[SetControlText]出错，" + exception.ToString());
            }
        }

        /// <summary>
        /// Same re-post pattern: a call from a worker thread queues itself with BeginInvoke and
        /// returns without waiting for the label to change.
        /// </summary>
        public void SetVipExp(string vipExpStr)
        {
            try
            {
                if (this.lblVip.InvokeRequired)
                {
                    SetVipExpDelegate method = new SetVipExpDelegate(this.SetVipExp);
                    this.BeginInvoke(method, new object[] { vipExpStr });
                }
                else
                {
                    this.lblVip.Text = vipExpStr;
                }
            }
            catch (Exception exception)
            {
                this.message("[SetVipExp]出错，" + exception.ToString());
            }
        }

        /// <summary>
        /// Errors are swallowed here, so a failure to update the count label leaves no trace.
        /// </summary>
        public void ShowOnlineMemNumLbl(string txt)
        {
            try
            {
                if (this.linkLabelCurUserNum.InvokeRequired)
                {
                    ShowOnlineMemNumLblDelegate method = new ShowOnlineMemNumLblDelegate(this.ShowOnlineMemNumLbl);
                    this.BeginInvoke(method, new object[] { txt });
                }
                else
                {
                    this.linkLabelCurUserNum.Text = txt;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Hides or shows the form and the tray icon together, so the user cannot reach the window
        /// while showOnlineNumber is logging in again.
        /// </summary>
        public void ShowHideForm(bool able)
        {
            try
            {
                if (this.InvokeRequired)
                {
                    ShowHideFormDelegate method = new ShowHideFormDelegate(this.ShowHideForm);
                    this.BeginInvoke(method, new object[] { able });
                }
                else
                {
                    this.notifyIconTask.Visible = able;
                    this.Visible = able;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns whether the user's VIP of the given type is still valid, with server messages
        /// shown on failure. A positive answer is cached for the next 100 calls.
        /// </summary>
        private bool checkUserVip(int viptype)
        {
            bool flag;
            try
            {
                // After a successful server check the counter is 100, so the next 100 calls return
                // true with no request. The 101st call queries the server again. Failed checks
                // leave the counter at zero.
                if (this.vipCheckTime > 0)
                {
                    this.vipCheckTime--;
                    return true;
                }
                string response = this.postToSvc(this.httpSvc, this.softwarePHP, "softwarename=alibridge&type=checkvip&user=" + this.userAgent.user + "&viptype=" + viptype);
                string[] pairs = response.Split(new char[] { '&' });
                Hashtable hashtable = new Hashtable();
                foreach (string pair in pairs)
                {
                    string[] keyValue = pair.Split(new char[] { '=' });
                    hashtable.Add(keyValue[0], keyValue[1]);
                }
                // Any result other than "ng", including a missing one, goes on to the date check.
                // A missing expiredate or sysdate then throws and ends as false.
                if (!"ng".Equals(hashtable["result"]))
                {
                    int expireDay = int.Parse(((string)hashtable["expiredate"]).Substring(0, 10).Replace("-", ""));
                    int sysDay = int.Parse(((string)hashtable["sysdate"]).Substring(0, 10).Replace("-", ""));
                    // The comparison uses the server's date, not the local clock. An expiry on the
                    // same day as sysdate still passes.
                    if (expireDay < sysDay)
                    {
                        this.message((string)hashtable["errmsg"]);
                        return false;
                    }
                    this.vipCheckTime = 100;
                    flag = true;
                }
                else
                {
                    this.message((string)hashtable["errmsg"]);
                    flag = false;
                }
            }
            catch (Exception exception)
            {
                this.message("[checkUserVip]出错：" + exception.ToString());
                flag = false;
            }
            return flag;
        }

        protected override void WndProc(ref Message m)
        {
            try
            {
                // 0x312 is WM_HOTKEY. Every hotkey message is handled here and not passed to
                // base.WndProc; all other messages are.
                if (m.Msg == 0x312)
                {
                    int hotKeyId = m.WParam.ToInt32();
                    if (hotKeyId == 10)
                    {
                        this.message("按CTRL+F12，停止！");
                        this.FORCE_STOP = true;
                        try
                        {
                            // The thread is resumed before it is aborted because aborting a
                            // suspended thread throws ThreadStateException. Each step has its own
                            // empty catch, since the thread may be null, not suspended or already
                            // finished.
                            this.autoSendThread.Resume();
                        }
                        catch
                        {
                        }
                        try
                        {
                            this.autoSendThread.Abort();
                        }
                        catch
                        {
                        }
                        // Restores the send buttons: button 1 is enabled again with the caption
                        // "发送", buttons 2 and 3 are disabled, and the suspended flag is cleared.
                        this.BtnGrpSnd(1, true, "发送");
                        this.BtnGrpSnd(2, false, "");
                        this.BtnGrpSnd(3, false, "");
                        this.isSuspending = false;
                    }
                }
                else
                {
                    base.WndProc(ref m);
                }
            }
            catch (Exception exception)
            {
                this.message("[WndProc]出错，" + exception.ToString());
            }
        }

        private void openLoginForm()
        {
            // Automatic login is requested only when the checkbox is ticked and both the saved
            // account and the saved password are non-empty. Otherwise false is passed and the
            // login window waits for the user.
            bool autoLogin = (this.checkBoxAutoLogin.Checked && !this.alimamaAccount.Equals("")) && !this.alimamaPassword.Equals("");
            this.openLoginForm(autoLogin);
        }

        private void openLoginForm(bool autoLogin)
        {
            // Passes on the saved Alimama account and password to the three-argument overload.
            this.openLoginForm(autoLogin, this.alimamaAccount, this.alimamaPassword);
        }
    }
}
