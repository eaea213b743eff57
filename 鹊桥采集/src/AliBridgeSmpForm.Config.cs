using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using common;

namespace 鹊桥采集
{
    public partial class AliBridgeSmpForm : Form
    {
        /// <summary>
        /// The hot key is bound to a window handle, and its WM_HOTKEY arrives in that window's
        /// message loop. The call returns false when the combination is already registered
        /// elsewhere.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern bool RegisterHotKey(IntPtr hWnd, int id, MODKEY fsModifiers, Keys vk);

        private string alimamaAccount;
        private string alimamaBrdgPid;
        private string alimamaCmPid;
        private string alimamaMemberId;
        private string alimamaPassword;
        private string alimamaWxPid;
        private string appCmsReson;
        private string appCmsResonPreFix;
        private Thread autoSendThread;
        private ArrayList bridgeItemList;
        private char[] bs;
        private string cmAdzoneId;
        private bool cmClkRdbBySttUp;
        private ArrayList cmpList;
        private ArrayList cmPromotMediaList;
        private object cmPromotType;
        private string cmSiteId;
        private string cmsItemId;
        private int cmsType;
        private int convertType;
        private bool couponCheckFlg;
        private string couponTaokouling;
        private int curGrpIdx;
        private int curQQGrpIdx;
        private string db12Api;
        private DBSqlLiteSvcAliBrdg dbSvcAliBrdg;
        private DBAccessSvcAliOdr dbSvcAliOdr;
        private DBAccessSvcOther dbSvcSvcOther;
        private string dirQQGrpLnk;
        private string dirTask;
        private string dirTemp;
        private ArrayList dlList;
        private UnicodeEncoding encode;
        private string endDate;
        private Hashtable eventIdTable;
        private bool firstMsg;
        private bool followSendFlg;
        private int followSndType;
        private string formTitle;
        private bool fromHotClk;
        private string fwQQGrpLnk;
        private string fwQyFwIntroLnk;
        private string getSelhotShare_Info;
        private bool hasInAudit;
        private bool hasNewHotShare;
        private ArrayList hiCmsList;
        private WebClient hidePlanClient;
        private string hotShare_Url;
        private string hotShareFolderURL;
        private string hotShareHidFile;
        private int hotshareinterval;
        private string hotShareItemId;
        private ArrayList hotShareList;
        private string hotShareLocalFolder;
        private string hotSharePic;
        private float hotSharePrice;
        private string hotShareTitle;
        private HttpService httpService;
        private HttpService httpSvc;
        private int idx;
        private string iniFile;
        private Hashtable initbl;
        private bool initCheckBoxCouponItemCheck;
        private bool isCallMbTb;
        private bool isLoadHotShare;
        private bool isProcessHiCmsPlan;
        private bool isSuspending;
        private bool isUUWiseLogined;
        private bool itemDxCms;
        private ArrayList itemIdListList;
        private string lastHid;
        private string lastMutualHid;
        private string lastSelHid;
        private string lastShareHid;
        private bool loginded;
        private bool loginWindowClosed;
        private float lowestCmsRate;
        private int lowestCoupon;
        private string m_softKey;
        private string mutualhotShareFolderURL;
        private string mutualhotShareHidFile;
        private int mutualhotshareinterval;
        private ArrayList mutualhotShareList;
        private string mutualhotShareLocalFolder;
        private string NOTIFY_STR;
        private string ODR_API;
        private bool OEM;
        private DBAccessSvcAliBrdg oldDbsvc;
        private string ON_SCH_API;
        private string ordercmbMainAcc;
        private ArrayList orderList;
        private string orderUrl;
        private bool preCheckFlg;
        private int preSelectedTabIdx;
        private string processName;
        private ArrayList promotPositionList;
        private string promotTaokouLing;
        private Hashtable pTable;
        private ArrayList qqGrpList;
        private string qqGrpOrderFile;
        private Thread refreshThread;
        private Regex regNum;
        private System.Windows.Forms.Timer schSelHotShareTimer;
        private string selhotShare_Url;
        private string selhotShareFolderURL;
        private string selhotShareHidFile;
        private int selhotshareinterval;
        private ArrayList selhotShareList;
        private string selhotShareLocalFolder;
        private string sharehotShareFolderURL;
        private string sharehotShareHidFile;
        private int sharehotshareinterval;
        private ArrayList sharehotShareList;
        private string sharehotShareLocalFolder;
        private string shorturlDomain;
        private int shortUrlType;
        private bool showVip;
        private bool sndAddRdm;
        private string sndAddStr;
        private bool sndAddStrFlg;
        private bool sndAddTime;
        private bool sndenter;
        private string softwareName;
        private string softwarePHP;
        private int softwareVersion;
        private string sttDate;
        private int sysCfgInterval;
        private Hashtable sysCfgTbl;
        private string TAOKOULING_API;
        private string TAOSHORTURL_API;
        private string tem2in1;
        private bool tempcinmdl;
        private string tempQQ2in1;
        private string tempQQCouponOnly;
        private string tempQQItemOnly;
        private string tempST2in1;
        private string tempSTCouponOnly;
        private string tempSTItemOnly;
        private string tempWx2in1;
        private string tempWxCouponOnly;
        private string tempWxItemOnly;
        private int tmpaste;
        private int tmsnd;
        private int tmswwindow;
        private int totalPageNum;
        private double tqqlcms;
        private string ulandTaokouLing;
        private bool urlConvertMode;
        private string urlReg;
        private string uuName;
        private string uuPwd;
        private UUWise uuWise;
        private int vipCheckTime;
        private string weixinPicTmpPath;
        private string wxAdzoneId;
        private ArrayList wxGrpList;
        private int wxpicdelay;
        private ArrayList wxPromotMediaList;
        private object wxPromotType;
        private string wxSiteId;
        private IntPtr wxWindowPtr;

