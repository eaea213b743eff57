/*
 * Stores and reads group invitation, group, order, user, refund and added-point records in MySQL
 * by overriding the DBSvcQQGrpInv operations. The constructor opens one MySqlConnection, and all
 * operations share it. Each operation keeps its own MySqlCommand field, which getDBCmd either
 * reuses with new SQL text or rebuilds on the shared connection. Writes fill SQL templates by
 * replacing {name} placeholders with values passed through esc, and numbers are inserted unquoted.
 * Most reads run SQL given by the caller and map named columns onto result objects collected in an
 * ArrayList. Failures are caught and reported as false or null, usually with the exception text in
 * an out parameter, and each data reader is closed before the next command runs.
 */
using System;
using MySql.Data.MySqlClient;
using System.Collections;
using common;
using System.Data;

namespace 鹊桥采集
{
    public class DBMysqlSvcQQGrpInv : DBSvcQQGrpInv
    {
        /// <summary>
        /// The one connection that every command below is built on. getConn opens it only while it
        /// is null, and getDBCmd binds new commands to it.
        /// </summary>
        MySqlConnection conn = null;
        /// <summary>
        /// Each operation caches its own command in one of these fields. getDBCmd either swaps in
        /// new SQL text or replaces the command when the command has no connection or its
        /// connection is not open.
        /// </summary>
        MySqlCommand insertQQGrpCmd;
        MySqlCommand selectQQGroupInvCmd;
        MySqlCommand selectQQInGroupCntCmd;
        MySqlCommand selectQQGroupCntCmd;
        MySqlCommand updateBySqlCmd;
        MySqlCommand insertQQGroupMngCmd;
        MySqlCommand updateQQGroupMngCmd;
        MySqlCommand selectQQGroupMngCmd;
        MySqlCommand insertOrderCmd;
        MySqlCommand retunOrderFundCmd;
        MySqlCommand updateOrderBySqlCmd;
        MySqlCommand selectOrderBySqlCmd;
        MySqlCommand selectOrderPoiSortCmd;
        MySqlCommand insertQQUserCmd;
        MySqlCommand updateQQUserBySqlCmd;
        MySqlCommand selectQQUserCmd;
        MySqlCommand selectRefundQQCmd;
         MySqlCommand insertRefundCmd;
        MySqlCommand bindUserPoiCmd;
        MySqlCommand selectUserPoiCmd;
        MySqlCommand insertUserPoiCmd;
        public MySqlCommand checkTblExistCmd;
        
        /// <summary>
        /// Connection settings that getConn reads only when it creates the connection. Changing
        /// them later has no effect while conn stays non-null.
        /// </summary>
        public string server = "";
        public string uid = "";
        public string pwd = "";
        public string database = "";
        private string basePath = System.Windows.Forms.Application.StartupPath;
        
        //构造函数
        public DBMysqlSvcQQGrpInv(string hostname, string username, string password, string database)
        {
            this.server = hostname;
            this.uid = username;
            this.pwd = password;
            this.database = database;
            // The connection is opened at once, so a bad host or login throws out of the
            // constructor rather than on first use.
            this.getConn();
        }

        /// <summary>
        /// Builds a connection string of the form server=h;uid=u;pwd=p;database=d;Character
        /// Set=utf8 from the four fields and opens it. When conn already exists, even if it is
        /// closed, nothing happens.
        /// </summary>
        public void getConn()
        {
            if (conn == null)
            {
                string connectionString;
                connectionString = "server=" + server + ";uid=" + uid
                   + ";pwd=" + pwd + ";database=" + database +";Character Set=utf8";
                conn = new MySqlConnection(connectionString);
                conn.Open();
            }

        }

        /// <summary>
        /// 转义SQL字符串值
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string esc(string value)
        {
            // MySqlHelper.EscapeString backslash-escapes quote and backslash characters. A null
            // input stays null, and String.Replace treats a null replacement as empty, so a null
            // field ends up as an empty quoted value '' in the templates.
            return value == null ? null : MySqlHelper.EscapeString(value);
        }

        /// <summary>
        /// 关闭连接
        /// </summary>
        public void closeConn()
        {
            // Any exception from Close or Dispose is ignored, including the one thrown when conn
            // is null. conn is not reset to null, so a later getConn will not reopen it.
            try
            {
                conn.Close();
                conn.Dispose();
            }
            catch (Exception e)
            {

            }
        }

        public override bool insertQQGroupInvite1(QQGroupInvite sdb, out string msg)
        {
            try
            {

                // Every column is written as a quoted string, and each placeholder appears once
                // and is replaced in turn by the escaped field. A null qid is turned into an empty
                // string first, and the other null fields become '' through esc.
                string strsdb = "insert into qqgroupinvite(qid, qqgroup, qq, inviteqq, authadimqq, ingroupflg, exitflg, deladmin, entertime, exittime) values('{qid}', '{qqgroup}', '{qq}', '{inviteqq}', '{authadimqq}', '{ingroupflg}', '{exitflg}', '{deladmin}', '{entertime}', '{exittime}');";
                strsdb = strsdb.Replace("{qid}", esc(sdb.qid == null ? "" : sdb.qid)).Replace("{qqgroup}", esc(sdb.qqgroup)).Replace("{qq}", esc(sdb.qq)).Replace("{inviteqq}", esc(sdb.inviteqq)).Replace("{authadimqq}", esc(sdb.authadimqq)).Replace("{ingroupflg}", esc(sdb.ingroupflg)).Replace("{exitflg}", esc(sdb.exitflg)).Replace("{deladmin}", esc(sdb.deladmin)).Replace("{entertime}", esc(sdb.entertime)).Replace("{exittime}", esc(sdb.exittime));


                insertQQGrpCmd = getDBCmd(insertQQGrpCmd, strsdb);
                insertQQGrpCmd.ExecuteNonQuery();
                msg = "";
                return true;
            }
            catch (Exception e)
            {
                // Any failure, from the database or from a null sdb, returns false with the full
                // exception text in msg.
                msg = e.ToString();
                return false;
            }
        }

