/*
 * Shows an account's positions for one trading day as a tree table, with each aggregate position
 * as a parent row and its position details as child rows. doQuery clears the shared parent map and
 * table model, loads the day's positions through the native callback, and then loads the details.
 * Each detail is attached to the parent whose key it rebuilds from the same fields. Parent and
 * child are linked only by a key made of direction, contract code and exchange id, so both
 * RowDataNode constructors must format that key identically. After loading, rows are renumbered,
 * the grid is bound, and the code combo box is refilled with "ALL" plus the sorted distinct codes,
 * whose selection filters the table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using VellaTro.utility;
using VellaTro.dll;
using System.Windows.Media;
using VellaTro.tdcore;

namespace zaldenex.ui_module
{
    public partial class PositionQueryPanel : UserControl
    {
        // 交易账户ID.
        private string m_accId;

        // 账户资金信息.
        private TreeTableModel m_tableModel = new TreeTableModel();

        // 仓位表[key]持仓ID = RowDataNode, 用于快速查找.
        private Dictionary<string, RowDataNode> m_parentMap = new Dictionary<string, RowDataNode>();
        
        public PositionQueryPanel()
        {
            // The grid's DataContext is the model, and doQuery assigns ItemsSource again after
            // each load.
            InitializeComponent();

            // 绑定数据源.
            PositionDataTree.DataContext = m_tableModel;
        }

        /// <summary>
        /// 初始化.
        /// 系统登录之后才可调用本功能.
        /// </summary>
        /// <param name="accId">交易账户ID.</param>
        public void Init(string accId)
        {
            // Stores the account id that both history queries in doQuery receive; before Init it
            // is null.
            m_accId = accId;
        }

        private void Export_Click(object sender, RoutedEventArgs e)
        {
            Helper.exportFile(PositionDataTree);
        }

        private void Expand_Click(object sender, RoutedEventArgs e)
        {
            m_tableModel.Expand(true);
        }

        private void UnExpand_Click(object sender, RoutedEventArgs e)
        {
            m_tableModel.Expand(false);
        }

        /// <summary>
        /// 查询.
        /// 开始时间: 日期选择框中的日期.
        /// </summary>
        private void doQuery(object sender, RoutedEventArgs e)
        {
            // 开始时间.
            if (!dateSelectPicker.SelectedDate.HasValue)
            {
                // The method returns before anything is cleared, so the previous results stay on
                // screen when no date is chosen.
                Helper.showErrorMsg("请选择开始日期!");
                return;
            }

            // The map has to be cleared along with the model; a stale key would let a detail row
            // attach to a parent that is no longer in the table.
            m_parentMap.Clear();
            m_tableModel.Clear();
            // The sorted set gathers each contract code once, in sorted order, for the combo box.
            SortedSet<string> tmpSet = new SortedSet<string>();

            // The chosen date is read back from the picker text and turned into an eight-digit
            // yyyyMMdd integer, the day value both native queries take.
            DateTime tmpBegin = DateTime.Parse(dateSelectPicker.Text);

            int day = int.Parse(tmpBegin.ToString("yyyyMMdd"));
            // Each position becomes a root row. If two positions build the same key, both rows are
            // shown, but only the first is kept in the map and receives details.
            AlvofenDll.qryHistoryPosition(m_accId, day, (
                string accId, ref AlvofenDll.PositionData item
            ) =>
            {
                RowDataNode row = new RowDataNode(ref item);
                m_tableModel.Add(row);
                if (!m_parentMap.ContainsKey(row.id))
                {
                    m_parentMap.Add(row.id, row);
                }

                if (!tmpSet.Contains(item.code))
                {
                    tmpSet.Add(item.code);
                }
            });

            // This runs after the position query so the parent keys already exist. A detail whose
            // rebuilt key has no parent in the map is not added to the table.
            AlvofenDll.qryHistoryPositionDetail(m_accId, day, (
                string accId, ref AlvofenDll.PositionDetailData item
            ) =>
            {
                RowDataNode row = new RowDataNode(ref item);
                if(m_parentMap.ContainsKey(row.parentId))
                {
                    m_tableModel.Add(row, m_parentMap[row.parentId]);
                }
            });

            // Renumbering happens once, after both queries have added their rows.
            m_tableModel.resetRowNo();

            PositionDataTree.ItemsSource = m_tableModel.Source;

            // Clearing the items drops the selection to -1. Setting index 0 below changes the
            // selection again and raises the handler that resets the filter to all rows.
            codeComboBox.Items.Clear();
            codeComboBox.Items.Add("ALL");
            foreach (var item in tmpSet)
            {
                codeComboBox.Items.Add(item);
            }

            codeComboBox.SelectedIndex = 0;
        }
        #region 持仓信息.

        private void PositionDataTree_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            DataGridRow drow = e.Row;
            // Position rows (ptSubject) get the helper's highlight brush and detail rows get
            // white. Both branches assign a brush, so a reused grid row never keeps a stale
            // colour.
            if ((e.Row.Item as RowDataNode).RowType == ((int)EntryType.ptSubject))
            {
                drow.Background = Helper.getExpandRowColor();
            }
            else
            {
                drow.Background = Brushes.White;
            }
        }
        #endregion

        #region 类定义.

        /// <summary>
        /// 表格的表示类.
        /// 树表
        /// </summary>
        public class RowDataNode : TreeTableRow
        {
            /// <summary>
            /// 按照所有的数据项创建一行持仓.
            /// </summary>
            public RowDataNode(ref AlvofenDll.PositionData data)
            {
                // Position rows are the roots (ptSubject). Their id is "S" when isLong is 0 and
                // "L" otherwise, then the code, then the exchange id, joined with dots; a long
                // position on code X at exchange E gives "L.X.E".
                RowType = (int)EntryType.ptSubject;

                day = data.day;
                exchName = AlvofenDll.getExchName(data.exchId);
                code = data.code;
                // isLong is stored in isBuy, and in the key any nonzero value counts as long.
                isBuy = data.isLong;
                volume = data.volume;
                tPosition = data.todayVol;
                yPosition = data.hisVol;
                // The average price goes into openCost, and detail rows put their own open price
                // into the same property.
                openCost = data.avgPrice;
                margin = data.margin;
                settlePrice = data.settlePrice;
                profit = data.profit;
                openVol = data.openVol;
                openAmount = data.openAmount;
                closeVol = data.closeVol;
                closeAmount = data.closeAmount;
                closeProfit = data.closeProfit;
                commission = data.commission;
                
                // 生成一个ID.
                id = string.Format("{0}.{1}.{2}", isBuy == 0 ? "S" : "L", data.code, data.exchId);
            }
            /// <summary>
            /// 按照持仓明细创建新的一行.
            /// </summary>
            public RowDataNode(ref AlvofenDll.PositionDetailData data)
            {
                // Detail rows are children (ptItem). They get no id, only a parentId built with
                // the same format as the parent's id, so it matches when direction, code and
                // exchange id agree.
                RowType = (int)EntryType.ptItem;

                // Integer division drops the six low digits of the time value; they are truncated,
                // not rounded.
                time = data.time / 1000000; // 去掉毫秒.
                exchName = AlvofenDll.getExchName(data.exchId);
                code = data.code;
                isBuy = data.isLong;
                volume = data.volume;
                openCost = data.price;
                // Fields set only by the position constructor, such as day, margin and profit,
                // keep their defaults on detail rows.
                closeVol = data.closeVol;

                // 生成一个ID.
                parentId = string.Format("{0}.{1}.{2}", isBuy == 0 ? "S" : "L", data.code, data.exchId);
            }

            #region 属性定义.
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
            /// 交易日.
            /// </summary>
            public long day { get; set; }
            /// <summary>
            /// 时间.
            /// </summary>
            public long time { get; set; }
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
            /// 持仓的数量.
            /// </summary>
            public int volume { get; set; }
            /// <summary>
            /// 今仓数量.
            /// </summary>
            public int tPosition { get; set; }
            /// <summary>
            /// 昨仓数量.
            /// </summary>
            public int yPosition { get; set; }
            /// <summary>
            /// 持仓均价.
            /// </summary>
            public double openCost { get; set; }
            /// <summary>
            /// 保证金.
            /// </summary>
            public double margin { get; set; }
            /// <summary>
            /// 结算均价.
            /// 即结算价.
            /// </summary>
            public double settlePrice { get; set; }
            /// <summary>
            /// 盈亏.
            /// </summary>
            public double profit { get; set; }

            /// <summary>
            /// 开仓数量.
            /// </summary>
            public int openVol { get; set; }
            /// <summary>
            /// 开仓的成交额.
            /// </summary>
            public double openAmount { get; set; }
            /// <summary>
            /// 平仓数量.
            /// </summary>
            public int closeVol { get; set; }
            /// <summary>
            /// 平仓的成交额.
            /// </summary>
            public double closeAmount { get; set; }
            /// <summary>
            /// 平仓盈亏.
            /// </summary>
            public double closeProfit { get; set; }
            /// <summary>
            /// 手续费.
            /// </summary>
            public double commission { get; set; }
            #endregion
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
            if (codeComboBox.SelectedIndex == 0)
            {
                m_tableModel.queryHandle(row => {
                    return true;
                });
            }
            else if (codeComboBox.SelectedIndex > 0)
            {
                // Detail rows copy the same code as their parent position, so both levels pass or
                // fail the comparison together.
                string tmpName = codeComboBox.SelectedItem.ToString();
                m_tableModel.queryHandle(row =>
                {
                    return (row as RowDataNode).code == tmpName;
                });
            }
        }
    }
}
