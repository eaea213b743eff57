/*
 * Keeps one Jet OLE DB connection to an Access file and uses it to record and look up qq numbers
 * in a taokeqq table. By default the file sits in the config folder under the working directory.
 * If that file is missing, it is first built from a template database by compacting a copy into
 * the target. Every statement goes through getDBCmd, which reuses a cached command while its
 * connection is open and otherwise builds a new one on the shared connection, reopening it if it
 * was cleared. Each qq operation first makes sure the taokeqq table exists, and closes the
 * connection on failure so the next call reconnects. Compact closes the connection, compacts the
 * file through a timestamped backup in the same folder, then reconnects.
 */
using System;
using System.Windows.Forms;
using System.Data;
using System.Data.OleDb;
using System.Collections;
using System.Text;
using common;

namespace 鹊桥采集
{
    public class DBAccessSvcOther
    {
        /// <summary>
        /// Single connection shared by every command in this class; null means not open, and
        /// getDBCmd then reopens it through getConn().
        /// </summary>
        private OleDbConnection conn;

        
        /// <summary>
        /// Database file used by getConn() and Compact; set only by the constructors.
        /// </summary>
        string mdbPathFile;

        /// <summary>
        /// 插入淘客qq特定用户
        /// </summary>
        public OleDbCommand insertTaokeQQCmd;
        /// <summary>
        /// 查询淘客qq特定用户
        /// </summary>
        private OleDbCommand selTaokeQQCmd;
        /// <summary>
        /// 查询淘客qq特定用户list
        /// </summary>
        private OleDbCommand selTaokeQQListCmd;
        /// <summary>
        /// 检查表是否存在
        /// </summary>
        private OleDbCommand myCommand;
        /// <summary>
        /// 清除例表操作
        /// </summary>
        public OleDbCommand dropAllTableCmd;

        /// <summary>
        /// 基本运行路径
        /// </summary>
        string basePath = System.IO.Directory.GetCurrentDirectory();

        /// <summary>
        /// Opens the connection at once, so construction throws if the default database cannot be
        /// opened.
        /// </summary>
        public DBAccessSvcOther() 
        {
            mdbPathFile = basePath + "\\config\\其他数据库.mdb";
            getConn();
        }
        /// <summary>
        /// 新增access链接字符串
        /// </summary>
        /// <param name="dbFile"></param>
        public DBAccessSvcOther(string dbFile)
        {
            mdbPathFile = dbFile;
            getConn(dbFile);
        }

        public void getConn()
        {
            getConn(mdbPathFile);
        }
        /// <summary>
        /// checkDbFile runs on every call, even when already connected, so a missing file is
        /// rebuilt from the template before the null check; the connection is opened only when conn
        /// is null, and an Open failure propagates to the caller.
        /// </summary>
        public void getConn(string dbFile)
        {
            checkDbFile(dbFile);
            if (conn == null)
            {
                string connstr = "Provider=Microsoft.Jet.OLEDB.4.0 ;" +

    "Data Source=" + dbFile + ";" +

    "Jet OLEDB:Database Password=OTHER_DB_PASSWORD";
                conn = new OleDbConnection(connstr);
                conn.Open();
            }
        }

        /// <summary>
        /// 新增淘客qq
        /// </summary>
        /// <param name="qq"></param>
        /// <param name="errMsg"></param>
        /// <returns></returns>
        public bool insertTaokeQQ(String qq, out string errMsg)
        {
            try
            {
                // Ensures the table first; the errMsg it sets is replaced below on success or in
                // the catch.
                createTaokeQQTableIfNotExist(out errMsg);
                string sql = "INSERT INTO taokeqq(qq) " +
                    "VALUES ('{qq}');";
                // Null becomes an empty string and each single quote is doubled, e.g. O'Neil is
                // written as 'O''Neil'. Inserting a qq already present breaks the primary key and
                // lands in the catch, which returns false.
                sql = sql.Replace("{qq}", (qq ?? "").Replace("'", "''"));
                insertTaokeQQCmd = getDBCmd(insertTaokeQQCmd, sql);
                insertTaokeQQCmd.ExecuteNonQuery();
                errMsg = "";
                return true;
            }
            catch (Exception ex)
            {
                errMsg = "出错啦！" + ex.ToString();
                // Dropping the connection after any failure makes the next getDBCmd open a fresh
                // one.
                closeDbConn();

                return false;
            }
        }

        /// <summary>
        /// 查询是否存在
        /// </summary>
        /// <param name="qq"></param>
        /// <param name="errMsg"></param>
        /// <returns></returns>
        public bool checkTaokeQQ(string qq, out string errMsg)
        {
            try
            {
                createTaokeQQTableIfNotExist(out errMsg);
                string sql = "select qq from taokeqq where qq = '" + (qq ?? "").Replace("'", "''") + "'";
                selTaokeQQCmd = getDBCmd(selTaokeQQCmd, sql);
                OleDbDataReader dr =selTaokeQQCmd.ExecuteReader();
                // Only whether a row exists matters; the reader is closed on both paths before
                // returning, since later commands run on the same connection.
                if (dr.Read())
                {
                    dr.Close();
                    errMsg = "";
                    return true;
                }
                dr.Close();
                errMsg = "";
                return false;
            }
            catch (Exception ex)
            {
                errMsg = "出错啦：" + ex.ToString();
                closeDbConn();

                return false;
            }
        }

