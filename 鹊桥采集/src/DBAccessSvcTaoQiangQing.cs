/*
 * Reads and writes the hicmsplan, tqqupd, taobaoqiang and taobaoqing tables of a
 * password-protected Jet database through one lazily opened OleDbConnection. Inserts and lookups
 * build SQL text by replacing {name} placeholders and doubling single quotes in strings. They
 * reuse one shared command per kind: insertcmd, myCommand for reads, and updatecmd for
 * updateBySql, which the delete methods call. Each data method reopens the connection when conn is
 * null and closes it on any exception, so the next call starts fresh. Failures come back as false
 * or an empty ArrayList with the text in errMsg, and Compact closes, compacts via JRO and
 * reconnects.
 */
using System;
using System.Linq;
using System.IO;
using System.Data;
using System.Data.OleDb;

namespace 鹊桥采集
{
    public class DBAccessSvcTaoQiangQing
    {
        /// <summary>
        /// Null until getConn opens it; closeDbConn and Compact set it back to null, and every data
        /// method checks for null and reconnects before use.
        /// </summary>
        OleDbConnection conn;
        /// <summary>
        /// Taken from the process working directory at construction, not from the executable's
        /// folder, so the default constructor's path depends on where the program was started.
        /// </summary>
        String basePath = Directory.GetCurrentDirectory();
        // The file this instance opens; reconnects and Compact use it.
        String mdbPathFile;

        /// <summary>
        /// Shared by every SELECT method; each call overwrites CommandText, so its reader must be
        /// closed before the next query runs.
        /// </summary>
        public OleDbCommand myCommand;

        /// <summary>
        /// Shared by all four insert methods, while updatecmd is used only by updateBySql; both are
        /// rebuilt whenever their connection is no longer open.
        /// </summary>
        public OleDbCommand insertcmd;
        public OleDbCommand updatecmd = null;


        /// <summary>
        /// Opens config\淘清仓淘抢购.mdb under basePath; if the open fails the exception escapes the
        /// constructor, since getConn has no catch.
        /// </summary>
        public DBAccessSvcTaoQiangQing()
        {
            mdbPathFile = basePath + "\\config\\淘清仓淘抢购.mdb";
            getConn();
        }

        /// <summary>
        /// Keeps dbFile in mdbPathFile so that later reconnects from the data methods and from
        /// Compact reopen this same file.
        /// </summary>
        public DBAccessSvcTaoQiangQing(String dbFile)
        {
            mdbPathFile = dbFile;
            getConn(dbFile);
        }

        public void getConn()
        {
            getConn(mdbPathFile);
        }