        public override bool deleteQQGroupInvite1(QQGroupInvite sdb, out string msg)
        {
            try
            {
                // Deletes every invitation row whose qid equals sdb.qid. A null qid is removed
                // from the text by esc, which leaves qid='' as the condition.
                string strsdb = "delete from qqgroupinvite where qid='{qid}';";
                strsdb = strsdb.Replace("{qid}", esc(sdb.qid));
                msg = "";
                // updateBySql overwrites msg with its own result, so the empty value assigned
                // above is replaced either way.
                return updateBySql(strsdb,out msg);
            }
            catch (Exception e)
            {
                msg = e.ToString();
                return false;
            }
        }

        public override ArrayList selectQQGroupInvite(string sql, out string errMsg)
        {
            MySqlDataReader reader = null;
            try
            {
                ArrayList rList = new ArrayList();
                // The SQL runs exactly as given and must return all ten named columns. A missing
                // column throws, and the method then returns null with the error in errMsg. Each
                // value is kept as its ToString text, so a NULL cell becomes an empty string.
                selectQQGroupInvCmd = getDBCmd(selectQQGroupInvCmd, sql);
                reader = selectQQGroupInvCmd.ExecuteReader();
                QQGroupInvite db;
                while (reader.Read())
                {
                    db = new QQGroupInvite();
                    db.qid = reader["qid"].ToString();
                    db.qqgroup = reader["qqgroup"].ToString();
                    db.qq = reader["qq"].ToString();

                    db.inviteqq = reader["inviteqq"].ToString();
                    db.authadimqq = reader["authadimqq"].ToString();
                    db.ingroupflg = reader["ingroupflg"].ToString();
                    db.exitflg = reader["exitflg"].ToString();
                    db.deladmin = reader["deladmin"].ToString();
                    db.entertime = reader["entertime"].ToString();
                    db.exittime = reader["exittime"].ToString();
                    rList.Add(db);
                }
                errMsg = "";
                return rList;
            }
            catch (Exception e)
            {
                errMsg = e.ToString();
                return null;
            }
            finally
            {
                // closeReader ignores a null reader, so this also runs safely when ExecuteReader
                // itself threw before a reader existed.
                closeReader(reader);
            }
        }

        public override ArrayList selectQQInGroupCnt1(string sql)
        {
            MySqlDataReader reader = null;
            try
            {
                ArrayList rList = new ArrayList();
                // Expects columns qq and cnt from the given SQL, and cnt is kept as text. Unlike
                // selectQQGroupInvite, there is no error message: any failure just returns null.
                selectQQInGroupCntCmd = getDBCmd(selectQQInGroupCntCmd, sql);
                reader = selectQQInGroupCntCmd.ExecuteReader();
                QQInGroupCnt db;
                while (reader.Read())
                {
                    db = new QQInGroupCnt();
                    db.qq = reader["qq"].ToString();
                    db.cnt = reader["cnt"].ToString();
                    rList.Add(db);
                }
                return rList;
            }
            catch (Exception e)
            {
                return null;
            }
            finally
            {
                closeReader(reader);
            }
        }
        public override ArrayList selectQQGroupCnt1(string sql)
        {
            MySqlDataReader reader = null;
            try
            {
                ArrayList rList = new ArrayList();
                // Follows the same pattern, keyed by qqgroup: one QQGroupCnt per row, with qqgroup
                // and cnt as text, and null on any failure.
                selectQQGroupCntCmd = getDBCmd(selectQQGroupCntCmd, sql);
                reader = selectQQGroupCntCmd.ExecuteReader();
                QQGroupCnt db;
                while (reader.Read())
                {
                    db = new QQGroupCnt();
                    db.qqgroup = reader["qqgroup"].ToString();
                    db.cnt = reader["cnt"].ToString();
                    rList.Add(db);
                }
                return rList;
            }
            catch (Exception e)
            {
                return null;
            }
            finally
            {
                closeReader(reader);
            }
        }
        public override bool updateBySql(string sql, out string errMsg)
        {
            
            try
            {
         		// Runs any non-query statement. The invitation and group deletes and the creation
         		// of the adduserpoi table all go through here. It returns true with an empty
         		// errMsg, or false with the exception text.
         		updateBySqlCmd = getDBCmd(updateBySqlCmd, sql);
                updateBySqlCmd.ExecuteNonQuery();
                errMsg = "";
                return true;
            }
            catch (Exception e)
            {
                errMsg = e.ToString();
                return false;
            }
        }

        public override bool insertQQGroupMng(QQGroupMng sdb, out string errMsg)
        {
            try
            {
                // Only groupname is cleaned before escaping: single quotes, newlines and tabs are
                // stripped, so "Tom's group" is stored as "Toms group". A null groupname throws
                // inside the try and yields false with the message, while a null qqgroup becomes
                // ''.
                string strsdb = "insert into qqgroupmng(qqgroup, groupname, owner) values('{qqgroup}', '{groupname}', '{owner}');";
                strsdb = strsdb.Replace("{qqgroup}", esc(sdb.qqgroup == null ? "" : sdb.qqgroup)).Replace("{groupname}", esc(sdb.groupname.Replace("'", "").Replace("\n", "").Replace("\t",""))).Replace("{owner}", esc(sdb.owner));
     		    insertQQGroupMngCmd = getDBCmd(insertQQGroupMngCmd, strsdb);
                insertQQGroupMngCmd.ExecuteNonQuery();
                errMsg = "";
                return true;
            }
            catch (Exception e)
            {
                errMsg = e.ToString();
                return false;
            }
        }

