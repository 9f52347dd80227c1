/*
 * Shows market quotes in an embedded table. The table is filled in one of three ways: by exchange
 * from the loaded instrument map, from a native query of active instruments, or from the saved
 * custom list. Each loader first adds its context-menu items and then passes every code through
 * AddCustom. AddCustom subscribes the code and takes the pooled quote object, keeping the code
 * index and the bound list in step. Menu items open trading windows or dialogs, or hand the
 * selected instrument to SystemEvent.Current. Rows leave the table only through RemoveCustom.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using zaldenex.ui_control;
using zaldenex.ui_algo;
using VellaTro.dll;
using VellaTro.utility;
using VellaTro.tdcore;


namespace zaldenex.ui_market
{
    /// <summary>
    /// CoMarketPanel.xaml 的交互逻辑
    /// </summary>
    public partial class CoMarketPanel : UserControl
    {
        /// <summary>
        /// Keyed by instrument code. Used to skip codes already shown, so each code has at most one
        /// row, and kept in step with m_dataList.
        /// </summary>
        Dictionary<String, UIMarketData> m_idxMap = new Dictionary<string, UIMarketData>();
        ObservableCollection<UIMarketData> m_dataList = new ObservableCollection<UIMarketData>();
        public CoMarketPanel()
        {
            InitializeComponent();
            
            // The bound list is assigned once here. Rows added or removed later reach the table
            // through ObservableCollection change notifications.
            this.FutureMarketPanel.DataTable.ItemsSource = m_dataList;
        }

        /// <summary>
        /// A productType of 1 is kept only when isOption is false; every other productType is kept
        /// only when it is true. LoadActiveMarket treats the same value 1 as its isFuture case.
        /// </summary>
        public void LoadExchangeMarket(int exchId, bool isOption)
        {
            // Items are appended to the table's existing ContextMenu, which must already be
            // non-null.
            CreateContextMenu();

            String exchName = AlvofenDll.getExchName(exchId);
            foreach (var item in SystemData.Current.getInstMap().Values)
            {
                if (item.exchId != exchId) continue;

                if (isOption)
                {
                    if (item.productType == 1) continue;
                }
                else
                {
                    if (item.productType != 1) continue;
                }

                AddCustom(item.code, exchName);
            }
        }

        public void LoadActiveMarket(bool isFuture)
        {
            CreateContextMenu();
            // The delegate runs once per instrument the native query reports. The exchange name
            // comes from ExchangeMap indexed by the instrument's exchId, and the same
            // productType-1 split is applied as in LoadExchangeMarket.
            AlvofenDll.qryActiveInstrument((ref AlvofenDll.InstrumentData p) =>
            {
                if (isFuture)
                {
                    if (p.productType == 1)
                    {
                        AddCustom(p.code, SystemData.Current.ExchangeMap()[p.exchId]);
                    }
                }
                else
                {
                    if (p.productType != 1)
                    {
                        AddCustom(p.code, SystemData.Current.ExchangeMap()[p.exchId]);
                    }
                }
            });
        }

        /// <summary>
        /// Builds its own menu instead of calling CreateContextMenu. It offers an add dialog and
        /// removal in place of "add to custom", then loads the saved code-to-exchange pairs through
        /// AddCustom.
        /// </summary>
        public void LoadCustomMarket()
        {
            {
                MenuItem mnuItem = new MenuItem();
                mnuItem.Header = "报价下单";
                mnuItem.Click += (object sender, RoutedEventArgs e) =>
                {
                    // SelectedItem is null when no row is selected, in which case nothing opens.
                    UIMarketData data = (UIMarketData)this.FutureMarketPanel.DataTable.SelectedItem;

                    if (data != null)
                    {
                        GridTradeWnd wnd = new GridTradeWnd(data.Instrument);
                        wnd.Show();
                    }
                };

                this.FutureMarketPanel.DataTable.ContextMenu.Items.Add( mnuItem );
            }
            {
                MenuItem mnuItem = new MenuItem();
                mnuItem.Header = "添加自选";
                mnuItem.Click += (object sender, RoutedEventArgs e) =>
                {
                    Window wnd = new CustomAddWnd();
                    wnd.Owner = Window.GetWindow(this);
                    wnd.ShowDialog();
                };

                this.FutureMarketPanel.DataTable.ContextMenu.Items.Add(mnuItem);
            }
            {
                MenuItem mnuItem = new MenuItem();
                mnuItem.Header = "删除自选";
                mnuItem.Click += OnRemoveCustom;
                this.FutureMarketPanel.DataTable.ContextMenu.Items.Add(mnuItem);
            }

            {
                MenuItem mnuItem = new MenuItem();
                mnuItem.Header = "导出";
                mnuItem.Click += Export_Click;
                this.FutureMarketPanel.DataTable.ContextMenu.Items.Add(mnuItem);
            }

            foreach (var item in SystemData.Current.getCustomProduct().load())
            {
                AddCustom(item.Key, item.Value);
            }
        }

        /// <summary>
        /// The code is subscribed before the pool lookup. If the pool has no entry, the code stays
        /// out of the index, so a later call subscribes it again.
        /// </summary>
        public void AddCustom(String code, String exch)
        {
            if (!m_idxMap.ContainsKey(code))
            {
                AlvofenDll.subscribe(code, 1);
                UIMarketData data = SystemData.Current.FutureMarketPool.Find(code);
                if (data != null)
                {
                    m_idxMap.Add(code, data);
                    m_dataList.Add(data);
                }
            }
        }

        /// <summary>
        /// The break is required: removing from m_dataList inside its own foreach would make the
        /// next iteration throw. Only the first row whose InstrumentID matches is removed.
        /// </summary>
        public void RemoveCustom(String code)
        {
            m_idxMap.Remove(code);
            foreach( UIMarketData data in m_dataList )
            {
                if( code.Equals( data.InstrumentID ) )
                {
                    m_dataList.Remove(data);
                    break;
                }
            }
        }

        private void CreateContextMenu()
        {
            {
                MenuItem mnuItem = new MenuItem();
                mnuItem.Header = "报价下单";
                mnuItem.Click += (object sender, RoutedEventArgs e) =>
                {
                    UIMarketData data = (UIMarketData)this.FutureMarketPanel.DataTable.SelectedItem;

                    if (data != null)
                    {
                        GridTradeWnd wnd = new GridTradeWnd(data.Instrument);
                        wnd.Show();
                    }
                };

                this.FutureMarketPanel.DataTable.ContextMenu.Items.Add(mnuItem);
            }
            {
                MenuItem mnuItem = new MenuItem();
                mnuItem.Header = "添加到自选";
                mnuItem.Click += OnAddCustom;
                this.FutureMarketPanel.DataTable.ContextMenu.Items.Add(mnuItem);
            }
            {
                MenuItem mnuItem = new MenuItem();
                mnuItem.Header = "导出";
                mnuItem.Click += Export_Click;
                this.FutureMarketPanel.DataTable.ContextMenu.Items.Add(mnuItem);
            }
        }

        /// <summary>
        /// Does not touch the table itself. The code is passed to SystemEvent.Current, and the row
        /// disappears only if RemoveCustom is later called for it.
        /// </summary>
        private void OnRemoveCustom(object sender, RoutedEventArgs e)
        {
            UIMarketData data = (UIMarketData)this.FutureMarketPanel.DataTable.SelectedItem;
            if( data != null )
            {
                SystemEvent.Current.delCustomlistener(data.InstrumentID);
            }
        }

        /// <summary>
        /// Passes the code together with its exchange, the same code/exchange pairing that
        /// AddCustom takes.
        /// </summary>
        private void OnAddCustom(object sender, RoutedEventArgs e)
        {
            UIMarketData data = (UIMarketData)this.FutureMarketPanel.DataTable.SelectedItem;
            if( data != null )
            {
                SystemEvent.Current.addCustomlistener(data.InstrumentID, data.ExchangeID);
            }
        }

        /// <summary>
        /// Exports whatever rows the embedded table currently shows.
        /// </summary>
        private void Export_Click(object sender, RoutedEventArgs e)
        {
            Helper.exportFile(FutureMarketPanel.DataTable);
        }
    }
}