        /// <summary>
        /// Appends a line to the status box; worker threads hand it to the UI thread. Threads started before
        /// InitializeComponent find no status box yet, and their lines are dropped.
        /// </summary>
        public void message(string txt)
        {
            // Every exception is swallowed, so message never throws to its caller and a failed
            // line is simply lost.
            try
            {
                if (this.richTextBoxSts == null)
                {
                    return;
                }
                if (this.richTextBoxSts.InvokeRequired)
                {
                    // BeginInvoke does not wait, so a worker is never blocked by logging; queued
                    // lines keep their order. If the handle does not exist yet, BeginInvoke throws
                    // and the catch drops the line.
                    MsgDelegate d = new MsgDelegate(message);
                    this.BeginInvoke(d, new object[] { txt });
                    return;
                }
                // Only lines after the first start with a newline, so the box never ends with an
                // empty line. A line reads like "14:03:07 保存设置成功！".
                if (!this.firstMsg)
                {
                    this.richTextBoxSts.AppendText("\n");
                }
                this.firstMsg = false;
                this.richTextBoxSts.AppendText(DateTime.Now.ToString("HH:mm:ss") + " " + txt);
                this.richTextBoxSts.ScrollToCaret();
            }
            catch
            {
            }
        }

        private string cfg(string key, string defValue)
        {
            // A key that is present but empty returns "", not the default.
            return this.initbl.ContainsKey(key) ? (string)this.initbl[key] : defValue;
        }

        private bool cfg(string key, bool defValue)
        {
            // Only exactly "1" is true, so "true" or "yes" read as false. A missing key falls back
            // to the default's 1/0.
            return "1".Equals(cfg(key, defValue ? "1" : "0"));
        }

        private int cfg(string key, int defValue)
        {
            try
            {
                // Empty or non-numeric text returns the default, e.g. "abc" gives defValue.
                return int.Parse(cfg(key, defValue + ""));
            }
            catch
            {
                return defValue;
            }
        }

