/*
 * Option quote table control. GetExpireDateComboBox finds the ComboBox named ExpireDateList by
 * searching DataTable's visual tree.
 */
using VellaTro.tdcore;
using VellaTro.utility;
using System.Windows;
using System.Windows.Controls;

namespace zaldenex
{
    /// <summary>
    /// OptionTMarketTable.xaml 的交互逻辑
    /// </summary>
    public partial class OptionTMarketTable : UserControl
    {
        public OptionTMarketTable()
        {
            InitializeComponent();
        }

        public ComboBox GetExpireDateComboBox()
        {
            return UIHelper.GetVisualChild<ComboBox>(DataTable, v => v.Name == "ExpireDateList");
        }
    }
}
