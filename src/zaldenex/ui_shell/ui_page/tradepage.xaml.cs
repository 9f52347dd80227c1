/*
 * Queries an account's historical trades one day at a time over a date range and shows them as a
 * two-level tree, with one root row per contract and each trade as a child. The callback hv
 * receives trades one by one, can keep only strategy trades, and attaches each to its contract's
 * root through m_rootMap. The map and the table are cleared together before each query. After
 * every day is fetched, doQuery writes volume and amount summaries on each root and rebuilds the
 * code list, whose checked codes then filter the same table.
 */
using VellaTro.cmpt;
using VellaTro.dll;
using VellaTro.tdcore;
using VellaTro.utility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;

using Microsoft.Win32;
using System.Windows.Threading;

namespace zaldenex.ui_shell.ui_page
{
    /// <summary>
    /// TradePage.xaml 的交互逻辑
    /// </summary>
    public partial class TradePage : System.Windows.Controls.Page
    {
        private string m_accId; 
        private CodeListModel m_codeListModel;
        /// <summary>
        /// Shared with CodeListModel, so code filtering acts on these same rows.
        /// </summary>
        private TreeTableModel m_tableModel = new TreeTableModel();
        public TradePage(string accId)
        {
            m_accId = accId;
            InitializeComponent();
            m_codeListModel = new CodeListModel(m_tableModel);
            this.DataContext = m_codeListModel;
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
      
        /// <summary>
        /// Maps a contract code to its root row, so each code gets exactly one root.
        /// </summary>
        private Dictionary<string,RowDataNode> m_rootMap = new Dictionary<string,RowDataNode>();
        private void doQuery(object sender, RoutedEventArgs e)
        {
            if (!dateSelectPickerEnd.SelectedDate.HasValue || !dateSelectPickerBegin.SelectedDate.HasValue)
            {
                Helper.showErrorMsg("请选择开始日和结束日!");
                return;
            }
            
            m_rootMap.Clear();
            m_tableModel.Clear();
            // The range is inclusive; if begin is after end the loop never runs and the table
            // stays empty.
            DateTime dateEnd = DateTime.Parse(dateSelectPickerEnd.Text);
            DateTime dateBegin = DateTime.Parse(dateSelectPickerBegin.Text);
            for (; dateBegin <= dateEnd; dateBegin = dateBegin.AddDays(1))
            {
                // Each day is sent as a yyyyMMdd integer.
                var day = int.Parse(dateBegin.ToString("yyyyMMdd"));
                query(day);
            }
            //填充表头数据
            foreach (var node in m_rootMap.Values)
            {
                double bigAmt = 0;
                int buyVol = 0;
                double smallAmt = 0;
                int sellVol = 0;
                foreach (RowDataNode child in node.Children)
                {
                    // Only IsBuy == 1 counts as a buy; any other value is added to the sell
                    // totals.
                    if (child.IsBuy == 1)
                    {
                        buyVol += child.volume;
                        bigAmt += child.amount;
                    }
                    else
                    {
                        sellVol += child.volume;
                        smallAmt += child.amount;
                    }
                }
                // Shown as total (sell | buy); for example, buys of 3 and sells of 2 give "5 (2 |
                // 3)".
                node.Vol = string.Format("{0} ({1} | {2})", buyVol + sellVol, sellVol, buyVol);
                // The net is sell amount minus buy amount; for example, sells of 80000 and buys of
                // 120000 give "-40000 (80000 | 120000)".
                node.Price = string.Format("{0} ({1} | {2})", smallAmt - bigAmt, smallAmt, bigAmt);
            }
            // Row numbers are reset only after every row has been added.
            m_tableModel.resetRowNo();
            this.TradeDataTree.ItemsSource = m_tableModel.Source;
            // The filter list is rebuilt from the codes that received trades in this query.
            m_codeListModel.ComboBoxDataItems.Clear();
            foreach(var code in m_rootMap.Keys){
                m_codeListModel.ComboBoxDataItems.Add(new CodeComboBoxDataItem(code));
            }
        }
        private void query(int day)
        {
            AlvofenDll.qryHistoryTrade(m_accId, day,hv);
        }

        /// <summary>
        /// Creates the root row the first time a code is seen, adding it to the table before the
        /// trade rows that attach to it.
        /// </summary>
        private RowDataNode getParentNode(string code)
        {
            if (m_rootMap.ContainsKey(code))
            {
                return m_rootMap[code];
            }
            RowDataNode node = new RowDataNode(code);
            m_tableModel.Add(node);
            m_rootMap.Add(code, node);
            return node;
        }

        private void hv(string accId, ref AlvofenDll.TradeData item,byte isFromQry)
        {
            // When checked, only trades whose srcId yields a positive strategy id are kept.
            if (chkStrategy.IsChecked.Value)
            {
                if (Helper.getStrategyId(item.srcId) > 0)
                {
                    RowDataNode row = new RowDataNode(ref item);
                    var parent = getParentNode(item.code);
                    m_tableModel.Add(row, parent);
                }
            }
            else
            {
                RowDataNode row = new RowDataNode(ref item);
                var parent = getParentNode(item.code);
                m_tableModel.Add(row, parent);
            }
        }
    }

