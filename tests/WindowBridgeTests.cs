using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using common;
using Xunit;
using 鹊桥采集;

namespace tests
{
    /// <summary>
    /// The main window running its message loop on its own STA thread (saved account, given config.ini); members are
    /// reached by reflection and the window's methods run on its thread, as its controls would run them. Each test signs in
    /// as an account of its own: the threads of an earlier test's window live on, and a second sign-in of their account
    /// makes them ask for the password again in a dialog of their own (showOnlineNumber).
    /// </summary>
    static class BrdgWin
    {
        /// <summary>
        /// These flags reach the form's private instance fields and handlers as well as public
        /// ones.
        /// </summary>
        const BindingFlags ALL = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
        public static string Config = Path.Combine(Application.StartupPath, "config");

        public static AliBridgeSmpForm Open(string user, string ini)
        {
            // account.txt holds the user, then the password. config.ini names the same account
            // with auto-login, so start-up signs in without a dialog.
            File.WriteAllText(Path.Combine(Config, "account.txt"), user + "\npwd\n");
            File.WriteAllText(Path.Combine(Config, "config.ini"), "alimamaAccount=" + user + "\r\ncheckBoxAutoLogin=1\r\n" + ini);
            AliBridgeSmpForm form = null;
            ManualResetEvent shown = new ManualResetEvent(false);
            // The form is created on this thread, so its controls belong to it and every other
            // thread must Invoke.
            Thread t = new Thread(() => { form = new AliBridgeSmpForm(); form.Shown += (s, e) => shown.Set(); Application.Run(form); });
            // WinForms controls, the clipboard and the browser control need an STA thread.
            t.SetApartmentState(ApartmentState.STA);
            // Windows of earlier tests stay open; as background threads they cannot keep the test
            // process alive.
            t.IsBackground = true;
            t.Start();
            bool ok = shown.WaitOne(120000);
            // Both files are only needed through start-up, and each Open writes them again.
            File.Delete(Path.Combine(Config, "account.txt"));
            File.Delete(Path.Combine(Config, "config.ini"));
            Assert.True(ok, "the window did not open");
            AlimamaSvcTests.RestoreAppSettings();
            // Tests start from a window whose start-up sign-in has finished.
            Until(() => Status(form).Contains("【登录成功】")); // the start-up's Alimama sign-in
            return form;
        }

        /// <summary>
        /// GetField gives null for a misspelt name, which ends here in a NullReferenceException.
        /// </summary>
        public static T Get<T>(object o, string name) { return (T)o.GetType().GetField(name, ALL).GetValue(o); }
        public static void Set(object o, string name, object v) { o.GetType().GetField(name, ALL).SetValue(o, v); }
        public static T On<T>(Control c, Func<T> f) { return (T)c.Invoke(f); }

        public static object Call(AliBridgeSmpForm form, string method, params object[] args)
        {
            // The method is found by name alone and runs on the window's thread, as a control
            // event would run it.
            return form.Invoke(new Func<object>(() => typeof(AliBridgeSmpForm).GetMethod(method, ALL).Invoke(form, args)));
        }

        /// <summary>
        /// Handlers get the usual event signature: a null sender and EventArgs.Empty.
        /// </summary>
        public static void Click(AliBridgeSmpForm form, string handler) { Call(form, handler, null, EventArgs.Empty); }

        public static void Text(AliBridgeSmpForm form, string control, string text) { form.Invoke(new Action(() => Get<Control>(form, control).Text = text)); }

        public static void Until(Func<bool> done, int seconds = 90)
        {
            // Polls every 100 ms, ten times a second. The check after the loop lets a condition
            // that turns true on the last try pass.
            for (int i = 0; i < seconds * 10 && !done(); i++) Thread.Sleep(100);
            Assert.True(done(), "timed out");
        }

        /// <summary>Answers the message box the window shows with OK.</summary>
        public static void AnswerOk()
        {
            // The box is found by its type name among all open forms, whichever thread owns them.
            Func<Form> box = () => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm");
            Until(() => box() != null);
            Form b = box();
            // Setting DialogResult on a modal form closes it; this is done on the box's own
            // thread.
            b.Invoke(new Action(() => b.DialogResult = DialogResult.OK));
        }

        public static string[][] Rows(AliBridgeSmpForm form, string grid)
        {
            DataGridView g = Get<DataGridView>(form, grid);
            // Cells are read on the grid's thread; a null value becomes an empty string.
            return On(g, () => g.Rows.Cast<DataGridViewRow>().Select(r => r.Cells.Cast<DataGridViewCell>().Select(c => c.Value + "").ToArray()).ToArray());
        }