        /// <summary>
        /// 查询是否存在
        /// </summary>
        /// <param name="qqGroupMemberList"></param>
        /// <param name="errMsg"></param>
        /// <returns></returns>
        public ArrayList selectTaokeQQList(System.Collections.ArrayList qqGroupMemberList, out string errMsg)
        {
            try
            {

                // For an empty list sbQq stays null, and the list is returned unchanged.
                StringBuilder sbQq = null;
                // Each element is cast to QQGroupMember, so an element of another type throws and
                // the catch returns null. Quoted, escaped uins are joined with commas, e.g. 123
                // and 456 give '123', '456'.
                foreach (QQGroupMember q in qqGroupMemberList)
                {
                    string uin = (q.uin ?? "").Replace("'", "''");
                    if (sbQq == null)
                    {
                        sbQq = new StringBuilder();
                        sbQq.Append("'" + uin + "'");
                    }
                    else
                    {
                        sbQq.Append(", '" + uin + "'");
                    }
                }
                if (sbQq == null)
                {
                    errMsg = "";
                    return qqGroupMemberList;
                }
                 string sql = "select qq from taokeqq where qq in ( " + sbQq.ToString() + " )";

                // The table is ensured only after the empty case has returned, so an empty list
                // never touches the database.
                createTaokeQQTableIfNotExist(out errMsg);

                selTaokeQQListCmd = getDBCmd(selTaokeQQListCmd, sql);
                OleDbDataReader dr = selTaokeQQListCmd.ExecuteReader();
                while (dr.Read())
                {
                    QQGroupMember qGM = new QQGroupMember();
                    qGM.uin = dr["qq"].ToString();
                    // Each returned qq marks the first list member with an equal uin (a null uin
                    // counts as empty); because of the break, a repeated uin later in the list is
                    // not marked, and members without a match keep their previous istaoke value.
                    foreach (QQGroupMember temp in qqGroupMemberList)
                    {
                        if (qGM.uin.Equals(temp.uin ?? "" ))
                        { 
                            temp.istaoke = "1";
                            break;
                        }
                    }
                }
                dr.Close();
                errMsg = "";
                return qqGroupMemberList;
            }
            catch (Exception ex)
            {
                errMsg = "出错啦：" + ex.ToString();
                closeDbConn();

                // Null on error, unlike the empty-list case, which returns the input list.
                return null;
            }
        }
        /// <summary>
        /// 如果淘客qq表不存在，就创建淘客qq表。
        /// </summary>
        private void createTaokeQQTableIfNotExist(out string errMsg)
        {
            // A failed CREATE is reported only through errMsg; the caller goes on, and its own
            // statement then fails into its catch.
            if (!checkTableExist("taokeqq", out errMsg))
            {
                // qq is the primary key, so the same qq can be stored only once.
                string sqlCreate = "CREATE TABLE taokeqq (qq varchar(30) NOT NULL ,  PRIMARY KEY (qq) ) ";
                updateBySql(sqlCreate, out errMsg);
            }
        }
        /// <summary>
        /// 通过sql语句开执行否是存在指定表
        /// </summary>
        /// <returns></returns>
        public bool checkTableExist(string tableName, out string errMsg)
        {
            try
            {
                // Existence is tested by running a count over the table; any exception, not only a
                // missing table, counts as absent, and errMsg is empty on both outcomes.
                string sql_Index = "select count(1) from " + tableName;
                myCommand = getDBCmd(myCommand, sql_Index);
                OleDbDataReader dr = myCommand.ExecuteReader();
                dr.Close();
                errMsg = "";
                return true;
            }
            catch (Exception ex)
            {
                errMsg = "";
                return false;
            }
        }
        private OleDbCommand updateCmd = null;
        /// <summary>
        /// Runs any statement on the shared connection through its own cached command; unlike the
        /// qq methods, it leaves the connection open on failure and returns the exception text.
        /// </summary>
        public bool updateBySql(string updatetSql,out string errMsg)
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
        public OleDbCommand getDBCmd(OleDbCommand DBCmd, String sql)
        {
            if (conn == null)
            {
                getConn();
            }

            // A cached command is reused only while its connection is open; otherwise, e.g. after
            // closeDbConn, a new command is built on the current conn.
            if (DBCmd == null || DBCmd.Connection == null || DBCmd.Connection.State != System.Data.ConnectionState.Open)
            {
                DBCmd = new OleDbCommand(sql, conn);

            }
            else
            {
                DBCmd.CommandText = sql;
            }
            return DBCmd;
        }
        /// <summary>
        /// conn is cleared even when Close or Dispose throws, so the next getDBCmd reconnects.
        /// </summary>
        public void closeDbConn()
        {
            try
            {
                conn.Close();
                conn.Dispose();
                conn = null;
            }
            catch 
            {
                conn = null;
            }
        }
        /// <summary>
        /// 删除数据库所有表
        /// </summary>
        /// <param name="errMsg"></param>
        public void dropAllTable(out string errMsg)
        {
            try
            {
                OleDbDataReader dr = null;
                // Lists table names from the Jet system catalog MSysObjects, filtered by flags and
                // object type.
                string sql = "Select Name FROM MsysObjects Where flags=0 AND (MSysObjects.Type)=1 orDER BY MSysObjects.Name";
                dropAllTableCmd = getDBCmd(dropAllTableCmd, sql);
                dr = dropAllTableCmd.ExecuteReader();
                while (dr.Read())
                {
                   string tableName = (string)dr["Name"];
                    string delSql = "drop table " + tableName;
                    // Each drop runs through updateBySql on a different cached command while this
                    // reader stays open; a failed drop is not reported, since errMsg is set to
                    // empty once the loop ends.
                    updateBySql(delSql, out errMsg);
                }
                //数据集清除并关闭 
                dr.Close();
                dr.Dispose();

                errMsg = "";
            }
            catch (Exception ex)
            {
                errMsg = "出错啦：" + ex.ToString();
            }
        }