        public override bool updateQQGroupMng(QQGroupMng sdb)
        {
            try
            {
                // Updates the name and owner of the row matching qqgroup, cleaning groupname as
                // insertQQGroupMng does. Any failure returns false with no message. An update that
                // matches no row still returns true, because the affected row count is not
                // checked.
                string strsdb = "update qqgroupmng set groupname='{groupname}', owner='{owner}' where qqgroup= '{qqgroup}';";
                strsdb = strsdb.Replace("{qqgroup}", esc(sdb.qqgroup)).Replace("{groupname}", esc(sdb.groupname.Replace("'", "").Replace("\n", "").Replace("\t",""))).Replace("{owner}", esc(sdb.owner));
          		updateQQGroupMngCmd = getDBCmd(updateQQGroupMngCmd, strsdb);
                updateQQGroupMngCmd.ExecuteNonQuery();
                return true;
            }
            catch
            {
                return false;
            }
        }

        public override bool deletetQQGroupMng(QQGroupMng sdb, out string msg)
        {
            try
            {
                // Deletes by qqgroup through updateBySql, which supplies msg.
                string strsdb = "delete from qqgroupmng where qqgroup='{qqgroup}';";
                strsdb = strsdb.Replace("{qqgroup}", esc(sdb.qqgroup));
                return updateBySql(strsdb, out msg);
            }
            catch (Exception e)
            {
                msg = e.ToString();
                return false;
            }
        }

        public override ArrayList selectQQGroupMng(string sql, out string errMsg)
        {
            MySqlDataReader reader = null;
            try
            {
                ArrayList rList = new ArrayList();
                // Expects columns qqgroup, groupname and owner from the given SQL, and all three
                // are kept as text.
                selectQQGroupMngCmd = getDBCmd(selectQQGroupMngCmd, sql);
                reader = selectQQGroupMngCmd.ExecuteReader();
                QQGroupMng db;
                while (reader.Read())
                {
                    db = new QQGroupMng();
                    db.qqgroup = reader["qqgroup"].ToString();
                    db.groupname = reader["groupname"].ToString();
                    db.owner = reader["owner"].ToString();
                    rList.Add(db);
                }
                errMsg = "";
                return rList;
            }
            catch (Exception e)
            {
                errMsg = e.ToString();
                return null;
            }
            finally
            {
                closeReader(reader);
            }
        }

         public override bool insertOrder(AlimamaOrderPoi lDb)
        {
            try
            {
                // Integer fields (oid, payStatus, auctionNum, refundAmount, extRefundAmount,
                // refundStatus, refundId and updflg) are placed unquoted through + "", so oid 42
                // becomes 42 in the SQL. Text fields are escaped and quoted. Both title fields
                // first lose single quotes, newlines and tabs, and a null title throws, so the
                // method returns false.
                string strsdb = @"INSERT INTO aliorder(oid,taobaoTradeId, auctionId, auctionTitle, exShopTitle, payStatus, auctionNum,  totalAlipayFeeString, feeString, discountAndSubsidyToString, tbTradeCreateTime, payPubTime, terminalType, alimamaAccount, qq, refundAmount, extRefundAmount, refundStatus, refundId, updflg) VALUES ({oid},'{taobaoTradeId}', '{auctionId}', '{auctionTitle}', '{exShopTitle}', {payStatus}, {auctionNum}, '{totalAlipayFeeString}', '{feeString}', '{discountAndSubsidyToString}', '{tbTradeCreateTime}', '{payPubTime}', '{terminalType}', '{alimamaAccount}', '{qq}', {refundAmount}, {extRefundAmount}, {refundStatus}, {refundId}, {updflg});";
                strsdb = strsdb.Replace("{oid}", lDb.oid + "").Replace("{taobaoTradeId}", esc(lDb.taobaoTradeId)).Replace("{auctionId}", esc(lDb.auctionId)).Replace("{auctionTitle}", esc(lDb.auctionTitle.Replace("'", "").Replace("\n", "").Replace("\t", ""))).Replace("{exShopTitle}", esc(lDb.exShopTitle.Replace("'", "").Replace("\n", "").Replace("\t", ""))).Replace("{payStatus}", lDb.payStatus + "").Replace("{auctionNum}", lDb.auctionNum + "").Replace("{totalAlipayFeeString}", esc(lDb.totalAlipayFeeString)).Replace("{feeString}", esc(lDb.feeString)).Replace("{discountAndSubsidyToString}", esc(lDb.discountAndSubsidyToString)).Replace("{tbTradeCreateTime}", esc(lDb.tbTradeCreateTime)).Replace("{payPubTime}", esc(lDb.payPubTime)).Replace("{terminalType}", esc(lDb.terminalType)).Replace("{alimamaAccount}", esc(lDb.alimamaAccount)).Replace("{qq}", esc(lDb.qq)).Replace("{refundAmount}", lDb.refundAmount + "").Replace("{extRefundAmount}", lDb.extRefundAmount + "").Replace("{refundStatus}", lDb.refundStatus + "").Replace("{refundId}", lDb.refundId + "").Replace("{updflg}", lDb.updflg + "");

                insertOrderCmd = getDBCmd(insertOrderCmd, strsdb);
                insertOrderCmd.ExecuteNonQuery();
                return true;
            }
            catch
            {
                // Any failure returns false, and no message is kept for the caller.
                return false;
            }
        }

