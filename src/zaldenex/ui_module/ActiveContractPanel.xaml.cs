/*
 * Shows futures returned by the active-instrument query in the shared market grid, and lets the
 * user add a row to the custom list or export the grid. On first load the panel queries AlvofenDll
 * for active instruments. Each futures callback subscribes the code and adds the matching pooled
 * market entry to m_dataList, which the constructor binds to the grid.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using VellaTro.dll;
using VellaTro.tdcore;
using VellaTro.utility;
using zaldenex.crystal.report;

namespace zaldenex.ui_module
{
    /// <summary>
    /// ActiveContractPanel.xaml 的交互逻辑
    /// </summary>
    public partial class ActiveContractPanel : UserControl
    {

        private ObservableCollection<UIMarketData> m_dataList = new ObservableCollection<UIMarketData>();



        public ActiveContractPanel()
        {
            InitializeComponent();

            // Because the collection is observable, rows that onActiveInstrument adds later appear
            // in the grid without rebinding.
            FutureMarketPanel.DataTable.ItemsSource = m_dataList;

            createContextMenu();


            this.Loaded += ActiveCodePage_Loaded;
        }

        private void ActiveCodePage_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again when the control re-enters the visual tree. A non-empty list
            // means the query already ran, and running it again would add duplicate rows.
            if (m_dataList.Count > 0 )
            {
                return;
            }

            AlvofenDll.qryActiveInstrument(onActiveInstrument);
        }


        private void createContextMenu()
        {
            MenuItem item = new MenuItem();
            item.Header = "添加到自选";
            item.Click += onAddCustom;
            FutureMarketPanel.DataTable.ContextMenu.Items.Add(item);

            item = new MenuItem();
            item.Header = "导出";
            item.Click += Export_Click;
            FutureMarketPanel.DataTable.ContextMenu.Items.Add(item);
        }
        private void onAddCustom(object sender, RoutedEventArgs e)
        {
            var item = (UIMarketData)FutureMarketPanel.DataTable.SelectedItem;
            if (item != null)
            {
                SystemEvent.Current.addCustomlistener(item.InstrumentID, item.ExchangeID);
            }
        }

        private void Export_Click(object sender, RoutedEventArgs e)
        {
            Helper.exportFile(FutureMarketPanel.DataTable);
        }

        private void onActiveInstrument(ref AlvofenDll.InstrumentData p)
        {
            // Other product types are ignored: they are neither subscribed nor shown.
            if (p.productType == (int)AlvofenDll.ProductTypeEnum.FUTURES)
            {
                AlvofenDll.subscribe(p.code, 1);
                var data = SystemData.Current.FutureMarketPool.Find(p.code);
                // A code missing from FutureMarketPool is still subscribed but gets no row.
                if (data != null)
                {
                    m_dataList.Add(data);
                }
            }
            

         
        }
    }
}
