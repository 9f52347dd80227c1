/*
 * The orders of one account on its trading page: the running orders and the completed ones, each
 * grid bound straight to the account's list. Double-clicking an order hands its contract code to
 * CodeSelectedEvent, so the page can put it into the order entry.
 */
using VellaTro.tdcore;
using System.Windows.Controls;

namespace zaldenex.ui_control
{
    /// <summary>
    /// OrderTable.xaml 的交互逻辑
    /// </summary>
    public partial class OrderTable : UserControl
    {
        /// <summary>
        /// 委托被双击时触发，返回合约代码
        /// </summary>
        public System.Action<string> CodeSelectedEvent;

        public OrderTable()
        {
            InitializeComponent();
        }

        public void initUI(FutTradeAccount accData)
        {
            RunningOrderTable.ItemsSource = accData.RunningOrderList;
            CompletedOrderTable.ItemsSource = accData.CompletedOrderList;
        }

        private void OrderTable_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            UIOrderData order = ((DataGrid)sender).SelectedItem as UIOrderData;
            if (order != null && CodeSelectedEvent != null)
            {
                CodeSelectedEvent(order.code);
            }
        }
    }
}