        /// <summary>
        /// Reads config\config.ini (UTF-8, one key=value a line, keys named after the fields and controls they fill;
        /// booleans are 1/0) into initbl, then into the fields and controls.
        /// </summary>
        public void loadConfig()
        {
            try
            {
                this.iniFile = this.basePath + "\\config\\config.ini";
                // A fresh table on each load means keys dropped from the file do not linger.
                this.initbl = new Hashtable();
                if (File.Exists(this.iniFile))
                {
                    foreach (string line in File.ReadAllLines(this.iniFile, Encoding.UTF8))
                    {
                        // The split is at the first '=', so "a=b=c" gives key a and value "b=c".
                        // Lines without '=' or with an empty key are skipped, and a later
                        // duplicate key wins. Both sides are trimmed.
                        int eqIdx = line.IndexOf('=');
                        if (eqIdx > 0)
                        {
                            this.initbl[line.Substring(0, eqIdx).Trim()] = line.Substring(eqIdx + 1).Trim();
                        }
                    }
                }
                // Each field's current value is its default, so a missing key leaves the field as
                // it was.
                this.alimamaAccount = cfg("alimamaAccount", this.alimamaAccount);
                this.alimamaPassword = cfg("alimamaPassword", this.alimamaPassword);
                this.alimamaCmPid = cfg("alimamaCmPid", this.alimamaCmPid);
                this.alimamaWxPid = cfg("alimamaWxPid", this.alimamaWxPid);
                this.alimamaBrdgPid = cfg("alimamaBrdgPid", this.alimamaBrdgPid);
                // This must run after the PIDs are read and before their ids are used.
                setPidIds();
                this.appCmsReson = cfg("appCmsReson", this.appCmsReson);
                this.shortUrlType = cfg("shortUrlType", this.shortUrlType);
                this.couponitemcmb = cfg("couponitemcmb", this.couponitemcmb);
                this.qqaddkouling = cfg("qqaddkouling", this.qqaddkouling);
                this.usetemplate = cfg("usetemplate", this.usetemplate);
                this.tempcinmdl = cfg("tempcinmdl", this.tempcinmdl);
                this.adddb12 = cfg("adddb12", this.adddb12);
                this.uuName = cfg("uuName", this.uuName);
                this.uuPwd = cfg("uuPwd", this.uuPwd);
                this.tmswwindow = cfg("tmswwindow", this.tmswwindow);
                this.tmpaste = cfg("tmpaste", this.tmpaste);
                this.tmsnd = cfg("tmsnd", this.tmsnd);
                this.wxpicdelay = cfg("wxpicdelay", this.wxpicdelay);
                this.sndenter = cfg("sndenter", this.sndenter);
                this.sndAddStrFlg = cfg("sndAddStrFlg", this.sndAddStrFlg);
                this.sndAddStr = cfg("sndAddStr", this.sndAddStr);
                this.sndAddTime = cfg("sndAddTime", this.sndAddTime);
                this.sndAddRdm = cfg("sndAddRdm", this.sndAddRdm);
                this.ordercmbMainAcc = cfg("ordercmbMainAcc", this.ordercmbMainAcc);
                this.textBoxOrderMainAcc.Text = this.ordercmbMainAcc;
                this.checkBoxAutoLogin.Checked = cfg("checkBoxAutoLogin", false);
                this.checkBoxShortUrl.Checked = cfg("checkBoxShortUrl", false);
                this.checkBoxWxPromot.Checked = cfg("checkBoxWxPromot", false);
                this.wxMode = this.checkBoxWxPromot.Checked;
                this.checkBoxCouponItem.Checked = cfg("checkBoxCouponItem", false);
                this.radioButtonHiCms.Checked = cfg("radioButtonHiCms", false);
                this.textBoxLowestCms.Text = cfg("textBoxLowestCms", this.textBoxLowestCms.Text);
                this.textBoxQQPlusPath.Text = cfg("textBoxQQPlusPath", "");
                this.textBoxFwMainUser.Text = cfg("textBoxFwMainUser", "");
                this.textBoxFollowSndInteval.Text = cfg("textBoxFollowSndInteval", this.textBoxFollowSndInteval.Text);
                this.textBoxFwCouponLwNum.Text = cfg("textBoxFwCouponLwNum", this.textBoxFwCouponLwNum.Text);
                this.textBoxLowestFwCms.Text = cfg("textBoxLowestFwCms", this.textBoxLowestFwCms.Text);
                this.textBoxNotFwHour.Text = cfg("textBoxNotFwHour", this.textBoxNotFwHour.Text);
                this.checkBoxChgFwSndPid.Checked = cfg("checkBoxChgFwSndPid", this.checkBoxChgFwSndPid.Checked);
                this.checkBoxNoLnkNoFw.Checked = cfg("checkBoxNoLnkNoFw", false);
                this.checkBoxQQGrpFw.Checked = cfg("checkBoxQQGrpFw", false);
                this.followSndType = cfg("followSndType", this.followSndType);
                this.textBoxAlimamaAccount.Text = this.alimamaAccount;
                this.textBoxAlimamaPassword.Text = this.alimamaPassword;
                this.textBoxCmPid.Text = this.alimamaCmPid;
                this.textBoxWxPid.Text = this.alimamaWxPid;
                this.textBoxBrdgPid.Text = this.alimamaBrdgPid;
                this.textBoxAppCmsReson.Text = this.appCmsReson;
                // An out-of-range followSndType leaves the radio selection unchanged.
                RadioButton[] followModes = getFollowModeRadios();
                if (this.followSndType >= 0 && this.followSndType < followModes.Length)
                {
                    followModes[this.followSndType].Checked = true;
                }
            }
            catch (Exception e)
            {
                // Loading stops at the first failure, and every setting after it keeps its
                // previous value.
                message("[loadConfig]出错：" + e.ToString());
            }
            // This is outside the try, so it runs even when loading failed.
            this.initCheckBoxCouponItemCheck = false;
        }

