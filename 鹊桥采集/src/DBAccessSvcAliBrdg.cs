/*
 * Reads and writes a Jet (Access) database through OLE DB. The database holds two tables,
 * bridgeitem and bridgeinfo. The database is either the password-protected file under the working
 * directory's config folder or a file at a path the caller gives. A single OleDbConnection is
 * opened by the constructor and kept in a field, and every query method runs its command on it.
 * Inserts and lookups build SQL text by substituting or concatenating values, and lookups pass
 * that text to generic readers that map each row to an AliBridgeItem or AliBridgeInfo inside an
 * ArrayList. Most methods catch exceptions and report them through errMsg with false or an empty
 * list. A movflg column marks moved rows and is read by isMoved and selectEventId, while Compact
 * closes the connection, compacts the default file in place and reopens it.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Collections;
using System.Data.OleDb;
using common;

namespace 鹊桥采集
{
    class DBAccessSvcAliBrdg
    {
        /// <summary>
        /// The one connection every command uses. It stays open for the object's lifetime except
        /// while Compact swaps the file, and is set back to null there so getConn will open it
        /// again.
        /// </summary>
        private OleDbConnection conn;

        /// <summary>
        /// Captured once when the object is created, so a later change of working directory does
        /// not move the default database or the file Compact works on.
        /// </summary>
        string basePath = System.IO.Directory.GetCurrentDirectory();

        public DBAccessSvcAliBrdg()
        {
            this.getConn();
        }

        public DBAccessSvcAliBrdg(string dbPath)
        {
            this.getConn(dbPath);
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal, for example
        /// O'Neil becomes O''Neil; a null stays null.
        /// </summary>
        private static string escapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Only the first call opens a connection; later calls do nothing while conn is set. The
        /// connection string embeds the database password.
        /// </summary>
        public void getConn()
        {
            if (conn == null)
            {
                string strConn = "Provider=Microsoft.Jet.OLEDB.4.0 ;Data Source=" + this.basePath + @"\config\鹊桥数据.mdb;Jet OLEDB:Database Password=YOUR_DB_PASSWORD";
                conn = new OleDbConnection(strConn);
                conn.Open();
            }
        }

        /// <summary>
        /// Opens the file at dbPath with no password; like the parameterless overload it does
        /// nothing if a connection already exists.
        /// </summary>
        public void getConn(string dbPath)
        {
            if (conn == null)
            {
                string strConn = "Provider=Microsoft.Jet.OLEDB.4.0 ;Data Source=" + dbPath;
                conn = new OleDbConnection(strConn);
                conn.Open();
            }
        }

        /// <summary>
        /// Fills placeholders in the statement text rather than binding parameters. Text fields are
        /// quoted and escaped, while numeric fields are written with ToString. If escapeSql returns
        /// null, String.Replace with a null new value deletes the placeholder, leaving an empty
        /// quoted literal.
        /// </summary>
        public bool insertBridgeItem(AliBridgeItem lDb, out string errMsg)
        {
            try
            {
                string sql = "INSERT INTO bridgeitem(eventId, itemId, itemTitle, sellerId,  commissionRate, isSoldOut, discountPrice, auctionPrice, discountRate, soldQuantity, mall, actCmsRate, actEarn, excellence, startTime) VALUES ('{eventId}','{itemId}','{itemTitle}', '{sellerId}',{commissionRate},{isSoldOut},{discountPrice},'{auctionPrice}','{discountRate}',{soldQuantity},{mall},{actCmsRate},{actEarn},{excellence},{startTime});";
                // Single quotes in the title are removed rather than doubled, so a title such as
                // it's good is stored as its good. A null auctionPrice is written as an empty
                // quoted string.
                sql = sql.Replace("{eventId}", escapeSql(lDb.eventId)).Replace("{itemId}", escapeSql(lDb.itemId)).Replace("{itemTitle}", lDb.itemTitle.Replace("'", ""))
                    .Replace("{sellerId}", escapeSql(lDb.sellerId)).Replace("{commissionRate}", lDb.commissionRate.ToString()).Replace("{isSoldOut}", lDb.isSoldOut.ToString())
                    .Replace("{discountPrice}", lDb.discountPrice.ToString()).Replace("{auctionPrice}", lDb.auctionPrice == null ? "" : escapeSql(lDb.auctionPrice)).Replace("{discountRate}", escapeSql(lDb.discountRate))
                    .Replace("{soldQuantity}", lDb.soldQuantity.ToString()).Replace("{mall}", lDb.mall.ToString()).Replace("{actCmsRate}", lDb.actCmsRate.ToString())
                    .Replace("{actEarn}", lDb.actEarn.ToString()).Replace("{excellence}", lDb.excellence.ToString()).Replace("{startTime}", lDb.startTime.ToString());

                OleDbCommand cmd = new OleDbCommand(sql, conn);
                cmd.ExecuteNonQuery();
                errMsg = "";
                return true;
            }
            catch (Exception ex)
            {
                errMsg = "出错啦！" + ex.ToString();
                return false;
            }
        }
        /// <summary>
        /// plusSql is appended verbatim after the WHERE clause and can carry ORDER BY or extra AND
        /// conditions; it needs a leading separator only if the caller's text lacks one, since a
        /// space is already added.
        /// </summary>
        public ArrayList selectBridgeItemsByItemTitle(string keyword, String plusSql, out string errMsg)
        {
            string sql = "select * from bridgeitem where itemTitle like '%" + escapeSql(keyword) + "%' " + plusSql;
            return selectBridgeItems(sql, out errMsg);
        }
        public ArrayList selectBridgeItemsByEventId(string eventId, String plusSql, out string errMsg)
        {
            string sql = "select * from bridgeitem where eventId='" + escapeSql(eventId) + "' " + plusSql;
            return selectBridgeItems(sql, out errMsg);
        }
        public ArrayList selectBridgeItemsByItemId(string itemId, String plusSql, out string errMsg)
        {
            string sql = "select * from bridgeitem where itemId='" + escapeSql(itemId) + "' " + plusSql;
            return selectBridgeItems(sql, out errMsg);
        }
        /// <summary>
        /// Looks up one event/item pair, which a caller can use to see whether a row already exists
        /// before inserting.
        /// </summary>
        public ArrayList selectBridgeItemsByEventIdItemId(string eventId, string itemId, out string errMsg)
        {
            string sql = "select * from bridgeitem where eventId='" + escapeSql(eventId) + "' and itemId='" + escapeSql(itemId) + "'";
            return selectBridgeItems(sql, out errMsg);
        }
        /// <summary>
        /// Runs any SELECT against bridgeitem whose result has every column read below. If a column
        /// is missing or a value fails to parse, the exception drops all rows read so far, returns
        /// an empty list and puts the text in errMsg.
        /// </summary>
        public ArrayList selectBridgeItems(string sql, out string errMsg)
        {
            OleDbDataReader dr = null;
            try
            {
                ArrayList dt = new ArrayList();
                OleDbCommand cmd = new OleDbCommand(sql, conn);
                dr = cmd.ExecuteReader();
                while (dr.Read())
                {
                    AliBridgeItem la = new AliBridgeItem();
                    // Numbers are parsed from their string form, so a NULL in a numeric column
                    // becomes an empty string and makes Parse throw.
                    la.biid = Int32.Parse(dr["biid"].ToString());
                    la.eventId = dr["eventId"].ToString();
                    la.itemId = dr["itemId"].ToString();
                    la.itemTitle = dr["itemTitle"].ToString();
                    la.sellerId = dr["sellerId"].ToString();
                    la.commissionRate = double.Parse(dr["commissionRate"].ToString());
                    la.isSoldOut = Int32.Parse(dr["isSoldOut"].ToString());
                    la.discountPrice = double.Parse(dr["discountPrice"].ToString());
                    la.auctionPrice = dr["auctionPrice"].ToString();
                    la.discountRate = dr["discountRate"].ToString();
                    la.soldQuantity = Int32.Parse(dr["soldQuantity"].ToString());
                    la.mall = Int32.Parse(dr["mall"].ToString());
                    la.actCmsRate = double.Parse(dr["actCmsRate"].ToString());
                    la.actEarn = double.Parse(dr["actEarn"].ToString());
                    la.excellence = Int32.Parse(dr["excellence"].ToString());
                    la.startTime = Int32.Parse(dr["startTime"].ToString());
                    dt.Add(la);
                }
                errMsg = "";
                dr.Close();
                return dt;
            }
            catch (Exception ex)
            {
                if (dr != null) dr.Close();
                errMsg = "出错啦：" + ex.ToString();
                return new ArrayList();
            }
        }
        /// <summary>
        /// Only itemId is filled on each returned AliBridgeItem; every other field keeps its
        /// default. The query therefore needs only an itemId column.
        /// </summary>
        public ArrayList selectBridgeItemIds(string sql, out string errMsg)
        {
            try
            {
                ArrayList dt = new ArrayList();
                OleDbCommand cmd = new OleDbCommand(sql, conn);
                OleDbDataReader dr = cmd.ExecuteReader();
                while (dr.Read())
                {
                    AliBridgeItem la = new AliBridgeItem();
                    la.itemId = dr["itemId"].ToString();
                    dt.Add(la);
                }
                errMsg = "";
                dr.Close();
                return dt;
            }
            catch (Exception ex)
            {
                errMsg = "出错啦：" + ex.ToString();
                return new ArrayList();
            }
        }
        /// <summary>
        /// Takes a comma-separated list of event ids, with or without SQL quoting, and flags those
        /// bridgeitem rows with excellence=1 using bound parameters.
        /// </summary>
        public bool updateBridgeItemExcellence(string eventidlist, out string errMsg)
        {
            try
            {
                string[] ids = eventidlist.Split(',');
                string[] marks = new string[ids.Length];
                OleDbCommand cmd = new OleDbCommand();
                cmd.Connection = conn;
                for (int i = 0; i < ids.Length; i++)
                {
                    string id = ids[i].Trim();
                    // Strips one pair of surrounding quotes and undoes quote doubling, so 'b''c'
                    // becomes b'c before it is bound as a value.
                    if (id.Length >= 2 && id.StartsWith("'") && id.EndsWith("'"))
                    {
                        id = id.Substring(1, id.Length - 2).Replace("''", "'");
                    }
                    // OLE DB binds parameters by position, not by name, so the @p names are labels
                    // only and the order of AddWithValue must match the order of the question
                    // marks.
                    marks[i] = "?";
                    cmd.Parameters.AddWithValue("@p" + i, id);
                }
                string sql = "update bridgeitem set excellence=1 where eventId in({eventidlist});";
                // For input 'a','b' the statement becomes update bridgeitem set excellence=1 where
                // eventId in(?,?). An empty input still yields one empty-string parameter.
                sql = sql.Replace("{eventidlist}", string.Join(",", marks));
                cmd.CommandText = sql;
                cmd.ExecuteNonQuery();
                errMsg = "";
                return true;
            }
            catch (Exception ex)
            {
                errMsg = "出错啦！" + ex.ToString();
                return false;
            }
        }
        /// <summary>
        /// Writes one bridgeinfo row by the same placeholder substitution as insertBridgeItem; only
        /// eventId is quoted.
        /// </summary>
        public bool insertBridgeInfo(AliBridgeInfo lDb, out string errMsg)
        {
            try
            {
                string sql = "INSERT INTO bridgeinfo(eventId, startTime, endTime, avgCommission, shareRate) VALUES ('{eventId}',{startTime},{endTime},{avgCommission},{shareRate});";
                sql = sql.Replace("{eventId}", escapeSql(lDb.eventId)).Replace("{startTime}", lDb.startTime.ToString()).Replace("{endTime}", lDb.endTime.ToString())
                    .Replace("{avgCommission}", lDb.avgCommission.ToString()).Replace("{shareRate}", lDb.shareRate.ToString());
                OleDbCommand cmd = new OleDbCommand(sql, conn);
                cmd.ExecuteNonQuery();
                errMsg = "";
                return true;
            }
            catch (Exception ex)
            {
                errMsg = "出错啦！" + ex.ToString();
                return false;
            }
        }
        public ArrayList selectBridgeInfoByEventId(string eventId, out string errMsg)
        {
            string sql = "select * from bridgeinfo where eventId='" + escapeSql(eventId) + "'";
            return selectBridgeInfos(sql, out errMsg);
        }
        /// <summary>
        /// Maps each row to an AliBridgeInfo. As in selectBridgeItems, a parse failure on any row
        /// discards the whole result and returns an empty list with the message.
        /// </summary>
        public ArrayList selectBridgeInfos(string sql, out string errMsg)
        {
            OleDbDataReader dr = null;
            try
            {
                ArrayList dt = new ArrayList();
                OleDbCommand cmd = new OleDbCommand(sql, conn);
                dr = cmd.ExecuteReader();
                while (dr.Read())
                {
                    AliBridgeInfo la = new AliBridgeInfo();
                    la.beid = Int32.Parse(dr["beid"].ToString());
                    la.eventId = dr["eventId"].ToString();
                    la.startTime = Int32.Parse(dr["startTime"].ToString());
                    la.endTime = Int32.Parse(dr["endTime"].ToString());
                    la.avgCommission = double.Parse(dr["avgCommission"].ToString());
                    la.shareRate = double.Parse(dr["shareRate"].ToString());
                    dt.Add(la);
                }
                errMsg = "";
                dr.Close();
                return dt;
            }
            catch (Exception ex)
            {
                if (dr != null) dr.Close();
                errMsg = "出错啦：" + ex.ToString();
                return new ArrayList();
            }
        }
        /// <summary>
        /// Returns the subset of the given comma-separated event ids that already exist in
        /// bridgeinfo, as plain strings.
        /// </summary>
        public ArrayList selectEventIdFromBridgeInfo(string eventIdListStr, out string errMsg)
        {
            try
            {
                // Input a,b becomes 'a', 'b'. Items are not trimmed, so a, b yields ' b' with a
                // leading space, which matches only an id stored with that space.
                string eventIdList = "'" + eventIdListStr.Replace("'", "''").Replace(",", "', '") + "'";
                string sql = "select eventId from bridgeinfo where eventId in (" + eventIdList + ");";
                ArrayList dt = new ArrayList();
                OleDbCommand cmd = new OleDbCommand(sql, conn);
                OleDbDataReader dr = cmd.ExecuteReader();
                while (dr.Read())
                {
                    dt.Add(dr["eventId"].ToString());
                }
                errMsg = "";
                dr.Close();
                return dt;
            }
            catch (Exception ex)
            {
                errMsg = "出错啦：" + ex.ToString();
                return new ArrayList();
            }
        }

        /// <summary>
        /// Runs any statement text as given on the shared connection and reports the outcome only
        /// through the return value and errMsg.
        /// </summary>
        public bool updateBySql(string sql, out string errMsg)
        {
            try
            {
                OleDbCommand cmd = new OleDbCommand(sql, conn);
                cmd.ExecuteNonQuery();
                errMsg = "";
                return true;
            }
            catch (Exception ex)
            {
                errMsg = "出错啦：" + ex.ToString();
                return false;
            }
        }

        /// <summary>
        /// Returns true only when every row in both tables has movflg=1. Two empty tables count as
        /// fully moved because 0 equals 0. With 10 of 10 items flagged but 2 of 3 infos flagged,
        /// the result is false.
        /// </summary>
        public bool isMoved(out String errMsg)
        {
            try
            {
                int movedItemCnt = 0, itemCnt = 0;
                // COUNT over a column counts only rows where that column is not NULL; the where
                // clause already limits the count to flagged rows.
                string sql = "select count(movflg) as movflgcnt from bridgeitem where movflg=1;";
                OleDbCommand cmd = new OleDbCommand(sql, conn);
                OleDbDataReader dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    movedItemCnt = Int32.Parse(dr["movflgcnt"].ToString());
                }
                dr.Close();
                sql = "select count(*) as allcnt from bridgeitem;";
                cmd = new OleDbCommand(sql, conn);
                dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    itemCnt = Int32.Parse(dr["allcnt"].ToString());
                }
                dr.Close();
                int movedInfoCnt = 0, infoCnt = 0;
                sql = "select count(movflg) as movflgcnt from bridgeinfo where movflg=1;";
                cmd = new OleDbCommand(sql, conn);
                dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    movedInfoCnt = Int32.Parse(dr["movflgcnt"].ToString());
                }
                dr.Close();
                sql = "select count(*) as allcnt from bridgeinfo;";
                cmd = new OleDbCommand(sql, conn);
                dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    infoCnt = Int32.Parse(dr["allcnt"].ToString());
                }
                dr.Close();
                if (movedItemCnt == itemCnt && movedInfoCnt == infoCnt)
                {
                    errMsg = "";
                    return true;
                }
            }
            catch
            {
                string sql = "alter table bridgeitem add movflg int not null";
                updateBySql(sql, out errMsg);
                sql = "alter table bridgeinfo add movflg int not null";
                updateBySql(sql, out errMsg);
            }
            errMsg = "";
            return false;
        }

        /// <summary>
        /// Public and reused across calls: it is created on first use and its text is reset each
        /// time, so it stays tied to the connection that existed when it was created.
        /// </summary>
        public OleDbCommand eventIdCommand;
        public ArrayList selectEventId()
        {
            try
            {
                ArrayList dt = new ArrayList();
                // Rows with movflg NULL are included explicitly because movflg<>1 is not true for
                // NULL.
                string sql = "select distinct eventId from bridgeitem where movflg<>1 or movflg is null;";
                if (eventIdCommand == null)
                {
                    eventIdCommand = new OleDbCommand(sql, conn);
                }
                else
                {
                    eventIdCommand.CommandText = sql;
                }
                OleDbDataReader dr = eventIdCommand.ExecuteReader();
                while (dr.Read())
                {
                    dt.Add(dr["eventId"].ToString());
                }
                dr.Close();
                dr.Dispose();
                return dt;
            }
            catch (Exception)
            {
                return new ArrayList();
            }
        }

        /// <summary>
        /// Always works on the default file under the config folder, even when the object was built
        /// with a custom dbPath, and finally reopens the default connection.
        /// </summary>
        public void Compact()
        {
            string path = basePath + @"\config\鹊桥数据.mdb";
            // This check runs before the try, so when the file is missing the exception reaches
            // the caller and the existing connection is left open.
            if (!File.Exists(path))
            {
                throw new Exception("目标数据库不存在,无法压缩");
            }
            try
            {
                // The connection is closed first because compaction cannot run on a file this
                // object still holds open.
                if (conn != null)
                {
                    conn.Close();
                    conn.Dispose();
                    conn = null;
                }
                // The timestamp down to the second gives the temporary compacted copy a name in
                // the same folder that does not collide with an earlier run.
                String filename = "alibrdg" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".bak";
                filename = path.Substring(0, path.LastIndexOf("\\") + 1) + filename;
                string str_Source = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + filename + ";Jet OLEDB:Database Password=YOUR_DB_PASSWORD"; //生成的新文件地址
                //这里是原始文件的地址。
                string str_Source0 = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + path + ";Jet OLEDB:Database Password=YOUR_DB_PASSWORD";
                JRO.JetEngineClass CE = new JRO.JetEngineClass();
                //进行必要的压缩，我这里就是从path里生成到
                //filename  里。
                CE.CompactDatabase(str_Source0, str_Source);
                // Overwrites the original with the compacted copy and then removes the copy. If
                // compaction or copying fails, the empty catch leaves the original as it was and
                // may leave the .bak file behind.
                File.Copy(filename, path, true);
                File.Delete(filename);
            }
            catch
            {
            }
            finally
            {
                // Runs whether or not compaction succeeded, so the object always has an open
                // connection again; since conn was set to null, getConn really reopens.
                getConn();
            }
        }
    }
}
