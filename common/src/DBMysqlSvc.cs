using System;
using System.Collections.Generic;
using System.Linq;
using MySql.Data.MySqlClient;
using System.Threading;
using System.Windows.Forms;
using System.Collections;
using System.Configuration;

namespace common
{
    public class ItempromotAmount
    {
        public string uid="";
        public double amount=0;
    }

    /// <summary>
    /// Every call opens a new connection into conn and closes it before returning. Errors come back
    /// through errMsg with null, false, "" or -1 instead of being thrown. Because conn is
    /// overwritten on each call, one instance should not serve concurrent calls.
    /// </summary>
    public class DBMysqlSvc
    {
        public MySqlConnection conn;
        /// <summary>
        /// Never returns without an open connection. It retries every 2 seconds with no limit, so
        /// the calling thread blocks for as long as the server is unreachable.
        /// </summary>
        public void getMySqlConn()
        {
        string host = "db.orders.example";
        string user = ConfigurationManager.AppSettings["MYSQL_USER"];
        string password = ConfigurationManager.AppSettings["MYSQL_PASSWORD"];
        string database = "OrderManage";
        // Character Set=utf8 sets the connection charset, so text columns are exchanged as UTF-8.
        string sqlstr = String.Format("server={0};uid={1};pwd={2};database={3};Character Set=utf8", host, user, password, database);

            while (true)
            {
                // Each attempt builds a fresh object, so a failed Open never leaves a half-opened
                // connection in conn.
                conn = new MySqlConnection(sqlstr);
                try
                {
                    conn.Open();
                }
                catch (Exception ex)
                {
                    Thread.Sleep(2000);
                    continue;
                }
                break;
            }

        }

        /// <summary>
        /// Maps uid to mingzi for every row of the caller's query, which must return uid, username
        /// and mingzi columns. No rows gives an empty dictionary. A repeated uid makes Add throw,
        /// and the whole call then returns null.
        /// </summary>
        public Dictionary<string,string> selectAllUsers(string sql, out string errMsg)
        {
            try
            {
                getMySqlConn();
                Dictionary<string, string> lst = new Dictionary<string, string>();
                // String.Format with no arguments still parses braces. A "{" or "}" that is not a
                // valid format item throws FormatException, and "{{" becomes "{". Every
                // caller-supplied query passed through String.Format in this class follows this
                // rule.
                string execsql = String.Format(sql);
                MySqlCommand cmd = new MySqlCommand(execsql, conn);
                MySqlDataReader mySqlRdr = cmd.ExecuteReader();
                while (mySqlRdr.Read())
                {
                    User us = new User();
                    us.uid = mySqlRdr["uid"].ToString();
                    us.username = mySqlRdr["username"].ToString();
                    us.mingzi = mySqlRdr["mingzi"].ToString();
                    lst.Add(us.uid,us.mingzi);
                }
                mySqlRdr.Close();
                errMsg = "";
                closeMySqlConn();
                return lst;
            }
            catch (Exception ex)
            {
                closeMySqlConn();
                errMsg = ex.ToString();
                return null;
            }
        }

        /// <summary>
        /// Returns the uid of the last row read. It gives "" both when no row matches and on error,
        /// so only errMsg tells the two apart.
        /// </summary>
        public String selectByXingming(string sql, out string errMsg)
        {
            try
            {
                getMySqlConn();
                String uid = "";
                string execsql = String.Format(sql);
                MySqlCommand cmd = new MySqlCommand(execsql, conn);
                MySqlDataReader mySqlRdr = cmd.ExecuteReader();
                while (mySqlRdr.Read())
                {
                    User us = new User();
                    us.uid = mySqlRdr["uid"].ToString();
                    uid = us.uid;
                }
                mySqlRdr.Close();
                errMsg = "";
                closeMySqlConn();
                return uid;
            }
            catch (Exception ex)
            {
                closeMySqlConn();
                errMsg = ex.ToString();
                return "";
            }
        }