        /// <summary>
        /// A PID mm_member_site_adzone gives the member, site and adzone ids; the bridge data is kept per bridge PID.
        /// </summary>
        private void setPidIds()
        {
            // The bridge PID is handed over before any check of its form.
            BridgeFileUtil.PID = this.alimamaBrdgPid;
            // "mm_11_22_33" gives member 11, site 22 and adzone 33. Any count of parts other than
            // four keeps the old ids.
            string[] pid = this.alimamaCmPid.Split('_');
            if (pid.Length == 4)
            {
                this.alimamaMemberId = pid[1];
                this.cmSiteId = pid[2];
                this.cmAdzoneId = pid[3];
            }
            // The member id comes only from the first PID; this one gives just site and adzone.
            pid = this.alimamaWxPid.Split('_');
            if (pid.Length == 4)
            {
                this.wxSiteId = pid[2];
                this.wxAdzoneId = pid[3];
            }
        }

        private RadioButton[] getFollowModeRadios()
        {
            // The array index is the stored followSndType, so reordering it changes what saved
            // configs mean.
            return new RadioButton[] { this.radioButtonSvrFollow, this.radioButtonQQFollow, this.radioButtonQYFollow, this.radioButtonQYFcFollow, this.radioButtonQYWxFollow, this.radioButtonSelHotShare };
        }

