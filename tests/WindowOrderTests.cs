using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using common;
using Xunit;
using 鹊桥采集;

namespace tests
{
    public class WindowOrderTests
    {
        static string[] Ids(DBAccessSvcAliOdr db, string like)
        {
            string e;
            // Each entry joins the trade ID and its account, so an order stored twice shows up as
            // a repeated entry.
            return db.selectOrderBySql("select * from aliorder where taobaoTradeId like '" + like + "' order by taobaoTradeId", out e)
                .Cast<AlimamaOrder>().Select(o => o.taobaoTradeId + "/" + o.alimamaAccount).ToArray();
        }

        static void Clean(DBAccessSvcAliOdr db, string like)
        {
            string e;
            db.updateBySql("delete from aliorder where taobaoTradeId like '" + like + "'", out e);
        }

        // Within the 90-day limit of the date pickers, the report's orders of the chosen days are kept under the Alimama account, once each when
        // downloaded again; 加载订单 shows them.
        [Fact]
        public void DownloadKeepsTheReportOrdersAndLoadShowsThem()
        {
            AliBridgeSmpForm form = BrdgWin.Open(WindowConvertTests.NewUser("odr"), "alimamaAccount=mama8a\r\n");
            DBAccessSvcAliOdr db = BrdgWin.Get<DBAccessSvcAliOdr>(form, "dbSvcAliOdr");
            DateTimePicker stt = BrdgWin.Get<DateTimePicker>(form, "dateTimePickerDlStt");
            Button dl = BrdgWin.Get<Button>(form, "buttonUpdAliOder");
            try
            {
                Clean(db, "T900000%");
                // The picker's lowest date is set on hover, 90 days back from today.
                BrdgWin.Call(form, "dateTimePickerDlStt_MouseHover", null, EventArgs.Empty);
                Assert.Equal(DateTime.Today.AddDays(-90), stt.MinDate.Date);
                form.Invoke(new Action(() => stt.Value = DateTime.Now.AddDays(-1)));
                // The second download must leave the same two orders, not four.
                for (int i = 0; i < 2; i++)
                {
                    BrdgWin.Click(form, "buttonUpdAliOder_Click");
                    BrdgWin.Until(() => dl.Enabled);
                    Assert.Equal(new[] { "T9000001/mama8a", "T9000002/mama8a" }, Ids(db, "T900000%"));
                }
                BrdgWin.Click(form, "buttonLoadOrders_Click");
                // Column 3 is the trade ID, 1 the title and 9 the Alimama account.
                Assert.Contains(BrdgWin.Rows(form, "dataGridViewAliOdr"), r => r[3] == "T9000002" && r[1] == "玻璃水杯" && r[9] == "mama8a");
            }
            finally
            {
                Clean(db, "T900000%");
                BrdgWin.Close(form);
            }
        }

        // 查询: orders created in the search dates of the chosen status; 有效订单 leaves out 失效, third-party orders count.
        [Fact]
        public void SearchTakesTheDatesAndStatus()
        {
            AliBridgeSmpForm form = BrdgWin.Open(WindowConvertTests.NewUser("odr"), "");
            DBAccessSvcAliOdr db = BrdgWin.Get<DBAccessSvcAliOdr>(form, "dbSvcAliOdr");
            ComboBox sts = BrdgWin.Get<ComboBox>(form, "comboBoxOrderSts");
            try
            {
                string e;
                db.insertOrder(new AlimamaOrder { taobaoTradeId = "Q8A1", payStatus = "13", tbTradeCreateTime = "2020-01-05 10:00:00" }, out e);
                db.insertOrder(new AlimamaOrder { taobaoTradeId = "Q8A2", payStatus = "12", isThird = true, tbTradeCreateTime = "2020-01-06 23:00:00" }, out e);
                // Created at midnight on the 7th, Q8A3 lies after an end date of the 6th, while
                // Q8A2 at 23:00 on the 6th is inside it.
                db.insertOrder(new AlimamaOrder { taobaoTradeId = "Q8A3", payStatus = "12", tbTradeCreateTime = "2020-01-07 00:00:00" }, out e);
                form.Invoke(new Action(() =>
                {
                    BrdgWin.Get<DateTimePicker>(form, "dateTimePickerSchStt").Value = new DateTime(2020, 1, 5);
                    BrdgWin.Get<DateTimePicker>(form, "dateTimePickerSchEnd").Value = new DateTime(2020, 1, 6);
                }));
                Func<int, string[]> search = i =>
                {
                    form.Invoke(new Action(() => sts.SelectedIndex = i));
                    BrdgWin.Click(form, "buttonSchAliOdr_Click");
                    return BrdgWin.Rows(form, "dataGridViewAliOdr").Where(r => r[3].StartsWith("Q8A")).Select(r => r[3] + "/" + r[4]).ToArray();
                };
                // Status 12 shows as 订单付款 and 13 as 订单失效; list entry 1 selects paid orders, 6
                // lapsed ones.
                Assert.Equal(new[] { "Q8A2/订单付款" }, search(1));
                Assert.Equal(new[] { "Q8A1/订单失效" }, search(6));
                // The expected order puts the later-created order first.
                Assert.Equal(new[] { "Q8A2/订单付款", "Q8A1/订单失效" }, search(0));
            }
            finally
            {
                Clean(db, "Q8A%");
                BrdgWin.Close(form);
            }
        }