        /// <summary>
        /// Any exception from Close or Dispose is swallowed. The catch blocks can call this even
        /// when conn is null or already disposed.
        /// </summary>
        public void closeMySqlConn()
        {
            try
            {
                conn.Close();
                conn.Dispose();
            }
            catch (System.Exception ex)
            {

            }

        }

        /// <summary>
        /// islocal is fixed to true, so the first four values are always replaced and this connects
        /// to localhost, database zzh. It uses the same endless retry as getMySqlConn. The caller
        /// owns the returned open connection.
        /// </summary>
        public MySqlConnection getCon2()
        {
            string host = "legacy.orders.example";
            string user = "db_user2";
            string password = "db_password2";
            string database = "legacy_db";

            bool islocal = true;

            if (islocal == true)
            {
                host = "localhost";
                user = ConfigurationManager.AppSettings["MYSQL_LOCAL_USER"];
                password = ConfigurationManager.AppSettings["MYSQL_LOCAL_PASSWORD"];
                database = "zzh";
            }

            MySqlConnection conn = null;
            string sqlstr = String.Format("server={0};uid={1};pwd={2};database={3};Character Set=utf8", host, user, password, database);
            while (true)
            {
                conn = new MySqlConnection(sqlstr);
                try
                {
                    conn.Open();
                }
                catch (System.Exception ex)
                {
                    Thread.Sleep(2000);
                    continue;
                }
                break;
            }
            return conn;
        }

        /// <summary>
        /// Reads product rows through conn and writes through a second connection, because
        /// MySql.Data refuses a new command on a connection whose reader is still open. An
        /// exception is shown in the box instead. The completion box appears only after every row
        /// is written.
        /// </summary>
        public void updateProductUrl()
        {
            MySqlConnection conn1 = null;
            try
            {
                conn1 = getCon2();

                string sql = "select pid,ProductId from product";
                getMySqlConn();
                MySqlCommand cmd = new MySqlCommand(sql, conn);
                MySqlDataReader mySqlRdr = cmd.ExecuteReader();
                while (mySqlRdr.Read())
                {
                    string pid = mySqlRdr["pid"].ToString();
                    string productid = mySqlRdr["ProductId"].ToString();
                    string sql2 = "update product set ClickUrl=@clickurl,EliteUrl=@eliteurl where pid=@pid";

                    MySqlCommand cmd2 = new MySqlCommand(sql2, conn1);
                    cmd2.Parameters.AddWithValue("@clickurl", "http://item.taobao.com/item.htm?id=" + productid);
                    cmd2.Parameters.AddWithValue("@eliteurl", "http://item.taobao.com/item.htm?id=" + productid);
                    cmd2.Parameters.AddWithValue("@pid", pid);
                    cmd2.ExecuteNonQuery();
                }
                mySqlRdr.Close();
                closeMySqlConn();

                MessageBox.Show("完成");

            }
            catch (System.Exception ex)
            {
                closeMySqlConn();
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (conn1 != null) conn1.Close();
            }

        }

