/*
 * Shows one row per account asset. Both constructors query all account assets through AlvofenDll.
 * Each callback refreshes that account's shared AssetData from the native record and appends it to
 * the grid's collection. The brokerNo overload keeps only accounts whose id begins with brokerNo.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System;
using System.Collections.ObjectModel;
using VellaTro.tdcore;
using VellaTro.utility;
using VellaTro.cmpt;
using VellaTro.dll;

namespace zaldenex
{
    /// <summary>
    /// MainPage.xaml 的交互逻辑
    /// </summary>
    public partial class MainPage : Page
    {
        private ObservableCollection<UIAssetData> m_assetList = new ObservableCollection<UIAssetData>();
        public MainPage()
        {

            InitializeComponent();
            // The hq method handles each account record reported by the query, with no filtering.
            AlvofenDll.qryALLAccountAsset(hq);
            AccountAssetGrid.ItemsSource = m_assetList;
        }

        public MainPage(string brokerNo)
        {
            m_assetList = new ObservableCollection<UIAssetData>();
            InitializeComponent();
            AlvofenDll.qryALLAccountAsset((string accId, ref AlvofenDll.AssetData asset) =>
            {
                // This compares only the first brokerNo.Length characters, which makes it a prefix
                // test. With brokerNo "88", accId "880012" is kept and "790012" is dropped.
                if (string.Compare(accId, 0, brokerNo, 0, brokerNo.Length) == 0)
                {
                    var accData = SystemData.Current.findAccountData(accId);
                    accData.AssetData.Update(ref asset);
                    m_assetList.Add(accData.AssetData);
                }
            });

            // Rows added during the query still appear, because the grid reads the whole
            // collection when ItemsSource is assigned.
            AccountAssetGrid.ItemsSource = m_assetList;
        }

        private void Export_Click(object sender, RoutedEventArgs e)
        {
            AccountAssetGrid.exportFile();
        }


        private void AccountAssetGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var currentInsRow = (UIAssetData)AccountAssetGrid.SelectedItem;

                if (currentInsRow == null) { return; }
            }
            catch (Exception ex)
            {
                ex.StackTrace.showErrorMsg();
            }

        }

        private void hq(string accId, ref AlvofenDll.AssetData asset)
        {
            var accData = SystemData.Current.findAccountData(accId);
            // The account's existing AssetData object is updated in place and added, so the row
            // and the account share one object.
            accData.AssetData.Update(ref asset);
            m_assetList.Add(accData.AssetData);
        }
    }
}
