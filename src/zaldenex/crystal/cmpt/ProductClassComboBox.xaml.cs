/*
 * A combo box listing the keys of SystemData's ProductMap as plain strings, so SelectedItem is the
 * product class name itself. It stays empty until Init is called.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
namespace zaldenex.crystal.cmpt
{
    class ProductClassComboBox : ComboBox
    {
        public void Init()
        {
            List<string> items = new List<string>();
            foreach (string productClass in VellaTro.tdcore.SystemData.Current.ProductMap().Keys)
            {
                items.Add(productClass);
            }

            this.ItemsSource = items;
        }
    }
}