        /// <summary>
        /// gid is max(gid) + 1 from the select just before the insert. A current max of 41 gives
        /// 42. Any gid set on giftOrder is ignored.
        /// </summary>
        public bool insertGiftOrder(GiftOrder giftOrder, out string errMsg)
        {
            try
            {
                getMySqlConn();
                string sql = "select max(gid) as mgid from `giftorder`;";
                string execsql = String.Format(sql);
                MySqlCommand cmd = new MySqlCommand(execsql, conn);
                MySqlDataReader mySqlRdr = cmd.ExecuteReader();

                // MAX on an empty table still returns one row holding NULL. Read succeeds, and
                // DBNull's ToString gives "", which maps to gid 1.
                mySqlRdr.Read();
                string maxGid = mySqlRdr["mgid"].ToString();
                int gid = 0;
                if (maxGid == null || maxGid.Equals(""))
                {
                    gid = 1;
                }
                else
                {
                    gid = int.Parse(maxGid) + 1;
                }

                mySqlRdr.Close();


  string sql2  = "insert into giftorder(gid, odatatime, giftsts, nickname, qqnum, uname, giftname, giftaddr, buyaccount, giftorder, giftrmk) values( @gid, @odatatime, @giftsts, @nickname, @qqnum, @uname, @giftname, @giftaddr, @buyaccount, @giftorder, @giftrmk);";

                cmd = new MySqlCommand(sql2, conn);
                cmd.Parameters.AddWithValue("@gid", gid);
                cmd.Parameters.AddWithValue("@odatatime", giftOrder.odatatime);
                cmd.Parameters.AddWithValue("@giftsts", giftOrder.giftsts);
                // Null strings become "", so these columns never receive DBNull.
                cmd.Parameters.AddWithValue("@nickname", giftOrder.nickname ?? "");
                cmd.Parameters.AddWithValue("@qqnum", giftOrder.qqnum ?? "");
                cmd.Parameters.AddWithValue("@uname", giftOrder.uname ?? "");
                cmd.Parameters.AddWithValue("@giftname", giftOrder.giftname ?? "");
                cmd.Parameters.AddWithValue("@giftaddr", giftOrder.giftaddr ?? "");
                cmd.Parameters.AddWithValue("@buyaccount", giftOrder.buyaccount ?? "");
                cmd.Parameters.AddWithValue("@giftorder", giftOrder.giftorder ?? "");
                cmd.Parameters.AddWithValue("@giftrmk", giftOrder.giftrmk ?? "");
                cmd.ExecuteNonQuery();
                errMsg = "";
                closeMySqlConn();
                return true;
            }
            catch (Exception ex)
            {
                closeMySqlConn();
                errMsg = ex.ToString();
                return false;
            }
            
        }

        /// <summary>
        /// Overwrites every column except gid and odatatime, matching on gid. If no row has that
        /// gid, nothing changes and the result is still true.
        /// </summary>
        public bool updateGiftOrder(GiftOrder giftOrder, out string errMsg)
        {

            getMySqlConn();

            try
            {
                string sql = "update giftorder set giftsts=@giftsts, nickname=@nickname, qqnum=@qqnum, uname=@uname, giftname=@giftname, giftaddr=@giftaddr, buyaccount=@buyaccount, giftorder=@giftorder, giftrmk=@giftrmk where gid=@gid";

                MySqlCommand cmd = new MySqlCommand(sql, conn);
                cmd.Parameters.AddWithValue("@giftsts", giftOrder.giftsts);
                cmd.Parameters.AddWithValue("@nickname", giftOrder.nickname ?? "");
                cmd.Parameters.AddWithValue("@qqnum", giftOrder.qqnum ?? "");
                cmd.Parameters.AddWithValue("@uname", giftOrder.uname ?? "");
                cmd.Parameters.AddWithValue("@giftname", giftOrder.giftname ?? "");
                cmd.Parameters.AddWithValue("@giftaddr", giftOrder.giftaddr ?? "");
                cmd.Parameters.AddWithValue("@buyaccount", giftOrder.buyaccount ?? "");
                cmd.Parameters.AddWithValue("@giftorder", giftOrder.giftorder ?? "");
                cmd.Parameters.AddWithValue("@giftrmk", giftOrder.giftrmk ?? "");
                cmd.Parameters.AddWithValue("@gid", giftOrder.gid);
                cmd.ExecuteNonQuery();
                errMsg = "";
                closeMySqlConn();
                return true;
            }
            catch (Exception ex)
            {
                closeMySqlConn();
                errMsg = ex.ToString();
                return false;
            }


        }


