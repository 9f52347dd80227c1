/*
 * Page for defining auto-close tasks held by AutoCloseManger. The user picks an account, a scope
 * (all positions, a product or an instrument), a close rate, a time, a price type and order
 * limits. Save then builds a CloseTarget and hands it to the manager. The grid is bound to the
 * manager's TaskList, and its buttons toggle or remove the selected task through the same manager.
 * The two converters format a task's close type and price for that grid.
 */
using VellaTro.utility;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using static VellaTro.utility.Helper;
using static zaldenex.ui_risk.close_risk.AutoCloseManger;

namespace zaldenex.ui_risk.close_risk
{
    /// <summary>
    /// RCAutoClose.xaml 的交互逻辑
    /// </summary>
    public partial class RCAutoClose : Page
    {
        /// <summary>
        /// Tracks the price type chosen in PriceTypeComboBox; Save reads it to decide which text
        /// box supplies the price.
        /// </summary>
        VellaTro.dll.OrderPriceType m_priceType = VellaTro.dll.OrderPriceType.DUI_PRICE;
        public RCAutoClose()
        {
            InitializeComponent();
            CloseType.SelectedIndex = 0;
            // Called directly so the product and instrument panels start in the state for index 0,
            // with both hidden.
            CloseType_SelectionChanged(null, null);

            AutoCloseDataGrid.ItemsSource = AutoCloseManger.Current.TaskList;

            AccountList.Init();
            TradeProductComboBox.Init();
            CodesComboBox.Init();

            // Here and in PriceTypeComboBox_SelectionChanged, the combo index and the enum value
            // are treated as the same number, so the combo items must follow the enum's order.
            PriceTypeComboBox.SelectedIndex = (int)m_priceType;

        }

        private void CloseType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index 0 closes all positions, 1 a product and 2 an instrument; Save_Click relies on
            // the same mapping.
            if (CloseType.SelectedIndex == 0)
            {
                ProductPanel.Visibility = Visibility.Hidden;
                InstrumentPanel.Visibility = Visibility.Hidden;
            }
            else if (CloseType.SelectedIndex == 1)
            {
                ProductPanel.Visibility = Visibility.Visible;
                InstrumentPanel.Visibility = Visibility.Hidden;
            }
            else if (CloseType.SelectedIndex == 2)
            {
                ProductPanel.Visibility = Visibility.Hidden;
                InstrumentPanel.Visibility = Visibility.Visible;
            }
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var account = AccountList.SelectedAccount;

                // The rate must lie in (0, 1]: 0.5 passes, while 0 or 1.2 is rejected with the
                // error message.
                var rate = double.Parse(CloseRate.Text);
                if (rate>1 || rate <= 0)
                {
                    Helper.showErrorMsg("参数输入错误，请重新填写!", Window.GetWindow(this));
                    return;
                }

                var closeTarget = new CloseTarget();
                closeTarget.AccountID = account.AccountId;
                closeTarget.CloseRate = rate;
                // Stored as 24-hour text with the invariant culture, for example 14:55:00,
                // whatever the user's locale.
                closeTarget.CloseTime = CloseTime.Value.ToString("HH:mm:ss", CultureInfo.InvariantCulture);
                closeTarget.Enabled = true;
                if (CloseType.SelectedIndex == 0)
                {
                    closeTarget.CloseType = (int)AutoCloseType.CLOSE_ALL;
                }
                else if (CloseType.SelectedIndex == 1)
                {
                    closeTarget.CloseType = (int)AutoCloseType.CLOSE_PRODUCT;
                    // Only the chosen scope sets Target; for CLOSE_ALL it stays as constructed.
                    closeTarget.Target = TradeProductComboBox.SelectedItem.ToString();
                }
                else if (CloseType.SelectedIndex == 2)
                {
                    var item = CodesComboBox.Instrument;
                    closeTarget.CloseType = (int)AutoCloseType.CLOSE_INSTRUMENT;
                    closeTarget.Target = item.code;
                }

                closeTarget.OrderMaxVol = Helper.toInt(OrderMaxVol.Text);
                closeTarget.OrderPriceType = (int)m_priceType;
                // DUI_PRICE and LAST_PRICE take the value from the append box, which the
                // price-type handler enables for them. LIMIT_PRICE and ANY_PRICE read TbPrice,
                // which is enabled only for LIMIT_PRICE and cleared for ANY_PRICE.
                if (m_priceType == VellaTro.dll.OrderPriceType.DUI_PRICE || m_priceType == VellaTro.dll.OrderPriceType.LAST_PRICE)
                {
                    closeTarget.OrderPriceValue = Helper.toDouble(AppendPriceTB.Text);

                }
                else
                {
                    closeTarget.OrderPriceValue = Helper.toDouble(TbPrice.Text);
                }
                
