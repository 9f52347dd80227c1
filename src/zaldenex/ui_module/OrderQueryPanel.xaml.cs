/*
 * Shows one trading day's historical orders for an account as a two-level tree table, with each
 * order as a parent row and its trades as child rows. doQuery clears the shared order map and
 * table model, loads the day's orders through the native query callback, and then loads the day's
 * trades. Each trade is attached to its order by looking up the order id in m_orderMap, so the
 * order query has to run before the trade query. After loading, rows are renumbered and the grid
 * is bound to the model's source. The code combo box is then refilled with "ALL" plus each
 * distinct contract code in sorted order, and its selection filters the table through the same
 * model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using VellaTro.utility;
using VellaTro.dll;
using System.Windows.Media;

namespace zaldenex.ui_module
{
    public partial class OrderQueryPanel : UserControl
    {
        // 交易账户ID.
        private string m_accId;

        // 委托记录表.
        private Dictionary<string, RowDataNode> m_orderMap = new Dictionary<string, RowDataNode>();
        // 表格数据.
        private TreeTableModel m_tableModel = new TreeTableModel();

        public OrderQueryPanel()
        {
            InitializeComponent();

            // The grid's DataContext is the model set here, but its rows come from ItemsSource,
            // which doQuery assigns after each load.
            OrderDataTree.DataContext = m_tableModel;
        }

        /// <summary>
        /// 初始化.
        /// 初始化账户成功后才可调用本功能.
        /// </summary>
        /// <param name="accId">交易账户ID.</param>
        public void Init(string accId)
        {
            // Only stores the id, which both history queries in doQuery receive; a query run
            // before Init passes null.
            m_accId = accId;
        }

        private void Export_Click(object sender, RoutedEventArgs e)
        {
            Helper.exportFile(OrderDataTree);
        }

        private void Expand_Click(object sender, RoutedEventArgs e)
        {
            // Both expand buttons go through the shared table model: this one passes true and
            // UnExpand_Click passes false.
            m_tableModel.Expand(true);
        }

        private void UnExpand_Click(object sender, RoutedEventArgs e)
        {
            m_tableModel.Expand(false);
        }

        #region 订单信息.

        private void doQuery(object sender, RoutedEventArgs e)
        {
            if (!dateSelectPicker.SelectedDate.HasValue)
            {
                // The method returns before anything is cleared, so the previous results stay on
                // screen when no date is chosen.
                Helper.showErrorMsg("请选择开始日期!");
                return;
            }

            // The lookup map is cleared together with the model; a stale map entry would let a new
            // trade attach to an order row that is no longer in the table.
            m_orderMap.Clear();
            m_tableModel.Clear();

            // The sorted set gathers each contract code once, in sorted order, for the combo box
            // filled at the end.
            SortedSet<string> tmpSet = new SortedSet<string>();
            // The chosen date is read back from the picker text and turned into an eight-digit
            // yyyyMMdd integer, the day value both native queries take.
            DateTime tmpBegin = DateTime.Parse(dateSelectPicker.Text);

            int day = int.Parse(tmpBegin.ToString("yyyyMMdd"));
            // Each order delivered by the callback becomes a root row. If an order id repeats,
            // every copy is still added to the table, but the map keeps only the first, so trades
            // attach to that first row.
            AlvofenDll.qryHistoryOrder(m_accId, day, (
                string accId, ref AlvofenDll.OrderData item, byte isFromQry
            ) =>
            {
                RowDataNode orderRoot = new RowDataNode(ref item);
                m_tableModel.Add(orderRoot);
                if (!m_orderMap.ContainsKey(orderRoot.id))
                {
                    m_orderMap.Add(orderRoot.id, orderRoot);
                }

                if (!tmpSet.Contains(item.code))
                {
                    tmpSet.Add(item.code);
                }
            });

            // This runs after the order query so the day's orders are already in m_orderMap. A
            // trade whose order id is not found is never added and does not appear in the table.
            AlvofenDll.qryHistoryTrade(m_accId, day, (
                string accId, ref AlvofenDll.TradeData item, byte isFromQry
            ) =>
            {
                // The trade row's parentId is its ordId as a string, which matches the id key the
                // order constructor builds from ordId.
                RowDataNode tradeChild = new RowDataNode(ref item);
                RowDataNode orderRoot = findOrder(tradeChild.parentId);
                if (orderRoot != null)
                {
                    m_tableModel.Add(tradeChild, orderRoot);
                }
            });

            // Renumbering happens once, after both queries have added their rows.
            m_tableModel.resetRowNo();

            OrderDataTree.ItemsSource = m_tableModel.Source;

            // Clearing the items drops the selection to -1. Setting index 0 at the end changes the
            // selection again, which raises CodeComboBox_SelectionChanged and resets the filter to
            // "ALL".
            codeComboBox.Items.Clear();
            codeComboBox.Items.Add("ALL");
            foreach(var item in tmpSet)
            {
                codeComboBox.Items.Add(item);
            }

            codeComboBox.SelectedIndex = 0;
        }

        /// <summary>
        /// 获取母节点.
        /// 没有的话返回null.
        /// </summary>
        private RowDataNode findOrder(string id)
        {
            // Returns null for an id the order query did not deliver, and the trade callback uses
            // that to drop the trade.
            if(m_orderMap.ContainsKey(id))
            {
                return m_orderMap[id];
            }

            return null;
        }

        private void OrderDataTree_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            DataGridRow drow = e.Row;
            // Order rows (ptSubject) get the helper's highlight brush and trade rows get white.
            // Both branches assign a brush, so a reused grid row never keeps the colour of an
            // earlier item.
            if ((e.Row.Item as OrderQueryPanel.RowDataNode).RowType == ((int)EntryType.ptSubject))
            {
                drow.Background = Helper.getExpandRowColor();
            }
            else
            {
                drow.Background = Brushes.White;
            }
        }
        #endregion

        /// <summary>
        /// 合约选择
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CodeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index 0 is "ALL" and accepts every row. Index -1, which occurs while doQuery clears
            // the items, matches neither branch and leaves the filter unchanged.
            if(codeComboBox.SelectedIndex==0)
            {
                m_tableModel.queryHandle(row => {
                    return true;
                });
            }
            else if (codeComboBox.SelectedIndex>0)
            {
                // Trade rows copy the code of their trade, so an order and its trades pass or fail
                // the same code comparison.
                string tmpName = codeComboBox.SelectedItem.ToString();
                m_tableModel.queryHandle(row => {
                    return (row as RowDataNode).code==tmpName;
                });
            }
        }

        #region 类定义.

        /// <summary>
        /// 表格的表示类.
        /// 树表
        /// </summary>
        public class RowDataNode : TreeTableRow
        {
            // 原始委托数据.
            private AlvofenDll.OrderData m_data;

            /// <summary>
            /// 按照所有的数据项创建一行委托.
            /// </summary>
            public RowDataNode(ref AlvofenDll.OrderData data)
            {
                // Order rows are the roots (ptSubject). Only this constructor fills srcId,
                // frozenCash, status, statusMsg and submitTime, and updateTime is set to 0 on
                // order rows.
                RowType = (int)EntryType.ptSubject;

                m_data = data;
                // This id, built from ordId, is the key that trade rows point back to through
                // parentId.
                id = data.ordId.ToString();
                srcId = data.srcId;
                exchName = AlvofenDll.getExchName(data.exchId);
                code = data.code;
                isBuy = data.isBuy;
                offset = data.offset;
                priceType = data.isLimit;
                price = data.price;
                originalVol = data.originalVol;
                tradedVol = data.tradedVol;
                frozenCash = data.frozenCash;
                status = data.status;
                statusMsg = data.statusMsg;
                submitTime = data.submitTime;
                updateTime = 0;
            }

            /// <summary>
            /// 按照成交记录创建新的一行.
            /// </summary>
            public RowDataNode(ref AlvofenDll.TradeData item)
            {
                // Trade rows are children (ptItem). Their isBuy and offset are -1 rather than a
                // direction or offset, and fields set only by the order constructor keep their
                // defaults.
                RowType = (int)EntryType.ptItem;

                id = item.id;
                parentId = item.ordId.ToString();
                code = item.code;
                exchName = AlvofenDll.getExchName(item.exchId);

                isBuy = -1;
                offset = -1;
                price = item.price;
                // On child rows the trade volume is stored in tradedVol and the trade datetime in
                // updateTime, so those two properties carry trade values.
                tradedVol = item.vol;
                updateTime = item.datetime;
            }

            #region 属性.
            /// <summary>
            /// 该行的类型.
            /// </summary>
            public int RowType { get; set; }

            /// <summary>
            /// 行的唯一ID.
            /// </summary>
            public string id { get; set; }

            /// <summary>
            /// 父节点的ID.
            /// </summary>
            public string parentId { get; set; }

            /// <summary>
            /// 策略ID和本地ID.
            /// </summary>
            public long srcId { get; set; }
            /// <summary>
            /// 从srcId中获取策略ID.
            /// </summary>
            public long strategyId { get { return Helper.getStrategyId(srcId); } }

            /// <summary>
            /// 交易所名称.
            /// </summary>
            public string exchName { get; set; }

            /// <summary>
            /// 合约代码.
            /// </summary>
            public string code { get; set; }

            /// <summary>
            /// 买卖方向.
            /// </summary>
            public int isBuy { get; set; }

            /// <summary>
            /// 开平方向.
            /// </summary>
            public int offset { get; set; }

            /// <summary>
            /// 委托的价格类型.
            /// </summary>
            public int priceType { get; set; }
            /// <summary>
            /// 委托价格.
            /// </summary>
            public double price { get; set; }

            /// <summary>
            /// 原始量.
            /// </summary>
            public int originalVol { get; set; }
            /// <summary>
            /// 成交量.
            /// </summary>
            public int tradedVol { get; set; }
            /// <summary>
            /// 冻结的资金.
            /// </summary>
            public double frozenCash { get; set; }

            /// <summary>
            /// 委托状态码.
            /// </summary>
            public int status { get; set; }
            /// <summary>
            /// 委托的状态说明.
            /// </summary>
            public string statusMsg { get; set; }

            /// <summary>
            /// 交易日.
            /// </summary>
            public long day { get; set; }
            /// <summary>
            /// 委托时间.
            /// </summary>
            public long submitTime { get; set; }

            /// <summary>
            /// 最近一次更新时间.
            /// </summary>
            public long updateTime { get; set; }
            #endregion
        }
        #endregion
    }
}
