/*
 * Collects promotion events and their items from the Alimama service into local SQLite-backed
 * stores, and holds the form's helpers for a rich-text browser editor, for deduplicating items by
 * item id, for migrating an old database, for pruning expired events, for compaction and for
 * downloading orders. Click handlers run on the UI thread: they disable buttons, set shared fields
 * such as lowestCmsRate, sttDate and endDate, and then start a worker thread. The workers report
 * through message and re-enable buttons through helpers that re-post themselves with BeginInvoke
 * when called off the UI thread. The collectors share the errMsg field and the transactions opened
 * on dbSvcAliBrdg.conn. A run must pass checkCmAliPid and checkMove before collectBridge starts;
 * collectBridge then deletes expired events, pages through the event list, stores the items of
 * each new event, and finally compacts the databases.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Windows.Forms;
using System.Net;
using System.Threading;


using Newtonsoft.Json;
using common;


namespace 鹊桥采集
{
    public partial class AliBridgeSmpForm : Form
    {
        /// <summary>
        /// Gives the browser control focus first and then simulates Ctrl+V, so the synthesized
        /// keystroke pastes the clipboard into that control's document rather than into whichever
        /// control had focus before.
        /// </summary>
        private void PasteContent_Click(object sender, EventArgs e)
        {
            try
            {
                webBrowserSendContent.Select();
                MockInput.MultiKey_Ctrl_V();
                message("粘贴图文成功！");
            }
            catch (Exception ex)
            {
                message("[PasteContent_Click]出错：" + ex.ToString());
            }
        }

        /// <summary>
        /// Copies the editor body's inner HTML to the clipboard through Util.setHtmlToClipBoard;
        /// the helper fills the errMsg field through its out parameter, and that text is appended
        /// to the failure message.
        /// </summary>
        private void CopyContent_Click(object sender, EventArgs e)
        {
            try
            {
                string htmlStr = webBrowserSendContent.Document.Body.InnerHtml;
                bool success = Util.setHtmlToClipBoard(htmlStr, out errMsg);
                if (!success)
                {
                    message("复制全部失败！" + errMsg);
                    return;
                }
                message("复制全部成功！");

            }
            catch (Exception ex)
            {
                message("[CopyContent_Click]出错：" + ex.ToString());
            }
        }

        /// <summary>
        /// Casts the WinForms document's DomDocument to the MSHTML IHTMLDocument2 interface so the
        /// body can be emptied; if no document is loaded, the dereference throws and the catch
        /// reports it.
        /// </summary>
        private void ClearContent_Click(object sender, EventArgs e)
        {
            try
            {
                mshtml.IHTMLDocument2 doc = (mshtml.IHTMLDocument2)(webBrowserSendContent.Document.DomDocument);
                doc.body.innerHTML = "";
                message("清空成功！");
            }
            catch (Exception ex)
            {
                message("[ClearContent_Click]出错：" + ex.ToString());
            }
        }

        /// <summary>
        /// Turns an eight-digit yyyyMMdd integer into a dashed string, e.g. 12345678 gives
        /// "1234-56-78"; this method has no try block, so a value with fewer than eight digits
        /// makes Substring throw to the caller.
        /// </summary>
        private string getTimeStr(int time)
        {
            string timeStr = time + "";
            return timeStr.Substring(0, 4) + "-" + timeStr.Substring(4, 2) + "-" + timeStr.Substring(6, 2);
        }

        /// <summary>
        /// Groups the items by itemId and reduces each group with more than one item on its own
        /// thread through removeDupSameItemId. It polls until every group reports done, orders the
        /// groups with myCompare, and returns one survivor per group.
        /// </summary>
        private ArrayList removeDupMultiThread(ArrayList brdgItems)
        {
            try
            {
                // Keys are item ids; idx records first-appearance order, e.g. ids A, B, A give
                // group A with idx 0 holding two items and group B with idx 1 holding one.
                Hashtable htItemIds = new Hashtable();
                int i = 0;
                int j = 0;
                while (i < brdgItems.Count)
                {
                    AliBridgeItem item = (AliBridgeItem)brdgItems[i];
                    if (htItemIds.ContainsKey(item.itemId))
                    {
                        ItemIdList itemIdList = (ItemIdList)htItemIds[item.itemId];
                        itemIdList.itemList.Add(item);
                    }
                    else
                    {
                        ItemIdList itemIdList = new ItemIdList();
                        itemIdList.idx = j;
                        itemIdList.itemId = item.itemId;
                        itemIdList.isSgl = false;
                        itemIdList.itemList.Add(item);
                        htItemIds.Add(item.itemId, itemIdList);
                        j++;
                    }
                    i++;
                }
                // Assigned to a field rather than a local, so the group list stays visible to the
                // rest of the form after this call returns.
                itemIdListList = new ArrayList();
                IDictionaryEnumerator myEnumerator = htItemIds.GetEnumerator();
                while (myEnumerator.MoveNext())
                {
                    ItemIdList itemIdList = (ItemIdList)myEnumerator.Value;
                    itemIdListList.Add(itemIdList);

                    // Only groups that hold duplicates get a thread, one thread per group; each
                    // thread mutates only the itemList of its own group.
                    if (itemIdList.itemList.Count > 1)
                    {
                        Thread removeDupThread = new Thread(new ParameterizedThreadStart(removeDupSameItemId));
                        removeDupThread.Start(itemIdList);
                    }
                    else
                    {
                        // isSgl also serves as the completion flag: single-item groups are done at
                        // once, and multi-item groups become done when their worker sets the flag
                        // at its end.
                        itemIdList.isSgl = true;
                    }


                }

                // Busy-waits in 100 ms steps, counting the groups flagged as done, and leaves only
                // when every group is flagged.
                while (true)
                {
                    int doneCnt = 0;
                    for (int k = 0; k < itemIdListList.Count; k++)
                    {
                        ItemIdList itemIdList = (ItemIdList)itemIdListList[k];
                        if (itemIdList.isSgl)
                        {
                            doneCnt++;
                        }
                    }

                    if (doneCnt == itemIdListList.Count) break;
                    Thread.Sleep(100);
                }

                // The final order of the surviving items is whatever myCompare defines for
                // ItemIdList.
                itemIdListList.Sort(new myCompare());

                brdgItems = new ArrayList();
                foreach (ItemIdList itemIdList in itemIdListList)
                {
                    // After the reduction each group holds exactly one item, so index 0 is that
                    // group's survivor.
                    brdgItems.Add(itemIdList.itemList[0]);
                }
            }
            catch (Exception ex)
            {
                // On failure this returns whatever brdgItems refers to at that moment: the input
                // list if the error came before the rebuild, otherwise the partly rebuilt list.
                message("[removeDupMultiThread]出错：" + ex.ToString());
            }
            return brdgItems;
        }

        /// <summary>
        /// Reduces one group, whose items all share an itemId, to a single item in place. The
        /// higher commissionRate wins; on a tie, the earlier item loses when its excellence is 1,
        /// otherwise the later one loses. For example, rates 20, 30a, 30b: 20 loses to 30a, then
        /// 30a against 30b falls to the excellence check.
        /// </summary>
        public void removeDupSameItemId(object o)
        {
            try
            {
                ItemIdList itemIdList = (ItemIdList)o;
                ArrayList itemList = itemIdList.itemList;
                int i = 0;
                while (i < itemList.Count)
                {
                    AliBridgeItem item = (AliBridgeItem)itemList[i];
                    for (int j = i + 1; j < itemList.Count; j++)
                    {
                        AliBridgeItem laterItem = (AliBridgeItem)itemList[j];
                        if (item.commissionRate == laterItem.commissionRate)
                        {
                            // Tie rule: an earlier item whose excellence is 1 is dropped in favour
                            // of the later one; in every other tie the later item is dropped.
                            if (item.excellence == 1)
                            {
                                itemList.RemoveAt(i);
                                // Removing index i shifts the next item into that slot; i--
                                // together with the i++ below keeps the scan on the same index,
                                // and break restarts the inner comparison from i+1.
                                i--;
                                break;

                            }
                            else
                            {
                                itemList.RemoveAt(j);
                                // Removing index j shifts the next item into j, so j-- makes the
                                // loop compare that shifted item instead of skipping it.
                                j--;
                            }
                        }
                        else if (item.commissionRate < laterItem.commissionRate)
                        {
                            itemList.RemoveAt(i);
                            i--;
                            break;
                        }
                        else
                        {
                            itemList.RemoveAt(j);
                            j--;
                        }
                    }
                    i++;
                }
                // Signals the polling loop in removeDupMultiThread; this flag is set only if the
                // loop above completes without an exception.
                itemIdList.isSgl = true;
            }
            catch (Exception ex)
            {
                message("[removeDupSameItemId]出错：" + ex.ToString());
            }
        }

        /// <summary>
        /// Single-threaded, in-place version of the same reduction over the whole list: for each
        /// pair with the same itemId, the lower commissionRate is dropped, and on a tie the later
        /// entry is dropped. The scan costs O(n²) comparisons, and on any exception the method
        /// returns a new empty list.
        /// </summary>
        private ArrayList removeDup(ArrayList brdgItems)
        {
            try
            {
                int i = 0;
                while (i < brdgItems.Count)
                {
                    AliBridgeItem item = (AliBridgeItem)brdgItems[i];
                    for (int j = i + 1; j < brdgItems.Count; j++)
                    {
                        AliBridgeItem laterItem = (AliBridgeItem)brdgItems[j];
                        if (item.itemId.Equals(laterItem.itemId))
                        {
                            if (item.commissionRate < laterItem.commissionRate)
                            {
                                // The earlier item lost, so the index steps are the same as in
                                // removeDupSameItemId: stay on i and restart the comparison with
                                // the item that shifted into i.
                                brdgItems.RemoveAt(i);
                                i--;
                                break;
                            }
                            else
                            {
                                brdgItems.RemoveAt(j);
                                j--;
                            }
                        }
                    }
                    i++;
                }
                return brdgItems;
            }
            catch (Exception ex)
            {
                message("[removeDup]出错：" + ex.ToString());
                return new ArrayList();
            }
        }

        /// <summary>
        /// Indexes 1 to 5 map to the five search and copy-link buttons handled in BtnCtl.
        /// </summary>
        private void enableSchBtns()
        {
            BtnCtl(1, true);
            BtnCtl(2, true);
            BtnCtl(3, true);
            BtnCtl(4, true);
            BtnCtl(5, true);
        }

        private void disableSchBtns()
        {
            BtnCtl(1, false);
            BtnCtl(2, false);
            BtnCtl(3, false);
            BtnCtl(4, false);
            BtnCtl(5, false);
        }

        public delegate void BtnCtlDelegate(int btnIdx, bool enable);
        /// <summary>
        /// When called from a worker thread, this re-posts itself to the UI thread with BeginInvoke
        /// and returns at once, so the Enabled change happens later. An index outside 1 to 5
        /// changes nothing.
        /// </summary>
        public void BtnCtl(int btnIdx, bool enable)
        {
            try
            {
                if (btnIdx == 1)
                {
                    if (buttonSchByItemId.InvokeRequired)
                    {
                        BtnCtlDelegate d = new BtnCtlDelegate(BtnCtl);
                        this.BeginInvoke(d, new object[] { btnIdx, enable });
                    }
                    else
                    {
                        buttonSchByItemId.Enabled = enable;
                    }
                }
                else if (btnIdx == 2)
                {
                    if (buttonSchByBrdgId.InvokeRequired)
                    {
                        BtnCtlDelegate d = new BtnCtlDelegate(BtnCtl);
                        this.BeginInvoke(d, new object[] { btnIdx, enable });
                    }
                    else
                    {
                        buttonSchByBrdgId.Enabled = enable;
                    }
                }
                else if (btnIdx == 3)
                {
                    if (buttonSchByKW.InvokeRequired)
                    {
                        BtnCtlDelegate d = new BtnCtlDelegate(BtnCtl);
                        this.BeginInvoke(d, new object[] { btnIdx, enable });
                    }
                    else
                    {
                        buttonSchByKW.Enabled = enable;
                    }
                }
                else if (btnIdx == 4)
                {
                    if (buttonSchByCms.InvokeRequired)
                    {
                        BtnCtlDelegate d = new BtnCtlDelegate(BtnCtl);
                        this.BeginInvoke(d, new object[] { btnIdx, enable });
                    }
                    else
                    {
                        buttonSchByCms.Enabled = enable;
                    }
                }
                else if (btnIdx == 5)
                {
                    if (buttonCpPromotLnk.InvokeRequired)
                    {
                        BtnCtlDelegate d = new BtnCtlDelegate(BtnCtl);
                        this.BeginInvoke(d, new object[] { btnIdx, enable });
                    }
                    else
                    {
                        buttonCpPromotLnk.Enabled = enable;
                    }
                }
            }
            catch (Exception ex)
            {
                message("[BtnCtl]出错：" + ex.ToString());
            }
        }

        private string getItemId(string url)
        {
            try
            {
                // Both the &amp; and the &nbsp; entities are turned into a plain "&" before
                // searching, so HTML-escaped links split at the right places.
                string cleanUrl = url.Replace("&amp;", "&").Replace("&nbsp;", "&");
                // "?id=" is tried before "&id=". For example, "a.htm?x=1&amp;id=123&y=2" becomes
                // "a.htm?x=1&id=123&y=2"; the "&id=" match plus 4 points at "123", the next "&"
                // ends it, and "123" is returned.
                int i1 = cleanUrl.IndexOf("?id=");
                if (i1 == -1)
                    i1 = cleanUrl.IndexOf("&id=");
                // With no id parameter, the cleaned URL itself is returned rather than an empty
                // string, so callers cannot tell "not found" from a URL that equals its own id.
                if (i1 == -1) return cleanUrl;
                i1 = i1 + 4;
                int i2 = cleanUrl.IndexOf("&", i1);
                if (i2 == -1) i2 = cleanUrl.Length;
                return cleanUrl.Substring(i1, i2 - i1);
            }
            catch (Exception ex)
            {
                message("[getItemId]出错：" + ex.ToString());
                return "";
            }
        }

        /// <summary>
        /// Same extraction for the item_id parameter; 9 is the length of "?item_id=", and no entity
        /// decoding happens here. A URL without the parameter is returned unchanged.
        /// </summary>
        private string getJuItemId(string url)
        {
            try
            {
                int i1 = url.IndexOf("?item_id=");
                if (i1 == -1)
                    i1 = url.IndexOf("&item_id=");
                if (i1 == -1) return url;
                i1 = i1 + 9;
                int i2 = url.IndexOf("&", i1);
                if (i2 == -1) i2 = url.Length;
                return url.Substring(i1, i2 - i1);
            }
            catch (Exception ex)
            {
                message("[getItemId]出错：" + ex.ToString());
                return "";
            }
        }

        /// <summary>
        /// Same extraction for user_number_id; 16 is the length of "?user_number_id=". A URL
        /// without the parameter is returned unchanged.
        /// </summary>
        private string getShopId(string url)
        {
            try
            {
                int i1 = url.IndexOf("?user_number_id=");
                if (i1 == -1)
                    i1 = url.IndexOf("&user_number_id=");
                if (i1 == -1) return url;
                i1 = i1 + 16;
                int i2 = url.IndexOf("&", i1);
                if (i2 == -1) i2 = url.Length;
                return url.Substring(i1, i2 - i1);
            }
            catch (Exception ex)
            {
                message("[getShopId]出错：" + ex.ToString());
                return "";
            }
        }

        private void buttonLoginAlimama_Click(object sender, EventArgs e)
        {
            try
            {
                // A still-valid cookie means nothing to do. Otherwise the loginded flag is cleared
                // before the login form opens.
                if (AlimamaSvc.checkAlimamaLogin(aliCookie))
                {
                    message("已经登录阿里妈妈！");
                    return;
                }
                loginded = false;
                openLoginForm();
            }
            catch (Exception ex)
            {
                message("[buttonLoginAlimama_Click]出错：" + ex.ToString());
            }
        }

        /// <summary>
        /// Lazily creates the old-database service. If that store reports itself as moved, this
        /// returns true; otherwise it starts dbMove on a new thread and returns false at once,
        /// while the migration is still running.
        /// </summary>
        public bool checkMove()
        {
            if (oldDbsvc == null)
            {
                oldDbsvc = new DBAccessSvcAliBrdg();
            }
            if (oldDbsvc.isMoved(out errMsg))
            {
                return true;
            }
            else
            {
                Thread T2 = new Thread(dbMove);
                T2.Start();
                return false;
            }
        }

        /// <summary>
        /// Doubles single quotes so the value can sit inside a quoted SQL literal, e.g. a'b becomes
        /// a''b; null becomes an empty string.
        /// </summary>
        private string escapeSql(string value)
        {
            if (value == null) return "";
            return value.Replace("'", "''");
        }

        /// <summary>
        /// Copies every event's items and info rows from the old store into the new one and flags
        /// each copied event with movflg=1 in the old store. Rows rejected by the SQLite unique
        /// constraints are treated as already copied, so a rerun after an interrupted migration can
        /// continue. Afterwards the old tables are emptied and the old file is compacted.
        /// </summary>
        public void dbMove()
        {
            string sql = "";

            // One transaction on the new connection batches the inserts; it is committed and
            // reopened every 100 events.
            DbTransaction trans = dbSvcAliBrdg.conn.BeginTransaction();

            //先移动鹊桥物品，主要是利用事务提升移动速度
            ArrayList eventIdList = oldDbsvc.selectEventId();

            for (int i = 0; i < eventIdList.Count; i++)
            {
                bool isInsert = false;
                string eventId = (string)eventIdList[i];
                ArrayList items = oldDbsvc.selectBridgeItemsByEventId(eventId, "", out errMsg);
                foreach (AliBridgeItem item in items)
                {
                    isInsert = dbSvcAliBrdg.insertBridgeItem(item, out errMsg);
                    if (!isInsert)
                    {
                        // Duplicates are recognised only by matching SQLite's error text for the
                        // eventId and itemId unique index, so any change in that text turns
                        // duplicates into hard failures.
                        if (!errMsg.Contains("UNIQUE constraint failed: bridgeitem.eventId, bridgeitem.itemId"))
                        {
                            message("数据移植出错！" + errMsg);
                            // On a real error, the inserts made so far are committed, not rolled
                            // back, and the migration stops with the old rows still in place.
                            trans.Commit();
                            return;
                        }
                    }
                }
                // The flag is written only after every item of the event has been inserted or
                // found already present.
                sql = "update bridgeitem set movflg=1 where eventId='" + escapeSql(eventId) + "'";
                oldDbsvc.updateBySql(sql, out errMsg);

                ArrayList infos = oldDbsvc.selectBridgeInfoByEventId(eventId, out errMsg);
                foreach (AliBridgeInfo info in infos)
                {
                    isInsert = dbSvcAliBrdg.insertBridgeInfo(info, out errMsg);//这个数据我也一并移到新库中
                    if (!isInsert)
                    {
                        if (!errMsg.Contains("UNIQUE constraint failed: bridgeinfo.eventId"))
                        {
                            message("数据移植出错！" + errMsg);
                            trans.Commit();
                            return;
                        }
                    }
                }
                sql = "update bridgeinfo set movflg=1 where eventId='" + escapeSql(eventId) + "'";
                oldDbsvc.updateBySql(sql, out errMsg);

                // Commits after the 100th, 200th and later events; at i = 99 the progress reads
                // "100/N".
                if (i % 100 == 99)
                {
                    message("正在转移【" + (i + 1) + "/" + eventIdList.Count + "】个。");
                    trans.Commit();
                    trans = dbSvcAliBrdg.conn.BeginTransaction();
                }
            }
            // The final commit runs only while the transaction is still attached to a connection.
            if (trans.Connection != null)
            {
                trans.Commit();
            }

            //再移动那些没有移完的鹊桥活动
            trans = dbSvcAliBrdg.conn.BeginTransaction();
            // Second pass: info rows that the first pass never flagged, whether movflg is another
            // value or NULL, are copied in their own transaction.
            string selectSql = "select * from bridgeinfo where movflg<>1 or movflg is null;";
            ArrayList lefInfos = oldDbsvc.selectBridgeInfos(selectSql, out errMsg);
            foreach (AliBridgeInfo info in lefInfos)
            {
                if (!dbSvcAliBrdg.insertBridgeInfo(info, out errMsg) && !errMsg.Contains("UNIQUE constraint failed: bridgeinfo.eventId"))//这个数据我也一并移到新库中
                {
                    message("数据移植出错！" + errMsg);
                    trans.Commit();
                    return;
                }
                sql = "update bridgeinfo set movflg=1 where eventId='" + escapeSql(info.eventId) + "'";
                oldDbsvc.updateBySql(sql, out errMsg);
            }
            //清空旧的数据库
            trans.Commit();
            // bridgeitem is emptied first, and bridgeinfo is emptied only if that delete
            // succeeded; compaction runs either way.
            string deleteSql = "delete from bridgeitem;";
            bool deleted = oldDbsvc.updateBySql(deleteSql, out errMsg);
            if (deleted)
            {
                deleteSql = "delete from bridgeinfo;";
                oldDbsvc.updateBySql(deleteSql, out errMsg);
            }
            oldDbsvc.Compact();

            message("数据移植完成，重启程序！");
            // Shown from the worker thread; the text asks the user to restart the program once
            // migration is done.
            MessageBox.Show("数据移植完成，重启软件！");
        }

        /// <summary>
        /// Checks the pid setting, locks the collect and compact buttons, and shows the waiting
        /// picture before anything else.
        /// </summary>
        private void buttonStt_Click(object sender, EventArgs e)
        {
            try
            {
                if (!checkCmAliPid())
                {
                    return;
                }

                buttonStt.Enabled = false;
                buttonStt.Text = "正在采集";
                buttonDlByBrdgID.Enabled = false;
                buttonCompressDb.Enabled = false;
                pictureBoxWaiting.Visible = true;

                // While a migration is running this returns with the buttons still disabled and
                // the waiting picture still shown.
                if (!checkMove())
                {
                    MessageBox.Show("原数据库类型无法满足变态的鹊桥数据，数据库正在移植，不要关闭程序，以免无法打开！");
                    return;
                }

                try
                {
                    // The minimum commission comes from the text box; text that float.Parse
                    // rejects resets both the box and lowestCmsRate to 30.
                    lowestCmsRate = float.Parse(textBoxLowestCms.Text.Trim());
                }
                catch
                {
                    textBoxLowestCms.Text = "30";
                    lowestCmsRate = 30;
                }

                // Collection runs on a separate thread so the UI stays responsive; that thread
                // reads lowestCmsRate, which is set just above.
                Thread T = new Thread(collectBridge);
                T.Start();
            }
            catch (Exception ex)
            {
                message("[buttonStt_Click]出错：" + ex.ToString());
            }

        }

        /// <summary>
        /// Full collection: it prunes expired events, checks login, pages through the event list
        /// keeping only events unknown to the local store, then fetches, filters and stores each
        /// new event's items and JSON before its info row. All writes go through a transaction that
        /// is committed in batches.
        /// </summary>
        private void collectBridge()
        {
            DbTransaction trans = null;
            try
            {
                message("开始删除失效的鹊桥！");
                int delCnt = delDisableBrdgData();
                message("删除失效的鹊桥成功！共删除【" + delCnt + "】个过期鹊桥");
                // Compaction runs only when some expired events were actually deleted.
                if (delCnt != 0)
                {
                    optDB();
                }


                message("正在采集【鹊桥活动】");
                message("检查阿里妈妈登录！");
                if (!AlimamaSvc.checkAlimamaLogin(aliCookie))
                {
                    enableCollectBtn();
                    message("没有登录阿里妈妈！");
                    loginded = false;
                    openLoginForm();
                    return;
                }

                ArrayList newBridgeList = new ArrayList();
                int i = 1;
                bool next = true;
                // The service sets next through its out parameter; paging continues with page i+1
                // while it stays true.
                while (next)
                {
                    message("正在采集【鹊桥活动】第【" + i + "】页！");
                    //采集到指定页面的活动列表
                    ArrayList aliInfos = null;
                    // After a failure, one retry follows a 1.5 s pause; a second failure
                    // propagates to the outer catch and ends the run.
                    try
                    {
                        aliInfos = common.AlimamaSvc.getAliBridgeInfosByPageNo(i, out next, aliCookie);
                    }
                    catch
                    {
                        message("累了，休息一会再采集");
                        System.Threading.Thread.Sleep(1500);
                        aliInfos = common.AlimamaSvc.getAliBridgeInfosByPageNo(i, out next, aliCookie);
                    }

                    foreach (AliBridgeInfo brdgInfo in aliInfos)
                    {
                        ArrayList localCheck = dbSvcAliBrdg.selectBridgeInfoByEventId(brdgInfo.eventId, out errMsg);
                        // An event already present in the local info table is skipped, so only
                        // unseen events are collected.
                        if (localCheck.Count == 0)
                        {
                            newBridgeList.Add(brdgInfo);
                        }
                    }
                    i++;

                    System.Threading.Thread.Sleep(300);
                }
                message("采集【鹊桥活动】完成，【" + newBridgeList.Count + "】个新鹊桥！");
                //接下来采集鹊桥产品
                trans = dbSvcAliBrdg.conn.BeginTransaction();
                bool success = false;

                message("开始采集【鹊桥产品】！");

                for (int i1 = 0; i1 < newBridgeList.Count; i1++)
                {
                    AliBridgeInfo brdgInfo = (AliBridgeInfo)newBridgeList[i1];
                    message("正在采集【" + (i1 + 1) + "/" + newBridgeList.Count + "】个【鹊桥产品】，鹊桥编号【" + brdgInfo.eventId + "】！");
                    // Clears any rows, URL rows and JSON file still holding this eventId before
                    // its items are inserted again.
                    deleteDataByEventId(brdgInfo.eventId);
                    try
                    {
                        int tryCnt = 0;
                        bool logined = false;
                        // Checks login up to five times. After each of the first four failures it
                        // opens the login form and waits 20 s, so about 80 s of waiting in total,
                        // before giving up.
                        while (!(logined = AlimamaSvc.checkAlimamaLogin(aliCookie)))
                        {
                            if (tryCnt > 3)
                            {
                                break;
                            }
                            message("没有登录阿里妈妈！");
                            loginded = false;
                            openLoginForm();
                            Thread.Sleep(20000);
                            tryCnt++;
                        }
                        if (!logined)
                        {
                            // Events stored before the login failure are kept by committing, not
                            // rolling back.
                            trans.Commit();
                            enableCollectBtn();
                            message("登录阿里妈妈失败，退出采集！");
                            loginded = false;
                            openLoginForm();
                            return;
                        }

                        string json = "";
                        ArrayList items = null;
                        try
                        {
                            items = common.AlimamaSvc.getAliBridgeItems(brdgInfo.eventId, alimamaBrdgPid, aliCookie, out json);
                        }
                        catch
                        {
                            message("累了，休息一会再采集");
                            System.Threading.Thread.Sleep(1500);
                            items = common.AlimamaSvc.getAliBridgeItems(brdgInfo.eventId, alimamaBrdgPid, aliCookie, out json);
                        }

                        foreach (AliBridgeItem brdgItem in items)
                        {
                            // With the minimum at 30, an item at 25 is not stored, and one at
                            // exactly 30 is.
                            if (brdgItem.commissionRate < lowestCmsRate)//如果过滤掉低佣金的产品则忽略该操作
                            {
                                ;
                            }
                            else
                            {
                                success = insertNewBrdgItem(brdgItem, brdgInfo);
                                if (!success)
                                {
                                    message("数据插入鹊桥产品失败！" + errMsg);
                                    trans.Commit();
                                    enableCollectBtn();
                                    return;
                                }
                            }
                        }

                        // The JSON file and then the info row are written only after all items are
                        // stored. An event whose collection broke off therefore has no info row
                        // and counts as new on the next run.
                        success = BridgeFileUtil.writeBridge(brdgInfo.eventId, json);
                        if (!success)
                        {
                            message("保存鹊桥数据失败！");
                            trans.Commit();
                            enableCollectBtn();
                            return;
                        }
                        success = dbSvcAliBrdg.insertBridgeInfo(brdgInfo, out errMsg);
                        if (!success)
                        {
                            message("数据插入鹊桥活动失败！" + errMsg);
                            trans.Commit();
                            enableCollectBtn();
                            return;
                        }
                        //我暂时把事务的提交设定为每100条记录提交一次
                        if (i1 % 100 == 1 && i1 != 1)
                        {
                            trans.Commit();
                            trans = dbSvcAliBrdg.conn.BeginTransaction();
                        }
                        System.Threading.Thread.Sleep(300);
                    }
                    catch (Exception e)
                    {
                        // Network errors are recognised by searching the exception text. i1-- with
                        // continue retries the same event without limit, and the
                        // deleteDataByEventId at the top of the loop first removes that event's
                        // partial rows.
                        if (e.ToString().Contains("System.Net.WebException"))
                        {
                            i1--;
                            message("鹊桥编号【" + brdgInfo.eventId + "】采集出错，重新采集！");
                            Thread.Sleep(800);
                            continue;
                        }
                        else
                        {
                            throw e;
                        }

                    }
                    Thread.Sleep(10);
                }
                // Commits whatever remains since the last batch boundary.
                if (trans.Connection != null)
                {
                    trans.Commit();
                }

                message("采集【鹊桥产品】完成！");
                optDB();
                enableCollectBtn();
            }
            catch (Exception ex)
            {
                // After an unexpected error the rows collected so far are committed, not rolled
                // back, and the buttons are restored.
                message("[collectBridge]采集出错！" + ex.ToString());
                if (trans != null && trans.Connection != null)
                {
                    trans.Commit();
                }
                enableCollectBtn();
            }
        }

        /// <summary>
        /// Compacts both databases while the search buttons are disabled. It has no try block, so
        /// failures surface in the caller's catch.
        /// </summary>
        private void optDB()
        {
            message("开始优化数据库！");
            disableSchBtns();
            dbSvcAliBrdg.Compact();//对 sqlite 数据库的压缩
            dbSvcItemUrl.Compact();
            enableSchBtns();
            message("优化数据库成功！");
        }

        /// <summary>
        /// Removes events whose endTime lies more than 15 days in the past. endTime is compared
        /// unquoted against the yyyyMMdd cutoff, so the comparison works as numbers. It returns the
        /// number of events removed, or 0.
        /// </summary>
        public int delDisableBrdgData()
        {
            try
            {
                DateTime dt = DateTime.Now;
                dt = dt.AddDays(-15); //把过期日期设为15天
                string deadLine = dt.ToString("yyyyMMdd");

                string selectSql = "select * from bridgeinfo where endTime<" + deadLine;
                ArrayList localCheck = dbSvcAliBrdg.selectBridgeInfos(selectSql, out errMsg);
                if (localCheck.Count == 0) return 0;
                string eventIds = "";
                foreach (AliBridgeInfo brdgInfo in localCheck)
                {
                    //先把 json 文件删除
                    BridgeFileUtil.deleteBridgeFile(brdgInfo.eventId);

                    // Builds a quoted, comma-separated IN list, e.g. 'e1', 'e2', with each id
                    // escaped.
                    if (eventIds.Equals(""))
                    {
                        eventIds = "'" + escapeSql(brdgInfo.eventId) + "'";
                    }
                    else
                    {
                        eventIds = eventIds + ", '" + escapeSql(brdgInfo.eventId) + "'";
                    }
                }

                string deleteSql = "delete from bridgeitemurl where eventId in (" + eventIds + ")";
                // URL rows, then item rows, then info rows are deleted, each step only if the
                // previous one succeeded. If the URL or item delete fails, 0 is returned even
                // though files were already removed.
                bool deleted = dbSvcItemUrl.updateBySql(deleteSql, out errMsg);
                if (deleted)
                {
                    deleteSql = "delete from bridgeitem where eventId in (" + eventIds + ")";
                    deleted = dbSvcAliBrdg.updateBySql(deleteSql, out errMsg);
                    if (deleted)
                    {
                        deleteSql = "delete from bridgeinfo where eventId in (" + eventIds + ")";
                        dbSvcAliBrdg.updateBySql(deleteSql, out errMsg);
                        return localCheck.Count;
                    }
                }
            }
            catch (Exception ex)
            {
                message("[delDisableBrdgData]出错：" + ex.ToString());
            }
            return 0;
        }

        /// <summary>
        /// Restores all three collect-related buttons with their default captions and hides the
        /// waiting picture.
        /// </summary>
        private void enableCollectBtn()
        {
            EnableCltBtn(1, true);
            EnableCltBtn(2, true);
            EnableCltBtn(3, true);
        }

        public delegate void EnableCltBtnDelegate(int type, bool enable);

        /// <summary>
        /// Uses the same BeginInvoke self-repost as BtnCtl. Each branch also resets the button
        /// caption and hides the waiting picture; a type outside 1 to 3 changes nothing.
        /// </summary>
        public void EnableCltBtn(int type, bool enable)
        {
            try
            {
                if (type == 1)
                {
                    if (buttonStt.InvokeRequired)
                    {
                        EnableCltBtnDelegate d = new EnableCltBtnDelegate(EnableCltBtn);
                        this.BeginInvoke(d, new object[] { type, enable });
                    }
                    else
                    {
                        buttonStt.Enabled = enable;
                        buttonStt.Text = "智能采集";
                        HideWaitingPic();
                    }
                }
                else if (type == 2)
                {
                    if (buttonDlByBrdgID.InvokeRequired)
                    {
                        EnableCltBtnDelegate d = new EnableCltBtnDelegate(EnableCltBtn);
                        this.BeginInvoke(d, new object[] { type, enable });
                    }
                    else
                    {
                        buttonDlByBrdgID.Enabled = enable;
                        buttonDlByBrdgID.Text = "开始采集";
                        HideWaitingPic();
                    }
                }
                else if (type == 3)
                {
                    if (buttonCompressDb.InvokeRequired)
                    {
                        EnableCltBtnDelegate d = new EnableCltBtnDelegate(EnableCltBtn);
                        this.BeginInvoke(d, new object[] { type, enable });
                    }
                    else
                    {
                        buttonCompressDb.Enabled = enable;
                        buttonCompressDb.Text = "优化数据库";
                        HideWaitingPic();
                    }
                }
            }
            catch (Exception ex)
            {
                message("[EnableCltBtn]出错：" + ex.ToString());
            }
        }

        public delegate void HideWaitingPicDelegate();
        /// <summary>
        /// Re-posts itself to the UI thread when needed; the hide itself happens only on the UI
        /// thread.
        /// </summary>
        public void HideWaitingPic()
        {
            try
            {
                if (pictureBoxWaiting.InvokeRequired)
                {
                    HideWaitingPicDelegate d = new HideWaitingPicDelegate(HideWaitingPic);
                    this.BeginInvoke(d, new object[] { });
                }
                else
                {
                    pictureBoxWaiting.Visible = false;
                }
            }
            catch (Exception ex)
            {
                message("[HideWaitingPic]出错：" + ex.ToString());
            }
        }

        private void buttonDlByBrdgID_Click(object sender, EventArgs e)
        {
            try
            {
                if (!checkCmAliPid())
                {
                    return;
                }

                // A blank or whitespace-only event id stops the run before any button is disabled.
                if (textBoxManulBrdgId.Text.Trim().Equals(""))
                {
                    message("别忘了填鹊桥ID！");
                    return;
                }

                buttonDlByBrdgID.Enabled = false;
                buttonDlByBrdgID.Text = "开始采集";
                buttonStt.Enabled = false;
                buttonCompressDb.Enabled = false;
                pictureBoxWaiting.Visible = true;

                Thread T = new Thread(collectSingle);
                T.Start();
            }
            catch (Exception ex)
            {
                message("[buttonDlByBrdgID_Click]出错：" + ex.ToString());
            }
        }

        /// <summary>
        /// Collects one event by id. It reads the id text box on the worker thread, and replaces
        /// existing data only when the force checkbox is ticked. Unlike collectBridge it applies no
        /// commission filter and rolls back on every failure.
        /// </summary>
        private void collectSingle()
        {
            DbTransaction trans = null;
            try
            {
                string eventId = textBoxManulBrdgId.Text.Trim();
                ArrayList localCheck = dbSvcAliBrdg.selectBridgeInfoByEventId(eventId, out errMsg);
                if (localCheck.Count != 0 && !checkBoxFcMnDl.Checked)
                {
                    message("鹊桥【" + eventId + "】已经存在，如果需要更新请选择强制更新！");
                    enableCollectBtn();
                    return;
                }

                // The transaction opens before the old rows are deleted, so the rollbacks below
                // also cover deletes made through this connection.
                trans = dbSvcAliBrdg.conn.BeginTransaction();
                if (localCheck.Count != 0)
                {
                    deleteDataByEventId(eventId);
                }


                message("检查阿里妈妈登录！");
                if (!AlimamaSvc.checkAlimamaLogin(aliCookie))
                {
                    trans.Rollback();
                    enableCollectBtn();
                    message("没有登录阿里妈妈！");
                    loginded = false;
                    openLoginForm();
                    return;
                }
                //进行鹊桥采集
                bool success = false;
                // The detail lookup returns a list; an empty list means the event does not exist,
                // and otherwise only the first entry is used.
                ArrayList brdgInfos = AlimamaSvc.getAliBridgeInfoDetail(eventId, aliCookie);
                if (brdgInfos.Count == 0)
                {
                    trans.Rollback();
                    message("鹊桥【" + eventId + "】不存在！");
                    enableCollectBtn();
                    return;
                }
                AliBridgeInfo brdgInfo = (AliBridgeInfo)brdgInfos[0];
                string json = "";
                ArrayList brdgItems = common.AlimamaSvc.getAliBridgeItems(brdgInfo.eventId, alimamaBrdgPid, aliCookie, out json);
                foreach (AliBridgeItem brdgItem in brdgItems)
                {
                    success = insertNewBrdgItem(brdgItem, brdgInfo);
                    if (!success)
                    {
                        trans.Rollback();
                        message("数据插入鹊桥产品失败！");
                        enableCollectBtn();
                        return;
                    }
                }

                // Same order as in collectBridge: items first, then the JSON file, then the info
                // row, and the whole event is committed at the end.
                success = BridgeFileUtil.writeBridge(brdgInfo.eventId, json);
                if (!success)
                {
                    trans.Rollback();
                    message("保存鹊桥数据失败！");
                    enableCollectBtn();
                    return;
                }
                success = dbSvcAliBrdg.insertBridgeInfo(brdgInfo, out errMsg);
                if (!success)
                {
                    trans.Rollback();
                    message("数据插入鹊桥活动失败！");
                    enableCollectBtn();
                    return;
                }
                trans.Commit();

                message("鹊桥【" + eventId + "】采集完成！");
                enableCollectBtn();
            }
            catch (Exception ex)
            {
                message("[collectSingle]采集出错！" + ex.ToString());
                if (trans != null && trans.Connection != null)
                {
                    trans.Rollback();
                }
                enableCollectBtn();
            }
        }

        /// <summary>
        /// Deletes the event's info rows, item rows, URL rows and JSON file in that order. The
        /// single try means that an exception in one step skips all later steps.
        /// </summary>
        private void deleteDataByEventId(string eventId)
        {
            try
            {
                string deleteSql = "delete from bridgeinfo where eventId='" + escapeSql(eventId) + "'";
                dbSvcAliBrdg.updateBySql(deleteSql, out errMsg);
                deleteSql = "delete from bridgeitem where eventId='" + escapeSql(eventId) + "'";
                dbSvcAliBrdg.updateBySql(deleteSql, out errMsg);
                deleteSql = "delete from bridgeitemurl where eventId='" + escapeSql(eventId) + "'";
                dbSvcItemUrl.updateBySql(deleteSql, out errMsg);
                BridgeFileUtil.deleteBridgeFile(eventId);
            }
            catch (Exception ex)
            {
                message("[deleteDataByEventId]出错：" + ex.ToString());
            }
        }

        private bool insertNewBrdgItem(AliBridgeItem brdgItem, AliBridgeInfo brdgInfo)
        {
            try
            {
                // Both percentages scale the commission: a rate of 40 with a share rate of 50
                // gives 40 × 50 / 100 = 20.
                brdgItem.actCmsRate = brdgItem.commissionRate * brdgInfo.shareRate / 100;//计算实际的佣金比例
                // Earnings are the effective rate as a percentage of discountPrice, e.g. 20 × 100
                // / 100 = 20 for a price of 100. startTime is then copied from the event.
                brdgItem.actEarn = brdgItem.actCmsRate * brdgItem.discountPrice / 100;//计算实际的赚钱佣金值
                brdgItem.startTime = brdgInfo.startTime;
                return dbSvcAliBrdg.insertBridgeItem(brdgItem, out errMsg);
            }
            catch (Exception ex)
            {
                message("[insertNewBrdgItem]出错：" + ex.ToString());
            }
            return false;
        }

        /// <summary>
        /// Locks all three collect buttons and runs compactDb on its own thread.
        /// </summary>
        private void buttonCompressDb_Click(object sender, EventArgs e)
        {
            try
            {
                buttonStt.Enabled = false;
                buttonDlByBrdgID.Enabled = false;
                buttonCompressDb.Enabled = false;

                buttonCompressDb.Text = "正在优化";
                pictureBoxWaiting.Visible = true;
                Thread T = new Thread(compactDb);
                T.Start();
            }
            catch (Exception ex)
            {
                message("[buttonCompressDb_Click]出错：" + ex.ToString());
            }
        }

        /// <summary>
        /// Compacts both databases and then restores the collect buttons; if compaction throws,
        /// only the error is logged and the buttons stay disabled.
        /// </summary>
        private void compactDb()
        {
            try
            {
                message("开始优化数据库！");
                disableSchBtns();
                dbSvcAliBrdg.Compact();//对 sqlite 数据库的压缩
                dbSvcItemUrl.Compact();
                enableSchBtns();
                message("优化数据库成功！");
                enableCollectBtn();
            }
            catch (Exception ex)
            {
                message("[compactDb]出错：" + ex.ToString());
            }
        }

        /// <summary>
        /// Math.Round with two digits rounds midpoints to even, e.g. 0.125 becomes 0.12.
        /// </summary>
        private double checkDouble(double old)
        {
            return Math.Round(old, 2);
        }

        private void buttonUpdAliOder_Click(object sender, EventArgs e)
        {
            try
            {
                // The pickers are turned into date-only strings, so the check below compares days
                // and ignores the time of day; equal start and end dates are allowed.
                sttDate = dateTimePickerDlStt.Value.ToString("yyyy-MM-dd");
                endDate = dateTimePickerDlEnd.Value.ToString("yyyy-MM-dd");
                if (DateTime.Parse(sttDate) > DateTime.Parse(endDate))
                {
                    message("结束时间不能小于开始时间！");
                    return;
                }
                buttonUpdAliOder.Text = "正在下载";
                DisableBtn();
                // syncDataByDays reads sttDate and endDate, so both fields must be set before the
                // thread starts.
                Thread T = new Thread(syncDataByDays);
                T.Start();
                message("启动更新阿里妈妈订单线程。。。");
            }
            catch (Exception ex)
            {
                message("[buttonUpdAliOder_Click]出错啦" + ex.ToString());
            }
        }

        /// <summary>
        /// Runs synchronously on the UI thread after confirmation: it deletes every row in aliorder
        /// and then compacts that database.
        /// </summary>
        private void buttonClrAliOdrDb_Click(object sender, EventArgs e)
        {
            DialogResult result = MessageBox.Show("清空已经下载的所有订单吗？", "清空订单数据库提醒"
                                                , MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
            if (result == DialogResult.Cancel)
            {
                return;
            }
            DisableBtn();
            string deleteSql = "delete from aliorder;";
            dbSvcAliOdr.updateBySql(deleteSql, out errMsg);
            message("清空订单数据库完成。");
            message("开始优化数据库！");
            dbSvcAliOdr.Compact();
            message("优化数据库成功！");
            EnableBtn();
        }

        private void syncDataByDays()
        {
            try
            {
                message("开始下载阿里妈妈订单。");
                ArrayList orders = downloadAlimama(sttDate, endDate);
                // A null result from downloadAlimama ends the run without an update step; the
                // buttons are still restored.
                if (orders == null)
                {
                    EnableBtn();
                    return;
                }
                message("下载阿里妈妈订单成功！共【" + orders.Count + "】条数据。");
                message("开始更新阿里妈妈订单。");
                int cnt = syncData(orders, alimamaAccount);
                message("更新阿里妈妈订单成功！更新【" + cnt + "】条数据。");
                EnableBtn();
            }
            catch (Exception ex)
            {
                message("[syncDataByDays]" + ex.ToString());
                EnableBtn();
            }
        }

        public delegate void DisableAliBtnDelegate();
        /// <summary>
        /// Marshals through this.InvokeRequired, then disables the seven order-related buttons.
        /// </summary>
        public void DisableBtn()
        {
            try
            {
                if (this.InvokeRequired)
                {
                    DisableAliBtnDelegate d = new DisableAliBtnDelegate(DisableBtn);
                    this.BeginInvoke(d, new object[] { });
                }
                else
                {
                    buttonDlOnlineOdr.Enabled = false;
                    buttonSchAliOdr.Enabled = false;
                    buttonBatch.Enabled = false;
                    buttonUpdAliOder.Enabled = false;
                    buttonLoadOrders.Enabled = false;
                    buttonClrOdrSchCond.Enabled = false;
                    buttonClrAliOdrDb.Enabled = false;
                }
            }
            catch (Exception ex)
            {
                message("[DisableBtn]出错啦" + ex.ToString());
            }
        }

        public delegate void EnableAliBtnDelegate();
        /// <summary>
        /// Re-enables the same seven buttons and also restores the download button's caption; the
        /// InvokeRequired check on one button works because all of them live on the form's UI
        /// thread.
        /// </summary>
        public void EnableBtn()
        {
            try
            {
                if (buttonUpdAliOder.InvokeRequired)
                {
                    EnableAliBtnDelegate d = new EnableAliBtnDelegate(EnableBtn);
                    this.BeginInvoke(d, new object[] { });
                }
                else
                {
                    buttonDlOnlineOdr.Enabled = true;
                    buttonSchAliOdr.Enabled = true;
                    buttonBatch.Enabled = true;
                    buttonUpdAliOder.Enabled = true;
                    buttonUpdAliOder.Text = "下载订单";
                    buttonLoadOrders.Enabled = true;
                    buttonClrOdrSchCond.Enabled = true;
                    buttonClrAliOdrDb.Enabled = true;
                }
            }
            catch (Exception ex)
            {
                message("[EnableBtn]出错啦" + ex.ToString());
            }
        }
    }
}
