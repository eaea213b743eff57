/*
 * Reads order rows from the first worksheet of an exported spreadsheet through a hidden Excel
 * instance driven by COM interop, and turns each row into an order object whose fields are found
 * by header text rather than by fixed position. Each reader opens the workbook and calls
 * getCsvIdxList to cache the row-1 headers in the static csvIdxList. It then walks data rows from
 * row 2 until column 1 is empty, filling each field through getCsvIdx and getCellValue, and uses
 * getOrderSts to turn status text into a code. Both readers share that one header cache, so a read
 * depends on no other read running at the same time. Failures come back as a null list with the
 * exception text in errMsg, and the finally block hands the instance to quitExcel.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Diagnostics;
using Excel = Microsoft.Office.Interop.Excel;
using common;

namespace 鹊桥采集
{
    /// <summary>
    /// Holds only static members; its state is the header cache and the missing marker, both shared
    /// by every call.
    /// </summary>
    public class ExcelUtil
    {
        #region Excel文件操作

        /// <summary>
        /// 从淘宝客订单导出的文件中 取淘宝订单信息
        /// </summary>
        /// <param name="excelFile"></param>
        /// <returns></returns>
        public static ArrayList getAliOrderFromDLFile(string excelFile, out string errMsg)
        {
            // Declared outside the try so the finally block can pass it to quitExcel even when
            // Open throws; it is null there if the constructor itself failed.
            Excel.ApplicationClass excel = null;
            Excel.Workbook workBook = null;
            try
            {
                // Hidden, with alerts off, so no dialog can stall the automated session waiting
                // for a click.
                excel = new Excel.ApplicationClass();
                excel.Visible = false;
                excel.DisplayAlerts = false;
                excel.AlertBeforeOverwriting = false;

                // Every optional argument is passed as missing, so Excel uses its default for
                // each.
                workBook = excel.Workbooks.Open(
                    excelFile, missing, missing, missing, missing,
                    missing, missing, missing, missing, missing,
                    missing, missing, missing, Type.Missing,
                    Type.Missing);

                ArrayList alimamaFromAAliOrderList = new ArrayList();

                // Sheets is 1-based here; only the first sheet is read, and any other sheets are
                // ignored.
                Excel.Worksheet workSheet = (Excel.Worksheet)workBook.Sheets[1];

                // Must run before any getCsvIdx call, because getCsvIdx searches whatever list the
                // last call to getCsvIdxList built.
                getCsvIdxList(workSheet);
                // Row 1 holds the headers, so data starts at row 2.
                int ridx = 2;
                while (true)
                {
                    // The first empty cell in column 1 ends the file. If rows 2–5 are filled and
                    // row 6 is blank, four orders are read and any rows after row 6 are dropped.
                    string tmp = getCellValue(workSheet, ridx, 1);
                    if (tmp.Equals(""))
                    {
                        break;
                    }
                    AlimamaOrder alimamaFromAAliOrder = new AlimamaOrder();
                    // A header missing from the file gives column 0, so that field is set to ""
                    // rather than causing an error.
                    alimamaFromAAliOrder.taobaoTradeId = getCellValue(workSheet, ridx, getCsvIdx("淘宝订单编号"));
                    alimamaFromAAliOrder.auctionId = getCellValue(workSheet, ridx, getCsvIdx("商品ID"));
                    alimamaFromAAliOrder.auctionTitle = getCellValue(workSheet, ridx, getCsvIdx("商品标题"));
                    alimamaFromAAliOrder.exShopTitle = getCellValue(workSheet, ridx, getCsvIdx("店铺名称"));
                    alimamaFromAAliOrder.payStatus = getOrderSts(getCellValue(workSheet, ridx, getCsvIdx("订单状态")));
                    alimamaFromAAliOrder.auctionNum = getCellValue(workSheet, ridx, getCsvIdx("商品数量"));
                    alimamaFromAAliOrder.totalAlipayFeeString = getCellValue(workSheet, ridx, getCsvIdx("付款金额"));
                    alimamaFromAAliOrder.feeString = getCellValue(workSheet, ridx, getCsvIdx("付款预估收入"));
                    alimamaFromAAliOrder.discountAndSubsidyToString = getCellValue(workSheet, ridx, getCsvIdx("佣金比率"));
                    alimamaFromAAliOrder.tbTradeCreateTime = getCellValue(workSheet, ridx, getCsvIdx("创建时间"));
                    alimamaFromAAliOrder.payPubTime = getCellValue(workSheet, ridx, getCsvIdx("结算时间"));
                    // A result of 0 means the 推广位名称 header was not found, so the position is taken
                    // from the 渠道昵称 column instead.
                    if (getCsvIdx("推广位名称") == 0)
                    {
                        alimamaFromAAliOrder.promotPosition = getCellValue(workSheet, ridx, getCsvIdx("渠道昵称"));
                    }
                    else
                    {
                        alimamaFromAAliOrder.promotPosition = getCellValue(workSheet, ridx, getCsvIdx("推广位名称"));
                    }
                    alimamaFromAAliOrder.terminalType = getCellValue(workSheet, ridx, getCsvIdx("成交平台"));
                    // relationid is filled only when its header exists. Otherwise it keeps its
                    // default.
                    if (getCsvIdx("关系id") != 0)
                    {
                        alimamaFromAAliOrder.relationid = getCellValue(workSheet, ridx, getCsvIdx("关系id"));
                    }
                    // Each element of the list is an AlimamaOrder, so callers cast items back from
                    // the untyped ArrayList.
                    alimamaFromAAliOrderList.Add(alimamaFromAAliOrder);
                    ridx++;
                }
                errMsg = "";
                return alimamaFromAAliOrderList;
            }
            catch (Exception ex)
            {
                // The text includes the type, message and stack trace; a null return is the only
                // failure signal, so callers must check it before use.
                errMsg = ex.ToString();
                return null;
            }
            finally
            {
                quitExcel(excel);
            }
        }

        /// <summary>
        /// 从淘宝客订单导出的文件中 取淘宝订单信息
        /// </summary>
        /// <param name="excelFile"></param>
        /// <returns></returns>
        public static ArrayList getTuanZhangOrderFromDLFile(string excelFile, out string errMsg)
        {
            // Same flow as getAliOrderFromDLFile, but it reads a different set of headers and has
            // no fallback columns.
            Excel.ApplicationClass excel = null;
            Excel.Workbook workBook = null;
            try
            {
                excel = new Excel.ApplicationClass();
                excel.Visible = false;
                excel.DisplayAlerts = false;
                excel.AlertBeforeOverwriting = false;

                workBook = excel.Workbooks.Open(
                    excelFile, missing, missing, missing, missing,
                    missing, missing, missing, missing, missing,
                    missing, missing, missing, Type.Missing,
                    Type.Missing);

                ArrayList alimamaTuanZhangOrderList = new ArrayList();

                Excel.Worksheet workSheet = (Excel.Worksheet)workBook.Sheets[1];

                getCsvIdxList(workSheet);
                int ridx = 2;
                while (true)
                {
                    string tmp = getCellValue(workSheet, ridx, 1);
                    if (tmp.Equals(""))
                    {
                        break;
                    }
                    AlimamaTuanZhangOrder alimamaTuanZhangOrder = new AlimamaTuanZhangOrder();
                    alimamaTuanZhangOrder.tbTradeCreateTime = getCellValue(workSheet, ridx, getCsvIdx("创建时间"));
                    alimamaTuanZhangOrder.tbTradeClickTime = getCellValue(workSheet, ridx, getCsvIdx("点击时间"));
                    alimamaTuanZhangOrder.auctionTitle = getCellValue(workSheet, ridx, getCsvIdx("商品信息"));
                    alimamaTuanZhangOrder.auctionId = getCellValue(workSheet, ridx, getCsvIdx("商品ID"));
                    alimamaTuanZhangOrder.aliwangwang = getCellValue(workSheet, ridx, getCsvIdx("掌柜旺旺"));
                    alimamaTuanZhangOrder.exShopTitle = getCellValue(workSheet, ridx, getCsvIdx("所属店铺"));
                    alimamaTuanZhangOrder.auctionNum = getCellValue(workSheet, ridx, getCsvIdx("商品数"));
                    alimamaTuanZhangOrder.price = getCellValue(workSheet, ridx, getCsvIdx("商品单价"));
                    // The status goes through the same getOrderSts mapping as the other reader, so
                    // both order types share one set of status codes.
                    alimamaTuanZhangOrder.payStatus = getOrderSts(getCellValue(workSheet, ridx, getCsvIdx("订单状态")));
                    alimamaTuanZhangOrder.fee = getCellValue(workSheet, ridx, getCsvIdx("服务费率"));
                    alimamaTuanZhangOrder.payPrice = getCellValue(workSheet, ridx, getCsvIdx("付款金额"));
                    alimamaTuanZhangOrder.totalAlipayFeeString = getCellValue(workSheet, ridx, getCsvIdx("预估付款服务费"));
                    alimamaTuanZhangOrder.tbTradeGetTime = getCellValue(workSheet, ridx, getCsvIdx("结算时间"));
                    alimamaTuanZhangOrder.GetPrice = getCellValue(workSheet, ridx, getCsvIdx("结算金额"));
                    alimamaTuanZhangOrder.GetfeePrice = getCellValue(workSheet, ridx, getCsvIdx("预估结算服务费"));
                    // The order number comes from the 订单编号 header here, not 淘宝订单编号 as in the other
                    // reader.
                    alimamaTuanZhangOrder.taobaoTradeId = getCellValue(workSheet, ridx, getCsvIdx("订单编号"));
                    alimamaTuanZhangOrder.activityId = getCellValue(workSheet, ridx, getCsvIdx("活动id"));
                    alimamaTuanZhangOrderList.Add(alimamaTuanZhangOrder);
                    ridx++;
                }
                errMsg = "";
                return alimamaTuanZhangOrderList;
            }
            catch (Exception ex)
            {
                errMsg = ex.ToString();
                return null;
            }
            finally
            {
                quitExcel(excel);
            }
        }

        /// <summary>
        /// Keeps every cell as raw text. auctionNum and price default to "0", the other text fields
        /// to "", and oid is not set by the reader in this class.
        /// </summary>
        public class AlimamaTuanZhangOrder
        {
            public int oid = 0;
            public string tbTradeCreateTime = "";
            public string tbTradeClickTime = "";
            public string auctionTitle = "";
            public string auctionId = "";
            public string aliwangwang = "";
            public string exShopTitle = "";
            public string auctionNum = "0";
            public string price = "0";
            public string payStatus = "";
            public string fee = "";
            public string payPrice = "";
            public string totalAlipayFeeString = "";
            public string tbTradeGetTime = "";
            public string GetPrice = "";
            public string GetfeePrice = "";
            public string taobaoTradeId = "";
            public string activityId = "";
        }

        /// <summary>
        /// Header texts in sheet order: element i is the header of column i+1.
        /// </summary>
        static ArrayList csvIdxList;

        /// <summary>
        /// Missing.Value is the COM marker for an omitted optional argument.
        /// </summary>
        static private object missing = System.Reflection.Missing.Value;

        /// <summary>
        /// Scans row 1 from the left and stops at the first empty cell. With A1 "x", B1 empty and
        /// C1 "y", the list is [x], so getCsvIdx("y") returns 0.
        /// </summary>
        static void getCsvIdxList(Excel.Worksheet workSheet)
        {
            csvIdxList = new ArrayList();
            int cidx = 1;
            while (true)
            {
                string cname = getCellValue(workSheet, 1, cidx);
                if (cname == null || "".Equals(cname))
                {
                    break;
                }
                csvIdxList.Add(cname);
                cidx++;
            }
        }
        /// <summary>
        /// Returns the 1-based column of the first header equal to title. An absent header returns
        /// 0, whose cell getCellValue reads as empty.
        /// </summary>
        static int getCsvIdx(string title)
        {
            // Linear scan with exact, case-sensitive match; if a header appears twice, the
            // leftmost column wins.
            for (int i = 0; i < csvIdxList.Count; i++)
            {
                if (title.Equals((string)csvIdxList[i]))
                {
                    return i + 1;
                }
            }
            return 0;
        }
        /// <summary>
        /// An empty cell, or column 0 of a missing header, yields "" rather than null. Other values
        /// are the ToString text of what Excel returns, so number and date cells follow the .NET
        /// formatting of their type.
        /// </summary>
        static string getCellValue(Excel.Worksheet workSheet, int ridx, int cidx)
        {
            if (cidx == 0) return "";
            // get_Value returns the underlying typed value, for example a double for a number
            // cell, not the text Excel displays.
            object tmp = ((Excel.Range)workSheet.Cells[ridx, cidx]).get_Value(missing);
            if (tmp == null) return "";
            else return tmp.ToString();
        }
        /// <summary>
        /// 获取订单状态
        /// </summary>
        /// <param name="OrderStsStr"></param>
        /// <returns></returns>
        public static string getOrderSts(string OrderStsStr)
        {
            // Exact string match with no trimming. "订单结算" gives "3", and any other text, such as "
            // 订单付款" with a leading space, gives "0".
            if (OrderStsStr.Equals("订单创建"))
            {
                return "11";
            }
            else if (OrderStsStr.Equals("订单付款"))
            {
                return "12";
            }
            else if (OrderStsStr.Equals("订单失效"))
            {
                return "13";
            }
            else if (OrderStsStr.Equals("订单成功"))
            {
                return "14";
            }
            else if (OrderStsStr.Equals("订单结算"))
            {
                return "3";
            }
            else
            {
                return "0";
            }
        }

        /// <summary>
        /// Swallows every error so the finally blocks of the callers do not replace the returned
        /// list or errMsg. Setting excelApp to null only clears the local parameter. Only the
        /// instance opened here is released; other Excel processes on the machine are left alone.
        /// </summary>
        static void quitExcel(Excel.ApplicationClass excelApp)
        {
            try
            {
                if (excelApp != null)
                {
                    // The order matters: the workbooks are closed, then the application quits,
                    // then the COM reference is released so the process can exit.
                    excelApp.Workbooks.Close();
                    excelApp.Quit();
                    System.Runtime.InteropServices.Marshal.FinalReleaseComObject(excelApp);
                    excelApp = null;
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Kills every process named Excel on the machine, not just the one this class opened, so
        /// any unsaved work in them is lost.
        /// </summary>
        public static void killAllExcelProcess()
        {
            Process[] ps = Process.GetProcessesByName("Excel");
            foreach (Process p in ps)
            {
                // Kill throws if the process has already exited or access is denied, and that
                // exception ends the loop and reaches the caller.
                p.Kill();
            }
        }


        #endregion
    }
}
