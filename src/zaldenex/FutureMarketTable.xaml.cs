/*
 * Grid control whose row headers show one-based row numbers, set as each row loads, so recycled
 * rows get their current index.
 */
using VellaTro.tdcore;
using System.Windows;
using System.Windows.Controls;

namespace zaldenex
{
    /// <summary>
    /// FutureMarketTable.xaml 的交互逻辑
    /// </summary>
    public partial class FutureMarketTable : UserControl
    {
        public FutureMarketTable()
        {
            InitializeComponent();
            DataTable.LoadingRow += (s, e) =>
            {
                e.Row.Header = e.Row.GetIndex() + 1;
            };

        }
    }
}
