/*
 * Declares, inside the form's partial class, a flags enum of key modifiers and the delegate types
 * that let other code pass work to the form; only signatures live here, with no fields or
 * behaviour.
 */
using System;
using System.Collections;
using System.Drawing.Imaging;
using Newtonsoft.Json;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Media;
using System.Diagnostics.Contracts;

namespace 鹊桥采集
{
  public partial class AliBridgeSmpForm : Form
  {
    #region 字段
    /// <summary>
    /// Each member is its own bit, so modifiers combine with bitwise OR, e.g. CTRL | SHIFT = 6; the
    /// values match the Win32 hotkey modifier flags.
    /// </summary>
    [Flags]
    public enum MODKEY : int
    {
      /// <summary>
      /// Zero means no modifier, so a combination that tests equal to None holds no keys.
      /// </summary>
      None = 0,
      ALT = 1,
      CTRL = 2,
      SHIFT = 4,
      WIN = 8
    }

    /// <summary>
    /// Shaped like the Win32 EnumWindows callback, which keeps enumerating while it returns true
    /// and stops on false.
    /// </summary>
    public delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);


    /// <summary>
    /// 线程向窗体传消息
    /// </summary>
    //添加关注之后自动显示信息的添加之后关注的
    public delegate void AddDataGridViewAutoFollowDelegate(ArrayList followSndList);
    //控制按钮组的
    public delegate void BtnGrpSndDelegate(int btnIdx, bool enable, string txt);
    //见函数CheckShowHotShare
    public delegate bool CheckShowHotShareDelegate();
    //把信息转化到网页
    public delegate void ChgConvertWbContentDelegate(string html);
    public delegate void ChgSendWbContentDelegate(string html);
    //清除关注和分享 
    public delegate void ClearDataGridViewFollowSndDelegate();
    public delegate void ClearEditContentDelegate();
    //控制复制信息的
    public delegate void CopySndContentDelegate(string content);
    //删除关注和分享
    public delegate void DeleteDataGridViewFollowSndDelegate(string fid);
    public delegate void EnableOdrLinkBtnDelegate(bool enable);
    public delegate void FollowSendBtnCtlDelegate(int btnIdx, bool enable);
    /// <summary>
    /// Unlike most delegates here it returns a value, so a caller on another thread needs a
    /// synchronous invoke to read the title.
    /// </summary>
    public delegate string GetFormTitleDelegate();
    public delegate void MsgDelegate(string txt);
    public delegate void SetControlTextDelegate(int controlIdx, string txt);
    public delegate void SetFormStateDelegate(FormWindowState formState);
    public delegate void SetHotTxtDelegate(LinkLabel lb, string txt);
    //设置会员信息,主界面显示
    public delegate void SetVipExpDelegate(string vipExpStr);
    public delegate void ShowAliOrderDelegate(ArrayList showList);
    //显示失败信息的
    public delegate void ShowFailDataGridViewFollowSndDelegate(string fid);
    public delegate void ShowHideFormDelegate(bool able);
    public delegate void ShowHotTxtDelegate(LinkLabel lb, HotShare hotShare);
    public delegate void ShowOnlineMemNumLblDelegate(string txt);
    public delegate void UrlConvertDelegate(string html);
    /// <summary>
    /// Takes no arguments, since minimizing or restoring needs no data.
    /// </summary>
    public delegate void WindowMinDelegate();
    public delegate void WindowNomalDelegate();
    #endregion
  }
}
