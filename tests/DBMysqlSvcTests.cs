using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using common;
using MySql.Data.MySqlClient;
using Xunit;

namespace tests
{
    // Against MariaDB here: OrderManage at db.orders.example (common/sql/OrderManage.sql), zzh at localhost.
    public class DBMysqlSvcTests
    {
        /// <summary>
        /// Ticks modulo 10^8 give at most eight digits, so int.Parse(U) always fits in an int; e.g.
        /// ticks ending in 123456789 give "23456789". Tying every test row to U keeps concurrent
        /// runs apart and lets cleanup find exactly those rows.
        /// </summary>
        static readonly string U = (DateTime.Now.Ticks % 100000000).ToString();
        readonly DBMysqlSvc db = new DBMysqlSvc();
        /// <summary>
        /// Receives the error text of the last call; it is the assertion message wherever a call
        /// must succeed.
        /// </summary>
        string e;

        /// <summary>
        /// Runs raw setup or cleanup SQL and fails the test with the store's own error text.
        /// </summary>
        void Sql(string s) { Assert.True(db.updateGiftOrderBySql(s, out e), e); }

        [Fact]
        public void Users()
        {
            // The dictionary maps uid to mingzi; username is read but not used as the value.
            var d = db.selectAllUsers("select 'u1' uid,'a' username,'甲' mingzi union all select 'u2','b','乙'", out e);
            Assert.Equal("甲", d["u1"]);
            Assert.Equal(2, d.Count);
            // A repeated uid fails the whole call: it returns null, not a partial dictionary, and
            // e names ArgumentException.
            Assert.Null(db.selectAllUsers("select 'u1' uid,'a' username,'甲' mingzi union all select 'u1','b','乙'", out e));
            Assert.Contains("ArgumentException", e);
            // With several rows the last uid wins, so "u2" and not "u1".
            Assert.Equal("u2", db.selectByXingming("select 'u1' uid union all select 'u2'", out e));
        }

        [Fact]
        public void GiftOrders()
        {
            // The leading "9" keeps qqnum apart from the product and IP rows of other tests, which
            // also use U.
            string q = "9" + U, sel = "select * from giftorder where qqnum='" + q + "'";
            try
            {
                // The one-letter prefixes g, h and x let the cleanup pattern '_' + q match all
                // three groups. g and h share the owner mellevel; x has another owner.
                Sql("insert into qqgroup values('g" + q + "','mellevel'),('h" + q + "','mellevel'),('x" + q + "','other')");
                // Invites per group are g: 2, h: 1, x: 3.
                Sql("insert into qqgroupinvite values('g" + q + "','" + q + "','1'),('g" + q + "','" + q + "','2'),('h" + q + "','" + q + "','3'),"
                    + "('x" + q + "','" + q + "','4'),('x" + q + "','" + q + "','5'),('x" + q + "','" + q + "','6')");
                // gid 999999 is ignored because the store assigns gid. Inserting the same object
                // twice gives two rows with consecutive gids.
                var o = new GiftOrder { gid = 999999, odatatime = 201905061230, giftsts = 1, qqnum = q, uname = "张三", giftname = "杯子" };
                Assert.True(db.insertGiftOrder(o, out e), e);
                Assert.True(db.insertGiftOrder(o, out e), e);
                var l = db.selectGiftOrder(sel + " order by gid", out e);
                GiftOrder g = (GiftOrder)l[0];
                Assert.Equal(g.gid + 1, ((GiftOrder)l[1]).gid);
                Assert.NotEqual(999999, g.gid);
                // odatatime is changed here only to show that updateGiftOrder leaves it alone; the
                // check below still expects the inserted value.
                g.giftsts = 2; g.giftaddr = "北京"; g.odatatime = 1;
                Assert.True(db.updateGiftOrder(g, out e), e);
                Sql("update giftorder set giftrmk='r' where gid=" + g.gid);
                var u = (GiftOrder)db.selectGiftOrder(sel + " and gid=" + g.gid, out e)[0];
                // Boxed values are compared with Equals, so the types matter: giftsts comes back
                // as int and odatatime as long.
                Assert.Equal(new object[] { 2, "北京", "r", 201905061230L }, new object[] { u.giftsts, u.giftaddr, u.giftrmk, u.odatatime });
                // invitenum: the inviter's best group among those owned by mellevel (g: 2; x has 3 but another owner)
                var x = (GiftExport)db.exportGift(sel, out e)[0];
                // date is built from the first eight digits of odatatime as year年month月day日.
                Assert.Equal(new object[] { 2, "2019年05月06日", "张三", "杯子" }, new object[] { x.invitenum, x.date, x.uname, x.giftname });
                // each export gives its reader's connection back: repeated exports hold no more server connections
                Func<object> held = () => { using (var c = db.getCon2()) return new MySqlCommand("select count(*) from information_schema.processlist where user='db_user'", c).ExecuteScalar(); };
                // The helper opens and disposes its own connection, so it adds nothing to the
                // count it takes.
                object before = held();
                // If each export kept its reader's connection open, the count would rise by two.
                db.exportGift(sel, out e); db.exportGift(sel, out e);
                Assert.Equal(before, held());
                // a failed group count (-1) aborts the export with null
                Sql("rename table qqgroup to qqgroup_off");
                // The error text names the missing table. The finally block restores it so that
                // the cleanup below can run.
                try { Assert.Null(db.exportGift(sel, out e)); Assert.Contains("qqgroup", e); }
                finally { Sql("rename table qqgroup_off to qqgroup"); }
            }
            finally
            {
                Sql("delete from giftorder where qqnum='" + q + "'");
                // '_' matches exactly one character, the g, h or x prefix.
                Sql("delete from qqgroup where qqgroup like '_" + q + "'");
                Sql("delete from qqgroupinvite where inviteqq='" + q + "'");
            }
        }