        /// <summary>
        /// Runs the caller's statement as given. True means it executed, not that any row changed.
        /// </summary>
        public bool updateGiftOrderBySql(string sql, out string errMsg)
        {
            getMySqlConn();
            try
            {
                MySqlCommand cmd = new MySqlCommand(sql, conn);
                cmd.ExecuteNonQuery();
                errMsg = "";
                closeMySqlConn();
                return true;
            }
            catch (Exception ex)
            {
                closeMySqlConn();
                errMsg = ex.ToString();
                return false;
            }


        }

        /// <summary>
        /// The query must return all eleven giftorder columns. gid, odatatime and giftsts are
        /// parsed, so NULL or non-numeric text there makes the whole call return null.
        /// </summary>
        public ArrayList selectGiftOrder(string sql, out string errMsg)
        {
            try
            {
                getMySqlConn();
                ArrayList lst = new ArrayList();
                string execsql = String.Format(sql);
                MySqlCommand cmd = new MySqlCommand(execsql, conn);
                MySqlDataReader mySqlRdr = cmd.ExecuteReader();
                while (mySqlRdr.Read())
                {
                    GiftOrder bao = new GiftOrder();
                    bao.gid = int.Parse(mySqlRdr["gid"].ToString());
                    bao.odatatime = long.Parse(mySqlRdr["odatatime"].ToString());
                    bao.giftsts = int.Parse(mySqlRdr["giftsts"].ToString());
                    bao.nickname = mySqlRdr["nickname"].ToString();
                    bao.qqnum = mySqlRdr["qqnum"].ToString();
                    bao.uname = mySqlRdr["uname"].ToString();
                    bao.giftname = mySqlRdr["giftname"].ToString();
                    bao.giftaddr = mySqlRdr["giftaddr"].ToString();
                    bao.buyaccount = mySqlRdr["buyaccount"].ToString();
                    bao.giftorder = mySqlRdr["giftorder"].ToString();
                    bao.giftrmk = mySqlRdr["giftrmk"].ToString(); 
                    lst.Add(bao);
                }
                mySqlRdr.Close();
                errMsg = "";
                closeMySqlConn();
                return lst;
            }
            catch (Exception ex)
            {
                closeMySqlConn();
                errMsg = ex.ToString();
                return null;
            }
        }


        /// <summary>
        /// Builds one GiftExport per row, with invitenum taken from the inviter's best group. A
        /// failed lookup aborts the export with null, and errMsg holds the lookup's error.
        /// </summary>
        public ArrayList exportGift(string sql, out string errMsg)
        {
            try
            {
                getMySqlConn();
                ArrayList lst = new ArrayList();
                string execsql = String.Format(sql);
                MySqlCommand cmd = new MySqlCommand(execsql, conn);
                MySqlDataReader mySqlRdr = cmd.ExecuteReader();
                while (mySqlRdr.Read())
                {
                    GiftExport bao = new GiftExport();
                    bao.gid = int.Parse(mySqlRdr["gid"].ToString());
                    bao.uname = mySqlRdr["uname"].ToString();

                    MySqlConnection rdrConn = conn;
                    bao.invitenum = getMaxNumInQQGroup(mySqlRdr["qqnum"].ToString(),out errMsg);
                    conn = rdrConn;
                    if (bao.invitenum == -1)
                    {
                        closeMySqlConn();
                        return null;
                    }
                    bao.giftname = mySqlRdr["giftname"].ToString();
                    string odatetime = mySqlRdr["odatatime"].ToString();
                    // odatatime must have at least 8 digits, read as year, month and day. For
                    // example, 12345678xx becomes "1234年56月78日". A shorter value makes Substring
                    // throw, and the export returns null.
                    bao.date = odatetime.Substring(0,4) + "年" + odatetime.Substring(4,2) + "月" + odatetime.Substring(6,2) + "日";
                    lst.Add(bao);
                }
                mySqlRdr.Close();
                errMsg = "";
                closeMySqlConn();
                return lst;
            }
            catch (Exception ex)
            {
                closeMySqlConn();
                errMsg = ex.ToString();
                return null;
            }
        }


