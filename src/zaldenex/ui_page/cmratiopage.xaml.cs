/*
 * Shows the commission and margin ratios for one account, one grid row per instrument code. On
 * start it fills the instrument picker and asks AlvofenDll to load the stored ratios through
 * callbacks. It also registers for pushed updates from SystemEvent. Both sources go through
 * updateCommission and updateMargin, which merge into the same row list, so a code's commission
 * and margin end up on one row. Picking a grid row selects the matching instrument, which the
 * query buttons and the fee calculator then use.
 */
namespace zaldenex.ui_page {
    using VellaTro.dll;
    using VellaTro.tdcore;
    using VellaTro.utility;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    
    
    /// <summary>
    /// CMRatioPage
    /// </summary>
    public partial class CMRatioPage : System.Windows.Controls.Page {
        
        string m_accId;
        
        private List<UIInstrumentData> m_items = new List<UIInstrumentData>();
        
        /// <summary>
        /// This is the grid's data source, holding at most one entry per code, and it is changed
        /// only through updateCommission and updateMargin.
        /// </summary>
        private ObservableCollection<UIInstrumentCMRatio> m_codes = new ObservableCollection<UIInstrumentCMRatio>();
        
        public CMRatioPage(string accId) {
            this.m_accId = accId;
            this.InitializeComponent();
            this.m_items = SystemData.Current.getTradeInstList();
            this.codesComboBox.SelectedValuePath = "exchId";
            this.codesComboBox.DisplayMemberPath = "code";
            this.codesComboBox.ItemsSource = this.m_items;
            // The native callbacks are wrapped into UI objects and fed into the same merge path as
            // the pushed updates.
            AlvofenDll.loadCommssionRatio(this.m_accId, new VellaTro.dll.AlvofenDll.UpdateCommissionRatioCallBack(this.onCommissionRatioLoaded));
            AlvofenDll.loadMarginRatio(this.m_accId, new VellaTro.dll.AlvofenDll.UpdateMarginRatioCallBack(this.onMarginRatioLoaded));
            this.CMDataGrid.LoadingRow += new EventHandler<DataGridRowEventArgs>(this.onDataGridLoadingRow);
            this.CMDataGrid.ItemsSource = this.m_codes;
            SystemEvent.Current.commissionlistener.registry(new Action<string, VellaTro.tdcore.UICommissionRatio>(this.updateCommission));
            SystemEvent.Current.marginlistener.registry(new Action<string, VellaTro.tdcore.UIMarginRatio>(this.updateMargin));
        }
        
        /// <summary>
        /// A row is matched on code alone; exchange ID and accId are not compared. An existing row
        /// is updated in place and the method returns before adding. Otherwise a new row is
        /// appended, and the grid sees it through the ObservableCollection.
        /// </summary>
        void updateCommission(string accId, UICommissionRatio ratio) {
            VellaTro.tdcore.UIInstrumentCMRatio item;
            foreach (UIInstrumentCMRatio ratio1 in this.m_codes) {
                if (ratio1.code == ratio._commission.code) {
                    ratio1.updateCommission(ratio);
                    return;
                }
            }
            item = new VellaTro.tdcore.UIInstrumentCMRatio();
            item.code = ratio._commission.code;
            item.exchId = ratio._commission.exchId;
            item.updateCommission(ratio);
            this.m_codes.Add(item);
        }
        
        /// <summary>
        /// This mirrors updateCommission for margin data. A code that already has a commission row
        /// gets its margin filled into that same row.
        /// </summary>
        void updateMargin(string accId, UIMarginRatio ratio) {
            VellaTro.tdcore.UIInstrumentCMRatio item;
            foreach (UIInstrumentCMRatio ratio1 in this.m_codes) {
                if (ratio1.code == ratio._margin.code) {
                    ratio1.updateMargin(ratio);
                    return;
                }
            }
            item = new VellaTro.tdcore.UIInstrumentCMRatio();
            item.code = ratio._margin.code;
            item.exchId = ratio._margin.exchId;
            item.updateMargin(ratio);
            this.m_codes.Add(item);
        }
        
        /// <summary>
        /// Nothing is queried without a selection. The request sends the selected item's code and
        /// exchId, and no reply is handled in this method.
        /// </summary>
        private void doQryCommission(object sender, RoutedEventArgs e) {
            if ((this.codesComboBox.SelectedItem == null)) {
                return;
            }
            VellaTro.tdcore.UIInstrumentData val = this.codesComboBox.SelectedItem as UIInstrumentData;
            AlvofenDll.qryCommssionRatio(this.m_accId, val.code, val.exchId);
        }
        
        private void doQryMargin(object sender, RoutedEventArgs e) {
            if ((this.codesComboBox.SelectedItem == null)) {
                return;
            }
            VellaTro.tdcore.UIInstrumentData val = this.codesComboBox.SelectedItem as UIInstrumentData;
            AlvofenDll.qryMarginRatio(this.m_accId, val.code, val.exchId);
        }
        
        private void Export_Click(object sender, RoutedEventArgs e) {
            Helper.exportFile(this.CMDataGrid);
        }
        
        private void CMDataGrid_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
            VellaTro.tdcore.UIInstrumentCMRatio cmRatio = ((VellaTro.tdcore.UIInstrumentCMRatio)(this.CMDataGrid.SelectedItem));
            if ((cmRatio != null)) {
                VellaTro.tdcore.UIInstrumentData val;
                int nIndex = 0;
                // nIndex ends at the position of the first item whose code matches. If none
                // matches it ends at Count: with 3 items and no match it becomes 3, and the
                // selection is cleared to -1.
                for (int i = 0; (i < this.m_items.Count); i++) {
                    val = this.m_items[i];
                    if ((val.code == cmRatio.code)) {
                        break;
                    }
                    nIndex = (nIndex + 1);
                }
                this.codesComboBox.SelectedIndex = ((nIndex < this.m_items.Count) ? nIndex : -1);
            }
        }
        
        private void Calc_Click(object sender, RoutedEventArgs e) {
            VellaTro.tdcore.UIInstrumentCMRatio cmRatio = ((VellaTro.tdcore.UIInstrumentCMRatio)(this.CMDataGrid.SelectedItem));
            if ((cmRatio != null)) {
                // The calculator opens modally with the selected row and is owned by the window
                // that hosts this page.
                System.Windows.Window window = new FeeCalcWnd(cmRatio) ;
                window.Owner = System.Windows.Window.GetWindow(this);
                window.ShowDialog();
            }
        }
        
        void onDataGridLoadingRow(object sender, DataGridRowEventArgs e) {
            // The row header shows a 1-based number: index 0 is shown as 1.
            e.Row.Header = (e.Row.GetIndex() + 1);
        }
        
        void onCommissionRatioLoaded(string accountId, ref VellaTro.dll.AlvofenDll.CommissionRatio ratio) {
            this.updateCommission(accountId, new VellaTro.tdcore.UICommissionRatio(ref ratio));
        }
        
        void onMarginRatioLoaded(string accountId, ref VellaTro.dll.AlvofenDll.MarginRatio ratio) {
            this.updateMargin(accountId, new VellaTro.tdcore.UIMarginRatio(ref ratio));
        }
    }
}
