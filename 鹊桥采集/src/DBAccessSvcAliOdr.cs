/*
 * Keeps one OleDb connection to a Jet .mdb file and uses it to store and read order rows
 * (aliorder, alifeeorder), scheduled tasks (sendtask), campaign rows and qqgroupmember rows. Each
 * public method opens the connection lazily when conn is null. Where a table or column may be
 * missing, the method first probes for it with a count query and creates it through updateBySql.
 * The statement then runs through a cached OleDbCommand field, which is reused while its
 * connection is open and rebuilt on conn otherwise. Failures are caught and reported through the
 * out errMsg together with a false or null result. Compact closes the connection, compacts the
 * file and then reconnects.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Data;
using System.Collections;
using System.IO;
using common;
using static 鹊桥采集.ExcelUtil;

namespace 鹊桥采集
{
    /// <summary>
    /// Not synchronized: every method works on the same conn and on command fields that several
    /// methods share, so calls are expected to run one at a time.
    /// </summary>
    public class DBAccessSvcAliOdr
    {

        /// <summary>
        /// This is the process working directory at construction time, not the folder of the
        /// executable, so the default database path depends on where the process was started.
        /// </summary>
        private string basePath = Directory.GetCurrentDirectory();
        /// <summary>
        /// This is the single connection behind every command. Null means none is held: closeDbConn
        /// and Compact set it to null, and each method calls getConn again when it finds it null.
        /// </summary>
        private OleDbConnection conn;
        /// <summary>
        /// The file this instance opens; reconnects and Compact use it.
        /// </summary>
        private String mdbPathFile;
        /// <summary>
        /// Shared by insertOrder and insertTuanZhangOrder, which both overwrite its text and
        /// parameters. Each of them disposes it after executing but keeps the reference, and the
        /// next call reuses it only if its Connection still reports Open.
        /// </summary>
        public OleDbCommand insertcmd = null;
        public OleDbCommand insertSendTaskCmd;
        public OleDbCommand insertHideCmsCmd;
        /// <summary>
        /// Shared by selectOrderBySql, selectTuanZhangOrderBySql and selectOrderBySqlDictionary;
        /// each call replaces CommandText with its own query.
        /// </summary>
        private OleDbCommand selectOrderCommand = null;
        /// <summary>
        /// Used by updateBySql and updateTuanZhangBySql. Because updateBySql also runs the CREATE
        /// and ALTER statements, a table check inside updateTuanZhangBySql can change its text
        /// before the caller's statement is set.
        /// </summary>
        private OleDbCommand updateCmd = null;
        /// <summary>
        /// Shared by checkColomnExist, checkTableExist and selectHideCmsPlan(sql). The table check
        /// inside selectHideCmsPlan runs its probe on this field before the caller's query is
        /// assigned to it.
        /// </summary>
        private OleDbCommand myCommand;
        public OleDbCommand insertQQGroupCmd;
        /// <summary>
        /// Shared by selectQQGrpMemberList and selectGrpOfQQ.
        /// </summary>
        private OleDbCommand selQQGrpCommand;
        /// <summary>
        /// selectOrderBySqlDictionary replaces this field with a new dictionary on each call and
        /// returns that same instance, so the caller's result and this field are one object.
        /// </summary>
        public Dictionary<string, List<AlimamaTuanZhangOrder>> ordersByAuctionId = new Dictionary<string, List<AlimamaTuanZhangOrder>>();

        /// <summary>
        /// Used only by selectTaskBySql.
        /// </summary>
        private OleDbCommand selectTaskCommand = null;

        /// <summary>
        /// The file is expected under a config folder of the working directory. The connection
        /// opens right away, so an Open failure is thrown out of the constructor.
        /// </summary>
        public DBAccessSvcAliOdr()
        {
            mdbPathFile = basePath + "\\config\\阿里妈妈订单.mdb";
            getConn();
        }

        /// <summary>
        /// Stores the given path for later reconnects and Compact, then opens it; an Open failure
        /// is thrown to the caller.
        /// </summary>
        public DBAccessSvcAliOdr(String dbFile)
        {
            mdbPathFile = dbFile;
            getConn(dbFile);
        }


        /// <summary>
        /// Reconnects to the stored path. Every method calls this when it finds conn null,
        /// including after closeDbConn.
        /// </summary>
        public void getConn()
        {
            getConn(mdbPathFile);
        }


        public void getConn(String dbFile)
        {

            // A connection is opened only when none is held, and kept only once open, so a failed
            // open is tried again on the next call. A different dbFile is ignored while one is held.
            if (conn == null)
            {
                // The path is concatenated into the connection string unchanged.
                String connStr = "Provider=Microsoft.Jet.OLEDB.4.0 ;Data Source=" + dbFile + ";Jet OLEDB:Database Password=YOUR_DB_PASSWORD";
                OleDbConnection opened = new OleDbConnection(connStr);
                opened.Open();
                conn = opened;
            }
        }





        #region 阿里订单库
        /// <summary>
        /// 插入阿里妈妈订单
        /// </summary>
        /// <param name="lDb"></param>
        /// <param name="errMsg"></param>
        /// <returns></returns>
        public Boolean insertOrder(AlimamaOrder lDb, out String errMsg)
        {
            // The column probe runs before the null check on conn, which still works because
            // checkColomnExist opens the connection itself. The errMsg it sets is overwritten on
            // both the success and the failure path.
            try
            {
                //检查列是否存在，不存在则建立
                createTOdrCPosionIfNotExist(out errMsg);
                if (conn == null)
                {
                    getConn();
                }
                // Third-party orders are stored by putting "9" in front of payStatus, and
                // setOrderBean strips it again. For example, payStatus "3" with isThird is stored
                // as "93". This changes the caller's object, so inserting the same object twice
                // stores "993".
                if (lDb.isThird)
                {
                    lDb.payStatus = "9" + lDb.payStatus;
                }
                // An order already stored (same taobaoTradeId and auctionId) gives way to its newer state.
                using (OleDbCommand cmd = new OleDbCommand("DELETE FROM aliorder WHERE taobaoTradeId=? AND auctionId=?", conn))
                {
                    // The delete and the insert are separate statements with no transaction, so if
                    // the insert fails, the earlier row stays deleted.
                    addParam(cmd, lDb.taobaoTradeId);
                    addParam(cmd, lDb.auctionId);
                    cmd.ExecuteNonQuery();
                }
                // Fourteen columns match fourteen positional placeholders; oid is not supplied
                // here.
                String insertDate = "INSERT INTO aliorder(" +
                    "taobaoTradeId, " +
                    "auctionId, " +
                    "auctionTitle, " +
                    "exShopTitle, " +
                    "payStatus, " +
                    "auctionNum, " +
                    "totalAlipayFeeString, " +
                     "feeString, " +
                    "discountAndSubsidyToString, " +
                    "tbTradeCreateTime, payPubTime, terminalType, promotPosition, alimamaAccount) VALUES (" +
                    "?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?);";


                // The reuse check fails once the connection has been closed (for example by
                // closeDbConn), because the command still points at the old, closed connection
                // object; in that case a new command is built on the current conn.
                if (insertcmd != null && insertcmd.Connection != null && insertcmd.Connection.State == ConnectionState.Open)
                {
                    insertcmd.CommandText = insertDate;
                }
                else
                {
                    insertcmd = new OleDbCommand(insertDate, conn);
                }

                // Clearing is required because a reused command still holds the previous call's
                // parameters. OleDb binds "?" by position, so the addParam calls must follow the
                // column list order exactly.
                insertcmd.Parameters.Clear();
                addParam(insertcmd, lDb.taobaoTradeId);
                addParam(insertcmd, lDb.auctionId);
                // Only the two titles have quotes, newlines and tabs removed. A null title throws
                // here, and the catch turns that into a false return.
                addParam(insertcmd, lDb.auctionTitle.Replace("'", "").Replace("\n", "").Replace("\t", ""));
                addParam(insertcmd, lDb.exShopTitle.Replace("'", "").Replace("\n", "").Replace("\t", ""));
                addParam(insertcmd, lDb.payStatus);
                addParam(insertcmd, lDb.auctionNum);
                addParam(insertcmd, lDb.totalAlipayFeeString);
                addParam(insertcmd, lDb.feeString);
                addParam(insertcmd, lDb.discountAndSubsidyToString);
                addParam(insertcmd, lDb.tbTradeCreateTime);
                addParam(insertcmd, lDb.payPubTime);
                addParam(insertcmd, lDb.terminalType);
                addParam(insertcmd, lDb.promotPosition);
                addParam(insertcmd, lDb.alimamaAccount);

                insertcmd.ExecuteNonQuery();
                insertcmd.Dispose();
                errMsg = "";
                return true;
            }
            catch (Exception e)
            {
                // errMsg carries the full exception text, including the stack trace.
                errMsg = e.ToString();
                return false;
            }
        }

        /// <summary>
        /// 根据sql查询 AlimamaOrder 集合
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="errMsg"></param>
        /// <returns></returns>
        public ArrayList selectOrderBySql(String sql, out  String errMsg)
        {

            try
            {
                //检查列是否存在，不存在则建立
                createTOdrCPosionIfNotExist(out errMsg);
                if (conn == null)
                {
                    getConn();
                }

                if (selectOrderCommand != null && selectOrderCommand.Connection != null && selectOrderCommand.Connection.State == ConnectionState.Open)
                {
                    selectOrderCommand.CommandText = sql;
                }
                else
                {
                    selectOrderCommand = new OleDbCommand(sql, conn);
                }

                ArrayList list = new ArrayList();

                // The caller's SQL runs as given. The rows must contain every column that
                // setOrderBean reads, otherwise the indexer throws and the method returns null.
                OleDbDataReader reader = selectOrderCommand.ExecuteReader();
                while (reader.Read())
                {
                    AlimamaOrder alimamaOrder = setOrderBean(reader);
                    list.Add(alimamaOrder);
                }
                errMsg = "";
                reader.Close();
                reader.Dispose();
                return list;
            }
            catch (Exception e)
            {

                errMsg = e.ToString();
                // Null means failure, while a query with no rows returns an empty list, so callers
                // can tell the two apart.
                return null;
            }
        }
        /// <summary>
        /// 将查询结果钟的AlimamaOrder赋予bean
        /// </summary>
        /// <param name="reader"></param>
        /// <returns></returns>
        private AlimamaOrder setOrderBean(OleDbDataReader reader)
        {
            // A DBNull in any column becomes "" through ToString. For oid that makes int.Parse
            // throw, which fails the whole query in selectOrderBySql.
            AlimamaOrder order = new AlimamaOrder();
            order.oid = int.Parse(reader["oid"].ToString());
            order.taobaoTradeId = reader["taobaoTradeId"].ToString();
            order.auctionId = reader["auctionId"].ToString();
            order.auctionTitle = reader["auctionTitle"].ToString();
            order.exShopTitle = reader["exShopTitle"].ToString();
            string ps = reader["payStatus"].ToString();
            // Every stored payStatus that begins with "9" is read back as a third-party order with
            // one leading character removed, for example "93" becomes "3" with isThird true.
            if (ps.StartsWith("9"))
            {
                ps = ps.Substring(1);
                order.isThird = true;
            }
            order.payStatus = ps;
            order.auctionNum = reader["auctionNum"].ToString();
            order.totalAlipayFeeString = reader["totalAlipayFeeString"].ToString();

            order.feeString = reader["feeString"].ToString();
            order.discountAndSubsidyToString = reader["discountAndSubsidyToString"].ToString();
            order.tbTradeCreateTime = reader["tbTradeCreateTime"].ToString();
            order.payPubTime = reader["payPubTime"].ToString();
            order.terminalType = reader["terminalType"].ToString();
            order.promotPosition = reader["promotPosition"].ToString();
            order.alimamaAccount = reader["alimamaAccount"].ToString();
            return order;
        }

        /// <summary>
        /// 检查表中某列是否存在
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="colomnName"></param>
        /// <param name="errMsg"></param>
        /// <returns></returns>
        public Boolean checkColomnExist(String tableName, String colomnName, out String errMsg)
        {
            // Returns true only if the count query on that column runs. Any exception gives false,
            // including a missing table or a connection that cannot open, and errMsg is empty in
            // both cases.
            try
            {
                String sql = "select count(" + colomnName + ") from " + tableName;
                if (conn == null)
                {
                    getConn();
                }
                if (myCommand != null && myCommand.Connection != null && myCommand.Connection.State == ConnectionState.Open)
                {
                    myCommand.CommandText = sql;
                }
                else
                {
                    myCommand = new OleDbCommand(sql, conn);
                }
                // The reader is opened only so the engine parses and runs the query; it is closed
                // at once without reading.
                OleDbDataReader reader = myCommand.ExecuteReader();
                reader.Close();
                errMsg = "";
                return true;
            }
            catch
            {
                errMsg = "";
                return false;
            }

        }

        /// <summary>
        /// 如果列不存在，在订单表中添加该列
        /// </summary>
        /// <param name="errMsg"></param>
        private void createTOdrCPosionIfNotExist(out String errMsg)
        {
            // Runs on every insertOrder and selectOrderBySql call, so each of those costs one
            // extra probe query. A failing ALTER only sets errMsg, which those callers then
            // overwrite.
            if (!checkColomnExist("aliorder", "promotPosition", out errMsg))
            {
                //alter
                String sql = "alter table aliorder "
                        + "add COLUMN promotPosition varchar(100) NOT NULL";

                updateBySql(sql, out errMsg);
            }
        }


        /// <summary>
        /// Runs any non-query text, including the CREATE and ALTER statements that the table and
        /// column checks issue, and the delete methods.
        /// </summary>
        public Boolean updateBySql(String updatetSql, out String errMsg)
        {
            try
            {
                if (conn == null)
                {
                    getConn();
                }
                if (updateCmd != null && updateCmd.Connection != null && updateCmd.Connection.State == ConnectionState.Open)
                {
                    updateCmd.CommandText = updatetSql;
                }
                else
                {
                    updateCmd = new OleDbCommand(updatetSql, conn);
                }

                updateCmd.ExecuteNonQuery();

                errMsg = "";
                return true;
            }
            catch (Exception e)
            {

                errMsg = e.ToString();
                return false;
            }
        }
        #endregion


        #region 计划相关

        public Boolean insertSendTask(SendTask lDb, out String errMsg)
        {
            try
            {
                if (conn == null)
                {
                    getConn();
                }

                // taskdt is stored exactly as the caller passes it. Only updateSendTask strips the
                // year prefix that selectTaskBySql adds.
                String insertDate = "INSERT INTO sendtask(" +
                    "taskdt,taskname) VALUES (" +
                    "?,?);";


                if (insertSendTaskCmd != null && insertSendTaskCmd.Connection != null && insertSendTaskCmd.Connection.State == ConnectionState.Open)
                {
                    insertSendTaskCmd.CommandText = insertDate;
                }
                else
                {
                    insertSendTaskCmd = new OleDbCommand(insertDate, conn);
                }

                insertSendTaskCmd.Parameters.Clear();
                addParam(insertSendTaskCmd, lDb.taskdt);
                addParam(insertSendTaskCmd, lDb.taskname);

                insertSendTaskCmd.ExecuteNonQuery();
                insertSendTaskCmd.Dispose();
                errMsg = "";
                return true;
            }
            catch (Exception e)
            {
                errMsg = e.ToString();
                return false;
            }
        }

        public Boolean updateSendTask(SendTask lDb, out String errMsg)
        {
            // Unlike most statements here, this one binds its values as parameters, in the order
            // taskdt, taskname, taskid.
            String sql = "update sendtask set taskdt=?,taskname=? where taskid=?";
            // Removes the four-character year that selectTaskBySql puts in front, for example
            // "yyyy0123456789" becomes "0123456789". This runs before the try, so a value shorter
            // than four characters throws ArgumentOutOfRangeException to the caller instead of
            // returning false.
            String taskdt = lDb.taskdt.Substring(4);
            try
            {
                if (conn == null)
                {
                    getConn();
                }
                // A fresh command per call, disposed by using, rather than a cached field.
                using (OleDbCommand cmd = new OleDbCommand(sql, conn))
                {
                    addParam(cmd, taskdt);
                    addParam(cmd, lDb.taskname);
                    addParam(cmd, lDb.taskid);
                    cmd.ExecuteNonQuery();
                }
                errMsg = "";
                return true;
            }
            catch (Exception e)
            {
                errMsg = e.ToString();
                return false;
            }
        }

        public Boolean deleteAllSendTask(out String errMsg)
        {
            // Deletes every row of sendtask.
            String sql = "delete from sendtask ";
            return updateBySql(sql, out errMsg);
        }

        public Boolean deleteSendTask(SendTask lDb, out String errMsg)
        {
            String sql = "delete from sendtask  where taskid={taskid}";
            // taskid is formatted into the SQL text rather than bound as a parameter.
            sql = sql.Replace("{taskid}", "" + lDb.taskid);
            return updateBySql(sql, out errMsg);
        }

        /// <summary>
        /// 根据sql查询计划任务
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="errMsg"></param>
        /// <returns></returns>
        public ArrayList selectTaskBySql(String sql, out  String errMsg)
        {

            try
            {
                if (conn == null)
                {
                    getConn();
                }
                ArrayList list = new ArrayList();

                if (selectTaskCommand != null && selectTaskCommand.Connection != null && selectTaskCommand.Connection.State == ConnectionState.Open)
                {
                    selectTaskCommand.CommandText = sql;
                }
                else
                {
                    selectTaskCommand = new OleDbCommand(sql, conn);
                }

                OleDbDataReader reader = selectTaskCommand.ExecuteReader();
                while (reader.Read())
                {
                    SendTask task = new SendTask();
                    task.taskid = int.Parse(reader["taskid"].ToString());
                    string taskdt = reader["taskdt"].ToString();
                    // The current year is prefixed, and a stored value that is not ten characters
                    // long gets exactly one "0" in front. For example, stored "123456789" reads as
                    // "yyyy0123456789". The year comes from the clock at read time, not from the
                    // row.
                    task.taskdt = DateTime.Now.ToString("yyyy") + ((taskdt.Length != 10) ? "0" + taskdt : taskdt);
                    task.taskname = reader["taskname"].ToString();
                    list.Add(task);
                }
                reader.Close();
                reader.Dispose();
                errMsg = "";
                return list;
            }
            catch (Exception e)
            {
                errMsg = e.ToString();
                return null;
            }
        }

        #endregion

        #region 隐藏计划链接相关
        public Boolean insertHideCmsPlan(String shopkeeperid, String usernumberid, String campaignid, out String errMsg)
        {
            try
            {
                if (conn == null)
                {
                    getConn();
                }
                // Ensures the campaign table exists before inserting. The errMsg from this check
                // is overwritten below.
                createCmpTableIfNotExist(out errMsg);
                String insertDate = "INSERT INTO campaign(" +
                    "shopkeeperid, usernumberid, campaignid) VALUES (" +
                    "'{shopkeeperid}','{usernumberid}','{campaignid}');";

                // Values are inlined into the SQL text with single quotes doubled by escapeSql.
                insertDate = insertDate.Replace("{shopkeeperid}", escapeSql(shopkeeperid))
                    .Replace("{usernumberid}", escapeSql(usernumberid))
                    .Replace("{campaignid}", escapeSql(campaignid));


                if (insertHideCmsCmd != null && insertHideCmsCmd.Connection != null && insertHideCmsCmd.Connection.State == ConnectionState.Open)
                {
                    insertHideCmsCmd.CommandText = insertDate;
                }
                else
                {
                    insertHideCmsCmd = new OleDbCommand(insertDate, conn);
                }

                // campaign has a primary key over all three columns, so inserting an existing
                // triple fails and ends in the catch below.
                insertHideCmsCmd.ExecuteNonQuery();
                errMsg = "";
                return true;
            }
            catch (Exception e)
            {
                errMsg = "出错啦！" + e.ToString();
                // Closing here means the next call reopens through getConn, and every cached
                // command then fails its Open check and is rebuilt on the new connection.
                closeDbConn();
                return false;
            }

        }


        public HideCmsPlan selectHideCmsPlan(String shopkeeperid, String usernumberid, String campaignid, out String errMsg)
        {
            // Exact match on all three ids, with quotes escaped.
            String sql = "select * from campaign where shopkeeperid='" + escapeSql(shopkeeperid) + "' and  "
                + "usernumberid='" + escapeSql(usernumberid) + "' and campaignid='" + escapeSql(campaignid) + "';";
            return selectHideCmsPlan(sql, out errMsg);
        }
        public HideCmsPlan selectHideCmsPlan(String sql, out String errMsg)
        {
            try
            {
                if (conn == null)
                {
                    getConn();
                }
                // The table probe uses myCommand before its text is replaced with the caller's
                // query, so this order must be kept.
                createCmpTableIfNotExist(out errMsg);
                if (myCommand != null && myCommand.Connection != null && myCommand.Connection.State == ConnectionState.Open)
                {
                    myCommand.CommandText = sql;
                }
                else
                {
                    myCommand = new OleDbCommand(sql, conn);
                }
                OleDbDataReader reader = myCommand.ExecuteReader();

                // Returns on the first row only. In that case errMsg keeps whatever the table
                // check left in it, which is empty unless a CREATE failed.
                while (reader.Read())
                {
                    HideCmsPlan cmp = new HideCmsPlan();
                    cmp.shopkeeperid = reader["shopkeeperid"].ToString();
                    cmp.usernumberid = reader["usernumberid"].ToString();
                    cmp.campaignid = reader["campaignid"].ToString();
                    reader.Close();
                    return cmp;
                }
                reader.Close();
                errMsg = "";
                // Null is returned both when nothing matches and on error; only errMsg tells the
                // two apart.
                return null;
            }
            catch (Exception e)
            {
                errMsg = "出错啦：" + e.ToString();
                closeDbConn();
                return null;
            }

        }
        #endregion

        #region QQ群相关
        public Boolean insertQQGroupMember(String qqGrpId, String qqGrpName, QQGroupMember qqGroupMember, out String errMsg)
        {
            try
            {
                if (conn == null)
                {
                    getConn();
                }
                // The table is created if needed, and its primary key (qq, qqgroup) makes a
                // repeated member and group pair fail and return false, which also closes the
                // connection.
                createQQGrpMemberTableIfNotExist(out errMsg);
                String insertDate = "INSERT INTO qqgroupmember(" +
                    "qq, qqgroup, qqgroupname) VALUES (" +
                    "'{qq}','{qqgroup}','{qqgroupname}');";

                // uin and qqGrpId have their quotes doubled, while the group name has its quotes
                // removed.
                insertDate = insertDate.Replace("{qq}", escapeSql(qqGroupMember.uin))
                    .Replace("{qqgroup}", escapeSql(qqGrpId))
                    .Replace("{qqgroupname}", qqGrpName.Replace("'", ""));

                if (insertQQGroupCmd != null && insertQQGroupCmd.Connection != null && insertQQGroupCmd.Connection.State == ConnectionState.Open)
                {
                    insertQQGroupCmd.CommandText = insertDate;
                }
                else
                {
                    insertQQGroupCmd = new OleDbCommand(insertDate, conn);
                }

                insertQQGroupCmd.ExecuteNonQuery();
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

        public Boolean deleteQQGrpMember(out String errMsg)
        {
            // The table is created first so that deleting from it cannot fail on a database that
            // does not have it yet. All rows are removed.
            createQQGrpMemberTableIfNotExist(out errMsg);
            String sql = "delete from qqgroupmember";
            return updateBySql(sql, out errMsg);
        }

        public ArrayList selectQQGrpMemberList(out String errMsg)
        {
            // Counts the groups per qq, highest first. Because (qq, qqgroup) is the primary key,
            // the count is the number of distinct groups; for example, a qq stored with three
            // groups gets ingrpnum 3.
            string sql = "select qq,count(qqgroup) as ingrpnum from qqgroupmember group by qq order by count(qqgroup) desc;";
            try
            {
                if (conn == null)
                {
                    getConn();
                }
                createQQGrpMemberTableIfNotExist(out errMsg);
                if (selQQGrpCommand != null && selQQGrpCommand.Connection != null && selQQGrpCommand.Connection.State == ConnectionState.Open)
                {
                    selQQGrpCommand.CommandText = sql;
                }
                else
                {
                    selQQGrpCommand = new OleDbCommand(sql, conn);
                }
                ArrayList list = new ArrayList();

                OleDbDataReader reader = selQQGrpCommand.ExecuteReader();
                while (reader.Read())
                {
                    QQGroupMember qqGroupMember = new QQGroupMember();
                    qqGroupMember.uin = reader["qq"].ToString();
                    // The count column is parsed as int, and a value that fails to parse turns the
                    // whole call into a null result.
                    qqGroupMember.ingrpnum = int.Parse(reader["ingrpnum"].ToString());
                    list.Add(qqGroupMember);
                }
                reader.Close();
                errMsg = "";
                return list;
            }
            catch (Exception e)
            {
                errMsg = "出错啦：" + e.ToString();
                closeDbConn();
                return null;
            }
        }

        public ArrayList selectGrpOfQQ(String qq, out String errMsg)
        {
            try
            {
                if (conn == null)
                {
                    getConn();
                }
                createQQGrpMemberTableIfNotExist(out errMsg);
                // Lists every stored group for one qq, mapping qqgroup to gc and qqgroupname to
                // gn.
                String sql = "select * from qqgroupmember where qq='" + escapeSql(qq) + "' ";
                if (selQQGrpCommand != null && selQQGrpCommand.Connection != null && selQQGrpCommand.Connection.State == ConnectionState.Open)
                {
                    selQQGrpCommand.CommandText = sql;
                }
                else
                {
                    selQQGrpCommand = new OleDbCommand(sql, conn);
                }
                ArrayList list = new ArrayList();

                OleDbDataReader reader = selQQGrpCommand.ExecuteReader();
                while (reader.Read())
                {
                    QQGroup qqGrp = new QQGroup();
                    qqGrp.gc = reader["qqgroup"].ToString();
                    qqGrp.gn = reader["qqgroupname"].ToString();
                    list.Add(qqGrp);
                }
                reader.Close();
                errMsg = "";
                return list;
            }
            catch (Exception e)
            {
                errMsg = "出错啦：" + e.ToString();
                closeDbConn();
                return null;
            }
        }
        #endregion

        #region 数据库压缩

        /// <summary>
        /// Same probe pattern as checkColomnExist. Any exception, including a failed connection,
        /// reads as a missing table, and callers then try to create it.
        /// </summary>
        public bool checkTableExist(String tableName, out String errMsg)
        {
            try
            {
                String sql = "select count(1) from " + tableName;
                if (conn == null)
                {
                    getConn();
                }
                if (myCommand != null && myCommand.Connection != null && myCommand.Connection.State == ConnectionState.Open)
                {
                    myCommand.CommandText = sql;
                }
                else
                {
                    myCommand = new OleDbCommand(sql, conn);
                }
                OleDbDataReader reader = myCommand.ExecuteReader();
                reader.Close();
                errMsg = "";
                return true;
            }
            catch
            {
                errMsg = "";
                return false;
            }

        }

        private void createCmpTableIfNotExist(out String errMsg)
        {
            if (!checkTableExist("campaign", out errMsg))
            {
                // The composite key over all three ids rejects duplicate rows.
                String sql = "CREATE TABLE campaign ("
        + "shopkeeperid varchar(30) NOT NULL,"
        + "usernumberid varchar(30) NOT NULL,"
        + "campaignid varchar(30) NOT NULL , "
        + " PRIMARY KEY (shopkeeperid,usernumberid,campaignid) ) ";

                updateBySql(sql, out errMsg);
            }
        }

        private void createQQGrpMemberTableIfNotExist(out String errMsg)
        {
            if (!checkTableExist("qqgroupmember", out errMsg))
            {
                // The key over qq and qqgroup allows one row per member and group pair.
                String sql = "CREATE TABLE qqgroupmember ("
        + "qq varchar(30) NOT NULL,"
        + "qqgroup varchar(30) NOT NULL,"
        + "qqgroupname varchar(100) NOT NULL , "
        + " PRIMARY KEY (qq,qqgroup) ) ";

                updateBySql(sql, out errMsg);
            }
        }

        /// <summary>
        /// With conn already null, Close throws, the catch runs, and conn stays null, so repeated
        /// calls end in the same state.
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

        public void Compact()
        {
            // This compacts the file the instance was opened on, and the finally block reconnects
            // to it. The missing-file exception is thrown before the try, so in that case no
            // reconnect happens and conn is left as it was.
            String DataSource = mdbPathFile;
            if (!File.Exists(DataSource))
            {
                throw (new Exception("目标数据库不存在,无法压缩"));
            }
            try
            {
                // If conn is null at this point, Close throws, the catch swallows it without
                // compacting, and finally still reconnects.
                conn.Close();
                conn.Dispose();
                conn = null;
                // The temporary file is named from the current time to the second and placed in
                // the database's folder. With no backslash in the path, the prefix is empty and
                // the file lands in the working directory.
                String TempDB = "aliodr" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".bak";
                TempDB = DataSource.Substring(0, DataSource.LastIndexOf("\\") + 1) + TempDB;
                string TempDBConn = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + TempDB + ";Jet OLEDB:Database Password=YOUR_DB_PASSWORD";
                string DataSourceConn = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + DataSource + ";Jet OLEDB:Database Password=YOUR_DB_PASSWORD";
                JRO.JetEngineClass jetE = new JRO.JetEngineClass();
                // Writes a compacted copy of the database to the temporary path; the source file
                // is only read here.
                jetE.CompactDatabase(DataSourceConn, TempDBConn);
                // Overwrites the original with the compacted copy. The empty catch hides any
                // failure, and a temporary file may be left behind if copy or delete fails.
                File.Copy(TempDB, DataSource, true);
                File.Delete(TempDB);
            }
            catch
            {
            }
            finally
            {
                getConn();
            }
        }
        #endregion

        #region t团长的订单信息
        /// <summary>
        /// 如果表不存在，创建订单表
        /// </summary>
        /// <param name="errMsg"></param>
        private void createFeeOrderTableIfNotExist(out String errMsg)
        {
            if (!checkTableExist("alifeeorder", out errMsg))
            {
                // oid is a COUNTER, so the database numbers rows itself. The three time columns
                // are DATETIME and every other column is varchar.
                String sql = "CREATE TABLE alifeeorder ("
                        + "oid COUNTER NOT NULL ,"
                       + "taobaoTradeId varchar ,"
                       + "tbTradeCreateTime DATETIME ,"
                       + "tbTradeClickTime DATETIME ,"
                       + "auctionTitle varchar ,"
                       + "auctionId varchar ,"
                       + "aliwangwang varchar ,"
                       + "exShopTitle varchar ,"
                       + "auctionNum varchar ,"
                       + "price varchar ,"
                       + "payStatus varchar ,"
                       + "fee varchar ,"
                       + "payPrice varchar ,"
                       + "totalAlipayFeeString varchar ,"
                       + "tbTradeGetTime DATETIME ,"
                       + "GetPrice varchar ,"
                       + "GetfeePrice varchar ,"
                       + "activityId varchar , "
                       + " PRIMARY KEY (oid) ) ";

                updateBySql(sql, out errMsg);
            }
        }
        /// <summary>
        /// 插入阿里妈妈订单
        /// </summary>
        /// <param name="lDb"></param>
        /// <param name="errMsg"></param>
        /// <returns></returns>
        public Boolean insertTuanZhangOrder(AlimamaTuanZhangOrder lDb, out String errMsg)
        {
            try
            {
                if (conn == null)
                {
                    getConn();
                }
                //检查表是否存在，不存在则建立
                createFeeOrderTableIfNotExist(out errMsg);
                // Seventeen columns and seventeen placeholders; oid is left to the COUNTER.
                String insertDate = "INSERT INTO alifeeorder(" +
                    "taobaoTradeId, " +
                    "tbTradeCreateTime, " +
                    "tbTradeClickTime, " +
                    "auctionTitle, " +
                    "auctionId, " +
                    "aliwangwang, " +
                    "exShopTitle, " +
                    "auctionNum, " +
                    "price, " +
                    "payStatus, " +
                    "fee, " +
                    "payPrice, " +
                    "totalAlipayFeeString, " +
                    "tbTradeGetTime, " +
                    "GetPrice, " +
                    "GetfeePrice, " +
                    "activityId" +

                    ") VALUES (" +
                    "?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?);";



                // Reuses the same command field as insertOrder, so its text and parameters are
                // fully replaced on every call.
                if (insertcmd != null && insertcmd.Connection != null && insertcmd.Connection.State == ConnectionState.Open)
                {
                    insertcmd.CommandText = insertDate;
                }
                else
                {
                    insertcmd = new OleDbCommand(insertDate, conn);
                }

                insertcmd.Parameters.Clear();
                addParam(insertcmd, lDb.taobaoTradeId);
                addParam(insertcmd, lDb.tbTradeCreateTime);
                addParam(insertcmd, lDb.tbTradeClickTime);
                // Only auctionTitle is cleaned of quotes, newlines and tabs, and a null title
                // throws into the catch.
                addParam(insertcmd, lDb.auctionTitle.Replace("'", "").Replace("\n", "").Replace("\t", ""));
                addParam(insertcmd, lDb.auctionId);
                addParam(insertcmd, lDb.aliwangwang);
                addParam(insertcmd, lDb.exShopTitle);
                addParam(insertcmd, lDb.auctionNum);
                addParam(insertcmd, lDb.price);
                addParam(insertcmd, lDb.payStatus);
                addParam(insertcmd, lDb.fee);
                addParam(insertcmd, lDb.payPrice);
                // An empty total is stored as "0". An empty tbTradeGetTime becomes DBNull, so the
                // DATETIME column gets a null rather than an empty string; other null fields
                // become "" through addParam.
                addParam(insertcmd, string.IsNullOrEmpty(lDb.totalAlipayFeeString) ? "0" : lDb.totalAlipayFeeString);
                addParam(insertcmd, string.IsNullOrEmpty(lDb.tbTradeGetTime) ? (object)DBNull.Value : lDb.tbTradeGetTime);
                addParam(insertcmd, lDb.GetPrice);
                addParam(insertcmd, lDb.GetfeePrice);
                addParam(insertcmd, lDb.activityId);

                insertcmd.ExecuteNonQuery();
                insertcmd.Dispose();
                errMsg = "";
                return true;
            }
            catch (Exception e)
            {
                errMsg = e.ToString();
                return false;
            }
        }

        /// <summary>
        /// 根据sql查询 AlimamaTuanZhangOrder 集合
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="errMsg"></param>
        /// <returns></returns>
        public List<AlimamaTuanZhangOrder> selectTuanZhangOrderBySql(String sql, out  String errMsg)
        {

            try
            {
                if (conn == null)
                {
                    getConn();
                }
                //检查表是否存在，不存在则建立
                createFeeOrderTableIfNotExist(out errMsg);

                if (selectOrderCommand != null && selectOrderCommand.Connection != null && selectOrderCommand.Connection.State == ConnectionState.Open)
                {
                    selectOrderCommand.CommandText = sql;
                }
                else
                {
                    selectOrderCommand = new OleDbCommand(sql, conn);
                }

                List<AlimamaTuanZhangOrder> list = new List<AlimamaTuanZhangOrder>();

                OleDbDataReader reader = selectOrderCommand.ExecuteReader();
                while (reader.Read())
                {
                    AlimamaTuanZhangOrder alimamaOrder = setTuanZhangOrderBean(reader);
                    list.Add(alimamaOrder);
                }
                errMsg = "";
                reader.Close();
                reader.Dispose();
                return list;
            }
            catch (Exception e)
            {

                errMsg = e.ToString();
                return null;
            }
        }

        /// <summary>
        /// Groups the result rows by auctionId. For example, rows with auctionIds X, Y and X give
        /// {X: [row1, row3], Y: [row2]}.
        /// </summary>
        public Dictionary<string, List<AlimamaTuanZhangOrder>> selectOrderBySqlDictionary(string sql, out  String errMsg)
        {

            try
            {
                if (conn == null)
                {
                    getConn();
                }
                //检查表是否存在，不存在则建立
                createFeeOrderTableIfNotExist(out errMsg);
                if (selectOrderCommand != null && selectOrderCommand.Connection != null && selectOrderCommand.Connection.State == ConnectionState.Open)
                {
                    selectOrderCommand.CommandText = sql;
                }
                else
                {
                    selectOrderCommand = new OleDbCommand(sql, conn);
                }

                // A new dictionary is created per call, so results never accumulate across calls.
                ordersByAuctionId = new Dictionary<string, List<AlimamaTuanZhangOrder>>();
                OleDbDataReader reader = selectOrderCommand.ExecuteReader();
                while (reader.Read())
                {
                    // A row that fails to map, such as one whose oid cannot be parsed, is skipped
                    // silently while the remaining rows are still grouped.
                    try
                    {
                        AlimamaTuanZhangOrder alimamaOrder = setTuanZhangOrderBean(reader);

                        List<AlimamaTuanZhangOrder> listInner = new List<AlimamaTuanZhangOrder>();
                        // When the key exists, the same list object is appended to, then removed
                        // and added back under the same key, so the net effect is only the append.
                        if (ordersByAuctionId.TryGetValue(alimamaOrder.auctionId, out listInner))
                        {
                            listInner.Add(alimamaOrder);
                            ordersByAuctionId.Remove(alimamaOrder.auctionId);
                            ordersByAuctionId.Add(alimamaOrder.auctionId, listInner);
                        }
                        else
                        {
                            listInner = new List<AlimamaTuanZhangOrder>();
                            listInner.Add(alimamaOrder);
                            ordersByAuctionId.Add(alimamaOrder.auctionId, listInner);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                errMsg = "";
                reader.Close();
                reader.Dispose();
                return ordersByAuctionId;
            }
            catch (Exception e)
            {
                errMsg = e.ToString();
                return null;
            }
        }

        public Boolean updateTuanZhangBySql(String updatetSql, out String errMsg)
        {
            try
            {
                if (conn == null)
                {
                    getConn();
                }
                // The table check may run a CREATE through updateBySql, which also sets updateCmd,
                // so the caller's text must be assigned after it, as it is here.
                createFeeOrderTableIfNotExist(out errMsg);
                if (updateCmd != null && updateCmd.Connection != null && updateCmd.Connection.State == ConnectionState.Open)
                {
                    updateCmd.CommandText = updatetSql;
                }
                else
                {
                    updateCmd = new OleDbCommand(updatetSql, conn);
                }

                updateCmd.ExecuteNonQuery();

                errMsg = "";
                return true;
            }
            catch (Exception e)
            {

                errMsg = e.ToString();
                return false;
            }
        }

        /// <summary>
        /// 将查询结果钟的AlimamaTuanZhangOrder赋予bean
        /// </summary>
        /// <param name="reader"></param>
        /// <returns></returns>
        private AlimamaTuanZhangOrder setTuanZhangOrderBean(OleDbDataReader reader)
        {
            // Every column is read through ToString, so DATETIME values come back formatted by the
            // current culture and nulls become "". A null oid fails int.Parse, which makes the row
            // be skipped by selectOrderBySqlDictionary and the whole query fail in
            // selectTuanZhangOrderBySql.
            AlimamaTuanZhangOrder order = new AlimamaTuanZhangOrder();
            order.oid = int.Parse(reader["oid"].ToString());
            order.taobaoTradeId = reader["taobaoTradeId"].ToString();
            order.tbTradeCreateTime = reader["tbTradeCreateTime"].ToString();
            order.tbTradeClickTime = reader["tbTradeClickTime"].ToString();
            order.auctionTitle = reader["auctionTitle"].ToString();
            order.auctionId = reader["auctionId"].ToString();
            order.aliwangwang = reader["aliwangwang"].ToString();
            order.exShopTitle = reader["exShopTitle"].ToString();
            order.payStatus = reader["payStatus"].ToString();
            order.auctionNum = reader["auctionNum"].ToString();
            order.price = reader["price"].ToString();
            order.fee = reader["fee"].ToString();
            order.payPrice = reader["payPrice"].ToString();
            order.tbTradeCreateTime = reader["tbTradeCreateTime"].ToString();
            order.totalAlipayFeeString = reader["totalAlipayFeeString"].ToString();
            order.tbTradeGetTime = reader["tbTradeGetTime"].ToString();
            order.GetPrice = reader["GetPrice"].ToString();

            order.GetfeePrice = reader["GetfeePrice"].ToString();
            order.activityId = reader["activityId"].ToString();
            return order;
        }
        #endregion

        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string escapeSql(string value)
        {
            // Doubles each single quote so the value can sit inside a quoted SQL literal, for
            // example "a'b" becomes "a''b"; null is returned unchanged.
            return value == null ? null : value.Replace("'", "''");
        }

        private static void addParam(OleDbCommand cmd, object value)
        {
            // OleDb binds by position and ignores the "?" name. A null value is stored as an empty
            // string, while DBNull.Value is not null and passes through as a database null.
            cmd.Parameters.AddWithValue("?", value ?? "");
        }

    }
}
