/*
 * Centred window that lists instrument data in a grid with numbered rows and an export action. The
 * caller's list is copied into an ObservableCollection, so the grid follows changes to that
 * collection rather than to the caller's list.
 */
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
    /// InstrumentWnd.xaml 的交互逻辑
    /// </summary>
    public partial class InstrumentWnd : MetroWindow
    {
        private ObservableCollection<UIInstrumentData> m_dataList = new ObservableCollection<UIInstrumentData>();
        public InstrumentWnd(List<UIInstrumentData> list)
        {
            InitializeComponent();
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            foreach (var v in list)
            {
                m_dataList.Add(v);
            }
            instGrid.ItemsSource = m_dataList;

            instGrid.LoadingRow += onDataGridLoadingRow;
        }

        private void onDataGridLoadingRow(object sender, DataGridRowEventArgs e)
        {
            // GetIndex is zero-based, so the first row's header reads 1.
            e.Row.Header = e.Row.GetIndex() + 1;
        }

        private void Export_Click(object sender, RoutedEventArgs e)
        {
            instGrid.exportFile();
        }
    }
}