        /// <summary>
        /// 获得回退订单的插入脚本
        /// </summary>
        /// <param name="lDb"></param>
        /// <returns></returns>
        public override string getInsertOrderForRtnBack(AlimamaOrderPoi lDb)
        {
            // Builds the same insert as insertOrder but aimed at aliorder_refund_bak, without
            // running it. The backup row therefore holds the values lDb has at the moment of the
            // call.
            string strsdb = @"INSERT INTO aliorder_refund_bak(oid,taobaoTradeId, auctionId, auctionTitle, exShopTitle, payStatus, auctionNum,  totalAlipayFeeString, feeString, discountAndSubsidyToString, tbTradeCreateTime, payPubTime, terminalType, alimamaAccount, qq, refundAmount, extRefundAmount, refundStatus, refundId, updflg) VALUES ({oid},'{taobaoTradeId}', '{auctionId}', '{auctionTitle}', '{exShopTitle}', {payStatus}, {auctionNum}, '{totalAlipayFeeString}', '{feeString}', '{discountAndSubsidyToString}', '{tbTradeCreateTime}', '{payPubTime}', '{terminalType}', '{alimamaAccount}', '{qq}', {refundAmount}, {extRefundAmount}, {refundStatus}, {refundId}, {updflg});";
            strsdb = strsdb.Replace("{oid}", lDb.oid + "").Replace("{taobaoTradeId}", esc(lDb.taobaoTradeId)).Replace("{auctionId}", esc(lDb.auctionId)).Replace("{auctionTitle}", esc(lDb.auctionTitle.Replace("'", "").Replace("\n", "").Replace("\t", ""))).Replace("{exShopTitle}", esc(lDb.exShopTitle.Replace("'", "").Replace("\n", "").Replace("\t", ""))).Replace("{payStatus}", lDb.payStatus + "").Replace("{auctionNum}", lDb.auctionNum + "").Replace("{totalAlipayFeeString}", esc(lDb.totalAlipayFeeString)).Replace("{feeString}", esc(lDb.feeString)).Replace("{discountAndSubsidyToString}", esc(lDb.discountAndSubsidyToString)).Replace("{tbTradeCreateTime}", esc(lDb.tbTradeCreateTime)).Replace("{payPubTime}", esc(lDb.payPubTime)).Replace("{terminalType}", esc(lDb.terminalType)).Replace("{alimamaAccount}", esc(lDb.alimamaAccount)).Replace("{qq}", esc(lDb.qq)).Replace("{refundAmount}", lDb.refundAmount + "").Replace("{extRefundAmount}", lDb.extRefundAmount + "").Replace("{refundStatus}", lDb.refundStatus + "").Replace("{refundId}", lDb.refundId + "").Replace("{updflg}", lDb.updflg + "");
            return strsdb;
        }

        /// <summary>
        /// 统一多行先进行update 再进行insert
        /// </summary>
        /// <param name="rtnOidList"></param>
        /// <param name="errMsg"></param>
        /// <returns></returns>
        public override bool retunOrderFund(ArrayList rtnOidList,out string errMsg)
        {
            try
            {           
                // For each order, marks its aliorder row as refunded and then inserts a copy into
                // aliorder_refund_bak. These run as separate statements outside any transaction.
                // An exception stops the loop and returns false, while the orders handled before
                // it stay updated and copied.
                string strSql = "update aliorder set refundStatus=1, refundDateTime='{refundDateTime}', updflg=0 where oid={oid}; ";
                foreach (AlimamaOrderPoi lDb in rtnOidList)
                {
                    // The stamp is local time to the minute in yyyyMMddHHmm form, twelve digits.
                    // It is taken per order, so a long list can span two different minutes.
                    string dt = DateTime.Now.ToString("yyyyMMddHHmm");
                    string strsdb = strSql.Replace("{refundDateTime}", dt).Replace("{oid}", lDb.oid + "");
                    retunOrderFundCmd = getDBCmd(retunOrderFundCmd, strsdb);
                    retunOrderFundCmd.ExecuteNonQuery();
                    // The in-memory order is changed before its copy is built, so the backup row
                    // records refundStatus 1 and refundId 1, and the caller's objects change as
                    // well. The copy keeps lDb.updflg as it was, while the aliorder row gets
                    // updflg 0.
                    lDb.refundStatus = 1;
                    lDb.refundId = 1;
                    // The command fetched above is already bound to the open connection, so its
                    // text is set directly instead of going through getDBCmd again.
                    retunOrderFundCmd.CommandText = getInsertOrderForRtnBack(lDb);
                    retunOrderFundCmd.ExecuteNonQuery();

                }
         		errMsg = "";
                return true;
            }
            catch(Exception e)
            {
                errMsg = e.ToString();
                return false;
            }
        }

        public override bool updateOrderBySql(string sql)
        {

            try
            {
                 // Works like updateBySql, but reports only true or false and discards the error
                 // text.
                 updateOrderBySqlCmd = getDBCmd(updateOrderBySqlCmd, sql);
                updateOrderBySqlCmd.ExecuteNonQuery();
                return true;
            }
            catch
            {
                return false;
            }
        }

        public override bool deleteOrder(AlimamaOrder sdb, out string msg)
        {
            try
            {
                // Deletes by numeric oid. msg stays empty even when the delete fails, because
                // updateOrderBySql reports failure only through its return value.
                string strsdb = "delete from aliorder where oid={oid};";
                strsdb = strsdb.Replace("{oid}", sdb.oid + "");
                msg = "";
                return updateOrderBySql(strsdb);
            }
            catch (Exception e)
            {
                msg = e.ToString();
                return false;
            }
        }