        [Fact]
        public void IpRecordAndIdCheck()
        {
            int pc = int.Parse(U);
            string id = "id" + U;
            try
            {
                // Two inserts for one pcno leave a single row that holds the later ip.
                Assert.True(db.insertIPRecord(pc, "10.0.0.1", out e), e);
                Assert.True(db.insertIPRecord(pc, "10.0.0.2", out e), e);
                string r = db.selectByXingming("select concat(count(*),' ',max(ip),' ',max(dt)) uid from iprecord where pcno=" + pc, out e);
                // dt starts with today's yyMMdd.
                Assert.StartsWith("1 10.0.0.2 " + DateTime.Now.ToString("yyMMdd"), r);
                Assert.Equal(21, r.Length);
                Assert.False(db.checkId(id, out e));
                // An unknown id is not an error: the result is false and e stays empty.
                Assert.Equal("", e);
                Assert.True(db.insertId(id, out e), e);
                Assert.True(db.checkId(id, out e));
            }
            finally
            {
                Sql("delete from iprecord where pcno=" + pc);
                Sql("delete from idcheck where cid='" + id + "'");
            }
        }

        [Fact]
        public void ItemPromotions()
        {
            // w is the one filter shared by every query and by the cleanup.
            string a = "甲" + U, b = "乙" + U, w = " from itempromot where empname in ('" + a + "','" + b + "')";
            DateTime t = new DateTime(2020, 1, 2, 13, 4, 5);
            try
            {
                // oid 999999 is ignored; the store assigns consecutive oids. The third argument
                // sets uid, and without it uid comes back "".
                var p = new Itempromot { oid = 999999, empname = a, amount = 12.5f, sts = 1, adddate = t, prodate = t, cmpdate = t };
                Assert.True(db.insertItempromot(p, out e, "u" + U), e);
                // The same object is reinserted, so a's total becomes 12.5 + 1 = 13.5.
                p.amount = 1;
                Assert.True(db.insertItempromot(p, out e), e);
                p.empname = b; p.amount = 3;
                Assert.True(db.insertItempromot(p, out e), e);
                var l = db.selectItempromot("select *" + w + " order by oid", out e);
                var f = (Itempromot)l[0];
                // The float amount and the adddate, to the second, survive the round trip.
                Assert.Equal(new object[] { f.oid + 1, 12.5f, t }, new object[] { ((Itempromot)l[1]).oid, f.amount, f.adddate });
                f.remark = "完成"; f.sts = 2; f.cmpdate = t.AddDays(1);
                Assert.True(db.updateItempromot(f, out e), e);
                var u = (Itempromot)db.selectItempromot("select *" + w + " and oid=" + f.oid, out e)[0];
                Assert.Equal(new object[] { "完成", 2, t.AddDays(1) }, new object[] { u.remark, u.sts, u.cmpdate });
                var m = db.selectItempromot2("select empname,sum(amount) amount" + w + " group by empname order by amount desc", out e);
                // Sums come back as double, with the highest first.
                Assert.Equal(new object[] { a, 13.5, b, 3.0 }, m.Cast<JiedanMoneyRank>().SelectMany(r => new object[] { r.empname, r.amount }));
                var c = db.selectItempromot3("select empname,count(*) count" + w + " group by empname order by count desc", out e);
                // Counts come back as int: a has two rows, b has one.
                Assert.Equal(new object[] { a, 2, b, 1 }, c.Cast<JiedanOrderRank>().SelectMany(r => new object[] { r.empname, r.count }));
                var s = db.selectItempromotAmount("select uid,sum(amount) amount" + w + " group by uid order by uid", out e);
                // The two rows without a uid sum to 1 + 3 = 4.0 under "". "" sorts before "u" + U.
                Assert.Equal(new object[] { "", 4.0, "u" + U, 12.5 }, s.Cast<ItempromotAmount>().SelectMany(r => new object[] { r.uid, r.amount }));
            }
            finally { Sql("delete" + w); }
        }