        /// <summary>
        /// Does nothing while conn is set, so a different dbFile is ignored until the connection
        /// has been closed; an exception from Open propagates to the caller.
        /// </summary>
        public void getConn(String dbFile)
        {
            if (conn == null)
            {
                // Jet 4.0 provider with a database password; Compact builds the same string twice,
                // so a change to provider or password must be made there as well.
                string connStr = "Provider=Microsoft.Jet.OLEDB.4.0 " + ";Data Source="  + dbFile + ";Jet OLEDB:Database Password=YOUR_DB_PASSWORD";
                conn = new OleDbConnection(connStr);
                conn.Open();
            }
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a '...' literal: O'Neil becomes
        /// O''Neil. A null value yields null, and string.Replace with a null replacement removes
        /// the placeholder, so the column gets an empty string ''.
        /// </summary>
        private static string escapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        #region hiCmsPlan相关操作
        /// <summary>
        /// Adds one hicmsplan row; ldb.id goes into the hid column, and AvgCommission is the only
        /// unquoted value, written in the double's default string form. For CampaignName A'B the
        /// SQL holds 'A''B'.
        /// </summary>
        public bool insertHiCmsPlan(common.CampaignBean ldb, out String errMsg)
        {
            try
            {
                if (conn == null)
                {
                    getConn();
                }
                string sql = "INSERT INTO hicmsplan(itemId, hid, CampaignID, CampaignName, CampaignType, AvgCommission, ShopKeeperID,userNumberId, Exist, AppStatus, Properties, RefuseReson, CampaignComments) " +
                    "VALUES ('{itemId}','{hid}','{CampaignID}','{CampaignName}','{CampaignType}',{AvgCommission},'{ShopKeeperID}', '{userNumberId}','{Exist}','{AppStatus}','{Properties}','{RefuseReson}','{CampaignComments}');";

                //替换
                sql = sql.Replace("{itemId}", escapeSql(ldb.itemId))
                    .Replace("{hid}", escapeSql(ldb.id))
                    .Replace("{CampaignID}", escapeSql(ldb.CampaignID))
                    .Replace("{CampaignName}", escapeSql(ldb.CampaignName))
                    .Replace("{CampaignType}", escapeSql(ldb.CampaignType))
                    .Replace("{AvgCommission}", "" + ldb.AvgCommission)
                    .Replace("{ShopKeeperID}", escapeSql(ldb.ShopKeeperID))
                    .Replace("{userNumberId}", escapeSql(ldb.userNumberId))
                    .Replace("{Exist}", escapeSql(ldb.Exist))
                    .Replace("{AppStatus}", escapeSql(ldb.AppStatus))
                    .Replace("{Properties}", escapeSql(ldb.Properties))
                    .Replace("{RefuseReson}", escapeSql(ldb.RefuseReson))
                    .Replace("{CampaignComments}", escapeSql(ldb.CampaignComments));
                // After closeDbConn the old command's connection is closed, so this check builds a
                // new command on the fresh conn instead of reusing one tied to the disposed
                // connection.
                if (insertcmd == null || insertcmd.Connection.State != ConnectionState.Open)
                {
                    insertcmd = new OleDbCommand(sql, conn);
                }
                else
                {
                    insertcmd.CommandText = sql;
                }
                insertcmd.ExecuteNonQuery();
                errMsg = "";
                return true;
            }
            catch (Exception e)
            {
                errMsg = "出错啦！" + e.ToString();

                // Closing here makes the next call reconnect from scratch; errMsg carries the full
                // exception text.
                closeDbConn();

                return false;
            }
        }

        /// <summary>
        /// Returns every hicmsplan row with this itemId as CampaignBean objects. No match and an
        /// error both give an empty list, so callers must check errMsg to tell them apart.
        /// </summary>
        public System.Collections.ArrayList selectHiCmsPlan(string itemId, out String errMsg)
        {
            try
            {
                string sql = "SELECT * FROM hicmsplan where itemId='" + escapeSql(itemId) + "'";
                if (conn == null)
                {
                    getConn();
                }

                System.Collections.ArrayList list = new System.Collections.ArrayList();

                if (myCommand == null || myCommand.Connection.State != ConnectionState.Open)
                {
                    myCommand = new OleDbCommand(sql, conn);
                }
                else
                {
                    myCommand.CommandText = sql;
                }
                OleDbDataReader read = myCommand.ExecuteReader();
                while (read.Read())
                {
                    common.CampaignBean bean = new common.CampaignBean();
                    bean.itemId = read["itemId"].ToString();
                    bean.id = read["hid"].ToString();
                    bean.CampaignID = read["CampaignID"].ToString();
                    bean.CampaignName = read["CampaignName"].ToString();
                    bean.CampaignType = read["CampaignType"].ToString();
                    // An empty or non-numeric AvgCommission makes double.Parse throw, which drops
                    // every row read so far and returns an empty list.
                    bean.AvgCommission = double.Parse(read["AvgCommission"].ToString());
                    bean.ShopKeeperID = read["ShopKeeperID"].ToString();
                    bean.userNumberId = read["userNumberId"].ToString();
                    bean.Exist = read["Exist"].ToString();
                    bean.AppStatus = read["AppStatus"].ToString();
                    bean.Properties = read["Properties"].ToString();
                    bean.RefuseReson = read["RefuseReson"].ToString();
                    bean.CampaignComments = read["CampaignComments"].ToString();
                    list.Add(bean);
                }
                // Closing the reader frees the connection for the next command; on the error path
                // closeDbConn closes the whole connection instead.
                read.Close();
                errMsg = "";
                return list;
            }
            catch (Exception e)
            {
                errMsg = "出错啦：" + e.ToString();

                closeDbConn();

                return new System.Collections.ArrayList();
            }
        }
        #endregion

        #region 淘抢购更新和淘清仓更新 相关操作
        /// <summary>
        /// Adds one tqqupd row; all three values are quoted strings, so upddatatime is written
        /// exactly as the caller formatted it.
        /// </summary>
        public bool insertUpdDate(TQQUpd ldb, out String errMsg)
        {
            try
            {
                if (conn == null)
                {
                    getConn();
                }
                string sql = "INSERT INTO tqqupd(datatype, upddatatime, foldername) " +
                    "VALUES ('{datatype}','{upddatatime}','{foldername}');";

                //替换
                sql = sql.Replace("{datatype}", escapeSql(ldb.datatype))
                    .Replace("{upddatatime}", escapeSql(ldb.upddatatime))
                    .Replace("{foldername}", escapeSql(ldb.foldername));

                if (insertcmd == null || insertcmd.Connection.State != ConnectionState.Open)
                {
                    insertcmd = new OleDbCommand(sql, conn);
                }
                else
                {
                    insertcmd.CommandText = sql;
                }
                insertcmd.ExecuteNonQuery();
                errMsg = "";
                return true;
            }
            catch (Exception e)
            {
                errMsg = "出错啦！" + e.ToString();

                closeDbConn();

                return false;
            }
        }

        /// <summary>
        /// Returns the tqqupd rows for one datatype sorted by upddatatime descending, so element 0
        /// holds the highest upddatatime value for that type.
        /// </summary>
        public System.Collections.ArrayList selectUpdDate(string datatype, out String errMsg)
        {
            try
            {
                string sql = "SELECT * FROM tqqupd where datatype='{datatype}' order by upddatatime desc";

                //替换
                sql = sql.Replace("{datatype}", escapeSql(datatype));

                if (conn == null)
                {
                    getConn();
                }

                System.Collections.ArrayList list = new System.Collections.ArrayList();

                if (myCommand == null || myCommand.Connection.State != ConnectionState.Open)
                {
                    myCommand = new OleDbCommand(sql, conn);
                }
                else
                {
                    myCommand.CommandText = sql;
                }
                OleDbDataReader read = myCommand.ExecuteReader();
                while (read.Read())
                {
                    TQQUpd bean = new TQQUpd();

                    //datatype, upddatatime, foldername
                    bean.datatype = read["datatype"].ToString();
                    bean.upddatatime = read["upddatatime"].ToString();
                    bean.foldername = read["foldername"].ToString();
                    list.Add(bean);
                }
                read.Close();
                errMsg = "";
                return list;
            }
            catch (Exception e)
            {
                errMsg = "出错啦：" + e.ToString();

                closeDbConn();

                return new System.Collections.ArrayList();
            }
        }


        /// <summary>
        /// Removes every tqqupd row for datatype through updateBySql, which also handles
        /// reconnecting and closing on error.
        /// </summary>
        public bool deleteUpdDate(string datatype, out String errMsg)
        {
            string sql = "delete from tqqupd where datatype='{datatype}'";

            //替换
            sql = sql.Replace("{datatype}", escapeSql(datatype));

            return updateBySql(sql, out errMsg);
        }
        #endregion

        #region taobaoqiang相关操作
        /// <summary>
        /// Adds one taobaoqiang row. qiangTitle has single quotes removed rather than doubled (it's
        /// becomes its), and a null qiangTitle throws inside the try, giving false. totalNum,
        /// cmsplanrate and brdgcmsrate go in unquoted; the two prices are quoted text.
        /// </summary>
        public bool insertTaobaoQiang(common.TaobaoQiang lDb, out String errMsg)
        {
            try
            {
                if (conn == null)
                {
                    getConn();
                }
                string sql = "INSERT INTO taobaoqiang(dataBatchId, dataStartTime, dataEndTime, itemId, qiangTitle, originalPrice, promoPrice, totalNum, cmsplanrate, brdgid, brdgcmsrate, picurl) " +
                    "VALUES ('{dataBatchId}','{dataStartTime}','{dataEndTime}', '{itemId}', '{qiangTitle}','{originalPrice}','{promoPrice}', {totalNum}, {cmsplanrate},'{brdgid}', {brdgcmsrate}, '{picurl}');";

                //替换
                sql = sql.Replace("{dataBatchId}", escapeSql(lDb.dataBatchId))
                    .Replace("{dataStartTime}", escapeSql(lDb.dataStartTime))
                    .Replace("{dataEndTime}", escapeSql(lDb.dataEndTime))
                    .Replace("{itemId}", escapeSql(lDb.itemId))
                    .Replace("{qiangTitle}", lDb.qiangTitle.Replace("'", ""))
                    .Replace("{originalPrice}", escapeSql(lDb.originalPrice))
                    .Replace("{promoPrice}", escapeSql(lDb.promoPrice))
                    .Replace("{totalNum}", "" + lDb.totalNum)
                    .Replace("{cmsplanrate}", "" + lDb.cmsplanrate)
                    .Replace("{brdgid}", escapeSql(lDb.brdgid))
                    .Replace("{brdgcmsrate}", "" + lDb.brdgcmsrate)
                    .Replace("{picurl}", escapeSql(lDb.picurl));


                if (insertcmd == null || insertcmd.Connection.State != ConnectionState.Open)
                {
                    insertcmd = new OleDbCommand(sql, conn);
                }
                else
                {
                    insertcmd.CommandText = sql;
                }
                insertcmd.ExecuteNonQuery();
                errMsg = "";
                return true;
            }
            catch (Exception e)
            {
                errMsg = "出错啦！" + e.ToString();

                closeDbConn();

                return false;
            }
        }

        /// <summary>
        /// Selects rows where either rate reaches lowestCms: with lowestCms 20, a row with
        /// cmsplanrate 25 and brdgcmsrate 0 matches, one with 15 and 18 does not. The number is
        /// appended in its default string form.
        /// </summary>
        public System.Collections.ArrayList selectAllTaobaoQiangItemsByLCms(double lowestCms, out String errMsg)
        {
            string sql = "select * from taobaoqiang where cmsplanrate>=" + lowestCms + " or brdgcmsrate>=" + lowestCms;
            return selectTaoQiangItems(sql, out errMsg);
        }

        public System.Collections.ArrayList selectAllTaobaoQiangItems(out String errMsg)
        {
            string sql = "select * from taobaoqiang";
            return selectTaoQiangItems(sql, out errMsg);
        }

        /// <summary>
        /// Runs the given SQL and maps each row to a TaobaoQiang. The query must return every
        /// column read below; a missing column makes the reader indexer throw, and the call returns
        /// an empty list.
        /// </summary>
        public System.Collections.ArrayList selectTaoQiangItems(string sql, out String errMsg)
        {
            try
            {
                if (conn == null)
                {
                    getConn();
                }

                System.Collections.ArrayList list = new System.Collections.ArrayList();

                if (myCommand == null || myCommand.Connection.State != ConnectionState.Open)
                {
                    myCommand = new OleDbCommand(sql, conn);
                }
                else
                {
                    myCommand.CommandText = sql;
                }
                OleDbDataReader read = myCommand.ExecuteReader();
                while (read.Read())
                {
                    common.TaobaoQiang bean = new common.TaobaoQiang();
                    //dataBatchId, dataStartTime, dataEndTime, itemId, qiangTitle, originalPrice, promoPrice, totalNum, cmsplanrate, brdgid, brdgcmsrate, picurl 
                    bean.dataBatchId = read["dataBatchId"].ToString();
                    bean.dataStartTime = read["dataStartTime"].ToString();
                    bean.dataEndTime = read["dataEndTime"].ToString();
                    bean.itemId = read["itemId"].ToString();
                    bean.qiangTitle = read["qiangTitle"].ToString();
                    bean.originalPrice = read["originalPrice"].ToString();
                    bean.promoPrice = read["promoPrice"].ToString();
                    // A null or non-numeric totalNum, cmsplanrate or brdgcmsrate makes Parse throw
                    // and discards the whole result.
                    bean.totalNum = int.Parse(read["totalNum"].ToString());
                    bean.cmsplanrate = double.Parse(read["cmsplanrate"].ToString());
                    bean.brdgid = read["brdgid"].ToString();
                    bean.brdgcmsrate = double.Parse(read["brdgcmsrate"].ToString());
                    bean.picurl = read["picurl"].ToString();
                    list.Add(bean);
                }
                read.Close();
                errMsg = "";
                return list;
            }
            catch (Exception e)
            {
                errMsg = "出错啦：" + e.ToString();

                closeDbConn();

                return new System.Collections.ArrayList();
            }
        }

        /// <summary>
        /// Empties the taobaoqiang table through updateBySql.
        /// </summary>
        public bool deleteAllTaobaoQiang(out String errMsg)
        {
            string sql = "delete from taobaoqiang";
            return updateBySql(sql, out errMsg);
        }

        #endregion

        #region taobaoqing相关操作

        /// <summary>
        /// Adds one taobaoqing row with the same rules as insertTaobaoQiang: title loses its single
        /// quotes, numeric fields are unquoted, and a null title ends in false.
        /// </summary>
        public bool insertTaobaoQing(common.TaobaoQing lDb, out String errMsg)
        {
            try
            {
                if (conn == null)
                {
                    getConn();
                }
                string sql = "INSERT INTO taobaoqing(itemId, title, actPrice, sellerId, totalNum, cmsplanrate, brdgid, brdgcmsrate, picurl) " +
                    "VALUES ('{itemId}','{title}','{actPrice}', '{sellerId}', {totalNum}, {cmsplanrate},  '{brdgid}', {brdgcmsrate}, '{picurl}');";

                //替换
                sql = sql.Replace("{itemId}", escapeSql(lDb.itemId))
                    .Replace("{title}", lDb.title.Replace("'", ""))
                    .Replace("{actPrice}", escapeSql(lDb.actPrice))
                    .Replace("{sellerId}", escapeSql(lDb.sellerId))
                    .Replace("{totalNum}", "" + lDb.totalNum)
                    .Replace("{cmsplanrate}", "" + lDb.cmsplanrate)
                    .Replace("{brdgid}", escapeSql(lDb.brdgid))
                    .Replace("{brdgcmsrate}", "" + lDb.brdgcmsrate)
                    .Replace("{picurl}", escapeSql(lDb.picurl));
                if (insertcmd == null || insertcmd.Connection.State != ConnectionState.Open)
                {
                    insertcmd = new OleDbCommand(sql, conn);
                }
                else
                {
                    insertcmd.CommandText = sql;
                }
                insertcmd.ExecuteNonQuery();
                errMsg = "";
                return true;
            }
            catch (Exception e)
            {
                errMsg = "出错啦！" + e.ToString();

                closeDbConn();

                return false;
            }
        }

        /// <summary>
        /// Same filter as the taobaoqiang version: a row matches when cmsplanrate or brdgcmsrate is
        /// at least lowestCms.
        /// </summary>
        public System.Collections.ArrayList selectAllTaobaoQingItemsByLCms(double lowestCms, out String errMsg)
        {
            string sql = "select * from taobaoqing where cmsplanrate>=" + lowestCms + " or brdgcmsrate>=" + lowestCms;
            return selectTaoQingItems(sql, out errMsg);
        }

        public System.Collections.ArrayList selectAllTaobaoQingItems(out String errMsg)
        {
            string sql = "select * from taobaoqing";
            return selectTaoQingItems(sql, out errMsg);
        }

        /// <summary>
        /// Maps each row of the given query to a TaobaoQing; the query needs all nine columns read
        /// below, and any parse failure returns an empty list.
        /// </summary>
        public System.Collections.ArrayList selectTaoQingItems(string sql, out String errMsg)
        {
            try
            {
                if (conn == null)
                {
                    getConn();
                }

                System.Collections.ArrayList list = new System.Collections.ArrayList();

                if (myCommand == null || myCommand.Connection.State != ConnectionState.Open)
                {
                    myCommand = new OleDbCommand(sql, conn);
                }
                else
                {
                    myCommand.CommandText = sql;
                }
                OleDbDataReader read = myCommand.ExecuteReader();
                while (read.Read())
                {
                    common.TaobaoQing bean = new common.TaobaoQing();
                    bean.itemId = read["itemId"].ToString();
                    bean.title = read["title"].ToString();
                    bean.actPrice = read["actPrice"].ToString();
                    bean.sellerId = read["sellerId"].ToString();
                    bean.totalNum = int.Parse(read["totalNum"].ToString());
                    bean.cmsplanrate = double.Parse(read["cmsplanrate"].ToString());
                    bean.brdgid = read["brdgid"].ToString();
                    bean.brdgcmsrate = double.Parse(read["brdgcmsrate"].ToString());
                    bean.picurl = read["picurl"].ToString();
                    list.Add(bean);
                }
                read.Close();
                errMsg = "";
                return list;
            }
            catch (Exception e)
            {
                errMsg = "出错啦：" + e.ToString();

                closeDbConn();

                return new System.Collections.ArrayList();
            }
        }

        /// <summary>
        /// Empties the taobaoqing table through updateBySql.
        /// </summary>
        public bool deleteAllTaobaoQing(out String errMsg)
        {
            string sql = "delete from taobaoqing";
            return updateBySql(sql, out errMsg);
        }

        #endregion


        #region 公共方法
        /// <summary>
        /// Executes any non-query SQL text on the shared updatecmd and returns true when it runs;
        /// the affected row count is discarded, so a delete matching nothing still returns true.
        /// </summary>
        public bool updateBySql(string sql, out String errMsg)
        {
            try
            {
                if (conn == null)
                {
                    getConn();
                }

                if (updatecmd == null || updatecmd.Connection.State != ConnectionState.Open)
                {
                    updatecmd = new OleDbCommand(sql, conn);
                }
                else
                {
                    updatecmd.CommandText = sql;
                }
                updatecmd.ExecuteNonQuery();
                errMsg = "";
                return true;
            }
            catch (Exception e)
            {
                errMsg = "出错啦：" + e.ToString();

                closeDbConn();

                return false;
            }
        }

        /// <summary>
        /// If conn is already null, Close throws, the catch runs and conn stays null, so calling
        /// this twice leaves the same state.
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
        /// Throws only when the file is missing; every later failure is caught and dropped, and
        /// finally calls getConn to reopen the connection.
        /// </summary>
        public void Compact()
        {
            string filePath = mdbPathFile;
            if (!File.Exists(filePath))
            {
                throw new System.Exception("目标数据库不存在,无法压缩");
            }

            // JRO cannot compact a file that is open, so the connection is closed first; if conn
            // is already null, Close throws and the catch skips the compaction.
            try
            {
                //关闭连接;
                conn.Close();
                conn.Dispose();
                conn = null;

                // Temporary name taoqingqiang<yyyyMMddHHmmss>.bak; the timestamp keeps it distinct
                // from earlier runs, as CompactDatabase needs a destination that does not exist
                // yet.
                string tmepFilePath = @"taoqingqiang"
                    + System.DateTime.Now.ToString("yyyyMMddHHmmss") + ".bak";

                // Places the temporary file in the database's folder by keeping everything up to
                // and including the last backslash. A path with no backslash gives index -1 + 1 =
                // 0, so the file lands in the current directory.
                tmepFilePath = filePath.Substring(0, filePath.LastIndexOf(@"\") + 1)
                    + tmepFilePath;
                //备份数据库的连接
                string _backDatabase = "Provider=Microsoft.Jet.OLEDB.4.0"
                    + ";Data Source=" + tmepFilePath + ";Jet OLEDB:Database Password=YOUR_DB_PASSWORD";
                //原数据库连接
                string _currentDatabase = "Provider=Microsoft.Jet.OLEDB.4.0"
                    + ";Data Source=" + filePath + ";Jet OLEDB:Database Password=YOUR_DB_PASSWORD";

                // Writes a compacted copy to the temporary file, copies it over the original and
                // deletes it; if the copy fails, the .bak file is left beside the database.
                JRO.JetEngine jetEngine = new JRO.JetEngineClass();

                //压缩并生成新的备份库
                jetEngine.CompactDatabase(_currentDatabase, _backDatabase);

                //用压缩后的库覆盖原库
                File.Copy(tmepFilePath, filePath, true);

                //delete backup
                File.Delete(tmepFilePath);
            }
            catch
            { }
            finally
            {
                //获取新连接;
                getConn();
            }
        }

        #endregion

    }
}