        /// <summary>
        /// 根据订单ID来搜索
        /// </summary>
        /// <param name="Oid"></param>
        /// <param name="errMsg"></param>
        /// <returns></returns>
        public override ArrayList selectOrderByOId(int Oid, out string errMsg)
        {
            // Oid is an int, so it is concatenated without quoting or escaping.
            string strsdb = "select * from aliorder where oid=" + Oid + ";";
            return selectOrderBySql(strsdb, out errMsg);
        }

        /// <summary>
        /// 根据淘宝订单编码搜索,模糊匹配
        /// </summary>
        /// <param name="orderId"></param>
        /// <param name="errMsg"></param>
        /// <returns></returns>
        public override ArrayList selectOrderByOrderId(string orderId, out string errMsg)
        {
            // No wildcard is added around orderId, so the LIKE behaves as an equality match unless
            // orderId itself contains a LIKE wildcard such as %.
            string strsdb = "select * from aliorder where taobaoTradeId like '" + esc(orderId) + "';";
            return selectOrderBySql(strsdb, out errMsg);
        }

        /// <summary>
        /// 根据产品ID搜索
        /// </summary>
        /// <param name="itemId"></param>
        /// <param name="errMsg"></param>
        /// <returns></returns>
        public override ArrayList selectOrderByItemId(string itemId, out string errMsg)
        {
            // This is an exact match on auctionId, and the rows are mapped by selectOrderBySql.
            string strsdb = "select * from aliorder where auctionId='" + esc(itemId) + "';";
            return selectOrderBySql(strsdb, out errMsg);
        }

        /// <summary>
        /// 根据QQ搜索用户的订单
        /// </summary>
        /// <param name="qq"></param>
        /// <param name="errMsg"></param>
        /// <returns></returns>
        public override ArrayList selectOrderByQQ(string qq, out string errMsg)
        {
            // This is an exact match on qq, and the rows are mapped by selectOrderBySql.
            string strsdb = "select * from aliorder where qq='" + esc(qq) + "';";
            return selectOrderBySql(strsdb, out errMsg);
        }
       

        /// <summary>
        /// 根据SQL来搜索
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="errMsg"></param>
        /// <returns></returns>
        public override ArrayList selectOrderBySql(string sql, out string errMsg)
        {
            MySqlDataReader reader = null;
            try
            {
                ArrayList rList = new ArrayList();
                // setOrderBean maps each row. A row whose oid, payStatus, auctionNum,
                // refundAmount, extRefundAmount or updflg is not an integer makes the whole call
                // return null with the error.
                selectOrderBySqlCmd = getDBCmd(selectOrderBySqlCmd, sql);
                reader = selectOrderBySqlCmd.ExecuteReader();
                while (reader.Read())
                {
                   AlimamaOrderPoi db = setOrderBean(reader);
                    rList.Add(db);
                }
                errMsg = "";
                return rList;
            }
            catch (Exception e)
            {
                errMsg = e.ToString();
                return null;
            }
            finally
            {
                closeReader(reader);
            }
        }


        /// <summary>
        /// 根据SQL返回qq和pro
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="errMsg"></param>
        /// <returns></returns>
        public override ArrayList selectOrderPoiSort(string sql, out string errMsg)
        {
            MySqlDataReader reader = null;
            try
            {
                ArrayList rList = new ArrayList();
                selectOrderPoiSortCmd = getDBCmd(selectOrderPoiSortCmd, sql);
                // Expects columns qq, odrnum and odrpoi. odrnum must parse as an int and odrpoi as
                // a float, as "3" and "12.5" do, or the whole result is null.
                reader = selectOrderPoiSortCmd.ExecuteReader();
                while (reader.Read())
                {
                    OrderPoiSort db = new OrderPoiSort();
                    db.qq = reader["qq"].ToString();
                    db.odrnum = int.Parse(reader["odrnum"].ToString());
                    db.odrpoi = float.Parse(reader["odrpoi"].ToString());
                    rList.Add(db);
                }
                errMsg = "";
                return rList;
            }
            catch (Exception e)
            {
                errMsg = e.ToString();
                return null;
            }
            finally
            {
                closeReader(reader);
            }
        }

        /// <summary>
        /// Calls Close and then Dispose, ignoring any exception, including the one from a null
        /// reader. Callers can therefore use it in finally blocks and call it more than once on the
        /// same reader.
        /// </summary>
        public void closeReader(MySqlDataReader dbRdr)
        {
            try
            {
                dbRdr.Close();
                dbRdr.Dispose();
            }
            catch
            {

            }
        }

        /// <summary>
        /// Maps one aliorder row to an AlimamaOrderPoi. Integer columns are parsed strictly and
        /// throw on NULL or non-integer text, except refundStatus, which falls back to 0. refundId
        /// and refundDateTime are not read from the row.
        /// </summary>
        private AlimamaOrderPoi setOrderBean(MySqlDataReader reader)
        {
            AlimamaOrderPoi lDb = new AlimamaOrderPoi();
            lDb.oid = int.Parse(reader["oid"].ToString());
            lDb.taobaoTradeId = reader["taobaoTradeId"].ToString();
            lDb.auctionId = reader["auctionId"].ToString();
            lDb.auctionTitle = reader["auctionTitle"].ToString();
            lDb.exShopTitle = reader["exShopTitle"].ToString();
            lDb.payStatus = int.Parse(reader["payStatus"].ToString());
            lDb.auctionNum = int.Parse(reader["auctionNum"].ToString());
            lDb.totalAlipayFeeString = reader["totalAlipayFeeString"].ToString();
            lDb.feeString = reader["feeString"].ToString();
            lDb.discountAndSubsidyToString = reader["discountAndSubsidyToString"].ToString();
            lDb.tbTradeCreateTime = reader["tbTradeCreateTime"].ToString();
            lDb.payPubTime = reader["payPubTime"].ToString();
            lDb.terminalType = reader["terminalType"].ToString();
            lDb.qq = reader["qq"].ToString();
            lDb.alimamaAccount = reader["alimamaAccount"].ToString();
            lDb.refundAmount = int.Parse(reader["refundAmount"].ToString());
            lDb.extRefundAmount = int.Parse(reader["extRefundAmount"].ToString());
            try
            {
                lDb.refundStatus = int.Parse(reader["refundStatus"].ToString());
            }
            catch
            {
                lDb.refundStatus = 0;
            }
            lDb.updflg = int.Parse(reader["updflg"].ToString());
            return lDb;
        }

