/*
 * Reads and writes a Jet database through OLE DB for group invites, group records, orders, users,
 * refunds and added points. One connection, opened on demand by getConn, is shared by all
 * operations. Each operation keeps its own cached OleDbCommand, which getDBCmd points at new SQL
 * while the connection is open, or replaces once closeConn has run. Values are pasted into the SQL
 * text after sqlStr doubles their quotes or after quotes are stripped; only qid is sent as a
 * parameter. Selects map reader rows into beans in an ArrayList and return null on failure.
 * selectQQUser derives balances from aliorder sums, and bindUserPoi adds point sums from
 * adduserpoi, which is created on first use.
 */
using System;
using System.Collections;    
using System.Data;    
using System.Windows.Forms;
using System.Data.OleDb;
using common;

namespace 鹊桥采集
{
    public class DBAccessSvcQQGrpInv : DBSvcQQGrpInv 
    {
        /// <summary>
        /// Shared by every cached command of this instance. Null means no connection is open, and
        /// getDBCmd opens one when a command needs it.
        /// </summary>
        public OleDbConnection conn = null;
        
        //QQGroupInvite
        OleDbCommand insertQQGrpCmd;
        /// <summary>
        /// One cached command per operation: getDBCmd swaps its CommandText while the connection
        /// stays open. The caller stores the command it gets back into the same field, so later
        /// calls reuse it.
        /// </summary>
        OleDbCommand selectQQGroupInvCmd;
        OleDbCommand selectQQInGroupCntCmd;
        OleDbCommand selectQQGroupCntCmd;
        OleDbCommand updateBySqlCmd;

        //QQGroupMng
        OleDbCommand insertQQGroupMngCmd;        
        OleDbCommand updateQQGroupMngCmd;        
        OleDbCommand selectQQGroupMngCmd;   

        //Order
        OleDbCommand insertOrderCmd;
        OleDbCommand retunOrderFundCmd;        
        OleDbCommand updateOrderBySqlCmd;        
        OleDbCommand selectOrderBySqlCmd;        
        OleDbCommand selectOrderPoiSortCmd;        

        // QQUser
        OleDbCommand insertQQUserCmd;
        OleDbCommand updateQQUserBySqlCmd;        
        OleDbCommand selectQQUserCmd;        
        OleDbCommand selectRefundQQCmd;    
        OleDbCommand insertRefundCmd;    
        OleDbCommand bindUserPoiCmd;   
        OleDbCommand selectUserPoiCmd;
        OleDbCommand insertUserPoiCmd;

        public OleDbCommand checkTblExistCmd;
        /// <summary>
        /// Pasted as the Data Source of the Jet connection string in getConn.
        /// </summary>
        public string dbPath = "";

        /// <summary>
        /// Only stores the path. No connection opens until the first getDBCmd call.
        /// </summary>
        public DBAccessSvcQQGrpInv(string path)
        {
            dbPath = path;
        }

        public void getConn()
        {
            // The connection is created and opened only while conn is null, and kept only once
            // open, so a failed open is tried again on the next call.
            if (conn == null)
            {
                string connstr = "Provider=Microsoft.Jet.OLEDB.4.0 ;Data Source=" + dbPath;
                OleDbConnection opened = new OleDbConnection(connstr);                
                opened.Open();
                conn = opened;
            }
        }

        public void closeConn()
        {
            // Errors from closing are swallowed, including the one from a null conn. conn is
            // cleared so that the next command opens a new connection.
            try
            {
                conn.Close();
                conn.Dispose();
                conn = null;
            }
            catch (Exception)
            {
                return;
            }
        }

