using System;
using System.Collections;
using System.Globalization;
using System.Windows.Forms;
using common;

namespace 鹊桥采集
{
    public partial class AliBridgeSmpForm : Form
    {
        /// <summary>
        /// payStatus codes (ExcelUtil.getOrderSts) of the comboBoxOrderSts items; 0 all, 1 valid (not 失效).
        /// </summary>
        private static readonly string[] ORDER_STS = { "", "", "11", "12", "14", "3", "13" };

        private void buttonSchByItemId_Click(object sender, EventArgs e)
        {
            showBrdgItems(dbSvcAliBrdg.selectBridgeItemsByItemId(getItemId(textBoxSchBrdg.Text.Trim()), " order by actCmsRate desc", out errMsg));
        }

        private void buttonSchByBrdgId_Click(object sender, EventArgs e)
        {
            showBrdgItems(dbSvcAliBrdg.selectBridgeItemsByEventId(textBoxSchBrdg.Text.Trim(), " order by actCmsRate desc", out errMsg));
        }

        private void buttonSchByKW_Click(object sender, EventArgs e)
        {
            showBrdgItems(removeDup(dbSvcAliBrdg.selectBridgeItemsByItemTitle(textBoxSchBrdg.Text.Trim(), " order by actCmsRate desc", out errMsg)));
        }

        private void buttonSchByCms_Click(object sender, EventArgs e)
        {
            float cms;
            if (!float.TryParse(textBoxLowestCms.Text.Trim(), out cms))
            {
                message("最低佣金要填数字！");
                return;
            }
            showBrdgItems(removeDup(dbSvcAliBrdg.selectBridgeItems("select * from bridgeitem where commissionRate>=" + cms.ToString(CultureInfo.InvariantCulture)
                + " order by actCmsRate desc", out errMsg)));
        }

        /// <summary>
        /// Fills dataGridViewBrdg with the items; share rate and end time come from each item's event.
        /// </summary>
        private void showBrdgItems(ArrayList items)
        {
            try
            {
                if (!"".Equals(errMsg))
                {
                    message("查询鹊桥产品出错！" + errMsg);
                    return;
                }
                dataGridViewBrdg.Rows.Clear();
                Hashtable infos = new Hashtable();
                foreach (AliBridgeItem item in items)
                {
                    if (!infos.ContainsKey(item.eventId))
                    {
                        ArrayList found = dbSvcAliBrdg.selectBridgeInfoByEventId(item.eventId, out errMsg);
                        infos.Add(item.eventId, found.Count == 0 ? null : found[0]);
                    }
                    AliBridgeInfo info = (AliBridgeInfo)infos[item.eventId];
                    int row = dataGridViewBrdg.Rows.Add(item.eventId, item.itemId, item.mall == 1 ? "天猫" : "淘宝", item.itemTitle, item.commissionRate,
                        info == null ? "" : info.shareRate + "", checkDouble(item.actCmsRate), item.discountPrice, checkDouble(item.actEarn), item.soldQuantity,
                        getTimeStr(item.startTime), info == null ? "" : getTimeStr(info.endTime));
                    dataGridViewBrdg.Rows[row].HeaderCell.Value = (row + 1) + "";
                }
                message("查询到【" + items.Count + "】个鹊桥产品。");
            }
            catch (Exception ex)
            {
                message("[showBrdgItems]出错：" + ex.ToString());
            }
        }

        private void buttonLoadOrders_Click(object sender, EventArgs e)
        {
            ShowAliOrder(dbSvcAliOdr.selectOrderBySql("select * from aliorder order by tbTradeCreateTime desc", out errMsg));
        }

        /// <summary>
        /// Orders created between the two search dates, of the status chosen in comboBoxOrderSts (third-party orders carry a leading 9).
        /// </summary>
        private void buttonSchAliOdr_Click(object sender, EventArgs e)
        {
            string sql = "select * from aliorder where tbTradeCreateTime>='" + dateTimePickerSchStt.Value.ToString("yyyy-MM-dd")
                + "' and tbTradeCreateTime<'" + dateTimePickerSchEnd.Value.AddDays(1).ToString("yyyy-MM-dd") + "'";
            int sts = comboBoxOrderSts.SelectedIndex;
            if (sts == 1)
            {
                sql += " and payStatus not in ('13','913')";
            }
            else if (sts > 1)
            {
                sql += " and payStatus in ('" + ORDER_STS[sts] + "','9" + ORDER_STS[sts] + "')";
            }
            ShowAliOrder(dbSvcAliOdr.selectOrderBySql(sql + " order by tbTradeCreateTime desc", out errMsg));
        }

        public void ShowAliOrder(ArrayList showList)
        {
            try
            {
                if (dataGridViewAliOdr.InvokeRequired)
                {
                    ShowAliOrderDelegate d = new ShowAliOrderDelegate(ShowAliOrder);
                    this.BeginInvoke(d, new object[] { showList });
                    return;
                }
                if (showList == null)
                {
                    message("查询订单出错！" + errMsg);
                    return;
                }
                dataGridViewAliOdr.Rows.Clear();
                foreach (AlimamaOrder order in showList)
                {
                    int sts = Array.IndexOf(ORDER_STS, order.payStatus, 2);
                    int row = dataGridViewAliOdr.Rows.Add(order.tbTradeCreateTime, order.auctionTitle, order.auctionId, order.taobaoTradeId,
                        sts < 0 ? order.payStatus : comboBoxOrderSts.Items[sts], order.totalAlipayFeeString, order.discountAndSubsidyToString,
                        order.feeString, order.promotPosition, order.alimamaAccount);
                    dataGridViewAliOdr.Rows[row].HeaderCell.Value = (row + 1) + "";
                }
                message("查询到【" + showList.Count + "】条订单。");
            }
            catch (Exception ex)
            {
                message("[ShowAliOrder]出错：" + ex.ToString());
            }
        }
    }
}
