/*
 * A combo box listing the order price types 0 to 3, with names looked up through
 * AlvofenDll.GetPriceTypeName. SelectedValue gives the numeric code, and the box shows the name.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
namespace zaldenex.crystal.cmpt
{
    public class OrderPriceComboBox : ComboBox
    {
        public OrderPriceComboBox()
        {
            List<PriceTypeDefine> list = new List<PriceTypeDefine>();
            list.Add(new PriceTypeDefine() { Name = VellaTro.dll.AlvofenDll.GetPriceTypeName(0), Value = 0 });
            list.Add(new PriceTypeDefine() { Name = VellaTro.dll.AlvofenDll.GetPriceTypeName(1), Value = 1 });
            list.Add(new PriceTypeDefine() { Name = VellaTro.dll.AlvofenDll.GetPriceTypeName(2), Value = 2 });
            list.Add(new PriceTypeDefine() { Name = VellaTro.dll.AlvofenDll.GetPriceTypeName(3), Value = 3 });

            // The list is filled in the constructor, so this box needs no Init call.
            this.ItemsSource = list;
            this.SelectedValuePath = "Value";
            this.DisplayMemberPath = "Name";
        }

        private class PriceTypeDefine
        {
            public string Name { get; set; }

            public int Value { get; set; }
        }
    }
}