        public override bool insertQQUser1(QQUser db, out string msg)
        {
            try
            {
                // balance, refundamount and updflg are written unquoted as numbers. All other
                // fields are escaped and quoted, and null fields become ''.
                string strsdb = "INSERT INTO qquser(qq, uname, uaddr, alipay, telno, balance, refundamount, referqq, uremark, updflg) VALUES ('{qq}', '{uname}', '{uaddr}', '{alipay}', '{telno}', {balance}, {refundamount}, '{referqq}', '{uremark}', {updflg});";
                strsdb = strsdb.Replace("{qq}", esc(db.qq)).Replace("{uname}", esc(db.uname)).Replace("{uaddr}", esc(db.uaddr)).Replace("{alipay}", esc(db.alipay)).Replace("{telno}", esc(db.telno)).Replace("{balance}", db.balance + "").Replace("{refundamount}", db.refundamount + "").Replace("{referqq}", esc(db.referqq)).Replace("{uremark}", esc(db.uremark)).Replace("{updflg}", db.updflg + "");
                insertQQUserCmd = getDBCmd(insertQQUserCmd, strsdb);
                insertQQUserCmd.ExecuteNonQuery();
                msg = "";
                return true;
            }
            catch (Exception e)
            {
                msg = e.ToString();
                return false;
            }
        }

        public override bool updateQQUserBySql(string sql)
        {

            try
            {
                // Works like updateOrderBySql and reports only true or false.
                updateQQUserBySqlCmd = getDBCmd(updateQQUserBySqlCmd, sql);
                updateQQUserBySqlCmd.ExecuteNonQuery();
                return true;
            }
            catch
            {
                return false;
            }
        }

        public override bool deleteQQUser(QQUser sdb, out string msg)
        {
            try
            {
                string strsdb = "delete from qquser where qq='{qq}';";
                strsdb = strsdb.Replace("{qq}", esc(sdb.qq));
                msg = "";
                // msg stays empty on a database failure, because updateQQUserBySql reports only a
                // boolean.
                return  updateQQUserBySql(strsdb);
            }
            catch (Exception e)
            {
                msg = e.ToString();
                return false;
            }
        }

        public override ArrayList selectQQUser(string sql, out string errMsg)
        {
            MySqlDataReader reader = null;
            try
            {
                ArrayList rList = new ArrayList();
                // Runs in three passes on the shared connection: the caller's SQL builds the user
                // list, and then two grouped queries over aliorder fill balance and
                // payrefundamount for those users. Each reader is closed before the next
                // ExecuteReader, because a MySqlConnection allows only one open reader at a time.
                selectQQUserCmd = getDBCmd(selectQQUserCmd, sql);
                reader = selectQQUserCmd.ExecuteReader();
                QQUser db;
                while (reader.Read())
                {
                    db = new QQUser();
                    db.qq = reader["qq"].ToString();
                    db.uname = reader["uname"].ToString();
                    db.uaddr = reader["uaddr"].ToString();
                    db.alipay = reader["alipay"].ToString();
                    db.telno = reader["telno"].ToString();
                    // balance, refundamount and updflg fall back to 0 when the cell is NULL or not
                    // an integer, such as "12.5".
                    try
                    {
                        db.balance = int.Parse(reader["balance"].ToString());
                    }catch{
                        db.balance = 0;
                    }
                  
                    try
                    {
                        db.refundamount = int.Parse(reader["refundamount"].ToString());
                    }
                    catch
                    {
                        db.refundamount = 0;
                    }
                    db.referqq = reader["referqq"].ToString();
                    db.uremark = reader["uremark"].ToString();
                    try
                    {
                        db.updflg = int.Parse(reader["updflg"].ToString());
                    }
                    catch
                    {
                        db.updflg = 0;
                    }
                    // The parsed balance is replaced here: a user starts at minus refundamount, so
                    // refundamount 20 gives -20. That value stands when no aliorder row matches
                    // the next query.
                    db.balance = 0 - db.refundamount;
                    rList.Add(db);
                }
            
                //取QQ各商品内的退款的积分数
                closeReader(reader);
                // Skipped for an empty list, because getQQCond would return "" and the resulting
                // IN () clause would not be valid SQL.
                if (rList.Count != 0)
                {
                    string qqCond = getQQCond(rList);
                    // Sums refundAmount over this list's orders with payStatus 14 or 3 and
                    // refundStatus 0. With refundamount 20 and a sum of 50, balance becomes 50 -
                    // 20 = 30. An unparsable sum counts as 0, which gives -20.
                    string strSql = "select qq,sum(refundAmount) as allrefund from aliorder where qq in ("
                        + qqCond + ")  and ( payStatus=14 or payStatus=3 ) and refundStatus=0 group by qq";
                    selectQQUserCmd = getDBCmd(selectQQUserCmd, strSql);
                    reader = selectQQUserCmd.ExecuteReader();

                    while (reader.Read())
                    {
                        
                        string qq =reader["qq"].ToString();
                        int refundAmount = 0;
                        try
                        {
                            refundAmount = int.Parse(reader["allrefund"].ToString());
                        }
                        catch
                        {
                        }
                        // getQQUser finds the list entry whose qq matches the returned qq exactly
                        // as a string.
                        QQUser user = getQQUser(qq,rList);
                        user.balance = refundAmount - user.refundamount;
                    }

                    closeReader(reader);
                    //取已经支付的金额
                    strSql = "select qq,sum(refundAmount) as payed from aliorder where qq in ("
                        + qqCond + ")  and payStatus=12  group by qq";
                    // Sums refundAmount over orders with payStatus 12 into payrefundamount. Users
                    // without such orders keep the payrefundamount a new QQUser starts with.
                    selectQQUserCmd = getDBCmd(selectQQUserCmd, strSql);
                    reader = selectQQUserCmd.ExecuteReader();

                    while (reader.Read())
                    {

                        string qq = reader["qq"].ToString();
                        int amt = 0;
                        try
                        {
                            amt = int.Parse(reader["payed"].ToString());
                        }
                        catch
                        {
                        }
                        QQUser user = getQQUser(qq, rList);
                        user.payrefundamount = amt;
                    }
                }
        
                errMsg = "";
                return rList;
            }
            catch (Exception e)
            {
                errMsg = e.ToString();
                return null;
            }
            finally
            {
                // closeReader tolerates a reader that was already closed above.
                closeReader(reader);
            }
        }

