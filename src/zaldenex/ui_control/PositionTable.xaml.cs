/*
 * Shows an account's positions in a grid, and a double-click on a row reports that row's code and
 * Vol through CodeSelectedEvent when a handler is set.
 */
using VellaTro.tdcore;
using VellaTro.utility;
using System.Windows.Controls;

namespace zaldenex.ui_control
{
    /// <summary>
    /// PositionTable.xaml 的交互逻辑
    /// </summary>
    public partial class PositionTable : UserControl
    {
        /// <summary>
        /// 持仓被双击时触发，返回合约代码和持仓手数
        /// </summary>
        public System.Action<string, int> CodeSelectedEvent;

        public PositionTable()
        {
            InitializeComponent();
        }

        public void LoadAccount(FutTradeAccount accData)
        {
            // The grid binds directly to the account's PositionList instance.
            PositionDataTable.ItemsSource = accData.PositionList;
        }

        private void PositionDataTable_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The as cast gives null when nothing is selected or the item is not a UIPositionData,
            // and then no event is raised.
            UIPositionData pos = PositionDataTable.SelectedItem as UIPositionData;
            if (pos != null && CodeSelectedEvent != null)
            {
                CodeSelectedEvent(pos.code, pos.Vol);
            }
        }
    }
}
