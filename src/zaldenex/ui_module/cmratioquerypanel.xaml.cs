/*
 * Shows commission and margin ratios per instrument for one account, merging both into one
 * UIInstrumentCMRatio row per code. Init fills the instrument combo box, loads ratios through
 * callbacks and registers listeners on SystemEvent. All of these paths lead into updateCommission
 * or updateMargin, which update an existing row or append one to m_codes, the grid's source. The
 * query buttons request a ratio for the instrument selected in the combo box. Selecting a grid row
 * moves the combo box to the same code, and Calc opens a fee window for the selected row.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using VellaTro.dll;
using VellaTro.tdcore;
using VellaTro.utility;

namespace zaldenex.ui_module
{
    /// <summary>
    /// CMRatioQueryPanel.xaml 的交互逻辑
    /// </summary>
    public partial class CMRatioQueryPanel : UserControl
    {
        string m_accId;

        List<UIInstrumentData> m_items = new List<UIInstrumentData>();

        /// <summary>
        /// Observable, so rows appended by the update methods appear in CMDataGrid at once.
        /// </summary>
        System.Collections.ObjectModel.ObservableCollection<UIInstrumentCMRatio> m_codes = new System.Collections.ObjectModel.ObservableCollection<UIInstrumentCMRatio>();
        public CMRatioQueryPanel()
        {
            InitializeComponent();
        }

        public void Init(string accId)
        {
            m_accId = accId;

            m_items = SystemData.Current.getTradeInstList();
            // Items are UIInstrumentData: the list shows each code, while SelectedValue yields the
            // exchange id.
            codesComboBox.SelectedValuePath = "exchId";
            codesComboBox.DisplayMemberPath = "code";
            codesComboBox.ItemsSource = m_items;

            // Loaded ratios and ratios pushed later through the listeners pass through the same
            // update methods, so a code reached by both paths keeps a single row.
            AlvofenDll.loadCommssionRatio(m_accId, onCommissionRatio);
            AlvofenDll.loadMarginRatio(m_accId, onMarginRatio);

            CMDataGrid.LoadingRow += onDataGridLoadingRow;
            CMDataGrid.ItemsSource = m_codes;

            SystemEvent.Current.commissionlistener.registry((string accountId, UICommissionRatio ratio) =>
            {
                updateCommission(accountId, ratio);
            });

            SystemEvent.Current.marginlistener.registry((string accountId, UIMarginRatio ratio) =>
            {
                updateMargin(accountId, ratio);
            });


        }



        private void updateCommission(string accId,UICommissionRatio ratio)
        {
            // Rows match on code alone. The first match gets the commission and the scan stops;
            // with no match, a new row takes its code and exchange id from the ratio and has only
            // the commission applied.
            foreach (var code in m_codes)
            {
                if (code.code == ratio._commission.code)
                {
                    code.updateCommission(ratio);
                    return;
                }
            }

            UIInstrumentCMRatio all = new UIInstrumentCMRatio();
            all.code = ratio._commission.code;
            all.exchId = ratio._commission.exchId;
            all.updateCommission(ratio);

            m_codes.Add(all);
        }

        /// <summary>
        /// This is the same merge as updateCommission, applied to margin. A code first seen here
        /// gets a row with only margin applied, and a later commission for that code fills in the
        /// rest.
        /// </summary>
        private void updateMargin(string accId, UIMarginRatio ratio)
        {
            foreach (var code in m_codes)
            {
                if (code.code == ratio._margin.code)
                {
                    code.updateMargin(ratio);
                    return;
                }
            }

            UIInstrumentCMRatio all = new UIInstrumentCMRatio();
            all.code = ratio._margin.code;
            all.exchId = ratio._margin.exchId;
            all.updateMargin(ratio);

            m_codes.Add(all);
        }

        private void doQryCommission(object sender, RoutedEventArgs e)
        {
            if (codesComboBox.SelectedItem == null)
            {
                return;
            }

            var data = codesComboBox.SelectedItem as UIInstrumentData;

            AlvofenDll.qryCommssionRatio(m_accId, data.code, data.exchId);

        }

        private void doQryMargin(object sender, RoutedEventArgs e)
        {
            if (codesComboBox.SelectedItem == null)
            {
                return;
            }

            var data = codesComboBox.SelectedItem as UIInstrumentData;

            AlvofenDll.qryMarginRatio(m_accId, data.code, data.exchId);

        }

        private void Export_Click(object sender, RoutedEventArgs e)
        {
            Helper.exportFile(CMDataGrid);
        }

        private void CMDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var item = (UIInstrumentCMRatio)CMDataGrid.SelectedItem;
            if (item != null)
            {
                // When no instrument has the row's code, index ends equal to m_items.Count. With 3
                // instruments and no match it is 3, which maps to -1 and clears the combo
                // selection.
                int index = 0;

                foreach (var code in m_items)
                {
                    if (code.code == item.code)
                    {
                        break;
                    }
                    index++;
                }

                codesComboBox.SelectedIndex = index < m_items.Count ? index : -1;

            }
        }

        private void Calc_Click(object sender, RoutedEventArgs e)
        {
            var item = (UIInstrumentCMRatio)CMDataGrid.SelectedItem;
            if (item != null)
            {
                var wnd = new FeeCalcWnd(item);
                
                wnd.Owner = Window.GetWindow(this);
                wnd.ShowDialog();
            }
        }

        private void onDataGridLoadingRow(object sender, DataGridRowEventArgs e)
        {
            // GetIndex is zero-based, so the first row gets the header 1.
            e.Row.Header = e.Row.GetIndex() + 1;
        }
        private void onCommissionRatio(string accountId, ref AlvofenDll.CommissionRatio ratio)
        {
            updateCommission(accountId, new UICommissionRatio(ref ratio));
        }

        private void onMarginRatio(string accountId, ref AlvofenDll.MarginRatio ratio)
        {
            updateMargin(accountId, new UIMarginRatio(ref ratio));
        }
    }
}