        public override ArrayList selectRefundQQ(string sql, out string errMsg)
        {
            MySqlDataReader reader = null;
            try
            {
                ArrayList rList = new ArrayList();
                // Expects columns ID, qq, refundamount, refunddatetime, remark and updflg. ID and
                // updflg must parse as int and refundamount as float, or the whole call returns
                // null.
                selectRefundQQCmd = getDBCmd(selectRefundQQCmd, sql);
                reader = selectRefundQQCmd.ExecuteReader();
                Refund db;
                while (reader.Read())
                {
                    db = new Refund();
                    db.ID = int.Parse(reader["ID"].ToString());
                    db.qq = reader["qq"].ToString();
                    db.refundamount = float.Parse(reader["refundamount"].ToString());
                    db.refunddatetime = reader["refunddatetime"].ToString();
                    db.remark = reader["remark"].ToString();
                    db.updflg = int.Parse(reader["updflg"].ToString());
                    rList.Add(db);
                }
                errMsg = "";
                return rList;
            }
            catch (Exception e)
            {
                errMsg = e.ToString();
                return null;
            }
            finally
            {
                closeReader(reader);
            }
        }

        /// <summary>
        /// 插入退款
        /// </summary>
        /// <param name="db"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public override bool insertRefund(Refund db, out string msg)
        {
            try
            {
                // refundamount and updflg go in unquoted. remark loses single quotes, newlines and
                // tabs before escaping, and a null remark makes the call return false with the
                // message.
                string strsdb = "INSERT INTO refund(qq, refundamount, refunddatetime, remark, updflg) VALUES ('{qq}', {refundamount}, '{refunddatetime}', '{remark}', {updflg});";
                strsdb = strsdb.Replace("{qq}", esc(db.qq)).Replace("{refundamount}", db.refundamount + "").Replace("{refunddatetime}", esc(db.refunddatetime))
                    .Replace("{remark}", esc(db.remark.Replace("'", "").Replace("\n", "").Replace("\t", ""))).Replace("{updflg}", db.updflg+"");
                insertRefundCmd = getDBCmd(insertRefundCmd, strsdb);
                insertRefundCmd.ExecuteNonQuery();
                msg = "";
                return true;
            }
            catch (Exception e)
            {
                msg = e.ToString();
                return false;
            }
        }

        /// <summary>
        /// A linear search that returns the first entry whose qq equals the given text exactly, or
        /// null when none matches. The grouped-total loops use it to put each per-qq sum back onto
        /// the right list entry.
        /// </summary>
        public QQUser getQQUser(string qq, ArrayList userList)
        {
            foreach (QQUser lDb in userList)
            {
                if (lDb.qq.Equals(qq))
                {
                    return lDb;
                }
            }
            return null;
        }

        /// <summary>
        /// Joins each escaped qq as a quoted item for use inside IN (...), so users 111 and 222
        /// give '111', '222'. An empty list gives "", which is why callers check Count first. An
        /// exception, such as one from a null entry in the list, gives null.
        /// </summary>
        public string getQQCond(ArrayList userList)
        {
            try
            {
                string cond = "";
                foreach (QQUser uDb in userList)
                {
                    if (cond.Equals(""))
                    {
                        cond = "'" + esc(uDb.qq) + "'";
                    }
                    else
                    {
                        cond = cond + ", '" + esc(uDb.qq) + "'";
                    }
                }
                return cond;
            }
            catch (Exception e)
            {
                return null;
            }
        }