        /// <summary>
        /// Takes the settings from the controls and writes every setting loadConfig reads back to config\config.ini.
        /// </summary>
        public void saveConfig()
        {
            try
            {
                this.alimamaAccount = this.textBoxAlimamaAccount.Text.Trim();
                this.alimamaPassword = this.textBoxAlimamaPassword.Text;
                this.alimamaCmPid = this.textBoxCmPid.Text.Trim();
                this.alimamaWxPid = this.textBoxWxPid.Text.Trim();
                this.alimamaBrdgPid = this.textBoxBrdgPid.Text.Trim();
                this.appCmsReson = this.textBoxAppCmsReson.Text.Trim();
                setPidIds();
                this.ordercmbMainAcc = this.textBoxOrderMainAcc.Text.Trim();
                this.wxMode = this.checkBoxWxPromot.Checked;
                RadioButton[] followModes = getFollowModeRadios();
                // If no radio is checked, the previous followSndType is kept.
                for (int i = 0; i < followModes.Length; i++)
                {
                    if (followModes[i].Checked)
                    {
                        this.followSndType = i;
                    }
                }
                // Alternating key, value pairs. The keys must match the ones loadConfig reads, so
                // a new setting needs both places.
                object[] settings = new object[] {
                    "alimamaAccount", this.alimamaAccount, "alimamaPassword", this.alimamaPassword, "alimamaCmPid", this.alimamaCmPid,
                    "alimamaWxPid", this.alimamaWxPid, "alimamaBrdgPid", this.alimamaBrdgPid, "appCmsReson", this.appCmsReson,
                    "shortUrlType", this.shortUrlType, "couponitemcmb", this.couponitemcmb, "qqaddkouling", this.qqaddkouling,
                    "usetemplate", this.usetemplate, "tempcinmdl", this.tempcinmdl, "adddb12", this.adddb12, "uuName", this.uuName,
                    "uuPwd", this.uuPwd, "tmswwindow", this.tmswwindow, "tmpaste", this.tmpaste, "tmsnd", this.tmsnd,
                    "wxpicdelay", this.wxpicdelay, "sndenter", this.sndenter, "sndAddStrFlg", this.sndAddStrFlg, "sndAddStr", this.sndAddStr,
                    "sndAddTime", this.sndAddTime, "sndAddRdm", this.sndAddRdm, "ordercmbMainAcc", this.ordercmbMainAcc,
                    "checkBoxAutoLogin", this.checkBoxAutoLogin.Checked, "checkBoxShortUrl", this.checkBoxShortUrl.Checked,
                    "checkBoxWxPromot", this.checkBoxWxPromot.Checked, "checkBoxCouponItem", this.checkBoxCouponItem.Checked,
                    "radioButtonHiCms", this.radioButtonHiCms.Checked, "textBoxLowestCms", this.textBoxLowestCms.Text.Trim(),
                    "textBoxQQPlusPath", this.textBoxQQPlusPath.Text.Trim(), "textBoxFwMainUser", this.textBoxFwMainUser.Text.Trim(),
                    "textBoxFollowSndInteval", this.textBoxFollowSndInteval.Text.Trim(), "textBoxFwCouponLwNum", this.textBoxFwCouponLwNum.Text.Trim(),
                    "textBoxLowestFwCms", this.textBoxLowestFwCms.Text.Trim(), "textBoxNotFwHour", this.textBoxNotFwHour.Text.Trim(),
                    "checkBoxChgFwSndPid", this.checkBoxChgFwSndPid.Checked, "checkBoxNoLnkNoFw", this.checkBoxNoLnkNoFw.Checked,
                    "checkBoxQQGrpFw", this.checkBoxQQGrpFw.Checked, "followSndType", this.followSndType };
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < settings.Length; i += 2)
                {
                    object value = settings[i + 1];
                    // Booleans are written as 1/0 to match cfg(key, bool); everything else goes
                    // through string concatenation, so true becomes "1" and 30 becomes "30".
                    string text = value is bool ? ((bool)value ? "1" : "0") : value + "";
                    // initbl is updated so later cfg reads see the new values without a reload.
                    // This, and iniFile, require loadConfig to have run first.
                    this.initbl[settings[i]] = text;
                    sb.Append(settings[i] + "=" + text + "\r\n");
                }
                Directory.CreateDirectory(this.basePath + "\\config");
                // The whole file is rewritten, and any key not in this list is lost.
                File.WriteAllText(this.iniFile, sb.ToString(), Encoding.UTF8);
            }
            catch (Exception e)
            {
                message("[saveConfig]出错：" + e.ToString());
            }
        }

        private void buttonSaveConfig_Click(object sender, EventArgs e)
        {
            saveConfig();
            message("保存设置成功！");
        }

        /// <summary>
        /// The follow-send grid's menu: 删除 marks the post as skipped (2.txt) and takes it off the list.
        /// </summary>
        private void initContentMenuTripFwSnd()
        {
            try
            {
                this.contextMenuStripFwSnd.Items.Add("删除");
                // The handler is bound by index, so 删除 must stay the first item.
                this.contextMenuStripFwSnd.Items[0].Click += new EventHandler(DeleteFwSnd_Click);
            }
            catch (Exception e)
            {
                message("[initContentMenuTripFwSnd]出错：" + e.ToString());
            }
        }