        public static string Status(AliBridgeSmpForm form) { RichTextBox r = Get<RichTextBox>(form, "richTextBoxSts"); return On(r, () => r.Text); }

        /// <summary>
        /// ExitThread ends the message loop that Open started, so the window's thread can finish.
        /// </summary>
        public static void Close(AliBridgeSmpForm form) { form.Invoke(new Action(() => { form.Dispose(); Application.ExitThread(); })); }
    }

    public class WindowBridgeTests
    {
        /// <summary>
        /// The bridge pid names the folder under 鹊桥数据 where the event files are written.
        /// </summary>
        const string INI = "alimamaCmPid=mm_1_22_333\r\nalimamaBrdgPid=mm_1_22_555\r\n";
        static string dbFile = Path.Combine(BrdgWin.Config, "alibridge.db");

        static void Clean(DBSqlLiteSvcAliBrdg db, string like)
        {
            string e;
            // Items go before the events; the like pattern lets one call clear every event a test
            // used.
            db.updateBySql("delete from bridgeitem where eventId like '" + like + "'", out e);
            db.updateBySql("delete from bridgeinfo where eventId like '" + like + "'", out e);
        }

        static int Committed(string eventId)
        {
            // A second connection sees only committed rows, so a transaction the window left open
            // would show here as zero items.
            DBSqlLiteSvcAliBrdg other = new DBSqlLiteSvcAliBrdg();
            string e;
            int n = other.selectBridgeItemsByEventId(eventId, "", out e).Count;
            other.conn.Close();
            return n;
        }

        // With admin.txt the smart collection is on; it keeps every running event and the items paying at least 最低佣金.
        // A run stopped by a failed write keeps what it collected before and gives the buttons back.
        [Fact]
        public void SmartCollectKeepsEventsAndItemsAboveTheLowestCommission()
        {
            string admin = Path.Combine(Application.StartupPath, "admin.txt");
            // The empty admin.txt only has to exist while the window starts, so it is deleted
            // right after Open.
            File.WriteAllText(admin, "");
            AliBridgeSmpForm form = BrdgWin.Open(WindowConvertTests.NewUser("brdg"), INI);
            File.Delete(admin);
            DBSqlLiteSvcAliBrdg db = BrdgWin.Get<DBSqlLiteSvcAliBrdg>(form, "dbSvcAliBrdg");
            Button stt = BrdgWin.Get<Button>(form, "buttonStt");
            string block = Path.Combine(BrdgWin.Config, "鹊桥数据", "mm_1_22_555", "E1002.json");
            try
            {
                Assert.True(stt.Enabled);
                Clean(db, "E1%");
                File.Delete(block);
                // A directory at the file's path makes writing E1002.json fail.
                Directory.CreateDirectory(block); // E1002's file cannot be written: the run stops there, keeping E1001
                BrdgWin.Click(form, "buttonStt_Click");
                BrdgWin.Until(() => stt.Enabled);
                // With the directory gone, the second run can write E1002's file and commit it.
                Directory.Delete(block);
                Assert.Contains("保存鹊桥数据失败！", BrdgWin.Status(form));
                Assert.Equal(1, Committed("E1001"));
                BrdgWin.Click(form, "buttonStt_Click");
                BrdgWin.Until(() => stt.Enabled);
                string e;
                Assert.Equal(11, db.selectBridgeInfos("select * from bridgeinfo where eventId like 'E1%'", out e).Count);
                Assert.Equal(new[] { "E1001", "E1002" }, db.selectBridgeItemsByItemId("520000001", "order by eventId", out e).Cast<AliBridgeItem>().Select(i => i.eventId));
                Assert.Empty(db.selectBridgeItemsByItemId("520000002", "", out e)); // 25% < 30%
                Assert.Equal(1, Committed("E1002"));
                Assert.True(File.Exists(Path.Combine(BrdgWin.Config, "鹊桥数据", "mm_1_22_555", "E1002.json")));
            }
            finally
            {
                // This still runs when an assertion failed before the directory was removed.
                if (Directory.Exists(block)) Directory.Delete(block);
                Clean(db, "E1%");
                BrdgWin.Close(form);
            }
        }