        /// <summary>
        /// 绑定用户加入的积分数
        /// </summary>
        /// <param name="userList"></param>
        /// <returns></returns>
        public override ArrayList bindUserPoi(ArrayList userList ,out string errMsg)
        {
            // An empty list is returned unchanged without touching the database, which also keeps
            // getQQCond from producing an empty IN list.
            if (userList.Count == 0)
            {
                errMsg = "";
                return userList;
            }
            // Makes sure adduserpoi exists before it is queried. Any errMsg set by this step is
            // overwritten below on both success and failure.
            createAddUserPoiTableIfNotExist(out errMsg);
            MySqlDataReader reader = null;
            try
            {
                string qqCond = getQQCond(userList);

                //计算并更新
                string strSql = "select qq,sum(poiamount) as allpoi from adduserpoi where qq in ("
                    + qqCond + ") group by qq";
                // Totals poiamount per qq in adduserpoi for the users in the list.
                bindUserPoiCmd = getDBCmd(bindUserPoiCmd, strSql);
                reader = bindUserPoiCmd.ExecuteReader();
        
                while (reader.Read())
                {
                    string qq = reader["qq"].ToString();
                    int allpoi = 0;
                    try
                    {
                        // poiamount is a varchar column, so its sum need not be a whole number. A
                        // sum such as 12.75 is rounded to the nearest whole point.
                        allpoi = (int)Math.Round(double.Parse(reader["allpoi"].ToString()));
                    }
                    catch
                    {
                    }
                    QQUser user = getQQUser(qq, userList);
                    // Points are added to the balance the user already has, so a balance of 30
                    // from selectQQUser plus 5 points gives 35. Users with no adduserpoi rows keep
                    // their balance.
                    user.balance = user.balance + allpoi;
                }
        
                errMsg = "";
                return userList;
            }
            catch (Exception e)
            {
                errMsg = e.ToString();
                return null;
            }
            finally
            {
                closeReader(reader);
            }
        }

        public override ArrayList selectUserPoi(string sql, out string errMsg)
        {
            // Makes sure adduserpoi exists, then maps the caller's rows. poiamount is stored as
            // text but parsed as a float here and updflg as an int, so one bad value fails the
            // whole call.
            createAddUserPoiTableIfNotExist(out errMsg);
            MySqlDataReader reader = null;
            try
            {
                ArrayList rList = new ArrayList();
                selectUserPoiCmd = getDBCmd(selectUserPoiCmd, sql);
                reader = selectUserPoiCmd.ExecuteReader();
                UserPoi db;
                while (reader.Read())
                {
                    db = new UserPoi();
                    db.qq = reader["qq"].ToString();
                    db.poidatetime = reader["poidatetime"].ToString();
                    db.poiamount = float.Parse(reader["poiamount"].ToString());
                    db.remark = reader["remark"].ToString();
                    db.updflg = int.Parse(reader["updflg"].ToString());
                    rList.Add(db);
                }
                errMsg = "";
                return rList;
            }
            catch (Exception e)
            {
                errMsg = e.ToString();
                return null;
            }
            finally
            {
                closeReader(reader);
            }
        }

        /// <summary>
        /// 插入用户积分
        /// </summary>
        /// <param name="db"></param>
        /// <param name="errMsg"></param>
        /// <returns></returns>
        public override bool insertUserPoi(UserPoi db, out string errMsg)
        {
            try
            {
                // Creates adduserpoi if needed. Its primary key is (qq, poidatetime), so a second
                // entry for the same qq and the same poidatetime fails and returns false with the
                // message.
                createAddUserPoiTableIfNotExist(out errMsg);
                string strsdb = "INSERT INTO adduserpoi(qq, poidatetime, poiamount, remark, updflg) VALUES ('{qq}', '{poidatetime}', {poiamount}, '{remark}', {updflg});";
                // poiamount is written unquoted from the float, for example 5.5, and MySQL keeps
                // it as text in the varchar column.
                strsdb = strsdb.Replace("{qq}", esc(db.qq)).Replace("{poidatetime}", esc(db.poidatetime)).Replace("{poiamount}", db.poiamount + "")
                    .Replace("{remark}", esc(db.remark.Replace("'", "").Replace("\n", "").Replace("\t", ""))).Replace("{updflg}", db.updflg + "");
                insertUserPoiCmd = getDBCmd(insertUserPoiCmd, strsdb);
                insertUserPoiCmd.ExecuteNonQuery();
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
        /// 判断表是否存在
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="errMsg"></param>
        public override bool checkTableExist(String tableName, out string errMsg)
        {
            try
            {
                // The table counts as present when a count query on it runs. Any exception, from a
                // missing table or from anything else, gives false, and errMsg is empty in both
                // cases.
                string strSql = "select count(1) from " + tableName;
                checkTblExistCmd = getDBCmd(checkTblExistCmd, strSql);
                MySqlDataReader reader = checkTblExistCmd.ExecuteReader();//检验表存在
                // The reader is closed at once so that the next command on the shared connection
                // can open its own reader.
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
        /// 不存在就创建
        /// </summary>
        /// <param name="errMsg"></param>
        public override void createAddUserPoiTableIfNotExist(out string errMsg)
        {
            // When the check returns false, the table is created. If the check failed for another
            // reason while the table already exists, the CREATE fails and updateBySql leaves its
            // error in errMsg.
            if (!checkTableExist("adduserpoi", out errMsg))
            {
                string sql = @"CREATE TABLE adduserpoi (qq varchar(30) NOT NULL,poidatetime varchar(100) NOT NULL, poiamount varchar(30) NOT NULL, remark varchar(255) NOT NULL, updflg int NOT NULL,  PRIMARY KEY (qq,poidatetime) ) ";
                updateBySql(sql, out errMsg);
            }
        }

        /// <summary>
        /// Creates the connection if it was never created. It then reuses DBCmd by changing its
        /// text when DBCmd is bound to an open connection, and otherwise builds a new command on
        /// conn. Callers store the returned command because a rebuilt one is a new object, for
        /// example after the old command's connection reports a state other than Open.
        /// </summary>
        public MySqlCommand getDBCmd(MySqlCommand DBCmd, string sql)
        {
            if (conn == null) getConn();
            if ((DBCmd == null) || (DBCmd.Connection == null) || (DBCmd.Connection.State != ConnectionState.Open))
            {
                DBCmd = new MySqlCommand(sql, conn);
            }
            else
            {
                DBCmd.CommandText = sql;
            }
            return DBCmd;
        }
    }
}
