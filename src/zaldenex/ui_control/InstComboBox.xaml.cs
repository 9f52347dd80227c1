/*
 * A user control that wraps a combo box of the instruments from
 * SystemData.Current.getTradeInstList. Each item is a UIInstrumentData shown by its code. The list
 * is filled in the constructor. Code and Instrument both read and write the same SelectedItem, and
 * Code finds the instrument by its code.
 */
using System.Windows.Controls;
using System.Windows;

using VellaTro.tdcore;
using VellaTro.utility;
using System.Collections.Generic;

namespace zaldenex.ui_control
{
    /// <summary>
    /// InstComboBox.xaml 的交互逻辑
    /// </summary>
    public partial class InstComboBox : UserControl
    {
        /// <summary>
        /// The item list is filled here, so Code and Instrument setters can run right after
        /// construction.
        /// </summary>
        public InstComboBox()
        {
            InitializeComponent();            
            // The handler is called directly instead of waiting for the Loaded event, and it never
            // reads the null event arguments.
            InstComboBox_Loaded(this, null);
        }

        public bool IsEditable
        {
            set
            {
                // IsHitTestVisible follows IsEditable, so a non-editable box also ignores mouse
                // clicks. The property has no getter.
                CodesComboBox.IsEditable = value;
                CodesComboBox.IsHitTestVisible = value;
            }
        }

        public string Code
        {
            get
            {
                var item = CodesComboBox.SelectedItem;
                if (item != null)
                    return ((UIInstrumentData)CodesComboBox.SelectedItem).code;
                // No selection gives an empty string, not null.
                return "";                
            }
            set
            {
                // A WPF selector only selects objects that are in its item list, so findInst must
                // return one of the same instances that getTradeInstList yields.
                CodesComboBox.SelectedItem = SystemData.Current.findInst(value);
            }
        }

        public UIInstrumentData Instrument
        {
            get
            {
                if (CodesComboBox.SelectedItem != null)
                    return (UIInstrumentData)CodesComboBox.SelectedItem; 
                return null;
            }
            set
            {
                CodesComboBox.SelectedItem = value;
            }
        }

        private void InstComboBox_Loaded(object sender, RoutedEventArgs e)
        {
            List<UIInstrumentData> lst = new List<UIInstrumentData>();
            foreach (UIInstrumentData inst in SystemData.Current.getTradeInstList())
                lst.Add(inst);
            
            // SelectedValue gives the instrument's exchId, while the box displays its code.
            CodesComboBox.SelectedValuePath = "exchId";
            CodesComboBox.DisplayMemberPath = "code";
            CodesComboBox.ItemsSource = lst;
        }
    }
}
