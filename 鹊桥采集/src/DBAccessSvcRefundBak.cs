/*
 * Implements the DBSvcRefundBak refund operations on an Access file opened by path, with no
 * password in the connection string. The constructor only stores the path, and the connection
 * opens on first use through getDBCmd. Every query and update goes through getDBCmd, reusing each
 * operation's cached command while the connection stays open. selectRefundQQ and the update
 * methods run SQL supplied by the caller, while insertRefund builds its statement from a Refund.
 * Failures come back as false or null with the exception text in the out parameter, and only
 * closeConn closes the connection.
 */
using System;
using System.Windows.Forms;
using System.Data;
using System.Data.OleDb;
using System.Collections;

namespace 鹊桥采集
{
    public class DBAccessSvcRefundBak : DBSvcRefundBak
    {
        /// <summary>
        /// Shared by all commands; null until first use and again after closeConn.
        /// </summary>
        public OleDbConnection conn;
        private OleDbCommand selectRefundQQCmd;
        private OleDbCommand insertRefundCmd;
        private OleDbCommand updateRefundCmd;
        public string dbPath = "";

        private OleDbCommand updateCmd = null;
       
       
       
        /// <summary>
        /// Does not connect, so a bad path shows up only on the first query.
        /// </summary>
        public DBAccessSvcRefundBak(string path)
        {
        
            dbPath = path;

        }

        public void getConn()
        {
            if (conn == null)
            {
                String connectionString ="Provider=Microsoft.Jet.OLEDB.4.0 ;" +
                        "Data Source=" + dbPath;
                // conn is kept only once open, so a failed open is tried again on the next call.
                OleDbConnection opened = new OleDbConnection(connectionString);
                opened.Open();
                conn = opened;
            }
        }
        /// <summary>
        /// Setting conn to null lets getDBCmd reconnect later; any exception from Close or Dispose,
        /// including one from a null conn, is ignored.
        /// </summary>
        public void closeConn()
        {
            try
            {
                conn.Close();
                conn.Dispose();
                conn = null;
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
            OleDbDataReader reader = null;
            try
            {
                ArrayList refundList = new ArrayList();
                selectRefundQQCmd = getDBCmd(selectRefundQQCmd, sql);
                reader = selectRefundQQCmd.ExecuteReader();
                while(reader.Read())
                {
                    Refund _Refund = new Refund();
                    // Columns are read by name and converted through their string form, so a
                    // missing column, a DBNull (whose string is empty) or unparsable text throws,
                    // and the call returns null rather than a partial list.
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
                // Runs after failures too; closeReader ignores the null reader left when
                // ExecuteReader throws.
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
                // qq and refunddatetime are null-safe with quotes doubled; remark loses quotes,
                // newlines and tabs, e.g. a'b plus a newline plus c becomes abc, and a null remark
                // throws, so the method returns false. Numbers go in through their default string
                // form.
                sql = sql.Replace("{qq}", (db.qq ?? "").Replace("'", "''")).
                                   Replace("{refundamount}", db.refundamount + "").
                                   Replace("{refunddatetime}", (db.refunddatetime ?? "").Replace("'", "''")).
                                   Replace("{remark}", db.remark.Replace("\'", "").Replace("\n", "").Replace("\t", "")).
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
        /// Executes the caller's complete statement; only the cached command object is specific to
        /// refunds.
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

        public override bool updateBySql(string updatetSql, out string errMsg)
        {
            try
            {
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
        public OleDbCommand getDBCmd(OleDbCommand DBCmd,String sql)
        {
            if (conn == null)
                getConn();
            
            // Commands bound to a connection that is not open are replaced by new ones on conn.
            if (DBCmd == null || DBCmd.Connection == null || DBCmd.Connection.State != System.Data.ConnectionState.Open)
            {
                DBCmd = new OleDbCommand(sql, conn);

            }
            else {
                DBCmd.CommandText = sql;
            }
            return DBCmd;
        }


        /// <summary>
        /// Close and Dispose errors, including those from a null reader, are swallowed so cleanup
        /// never throws.
        /// </summary>
        public void closeReader(OleDbDataReader dbRdr)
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