        /// <summary>
        /// Largest member count this inviter brought into any single group owned by 'mellevel'.
        /// Counts of 7 and 3 give 7. The result is 0 when there are no matching rows and -1 on
        /// error.
        /// </summary>
        private int getMaxNumInQQGroup(string inviteqq, out string errMsg)
        {
            int maxCnt = 0;
            string allsql = "select a.qqgroup,a.inviteqq,count(a.qq) as cnt from qqgroupinvite a,qqgroup b ";
            string wheresql = " where a.qqgroup=b.qqgroup and b.owner='mellevel' and a.inviteqq=@inviteqq ";
            allsql = allsql + wheresql + " group by a.qqgroup,a.inviteqq order by cnt desc";
            try
            {
                getMySqlConn();
                MySqlCommand cmd = new MySqlCommand(allsql, conn);
                cmd.Parameters.AddWithValue("@inviteqq", inviteqq ?? "");
                MySqlDataReader mySqlRdr = cmd.ExecuteReader();
                while (mySqlRdr.Read())
                {
                    int cnt = int.Parse(mySqlRdr["cnt"].ToString());
                    if (maxCnt < cnt)
                        maxCnt = cnt;
                }
                mySqlRdr.Close();
                errMsg = "";
                closeMySqlConn();
                return maxCnt;
            }
            catch (Exception ex)
            {
                closeMySqlConn();
                errMsg = ex.ToString();
                return -1;
            }
        }

        /// <summary>
        /// Keeps at most one row per pcno by deleting and then inserting. The two statements run
        /// without a transaction, so if the insert fails the machine's earlier row is already gone.
        /// </summary>
        public bool insertIPRecord(int pcno,string IP, out string errMsg)
        {
            try
            {
                getMySqlConn();

                string delsql = "delete from iprecord where pcno=@pcno";
                MySqlCommand cmd = new MySqlCommand(delsql, conn);
                cmd.Parameters.AddWithValue("@pcno", pcno);

                cmd.ExecuteNonQuery();


                string sql = "insert into iprecord(pcno, dt, ip) values( @pcno, @dt, @ip);";

                // The command is reused, so @pcno from the delete stays bound and only @dt and @ip
                // are added.
                cmd.CommandText = sql;
                // yyMMddHHmm gives ten digits, up to 9912312359. That exceeds int.MaxValue
                // (2147483647), so the value is held as long.
                cmd.Parameters.AddWithValue("@dt", long.Parse(DateTime.Now.ToString("yyMMddHHmm")));
                cmd.Parameters.AddWithValue("@ip", IP ?? "");

                cmd.ExecuteNonQuery();
                errMsg = "";
                closeMySqlConn();
                return true;
            }
            catch (Exception ex)
            {
                closeMySqlConn();
                errMsg = ex.ToString();
                return false;
            }

        }



        /// <summary>
        /// True when idcheck has at least one row with this cid. False covers both "not found" and
        /// "query failed", so check errMsg.
        /// </summary>
        public bool checkId(string id, out string errMsg)
        {
            try
            {
                bool checkRe = false;
                getMySqlConn();
                 
                string sql = "select * from idcheck where cid=@cid";


                MySqlCommand cmd = new MySqlCommand(sql, conn);
                cmd.Parameters.AddWithValue("@cid", id ?? "");
                MySqlDataReader mySqlRdr = cmd.ExecuteReader();
                if (mySqlRdr.Read())
                {
                    checkRe = true;
                }
                
                mySqlRdr.Close();

                errMsg = "";
                closeMySqlConn();
                return checkRe;
            }
            catch (Exception ex)
            {
                closeMySqlConn();
                errMsg = ex.ToString();
                return false;
            }

        }