        /// <summary>
        /// Doubles each single quote so the value stays inside a '...' literal; for example, O'Neil
        /// becomes O''Neil. Null stays null. Because String.Replace removes the placeholder when
        /// the new value is null, a null field ends up as the empty literal ''.
        /// </summary>
        private static string sqlStr(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Only qid is bound, to the single positional ? in the text. Every other column is pasted
        /// in as a quoted literal. A null qid is sent as an empty string.
        /// </summary>
        public override bool insertQQGroupInvite1(QQGroupInvite sdb, out string msg)
        {
            try
            {
                string sql = "insert into qqgroupinvite(qid, qqgroup, qq, inviteqq, authadimqq, ingroupflg, exitflg, deladmin, entertime, exittime) values(?, '{qqgroup}', '{qq}', '{inviteqq}', '{authadimqq}', '{ingroupflg}', '{exitflg}', '{deladmin}', '{entertime}', '{exittime}');";
                sql = sql.Replace("{qqgroup}", sqlStr(sdb.qqgroup));
                sql = sql.Replace("{qq}", sqlStr(sdb.qq));
                sql = sql.Replace("{inviteqq}", sqlStr(sdb.inviteqq));
                sql = sql.Replace("{authadimqq}", sqlStr(sdb.authadimqq));
                sql = sql.Replace("{ingroupflg}", sqlStr(sdb.ingroupflg));
                sql = sql.Replace("{exitflg}", sqlStr(sdb.exitflg));
                sql = sql.Replace("{deladmin}", sqlStr(sdb.deladmin));
                sql = sql.Replace("{entertime}", sqlStr(sdb.entertime));
                sql = sql.Replace("{exittime}", sqlStr(sdb.exittime));

                insertQQGrpCmd = getDBCmd(insertQQGrpCmd, sql);               
                // The reused command may still hold the previous call's qid parameter, so the list
                // is cleared before the new one is added.
                insertQQGrpCmd.Parameters.Clear();
                insertQQGrpCmd.Parameters.AddWithValue("?", sdb.qid != null ? sdb.qid : "");
                insertQQGrpCmd.ExecuteNonQuery();
                msg = "";
                return true;
            }
            catch (Exception e)
            {
                msg = e.ToString();
                return false;
            }
        }

        public override bool deleteQQGroupInvite1(QQGroupInvite sdb, out string msg)
        {
            try
            {
                string sql = "delete from qqgroupinvite where qid=?;";                              
                // Passing null makes getDBCmd build a fresh command. The using block disposes it,
                // so this delete never touches a cached command.
                using (OleDbCommand cmd = getDBCmd(null, sql))
                {
                    cmd.Parameters.AddWithValue("?", sdb.qid != null ? sdb.qid : "");
                    cmd.ExecuteNonQuery();
                }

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
        /// Runs SQL supplied by the caller, which must return every column read below. A missing
        /// column throws, so the method returns null with the exception text instead of a partial
        /// list. No rows gives an empty list.
        /// </summary>
        public override ArrayList selectQQGroupInvite(string sql, out string errMsg)
        {            
            OleDbDataReader reader = null;
            try
            {                
                ArrayList list = new ArrayList();                   
             
                selectQQGroupInvCmd = getDBCmd(selectQQGroupInvCmd, sql);

                reader = selectQQGroupInvCmd.ExecuteReader();
                while (reader.Read())
                {
                    QQGroupInvite sdb = new QQGroupInvite();
                    sdb.qid = reader["qid"].ToString();
                    sdb.qqgroup = reader["qqgroup"].ToString();
                    sdb.qq = reader["qq"].ToString();
                    sdb.inviteqq = reader["inviteqq"].ToString();
                    sdb.authadimqq = reader["authadimqq"].ToString();
                    sdb.ingroupflg = reader["ingroupflg"].ToString();
                    sdb.exitflg = reader["exitflg"].ToString();
                    sdb.deladmin = reader["deladmin"].ToString();
                    sdb.entertime = reader["entertime"].ToString();
                    sdb.exittime = reader["exittime"].ToString()                                ;
                    list.Add(sdb);
                }                
                errMsg = "";
                return list;
            }
            catch (Exception e)
            {
                errMsg = e.ToString();
                return null;
            }
            finally
            {
                // reader is still null if ExecuteReader failed; closeReader swallows the resulting
                // error.
                closeReader(reader);
            }
        }
        
        /// <summary>
        /// The query must return columns named qq and cnt. A failure returns null with no message.
        /// </summary>
        public override ArrayList selectQQInGroupCnt1(string sql)
        {
            OleDbDataReader reader = null;
            try
            {
                ArrayList groups = new ArrayList();
               
                selectQQInGroupCntCmd = getDBCmd(selectQQInGroupCntCmd, sql);

                reader = selectQQInGroupCntCmd.ExecuteReader();
                while (reader.Read())
                {
                    QQInGroupCnt sdb = new QQInGroupCnt();
                    sdb.qq = reader["qq"].ToString();
                    sdb.cnt = reader["cnt"].ToString();
                    groups.Add(sdb);
                }
                return groups;
            }
            catch (Exception)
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
            OleDbDataReader reader = null;
            try
            {
                ArrayList groups = new ArrayList();
               
                selectQQGroupCntCmd = getDBCmd(selectQQGroupCntCmd, sql);

                reader = selectQQGroupCntCmd.ExecuteReader();
                while (reader.Read())
                {
                    QQGroupCnt sdb = new QQGroupCnt();
                    sdb.qqgroup = reader["qqgroup"].ToString();
                    sdb.cnt = reader["cnt"].ToString();
                    groups.Add(sdb);
                }
                return groups;
            }
            catch (Exception)
            {
                return null;
            }
            finally
            {
                closeReader(reader);
            }
        }

        /// <summary>
        /// Executes the statement text as given. deletetQQGroupMng and
        /// createAddUserPoiTableIfNotExist also send their delete and CREATE TABLE through here.
        /// </summary>
        public override bool updateBySql(string sql, out string errMsg)
        {
            try
            {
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

        /// <summary>
        /// qqgroup and owner get their quotes doubled. groupname instead loses quotes, newlines and
        /// tabs, so it's group is stored as its group. A null groupname throws, and false is
        /// returned with the error text.
        /// </summary>
        public override bool insertQQGroupMng(QQGroupMng sdb, out string errMsg)
        {                                        
            try
            {
                string sql = "insert into qqgroupmng(qqgroup, groupname, owner) values('{qqgroup}', '{groupname}', '{owner}');";
                sql = sql.Replace("{qqgroup}", sqlStr(sdb.qqgroup!= null?sdb.qqgroup:""));
                sql = sql.Replace("{groupname}", sdb.groupname.Replace("'", "").Replace("\n", "").Replace("\t", ""));
                sql = sql.Replace("{owner}", sqlStr(sdb.owner));
                insertQQGroupMngCmd = getDBCmd(insertQQGroupMngCmd, sql);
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

        /// <summary>
        /// Rows are matched by qqgroup. If no row matches, nothing changes and true is still
        /// returned. Any failure, including a null groupname, returns false with no detail.
        /// </summary>
        public override bool updateQQGroupMng(QQGroupMng sdb)
        {
            try
            {
                string sql = "update qqgroupmng set groupname='{groupname}', owner='{owner}' where qqgroup= '{qqgroup}';";

                sql = sql.Replace("{qqgroup}", sqlStr(sdb.qqgroup));
                sql = sql.Replace("{groupname}", sdb.groupname.Replace("'", "").Replace("\n", "").Replace("\t", ""));
                sql = sql.Replace("{owner}", sqlStr(sdb.owner));
                updateQQGroupMngCmd = getDBCmd(updateQQGroupMngCmd, sql);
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
                string sql = "delete from qqgroupmng where qqgroup='{qqgroup}';";
                sql = sql.Replace("{qqgroup}", sqlStr(sdb.qqgroup));
                // msg and the result both come from updateBySql, so a failed delete reports its
                // error text there.
                return updateBySql(sql, out  msg );
            }
            catch (Exception e)
            {
                msg = e.ToString();
                return false;
            }
        }

        /// <summary>
        /// The query must return qqgroup, groupname and owner, or the call returns null with the
        /// error.
        /// </summary>
        public override ArrayList selectQQGroupMng(string sql, out string errMsg)
        {
            OleDbDataReader reader = null;
            try
            {
                ArrayList list = new ArrayList();

                selectQQGroupMngCmd = getDBCmd(selectQQGroupMngCmd, sql);

                reader = selectQQGroupMngCmd.ExecuteReader();
                while (reader.Read())
                {
                    QQGroupMng sdb = new QQGroupMng();
                    sdb.qqgroup = reader["qqgroup"].ToString();
                    sdb.groupname = reader["groupname"].ToString();
                    sdb.owner = reader["owner"].ToString();
                    list.Add(sdb);
                }
                errMsg = "";
                return list;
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

        // tblOrder
        public override bool insertOrder(AlimamaOrderPoi lDb)
        {
            try
            {
                // Numeric fields such as oid, payStatus, auctionNum, the refund amounts,
                // refundStatus, refundId and updflg are pasted unquoted in their default string
                // form. Text fields are quoted through sqlStr, except auctionTitle and
                // exShopTitle, which lose quotes, newlines and tabs. A null title throws, and the
                // catch returns false without detail.
                string sql = "INSERT INTO aliorder(oid,taobaoTradeId, auctionId, auctionTitle, exShopTitle, payStatus, auctionNum,  totalAlipayFeeString, feeString, "
                    + "discountAndSubsidyToString, tbTradeCreateTime, payPubTime, terminalType, alimamaAccount, qq, refundAmount, "
                    + "extRefundAmount, refundStatus, refundId, updflg) VALUES ("
                    + "{oid},'{taobaoTradeId}', '{auctionId}', '{auctionTitle}', '{exShopTitle}', {payStatus}, {auctionNum}, '{totalAlipayFeeString}', '{feeString}', "
                    + "'{discountAndSubsidyToString}', '{tbTradeCreateTime}', '{payPubTime}', '{terminalType}', '{alimamaAccount}', '{qq}', {refundAmount}, "
                    + "{extRefundAmount}, {refundStatus}, {refundId}, {updflg});";

                sql = sql.Replace("{oid}", lDb.oid+"");                
                sql = sql.Replace("{taobaoTradeId}", sqlStr(lDb.taobaoTradeId));                
                sql = sql.Replace("{auctionId}", sqlStr(lDb.auctionId));                
                sql = sql.Replace("{auctionTitle}", lDb.auctionTitle.Replace("'", "").Replace("\n","").Replace("\t",""));
                sql = sql.Replace("{exShopTitle}", lDb.exShopTitle.Replace("'", "").Replace("\n", "").Replace("\t", ""));
                sql = sql.Replace("{payStatus}", lDb.payStatus + "");
                sql = sql.Replace("{auctionNum}", lDb.auctionNum + "");
                sql = sql.Replace("{totalAlipayFeeString}", sqlStr(lDb.totalAlipayFeeString));
                sql = sql.Replace("{feeString}", sqlStr(lDb.feeString));
                sql = sql.Replace("{discountAndSubsidyToString}", sqlStr(lDb.discountAndSubsidyToString));
                sql = sql.Replace("{tbTradeCreateTime}", sqlStr(lDb.tbTradeCreateTime));
                sql = sql.Replace("{payPubTime}", sqlStr(lDb.payPubTime));
                sql = sql.Replace("{terminalType}", sqlStr(lDb.terminalType));
                sql = sql.Replace("{alimamaAccount}", sqlStr(lDb.alimamaAccount));
                sql = sql.Replace("{qq}", sqlStr(lDb.qq));
                sql = sql.Replace("{refundAmount}", lDb.refundAmount + "");
                sql = sql.Replace("{extRefundAmount}", lDb.extRefundAmount + "");
                sql = sql.Replace("{refundStatus}", lDb.refundStatus + "");
                sql = sql.Replace("{refundId}", lDb.refundId + "");
                sql = sql.Replace("{updflg}", lDb.updflg + "");
               
                insertOrderCmd = getDBCmd(insertOrderCmd, sql);               

                insertOrderCmd.ExecuteNonQuery();
                
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Builds, without executing, the same insert as insertOrder but into aliorder_refund_bak.
        /// retunOrderFund uses it to copy each order after marking it refunded.
        /// </summary>
        public override string getInsertOrderForRtnBack(AlimamaOrderPoi lDb)
        {
            string sql = "INSERT INTO aliorder_refund_bak(oid,taobaoTradeId, auctionId, auctionTitle, exShopTitle, payStatus, auctionNum,  totalAlipayFeeString, feeString, "
                                        + "discountAndSubsidyToString, tbTradeCreateTime, payPubTime, terminalType, alimamaAccount, qq, refundAmount, "
                                        + "extRefundAmount, refundStatus, refundId, updflg) VALUES ("
                                        + "{oid},'{taobaoTradeId}', '{auctionId}', '{auctionTitle}', '{exShopTitle}', {payStatus}, {auctionNum}, '{totalAlipayFeeString}', '{feeString}', "
                                        + "'{discountAndSubsidyToString}', '{tbTradeCreateTime}', '{payPubTime}', '{terminalType}', '{alimamaAccount}', '{qq}', {refundAmount}, "
                                        + "{extRefundAmount}, {refundStatus}, {refundId}, {updflg});";

            sql = sql.Replace("{oid}", lDb.oid + "");
            sql = sql.Replace("{taobaoTradeId}", sqlStr(lDb.taobaoTradeId));
            sql = sql.Replace("{auctionId}", sqlStr(lDb.auctionId));
            sql = sql.Replace("{auctionTitle}", lDb.auctionTitle.Replace("'", "").Replace("\n", "").Replace("\t", ""));
            sql = sql.Replace("{exShopTitle}", lDb.exShopTitle.Replace("'", "").Replace("\n", "").Replace("\t", ""));
            sql = sql.Replace("{payStatus}", lDb.payStatus + "");
            sql = sql.Replace("{auctionNum}", lDb.auctionNum + "");
            sql = sql.Replace("{totalAlipayFeeString}", sqlStr(lDb.totalAlipayFeeString));
            sql = sql.Replace("{feeString}", sqlStr(lDb.feeString));
            sql = sql.Replace("{discountAndSubsidyToString}", sqlStr(lDb.discountAndSubsidyToString));
            sql = sql.Replace("{tbTradeCreateTime}", sqlStr(lDb.tbTradeCreateTime));
            sql = sql.Replace("{payPubTime}", sqlStr(lDb.payPubTime));
            sql = sql.Replace("{terminalType}", sqlStr(lDb.terminalType));
            sql = sql.Replace("{alimamaAccount}", sqlStr(lDb.alimamaAccount));
            sql = sql.Replace("{qq}", sqlStr(lDb.qq));
            sql = sql.Replace("{refundAmount}", lDb.refundAmount + "");
            sql = sql.Replace("{extRefundAmount}", lDb.extRefundAmount + "");
            sql = sql.Replace("{refundStatus}", lDb.refundStatus + "");
            sql = sql.Replace("{refundId}", lDb.refundId + "");
            sql = sql.Replace("{updflg}", lDb.updflg + "");

            return sql;
        }

        /// <summary>
        /// For each order, this marks the aliorder row refunded and resets updflg. It then sets
        /// refundStatus and refundId to 1 on the in-memory bean, so the backup row built from that
        /// bean records those values, and inserts the backup. No transaction wraps the loop: if the
        /// third order fails, the first two stay updated and backed up, and false is returned with
        /// the error text.
        /// </summary>
        public override bool retunOrderFund(ArrayList rtnOidList, out string errMsg)
        {
            
            try
            {
                string sql = "update aliorder set refundStatus=1, refundDateTime='{refundDateTime}', updflg=0 where oid={oid}; ";
                foreach (AlimamaOrderPoi orderItem in rtnOidList)
                {
                    // Taken per order as a 12-digit year, month, day, hour, minute string, so
                    // orders handled on either side of a minute boundary get different times.
                    string refundDateTime = System.DateTime.Now.ToString("yyyyMMddHHmm");
                    string updSql = sql.Replace("{refundDateTime}", refundDateTime).Replace("{oid}", orderItem.oid + "");
                    retunOrderFundCmd = getDBCmd(retunOrderFundCmd, updSql);
                    retunOrderFundCmd.ExecuteNonQuery();

                    orderItem.refundStatus = 1;
                    orderItem.refundId = 1;
                    // The command getDBCmd just returned is still bound to the open connection, so
                    // its text is swapped directly for the backup insert.
                    retunOrderFundCmd.CommandText = getInsertOrderForRtnBack(orderItem);
                    retunOrderFundCmd.ExecuteNonQuery();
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

        /// <summary>
        /// Errors are swallowed, and failure shows only as false.
        /// </summary>
        public override bool updateOrderBySql(string sql)
        {
            try
            {
                updateOrderBySqlCmd = getDBCmd(updateOrderBySqlCmd, sql);

                updateOrderBySqlCmd.ExecuteNonQuery();
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// msg is set to empty before the delete runs, and updateOrderBySql reports failure only as
        /// false, so a failed delete returns false with an empty msg.
        /// </summary>
        public override bool deleteOrder(AlimamaOrder sdb, out string msg)
        {
            try
            {
                string sql = "delete from aliorder where oid={oid};";

                sql = sql.Replace("{oid}", sdb.oid + "");

                msg = "";

                return updateOrderBySql(sql);
            }
            catch (Exception e)
            {
                msg = e.ToString();
                return false;
            }
        }

        public override ArrayList selectOrderByOId(int Oid, out string errMsg)
        {            
            // Oid is an int, so it goes into the text unquoted.
            string sql = "select * from aliorder where oid=" + Oid +";";
            return selectOrderBySql(sql, out errMsg);
        }

        public override ArrayList selectOrderByOrderId(string orderId, out string errMsg)
        {
            // Uses like rather than =, so an orderId without wildcard characters matches exactly,
            // and wildcards in it widen the match.
            string sql = "select * from aliorder where taobaoTradeId like '"+sqlStr(orderId) + "';";
            return selectOrderBySql(sql, out errMsg);
        }

        public override ArrayList selectOrderByItemId(string itemId, out string errMsg)
        {
            string sql = "select * from aliorder where auctionId='" + sqlStr(itemId) + "';";
            return selectOrderBySql(sql, out errMsg);
        }
        
        public override ArrayList selectOrderByQQ(string qq, out string errMsg)
        {
            string sql = "select * from aliorder where qq='" + sqlStr(qq) + "';";
            return selectOrderBySql(sql, out errMsg);
        }

        /// <summary>
        /// Every row goes through setOrderBean. One unparsable numeric column in any row makes the
        /// whole call return null with the error.
        /// </summary>
        public override ArrayList selectOrderBySql(string sql, out string errMsg)
        {            
            OleDbDataReader reader = null;
            try
            {               
                ArrayList list = new ArrayList();
              
                selectOrderBySqlCmd = getDBCmd(selectOrderBySqlCmd, sql);

                reader = selectOrderBySqlCmd.ExecuteReader();
                while (reader.Read())
                {
                    AlimamaOrderPoi bean = setOrderBean(reader);                    
                    list.Add(bean);
                }

                errMsg = "";
                return list;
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
        /// The query must name its columns qq, odrnum and odrpoi. odrnum must parse as an int and
        /// odrpoi as a float, so a null sum (empty text) throws and the call returns null.
        /// </summary>
        public override ArrayList selectOrderPoiSort(string sql, out string errMsg)
        {
            OleDbDataReader reader = null;
            try
            {                
                ArrayList poiSortList = new ArrayList();

                selectOrderPoiSortCmd = getDBCmd(selectOrderPoiSortCmd, sql);

                reader = selectOrderPoiSortCmd.ExecuteReader();
                while (reader.Read())
                {
                    OrderPoiSort poiSort  = new OrderPoiSort();
                    poiSort.qq = reader["qq"].ToString();
                    poiSort.odrnum = int.Parse(reader["odrnum"].ToString());
                    poiSort.odrpoi = float.Parse(reader["odrpoi"].ToString());
                    poiSortList.Add(poiSort);
                }                                
                errMsg = "";
                return poiSortList;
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
        /// Errors are swallowed, including those from a null reader, so callers can call this in
        /// finally however far they got.
        /// </summary>
        public void closeReader(OleDbDataReader dbRdr)
        {
            try
            {
                dbRdr.Close();
                dbRdr.Dispose();
            }
            catch
            {
                return;
            }
        }

        /// <summary>
        /// Numeric columns pass through ToString and int.Parse, so a null value (empty text) or a
        /// fractional value such as 1.5 throws out to the caller's catch. Only refundStatus falls
        /// back to 0.
        /// </summary>
        private AlimamaOrderPoi setOrderBean(OleDbDataReader reader)
        {
            AlimamaOrderPoi bean = new AlimamaOrderPoi();
            bean.oid = int.Parse(reader["oid"].ToString());
            bean.taobaoTradeId = reader["taobaoTradeId"].ToString();
            bean.auctionId = reader["auctionId"].ToString();
            bean.auctionTitle = reader["auctionTitle"].ToString();
            bean.exShopTitle = reader["exShopTitle"].ToString();
            bean.payStatus = int.Parse(reader["payStatus"].ToString());
            bean.auctionNum = int.Parse(reader["auctionNum"].ToString());
            bean.totalAlipayFeeString = reader["totalAlipayFeeString"].ToString();
            bean.feeString = reader["feeString"].ToString();
            bean.discountAndSubsidyToString = reader["discountAndSubsidyToString"].ToString();
            bean.tbTradeCreateTime = reader["tbTradeCreateTime"].ToString();
            bean.payPubTime = reader["payPubTime"].ToString();
            bean.terminalType = reader["terminalType"].ToString();
            bean.qq = reader["qq"].ToString();
            bean.alimamaAccount = reader["alimamaAccount"].ToString();
            bean.refundAmount = int.Parse(reader["refundAmount"].ToString());
            bean.extRefundAmount = int.Parse(reader["extRefundAmount"].ToString());
            try
            {
                bean.refundStatus = int.Parse(reader["refundStatus"].ToString());
            }
            catch
            {
                bean.refundStatus = 0;
            }
            
            bean.updflg = int.Parse(reader["updflg"].ToString());            
            return bean;
        }
        // QQUser
        public override bool insertQQUser1(QQUser db, out string msg)
        {
            try
            {
                // balance, refundamount and updflg are pasted unquoted. The other fields are
                // quoted through sqlStr, so a null field is stored as an empty string.
                string sql = "INSERT INTO qquser(qq, uname, uaddr, alipay, telno, balance, refundamount, referqq, uremark, updflg) VALUES ('{qq}', "
                       + "'{uname}', '{uaddr}', '{alipay}', '{telno}', {balance}, {refundamount}, '{referqq}', '{uremark}', "
                       + "{updflg});";
                sql = sql.Replace("{qq}", sqlStr(db.qq));
                sql = sql.Replace("{uname}", sqlStr(db.uname));
                sql = sql.Replace("{uaddr}", sqlStr(db.uaddr));
                sql = sql.Replace("{alipay}", sqlStr(db.alipay));
                sql = sql.Replace("{telno}", sqlStr(db.telno));
                sql = sql.Replace("{balance}", db.balance + "");
                sql = sql.Replace("{refundamount}", db.refundamount + "");
                sql = sql.Replace("{referqq}", sqlStr(db.referqq));
                sql = sql.Replace("{uremark}", sqlStr(db.uremark));
                sql = sql.Replace("{updflg}", db.updflg + "");

                insertQQUserCmd = getDBCmd(insertQQUserCmd, sql);               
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
                string sql = "delete from qquser where qq='{qq}';";

                sql = sql.Replace("{qq}", sqlStr(sdb.qq));

                msg = "";

                // msg is already empty here, so a failed delete returns false with no message.
                return updateQQUserBySql(sql);
            }
            catch (Exception e)
            {
                msg = e.ToString();
                return false;
            }
        }

        /// <summary>
        /// Reads users from the caller's SQL. It then runs two grouped queries on aliorder over the
        /// same set of qq values to fill balance and payrefundamount. All three queries share the
        /// one cached command.
        /// </summary>
        public override ArrayList selectQQUser(string sql, out string errMsg)
        {
            OleDbDataReader reader = null;
            try
            {                
                ArrayList list = new ArrayList();
              
                selectQQUserCmd = getDBCmd(selectQQUserCmd, sql);

                reader = selectQQUserCmd.ExecuteReader();
                while (reader.Read())
                {
                    QQUser sdb = new QQUser();
                    sdb.qq = reader["qq"].ToString();
                    sdb.uname = reader["uname"].ToString();
                    sdb.uaddr = reader["uaddr"].ToString();
                    sdb.alipay = reader["alipay"].ToString();
                    sdb.telno = reader["telno"].ToString();
                    // balance, refundamount and updflg fall back to 0 when the column is null or
                    // not a whole number.
                    try
                    {
                        sdb.balance = int.Parse(reader["balance"].ToString());
                    }
                    catch
                    {
                        sdb.balance = 0;
                    }
                    try
                    {
                        sdb.refundamount = int.Parse(reader["refundamount"].ToString());
                    }
                    catch
                    {
                        sdb.refundamount = 0;
                    }
                    sdb.referqq = reader["referqq"].ToString();
                    sdb.uremark = reader["uremark"].ToString();
                    try
                    {
                        sdb.updflg = int.Parse(reader["updflg"].ToString());
                    }
                    catch
                    {
                        sdb.updflg = 0;
                    }

                    // The balance read above is discarded. It restarts as minus refundamount, for
                    // example -30 for a refundamount of 30, and that value stays for users with no
                    // qualifying orders.
                    sdb.balance = 0 - sdb.refundamount;

                    list.Add(sdb);
                }
                // Closed before the command is pointed at the next query, because a command cannot
                // run again while its reader is open.
                closeReader(reader);
                // Skipped when there are no users: getQQCond would give an empty string, and in ()
                // is not valid SQL.
                if (list.Count != 0)
                {
                    string strCond = getQQCond( list);

                    // Sums refundAmount over orders with payStatus 14 or 3 and refundStatus 0. A
                    // user with a sum of 100 and a refundamount of 30 ends with a balance of 70.
                    string qrySql = "select qq,sum(refundAmount) as allrefund from aliorder where qq in (" + strCond + ")  and ( payStatus=14 or payStatus=3 ) and refundStatus=0 group by qq";

                    selectQQUserCmd = getDBCmd(selectQQUserCmd, qrySql);

                    reader = selectQQUserCmd.ExecuteReader();
                    while (reader.Read())
                    {
                        string qq = reader["qq"].ToString();
                        // A null or non-integer sum leaves allrefund at 0, so balance becomes
                        // minus refundamount.
                        int allrefund = 0;
                        try
                        {
                             allrefund = int.Parse(reader["allrefund"].ToString());
                        }
                        catch
                        {
                        }
                        
                        QQUser qqUser = getQQUser(qq, list);
                        qqUser.balance = allrefund - qqUser.refundamount;
                    }
                    closeReader(reader);

                    // Sums refundAmount over orders with payStatus 12. Users with none keep payrefundamount at its
                    // default.
                    qrySql = "select qq,sum(refundAmount) as payed from aliorder where qq in (" + strCond + ")  and payStatus=12  group by qq";

                    selectQQUserCmd = getDBCmd(selectQQUserCmd, qrySql);

                    reader = selectQQUserCmd.ExecuteReader();
                    while (reader.Read())
                    {
                        string qq = reader["qq"].ToString();
                        int payed = 0;
                        try
                        {
                            payed = int.Parse(reader["payed"].ToString());
                        }
                        catch
                        {
                        }                        
                        QQUser qqUser = getQQUser(qq, list);
                        qqUser.payrefundamount = payed;
                    }            
                }
                errMsg = "";
                return list;
            }
            catch (Exception e)
            {
                errMsg = e.ToString();                
                return null;
            }
            finally
            {
                // Closes whichever reader was opened last. Readers already closed above are closed
                // again without effect.
                closeReader(reader);
            }
        }

        /// <summary>
        /// Expects ID, qq, refundamount, refunddatetime, remark and updflg. ID and updflg must be
        /// whole numbers and refundamount a float, with no fallback, so a null in any of them makes
        /// the call return null.
        /// </summary>
        public override ArrayList selectRefundQQ(string sql, out string errMsg)
        {
            OleDbDataReader reader = null;
            try
            {                
                ArrayList list = new ArrayList();
              
                selectRefundQQCmd = getDBCmd(selectRefundQQCmd, sql);

                reader = selectRefundQQCmd.ExecuteReader();
                while (reader.Read())
                {
                    Refund refund = new Refund();
                    refund.ID = int.Parse(reader["ID"].ToString());
                    refund.qq = reader["qq"].ToString();
                    refund.refundamount = float.Parse(reader["refundamount"].ToString());
                    refund.refunddatetime = reader["refunddatetime"].ToString();
                    refund.remark = reader["remark"].ToString();
                    refund.updflg = int.Parse(reader["updflg"].ToString());
                    list.Add(refund);
                }
                errMsg = "";
                return list;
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

        public override bool insertRefund(Refund db, out string msg)
        {
            try
            {
                string sql = "INSERT INTO refund(qq, refundamount, refunddatetime, remark, updflg) VALUES ('{qq}', "
                     + "{refundamount}, '{refunddatetime}', '{remark}', {updflg});";
                sql = sql.Replace("{qq}", sqlStr(db.qq));
                sql = sql.Replace("{refundamount}", db.refundamount + "");
                sql = sql.Replace("{refunddatetime}", sqlStr(db.refunddatetime));
                // remark loses quotes, newlines and tabs instead of having quotes doubled. A null
                // remark throws, and false is returned with the error text.
                sql = sql.Replace("{remark}", db.remark.Replace("'","").Replace("\n","").Replace("\t",""));
                sql = sql.Replace("{updflg}", db.updflg + "");

                insertRefundCmd = getDBCmd(insertRefundCmd, sql);               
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
        /// Linear search by exact string equality. Returns the first match, or null if none
        /// matches.
        /// </summary>
        public QQUser getQQUser(string qq, ArrayList userList)
        {
            foreach (QQUser sdb in userList)
            {
                if (sdb.qq.Equals(qq))
                {
                    return sdb;
                }
            }
            return null;
        }

        /// <summary>
        /// Builds the body of an in (...) list: users 111 and 222 give '111', '222'. An empty list
        /// gives an empty string. A null element makes the loop throw, and null is returned.
        /// </summary>
        public string getQQCond(ArrayList userList)
        {
            try
            {
                string strCond = "";
                foreach (QQUser sdb in userList)
                {
                    if (strCond.Equals(""))
                    {
                        strCond = "'" + sqlStr(sdb.qq) + "'";
                    }
                    else
                    {
                        strCond = strCond + ", '" + sqlStr(sdb.qq) + "'";
                    }
                }
                return strCond;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Adds each user's point total from adduserpoi to the balance the bean already holds, such
        /// as the one selectQQUser computes. The same list is changed in place and returned, and
        /// users with no point rows keep their balance. An empty list returns at once, before the
        /// table check, because an empty in () would fail.
        /// </summary>
        public override ArrayList bindUserPoi(ArrayList userList, out string errMsg)
        {
            if (userList.Count == 0)
            {
                errMsg = "";
                return userList;
            }
            // Any error text from the table check is overwritten by the outcome of the query
            // below.
            createAddUserPoiTableIfNotExist(out errMsg);
            OleDbDataReader reader = null;
            try
            {
                string strCond = getQQCond(userList);
                string qrySql = "select qq,sum(poiamount) as allpoi from adduserpoi where qq in (" + strCond + ") group by qq";

                bindUserPoiCmd = getDBCmd(bindUserPoiCmd, qrySql);

                reader = bindUserPoiCmd.ExecuteReader();
                while (reader.Read())
                {
                    string qq = reader["qq"].ToString();
                    // Math.Round rounds halves to even, so a sum of 2.5 gives 2 and 3.5 gives 4. A
                    // null or unparsable sum leaves 0.
                    int allpoi = 0;
                    try
                    {
                        // poiamount is stored as text. A sum that is not a whole number, e.g. 2.75,
                        // is rounded to the nearest whole point.
                        allpoi = (int)Math.Round(double.Parse(reader["allpoi"].ToString()));
                    }
                    catch
                    {
                    }

                    QQUser qqUser = getQQUser(qq, userList);
                    // A balance of 70 with allpoi 3 becomes 73.
                    qqUser.balance = qqUser.balance + allpoi;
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

        /// <summary>
        /// The table check runs first, so a database without adduserpoi yields an empty list rather
        /// than an error. poiamount is text in the table and is read with float.Parse. updflg must
        /// be a whole number.
        /// </summary>
        public override ArrayList selectUserPoi(string sql, out string errMsg)
        {
            createAddUserPoiTableIfNotExist(out errMsg);
            OleDbDataReader reader = null;
            try
            {                
                ArrayList list = new ArrayList();
               
                selectUserPoiCmd = getDBCmd(selectUserPoiCmd, sql);

                reader = selectUserPoiCmd.ExecuteReader();
                while (reader.Read())
                {
                    UserPoi userPoi = new UserPoi();
                    userPoi.qq = reader["qq"].ToString();
                    userPoi.poidatetime = reader["poidatetime"].ToString();
                    userPoi.poiamount = float.Parse(reader["poiamount"].ToString());
                    userPoi.remark = reader["remark"].ToString();
                    userPoi.updflg = int.Parse(reader["updflg"].ToString());
                    list.Add(userPoi);
                }
                errMsg = "";
                return list;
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
        /// poiamount is pasted unquoted in its default string form. The table key is qq plus
        /// poidatetime, so a second point for the same qq with the same poidatetime text fails, and
        /// false is returned with the error.
        /// </summary>
        public override bool insertUserPoi(UserPoi db, out string errMsg)
        {
            try
            {
                createAddUserPoiTableIfNotExist(out errMsg);
                string sql = "INSERT INTO adduserpoi(qq, poidatetime, poiamount, remark, updflg) VALUES ('{qq}', "
                     + "'{poidatetime}', {poiamount}, '{remark}', {updflg});";
                sql = sql.Replace("{qq}", sqlStr(db.qq));
                sql = sql.Replace("{poidatetime}", sqlStr(db.poidatetime));
                sql = sql.Replace("{poiamount}", db.poiamount + "");
                sql = sql.Replace("{remark}", db.remark.Replace("'", "").Replace("\n", "").Replace("\t", ""));
                sql = sql.Replace("{updflg}", db.updflg + "");
                insertUserPoiCmd = getDBCmd(insertUserPoiCmd, sql);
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
        /// Probes by running a count over the table. Any exception, not only a missing table, is
        /// read as absent, and errMsg is empty in both cases.
        /// </summary>
        public override bool checkTableExist( string tableName, out string errMsg)
        {
            try
            {
                string sql = "select count(1) from " + tableName;

                checkTblExistCmd = getDBCmd(checkTblExistCmd, sql);

                OleDbDataReader reader = checkTblExistCmd.ExecuteReader();
                // Closed so the cached command can run again.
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
        /// Creates adduserpoi only when the probe fails. A failed create is reported only through
        /// errMsg, which callers mostly overwrite.
        /// </summary>
        public override void createAddUserPoiTableIfNotExist(out string errMsg)
        {
            if (!checkTableExist("adduserpoi", out errMsg))
            {
                string sql = "CREATE TABLE adduserpoi (qq varchar(30) NOT NULL,"
                    + "poidatetime varchar(100) NOT NULL, poiamount varchar(30) NOT NULL, remark varchar(255) NOT NULL, updflg number NOT NULL, "
                    + " PRIMARY KEY (qq,poidatetime) ) ";
                updateBySql(sql, out errMsg);
            }
        }

        /// <summary>
        /// Reuses the passed command, swapping its SQL, only while it is bound to an open
        /// connection; otherwise it builds a new command on conn. After closeConn, the old
        /// command's connection is closed, so the next call here reopens through getConn and
        /// creates a fresh command. A failed open throws out to the caller's catch.
        /// </summary>
        public OleDbCommand getDBCmd(OleDbCommand DBCmd, string sql)
        {
            if (conn == null) getConn();
            
            if (DBCmd != null && DBCmd.Connection != null && DBCmd.Connection.State == ConnectionState.Open)
            {
                DBCmd.CommandText = sql;
            }
            else
            {
                DBCmd = new OleDbCommand(sql, conn);
            }
            return DBCmd;
        }
    }
}