        [Fact]
        public void UpdateProductUrlRewritesZzhAndShowsBox()
        {
            int pid = int.Parse(U);
            try
            {
                // The row on the main connection supplies the id. The pid-only row on getCon2 is
                // the one that receives the rewritten URLs.
                Sql("insert into product values(" + pid + ",'" + U + "')");
                using (var c = db.getCon2()) new MySqlCommand("insert into product(pid) values(" + pid + ")", c).ExecuteNonQuery();
                // MessageBox "完成" is modal and blocks under Mono/xvfb until closed, so run it on a thread and close the box.
                var th = new Thread(db.updateProductUrl) { IsBackground = true };
                th.Start();
                Form box = null;
                // The box is looked for every 100 ms, up to 100 times, so for at most about 10 s.
                for (int i = 0; i < 100 && box == null; i++)
                {
                    Thread.Sleep(100);
                    box = Application.OpenForms.Cast<Form>().FirstOrDefault(x => x.GetType().Name == "MessageBoxForm");
                }
                Assert.NotNull(box);
                // The form belongs to the worker thread, so Close must run there through Invoke.
                box.Invoke((MethodInvoker)box.Close);
                // After the box closes, updateProductUrl must return within 5 s.
                Assert.True(th.Join(5000));
                using (var c = db.getCon2())
                    Assert.Equal("http://item.taobao.com/item.htm?id=" + U + " http://item.taobao.com/item.htm?id=" + U,
                        new MySqlCommand("select concat(ClickUrl,' ',EliteUrl) from product where pid=" + pid, c).ExecuteScalar());
            }
            finally
            {
                Sql("delete from product where pid=" + pid);
                // Both databases hold a row for pid, so both are cleaned.
                using (var c = db.getCon2()) new MySqlCommand("delete from product where pid=" + pid, c).ExecuteNonQuery();
            }
        }

        [Fact]
        public void ErrorsComeBackThroughErrMsg()
        {
            // caller SQL passes through String.Format: "{{" gives "{", a lone brace fails the call
            Assert.Equal("{a}", db.selectByXingming("select '{{a}}' uid", out e));
            // A failed call returns null, not an empty dictionary.
            Assert.Null(db.selectAllUsers("select '{a}' uid,'' username,'' mingzi", out e));
            Assert.Contains("FormatException", e);
            // "" both for no row and for an error; only errMsg tells them apart
            Assert.Equal("", db.selectByXingming("select 'a' uid from dual where 1=0", out e));
            Assert.Equal("", e);
            // A missing table yields the same "" as an empty result; only the non-empty e differs.
            Assert.Equal("", db.selectByXingming("select uid from nosuchtable", out e));
            Assert.NotEqual("", e);
            Assert.False(db.updateGiftOrderBySql("update nosuchtable set a=1", out e));
            Assert.NotEqual("", e);
            // one NULL amount loses the whole ranking
            Assert.Null(db.selectItempromot2("select 'a' empname,1 amount union all select 'b',null", out e));
        }
    }
}