        /// <summary>
        /// Inserts without checking for an existing cid. Call checkId first when a repeat must be
        /// avoided.
        /// </summary>
        public bool insertId(string id,out string errMsg)
        {
            try
            {

                getMySqlConn();

                string sql = "insert into idcheck(cid) values( @cid);";

                MySqlCommand cmd = new MySqlCommand(sql, conn);
                cmd.Parameters.AddWithValue("@cid", id ?? "");

                cmd.ExecuteNonQuery();
                errMsg = "";
                closeMySqlConn();
                return true;
            }
            catch (Exception ex)
            {
                closeMySqlConn();
                errMsg = ex.ToString();
                return false;
            }

        }


        /// <summary>
        /// oid is max(oid) + 1 from the select before the insert, and an empty table gives 1. Any
        /// oid on itempromot is ignored. uid is written only here; updateItempromot never changes
        /// it.
        /// </summary>
        public bool insertItempromot(Itempromot itempromot, out string errMsg, string uid = "")
        {
            try
            {
                getMySqlConn();

                string sql = "select max(oid) as moid from itempromot;";
                string execsql = String.Format(sql);
                MySqlCommand cmd = new MySqlCommand(execsql, conn);
                MySqlDataReader mySqlRdr = cmd.ExecuteReader();

                mySqlRdr.Read();
                string maxOid = mySqlRdr["moid"].ToString();
                int oid = 0;
                if ( maxOid == null || maxOid.Equals("")){
                    oid = 1;
                }else{
                    oid = int.Parse(maxOid)+1;
                }
                
                mySqlRdr.Close();


                string sql2 = "insert into itempromot(oid, shopqq, empname, itemid, itemurl, itemtitle, amount, remark, sts, adddate, prodate, cmpdate,uid) "+
                          " values( @oid, @shopqq, @empname, @itemid, @itemurl, @itemtitle, @amount, @remark, @sts, @adddate, @prodate, @cmpdate, @uid);";

                cmd = new MySqlCommand(sql2, conn);
                cmd.Parameters.AddWithValue("@oid", oid);
                cmd.Parameters.AddWithValue("@shopqq", itempromot.shopqq ?? "");
                cmd.Parameters.AddWithValue("@empname", itempromot.empname ?? "");
                cmd.Parameters.AddWithValue("@itemid", itempromot.itemid==null?"":itempromot.itemid);
                cmd.Parameters.AddWithValue("@itemurl", itempromot.itemurl ?? "");
                cmd.Parameters.AddWithValue("@itemtitle", itempromot.itemtitle ?? "");
                cmd.Parameters.AddWithValue("@amount", itempromot.amount);
                cmd.Parameters.AddWithValue("@remark", itempromot.remark ?? "");
                cmd.Parameters.AddWithValue("@sts", itempromot.sts);
                // Dates are sent as text. An unassigned DateTime goes out as DateTime.MinValue in
                // the same layout.
                cmd.Parameters.AddWithValue("@adddate", getDateStr(itempromot.adddate));
                cmd.Parameters.AddWithValue("@prodate", getDateStr(itempromot.prodate));
                cmd.Parameters.AddWithValue("@cmpdate", getDateStr(itempromot.cmpdate));
                cmd.Parameters.AddWithValue("@uid", uid ?? "");
                cmd.ExecuteNonQuery();

                errMsg = "";
                closeMySqlConn();
                return true;
            }
            catch (Exception ex)
            {
                closeMySqlConn();
                errMsg = ex.ToString();
                return false;
            }

        }