        private void DeleteFwSnd_Click(object sender, EventArgs e)
        {
            try
            {
                if (this.dataGridViewFollowSnd.CurrentCell == null) return;
                // Column 0's Tag holds the FollowSendItem set by addDataGridViewFollowSnd.
                FollowSendItem fsi = (FollowSendItem)this.dataGridViewFollowSnd[0, this.dataGridViewFollowSnd.CurrentCell.RowIndex].Tag;
                // The 2.txt marker is written before the row goes, so the skip outlives the grid.
                common.FileUtil.writeToFile(FOLLOW_DIR + "\\" + fsi.fid + "\\2.txt", "");
                deleteDataGridViewFollowSnd(fsi.fid);
                message("跟发【" + fsi.fid + "】已删除！");
            }
            catch (Exception ex)
            {
                message("[DeleteFwSnd_Click]出错：" + ex.ToString());
            }
        }

        private void setSchAliOdrDateTimeePicker()
        {
            try
            {
                this.dateTimePickerSchStt.MaxDate = DateTime.Now;
                this.dateTimePickerSchEnd.MaxDate = DateTime.Now;
            }
            catch (Exception e)
            {
                message("[setSchAliOdrDateTimeePicker]出错，" + e.ToString());
            }
        }

        /// <summary>
        /// Group-send buttons: 1 send, 2 pause, 3 stop. An empty txt keeps the caption.
        /// </summary>
        public void BtnGrpSnd(int btnIdx, bool enable, string txt)
        {
            try
            {
                if (this.InvokeRequired)
                {
                    BtnGrpSndDelegate d = new BtnGrpSndDelegate(BtnGrpSnd);
                    this.BeginInvoke(d, new object[] { btnIdx, enable, txt });
                    return;
                }
                Button[] buttons = new Button[] { this.buttonGrpSnd, this.buttonGrpSndPause, this.buttonGrpSndStop };
                // Indices outside 1-3 are ignored.
                if (btnIdx < 1 || btnIdx > buttons.Length) return;
                buttons[btnIdx - 1].Enabled = enable;
                if (!"".Equals(txt))
                {
                    buttons[btnIdx - 1].Text = txt;
                }
            }
            catch (Exception e)
            {
                message("[BtnGrpSnd]出错：" + e.ToString());
            }
        }

        /// <summary>
        /// Follow-send controls: 1 start, 2 stop, 3-9 the settings the send loop reads.
        /// </summary>
        public void FollowSendBtnCtl(int btnIdx, bool enable)
        {
            try
            {
                if (this.InvokeRequired)
                {
                    FollowSendBtnCtlDelegate d = new FollowSendBtnCtlDelegate(FollowSendBtnCtl);
                    this.BeginInvoke(d, new object[] { btnIdx, enable });
                    return;
                }
                // Array order fixes the indices; for example, 7 is checkBoxQQGrpFw and 9 is
                // checkBoxChgFwSndPid.
                Control[] controls = new Control[] { this.buttonFollowSndStart, this.buttonFollowSndStop, this.textBoxFwCouponLwNum, this.textBoxLowestFwCms,
                    this.textBoxFollowSndInteval, this.textBoxNotFwHour, this.checkBoxQQGrpFw, this.checkBoxNoLnkNoFw, this.checkBoxChgFwSndPid };
                if (btnIdx < 1 || btnIdx > controls.Length) return;
                controls[btnIdx - 1].Enabled = enable;
            }
            catch (Exception e)
            {
                message("[FollowSendBtnCtl]出错：" + e.ToString());
            }
        }

