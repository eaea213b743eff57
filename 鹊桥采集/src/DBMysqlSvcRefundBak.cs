/*
 * Implements the DBSvcRefundBak refund operations against a MySQL server, with the same method
 * shapes as the Access variant. The constructor stores host, user, password and database and opens
 * the connection at once, so it throws if the server cannot be reached. Every query and update
 * goes through getDBCmd, which opens the connection when conn is null and reuses each operation's
 * cached command while its connection is open. Reads map refund rows to Refund objects.
 * insertRefund escapes text with MySqlHelper.EscapeString before substituting it into the
 * statement. Errors come back as false or null with the exception text in the out parameter.
 */
using System;
using System.Data.OleDb;
using System.Windows.Forms;
using System.Collections;
using MySql.Data.MySqlClient;

namespace 鹊桥采集
{
    public class DBMysqlSvcRefundBak : DBSvcRefundBak
    {
        /// <summary>
        /// Shared by every command; set by getConn.
        /// </summary>
        private MySqlConnection conn;
        private MySqlCommand selectRefundQQCmd;
        private MySqlCommand insertRefundCmd;
        private MySqlCommand updateRefundCmd;

        public string server = "";
        public string uid = "";
        public string pwd = "";
        public string database = "";

        /// <summary>
        /// 基本运行路径
        /// </summary>
        string basePath = Application.StartupPath;

       
        public DBMysqlSvcRefundBak(string hostname, string username, string password, string database)
        {
            server = hostname;
            uid = username;
            pwd = password;
            this.database = database;
            getConn();
        }
        public void getConn()
        {
            if (conn == null)
            {
                // Built from the four fields set by the constructor, with utf8 as the character
                // set for text.
                String connectionString = string.Format("server={0};uid={1};pwd={2};database={3};Character Set=utf8", server, uid, pwd, database);

                conn = new MySqlConnection(connectionString);
                conn.Open();
            }
        }
        /// <summary>
        /// Closes and disposes the connection; any exception, including one from a null conn, is
        /// ignored.
        /// </summary>
        public void closeConn()
        {
            try
            {
                conn.Close();
                conn.Dispose();
            }
            catch (Exception ex)
            {
            }
        }
 
        /// <summary>
        /// 通过sql查询退款qq信息
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="errMsg"></param>
        /// <returns></returns>
        public override ArrayList selectRefundQQ(string sql, out string errMsg)
        {
            MySqlDataReader reader = null;
            try
            {
                ArrayList refundList = new ArrayList();
                selectRefundQQCmd = getDBCmd(selectRefundQQCmd, sql);
                reader = selectRefundQQCmd.ExecuteReader();
                while(reader.Read())
                {
                    Refund _Refund = new Refund();
                    // Columns are read by name and converted through their string form; a DBNull
                    // (empty string) or unparsable value throws, so the call returns null instead
                    // of a partial list.
                    _Refund.ID = int.Parse(reader["ID"].ToString());
                    _Refund.qq = reader["qq"].ToString();
                    _Refund.refundamount = float.Parse(reader["refundamount"].ToString());
                    _Refund.refunddatetime = reader["refunddatetime"].ToString();
                    _Refund.remark = reader["remark"].ToString();
                    _Refund.updflg = int.Parse(reader["updflg"].ToString());
                    refundList.Add(_Refund);
                }
                errMsg = "";
                return refundList;
            }
            catch (Exception ex)
            {
                errMsg = ex.ToString();
                return null;
            }
            finally
            {
                // Runs after failures too; closeReader ignores a null reader.
                closeReader(reader);
            }
        }
        /// <summary>
        /// 新增退款信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public override bool insertRefund(Refund db, out string msg)
        {
            try
            {
                string sql = "INSERT INTO refund(qq, refundamount, refunddatetime, remark, updflg) " +
                    "VALUES ('{qq}', {refundamount}, '{refunddatetime}', '{remark}', {updflg});";
                // EscapeString backslash-escapes quotes and backslashes, e.g. O'Neil becomes
                // O\'Neil; remark first loses its quotes, newlines and tabs, and a null remark
                // throws, so the method returns false. Numbers are inserted through their default
                // string form.
                sql = sql.Replace("{qq}", MySqlHelper.EscapeString(db.qq ?? "")).
                                   Replace("{refundamount}", db.refundamount + "").
                                   Replace("{refunddatetime}", MySqlHelper.EscapeString(db.refunddatetime ?? "")).
                                   Replace("{remark}", MySqlHelper.EscapeString(db.remark.Replace("\'", "").Replace("\n", "").Replace("\t", ""))).
                                   Replace("{updflg}", db.updflg + "");
                insertRefundCmd = getDBCmd(insertRefundCmd, sql);
                insertRefundCmd.ExecuteNonQuery();
                msg = "";
                return true;
            }
            catch (Exception ex)
            {
                msg = ex.ToString();
                return false;
            }
        }
        /// <summary>
        /// Executes the caller's complete statement on its own cached command.
        /// </summary>
        public override bool updateRefund(string updSql, out string msg)
        {
            try
            {
                updateRefundCmd = getDBCmd(updateRefundCmd, updSql);
                updateRefundCmd.ExecuteNonQuery();
                msg = "";
                return true;
            }
            catch (Exception ex)
            {
                msg = ex.ToString();
                return false;
            }
        }
        private MySqlCommand updateCmd = null;
        public override bool updateBySql(string updatetSql, out string errMsg)
        {
            try
            {
                // Same pattern as updateRefund, with a separate cached command, so the two do not
                // overwrite each other's CommandText.
                updateCmd = getDBCmd(updateCmd, updatetSql);
                updateCmd.ExecuteNonQuery();
              
                errMsg = "";
                return true;
            }
            catch (Exception ex)
            {
                errMsg = ex.ToString();
                return false;
            }
        }
        /// <summary>
        /// 获得数据库命令
        /// </summary>
        /// <param name="DBCmd">数据库命令对象</param>
        /// <param name="sql">要执行的sql语句</param>
        /// <returns>返回执行的数据库命令</returns>
        public MySqlCommand getDBCmd(MySqlCommand DBCmd, String sql)
        {
            if (conn == null)
                getConn();

            // A cached command is reused only while its connection is open; otherwise a new one is
            // built on conn.
            if (DBCmd == null || DBCmd.Connection == null || DBCmd.Connection.State != System.Data.ConnectionState.Open)
            {
                DBCmd = new MySqlCommand(sql, conn);

            }
            else
            {
                DBCmd.CommandText = sql;
            }
            return DBCmd;
        }


        /// <summary>
        /// Close and Dispose errors, including those from a null reader, are swallowed so cleanup
        /// never throws.
        /// </summary>
        public void closeReader(MySqlDataReader dbRdr)
        {
            try
            {
                dbRdr.Close();
                dbRdr.Dispose();
            }
            catch { }

        }
    }
}
