/*
 * Stores and queries bridgeitem and bridgeinfo rows in the SQLite file config\alibridge.db under
 * the application's startup folder. The constructor opens one connection, running the matching
 * .sql script when the file is new; nothing here closes it, and a failed call leaves it open.
 * Inserts and lookups splice escaped values into SQL text, while updateBridgeItemExcellence binds
 * its ids as parameters. Row reads funnel through selectBridgeItems and selectBridgeInfos, which
 * map each column onto bean objects. The data methods report failure as false or an empty
 * ArrayList with the text in errMsg, and Compact runs VACUUM through updateBySql.
 */
using System;
using System.Linq;
using System.Data.SQLite;
using System.Windows.Forms;

namespace 鹊桥采集
{
    public class DBSqlLiteSvcAliBrdg
    {
        /// <summary>
        /// Opened once by getConn and kept for the object's lifetime; unlike the Jet class, no
        /// method here checks it for null or state before use.
        /// </summary>
        public SQLiteConnection conn;
        /// <summary>
        /// Folder of the running executable, so the database location does not depend on the
        /// working directory.
        /// </summary>
        public String basePath = Application.StartupPath;
        /// <summary>
        /// Commands are created on first use and then reused by changing CommandText: insertcmd
        /// serves both insert methods, myCommand every select, updcmd only the excellence update,
        /// and updatecmd updateBySql.
        /// </summary>
        public SQLiteCommand insertcmd;
        public SQLiteCommand myCommand;
        public SQLiteCommand updcmd;
        public SQLiteCommand updatecmd;

