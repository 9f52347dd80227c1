/*
 * Shows one account's historical orders for a chosen day as a two-level tree, with each order at
 * the top and its trades nested beneath it. doQuery clears earlier results and loads orders
 * through qryHistoryOrder, indexing each one by id in m_orderMap. It then loads trades and
 * attaches each trade to the order whose id equals the trade's ordId. The order query runs first
 * because the trade step looks parents up in that map. The code combo box is rebuilt from the
 * distinct order codes, and changing its selection filters the tree through queryHandle.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Controls;
using VellaTro.dll;
using VellaTro.utility;

namespace zaldenex
{
	/// <summary>
	/// OrderPage.xaml 的交互逻辑
	/// </summary>
	public partial class OrderPage : Page
	{
		/// <summary>
		/// One row class serves both kinds of row. RowType 0 is an order and 1 is a trade, and each
		/// constructor fills only the fields that apply to its kind.
		/// </summary>
		public class RowDataNode : TreeTableRow
		{
			/// <summary>
			/// Order rows leave parentId unset; doQuery adds them to the table without a parent.
			/// </summary>
			public RowDataNode(ref AlvofenDll.OrderData data) : base()
			{
				RowType = 0;
                m_data = data;
                // The order id is stored as text. The trade constructor builds parentId with the
                // same ordId.ToString(), so both sides produce matching keys for findOrder.
                id = data.ordId.ToString();
                srcId = data.srcId;
                exchName = AlvofenDll.getExchName(data.exchId);
				code = data.code;
                isBuy = data.isBuy;
                offset = data.offset;
                // isLimit is copied into priceType, so it follows the 0 market / 1 limit encoding
                // noted on the property.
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
            /// For a trade row, id is the trade's own id and parentId is the owning order's id as
            /// text.
            /// </summary>
            public RowDataNode(ref AlvofenDll.TradeData item) : base()
            {
                RowType = 1;
                id = item.id;
                parentId = item.ordId.ToString();
                code = item.code;
                exchName = AlvofenDll.getExchName(item.exchId);
                // Side and offset do not apply to trade rows, so they are set to -1, outside the
                // 0/1 values that order rows use.
                isBuy = -1;
                offset = -1;
                price = item.price;
                // The trade volume goes into tradedVol, the same property that holds an order's
                // traded volume.
                tradedVol = item.vol;
                // Trade rows record their time in updateTime and leave submitTime at its default.
                // Order rows do the reverse, with updateTime set to 0.
                updateTime = item.datetime;
            }

            public int RowType { get; set; } //0:委托信息 1:成交信息
            public string id { get; set; }
            public string parentId { get; set; }
            public long srcId { get; set; }
            /// <summary>
            /// Computed from srcId on each read. Trade rows never set srcId, so they pass 0 to
            /// Helper.getStrategyId.
            /// </summary>
            public long strategyId { get { return Helper.getStrategyId(srcId); } } //策略ID     
            public string exchName { get; set; }    //市场名称
            public string code { get; set; }        //代码名称   
            public int isBuy { get; set; }          //0S/1B

            public int offset { get; set; } //0开仓/1平仓
            public int priceType { get; set; }  //0市价/1限价
            public double price { get; set; }

            public int originalVol { get; set; }    //委托数量
            public int tradedVol { get; set; }      //成交数量
            public double frozenCash { get; set; } //冻结金额

            public int status { get; set; } //0未知/1已提交/2部分成交/3全部成交/4部分撤单/5全部撤单/6废单
            public string statusMsg { get; set; }

            public long day { get; set; }
            public long submitTime { get; set; }    //报单时间
            public long updateTime { get; set; }    //最后修改时间

            private AlvofenDll.OrderData m_data;
        }

        public OrderPage(string accId)
		{
			m_accId = accId;
			InitializeComponent();
			OrderDataTree.DataContext = m_tableModel;
		}

		void Export_Click(object sender, RoutedEventArgs e)
		{
			Helper.exportFile(OrderDataTree);
		}

		void Expand_Click(object sender, RoutedEventArgs e)
		{
			m_tableModel.Expand(true);
        }

        void UnExpand_Click(object sender, RoutedEventArgs e)
        {
            m_tableModel.Expand(false);
        }

        /// <summary>
        /// Returns the indexed order row, or null when no order with that id was loaded.
        /// </summary>
        RowDataNode findOrder(string id)
        {
            if (m_orderMap.ContainsKey(id)) {
                return m_orderMap[id];
            }

            return null;
        }

        /// <summary>
        /// Requires a selected date. It rebuilds the whole tree and the code filter list on each
        /// call.
        /// </summary>
        void doQuery(object sender, RoutedEventArgs e)
		{
            if (!dateSelectPicker.SelectedDate.HasValue) {
                Helper.showErrorMsg("请选择开始日期!", null);
                return;
            }

            // Both are cleared so a repeat query neither shows old rows nor attaches trades to
            // orders from an earlier day.
            m_orderMap.Clear();
            m_tableModel.Clear();

            var tmpSet = new SortedSet<string>();

            // The picker text is parsed and reformatted as an eight-digit integer equal to
            // year*10000 + month*100 + day, the form the history queries take.
            DateTime dt = DateTime.Parse(dateSelectPicker.Text);
            int date = int.Parse(dt.ToString("yyyyMMdd"));
            AlvofenDll.qryHistoryOrder(m_accId, date, delegate(string accId,ref AlvofenDll.OrderData item, byte isFromQry) {
                var node = new RowDataNode(ref item);
                m_tableModel.Add(node);

                // Every order is added to the table, but if an id repeats, only the first row
                // stays in the map, and trades attach to that row.
                if (!m_orderMap.ContainsKey(node.id)) {
                    m_orderMap.Add(node.id, node);
                }

                // A SortedSet keeps each code once and in sorted order for the filter list.
                if (!tmpSet.Contains(item.code)) {
                    tmpSet.Add(item.code);
                }
            });

            AlvofenDll.qryHistoryTrade(m_accId, date, delegate(string accId, ref AlvofenDll.TradeData item, byte isFromQry) {
                var node = new RowDataNode(ref item);
                // A trade whose ordId matches no loaded order is not added to the table.
                var parentRow = findOrder(node.parentId);
                if (parentRow != null) {
                    m_tableModel.Add(node, parentRow);
                }
            });

            // Row numbers are reassigned once all parents and children are in place.
            m_tableModel.resetRowNo();
			OrderDataTree.ItemsSource = m_tableModel.Source;

            // "ALL" is always at index 0, and the selection handler treats index 0 as no filter.
            // Clearing the items leaves no selection, so setting the index to 0 afterwards selects
            // ALL again.
            codeComboBox.Items.Clear();
            codeComboBox.Items.Add("ALL");

            foreach(var item in tmpSet) {
                codeComboBox.Items.Add(item);
            }
            codeComboBox.SelectedIndex = 0;
        }

		void OrderDataTree_LoadingRow(object sender, DataGridRowEventArgs e)
		{
			DataGridRow dr = e.Row;
			// Assumes every row item is a RowDataNode; any other item type would make node null.
			RowDataNode node = e.Row.Item as RowDataNode;
			// Order rows get the expand-row colour, and trade rows are painted white.
			if (node.RowType == 0)
			{
				dr.Background = Helper.getExpandRowColor();
            }
			else
			{
				dr.Background = Brushes.White;
			}
		}

        void CodeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index 0 (ALL) lets every row through. A positive index keeps the rows whose code
            // equals the selected text. Index -1, which occurs after the items are cleared, leaves
            // the filter unchanged.
            if(codeComboBox.SelectedIndex==0) {
                m_tableModel.queryHandle(delegate (TreeTableRow row) {
                    return true;
                });
            }
            else if (codeComboBox.SelectedIndex > 0) {
                var code = codeComboBox.SelectedItem.ToString();
                m_tableModel.queryHandle(delegate (TreeTableRow row) {
                    RowDataNode node = row as RowDataNode;
                    // Each row is tested on its own code, so trade rows are matched on the code
                    // copied from the trade data.
                    return (node.code == code);
                });
            }

        }

        /// <summary>
        /// The account id passed to both history queries.
        /// </summary>
        private string m_accId;
        //根据ID存储委托信息
        private Dictionary<string, RowDataNode> m_orderMap = new Dictionary<string, RowDataNode>();
		//表格数据
		private TreeTableModel m_tableModel = new TreeTableModel();
	}
}