    public class CodeListModel : ChkComboBoxModel<CodeComboBoxDataItem>
    {
        private TreeTableModel m_model;
        public CodeListModel(TreeTableModel model)
        {
            m_model = model;
        }
        /// <summary>
        /// Besides building the label text, this applies the filter, keeping rows whose Code is in
        /// the checked set.
        /// </summary>
        public override string getSelectedText()
        {
            var items = ComboBoxDataItems.Where(b => b.IsChecked == true);
            StringBuilder text = new StringBuilder();
            HashSet<string> all = new HashSet<string>();
            foreach (var item in items)
            {
                all.Add(item.Name);
                text.Append(item.Name + " ");
            }
            m_model.queryHandle((row) =>
            {
                return all.Contains(((RowDataNode)row).Code);
            });
            if (text != null) return text.ToString();
            else return string.Empty;
        }
    
    }
    public class CodeComboBoxDataItem : ComboBoxDataItem
    {
        public CodeComboBoxDataItem(string name)
        {
            Name = name;
        }
        public string Name
        {
            get;
            set;
        }
    }
    public class RowDataNode : TreeTableRow
    {
        /// <summary>
        /// IsBuy and OffsetFlag of -1 mark this row as a contract root rather than a trade.
        /// </summary>
        public RowDataNode(string code)
        {
            RowType = 1;
            Code = code;
            IsBuy = -1;
            OffsetFlag = -1;
        }
        public RowDataNode(ref AlvofenDll.TradeData item)
        {
            RowType = 1;
            ID = item.id;
            SrcId = item.srcId;
            Code = item.code;
            ExchName = AlvofenDll.getExchName(item.exchId);
            IsBuy = item.isBuy;
            OffsetFlag = item.offset;
            Price = StringTools.ToString(item.price);
            Vol = item.vol.ToString();
            TradedTime = item.datetime;
            volume = item.vol;
            // Amount is multiplier × volume × price, so multiplier 10, volume 2 and price 3500
            // give 70000; if the contract is not found, amount stays 0 and adds nothing to the
            // root totals.
            var inst = SystemData.Current.findInst(item.code);
            if (inst != null)
            {
                mutliSize = inst.volumeMultiple;
                amount = mutliSize * item.vol * item.price;
            }
        }
        public int RowType { get; set; }
        public string ID { get; set; }
        public string ParentId { get; set; }
        public long SrcId { get; set; }
        public string ExchName { get; set; }
        public string Code { get; set; }
        public int IsBuy { get; set; }
        public int OffsetFlag { get; set; }
        public string Price { get; set; }
        public string Vol { get; set; }
        public long TradedTime { get; set; }
        /// <summary>
        /// amount and volume are numeric copies for the root summaries, while Price and Vol are
        /// display strings that root rows overwrite with those summaries.
        /// </summary>
        public double amount { get; set; }
        public int volume { get; set; }
        public long mutliSize { get; set; }
    }
   
}
