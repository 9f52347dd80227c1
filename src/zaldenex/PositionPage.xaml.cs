/*
 * Shows one account's positions for a chosen day as a tree, with each position summary at the top
 * and its detail lines nested under it. doQuery clears old data and loads summaries, keying each
 * one in m_parentMap by a side.code.exchange id. It then loads details and attaches each detail to
 * the summary whose key matches. Summaries are queried first because the detail step depends on
 * that map. The code combo box is rebuilt from the summary codes, and its selection filters rows
 * through queryHandle.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using VellaTro.dll;
using System.Collections.Generic;
using VellaTro.utility;

namespace zaldenex
{
	/// <summary>
	/// PositionPage.xaml 的交互逻辑
	/// </summary>
	public partial class PositionPage : Page
	{
		/// <summary>
		/// RowType 0 is a position summary and 1 is a detail line. Each constructor fills only the
		/// fields that apply to its kind.
		/// </summary>
		public class RowDataNode : TreeTableRow
		{
			public RowDataNode(ref AlvofenDll.PositionData data) : base()
			{
				RowType = 0;

                day = data.day;
                exchName = AlvofenDll.getExchName(data.exchId);
				code = data.code;
                // isLong is copied into isBuy, so the value 0 means short in both constructors.
                isBuy = data.isLong;
                volume = data.volume;
                tPosition = data.todayVol;  //今仓
                yPosition = data.hisVol;    //昨仓
                openCost = data.avgPrice;   //均价 
                margin = data.margin;   //保证金
                settlePrice = data.settlePrice; //昨结
                profit = data.profit;   //浮动盈亏 

                openVol = data.openVol;
                openAmount = data.openAmount;
                closeVol = data.closeVol;
                closeAmount = data.closeAmount;
                closeProfit = data.closeProfit;
                commission = data.commission;
                // The key is a side letter, then the code, then the numeric exchange id. For
                // example, isLong 1, code "ab1" and exchId 3 give "L.ab1.3". Any isBuy other than
                // 0 yields "L".
                id = string.Format("{0}.{1}.{2}", isBuy == 0 ? "S" : "L", data.code, data.exchId);
            }

            public RowDataNode(ref AlvofenDll.PositionDetailData data) : base()
            {
                RowType = 1;
                // Integer division drops the last six digits. For example, 93015123456 becomes
                // 93015.
                time = data.time / 1000000;
                exchName = AlvofenDll.getExchName(data.exchId);
                code = data.code;
                isBuy = data.isLong;
                volume = data.volume;
                openCost = data.price;
                closeVol = data.closeVol;
                // This builds the same key format as the summary id. A detail therefore finds its
                // parent only when side, code and exchange id all match.
                parentId = string.Format("{0}.{1}.{2}", isBuy == 0 ? "S" : "L", data.code, data.exchId);
            }

            public int RowType { get; set; } //0:持仓信息 1:持仓明细
            public string id { get; set; }
            public string parentId { get; set; }

            public long day { get; set; }
            public long time { get; set; }
            public string exchName { get; set; }    //市场名称
			public string code { get; set; }        //代码名称   
			public int isBuy { get; set; }          //多空 0S/1B

            public int volume { get; set; }         //数量
            public int tPosition { get; set; }      //今仓位置
            public int yPosition { get; set; }      //昨仓位置
            public double openCost { get; set; }    //开仓均价
            public double margin { get; set; }      //保证金
            public double settlePrice { get; set; } //昨结算
            public double profit { get; set; } //浮动盈亏

            public int openVol { get; set; }        //开仓量
            public double openAmount { get; set; }  //开仓金额
            public int closeVol { get; set; }       //平仓量
            public double closeAmount { get; set; } //平仓金额
            public double closeProfit { get; set; } //平仓盈亏
            public double commission { get; set; }  //手续费        
        }

        public PositionPage(string accId)
		{
			m_accId = accId;
			InitializeComponent();
			PositionDataTree.DataContext = m_tableModel;
		}

		void Export_Click(object sender, RoutedEventArgs e)
		{
			Helper.exportFile(PositionDataTree);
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
		/// Requires a selected date. Each call rebuilds the tree and the code filter list from
		/// scratch.
		/// </summary>
		void doQuery(object sender, RoutedEventArgs e)
		{
            if (!dateSelectPicker.SelectedDate.HasValue) {
                Helper.showErrorMsg("请选择开始日期!", null);
                return;
            }

            // The parent map is cleared together with the table so that details from this query
            // cannot attach to summaries from an earlier one.
            m_parentMap.Clear();
			m_tableModel.Clear();

            var tmpSet = new SortedSet<string>();
            
            // Turns the picker text into an integer of the form year*10000 + month*100 + day for
            // the history queries.
            DateTime dt = DateTime.Parse(dateSelectPicker.Text);
            int date = int.Parse(dt.ToString("yyyyMMdd"));
            AlvofenDll.qryHistoryPosition(m_accId, date, delegate (string accId, ref AlvofenDll.PositionData item) {
                var row = new RowDataNode(ref item);
                m_tableModel.Add(row);

                // If two summaries share a key, both appear in the table, but only the first is
                // kept as a parent for details.
                if (!m_parentMap.ContainsKey(row.id)) {
                    m_parentMap.Add(row.id, row);
                }

                // Distinct codes, kept sorted, for the filter list.
                if(!tmpSet.Contains(item.code)) {
                    tmpSet.Add(item.code);
                }
            });

            AlvofenDll.qryHistoryPositionDetail(m_accId, date, delegate (string accId, ref AlvofenDll.PositionDetailData item) {
                var row = new RowDataNode(ref item);
                // A detail with no matching summary is left out of the table.
                if (m_parentMap.ContainsKey(row.parentId)) {
                    m_tableModel.Add(row, m_parentMap[row.parentId]);
                }
            });

            // Row numbers are reassigned after all inserts.
            m_tableModel.resetRowNo();
			PositionDataTree.ItemsSource = m_tableModel.Source;

            // "ALL" always sits at index 0. Re-selecting index 0 after the clear resets the filter
            // to show every row.
            codeComboBox.Items.Clear();
            codeComboBox.Items.Add("ALL");
            foreach (var item in tmpSet) {  
                codeComboBox.Items.Add(item);
            }
            codeComboBox.SelectedIndex = 0;
        }

		void PositionDataTree_LoadingRow(object sender, DataGridRowEventArgs e)
		{
			DataGridRow dr = e.Row;
			// Assumes every item is a RowDataNode. Summary rows get the expand colour and detail
			// rows white.
			RowDataNode node = e.Row.Item as RowDataNode;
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
            // Index 0 shows every row. A positive index keeps the rows whose own code equals the
            // selected text. Index -1 changes nothing.
            if (codeComboBox.SelectedIndex == 0) {
                m_tableModel.queryHandle(delegate (TreeTableRow row) {
                    return true;
                });
            }
            else if (codeComboBox.SelectedIndex > 0) {
                var code = codeComboBox.SelectedItem.ToString();
                m_tableModel.queryHandle(delegate (TreeTableRow row) {
                    RowDataNode node = row as RowDataNode;
                    return (node.code == code);
                });
            }
        }

		private string m_accId;
		//表格数据
		private TreeTableModel m_tableModel = new TreeTableModel();
        /// <summary>
        /// Maps summary id to summary row, used only while doQuery attaches detail rows.
        /// </summary>
        private Dictionary<string, RowDataNode> m_parentMap = new Dictionary<string, RowDataNode>();
	}
}