        // 清空订单, once confirmed, deletes every stored order.
        [Fact]
        public void ClearDeletesAllOrdersOnceConfirmed()
        {
            AliBridgeSmpForm form = BrdgWin.Open(WindowConvertTests.NewUser("odr"), "");
            DBAccessSvcAliOdr db = BrdgWin.Get<DBAccessSvcAliOdr>(form, "dbSvcAliOdr");
            try
            {
                string e;
                db.insertOrder(new AlimamaOrder { taobaoTradeId = "C8A1" }, out e);
                // BeginInvoke keeps the test thread free while the window waits on its
                // confirmation box.
                form.BeginInvoke(new Action(() => BrdgWin.Click(form, "buttonClrAliOdrDb_Click")));
                BrdgWin.AnswerOk();
                // Clearing ends by compacting the store, which this status reports.
                BrdgWin.Until(() => BrdgWin.Status(form).Contains("优化数据库成功！"));
                Assert.Empty(db.selectOrderBySql("select * from aliorder", out e));
            }
            finally
            {
                BrdgWin.Close(form);
            }
        }

        // The order task the heartbeat hands a sub-account whose main-account box is empty; the upload is refused,
        // so the task stays and no completion is reported.
        [Fact]
        public void RefusedOrderUploadKeepsTheTask()
        {
            string user = WindowConvertTests.NewUser("odr"), main = user + "m";
            string odrApi = "http://" + CUtil.QY_SEVER_HOST + ":80/ordercmb.php", tmp = Path.Combine(BrdgWin.Config, "临时文件夹");
            HttpService http = new HttpService();
            AliBridgeSmpForm form = BrdgWin.Open(user, "");
            try
            {
                http.post(odrApi, "type=setmainacc&user=" + user + "&puser=" + main);
                // The task is set for the main account, whose sub-account this user has just
                // become.
                Assert.Equal("result=ok", http.post(odrApi, "type=addtask&puser=" + main));
                // The heartbeat can take a while to hand out the task and write the zip, so the
                // wait is up to 150 s.
                BrdgWin.Until(() => Directory.GetFiles(tmp, user + "_*.zip").Length > 0, 150);
                // Gives the refused upload time to finish before the status is checked.
                Thread.Sleep(3000);
                Assert.DoesNotContain("上传该帐号的订单完成！", BrdgWin.Status(form));
                Assert.Equal(1, BrdgWin.Get<UserAgent>(form, "userAgent").ordertask);
            }
            finally
            {
                foreach (string zip in Directory.GetFiles(tmp, user + "_*.zip")) File.Delete(zip);
                BrdgWin.Close(form);
            }
        }

        // 设定主账号 makes the typed account this one's main account; 收集子账号订单 asks the sub-accounts
        // for their orders, and the orders a sub-account uploaded are kept under its Alimama account (the heartbeat's orderdltask).
        [Fact]
        public void MainAccountAndSubAccountOrders()
        {
            // Ticks make the three account names new on every run.
            string user = "odr8a" + DateTime.Now.Ticks, main = user + "m", sub = user + "s";
            string odrApi = "http://" + CUtil.QY_SEVER_HOST + ":80/ordercmb.php";
            HttpService http = new HttpService();
            AliBridgeSmpForm form = BrdgWin.Open(user, "");
            DBAccessSvcAliOdr db = BrdgWin.Get<DBAccessSvcAliOdr>(form, "dbSvcAliOdr");
            string zip = Path.Combine(BrdgWin.Config, "临时文件夹", sub + ".zip");
            try
            {
                // Before any account names it as main, the server has no sub-account to hand the
                // task to.
                Assert.Equal("result=nosubacc", http.post(odrApi, "type=addtask&puser=" + main));
                BrdgWin.Text(form, "textBoxOrderMainAcc", main);
                BrdgWin.Click(form, "buttonSetMainAcc_Click");
                Assert.Equal("result=ok", http.post(odrApi, "type=addtask&puser=" + main));

                // The sub-account's main account is the window's user, so the window collects its
                // orders.
                http.post(odrApi, "type=setmainacc&user=" + sub + "&puser=" + user);
                BrdgWin.Click(form, "buttonCoSubOrder_Click");
                BrdgWin.Until(() => BrdgWin.Status(form).Contains("开启收集子帐号线程"));
                Assert.False(BrdgWin.Get<Button>(form, "buttonCoSubOrder").Enabled);

                // Expected back as order S8A1 under Alimama account mamaS.
                File.WriteAllBytes(zip, CharTool.Compress("mamaS\rS8A1\t5208\t12\t10.00\t1.00\t\t2020-01-01 10:00:00\n\r5208\t子账号的商品\n", Encoding.UTF8));
                HttpRequestClient up = new HttpRequestClient();
                up.SetFieldValue("data", "type=uploadfile&pusername=" + user);
                up.SetFieldValue("upfile", zip, "application/octet-stream");
                string rst;
                up.Upload("http://" + CUtil.QY_SEVER_HOST + "/ordercmbupfile.php", out rst);
                Assert.Equal("ok", rst);
                // Called directly rather than waiting for the heartbeat's orderdltask.
                BrdgWin.Call(form, "downloadSubAliOrder");
                Assert.Equal(new[] { "S8A1/mamaS" }, Ids(db, "S8A1"));
            }
            finally
            {
                File.Delete(zip);
                Clean(db, "S8A1");
                BrdgWin.Close(form);
            }
        }
    }
}