        /// <summary>
        /// Overwrites every column except oid and uid, matching on oid. If no row matches, the
        /// result is still true.
        /// </summary>
        public bool updateItempromot(Itempromot itempromot, out string errMsg)
        {

            getMySqlConn();

            try
            {
                string sql = "update itempromot set shopqq=@shopqq,"+
                            "empname=@empname, "+
                            "itemid=@itemid, "+
                            "itemurl=@itemurl,  "+
                            "itemtitle=@itemtitle, "+
                            "amount=@amount, "+
                            "remark=@remark, "+
                            "sts=@sts, "+
                            "adddate=@adddate, "+
                            "prodate=@prodate, "+
                            "cmpdate=@cmpdate  "+
                            "where oid=@oid";

                MySqlCommand cmd = new MySqlCommand(sql, conn);
                cmd.Parameters.AddWithValue("@oid", itempromot.oid);
                cmd.Parameters.AddWithValue("@shopqq", itempromot.shopqq ?? "");
                cmd.Parameters.AddWithValue("@empname", itempromot.empname ?? "");
                cmd.Parameters.AddWithValue("@itemid", itempromot.itemid == null ? "" : itempromot.itemid);
                cmd.Parameters.AddWithValue("@itemurl", itempromot.itemurl ?? "");
                cmd.Parameters.AddWithValue("@itemtitle", itempromot.itemtitle ?? "");
                cmd.Parameters.AddWithValue("@amount", itempromot.amount);
                cmd.Parameters.AddWithValue("@remark", itempromot.remark ?? "");
                cmd.Parameters.AddWithValue("@sts", itempromot.sts);
                cmd.Parameters.AddWithValue("@adddate", getDateStr(itempromot.adddate));
                cmd.Parameters.AddWithValue("@prodate", getDateStr(itempromot.prodate));
                cmd.Parameters.AddWithValue("@cmpdate", getDateStr(itempromot.cmpdate));
                cmd.ExecuteNonQuery();
                errMsg = "";
                closeMySqlConn();
                return true;
            }
            catch (Exception ex)
            {
                closeMySqlConn();
                errMsg = ex.ToString();
                return false;
            }


        }

        /// <summary>
        /// The query must return every itempromot column. The three dates are cast straight to
        /// DateTime, so NULL there throws InvalidCastException and the call returns null.
        /// </summary>
        public ArrayList selectItempromot(string sql, out string errMsg)
        {
            try
            {
                getMySqlConn();
                ArrayList lst = new ArrayList();
                string execsql = String.Format(sql);
                MySqlCommand cmd = new MySqlCommand(execsql, conn);
                MySqlDataReader mySqlRdr = cmd.ExecuteReader();
                while (mySqlRdr.Read())
                {
                    Itempromot bao = new Itempromot();
                    // oid and sts go through ToString and Parse, so NULL in either fails the whole
                    // call.
                    bao.oid = int.Parse(mySqlRdr["oid"].ToString());
                    bao.shopqq = getDbFieldStrValue(mySqlRdr,"shopqq");
                    bao.empname = getDbFieldStrValue(mySqlRdr, "empname");
                    bao.itemid = getDbFieldStrValue(mySqlRdr, "itemid");
                    bao.itemurl = getDbFieldStrValue(mySqlRdr, "itemurl");
                    bao.itemtitle = getDbFieldStrValue(mySqlRdr, "itemtitle");
                    bao.amount = float.Parse(getDbFieldStrValue(mySqlRdr, "amount"));
                    bao.remark = getDbFieldStrValue(mySqlRdr, "remark");
                    bao.sts = int.Parse(mySqlRdr["sts"].ToString());
                    bao.adddate = (DateTime)mySqlRdr["adddate"];
                    bao.prodate = (DateTime)mySqlRdr["prodate"];
                    bao.cmpdate = (DateTime)mySqlRdr["cmpdate"];
                    lst.Add(bao);
                }
                mySqlRdr.Close();
                errMsg = "";
                closeMySqlConn();
                return lst;
            }
            catch (Exception ex)
            {
                closeMySqlConn();
                errMsg = ex.ToString();
                return null;
            }
        }