        public void EnableOdrLinkBtn(bool enable)
        {
            try
            {
                if (this.buttonCoSubOrder.InvokeRequired)
                {
                    EnableOdrLinkBtnDelegate d = new EnableOdrLinkBtnDelegate(EnableOdrLinkBtn);
                    this.BeginInvoke(d, new object[] { enable });
                    return;
                }
                this.buttonCoSubOrder.Enabled = enable;
            }
            catch (Exception e)
            {
                message("[EnableOdrLinkBtn]出错：" + e.ToString());
            }
        }

        /// <summary>
        /// Adds the posts to the follow-send grid, each before the first row of lower priority, so the send loop
        /// takes higher priorities first.
        /// </summary>
        public void addDataGridViewFollowSnd(ArrayList followSndList)
        {
            try
            {
                if (followSndList.Count == 0) return;
                if (this.dataGridViewFollowSnd.InvokeRequired)
                {
                    AddDataGridViewAutoFollowDelegate d = new AddDataGridViewAutoFollowDelegate(addDataGridViewFollowSnd);
                    this.BeginInvoke(d, new object[] { followSndList });
                    return;
                }
                foreach (FollowSendItem fsi in followSndList)
                {
                    // The post goes before the first row with a lower priority, and at the end if
                    // there is none. Equal priorities therefore keep arrival order: with 5,3,3, a
                    // new 3 goes to index 3 and a new 4 to index 1.
                    int rowIdx = this.dataGridViewFollowSnd.Rows.Count;
                    for (int i = 0; i < this.dataGridViewFollowSnd.Rows.Count; i++)
                    {
                        if (((FollowSendItem)this.dataGridViewFollowSnd[0, i].Tag).priority < fsi.priority)
                        {
                            rowIdx = i;
                            break;
                        }
                    }
                    this.dataGridViewFollowSnd.Rows.Insert(rowIdx, new DataGridViewRow());
                    // A fid of 14 or more characters shows characters 8-13 in pairs, e.g.
                    // "abcdefgh123456" as "12:34:56".
                    this.dataGridViewFollowSnd[0, rowIdx].Value = fsi.fid.Length >= 14 ? fsi.fid.Substring(8, 2) + ":" + fsi.fid.Substring(10, 2) + ":" + fsi.fid.Substring(12, 2) : fsi.fid;
                    this.dataGridViewFollowSnd[0, rowIdx].Tag = fsi;
                    this.dataGridViewFollowSnd[1, rowIdx].Value = CharTool.removeHtmlTag(fsi.fcontent).Trim();
                    this.dataGridViewFollowSnd[2, rowIdx].Value = "等待";
                    this.dataGridViewFollowSnd[3, rowIdx].Value = fsi.priority;
                }
                // Header numbers are rebuilt after all the inserts, because each insert shifts the
                // rows below it.
                for (int i = 0; i < this.dataGridViewFollowSnd.Rows.Count; i++)
                {
                    this.dataGridViewFollowSnd.Rows[i].HeaderCell.Value = (i + 1) + "";
                }
            }
            catch (Exception e)
            {
                message("[addDataGridViewFollowSnd]出错：" + e.ToString());
            }
        }

        public ArrayList getDataGridViewFollowSndItmeList()
        {
            ArrayList itemList = new ArrayList();
            try
            {
                if (this.dataGridViewFollowSnd.InvokeRequired)
                {
                    // Invoke waits because the caller needs the result. The list is a snapshot of
                    // the Tags at that moment.
                    return (ArrayList)this.Invoke(new Func<ArrayList>(getDataGridViewFollowSndItmeList));
                }
                for (int i = 0; i < this.dataGridViewFollowSnd.Rows.Count; i++)
                {
                    itemList.Add(this.dataGridViewFollowSnd[0, i].Tag);
                }
            }
            catch (Exception e)
            {
                message("[getDataGridViewFollowSndItmeList]出错：" + e.ToString());
            }
            return itemList;
        }

