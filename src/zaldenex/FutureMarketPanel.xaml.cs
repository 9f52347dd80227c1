/*
 * Shows a user watch list of futures quotes in DataTable and keeps it in step with a CustomProduct
 * file. Init stores the trading account, opens the file at the given path and re-adds each saved
 * code that SystemData still knows; Add and Remove then update m_idxMap, the bound m_dataList and
 * the file together. The context menu opens order entry, the add dialog, removal and export, and a
 * double click reports the row's InstrumentID through CodeSelectedEvent. Init has to run before
 * Add or Remove, because both write to m_customProduct, which Init creates.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using VellaTro.dll;
using VellaTro.tdcore;
using VellaTro.configure;
using zaldenex.ui_algo;

namespace zaldenex
{
    public partial class FutureMarketPanel : UserControl
    {
        private FutTradeAccount m_account;

        private CustomProduct m_customProduct;

        /// <summary>
        /// Lookup of rows already shown, keyed by InstrumentID, which Add checks to skip
        /// duplicates.
        /// </summary>
        private Dictionary<string, UIMarketData> m_idxMap = new Dictionary<string, UIMarketData>();
        /// <summary>
        /// Bound to DataTable, so adding or removing items here updates the grid.
        /// </summary>
        private ObservableCollection<UIMarketData> m_dataList = new ObservableCollection<UIMarketData>();

        /// <summary>
        /// 当品种被选中时触发，返回一个code值
        /// </summary>
        public Action<string> CodeSelectedEvent;

        public FutureMarketPanel()
        {
            this.InitializeComponent();

            this.DataTable.LoadingRow += (sender, e) =>
            {
                // Row headers are 1-based; for example, the row at index 0 shows 1.
                e.Row.Header = e.Row.GetIndex() + 1;
            };
            this.DataTable.ItemsSource = m_dataList;

            MenuItem mi = new MenuItem();
            mi.Header = "报价下单";
            mi.Click += (a, b) =>
            {
                UIMarketData selected = (UIMarketData)DataTable.SelectedItem;
                if (null != selected)
                {
                    // Order entry opens only after Init has supplied an account; otherwise the
                    // click does nothing.
                    if (null != m_account)
                    {
                        GridTradeWnd tt = new GridTradeWnd(selected.Instrument, m_account);
                        tt.Show();
                    }
                }
            };
            this.DataTable.ContextMenu.Items.Add(mi);

            mi = new MenuItem();
            mi.Header = "添加自选";
            mi.Click += (a, b) =>
            {
                // Passing Add as the handler makes the dialog feed each pick straight into this
                // panel instead of registering a global listener.
                var addWindow = new CustomAddWnd(this.Add);
                addWindow.Owner = Window.GetWindow(this);
                addWindow.ShowDialog();
            };
            this.DataTable.ContextMenu.Items.Add(mi);

            mi = new MenuItem();
            mi.Header = "删除自选";
            mi.Click += (a, b) =>
            {
                UIMarketData selected = (UIMarketData)DataTable.SelectedItem;
                if (null != selected)
                {
                    this.Remove(selected.InstrumentID);
                }
            };
            this.DataTable.ContextMenu.Items.Add(mi);

            mi = new MenuItem();
            mi.Header = "导出";
            mi.Click += (a, b) =>
            {
                VellaTro.utility.Helper.exportFile(DataTable);
            };
            this.DataTable.ContextMenu.Items.Add(mi);
        }

        public void Init(FutTradeAccount account, string path)
        {
            m_account = account;
            m_customProduct = new CustomProduct(path);
            // Only the keys of the loaded dictionary are used, and codes that SystemData cannot
            // find are skipped.
            Dictionary<string, string> productList = m_customProduct.load();
            foreach (var p in productList)
            {
                var instrumentData = SystemData.Current.findInst(p.Key);
                if (instrumentData != null)
                {
                    this.Add(instrumentData);
                }
            }
        }

        public void Add(UIInstrumentData instrumentData)
        {
            // A code already in the map is ignored, and a code with no entry in FutureMarketPool
            // is not added, subscribed or saved.
            if (m_idxMap.ContainsKey(instrumentData.code) == false)
            {
                var md = SystemData.Current.FutureMarketPool.Find(instrumentData.code);
                if (md != null)
                {
                    m_idxMap.Add(md.InstrumentID, md);
                    m_dataList.Add(md);
                    AlvofenDll.subscribe(instrumentData.code, 1);

                    // Records the code and exchange in the custom product file that Init reads
                    // back.
                    m_customProduct.add(md.InstrumentID, md.ExchangeID, true);
                }
            }
        }

        private void Remove(string code)
        {
            // Only the first row with a matching InstrumentID is removed, and the break stops the
            // foreach from continuing over the changed collection; the file entry is removed even
            // when no row matched.
            m_idxMap.Remove(code);
            foreach (UIMarketData marketData in m_dataList)
            {
                if (code.Equals(marketData.InstrumentID))
                {
                    m_dataList.Remove(marketData);
                    break;
                }
            }
            m_customProduct.remove(code, true);
        }

        private void DataTable_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                //触发双击事件通知其它地方
                if (this.CodeSelectedEvent != null)
                {
                    UIMarketData selected = (UIMarketData)DataTable.SelectedItem;
                    if (null != selected)
                    {
                        this.CodeSelectedEvent(selected.InstrumentID);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception thrown by the event handler is shown as its stack trace instead of
                // propagating.
                VellaTro.utility.Helper.showErrorMsg(ex.StackTrace);
            }
        }
    }
}
