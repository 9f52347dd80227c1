/*
 * Wraps a four-item combo box and maps between its selected index and an OrderPriceType value.
 * Indexes 0 to 3 stand for ANY_PRICE, LAST_PRICE, OUR_PIRCE and DUI_PRICE, in the order the items
 * are declared in the markup, and both directions fall back to ANY_PRICE and index 0. Selection
 * changes in the inner combo box are passed on to the handler stored in the SelectionChanged
 * property.
 */
using System.Windows;
using System.Windows.Controls;
using VellaTro.tdcore;
using VellaTro.dll;

namespace zaldenex.crystal.cmpt
{
    /// <summary>
    /// PriceTypeCombo2.xaml 的交互逻辑
    /// </summary>
    public partial class PriceTypeCombo2 : UserControl
    {

        /// <summary>
        /// Stores a single handler delegate as a dependency property value; assigning a new one
        /// replaces the previous handler.
        /// </summary>
        public static readonly DependencyProperty SelectionChangedProperty =
           DependencyProperty.Register("SelectionChanged", typeof(SelectionChangedEventHandler), typeof(PriceTypeCombo2));

        public SelectionChangedEventHandler SelectionChanged
        {
            get { return (SelectionChangedEventHandler)GetValue(SelectionChangedProperty); }
            set { SetValue(SelectionChangedProperty, value); }
        }

        public OrderPriceType SelectedPriceType
        {
            get
            {
                // The order of these checks must match the item order in the markup. Reordering
                // the items there changes which value each index returns.
                if (this.PriceTypeCombo.SelectedIndex == 0)
                {
                    return OrderPriceType.ANY_PRICE;
                }
                else if (this.PriceTypeCombo.SelectedIndex == 1)
                {
                    return OrderPriceType.LAST_PRICE;
                }
                else if (this.PriceTypeCombo.SelectedIndex == 2)
                {
                    return OrderPriceType.OUR_PIRCE;
                }
                else if (this.PriceTypeCombo.SelectedIndex == 3)
                {
                    return OrderPriceType.DUI_PRICE;
                }

                // Reached when the index is -1 (nothing selected) or beyond 3, so an empty
                // selection reads as ANY_PRICE.
                return OrderPriceType.ANY_PRICE;
            }

            set
            {
                if (value == OrderPriceType.ANY_PRICE)
                {
                    this.PriceTypeCombo.SelectedIndex = 0;
                }
                else if (value == OrderPriceType.LAST_PRICE)
                {
                    this.PriceTypeCombo.SelectedIndex = 1;
                }
                else if (value == OrderPriceType.OUR_PIRCE)
                {
                    this.PriceTypeCombo.SelectedIndex = 2;
                }
                else if (value == OrderPriceType.DUI_PRICE)
                {
                    this.PriceTypeCombo.SelectedIndex = 3;
                }
                else
                {
                    // Any other enum value selects index 0, so reading the property back then
                    // gives ANY_PRICE instead of the value that was set.
                    this.PriceTypeCombo.SelectedIndex = 0;
                }
            }
        }

        /// <summary>
        ///构造函数
        /// </summary>
        public PriceTypeCombo2()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Passes on the inner combo box's own sender and arguments. Setting SelectedPriceType to a
        /// different value also reaches this method, because it changes the inner selection.
        /// </summary>
        private void PriceTypeCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (SelectionChanged != null)
            {
                SelectionChanged(sender, e);
            }
        }

    }
}