        /// <summary>
        /// Removes the post's row; a worker thread waits until it is gone, so its next pass does not take it again.
        /// </summary>
        public void deleteDataGridViewFollowSnd(string fid)
        {
            try
            {
                if (this.dataGridViewFollowSnd.InvokeRequired)
                {
                    DeleteDataGridViewFollowSndDelegate d = new DeleteDataGridViewFollowSndDelegate(deleteDataGridViewFollowSnd);
                    this.Invoke(d, new object[] { fid });
                    return;
                }
                // The loop runs backwards so RemoveAt does not skip rows, and every row with that
                // fid is removed.
                for (int i = this.dataGridViewFollowSnd.Rows.Count - 1; i >= 0; i--)
                {
                    if (((FollowSendItem)this.dataGridViewFollowSnd[0, i].Tag).fid.Equals(fid))
                    {
                        this.dataGridViewFollowSnd.Rows.RemoveAt(i);
                    }
                }
            }
            catch (Exception e)
            {
                message("[deleteDataGridViewFollowSnd]出错：" + e.ToString());
            }
        }

        public void clearDataGridViewFollowSnd()
        {
            try
            {
                if (this.dataGridViewFollowSnd.InvokeRequired)
                {
                    ClearDataGridViewFollowSndDelegate d = new ClearDataGridViewFollowSndDelegate(clearDataGridViewFollowSnd);
                    // Invoke waits, so the grid is empty once the call returns.
                    this.Invoke(d);
                    return;
                }
                this.dataGridViewFollowSnd.Rows.Clear();
            }
            catch (Exception e)
            {
                message("[clearDataGridViewFollowSnd]出错：" + e.ToString());
            }
        }

        /// <summary>
        /// Server folder of a hot-share type: 1 hotshare, 2 selhotshare, 3 sharehotshare, 4 mutualhotshare, else hotshare.
        /// </summary>
        public string getHotShareFolder(int hottype)
        {
            // The numbers match HotShare.hottype; showClickHotShareNew selects tab hottype-1.
            if (hottype == 2) return this.selhotShareFolderURL;
            if (hottype == 3) return this.sharehotShareFolderURL;
            if (hottype == 4) return this.mutualhotShareFolderURL;
            return this.hotShareFolderURL;
        }

        public string getHotShareLocalFolder(int hottype)
        {
            if (hottype == 2) return this.selhotShareLocalFolder;
            if (hottype == 3) return this.sharehotShareLocalFolder;
            if (hottype == 4) return this.mutualhotShareLocalFolder;
            return this.hotShareLocalFolder;
        }

        public void setSelHotBtn(bool enable)
        {
            // There is no Invoke here, so this must be called on the UI thread.
            this.buttonSelHot.Enabled = enable;
        }

        /// <summary>
        /// Shows a hot share as a click on its row does: its tab is selected, then its row. Null takes the first
        /// new one of the 自有 list.
        /// </summary>
        public void showClickHotShareNew(HotShare hotShare)
        {
            try
            {
                if (hotShare == null)
                {
                    // Only the 自有 list is scanned, in list order.
                    foreach (HotShare hs in this.hotShareList)
                    {
                        if (hs.newFlg)
                        {
                            hotShare = hs;
                            break;
                        }
                    }
                    if (hotShare == null)
                    {
                        message("没有最新爆款！");
                        return;
                    }
                }
                // A hottype outside 1-4 falls back to the first tab.
                int tabIdx = (hotShare.hottype >= 1 && hotShare.hottype <= 4) ? hotShare.hottype - 1 : 0;
                if (this.tabControlHotShare.SelectedIndex != tabIdx)
                {
                    this.tabControlHotShare.SelectedIndex = tabIdx;
                }
                // The search runs after the tab switch and matches by hid, taking the first match.
                for (int i = 0; i < this.dataGridViewHotShare.Rows.Count; i++)
                {
                    if (hotShare.hid.Equals(((HotShare)this.dataGridViewHotShare.Rows[i].Tag).hid))
                    {
                        this.dataGridViewHotShare.CurrentCell = this.dataGridViewHotShare[0, i];
                        clickHotShare();
                        return;
                    }
                }
                message("爆款【" + hotShare.hid + "】不在列表里！");
            }
            catch (Exception e)
            {
                message("[showClickHotShareNew]出错：" + e.ToString());
            }
        }
    }
}
