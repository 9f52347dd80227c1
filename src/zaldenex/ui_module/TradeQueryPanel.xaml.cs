/*
 * Shows an account's trades over a range of days as a tree table grouped by contract code, with
 * one summary row per code and each trade as a child row. doQuery clears the shared root map and
 * table model, then calls query for each day from the begin date to the end date inclusive. query
 * adds each trade under the root for its code, which getParentNode finds or creates. Once all days
 * are loaded, each root's children are summed into total volume and net amount text, and the
 * check-box combo model is refilled with one item per code. CodeListModel shares the same table
 * model and filters it to the checked codes whenever it builds its selected text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using VellaTro.utility;
using VellaTro.dll;
using VellaTro.cmpt;
using System.Data;
using VellaTro.tdcore;

namespace zaldenex.ui_module
{
    public partial class TradeQueryPanel : UserControl
    {
        // 交易账户ID.
        private string m_accId;
        /// <summary>
        /// Check-box combo model built over m_tableModel, so the codes ticked in it filter the rows
        /// the grid shows.
        /// </summary>
        private CodeListModel m_codeListModel;
        // 表格数据.
        private TreeTableModel m_tableModel = new TreeTableModel();

        // 合约信息的树根节点表.
        private Dictionary<string, RowDataNode> m_rootMap = new Dictionary<string, RowDataNode>();

        public TradeQueryPanel()
        {
            InitializeComponent();
            m_codeListModel = new CodeListModel(m_tableModel);
            // The whole control's DataContext is the code list model, and the grid gets its rows
            // only through ItemsSource in doQuery.
            this.DataContext = m_codeListModel;
        }

        /// <summary>
        /// 初始化.
        /// 初始化账户成功后才可调用本功能.
        /// </summary>
        /// <param name="accId">交易账户ID.</param>
        public void Init(string accId)
        {
            m_accId = accId;
        }

        private void Export_Click(object sender, RoutedEventArgs e)
        {
            Helper.exportFile(TradeDataTree);
        }

        private void Expand_Click(object sender, RoutedEventArgs e)
        {
            m_tableModel.Expand(true);
        }

        private void UnExpand_Click(object sender, RoutedEventArgs e)
        {
            m_tableModel.Expand(false);
        }

        private void doQuery(object sender, RoutedEventArgs e)
        {
            // 开始时间.
            if(!dateSelectPickerEnd.SelectedDate.HasValue || !dateSelectPickerBegin.SelectedDate.HasValue)
            {
                // Both dates are needed, and the method returns before anything is cleared, so
                // earlier results stay shown.
                Helper.showErrorMsg("请选择开始日和结束日!");
                return;
            }

            // The root map is cleared with the model so that roots from an earlier range are not
            // reused for new trades.
            m_rootMap.Clear();
            m_tableModel.Clear();

            DateTime tmpBegin = DateTime.Parse(dateSelectPickerBegin.Text);
            DateTime tmpEnd = DateTime.Parse(dateSelectPickerEnd.Text);

            // The loop includes both end days and runs one native query per calendar day, so a
            // three-day range queries three times. If begin is after end, no day is queried and
            // the table stays empty.
            for (var i = tmpBegin; i <= tmpEnd; i = i.AddDays(1))
            {
                int day = int.Parse(i.ToString("yyyyMMdd"));
                query(day);
            }

            // The children are split by IsBuy, where 1 counts as a buy and any other value as a
            // sale. Vol shows the total volume, then the sale volume, then the buy volume; Price
            // shows the sale sum minus the buy sum, then both sums. For example, 2 lots bought for
            // 100 and 1 lot sold for 60 give "3 (1 | 2)" and "-40 (60 | 100)".
            foreach (var item in m_rootMap.Values)
            {
                double buySum = 0;
                int buyVol = 0;

                double saleSum = 0;
                int saleVol = 0;
                foreach (RowDataNode row in item.Children)
                {
                    if (row.IsBuy == 1)
                    {
                        buyVol += row.volume;
                        // amount is 0 for a trade whose instrument was not found, so its volume is
                        // counted while its value is left out of the sums.
                        buySum += row.amount;
                    }
                    else
                    {
                        saleVol += row.volume;
                        saleSum += row.amount;
                    }
                }

                item.Vol = string.Format("{0} ({1} | {2})", buyVol + saleVol, saleVol, buyVol);
                item.Price = string.Format("{0} ({1} | {2})", (saleSum-buySum), saleSum, buySum);
            }

            m_tableModel.resetRowNo();

            TradeDataTree.ItemsSource = m_tableModel.Source;
            m_codeListModel.ComboBoxDataItems.Clear();
            // Roots are created only when a trade is added, so only codes with at least one kept
            // trade appear in the combo box.
            foreach (var code in m_rootMap.Keys)
            {
                m_codeListModel.ComboBoxDataItems.Add(new CodeComboBoxDataItem(code));
            }
        }

        /// <summary>
        /// 查询.
        /// 查询指定交易日的成交记录.
        /// </summary>
        private void query(int day)
        {
            // The strategy check box is read inside the callback for each trade. When it is
            // checked, a trade whose srcId gives no positive strategy id is skipped and creates no
            // root row.
            AlvofenDll.qryHistoryTrade(m_accId, day, (
                string accId, ref AlvofenDll.TradeData item, byte isFromQry
            )=> 
            {
                if(chkStrategy.IsChecked.Value)
                {
                    if (Helper.getStrategyId(item.srcId)> 0)
                    {
                        RowDataNode tradeChild = new RowDataNode(ref item);
                        // getParentNode adds a new root to the table before the child is attached
                        // to it.
                        RowDataNode root = getParentNode(item.code);
                        m_tableModel.Add(tradeChild, root);
                    }
                }
                else
                {
                    RowDataNode tradeChild = new RowDataNode(ref item);
                    RowDataNode root = getParentNode(item.code);
                    m_tableModel.Add(tradeChild, root);
                }
            });
        }

        /// <summary>
        /// 获取母节点.
        /// 没有的话会创建新的加入到树中.
        /// </summary>
        private RowDataNode getParentNode(string code)
        {
            // Roots are keyed by contract code and created on the first trade for that code, so
            // trades from every day in the range share one root per code.
            if (m_rootMap.ContainsKey(code))
            {
                return m_rootMap[code];
            }

            RowDataNode item = new RowDataNode(code);
            m_tableModel.Add(item);
            m_rootMap.Add(code, item);

            return item;
        }
    }

    /// <summary>
    /// Check-box combo model whose getSelectedText builds the display text and also applies the
    /// code filter to the shared table model.
    /// </summary>
    public class CodeListModel : ChkComboBoxModel<CodeComboBoxDataItem>
    {
        TreeTableModel m_model;
        public CodeListModel(TreeTableModel model)
        {
            m_model = model;
        }
        public override string getSelectedText()
        {
            // Checked names go into a set for the filter and into space-separated text; checking A
            // and B gives "A B " with a trailing space.
            System.Collections.Generic.IEnumerable<CodeComboBoxDataItem> lst = ComboBoxDataItems.Where(b => b.IsChecked == true);
            StringBuilder builder = new StringBuilder();
            HashSet<string> all = new HashSet<string>();
            foreach (var item in lst)
            {
                all.Add(item.Name);
                builder.Append(item.Name + " ");
            }

            // The filter runs each time getSelectedText is called. With nothing checked the set is
            // empty and the predicate is false for every row.
            m_model.queryHandle(row => {
                return all.Contains((row as RowDataNode).Code);
            });

            if (builder != null)
            {
                return builder.ToString();
            }
            return string.Empty;
        }
    }

    public class CodeComboBoxDataItem : ComboBoxDataItem
    {
        /// <summary>
        /// The contract code is stored as Name, which CodeListModel reads for both the text and the
        /// filter.
        /// </summary>
        public CodeComboBoxDataItem(string name)
        {
            Name = name;
        }

        public string Name
        {
            get; set;
        }
    }
    public class RowDataNode : TreeTableRow
    {
        /// <summary>
        /// Summary row for one code, with RowType set to ptItem, the same value trade rows get.
        /// IsBuy and OffsetFlag are -1, and doQuery later fills Vol and Price with the summed text.
        /// </summary>
        public RowDataNode(string code)
        {
            RowType = (int)EntryType.ptItem;

            Code = code;
            IsBuy = -1;
            OffsetFlag = -1;
        }

        public RowDataNode(ref AlvofenDll.TradeData item)
        {
            RowType = (int)EntryType.ptItem;

            ID = item.id;
            SrcId = item.srcId;
            Code = item.code;

            ExchName = AlvofenDll.getExchName(item.exchId);

            IsBuy = item.isBuy;
            OffsetFlag = item.offset;
            // On trade rows Price and Vol hold display text, while volume and amount below hold
            // the numbers that doQuery sums.
            Price = StringTools.ToString(item.price);
            Vol = item.vol.ToString();
            TradedTime = item.datetime;

            volume = item.vol;
            // The amount is volumeMultiple × vol × price, so a multiplier of 10 and 2 lots at 3500
            // give 70000. When the instrument is unknown, mutliSize and amount stay 0.
            UIInstrumentData inst = SystemData.Current.findInst(item.code);
            if (inst != null)
            {
                mutliSize = inst.volumeMultiple;
                amount = mutliSize * item.vol * item.price;
            }
        }

        #region 属性.
        /// <summary>
        /// 该行的类型.
        /// </summary>
        public int RowType { get; set; }

        /// <summary>
        /// 行的唯一ID.
        /// 主单: 对应合约代码.
        /// 明细: 是成交编号.
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// 父节点的ID.
        /// </summary>
        public string ParentId { get; set; }

        /// <summary>
        /// 策略ID和本地ID.
        /// </summary>
        public long SrcId { get; set; }

        /// <summary>
        /// 交易所名称.
        /// </summary>
        public string ExchName { get; set; }

        /// <summary>
        /// 合约代码.
        /// </summary>
        public string Code { get; set; }


        /// <summary>
        /// 买卖方向.
        /// </summary>
        public int IsBuy { get; set; }

        /// <summary>
        /// 开平方向.
        /// </summary>
        public int OffsetFlag { get; set; }

        /// <summary>
        /// 该合约成交额.
        /// </summary>
        public string Price { get; set; }
        /// <summary>
        /// 该合约成交量.
        /// </summary>
        public string Vol { get; set; }
        /// <summary>
        /// 成交时间.
        /// </summary>
        public long TradedTime { get; set; }
        /// <summary>
        /// 成交额.
        /// </summary>
        public double amount { get; set; }

        /// <summary>
        /// 成交量
        /// </summary>
        public int volume { get; set; }
        /// <summary>
        /// Volume multiple copied from the instrument; it stays 0 on summary rows and on trades
        /// whose instrument was not found.
        /// </summary>
        public long mutliSize
        {
            get;
            set;
        }
        #endregion
    }
}