                closeTarget.OrderTimeout = Helper.toInt(OrderTimeout.Text);
                closeTarget.RetryTimes = Helper.toInt(OrderTimes.Text);

                AutoCloseManger.Current.Add(closeTarget);

            }
            catch (Exception)
            {
                // Any exception above, such as an unparsable rate or a missing product selection,
                // ends here with the same message and adds no task.
                Helper.showErrorMsg("参数输入错误，请重新填写!", Window.GetWindow(this));
            }

        }

        private void EnabledAction_Click(object sender, RoutedEventArgs e)
        {
            if (AutoCloseDataGrid.SelectedIndex < 0)
            {
                return;
            }

            var rowSelected = AutoCloseDataGrid.Items[AutoCloseDataGrid.SelectedIndex] as CloseTarget;

            // The manager changes the task's enabled state. CommitEdit and the Items refresh then
            // make the grid redraw the row with that state.
            AutoCloseManger.Current.EnabledStatus(rowSelected);

            AutoCloseDataGrid.CommitEdit();

            AutoCloseDataGrid.Items.Refresh();

        }

        private void Remove_Click(object sender, RoutedEventArgs e)
        {
            if (AutoCloseDataGrid.SelectedItem == null)
            {
                return;
            }

            var obj = AutoCloseDataGrid.SelectedItem as CloseTarget;

            AutoCloseManger.Current.Remove(obj);            
        }

        private void PriceTypeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Converts the selected index to the enum by numeric value, then enables only the box
            // that price type uses.
            this.m_priceType = (VellaTro.dll.OrderPriceType)Enum.ToObject(typeof(VellaTro.dll.OrderPriceType), PriceTypeComboBox.SelectedIndex);
            switch (m_priceType)
            {
                case VellaTro.dll.OrderPriceType.LIMIT_PRICE:
                    TbPrice.IsEnabled = true;
                    TbPrice.Text = "";
                    // LIMIT_PRICE takes an explicit price, so the append box is cleared and
                    // disabled.
                    AppendPriceTB.IsEnabled = false;
                    AppendPriceTB.Text = "";
                    break;

                case VellaTro.dll.OrderPriceType.DUI_PRICE:
                    TbPrice.IsEnabled = false;
                    TbPrice.Text = "";
                    // Switching between DUI_PRICE and LAST_PRICE, which both use the append box,
                    // keeps its text.
                    AppendPriceTB.IsEnabled = true;
                    break;

                case VellaTro.dll.OrderPriceType.ANY_PRICE:
                    TbPrice.IsEnabled = false;
                    TbPrice.Text = "";
                    AppendPriceTB.IsEnabled = false;
                    AppendPriceTB.Text = "";
                    break;

                case  VellaTro.dll.OrderPriceType.LAST_PRICE:
                    TbPrice.IsEnabled = false;
                    TbPrice.Text = "";
                    AppendPriceTB.IsEnabled = true;
                    break;
           }
        }
    }

    public class CloseTypeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if ((int)value == (int)AutoCloseType.CLOSE_ALL)
            {
                return "所有持仓";
            }
            else if ((int)value == (int)AutoCloseType.CLOSE_PRODUCT)
            {
                return "品种持仓";
            }

            // Any value other than CLOSE_ALL and CLOSE_PRODUCT falls through to the
            // instrument-position label.
            return "合约持仓";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class ClosePriceConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // values[0] is the price type as an int and values[1] the price value. The casts need
            // them boxed as int and double respectively.
            var priceType = (int)values[0];
            if (priceType== (int)VellaTro.dll.OrderPriceType.LIMIT_PRICE)
            {
                return values[1].ToString();
            }
            else if (priceType == (int)VellaTro.dll.OrderPriceType.ANY_PRICE)
            {
                return VellaTro.dll.AlvofenDll.GetPriceTypeName(priceType);
            }
            else
            {
                // For DUI_PRICE, LAST_PRICE and any other type, a zero value shows only the type
                // name. A value of 2 shows the name followed by (2).
                if ((double)values[1]==0)
                {
                    return VellaTro.dll.AlvofenDll.GetPriceTypeName(priceType);
                }
                else
                {
                    return string.Format("{0}({1})", VellaTro.dll.AlvofenDll.GetPriceTypeName(priceType), values[1].ToString());
                }
                
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
