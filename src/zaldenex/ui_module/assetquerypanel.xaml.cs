/*
 * Queries history asset records for one account over a picked date range and shows them in
 * AssetGrid. Init must set the account before any query. doQuery clears m_assetList and issues one
 * query per day key, and onHistoryAsset appends a UIAssetData for each record returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using VellaTro.dll;
using VellaTro.tdcore;
using VellaTro.utility;

namespace zaldenex.ui_module
{
    /// <summary>
    /// AssetQueryPanel.xaml 的交互逻辑
    /// </summary>
    public partial class AssetQueryPanel : UserControl
    {
        string m_accId;

        List<UIAssetData> m_assetList = new List<UIAssetData>();
        public AssetQueryPanel()
        {
            InitializeComponent();

        }

        public void Init(string accId)
        {
            m_accId = accId;
        }

        private void doQuery(object sender, RoutedEventArgs e)
        {
            // Both pickers must hold text; otherwise nothing is queried and the previous rows
            // stay.
            if (dateBeginSelectPicker.Text.Trim() == "" || dateEndSelectPicker.Text.Trim() == "")
            {
                return;
            }

            m_assetList.Clear();

            DateTime fromDate = DateTime.Parse(dateBeginSelectPicker.Text);
            // Dates become yyyyMMdd integers, and the loop steps that integer by one. A range from
            // the 1st to the 3rd of one month gives keys ending 01, 02 and 03, so three queries.
            var from = int.Parse(fromDate.ToString("yyyyMMdd"));
            DateTime toDate = DateTime.Parse(dateEndSelectPicker.Text);
            var to = int.Parse(toDate.ToString("yyyyMMdd"));
            for (int i = from; i <= to; i++)
            {
                AlvofenDll.qryHistoryAsset(m_accId, i, onHistoryAsset);
            }

            // List<T> raises no change events, so the grid is re-pointed and refreshed after the
            // queries to show rows the callbacks added.
            AssetGrid.ItemsSource = m_assetList;
            AssetGrid.Items.Refresh();
        }

        private void onHistoryAsset(string accId, ref AlvofenDll.AssetData asset)
        {
            UIAssetData data = new UIAssetData(accId);
            data.Update(ref asset);

            m_assetList.Add(data);
        }

        private void Export_Click(object sender, RoutedEventArgs e)
        {
            Helper.exportFile(AssetGrid);
        }
    }
}
