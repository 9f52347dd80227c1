/*
 * Shows one account's overall asset record followed by each of its cash entries in a grid, and
 * lets the user export the grid's contents.
 */
using VellaTro.tdcore;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;

namespace zaldenex.ui_control
{
    /// <summary>
    /// AccountCashListPanel.xaml 的交互逻辑
    /// </summary>
    public partial class AccountCashListPanel : UserControl
    {
        ObservableCollection<UIAssetData> m_assetList = new ObservableCollection<UIAssetData>();

        public AccountCashListPanel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Rows are appended to the same collection on every call, so calling this twice shows each
        /// row twice. The asset record is always the first row.
        /// </summary>
        public void initUI(FutTradeAccount accData)
        {
            m_assetList.Add(accData.AssetData);

            foreach (UIAssetData item in accData.CashList)
            {
                m_assetList.Add(item);
            }
            AccountAssetGrid.ItemsSource = m_assetList;
        }

        private void Export_Click(object sender, RoutedEventArgs e)
        {
            VellaTro.utility.Helper.exportFile(AccountAssetGrid);
        }
    }
}