        /// <summary>
        /// The caller's query must name its columns empname and amount. Rows keep the query's
        /// order.
        /// </summary>
        public ArrayList selectItempromot2(string sql, out string errMsg)
        {
            try
            {
                getMySqlConn();
                ArrayList lst = new ArrayList();
                string execsql = String.Format(sql);
                MySqlCommand cmd = new MySqlCommand(execsql, conn);
                MySqlDataReader mySqlRdr = cmd.ExecuteReader();
                while (mySqlRdr.Read())
                {
                    JiedanMoneyRank bao = new JiedanMoneyRank();

                    bao.empname = getDbFieldStrValue(mySqlRdr, "empname");
                    // For a NULL amount, getDbFieldStrValue returns "" and double.Parse("")
                    // throws. The whole list is then lost and null is returned.
                    bao.amount = double.Parse(getDbFieldStrValue(mySqlRdr, "amount"));

                    lst.Add(bao);
                }
                mySqlRdr.Close();
                errMsg = "";
                closeMySqlConn();
                return lst;
            }
            catch (Exception ex)
            {
                closeMySqlConn();
                errMsg = ex.ToString();
                return null;
            }
        }


        /// <summary>
        /// The caller's query must name its columns empname and count. A NULL count fails the call
        /// the same way as a NULL amount above.
        /// </summary>
        public ArrayList selectItempromot3(string sql, out string errMsg)
        {
            try
            {
                getMySqlConn();
                ArrayList lst = new ArrayList();
                string execsql = String.Format(sql);
                MySqlCommand cmd = new MySqlCommand(execsql, conn);
                MySqlDataReader mySqlRdr = cmd.ExecuteReader();
                while (mySqlRdr.Read())
                {
                    JiedanOrderRank bao = new JiedanOrderRank();

                    bao.empname = getDbFieldStrValue(mySqlRdr, "empname");
                    bao.count = int.Parse(getDbFieldStrValue(mySqlRdr, "count"));

                    lst.Add(bao);
                }
                mySqlRdr.Close();
                errMsg = "";
                closeMySqlConn();
                return lst;
            }
            catch (Exception ex)
            {
                closeMySqlConn();
                errMsg = ex.ToString();
                return null;
            }
        }


        /// <summary>
        /// The caller's query must return uid and amount columns. amount must be numeric text that
        /// is not NULL.
        /// </summary>
        public ArrayList selectItempromotAmount(string sql, out string errMsg)
        {
            try
            {
                getMySqlConn();
                ArrayList lst = new ArrayList();
                string execsql = String.Format(sql);
                MySqlCommand cmd = new MySqlCommand(execsql, conn);
                MySqlDataReader mySqlRdr = cmd.ExecuteReader();
                while (mySqlRdr.Read())
                {
                    ItempromotAmount bao = new ItempromotAmount();
                    bao.uid  = mySqlRdr["uid"].ToString();
                    bao.amount = double.Parse(mySqlRdr["amount"].ToString()); 
                    lst.Add(bao);
                }
                mySqlRdr.Close();
                errMsg = "";
                closeMySqlConn();
                return lst;
            }
            catch (Exception ex)
            {
                closeMySqlConn();
                errMsg = ex.ToString();
                return null;
            }
        }


        /// <summary>
        /// The indexer returns DBNull.Value for SQL NULL, not null, so NULL skips the first branch.
        /// The cast then fails and the fallback's ToString yields "". Non-string values also take
        /// the fallback, so 12.50 becomes "12.50". An unknown column name throws from the indexer
        /// to the caller.
        /// </summary>
        public string getDbFieldStrValue(MySqlDataReader mySqlRdr, string key)
        {
            if (mySqlRdr[key] == null)
            {
                return "";
            }
            else
            {
                try
                {
                    return (string)(mySqlRdr[key]);
                }
                catch
                {
                    return mySqlRdr[key].ToString();
                }
            }
        }
        
        /// <summary>
        /// Uses MySQL's DATETIME text layout with a 24-hour clock.
        /// </summary>
        public string getDateStr(DateTime dt){
            return dt.ToString("yyyy-MM-dd HH:mm:ss"); 
        }
    }
}
