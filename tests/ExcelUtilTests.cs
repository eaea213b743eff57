using System.Diagnostics;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Xunit;
using 鹊桥采集;

namespace tests
{
    public class ExcelUtilTests
    {
        /// <summary>Writes one sheet; a double becomes a number cell, a null leaves the cell empty.</summary>
        static string Workbook(IWorkbook book, string file, params object[][] rows)
        {
            ISheet sheet = book.CreateSheet("Page1");
            for (int r = 0; r < rows.Length; r++)
            {
                IRow row = sheet.CreateRow(r);
                for (int c = 0; c < rows[r].Length; c++)
                {
                    // Doubles become numeric cells, so the importers have to read numbers as well
                    // as text. A null leaves no cell at all.
                    if (rows[r][c] is double) row.CreateCell(c).SetCellValue((double)rows[r][c]);
                    else if (rows[r][c] != null) row.CreateCell(c).SetCellValue((string)rows[r][c]);
                }
            }
            using (FileStream fs = File.Create(file)) book.Write(fs);
            return Path.GetFullPath(file);
        }

        [Fact]
        public void ImportsAlimamaAndTuanZhangOrderWorkbooks()
        {
            // This is the old .xls format. The row with no first cell ends the import, so the row
            // after it is never read and only two orders come back.
            string orders = Workbook(new HSSFWorkbook(), "orders.xls",
                new object[] { "创建时间", "商品标题", "商品ID", "订单状态", "商品数量", "淘宝订单编号", "渠道昵称", "关系id" },
                new object[] { "2024-01-02 10:00:00", "标题", "A1", "订单结算", 2.0, "T1", "ch1", "r1" },
                new object[] { "2024-01-03 10:00:00", "标题2", "A2", "订单失效", 1.0, "T2", "ch2", null },
                new object[] { null, "not read" },
                new object[] { "2024-01-04 10:00:00", "not read", "A3" });
            // This one is .xlsx, so both workbook formats go through the importers.
            string fees = Workbook(new XSSFWorkbook(), "fees.xlsx",
                new object[] { "订单编号", "商品ID", "订单状态", "付款金额", "活动id" },
                new object[] { "Z1", "A9", "订单付款", 9.9, "act1" });
            try
            {
                string e;
                var list = ExcelUtil.getAliOrderFromDLFile(orders, out e);
                Assert.True(list != null, e);
                Assert.Equal(2, list.Count);
                AlimamaOrder o = (AlimamaOrder)list[0];
                // Status text maps to a code: "订单结算" gives "3" and "订单失效" gives "13". The numeric
                // quantity 2.0 reads as "2".
                Assert.Equal("T1|A1|标题|3|2|ch1|r1|2024-01-02 10:00:00", string.Join("|", o.taobaoTradeId, o.auctionId, o.auctionTitle, o.payStatus, o.auctionNum, o.promotPosition, o.relationid, o.tbTradeCreateTime));
                Assert.Equal("13", ((AlimamaOrder)list[1]).payStatus);

                ExcelUtil.AlimamaTuanZhangOrder z = (ExcelUtil.AlimamaTuanZhangOrder)ExcelUtil.getTuanZhangOrderFromDLFile(fees, out e)[0];
                // "订单付款" maps to "12". With no click-time column, tbTradeClickTime comes out
                // empty.
                Assert.Equal("Z1|A9|12|9.9|act1|", string.Join("|", z.taobaoTradeId, z.auctionId, z.payStatus, z.payPrice, z.activityId, z.tbTradeClickTime));

                // A missing file gives null and a message.
                Assert.Null(ExcelUtil.getAliOrderFromDLFile(Path.GetFullPath("nosuch.xls"), out e));
                Assert.NotEqual("", e);
            }
            finally
            {
                File.Delete(orders);
                File.Delete(fees);
            }
        }

        [Fact]
        public void ImportLeavesTheUsersOwnExcelRunning()
        {
            // A copy of sleep named Excel acts as an Excel the user left open. The import must not
            // end it, so it must still be running half a second later.
            File.Copy("/bin/sleep", "Excel", true);
            Process excel = Process.Start(Path.GetFullPath("Excel"), "60");
            string fees = Workbook(new XSSFWorkbook(), "fees.xlsx", new object[] { "订单编号" }, new object[] { "Z1" });
            try
            {
                string e;
                Assert.True(ExcelUtil.getTuanZhangOrderFromDLFile(fees, out e) != null, e);
                Assert.False(excel.WaitForExit(500));
            }
            finally
            {
                if (!excel.HasExited) excel.Kill();
                File.Delete("Excel");
                File.Delete(fees);
            }
        }
    }
}
