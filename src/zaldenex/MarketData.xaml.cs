/*
 * Quote window that can be filled in three ways: one exchange's futures or options, the active
 * instruments, or the user's custom list. Every code passes through addCustom, which subscribes to
 * the code, takes the shared UIMarketData row from FutureMarketPool and adds it at most once. In
 * custom mode the window listens to SystemEvent's add and remove delegates, and its menu items
 * raise those delegates instead of editing the list directly. Every window subscribed this way
 * therefore changes together. Closing unsubscribes and removes the window from WndManager.
 */
using VellaTro.cmpt;
using VellaTro.dll;
using VellaTro.tdcore;
using VellaTro.utility;
using MahApps.Metro.Controls;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace zaldenex
{
    /// <summary>
    /// MarketData.xaml 的交互逻辑
    /// </summary>
    public partial class MarketDataWnd : MetroWindow
    {
        /// <summary>
        /// Maps an instrument code to its row. Used to reject duplicates and kept in step with
        /// m_dataList.
        /// </summary>
        private Dictionary<string, UIMarketData> m_idxMap = new Dictionary<string, UIMarketData>();
        private ObservableCollection<UIMarketData> m_dataList = new ObservableCollection<UIMarketData>();
        /// <summary>
        /// Key under which this window is registered in WndManager. It is added in the constructor
        /// and removed in OnClosing.
        /// </summary>
        private string _wndID;
        public MarketDataWnd(string wndId)
        {
            _wndID = wndId;
            InitializeComponent();
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            FutureMarketPanel.DataTable.ItemsSource = m_dataList;
            WndManager.AddWnd(_wndID, this);
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            //取消除订阅事件
            SystemEvent.Current.addCustomlistener -= addCustom;
            // Removing a handler that was never added has no effect, so this also runs safely for
            // windows opened in exchange or active-instrument mode.
            SystemEvent.Current.delCustomlistener -= removeCustom;
            WndManager.RemoveWnd(_wndID);
            base.OnClosing(e);
        }

        //期货/期权行情
        public void showDlg(int exchId, string exchName, bool isOption)
        {
            Title = isOption ? "期权行情" : "期货行情";
            Title += " - " + exchName;
            //右键菜单
            createContextMenu();

            // The exchange name is looked up once and reused for every code passed to addCustom.
            string exch = AlvofenDll.getExchName(exchId);
            foreach (var v in SystemData.Current.getInstMap().Values)
            {
                if (v.exchId == exchId)
                {
                    // The two conditions act as one filter. Futures mode keeps only FUTURES
                    // products, and option mode keeps everything else. For example, a FUTURES
                    // product with isOption true passes the outer test and is then skipped by the
                    // continue.
                    if (isOption || v.productType == (int)AlvofenDll.ProductTypeEnum.FUTURES)
                    {
                        if (isOption && v.productType == (int)AlvofenDll.ProductTypeEnum.FUTURES) { continue; }
                        addCustom(v.code, exch);
                    }
                }
            }
            Show();
        }

        //主力合约
        public void showMainMarketDlg(bool isFuture)
        {
            Title = isFuture ? "期货主力行情" : "期权主力行情";
            createContextMenu();

            AlvofenDll.qryActiveInstrument((ref VellaTro.dll.AlvofenDll.InstrumentData p) =>
            {
                // Any product type other than FUTURES counts as an option here.
                if ((isFuture && p.productType == (int)AlvofenDll.ProductTypeEnum.FUTURES) || (!isFuture && p.productType != (int)AlvofenDll.ProductTypeEnum.FUTURES))
                {
                    this.addCustom(p.code, SystemData.Current.ExchangeMap()[p.exchId]);
                }
            });

            Show();
        }

        private void createContextMenu()
        {
            MenuItem menuItem = new MenuItem();
            menuItem.Header = "添加到自选";
            menuItem.Click += this.onAddCustom;
            // The items are appended to the ContextMenu the grid already has, after any items it
            // already holds.
            FutureMarketPanel.DataTable.ContextMenu.Items.Add(menuItem);

            menuItem = new MenuItem();
            menuItem.Header = "导出";
            menuItem.Click += Export_Click;
            FutureMarketPanel.DataTable.ContextMenu.Items.Add(menuItem);
        }

        public void showCustomDlg()
        {
            Title = "自选行情";
            MenuItem menuItem = new MenuItem();
            menuItem.Header = "添加自选";
            menuItem.Click += (object sender, RoutedEventArgs e) =>
            {
                Window addWnd = new CustomAddWnd(null);
                addWnd.Owner = this;
                // The add window is modal and owned by this window.
                addWnd.ShowDialog();
            };
            FutureMarketPanel.DataTable.ContextMenu.Items.Add(menuItem);

            menuItem = new MenuItem();
            menuItem.Header = "删除自选";
            menuItem.Click += this.onRemoveCustom;
            FutureMarketPanel.DataTable.ContextMenu.Items.Add(menuItem);

            menuItem = new MenuItem();
            menuItem.Header = "导出";
            menuItem.Click += Export_Click;
            FutureMarketPanel.DataTable.ContextMenu.Items.Add(menuItem);


            // Each stored pair carries the code as Key and the exchange as Value. They are added
            // before the listeners are attached.
            var list = SystemData.Current.getCustomProduct().load();
            foreach (var item in list)
            {
                addCustom(item.Key.ToString(), item.Value.ToString());
            }

            // Codes added or removed later, from this window or another one, reach this window
            // through these shared delegates.
            SystemEvent.Current.addCustomlistener += addCustom;
            SystemEvent.Current.delCustomlistener += removeCustom;

            Show();
        }

        public void addCustom(string code, string exch)
        {
            if (!m_idxMap.ContainsKey(code))
            {
                // The subscription happens before the pool lookup. A code with no pool entry is
                // therefore subscribed but not listed, and because it never enters m_idxMap it is
                // subscribed again on the next call.
                AlvofenDll.subscribe(code, 1);
                var p = SystemData.Current.FutureMarketPool.Find(code);
                if (p != null)
                {
                    m_idxMap.Add(code, p);
                    m_dataList.Add(p);
                }
            }
        }

        public void removeCustom(string code)
        {
            // Drops the map entry and the first row whose InstrumentID matches. The break is
            // required because removing from the collection inside foreach would make the next
            // iteration throw InvalidOperationException.
            m_idxMap.Remove(code);
            foreach (var v in m_dataList)
            {
                if (code.Equals(v.InstrumentID))
                {
                    m_dataList.Remove(v);
                    break;
                }
            }
        }

        private void onRemoveCustom(object sender, RoutedEventArgs e)
        {
            var data = (UIMarketData)FutureMarketPanel.DataTable.SelectedItem;
            if (data != null)
            {
                // Invokes the shared delegate rather than removeCustom, so every subscribed custom
                // window, including this one, drops the row.
                SystemEvent.Current.delCustomlistener(data.InstrumentID);
            }
        }

        private void onAddCustom(object sender, RoutedEventArgs e)
        {
            var data = (UIMarketData)FutureMarketPanel.DataTable.SelectedItem;
            if (data != null)
            {
                // Raises the shared add delegate, so open custom windows receive the selected
                // row's code and exchange.
                SystemEvent.Current.addCustomlistener(data.InstrumentID, data.ExchangeID);
            }
        }

        private void Export_Click(object sender, RoutedEventArgs e)
        {
            FutureMarketPanel.DataTable.exportFile();
        }
    }
}