        // One event by its ID, all its items whatever their commission; an unknown ID or a failed file write
        // leaves no transaction open and gives the button back, so what is collected after it is committed.
        [Fact]
        public void CollectByIdKeepsAllItemsOfTheEventAfterAnUnknownId()
        {
            AliBridgeSmpForm form = BrdgWin.Open(WindowConvertTests.NewUser("brdg"), INI);
            DBSqlLiteSvcAliBrdg db = BrdgWin.Get<DBSqlLiteSvcAliBrdg>(form, "dbSvcAliBrdg");
            Button dl = BrdgWin.Get<Button>(form, "buttonDlByBrdgID");
            string block = Path.Combine(BrdgWin.Config, "鹊桥数据", "mm_1_22_555", "E1003.json");
            try
            {
                Clean(db, "E1003");
                File.Delete(block);
                Directory.CreateDirectory(block); // the first E1003 cannot write its file
                // The first E1003 fails on its file, E9999 is unknown, and only the last E1003 can
                // succeed. A count of one shows that neither failure left its transaction open.
                foreach (string id in new[] { "E1003", "E9999", "E1003" })
                {
                    BrdgWin.Text(form, "textBoxManulBrdgId", id);
                    BrdgWin.Click(form, "buttonDlByBrdgID_Click");
                    BrdgWin.Until(() => dl.Enabled);
                    // The block only lasts for the first pass.
                    if (Directory.Exists(block)) Directory.Delete(block);
                }
                Assert.Equal(1, Committed("E1003"));
                string e;
                Assert.Equal(10, ((AliBridgeItem)db.selectBridgeItemsByEventId("E1003", "", out e)[0]).actCmsRate); // 20% of a 50% share
            }
            finally
            {
                if (Directory.Exists(block)) Directory.Delete(block);
                Clean(db, "E1003");
                BrdgWin.Close(form);
            }
        }

        // An export that fails (here the uploader is not installed) gives 保存到服务器 back.
        [Fact]
        public void FailedExportGivesTheSaveButtonBack()
        {
            string tool = Path.Combine(Application.StartupPath, "自动上传数据");
            // With the uploader folder moved aside the export must fail; finally puts the folder
            // back.
            Directory.Move(tool, tool + ".off");
            AliBridgeSmpForm form = BrdgWin.Open(WindowConvertTests.NewUser("brdg"), INI);
            Button save = BrdgWin.Get<Button>(form, "buttonSaveToSvr");
            try
            {
                // With the box checked, the export goes on to the upload step that fails.
                form.Invoke(new Action(() => BrdgWin.Get<CheckBox>(form, "checkBoxLoadDataNow").Checked = true));
                BrdgWin.Click(form, "buttonSaveToSvr_Click");
                BrdgWin.Until(() => save.Enabled);
                Assert.Contains("[loadData]出错", BrdgWin.Status(form));
                Assert.Equal("保存到服务器", BrdgWin.On(save, () => save.Text));
            }
            finally
            {
                Directory.Move(tool + ".off", tool);
                BrdgWin.Close(form);
            }
        }

        // 优化数据库 compacts the bridge store.
        [Fact]
        public void CompressShrinksTheBridgeStore()
        {
            AliBridgeSmpForm form = BrdgWin.Open(WindowConvertTests.NewUser("brdg"), INI);
            DBSqlLiteSvcAliBrdg db = BrdgWin.Get<DBSqlLiteSvcAliBrdg>(form, "dbSvcAliBrdg");
            Button compress = BrdgWin.Get<Button>(form, "buttonCompressDb");
            try
            {
                string e;
                // 300 titles of 500 one-byte characters give about 150,000 bytes of rows. Deleting
                // them leaves that space inside the file for compacting to reclaim.
                for (int i = 0; i < 300; i++) db.insertBridgeItem(new AliBridgeItem { eventId = "C8A", itemId = "i" + i, itemTitle = new string('x', 500) }, out e);
                Clean(db, "C8A");
                // Taken after the delete, because a SQLite delete alone does not shrink the file
                // by default.
                long before = new FileInfo(dbFile).Length;
                BrdgWin.Click(form, "buttonCompressDb_Click");
                BrdgWin.Until(() => compress.Enabled);
                Assert.True(new FileInfo(dbFile).Length < before);
            }
            finally
            {
                BrdgWin.Close(form);
            }
        }