        /** 根据mdb文本创建指定的access数据库文件 */
        public void checkDbFile(string dbFile)
        {
            try
            {
                // When the file is absent, the template is copied to config\temp.mdb and compacted
                // into dbFile, which is written as a new file with the password from
                // dbFileConnectStr; the temp copy is then deleted. Copy does not overwrite an
                // existing temp.mdb, and every exception here is swallowed, so getConn's Open then
                // fails if dbFile still does not exist.
                if (!System.IO.File.Exists(dbFile))
                {

                    string MDB_source = basePath + "\\config\\淘清仓淘抢购.mdb";                  //指定目标数据库的位置

                    String MDB_target = basePath + "\\config\\temp.mdb";                 //指定备份数据库的存放路径

                    //复制模板数据库
                    System.IO.File.Copy(MDB_source, MDB_target, false);

                    //复原数据库
                    string templateConnectStr = "Provider=Microsoft.Jet.OLEDB.4.0 ;" +
                     "Data Source=" + MDB_target + ";" +
                     "Jet OLEDB:Database Password=TEMPLATE_DB_PASSWORD";

                    string dbFileConnectStr = "Provider=Microsoft.Jet.OLEDB.4.0 ;" +
                                 "Data Source=" + dbFile + ";" +
                                 "Jet OLEDB:Database Password=OTHER_DB_PASSWORD";

                    JRO.JetEngineClass jro = new JRO.JetEngineClass();                    //调用API的jro.dll类

                    jro.CompactDatabase(templateConnectStr, dbFileConnectStr);
                    System.IO.File.Delete(MDB_target);
                }
            }
            catch
            { }
        }


        /** @功能：压缩数据库。如果要提交代码则应先调用此方法,且要重启调用 */
        public void Compact()
        {
            // The existence check runs before the connection is touched, so a missing file throws
            // with the connection still open.
            if (!System.IO.File.Exists(mdbPathFile))
            { throw new Exception("目标数据库不存在,无法压缩"); }
            try
            {
                // The connection is closed before compacting the file; if conn is already null
                // this throws, the catch skips the compaction, and finally reopens.
                conn.Close();
                conn.Dispose();
                conn = null;
                //产生备份数据库的文件名

                string backMdbFile = "aliodr" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".bak";   //指定备份数据库的文件名

                //获取备份数据库文件起始路径为目标数据库的当前位置

                backMdbFile = mdbPathFile.Substring(0, mdbPathFile.LastIndexOf("\\") + 1) + backMdbFile;

                //压缩备份的数据库连接字符串

                string backMdbConnstr = "Provider=Microsoft.Jet.OLEDB.4.0;" +

                                   "Data Source=" + backMdbFile + ";" +

                                   "Jet OLEDB:Database Password=COMPACT_DB_PASSWORD";



                //压缩源数据库连接字符串

                string sourMdbConnstr = "Provider=Microsoft.Jet.OLEDB.4.0;" +

                                  "Data Source=" + mdbPathFile + ";" +

                                  "Jet OLEDB:Database Password=COMPACT_DB_PASSWORD";
                //声明 Microsoft Jeto ObjectsLibrary对象
                JRO.JetEngineClass jet = new JRO.JetEngineClass();
                // The compacted copy goes to a backup named aliodr plus a 14-digit yyyyMMddHHmmss
                // timestamp plus .bak, in the folder cut from mdbPathFile up to its last
                // backslash; it is then copied over the original and deleted, and any failure is
                // swallowed before finally reconnects.
                jet.CompactDatabase(sourMdbConnstr, backMdbConnstr);
                System.IO.File.Copy(backMdbFile, mdbPathFile, true);
                System.IO.File.Delete(backMdbFile);
            }
            catch 
            {
            }
            finally
            {
                //重启连接
                getConn();
            }
        }

    }
}
