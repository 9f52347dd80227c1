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
        public PositionTable()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Binds the grid straight to the account's list, so it shows whatever that collection
        /// holds.
        /// </summary>
        public void LoadAccount(FutTradeAccount accData)
        {
            PositionDataTable.ItemsSource = accData.PositionList;
        }
    }
}