        /// <summary>
        /// Opens the connection immediately; for a new file, a missing config\alibridge.sql makes
        /// the constructor throw.
        /// </summary>
        public DBSqlLiteSvcAliBrdg()
        {
            getConn();
        }
        public void getConn()
        {
            if (conn == null)
            {
                // Native SQLite does not map backslashes as Mono's MONO_IOMAP does: use the host's separator.
                string dbFile = (basePath + "\\config\\alibridge.db").Replace('\\', System.IO.Path.DirectorySeparatorChar);
                // Checked before Open, since opening a missing file makes SQLite create it empty
                // and the check would then always find it present.
                bool isNew = !System.IO.File.Exists(dbFile);
                conn = new SQLiteConnection("Data Source=" + dbFile + ";Version=3;Pooling=true");
                conn.Open();
                // A new file gets its tables from config\alibridge.sql.
                if (isNew) new SQLiteCommand(System.IO.File.ReadAllText(System.IO.Path.ChangeExtension(dbFile, ".sql")), conn).ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Doubles single quotes for use inside '...' literals; null stays null, and Replace with a
        /// null replacement drops the placeholder, leaving ''.
        /// </summary>
        private static string escapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        #region 阿里妈妈会场对接品数据库操作
        /// <summary>
        /// Adds one bridgeitem row. itemTitle loses single quotes, tabs and newlines
        /// (a'b&lt;tab&gt;c becomes abc). commissionRate through startTime go in unquoted in their
        /// default string form, except auctionPrice, which is quoted text and stored as '' when
        /// null.
        /// </summary>
        public bool insertBridgeItem(common.AliBridgeItem lDb, out String errMsg)
        {
            try
            {
                string sql = "INSERT INTO bridgeitem(eventId, itemId, itemTitle,  commissionRate, isSoldOut, discountPrice, auctionPrice, soldQuantity, mall, actCmsRate, actEarn, startTime) " +
                    "VALUES ('{eventId}','{itemId}','{itemTitle}', {commissionRate},{isSoldOut},{discountPrice},'{auctionPrice}',{soldQuantity},{mall},{actCmsRate},{actEarn},{startTime});";

                //替换
                //eventId, itemId, itemTitle, commissionRate, isSoldOut, discountPrice, soldQuantity, mall
                //itemTitle 过滤掉',过滤掉空格，过滤掉
                sql = sql.Replace("{eventId}", escapeSql(lDb.eventId))
                    .Replace("{itemId}", escapeSql(lDb.itemId))
                    .Replace("{itemTitle}", lDb.itemTitle.Replace("'","").Replace("\t","").Replace("\n",""))
                    .Replace("{commissionRate}", "" + lDb.commissionRate)
                    .Replace("{isSoldOut}", "" + lDb.isSoldOut)
                    .Replace("{discountPrice}", "" + lDb.discountPrice)
                    .Replace("{auctionPrice}", "" + (lDb.auctionPrice==null?"":escapeSql(lDb.auctionPrice)))//备用折扣价可以不设置
                    .Replace("{soldQuantity}", "" + lDb.soldQuantity)
                    .Replace("{mall}", "" + lDb.mall)
                    .Replace("{actCmsRate}", "" + lDb.actCmsRate)
                    .Replace("{actEarn}", "" + lDb.actEarn)
                    .Replace("{startTime}", "" + lDb.startTime);

                // Reused without any connection check; the shared conn stays open, and errors
                // leave it as it is.
                if (insertcmd == null)
                {
                    insertcmd = new SQLiteCommand(sql, conn);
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

                return false;
            }
        }

        /// <summary>
        /// Matches titles containing keyword anywhere. plusSql is appended verbatim, so it must
        /// start with a clause joiner: "and isSoldOut=0" yields ... like '%kw%' and isSoldOut=0.
        /// </summary>
        public System.Collections.ArrayList selectBridgeItemsByItemTitle(string keyword,string plusSql, out String errMsg)
        {
            string sql = "select * from bridgeitem where itemTitle like '%" + escapeSql(keyword) + "%' "+plusSql;
            return selectBridgeItems(sql, out errMsg);
        }

        /// <summary>
        /// Same as the title search but on an exact eventId; plusSql is appended the same way.
        /// </summary>
        public System.Collections.ArrayList selectBridgeItemsByEventId(string eventId,string plusSql, out String errMsg)
        {
            string sql = "select * from bridgeitem where eventId='" + escapeSql(eventId) + "' "+plusSql;
            return selectBridgeItems(sql, out errMsg);
        }

        public System.Collections.ArrayList selectBridgeItemsByItemId(string itemId,string plusSql, out String errMsg)
        {
            string sql = "select * from bridgeitem where itemId='" + escapeSql(itemId) + "' "+plusSql;
            return selectBridgeItems(sql, out errMsg);
        }

        /// <summary>
        /// Exact match on both eventId and itemId, with no plusSql.
        /// </summary>
        public System.Collections.ArrayList selectBridgeItemsByEventIdItemId(string eventId, string itemId, out String errMsg)
        {
            string sql = "select * from bridgeitem where eventId='" + escapeSql(eventId) + "' and itemId='" + escapeSql(itemId) + "'";
            return selectBridgeItems(sql, out errMsg);
        }

        /// <summary>
        /// Runs any bridgeitem query and maps each row to an AliBridgeItem; the query must return
        /// all twelve columns read below. A null or non-numeric value in a numeric column makes
        /// Parse throw, and the whole call returns an empty list with the reader closed in the
        /// catch.
        /// </summary>
        public System.Collections.ArrayList selectBridgeItems(string sql, out String errMsg)
        {
            SQLiteDataReader read = null;
            try
            {
                System.Collections.ArrayList list = new System.Collections.ArrayList();

                if (myCommand == null)
                {
                    myCommand = new SQLiteCommand(sql, conn);
                }
                else
                {
                    myCommand.CommandText = sql;
                }
                read = myCommand.ExecuteReader();
                while (read.Read())
                {
                    common.AliBridgeItem ldb = new common.AliBridgeItem();
                    //eventId, itemId, itemTitle, commissionRate, isSoldOut, discountPrice, soldQuantity, mall, actCmsRate, actEarn, startTime
                    ldb.eventId = read["eventId"].ToString();
                    ldb.itemId = read["itemId"].ToString();
                    ldb.itemTitle = read["itemTitle"].ToString();
                    ldb.commissionRate = double.Parse(read["commissionRate"].ToString());
                    ldb.isSoldOut = int.Parse(read["isSoldOut"].ToString());
                    ldb.discountPrice = double.Parse(read["discountPrice"].ToString());
                    ldb.auctionPrice = read["auctionPrice"].ToString();
                    ldb.soldQuantity = int.Parse(read["soldQuantity"].ToString());
                    ldb.mall = int.Parse(read["mall"].ToString());
                    ldb.actCmsRate = double.Parse(read["actCmsRate"].ToString());
                    ldb.actEarn = double.Parse(read["actEarn"].ToString());
                    ldb.startTime = int.Parse(read["startTime"].ToString());
                    list.Add(ldb);
                }
                errMsg = "";
                // Closing the reader on both paths keeps the shared connection free for the next
                // command, since this class never reopens it.
                read.Close();
                return list;
            }
            catch (Exception e)
            {
                if (read != null) read.Close();
                errMsg = "出错啦：" + e.ToString();

                return new System.Collections.ArrayList();
            }
        }

        /// <summary>
        /// For queries that select only itemId: each result is an AliBridgeItem with just itemId
        /// filled and all other fields at their defaults.
        /// </summary>
        public System.Collections.ArrayList selectBridgeItemIds(string sql, out String errMsg)
        {
            try
            {
                System.Collections.ArrayList list = new System.Collections.ArrayList();

                if (myCommand == null)
                {
                    myCommand = new SQLiteCommand(sql, conn);
                }
                else
                {
                    myCommand.CommandText = sql;
                }
                SQLiteDataReader read = myCommand.ExecuteReader();
                while (read.Read())
                {
                    common.AliBridgeItem ldb = new common.AliBridgeItem();
                    ldb.itemId = read["itemId"].ToString();
                    list.Add(ldb);
                }
                errMsg = "";
                read.Close();
                return list;
            }
            catch (Exception e)
            {
                errMsg = "出错啦：" + e.ToString();

                return new System.Collections.ArrayList();
            }
        }

        public bool updateBridgeItemExcellence(string eventidlist, out String errMsg)
        {
            try
            {
                string sql = "update bridgeitem set excellence=1 where eventId in({eventidlist});";

                string[] ids = (eventidlist ?? "").Split(',');
                string[] names = new string[ids.Length];
                for (int i = 0; i < ids.Length; i++)
                {
                    names[i] = "@eventId" + i;
                }

                //替换
                sql = sql.Replace("{eventidlist}", string.Join(",", names));

                if (updcmd == null)
                {
                    updcmd = new SQLiteCommand(sql, conn);
                }
                else
                {
                    updcmd.CommandText = sql;
                }
                // updcmd is reused, so parameters from a previous, possibly longer list must be
                // removed before binding this one.
                updcmd.Parameters.Clear();
                for (int i = 0; i < ids.Length; i++)
                {
                    updcmd.Parameters.AddWithValue(names[i], ids[i].Trim().Trim('\'', '"'));
                }
                updcmd.ExecuteNonQuery();
                errMsg = "";
                return true;
            }
            catch (Exception e)
            {
                errMsg = "出错啦！" + e.ToString();

                return false;
            }
        }
        #endregion

        #region 阿里妈妈对接平台会场信息相关数据库操作
        /// <summary>
        /// Adds one bridgeinfo row: eventId is quoted and escaped, and the four numbers go in
        /// unquoted.
        /// </summary>
        public bool insertBridgeInfo(common.AliBridgeInfo lDb, out String errMsg)
        {
            try
            {
                string sql = "INSERT INTO bridgeinfo(eventId, startTime, endTime, avgCommission, shareRate) " +
                    "VALUES ('{eventId}',{startTime},{endTime},{avgCommission},{shareRate});";

                //替换
                //eventId, startTime, endTime, avgCommission, shareRate
                sql = sql.Replace("{eventId}", escapeSql(lDb.eventId))
                    .Replace("{startTime}", "" + lDb.startTime)
                    .Replace("{endTime}", "" + lDb.endTime)
                    .Replace("{avgCommission}", "" + lDb.avgCommission)
                    .Replace("{shareRate}", "" + lDb.shareRate);

                if (insertcmd == null)
                {
                    insertcmd = new SQLiteCommand(sql, conn);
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
                return false;
            }
        }

        /// <summary>
        /// All bridgeinfo rows for one eventId, via selectBridgeInfos.
        /// </summary>
        public System.Collections.ArrayList selectBridgeInfoByEventId(string eventId, out String errMsg)
        {
            string sql = "select * from bridgeinfo where eventId='" + escapeSql(eventId) + "'";
            return selectBridgeInfos(sql, out errMsg);
        }

        /// <summary>
        /// Maps each row to an AliBridgeInfo; startTime and endTime must parse as int and both
        /// rates as double, otherwise the list comes back empty.
        /// </summary>
        public System.Collections.ArrayList selectBridgeInfos(string sql, out String errMsg)
        {
            SQLiteDataReader read = null;
            try
            {
                System.Collections.ArrayList list = new System.Collections.ArrayList();

                if (myCommand == null)
                {
                    myCommand = new SQLiteCommand(sql, conn);
                }
                else
                {
                    myCommand.CommandText = sql;
                }
                read = myCommand.ExecuteReader();
                while (read.Read())
                {
                    common.AliBridgeInfo ldb = new common.AliBridgeInfo();
                    //eventId, startTime, endTime, avgCommission, shareRate
                    ldb.eventId = read["eventId"].ToString();
                    ldb.startTime = int.Parse(read["startTime"].ToString());
                    ldb.endTime = int.Parse(read["endTime"].ToString());
                    ldb.avgCommission = double.Parse(read["avgCommission"].ToString());
                    ldb.shareRate = double.Parse(read["shareRate"].ToString());
                    list.Add(ldb);
                }
                errMsg = "";
                read.Close();
                return list;
            }
            catch (Exception e)
            {
                if (read != null) read.Close();
                errMsg = "出错啦：" + e.ToString();

                return new System.Collections.ArrayList();
            }
        }

        /// <summary>
        /// Returns, as strings, which of the given comma-separated eventIds already exist in
        /// bridgeinfo.
        /// </summary>
        public System.Collections.ArrayList selectEventIdFromBridgeInfo(string eventIdListStr, out String errMsg)
        {
            try
            {
                
                // Escaping happens before splitting, then each comma becomes ', ': a,b turns into
                // 'a', 'b'. Spaces in the input stay inside the quotes, so "a, b" looks for ' b'.
                // A null list throws here and yields an empty list.
                string inWhere = "'"+escapeSql(eventIdListStr).Replace(",", "', '") + "'";
                string sql = "select eventId from bridgeinfo where eventId in (" + inWhere + ");";
                
                System.Collections.ArrayList list = new System.Collections.ArrayList();

                if (myCommand == null)
                {
                    myCommand = new SQLiteCommand(sql, conn);
                }
                else
                {
                    myCommand.CommandText = sql;
                }
                SQLiteDataReader read = myCommand.ExecuteReader();
                while (read.Read())
                {
                    list.Add(read["eventId"].ToString());
                }
                errMsg = "";
                read.Close();
                return list;
            }
            catch (Exception e)
            {
                errMsg = "出错啦：" + e.ToString();

                return new System.Collections.ArrayList();
            }
        }

        #endregion

        #region 公共方法
        /// <summary>
        /// Runs any non-query SQL on the shared updatecmd; true means it executed, not that rows
        /// changed.
        /// </summary>
        public bool updateBySql(string sql, out String errMsg)
        {
            try
            {
                if (updatecmd == null)
                {
                    updatecmd = new SQLiteCommand(sql, conn);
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

                return false;
            }
        }

        /// <summary>
        /// VACUUM rebuilds the SQLite file to reclaim free pages; updateBySql already catches
        /// errors and its errMsg is discarded, so a failure here goes unreported.
        /// </summary>
        public void Compact()
        {
            try
            {
                string errMsg = "";
                string sql = "vacuum";
                this.updateBySql(sql, out errMsg);
            }
            catch
            { }
        }

        #endregion

    }
}
