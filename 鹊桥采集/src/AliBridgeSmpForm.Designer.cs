namespace 鹊桥采集
{
    using System.Drawing;
    using System.Windows.Forms;

    partial class AliBridgeSmpForm
    {
        private System.ComponentModel.IContainer components;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private TabControl tabControlMain;
        private TabControl tabControlSnd;
        private TabControl tabControlHotShare;
        private TabPage tabPageSelfHotshare;
        private TabPage tabPageSelHotShare;
        private TabPage tabPageShareHotShare;
        private TabPage tabPageMutualHotShare;
        private RichTextBox richTextBoxSts;
        private RichTextBox richTextBoxDscTQQ;
        private NotifyIcon notifyIconTask;
        private ContextMenuStrip contextMenuStripTask;
        private ContextMenuStrip contextMenuStripCtEdit;
        private ContextMenuStrip contextMenuStripUrlTrans;
        private ContextMenuStrip contextMenuStripHiCms;
        private ContextMenuStrip contextMenuStripFwSnd;
        private Label lblVip;
        private LinkLabel linkLabelCurUserNum;
        private LinkLabel linkLabelHot1;
        private LinkLabel linkLabelHot2;
        private LinkLabel linkLabel1;
        private LinkLabel linkLabelGuid;
        private LinkLabel linkLabelVipCharge;
        private LinkLabel linkLabelPromotPosition;
        private LinkLabel linkLabelFwQQGrp;
        private LinkLabel linkLabelFwIntro;
        private TextBox textBoxLowestCms;
        private TextBox textBoxManulBrdgId;
        private TextBox textBoxOrderMainAcc;
        private TextBox textBoxHotShareKW;
        private TextBox textBoxSchBrdg;
        private CheckBox checkBoxFcMnDl;
        private CheckBox checkBoxLoadDataNow;
        private CheckBox checkBoxFollowSend;
        private CheckBox checkBoxAutoLogin;
        private CheckBox checkBoxWxPromot;
        private CheckBox checkBoxShortUrl;
        private CheckBox checkBoxCouponItem;
        private RadioButton radioButtonHiCms;
        private RadioButton radioButton2in1Qyu;
        private Button buttonStt;
        private Button buttonDlByBrdgID;
        private Button buttonCompressDb;
        private Button buttonSaveToSvr;
        private Button buttonSchByItemId;
        private Button buttonSchByBrdgId;
        private Button buttonSchByKW;
        private Button buttonSchByCms;
        private Button buttonCpPromotLnk;
        private Button buttonUpdAliOder;
        private Button buttonClrAliOdrDb;
        private Button buttonDlOnlineOdr;
        private Button buttonSchAliOdr;
        private Button buttonClrOdrSchCond;
        private Button buttonBatch;
        private Button buttonLoadOrders;
        private Button buttonSetMainAcc;
        private Button buttonCoSubOrder;
        private Button buttonGrpSnd;
        private Button buttonGrpSndPause;
        private Button buttonGrpSndStop;
        private Button buttonCp2in1Tkl;
        private Button buttonPengyouQuan;
        private Button buttonFollowSndStart;
        private Button buttonFollowSndStop;
        private Button buttonSchHotShare;
        private Button button1;
        private Button buttonSelHot;
        private Button buttonLoginAlimama;
        private Button buttonOpenQQPlus;
        private Button buttonSaveConfig;
        private TextBox textBoxAlimamaAccount;
        private TextBox textBoxAlimamaPassword;
        private TextBox textBoxCmPid;
        private TextBox textBoxWxPid;
        private TextBox textBoxBrdgPid;
        private TextBox textBoxAppCmsReson;
        private PictureBox pictureBoxWaiting;
        private GroupBox groupBoxQyAdmin;
        private GroupBox groupBox26;
        private GroupBox groupBox43;
        private GroupBox groupBox44;
        private GroupBox groupBox37;
        private DateTimePicker dateTimePickerDlStt;
        private DateTimePicker dateTimePickerDlEnd;
        private DateTimePicker dateTimePickerSchStt;
        private DateTimePicker dateTimePickerSchEnd;
        private ComboBox comboBoxOrderSts;
        private DataGridView dataGridViewBrdg;
        private DataGridView dataGridViewAliOdr;
        private DataGridView dataGridViewQQGrp;
        private DataGridView dataGridViewHotShare;
        private DataGridView dataGridViewCmsPlan;
        private WebBrowser webBrowserSendContent;
        private WebBrowser webBrowserConvert;
        private WebBrowser webBrowserHotShare;

        private static T put<T>(Control parent, T c, int x, int y, int w, int h, string text) where T : Control
        {
            c.Location = new Point(x, y);
            c.Size = new Size(w, h);
            if (text != null)
            {
                c.Text = text;
            }
            parent.Controls.Add(c);
            return c;
        }

        private static void lbl(Control parent, int x, int y, string text)
        {
            put(parent, new Label(), x, y + 3, 14 * text.Length + 4, 18, text);
        }

        private static TabPage page(TabControl tabs, string text)
        {
            TabPage tp = new TabPage(text);
            tabs.TabPages.Add(tp);
            return tp;
        }

        private static DataGridView grid(Control parent, DataGridView g, int x, int y, int w, int h)
        {
            g.AllowUserToAddRows = false;
            g.ReadOnly = true;
            return put(parent, g, x, y, w, h, null);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.SuspendLayout();
            this.ClientSize = new Size(1000, 700);
            this.Text = "鹊桥采集";
            this.StartPosition = FormStartPosition.CenterScreen;

            this.contextMenuStripTask = new ContextMenuStrip(this.components);
            this.contextMenuStripCtEdit = new ContextMenuStrip(this.components);
            this.contextMenuStripUrlTrans = new ContextMenuStrip(this.components);
            this.contextMenuStripFwSnd = new ContextMenuStrip(this.components);
            this.contextMenuStripHiCms = new ContextMenuStrip(this.components);
            this.contextMenuStripHiCms.Items.Add("申请计划");
            this.contextMenuStripHiCms.Items.Add("推广");
            this.contextMenuStripHiCms.Items.Add(new ToolStripSeparator());
            this.contextMenuStripHiCms.Items.Add("退出计划");
            this.contextMenuStripHiCms.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStripHiCms_Opening);
            this.notifyIconTask = new NotifyIcon(this.components);
            this.notifyIconTask.Icon = SystemIcons.Application;
            this.notifyIconTask.Text = "鹊桥采集";
            this.notifyIconTask.ContextMenuStrip = this.contextMenuStripTask;
            this.notifyIconTask.Visible = true;
            this.notifyIconTask.MouseClick += new MouseEventHandler(this.notifyIconTask_MouseClick);
            this.openFileDialog1 = new OpenFileDialog();

            // Status line above the tabs.
            this.lblVip = put(this, new Label(), 5, 8, 200, 18, "VIP有效期：-");
            this.linkLabelCurUserNum = put(this, new LinkLabel(), 210, 8, 150, 18, "当前在线人数[-]");
            this.linkLabelHot1 = put(this, new LinkLabel(), 365, 8, 160, 18, "");
            this.linkLabelHot2 = put(this, new LinkLabel(), 530, 8, 155, 18, "");
            this.linkLabel1 = put(this, new LinkLabel(), 690, 8, 60, 18, "官网");
            this.linkLabel1.LinkClicked += new LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
            this.linkLabelGuid = put(this, new LinkLabel(), 755, 8, 70, 18, "使用教程");
            this.linkLabelGuid.LinkClicked += new LinkLabelLinkClickedEventHandler(this.linkLabelGuid_LinkClicked);
            this.linkLabelVipCharge = put(this, new LinkLabel(), 830, 8, 70, 18, "VIP充值");
            this.linkLabelVipCharge.LinkClicked += new LinkLabelLinkClickedEventHandler(this.linkLabelVipCharge_LinkClicked);
            this.linkLabelPromotPosition = put(this, new LinkLabel(), 905, 8, 90, 18, "推广位设置");

            this.tabControlMain = put(this, new TabControl(), 0, 30, 1000, 490, null);
            this.richTextBoxSts = put(this, new RichTextBox(), 0, 522, 1000, 178, null);
            this.richTextBoxSts.ReadOnly = true;
            this.richTextBoxSts.LinkClicked += new LinkClickedEventHandler(this.richTextBoxSts_LinkClicked);

            // 0: bridge (鹊桥) collection.
            TabPage tp = page(this.tabControlMain, "鹊桥采集");
            lbl(tp, 8, 10, "最低佣金");
            this.textBoxLowestCms = put(tp, new TextBox(), 70, 8, 50, 21, "30");
            this.buttonStt = put(tp, new Button(), 130, 6, 90, 26, "智能采集");
            this.buttonStt.Enabled = false;
            this.buttonStt.Click += new System.EventHandler(this.buttonStt_Click);
            lbl(tp, 230, 10, "鹊桥ID");
            this.textBoxManulBrdgId = put(tp, new TextBox(), 280, 8, 100, 21, "");
            this.checkBoxFcMnDl = put(tp, new CheckBox(), 390, 8, 80, 22, "强制更新");
            this.buttonDlByBrdgID = put(tp, new Button(), 475, 6, 90, 26, "开始采集");
            this.buttonDlByBrdgID.Click += new System.EventHandler(this.buttonDlByBrdgID_Click);
            this.buttonCompressDb = put(tp, new Button(), 570, 6, 90, 26, "优化数据库");
            this.buttonCompressDb.Click += new System.EventHandler(this.buttonCompressDb_Click);
            this.pictureBoxWaiting = put(tp, new PictureBox(), 665, 6, 26, 26, null);
            this.pictureBoxWaiting.SizeMode = PictureBoxSizeMode.StretchImage;
            this.pictureBoxWaiting.Visible = false;
            this.groupBoxQyAdmin = put(tp, new GroupBox(), 700, 0, 285, 40, "管理");
            this.groupBoxQyAdmin.Visible = false;
            this.buttonSaveToSvr = put(this.groupBoxQyAdmin, new Button(), 8, 12, 100, 24, "保存到服务器");
            this.buttonSaveToSvr.Visible = false;
            this.buttonSaveToSvr.Click += new System.EventHandler(this.buttonSaveToSvr_Click);
            this.checkBoxLoadDataNow = put(this.groupBoxQyAdmin, new CheckBox(), 115, 14, 100, 22, "立即上传");
            this.checkBoxLoadDataNow.Visible = false;
            // The first three searches read textBoxSchBrdg, the commission search textBoxLowestCms.
            this.buttonSchByItemId = put(tp, new Button(), 8, 38, 100, 26, "按产品ID查询");
            this.buttonSchByItemId.Click += new System.EventHandler(this.buttonSchByItemId_Click);
            this.buttonSchByBrdgId = put(tp, new Button(), 113, 38, 100, 26, "按鹊桥ID查询");
            this.buttonSchByBrdgId.Click += new System.EventHandler(this.buttonSchByBrdgId_Click);
            this.buttonSchByKW = put(tp, new Button(), 218, 38, 100, 26, "按关键字查询");
            this.buttonSchByKW.Click += new System.EventHandler(this.buttonSchByKW_Click);
            this.buttonSchByCms = put(tp, new Button(), 323, 38, 100, 26, "按佣金查询");
            this.buttonSchByCms.Click += new System.EventHandler(this.buttonSchByCms_Click);
            this.buttonCpPromotLnk = put(tp, new Button(), 428, 38, 100, 26, "复制推广链接");
            lbl(tp, 540, 42, "查询内容");
            this.textBoxSchBrdg = put(tp, new TextBox(), 605, 40, 200, 21, "");
            this.dataGridViewBrdg = grid(tp, new DataGridView(), 5, 70, 980, 385);

            // 1: send content, link conversion and QQ groups (Util.TABIDX_SNDHP).
            tp = page(this.tabControlMain, "发送内容");
            this.tabControlSnd = put(tp, new TabControl(), 0, 0, 990, 462, null);
            TabPage sp = page(this.tabControlSnd, "发送内容");
            this.webBrowserSendContent = put(sp, new WebBrowser(), 0, 0, 980, 395, null);
            this.webBrowserSendContent.ContextMenuStrip = this.contextMenuStripCtEdit;
            this.buttonGrpSnd = put(sp, new Button(), 8, 402, 90, 26, "发送");
            this.buttonGrpSnd.Click += (s, e) => { this.sendWxContent = this.sendQQContent = this.webBrowserSendContent.Document.Body.InnerHtml; new System.Threading.Thread(this.autoSendWeixin) { IsBackground = true }.Start(); };
            this.buttonGrpSndPause = put(sp, new Button(), 103, 402, 90, 26, "暂停");
            this.buttonGrpSndPause.Enabled = false;
            this.buttonGrpSndStop = put(sp, new Button(), 198, 402, 90, 26, "停止");
            this.buttonGrpSndStop.Enabled = false;
            sp = page(this.tabControlSnd, "链接转换");
            this.webBrowserConvert = put(sp, new WebBrowser(), 0, 0, 980, 395, null);
            this.webBrowserConvert.ContextMenuStrip = this.contextMenuStripUrlTrans;
            this.buttonCp2in1Tkl = put(sp, new Button(), 8, 402, 120, 26, "复制2合1淘口令");
            this.buttonCp2in1Tkl.Click += new System.EventHandler(this.buttonCp2in1Tkl_Click);
            this.buttonPengyouQuan = put(sp, new Button(), 133, 402, 120, 26, "生成朋友圈内容");
            this.buttonPengyouQuan.Click += new System.EventHandler(this.buttonPengyouQuan_Click);
            sp = page(this.tabControlSnd, "QQ群");
            this.dataGridViewQQGrp = grid(sp, new DataGridView(), 0, 0, 300, 395);
            this.buttonLoadQQGrpList = put(sp, new Button(), 8, 402, 100, 26, "加载群列表");
            this.buttonLoadQQGrpList.Click += (s, e) => { loadQQGrpList(); saveQQGrpOrderList(); };

            // 2: Alimama orders.
            tp = page(this.tabControlMain, "阿里妈妈订单");
            lbl(tp, 8, 10, "下载订单 从");
            this.dateTimePickerDlStt = put(tp, new DateTimePicker(), 95, 8, 120, 21, null);
            this.dateTimePickerDlStt.MouseHover += new System.EventHandler(this.dateTimePickerDlStt_MouseHover);
            lbl(tp, 220, 10, "到");
            this.dateTimePickerDlEnd = put(tp, new DateTimePicker(), 240, 8, 120, 21, null);
            this.dateTimePickerDlEnd.MouseHover += new System.EventHandler(this.dateTimePickerDlEnd_MouseHover);
            this.buttonUpdAliOder = put(tp, new Button(), 370, 6, 90, 26, "下载订单");
            this.buttonUpdAliOder.Click += new System.EventHandler(this.buttonUpdAliOder_Click);
            this.buttonClrAliOdrDb = put(tp, new Button(), 465, 6, 90, 26, "清空订单");
            this.buttonClrAliOdrDb.Click += new System.EventHandler(this.buttonClrAliOdrDb_Click);
            this.buttonDlOnlineOdr = put(tp, new Button(), 560, 6, 90, 26, "在线订单");
            lbl(tp, 8, 42, "查询订单 从");
            this.dateTimePickerSchStt = put(tp, new DateTimePicker(), 95, 40, 120, 21, null);
            lbl(tp, 220, 42, "到");
            this.dateTimePickerSchEnd = put(tp, new DateTimePicker(), 240, 40, 120, 21, null);
            this.comboBoxOrderSts = put(tp, new ComboBox(), 370, 40, 90, 21, null);
            this.comboBoxOrderSts.DropDownStyle = ComboBoxStyle.DropDownList;
            this.buttonSchAliOdr = put(tp, new Button(), 465, 38, 90, 26, "查询");
            this.buttonSchAliOdr.Click += new System.EventHandler(this.buttonSchAliOdr_Click);
            this.buttonClrOdrSchCond = put(tp, new Button(), 560, 38, 90, 26, "清空条件");
            this.buttonBatch = put(tp, new Button(), 655, 38, 90, 26, "批量处理");
            this.buttonLoadOrders = put(tp, new Button(), 750, 38, 90, 26, "加载订单");
            this.buttonLoadOrders.Click += new System.EventHandler(this.buttonLoadOrders_Click);
            foreach (DateTimePicker dtp in new[] { this.dateTimePickerDlStt, this.dateTimePickerDlEnd, this.dateTimePickerSchStt, this.dateTimePickerSchEnd })
            {
                dtp.Format = DateTimePickerFormat.Short;
            }
            lbl(tp, 8, 74, "主账号");
            this.textBoxOrderMainAcc = put(tp, new TextBox(), 60, 72, 120, 21, "");
            this.buttonSetMainAcc = put(tp, new Button(), 185, 70, 90, 26, "设定主账号");
            this.buttonSetMainAcc.Click += new System.EventHandler(this.buttonSetMainAcc_Click);
            this.buttonCoSubOrder = put(tp, new Button(), 280, 70, 120, 26, "收集子账号订单");
            this.buttonCoSubOrder.Click += new System.EventHandler(this.buttonCoSubOrder_Click);
            this.dataGridViewAliOdr = grid(tp, new DataGridView(), 5, 102, 980, 353);

            // 3: follow-send.
            tp = page(this.tabControlMain, "跟发");
            this.groupBox26 = put(tp, new GroupBox(), 5, 0, 480, 75, "跟发模式");
            this.radioButtonSvrFollow = put(this.groupBox26, new RadioButton(), 8, 18, 110, 22, "主账号跟发");
            this.radioButtonSvrFollow.Checked = true;
            this.radioButtonQQFollow = put(this.groupBox26, new RadioButton(), 120, 18, 110, 22, "QQ群跟发");
            this.radioButtonQYFollow = put(this.groupBox26, new RadioButton(), 232, 18, 110, 22, "官方跟发");
            this.radioButtonQYFcFollow = put(this.groupBox26, new RadioButton(), 344, 18, 130, 22, "官方精选跟发");
            this.radioButtonQYWxFollow = put(this.groupBox26, new RadioButton(), 8, 45, 110, 22, "官方微信跟发");
            this.radioButtonSelHotShare = put(this.groupBox26, new RadioButton(), 120, 45, 110, 22, "精选爆款");
            lbl(this.groupBox26, 232, 46, "主账号");
            this.textBoxFwMainUser = put(this.groupBox26, new TextBox(), 285, 45, 120, 21, "");
            this.buttonFollowSend = put(tp, new Button(), 490, 8, 100, 26, "加载跟发内容");
            this.buttonFollowSend.Click += new System.EventHandler(this.buttonFollowSend_Click);
            this.buttonStpFollowSend = put(tp, new Button(), 490, 42, 100, 26, "停止加载");
            this.buttonStpFollowSend.Enabled = false;
            this.buttonStpFollowSend.Click += new System.EventHandler(this.buttonStpFollowSend_Click);
            this.checkBoxFollowSend = put(tp, new CheckBox(), 600, 10, 140, 22, "主帐号跟发模式");
            this.checkBoxFollowSend.CheckedChanged += new System.EventHandler(this.checkBoxFollowSend_CheckedChanged);
            this.linkLabelFwQQGrp = put(tp, new LinkLabel(), 600, 46, 180, 18, "");
            this.linkLabelFwQQGrp.LinkClicked += new LinkLabelLinkClickedEventHandler(this.linkLabelFwQQGrp_LinkClicked);
            this.linkLabelFwIntro = put(tp, new LinkLabel(), 785, 46, 180, 18, "");
            this.linkLabelFwIntro.LinkClicked += new LinkLabelLinkClickedEventHandler(this.linkLabelFwIntro_LinkClicked);
            this.groupBox44 = put(tp, new GroupBox(), 5, 78, 980, 48, "跟发设置");
            lbl(this.groupBox44, 8, 18, "券数量≥");
            this.textBoxFwCouponLwNum = put(this.groupBox44, new TextBox(), 72, 17, 40, 21, "10");
            lbl(this.groupBox44, 120, 18, "佣金≥");
            this.textBoxLowestFwCms = put(this.groupBox44, new TextBox(), 172, 17, 40, 21, "10");
            lbl(this.groupBox44, 220, 18, "间隔秒");
            this.textBoxFollowSndInteval = put(this.groupBox44, new TextBox(), 272, 17, 40, 21, "60");
            lbl(this.groupBox44, 320, 18, "不重发小时");
            this.textBoxNotFwHour = put(this.groupBox44, new TextBox(), 400, 17, 40, 21, "1");
            this.checkBoxChgFwSndPid = put(this.groupBox44, new CheckBox(), 450, 17, 100, 22, "转换PID");
            this.checkBoxChgFwSndPid.Checked = true;
            this.checkBoxNoLnkNoFw = put(this.groupBox44, new CheckBox(), 555, 17, 125, 22, "没有链接不跟发");
            this.checkBoxQQGrpFw = put(this.groupBox44, new CheckBox(), 685, 17, 160, 22, "机器人采集上传跟发");
            this.checkBoxUpHotShare = put(this.groupBox44, new CheckBox(), 850, 17, 110, 22, "上传爆款");
            this.checkBoxUpHotShare.Visible = false;
            this.groupBox43 = put(tp, new GroupBox(), 5, 128, 980, 44, "跟发群发");
            this.buttonFollowSndStart = put(this.groupBox43, new Button(), 8, 14, 100, 24, "开始跟发");
            this.buttonFollowSndStart.Click += new System.EventHandler(this.buttonFollowSndStart_Click);
            this.buttonFollowSndStop = put(this.groupBox43, new Button(), 115, 14, 100, 24, "停止跟发");
            this.buttonFollowSndStop.Enabled = false;
            this.buttonFollowSndStop.Click += new System.EventHandler(this.buttonFollowSndStop_Click);
            this.dataGridViewFollowSnd = grid(tp, new DataGridView(), 5, 176, 980, 280);
            this.dataGridViewFollowSnd.ContextMenuStrip = this.contextMenuStripFwSnd;

            // 4: hot shares; groupBox37 and the grid move to whichever of the four tabs is selected.
            tp = page(this.tabControlMain, "热销爆款");
            this.tabControlHotShare = put(tp, new TabControl(), 0, 0, 445, 462, null);
            this.tabPageSelfHotshare = page(this.tabControlHotShare, "自有爆款");
            this.tabPageSelHotShare = page(this.tabControlHotShare, "精选爆款");
            this.tabPageShareHotShare = page(this.tabControlHotShare, "分享爆款");
            this.tabPageMutualHotShare = page(this.tabControlHotShare, "互推爆款");
            this.tabControlHotShare.SelectedIndexChanged += new System.EventHandler(this.tabControlHotShare_SelectedIndexChanged);
            this.groupBox37 = put(this.tabPageSelfHotshare, new GroupBox(), 3, 0, 430, 48, "爆款搜索");
            this.textBoxHotShareKW = put(this.groupBox37, new TextBox(), 8, 18, 190, 21, "");
            this.buttonSchHotShare = put(this.groupBox37, new Button(), 203, 16, 60, 24, "搜索");
            this.buttonSchHotShare.Click += new System.EventHandler(this.buttonSchHotShare_Click);
            this.button1 = put(this.groupBox37, new Button(), 268, 16, 75, 24, "最新爆款");
            this.button1.Click += new System.EventHandler(this.button1_Click);
            this.buttonSelHot = put(this.groupBox37, new Button(), 348, 16, 75, 24, "发送爆款");
            this.buttonSelHot.Enabled = false;
            this.dataGridViewHotShare = grid(this.tabPageSelfHotshare, new DataGridView(), 3, 52, 430, 380);
            this.dataGridViewHotShare.Click += new System.EventHandler(this.dataGridViewHotShare_Click);
            this.webBrowserHotShare = put(tp, new WebBrowser(), 450, 0, 540, 462, null);

            // 5: campaign (定向) plans.
            tp = page(this.tabControlMain, "定向计划");
            this.dataGridViewCmsPlan = grid(tp, new DataGridView(), 5, 5, 600, 450);
            this.dataGridViewCmsPlan.ContextMenuStrip = this.contextMenuStripHiCms;
            this.richTextBoxDscTQQ = put(tp, new RichTextBox(), 615, 5, 370, 120, null);
            this.richTextBoxDscTQQ.ReadOnly = true;

            // 6: settings.
            tp = page(this.tabControlMain, "软件设置");
            this.checkBoxAutoLogin = put(tp, new CheckBox(), 8, 10, 160, 22, "自动登录阿里妈妈");
            this.buttonLoginAlimama = put(tp, new Button(), 175, 8, 110, 26, "登录阿里妈妈");
            this.buttonLoginAlimama.Click += new System.EventHandler(this.buttonLoginAlimama_Click);
            this.checkBoxWxPromot = put(tp, new CheckBox(), 8, 42, 160, 22, "微信推广模式");
            this.checkBoxShortUrl = put(tp, new CheckBox(), 175, 42, 120, 22, "生成短网址");
            this.checkBoxCouponItem = put(tp, new CheckBox(), 300, 42, 200, 22, "上传优惠券商品");
            this.checkBoxCouponItem.CheckedChanged += new System.EventHandler(this.checkBoxCouponItem_CheckedChanged);
            GroupBox gb = put(tp, new GroupBox(), 8, 70, 480, 46, "转链模式");
            put(gb, new RadioButton(), 8, 17, 110, 22, "通用计划").Checked = true;
            this.radioButtonHiCms = put(gb, new RadioButton(), 120, 17, 110, 22, "高佣计划");
            this.radioButton2in1Qyu = put(gb, new RadioButton(), 232, 17, 110, 22, "2合1转链");
            lbl(tp, 8, 128, "机器人路径");
            this.textBoxQQPlusPath = put(tp, new TextBox(), 90, 127, 330, 21, "");
            this.buttonOpenQQPlus = put(tp, new Button(), 425, 125, 60, 26, "打开");
            this.buttonOpenQQPlus.Click += new System.EventHandler(this.buttonOpenQQPlus_Click);
            lbl(tp, 8, 160, "阿里妈妈账号");
            this.textBoxAlimamaAccount = put(tp, new TextBox(), 110, 159, 140, 21, "");
            lbl(tp, 260, 160, "密码");
            this.textBoxAlimamaPassword = put(tp, new TextBox(), 300, 159, 120, 21, "");
            this.textBoxAlimamaPassword.PasswordChar = '*';
            lbl(tp, 8, 190, "通用推广PID");
            this.textBoxCmPid = put(tp, new TextBox(), 110, 189, 320, 21, "");
            lbl(tp, 8, 220, "微信推广PID");
            this.textBoxWxPid = put(tp, new TextBox(), 110, 219, 320, 21, "");
            lbl(tp, 8, 250, "鹊桥PID");
            this.textBoxBrdgPid = put(tp, new TextBox(), 110, 249, 320, 21, "");
            lbl(tp, 8, 280, "申请理由");
            this.textBoxAppCmsReson = put(tp, new TextBox(), 110, 279, 320, 21, "");
            this.buttonSaveConfig = put(tp, new Button(), 110, 310, 90, 26, "保存");
            this.buttonSaveConfig.Click += new System.EventHandler(this.buttonSaveConfig_Click);

            this.ResumeLayout(false);
        }
    }
}