        // The move copies the old store into the SQLite one (rows an interrupted move copied already are
        // passed over), empties the old store and says so.
        [Fact]
        public void MoveCopiesTheOldStoreAndEmptiesIt()
        {
            AliBridgeSmpForm form = BrdgWin.Open(WindowConvertTests.NewUser("brdg"), INI);
            DBSqlLiteSvcAliBrdg db = BrdgWin.Get<DBSqlLiteSvcAliBrdg>(form, "dbSvcAliBrdg");
            Type t = typeof(DBSqlLiteSvcAliBrdg).Assembly.GetType("鹊桥采集.DBAccessSvcAliBrdg");
            object old = Activator.CreateInstance(t);
            Func<string, object[], object> call = (m, a) => t.GetMethod(m).Invoke(old, a);
            try
            {
                string e;
                AliBridgeItem item = new AliBridgeItem { eventId = "M8A", itemId = "it1", itemTitle = "旧商品" };
                call("insertBridgeItem", new object[] { item, null });
                call("insertBridgeInfo", new object[] { new AliBridgeInfo { eventId = "M8A", endTime = 20301231, shareRate = 50 }, null });
                // The same item already in the SQLite store acts as a row copied by an interrupted
                // move. The single row found later shows it was passed over.
                db.insertBridgeItem(item, out e);
                // checkMove gives false after a move; the message it shows is answered next.
                Assert.False((bool)BrdgWin.Call(form, "checkMove"));
                BrdgWin.AnswerOk(); // 数据移植完成，重启软件！
                // A fresh instance reads the old store as the move left it.
                old = Activator.CreateInstance(t);
                Assert.Equal(20301231, ((AliBridgeInfo)db.selectBridgeInfoByEventId("M8A", out e)[0]).endTime);
                Assert.Single(db.selectBridgeItemsByEventId("M8A", "", out e));
                // The one-slot array fills the out parameter.
                Assert.True((bool)call("isMoved", new object[1]));
                Assert.Empty((ArrayList)call("selectBridgeInfos", new object[] { "select * from bridgeinfo", null }));
            }
            finally
            {
                Clean(db, "M8A");
                BrdgWin.Close(form);
                // The old store file is removed so later windows find nothing to move.
                File.Delete(Path.Combine(BrdgWin.Config, "鹊桥数据.mdb"));
            }
        }

        // The four bridge searches fill the grid in initdataBrdgGridView's columns (share and end date from the event).
        [Fact]
        public void SearchesFillTheBridgeGrid()
        {
            AliBridgeSmpForm form = BrdgWin.Open(WindowConvertTests.NewUser("brdg"), INI);
            DBSqlLiteSvcAliBrdg db = BrdgWin.Get<DBSqlLiteSvcAliBrdg>(form, "dbSvcAliBrdg");
            try
            {
                string e;
                db.insertBridgeInfo(new AliBridgeInfo { eventId = "S8A1", shareRate = 50, endTime = 20301231 }, out e);
                db.insertBridgeInfo(new AliBridgeInfo { eventId = "S8A2", shareRate = 40, endTime = 20301230 }, out e);
                db.insertBridgeItem(new AliBridgeItem { eventId = "S8A1", itemId = "81", itemTitle = "八A保温杯", commissionRate = 60, actCmsRate = 30, mall = 1, startTime = 20301201 }, out e);
                // The keyword search shows item 81 under S8A2, whose commissionRate is 99 against
                // 60, although its actCmsRate is lower (29.6 against 30). A lowest commission of
                // 90 likewise keeps only S8A2.
                db.insertBridgeItem(new AliBridgeItem { eventId = "S8A2", itemId = "81", itemTitle = "八A保温杯", commissionRate = 99, actCmsRate = 29.6, startTime = 20301202 }, out e);
                db.insertBridgeItem(new AliBridgeItem { eventId = "S8A1", itemId = "82", itemTitle = "八A雨伞", commissionRate = 10, actCmsRate = 5, startTime = 20301201 }, out e);
                Func<string, string, string[][]> search = (text, button) =>
                {
                    BrdgWin.Text(form, "textBoxSchBrdg", text);
                    BrdgWin.Click(form, button);
                    return BrdgWin.Rows(form, "dataGridViewBrdg");
                };
                // The item search takes the ID out of a full link, ignoring the other parameters.
                string[][] rows = search("https://item.taobao.com/item.htm?id=81&spm=1", "buttonSchByItemId_Click");
                // Columns: 天猫 comes from mall = 1; 60, 50 and 30 are the item's rate, the event's
                // share and the actual rate. The yyyyMMdd numbers are shown as dates.
                Assert.Equal(new[] { "S8A1", "81", "天猫", "八A保温杯", "60", "50", "30", "0", "0", "0", "2030-12-01", "2030-12-31" }, rows[0]);
                Assert.Equal("S8A2", rows[1][0]);
                Assert.Equal(new[] { "81", "82" }, search("S8A1", "buttonSchByBrdgId_Click").Select(r => r[1]));
                rows = search("八A", "buttonSchByKW_Click"); // one row an item, the event paying most
                Assert.Equal(new[] { "S8A2/81", "S8A1/82" }, rows.Select(r => r[0] + "/" + r[1]));
                BrdgWin.Text(form, "textBoxLowestCms", "90");
                Assert.Equal(new[] { "S8A2" }, search("", "buttonSchByCms_Click").Select(r => r[0]));
            }
            finally
            {
                Clean(db, "S8A%");
                BrdgWin.Close(form);
            }
        }
    }
}
