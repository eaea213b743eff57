/*
 * Holds the main window's helper routines: it launches a separate login executable and takes its
 * result back as window messages, moves title and window-state changes onto the UI thread, retries
 * HTTP posts, builds the columns of several data grids, and keeps a saved group ordering in step
 * with a folder of shortcut files. A login round starts in openLoginForm, which minimizes the form
 * and puts the form title and credentials on the launch command line. DefWndProc then gathers text
 * that arrives one character per message 1125 in bs/idx, and passes it with a type code to
 * processFormMsg. processFormMsg restores the window, and on success it stores the cookie and
 * restarts refreshThread; on failure it may reopen the login window. The group grid is built by
 * loadQQGrpList, which calls loadQQGrpOrder to set qqGrpOrderFile, so that must happen before
 * saveQQGrpOrderList writes to that path.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using common;

namespace 鹊桥采集
{
    public partial class AliBridgeSmpForm : Form
    {
        /// <summary>
        /// Starts the login executable in basePath, but if a process with that name is already
        /// running it only reports and returns. Arguments go in this order: quoted form title, a
        /// 1/0 auto-login flag, account, password, then the uuWiseArgs tail. Every failure,
        /// including a failed download, ends in the outer catch and is only reported as a message.
        /// </summary>
        private void openLoginForm(bool autoLogin, String alimamaAccount, String alimamaPassword)
        {
            try
            {
                // GetProcessesByName takes the name without the .exe extension, and any running
                // process with that name blocks a second launch.
                Process[] loginForms = Process.GetProcessesByName("AlimamaLogin");
                if (loginForms.Length > 0)
                {
                    message("登录窗口已经打开。。。。请稍候！");
                    return;
                }
                // The form is minimized before launch; processFormMsg sets it back to Normal when
                // any result message arrives.
                SetFormState(FormWindowState.Minimized);
                message("正在打开登录窗口。。。。");
                String autoLoginFlag = autoLogin ? "1" : "0";
                String uuWiseArgs = " 0";
                // Both uuName and uuPwd must be non-empty to send the flag 1 followed by the two
                // values; otherwise only the flag 0 is sent.
                if (!uuName.Equals("") && !uuPwd.Equals(""))
                {
                    uuWiseArgs = " 1 " + uuName + " " + uuPwd;
                }
                // Example: title "T", autoLogin true, account a, password p, empty uu fields gives
                // "\"T\" 1 a p  0"; the tail already starts with a space, so two spaces precede
                // it. Only the title is quoted, so the other values are joined exactly as they
                // are.
                String arguments = "\"" + GetFormTitle() + "\" " + autoLoginFlag + " " + alimamaAccount + " " + alimamaPassword + " " + uuWiseArgs;
                try
                {
                    Process.Start(this.basePath + "\\AlimamaLogin.exe", arguments);
                    // loginWindowClosed is cleared only after a start that did not throw, and
                    // processFormMsg sets it back to true for every result message.
                    loginWindowClosed = false;
                }
                catch
                {
                    // If the first start throws, any existing executable is deleted and a fresh
                    // copy is fetched from the update path on CUtil.QY_SEVER_HOST. The download is
                    // tried a second time if the first throws; a second failure leaves the outer
                    // catch to report it.
                    if (File.Exists(this.basePath + "\\AlimamaLogin.exe")) File.Delete(this.basePath + "\\AlimamaLogin.exe");
                    try
                    {
                        webClient.DownloadFile("http://" + CUtil.QY_SEVER_HOST + "/update/AlimamaLogin.exe", this.basePath + "\\AlimamaLogin.exe");
                    }
                    catch
                    {
                        webClient.DownloadFile("http://" + CUtil.QY_SEVER_HOST + "/update/AlimamaLogin.exe", this.basePath + "\\AlimamaLogin.exe");
                    }
                    // This start and the loginWindowClosed reset repeat the first attempt, now
                    // with the newly downloaded file.
                    Process.Start(this.basePath + "\\AlimamaLogin.exe", arguments);
                    loginWindowClosed = false;
                }

            }
            catch (Exception e)
            {
                message("[openLoginForm]出错，" + e.ToString());
            }
        }

        /// <summary>
        /// Returns the window caption with every occurrence of NOTIFY_STR removed, so the title
        /// sent to the login process does not include it. On error it reports and returns an empty
        /// string, which openLoginForm would then pass as an empty quoted argument.
        /// </summary>
        public String GetFormTitle()
        {
            try
            {
                String txt = "";
                if (this.InvokeRequired)
                {
                    // When called off the UI thread, it calls itself again through Invoke, which
                    // blocks until the UI thread returns the title.
                    GetFormTitleDelegate gftr = new GetFormTitleDelegate(GetFormTitle);
                    return (String)this.Invoke(gftr);
                }
                txt = this.Text;
                if (txt.Contains(NOTIFY_STR))
                {
                    return txt.Replace(NOTIFY_STR, "");
                }
                return txt;
            }
            catch (Exception e)
            {
                message("[GetFormTitle]出错，" + e.ToString());
                return "";
            }
        }

        /// <summary>
        /// Off the UI thread, the change is queued with BeginInvoke and the method returns at once,
        /// so the window state may not have changed yet when the caller goes on. Only Normal also
        /// calls Activate to bring the window forward; other states just set WindowState.
        /// </summary>
        public void SetFormState(FormWindowState formState)
        {
            try
            {
                if (this.InvokeRequired)
                {
                    SetFormStateDelegate sfs = new SetFormStateDelegate(SetFormState);
                    this.BeginInvoke(sfs, new object[] { formState });
                }
                else
                {
                    this.WindowState = formState;
                    if (formState == FormWindowState.Normal)
                    {
                        this.Activate();
                    }
                }
            }
            catch (Exception e)
            {
                message("[SetFormState]出错，" + e.ToString());
            }
        }

        /// <summary>
        /// Message 1125 carries text one character per message. With LParam zero, WParam becomes a
        /// char written at bs[idx]. A message with nonzero LParam ends the text: LParam becomes the
        /// type code, and the first idx chars go to processFormMsg. Example: sending "ab" takes two
        /// zero-LParam messages with 'a' and 'b', then one whose LParam is the type. Every other
        /// message goes to the base handler.
        /// </summary>
        protected override void DefWndProc(ref Message m)
        {
            try
            {
                switch (m.Msg)
                {
                    case 1125:
                        if (m.LParam == IntPtr.Zero)
                        {
                            // bs must be long enough for the longest text; a write past its end
                            // throws, the catch reports it, and idx is left where it was.
                            bs[idx] = (Char)m.WParam;
                            idx++;
                        }
                        else
                        {
                            int msgType = m.LParam.ToInt32();
                            // The chars are encoded with encode and decoded straight back with the
                            // same encoding before being handed on.
                            processFormMsg(msgType, encode.GetString(encode.GetBytes(bs, 0, idx)));
                            // Resetting idx only after a terminating message means that characters
                            // from one text never mix with the next one, as long as each text ends
                            // properly.
                            idx = 0;
                        }
                        break;
                    default:
                        base.DefWndProc(ref m);
                        break;
                }
            }
            catch (Exception e)
            {
                message("[DefWndProc]出错，" + e.ToString());
            }
        }

        /// <summary>
        /// Any type code, known or not, marks the login window closed and restores the form; only
        /// the four CUtil types handled below change loginded. For LOGINED the received text is
        /// kept as aliCookie. loginded becomes true even when checkAlimamaLogin reports failure,
        /// because that check only affects the message shown.
        /// </summary>
        public void processFormMsg(int msgType, string formMsg)
        {
            try
            {
                this.loginWindowClosed = true;
                SetFormState(FormWindowState.Normal);
                if (msgType == CUtil.FORM_MSG_TYPE_LOGINED)
                {
                    this.loginded = true;
                    this.aliCookie = formMsg;
                    message("阿里妈妈登录完成，返回状态：【" + (AlimamaSvc.checkAlimamaLogin(formMsg) ? "登录成功" : "登录失败") + "】！");

                    // An earlier refresh thread is aborted before a new one starts; if Abort
                    // throws, the error is ignored and the old reference is replaced anyway.
                    if (this.refreshThread != null)
                    {
                        try
                        {
                            this.refreshThread.Abort();
                            this.refreshThread = null;
                        }
                        catch { }
                    }
                    // The refresh routine receives the cookie string as its single object
                    // argument.
                    this.refreshThread = new Thread(new ParameterizedThreadStart(AlimamaSvc.refresh));
                    this.refreshThread.Start(this.aliCookie);
                }
                else if (msgType == CUtil.FORM_MSG_TYPE_NOTOPEN)
                {
                    this.loginded = false;
                    message("网页无法打开！");
                    // A page that will not open and a check timeout both reopen the login window
                    // through the parameterless overload, but only while the auto-login box is
                    // checked.
                    if (this.checkBoxAutoLogin.Checked)
                    {
                        openLoginForm();
                    }
                }
                else if (msgType == CUtil.FORM_MSG_TYPE_CHKTMOUT)
                {
                    this.loginded = false;
                    message("检查登录成功页面超过8秒！");
                    if (this.checkBoxAutoLogin.Checked)
                    {
                        openLoginForm();
                    }
                }
                else if (msgType == CUtil.FORM_MSG_TYPE_CLOSENOTLOGINED)
                {
                    // A manual close without login only clears loginded and reports it; it never
                    // reopens the window, even with auto-login checked.
                    this.loginded = false;
                    message("登录窗口被手动关闭，并且没有登录成功！");
                }
            }
            catch (Exception e)
            {
                message("[processFormMsg]出错，" + e.ToString());
            }
        }

        /// <summary>
        /// Makes the send-content browser an editable blank page with script errors hidden and its
        /// built-in context menu turned off, so initContextMenuStripCtEdit's menu can serve that
        /// area instead. Navigate returns before the page loads, and the two ExecCommand calls then
        /// act on whatever Document holds at that moment.
        /// </summary>
        private void initWbSndContent()
        {
            try
            {
                this.webBrowserSendContent.ScriptErrorsSuppressed = true;
                this.webBrowserSendContent.Navigate("about:blank");
                this.webBrowserSendContent.IsWebBrowserContextMenuEnabled = false;
                this.webBrowserSendContent.Document.ExecCommand("EditMode", false, null);
                this.webBrowserSendContent.Document.ExecCommand("LiveResize", false, null);
            }
            catch (Exception e)
            {
                message("[initWbSndContent]出错，" + e.ToString());
            }
        }

        /// <summary>
        /// Only a left click on the tray icon shows and restores the window; other buttons are
        /// ignored here.
        /// </summary>
        private void notifyIconTask_MouseClick(object sender, MouseEventArgs e)
        {
            try
            {
                if (e.Button == MouseButtons.Left)
                {
                    this.Activate();
                    this.Visible = true;
                    this.WindowState = FormWindowState.Normal;
                }
            }
            catch (Exception ex)
            {
                message("[notifyIconTask_MouseClick]出错，" + ex.ToString());
            }
        }

        /// <summary>
        /// Logs out and saves the config, then hides the tray icon before Environment.Exit ends the
        /// process directly. Closing the form normally would instead be cancelled by
        /// FormClosingProcess.
        /// </summary>
        private void Exit_Click(object sender, EventArgs e)
        {
            userAgent.logout();
            this.saveConfig();
            this.notifyIconTask.Visible = false;
            Environment.Exit(0);
        }

        /// <summary>
        /// Closing the window only hides it, because e.Cancel keeps the form alive; the tray icon
        /// brings it back, and Exit_Click ends the program.
        /// </summary>
        private void FormClosingProcess(object sender, FormClosingEventArgs e)
        {
            try
            {
                this.Hide();
                e.Cancel = true;
            }
            catch (Exception ex)
            {
                message("[FormClosingProcess]出错，" + ex.ToString());
            }
        }

        /// <summary>
        /// Retries a post only when the exception text mentions WebException or IOException;
        /// ToString also includes inner exceptions, so wrapped ones count too. It waits one second
        /// after each of the first two such failures, and on the third returns the string "noplan"
        /// instead of throwing. That makes three attempts at most, and callers must check for this
        /// value. Any other exception is rethrown at once.
        /// </summary>
        public String postAppHighCms(HttpService svc, String svcUrl, String data)
        {
            int tryCount = 0;
            String result;
            while (true)
            {
                try
                {
                    result = svc.post(svcUrl, data);
                    break;
                }
                catch (Exception e)
                {
                    String excep = e.ToString();
                    if (excep.Contains("System.Net.WebException") || excep.Contains("System.IO.IOException"))
                    {
                        tryCount++;
                        if (tryCount > 2)
                        {
                            result = "noplan";
                            break;
                        }
                        else
                        {
                            Thread.Sleep(1000);
                        }
                    }
                    else
                    {
                        throw e;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Overload that uses the default retry count of six.
        /// </summary>
        public String postToSvc(HttpService svc, String svcUrl, String data)
        {
            return postToSvc(svc, svcUrl, data, 6);
        }

        /// <summary>
        /// Treats errors the same way as postAppHighCms, but waits three seconds between attempts,
        /// reports each retry, and rethrows the last network exception once retries run out. The
        /// throw happens on the (retry+1)th failure: retry 6 allows seven posts with 18 seconds of
        /// sleep in all, and retry 0 makes one attempt. Sleep blocks the calling thread for the
        /// whole wait.
        /// </summary>
        public String postToSvc(HttpService svc, String svcUrl, String data, int retry)
        {
            int tryCount = 0;
            String result;
            while (true)
            {
                try
                {
                    result = svc.post(svcUrl, data);
                    break;
                }
                catch (Exception e)
                {
                    String excep = e.ToString();
                    if (excep.Contains("System.Net.WebException") || excep.Contains("System.IO.IOException"))
                    {
                        tryCount++;
                        if (tryCount > retry)
                        {
                            message("已重试" + retry + "次，服务器累成狗，等一会再试咯～～～");
                            throw e;
                        }
                        else
                        {
                            message("等待3秒重试第【" + tryCount + "】次！");
                            Thread.Sleep(3000);
                        }
                    }
                    else
                    {
                        throw e;
                    }
                }
            }
            return result;
        }

        private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                // The link target is overwritten with the server host address before launch, so
                // Process.Start opens that address when the clicked link is Links[0].
                this.linkLabel1.Links[0].LinkData = "http://" + CUtil.SEVER_HOST;
                System.Diagnostics.Process.Start(e.Link.LinkData.ToString());
            }
            catch (Exception ex)
            {
                message("[linkLabel1_LinkClicked]出错，" + ex.ToString());
            }
        }

        private void linkLabelGuid_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                // Opens a fixed address with the system's default handler; any failure to start is
                // only reported.
                System.Diagnostics.Process.Start("http://video.example/vplus/guide");
            }
            catch (Exception ex)
            {
                message("[linkLabelGuid_LinkClicked]出错，" + ex.ToString());
            }
        }

        private void linkLabelFwQQGrp_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                // fwQQGrpLnk and fwQyFwIntroLnk are form fields; if one is null or empty,
                // Process.Start throws and the catch reports it.
                System.Diagnostics.Process.Start(fwQQGrpLnk);
            }
            catch (Exception ex)
            {
                message("[linkLabelFwQQGrp_LinkClicked]出错，" + ex.ToString());
            }
        }

        private void linkLabelFwIntro_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start(fwQyFwIntroLnk);
            }
            catch (Exception ex)
            {
                message("[linkLabelFwIntro_LinkClicked]出错，" + ex.ToString());
            }
        }

        private void linkLabelVipCharge_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                // Like linkLabel1, this sets the first link's target at click time, so any target
                // set in the designer is never used.
                linkLabelVipCharge.Links[0].LinkData = "http://vip.shop.example/";
                System.Diagnostics.Process.Start(e.Link.LinkData.ToString());
            }
            catch (Exception ex)
            {
                message("[linkLabelVipCharge_LinkClicked]出错，" + ex.ToString());
            }
        }

        /// <summary>
        /// Appends twelve text columns; their order sets the cell indexes, from 0 for the bridge
        /// number to 11 for the end time. Columns 4 to 6 hold the commission, share and net
        /// percentages. Columns are added, not replaced, so calling this twice would double them.
        /// </summary>
        private void initdataBrdgGridView()
        {
            try
            {
                this.dataGridViewBrdg.ColumnHeadersDefaultCellStyle.WrapMode = DataGridViewTriState.False;
                this.dataGridViewBrdg.RowsDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                this.dataGridViewBrdg.ColumnHeadersDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                this.dataGridViewBrdg.TopLeftHeaderCell.Value = "编号";

                DataGridViewColumn column = new DataGridViewTextBoxColumn();
                column.HeaderText = "鹊桥编号";
                column.Width = 60;
                this.dataGridViewBrdg.Columns.Add(column);

                column = new DataGridViewTextBoxColumn();
                column.HeaderText = "产品ID";
                column.Width = 85;
                this.dataGridViewBrdg.Columns.Add(column);

                column = new DataGridViewTextBoxColumn();
                column.HeaderText = "店铺";
                column.Width = 40;
                this.dataGridViewBrdg.Columns.Add(column);

                column = new DataGridViewTextBoxColumn();
                column.HeaderText = "标题";
                column.Width = 466;
                this.dataGridViewBrdg.Columns.Add(column);

                column = new DataGridViewTextBoxColumn();
                column.HeaderText = "佣金(%)";
                column.Width = 60;
                this.dataGridViewBrdg.Columns.Add(column);

                column = new DataGridViewTextBoxColumn();
                column.HeaderText = "分成(%)";
                column.Width = 60;
                this.dataGridViewBrdg.Columns.Add(column);

                column = new DataGridViewTextBoxColumn();
                column.HeaderText = "实得(%)";
                column.Width = 60;
                this.dataGridViewBrdg.Columns.Add(column);

                column = new DataGridViewTextBoxColumn();
                column.HeaderText = "特价";
                column.Width = 50;
                this.dataGridViewBrdg.Columns.Add(column);

                column = new DataGridViewTextBoxColumn();
                column.HeaderText = "实际收入";
                column.Width = 60;
                this.dataGridViewBrdg.Columns.Add(column);

                column = new DataGridViewTextBoxColumn();
                column.HeaderText = "销量";
                column.Width = 55;
                this.dataGridViewBrdg.Columns.Add(column);

                column = new DataGridViewTextBoxColumn();
                column.HeaderText = "开始时间";
                column.Width = 80;
                this.dataGridViewBrdg.Columns.Add(column);

                column = new DataGridViewTextBoxColumn();
                column.HeaderText = "结束时间";
                column.Width = 80;
                this.dataGridViewBrdg.Columns.Add(column);
            }
            catch (Exception e)
            {
                message("[initdataBrdgGridView]出错，" + e.ToString());
            }
        }

        /// <summary>
        /// Adds four columns (time, content, status, order), then makes every column NotSortable,
        /// so clicking a header never re-sorts rows and the rows stay in the order they were added.
        /// </summary>
        private void initFollowSndGridView()
        {
            try
            {
                this.dataGridViewFollowSnd.ColumnHeadersDefaultCellStyle.WrapMode = DataGridViewTriState.False;
                this.dataGridViewFollowSnd.RowsDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                this.dataGridViewFollowSnd.ColumnHeadersDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                this.dataGridViewFollowSnd.TopLeftHeaderCell.Value = "编号";

                DataGridViewColumn column = new DataGridViewTextBoxColumn();
                column.HeaderText = "时间";
                column.Width = 100;
                this.dataGridViewFollowSnd.Columns.Add(column);

                column = new DataGridViewTextBoxColumn();
                column.HeaderText = "内容";
                column.Width = 425;
                this.dataGridViewFollowSnd.Columns.Add(column);

                column = new DataGridViewTextBoxColumn();
                column.HeaderText = "状态";
                column.Width = 60;
                this.dataGridViewFollowSnd.Columns.Add(column);

                column = new DataGridViewTextBoxColumn();
                column.HeaderText = "顺序";
                column.Width = 50;
                this.dataGridViewFollowSnd.Columns.Add(column);

                for (int i = 0; i < this.dataGridViewFollowSnd.Columns.Count; i++)
                {
                    this.dataGridViewFollowSnd.Columns[i].SortMode = DataGridViewColumnSortMode.NotSortable;
                }
            }
            catch (Exception e)
            {
                message("[initFollowSndGridView]出错，" + e.ToString());
            }
        }

        /// <summary>
        /// Appends ten order columns, sets both date-picker ranges, then fills the status filter.
        /// Items keep the order they are added in, so index 1, the valid-orders entry, is the
        /// default selection and indexes 0 to 6 follow the listed order.
        /// </summary>
        private void initAliOdrGridView()
        {
            try
            {
                this.dataGridViewAliOdr.ColumnHeadersDefaultCellStyle.WrapMode = DataGridViewTriState.False;
                this.dataGridViewAliOdr.RowsDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                this.dataGridViewAliOdr.ColumnHeadersDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                this.dataGridViewAliOdr.TopLeftHeaderCell.Value = "编号";

                DataGridViewColumn column = new DataGridViewTextBoxColumn();
                column.HeaderText = "创建时间";
                column.Width = 130;
                this.dataGridViewAliOdr.Columns.Add(column);

                column = new DataGridViewTextBoxColumn();
                column.HeaderText = "宝贝标题";
                column.Width = 237;
                this.dataGridViewAliOdr.Columns.Add(column);

                column = new DataGridViewTextBoxColumn();
                column.HeaderText = "产品ID";
                column.Width = 80;
                this.dataGridViewAliOdr.Columns.Add(column);

                column = new DataGridViewTextBoxColumn();
                column.HeaderText = "订单编号";
                column.Width = 110;
                this.dataGridViewAliOdr.Columns.Add(column);

                column = new DataGridViewTextBoxColumn();
                column.HeaderText = "订单状态";
                column.Width = 60;
                this.dataGridViewAliOdr.Columns.Add(column);

                column = new DataGridViewTextBoxColumn();
                column.HeaderText = "付款金额";
                column.Width = 60;
                this.dataGridViewAliOdr.Columns.Add(column);

                column = new DataGridViewTextBoxColumn();
                column.HeaderText = "收入比率";
                column.Width = 60;
                this.dataGridViewAliOdr.Columns.Add(column);

                column = new DataGridViewTextBoxColumn();
                column.HeaderText = "实际收入";
                column.Width = 60;
                this.dataGridViewAliOdr.Columns.Add(column);

                column = new DataGridViewTextBoxColumn();
                column.HeaderText = "推广位";
                column.Width = 60;
                this.dataGridViewAliOdr.Columns.Add(column);

                column = new DataGridViewTextBoxColumn();
                column.HeaderText = "妈妈账号";
                column.Width = 70;
                this.dataGridViewAliOdr.Columns.Add(column);

                this.setDLAliOdrDateTimeePicker();
                this.setSchAliOdrDateTimeePicker();

                this.comboBoxOrderSts.Items.Add("全部订单");
                this.comboBoxOrderSts.Items.Add("有效订单");
                this.comboBoxOrderSts.Items.Add("订单创建");
                this.comboBoxOrderSts.Items.Add("订单付款");
                this.comboBoxOrderSts.Items.Add("订单成功");
                this.comboBoxOrderSts.Items.Add("订单结算");
                this.comboBoxOrderSts.Items.Add("订单失效");
                this.comboBoxOrderSts.SelectedIndex = 1;
            }
            catch (Exception e)
            {
                message("[initAliOdrGridView]出错，" + e.ToString());
            }
        }

        /// <summary>
        /// Hovering over either download date picker applies the range again, so the 90-day window
        /// follows the current time even when the form stays open for days.
        /// </summary>
        private void dateTimePickerDlStt_MouseHover(object sender, EventArgs e)
        {
            this.setDLAliOdrDateTimeePicker();
        }

        private void dateTimePickerDlEnd_MouseHover(object sender, EventArgs e)
        {
            this.setDLAliOdrDateTimeePicker();
        }

        /// <summary>
        /// Limits both download pickers to the 90 days ending now, with both bounds at the current
        /// time of day. Example: at noon on day D, the selectable range runs from noon on D-90 to
        /// noon on D.
        /// </summary>
        private void setDLAliOdrDateTimeePicker()
        {
            try
            {
                this.dateTimePickerDlStt.MaxDate = DateTime.Now;
                this.dateTimePickerDlStt.MinDate = DateTime.Now.AddDays(-90);

                this.dateTimePickerDlEnd.MaxDate = DateTime.Now;
                this.dateTimePickerDlEnd.MinDate = DateTime.Now.AddDays(-90);
            }
            catch (Exception e)
            {
                message("[setDLAliOdrDateTimeePicker]出错，" + e.ToString());
            }
        }

        /// <summary>
        /// Adds a group-name column and a read-only, centered, green order column. It then loads
        /// the list and writes the reconciled order back to disk at once, so the saved file drops
        /// groups whose shortcuts are gone and gains new ones.
        /// </summary>
        private void initQQGrpGridView()
        {
            try
            {
                this.dataGridViewQQGrp.ColumnHeadersDefaultCellStyle.WrapMode = DataGridViewTriState.False;
                // Rows in this grid are left-aligned, unlike most other grids set up here.
                this.dataGridViewQQGrp.RowsDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
                this.dataGridViewQQGrp.ColumnHeadersDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                this.dataGridViewQQGrp.TopLeftHeaderCell.Value = "编号";

                DataGridViewColumn column = new DataGridViewTextBoxColumn();
                column.HeaderText = "群名称";
                column.Width = 120;
                this.dataGridViewQQGrp.Columns.Add(column);

                column = new DataGridViewTextBoxColumn();
                column.HeaderText = "排序";
                column.Width = 50;
                column.ReadOnly = true;
                column.DefaultCellStyle.ForeColor = Color.Green;
                column.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;

                this.dataGridViewQQGrp.Columns.Add(column);

                loadQQGrpList();
                saveQQGrpOrderList();
            }
            catch (Exception e)
            {
                message("[initQQGrpGridView]出错，" + e.ToString());
            }
        }

        /// <summary>
        /// Adds four left-aligned columns for a shared item's title, price, commission and share
        /// time, with the row header labelled as a sequence number.
        /// </summary>
        private void initHotShareGridView()
        {
            try
            {
                this.dataGridViewHotShare.ColumnHeadersDefaultCellStyle.WrapMode = DataGridViewTriState.False;
                this.dataGridViewHotShare.RowsDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
                this.dataGridViewHotShare.ColumnHeadersDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                this.dataGridViewHotShare.TopLeftHeaderCell.Value = "序号";

                DataGridViewColumn column = new DataGridViewTextBoxColumn();
                column.HeaderText = "爆款标题";
                column.Width = 208;
                this.dataGridViewHotShare.Columns.Add(column);

                column = new DataGridViewTextBoxColumn();
                column.HeaderText = "价格";
                column.Width = 40;
                this.dataGridViewHotShare.Columns.Add(column);

                column = new DataGridViewTextBoxColumn();
                column.HeaderText = "佣金";
                column.Width = 40;
                this.dataGridViewHotShare.Columns.Add(column);

                column = new DataGridViewTextBoxColumn();
                column.HeaderText = "分享时间";
                column.Width = 95;
                this.dataGridViewHotShare.Columns.Add(column);
            }
            catch (Exception e)
            {
                message("[initHotShareGridView]出错，" + e.ToString());
            }
        }

        /// <summary>
        /// Rebuilds qqGrpList and the grid from the saved order and the .lnk files in dirQQGrpLnk.
        /// Saved names with no shortcut are removed, and shortcut names not yet in the list are
        /// added at the end in GetFiles order. Example: saved order C, A, X with A.lnk, B.lnk and
        /// C.lnk present gives C, A, B.
        /// </summary>
        private void loadQQGrpList()
        {
            try
            {
                this.qqGrpList = new ArrayList();
                loadQQGrpOrder();
                // The grid is cleared before rows are added, so repeated calls replace the rows
                // instead of adding to them.
                this.dataGridViewQQGrp.Rows.Clear();

                String[] files = Directory.GetFiles(this.dirQQGrpLnk);
                ArrayList realList = new ArrayList();
                foreach (String file in files)
                {
                    // Only names ending exactly in lowercase .lnk count, and the group name is the
                    // text before the first dot, so "a.b.lnk" gives "a".
                    if (!file.EndsWith(".lnk")) continue;
                    String subfile = Path.GetFileName(file);
                    String subgrf = subfile.Substring(0, subfile.IndexOf("."));
                    realList.Add(subgrf);
                }
                // The loop runs backwards so that RemoveAt does not shift entries that have not
                // been checked yet.
                for (int i = qqGrpList.Count - 1; i >= 0; i--)
                {
                    String lgrp = (String)qqGrpList[i];
                    bool isUnOrder = true;
                    foreach (String sgrp in realList)
                    {
                        if (lgrp.Equals(sgrp))
                        {
                            isUnOrder = false;
                            break;
                        }
                    }
                    if (isUnOrder)
                    {
                        this.qqGrpList.RemoveAt(i);
                    }
                }
                // The search for new names is linear within a nested loop, so the cost grows with
                // the product of the two list sizes.
                foreach (String sgrp in realList)
                {
                    bool isNewOrder = true;
                    foreach (String lgrp in qqGrpList)
                    {
                        if (sgrp.Equals(lgrp))
                        {
                            isNewOrder = false;
                            break;
                        }
                    }
                    if (isNewOrder)
                    {
                        this.qqGrpList.Add(sgrp);
                    }
                }

                // Row i shows the 1-based number i+1 in its header, and every row gets the same
                // arrow marker in column 1.
                int ii = 0;
                foreach (String grp in this.qqGrpList)
                {
                    DataGridViewRow dvr0 = new DataGridViewRow();
                    this.dataGridViewQQGrp.Rows.Add(dvr0);
                    this.dataGridViewQQGrp.Rows[ii].HeaderCell.Value = (ii + 1) + "";
                    this.dataGridViewQQGrp[0, ii].Value = grp;
                    this.dataGridViewQQGrp[1, ii].Value = "  ↑↓";
                    ii++;
                }
            }
            catch (Exception e)
            {
                message("[loadQQGrpList]出错：" + e.ToString());
            }
        }

        /// <summary>
        /// Sets qqGrpOrderFile under basePath\config and reads it as GB2312, keeping each trimmed
        /// non-blank line as one group. A missing file leaves qqGrpList empty, which makes every
        /// shortcut new in loadQQGrpList.
        /// </summary>
        private void loadQQGrpOrder()
        {
            try
            {
                qqGrpOrderFile = basePath + "\\config\\QQ群顺序.txt";
                this.qqGrpList = new ArrayList();
                if (!File.Exists(qqGrpOrderFile)) return;
                StreamReader sr = new StreamReader(qqGrpOrderFile, Encoding.GetEncoding("GB2312"));
                String line = null;
                while ((line = sr.ReadLine()) != null)
                {
                    if (!line.Trim().Equals(""))
                    {
                        this.qqGrpList.Add(line.Trim());
                    }
                }
                sr.Close();
                sr.Dispose();
            }
            catch (Exception e)
            {
                message("[loadQQGrpOrder]出错：" + e.ToString());
            }
        }

        /// <summary>
        /// Deletes and recreates the order file, writing qqGrpList in its current order, one name
        /// per line, in the same GB2312 encoding that loadQQGrpOrder reads. If qqGrpOrderFile has
        /// not been set yet, the FileStream constructor throws and the error is only reported.
        /// </summary>
        private void saveQQGrpOrderList()
        {
            try
            {
                if (File.Exists(qqGrpOrderFile)) File.Delete(qqGrpOrderFile);
                FileStream fs = new FileStream(qqGrpOrderFile, FileMode.Create);
                StreamWriter sw = new StreamWriter(fs, Encoding.GetEncoding("GB2312"));
                foreach (String grp in this.qqGrpList)
                {
                    sw.WriteLine(grp);
                }
                sw.Flush();
                sw.Close();
                sw.Dispose();
                fs.Close();
                fs.Dispose();
            }
            catch (Exception e)
            {
                message("[saveQQGrpOrderList]出错：" + e.ToString());
            }
        }

        /// <summary>
        /// Each handler is attached by item index right after its Add, so the indexes must follow
        /// the Add order: paste with images is 0, copy all is 1, clear is 2.
        /// </summary>
        private void initContextMenuStripCtEdit()
        {
            try
            {
                this.contextMenuStripCtEdit.Items.Add("粘贴图文");
                this.contextMenuStripCtEdit.Items[0].Click += new EventHandler(PasteContent_Click);
                this.contextMenuStripCtEdit.Items.Add("复制全部");
                this.contextMenuStripCtEdit.Items[1].Click += new EventHandler(CopyContent_Click);
                this.contextMenuStripCtEdit.Items.Add("清空");
                this.contextMenuStripCtEdit.Items[2].Click += new EventHandler(ClearContent_Click);
            }
            catch (Exception e)
            {
                message("[initContextMenuStripCtEdit]出错：" + e.ToString());
            }
        }

        /// <summary>
        /// Same index pattern for the URL box menu: paste at index 0, clear at index 1.
        /// </summary>
        private void initContextMenuStripUrlTrans()
        {
            try
            {
                this.contextMenuStripUrlTrans.Items.Add("粘贴");
                this.contextMenuStripUrlTrans.Items[0].Click += new EventHandler(PasteUrlTransContent_Click);
                this.contextMenuStripUrlTrans.Items.Add("清空");
                this.contextMenuStripUrlTrans.Items[1].Click += new EventHandler(ClearUrlTransContent_Click);
            }
            catch (Exception e)
            {
                message("[initContextMenuStripUrlTrans]出错：" + e.ToString());
            }
        }

        /// <summary>
        /// Adds five text columns and a button column last, at index 5, so that clicks on the
        /// action button can be recognized by that column position.
        /// </summary>
        private void initCmsPlanGridView()
        {
            try
            {
                this.dataGridViewCmsPlan.ColumnHeadersDefaultCellStyle.WrapMode = DataGridViewTriState.False;
                this.dataGridViewCmsPlan.RowsDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                this.dataGridViewCmsPlan.ColumnHeadersDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                this.dataGridViewCmsPlan.TopLeftHeaderCell.Value = "编号";

                DataGridViewColumn column = new DataGridViewTextBoxColumn();
                column.HeaderText = "计划名称";
                column.Width = 170;
                this.dataGridViewCmsPlan.Columns.Add(column);

                column = new DataGridViewTextBoxColumn();
                column.HeaderText = "类型";
                column.Width = 70;
                this.dataGridViewCmsPlan.Columns.Add(column);

                column = new DataGridViewTextBoxColumn();
                column.HeaderText = "是否审核";
                column.Width = 60;
                this.dataGridViewCmsPlan.Columns.Add(column);

                column = new DataGridViewTextBoxColumn();
                column.HeaderText = "审核状态";
                column.Width = 60;
                this.dataGridViewCmsPlan.Columns.Add(column);

                column = new DataGridViewTextBoxColumn();
                column.HeaderText = "佣金比例";
                column.Width = 60;
                this.dataGridViewCmsPlan.Columns.Add(column);

                column = new DataGridViewButtonColumn();
                column.HeaderText = "操作";
                column.Width = 65;
                this.dataGridViewCmsPlan.Columns.Add(column);
            }
            catch (Exception e)
            {
                message("[initCmsPlanGridView]出错：" + e.ToString());
            }
        }

        /// <summary>
        /// Caches one AliBridgeItemUrl in urlItem, keyed by eventId and itemId; calling again with
        /// the same pair returns it without a lookup. On a miss, the first database row wins; if
        /// there are none, the file lookup is used. A null result leaves the cache empty, so the
        /// next call looks it up again. errMsg is overwritten on every miss, and any exception
        /// returns null.
        /// </summary>
        private AliBridgeItemUrl getUrlItem(String eventId, String itemId)
        {
            try
            {
                if (this.urlItem == null || !this.urlItem.eventId.Equals(eventId) || !this.urlItem.itemId.Equals(itemId))
                {
                    ArrayList items = dbSvcItemUrl.selectBridgeItemUrlsByEventIdItemId(eventId, itemId, out errMsg);
                    if (items.Count > 0)
                    {
                        this.urlItem = (AliBridgeItemUrl)items[0];
                    }
                    else
                    {
                        this.urlItem = BridgeFileUtil.getBridgeItemUrl(eventId, itemId);
                    }
                }
                return this.urlItem;
            }
            catch (Exception e)
            {
                this.message("[getUrlItem]出错：" + e.ToString());
                return null;
            }
        }
    }
}
