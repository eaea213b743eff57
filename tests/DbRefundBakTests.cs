using System;
using System.IO;
using MySql.Data.MySqlClient;
using Xunit;
using 鹊桥采集;

namespace tests
{
    public class DbRefundBakTests
    {
        /// <summary>Runs SQL as root on the local MariaDB.</summary>
        internal static void Mysql(string sql)
        {
            // This connects as root with an empty password. No database is named, so scripts
            // choose one themselves with use.
            using (MySqlConnection c = new MySqlConnection("server=127.0.0.1;uid=root;pwd=;Character Set=utf8"))
            {
                c.Open();
                // The whole script goes through one command, semicolon-separated statements
                // included.
                new MySqlCommand(sql, c).ExecuteNonQuery();
            }
        }

        static void KeepsRefunds(DBSvcRefundBak db)
        {
            string e;
            // The quote in qq survives, since the select with a doubled quote finds it. The quote
            // and tab in remark are dropped, so "it's\tok" reads back as "itsok".
            Assert.True(db.insertRefund(new Refund { qq = "q'1", refundamount = 2.5f, refunddatetime = "202401020304", remark = "it's\tok" }, out e), e);
            Refund r = (Refund)db.selectRefundQQ("select * from refund where qq='q''1'", out e)[0];
            Assert.Equal(2.5f, r.refundamount);
            Assert.Equal("itsok", r.remark);
            Assert.True(db.updateRefund("update refund set updflg=1 where ID=" + r.ID, out e), e);
            Assert.Equal(1, ((Refund)db.selectRefundQQ("select * from refund", out e)[0]).updflg);
            Assert.True(db.updateBySql("delete from refund where updflg=1", out e), e);
            Assert.Empty(db.selectRefundQQ("select * from refund", out e));
            // A failing query returns null and leaves the message in e instead of throwing.
            Assert.Null(db.selectRefundQQ("select * from nosuchtable", out e));
            Assert.NotEqual("", e);
        }

        [Fact]
        public void AccessRefundStore()
        {
            DBAccessSvcRefundBak db = new DBAccessSvcRefundBak(Directory.GetCurrentDirectory() + "\\config\\refundbak.mdb");
            try
            {
                KeepsRefunds(db);
                // Queries still work after closeConn.
                db.closeConn();
                string e;
                Assert.Empty(db.selectRefundQQ("select * from refund", out e));
            }
            finally
            {
                db.closeConn();
                File.Delete("config/refundbak.mdb");
            }
        }

        [Fact]
        public void MysqlRefundStore()
        {
            Mysql("drop database if exists refundbak_test; create database refundbak_test character set utf8mb4; use refundbak_test; " + File.ReadAllText("config/refundbak.sql"));
            try
            {
                DBMysqlSvcRefundBak db = new DBMysqlSvcRefundBak("127.0.0.1", "root", "", "refundbak_test");
                KeepsRefunds(db);
                db.closeConn();
            }
            finally
            {
                Mysql("drop database refundbak_test");
            }
        }

        [Fact]
        public void MissingStoresFail()
        {
            string e;
            // The missing folder is only noticed on the first query and is reported through e. The
            // same object succeeds once the folder holds refundbak.sql.
            DBAccessSvcRefundBak later = new DBAccessSvcRefundBak(Directory.GetCurrentDirectory() + "\\nosuchdir\\refundbak.mdb");
            Assert.Null(later.selectRefundQQ("select * from refund", out e));
            Assert.Contains("Could not find file", e);
            Directory.CreateDirectory("nosuchdir");
            File.Copy("config/refundbak.sql", "nosuchdir/refundbak.sql");
            try
            {
                Assert.True(later.selectRefundQQ("select * from refund", out e) != null, e);
            }
            finally
            {
                later.closeConn();
                Directory.Delete("nosuchdir", true);
            }
            // The MySQL store, by contrast, throws from its constructor when the database does not
            // exist.
            Assert.Throws<MySqlException>(() => new DBMysqlSvcRefundBak("127.0.0.1", "root", "", "no_such_db_here"));
        }
    }
}
