/*
 * Exposes the order parameter inputs (price type, price value, max volume and timeout) as typed
 * properties, and shows or hides the price value box to suit the chosen price type.
 */
using System.Windows;
using System.Windows.Controls;
using VellaTro.utility;

namespace zaldenex
{
    /// <summary>
    /// OrderParamPanel.xaml 的交互逻辑
    /// </summary>
    public partial class OrderParamPanel : UserControl
    {
        public OrderParamPanel()
        {
            InitializeComponent();
        }

        #region 自定义属性

        /// <summary>
        /// Write-only switch; turning off hit testing blocks mouse selection in the combo box, and
        /// the other three inputs are disabled.
        /// </summary>
        public bool IsEditable
        {
            set
            {
                PriceTypeComboBox.IsEditable = value;
                PriceTypeComboBox.IsHitTestVisible = value;
                PriceTypeVaule.IsEnabled = value;
                OrderMaxVolume.IsEnabled = value;
                OrderTimeout.IsEnabled = value;
            }
        }

        public int OrderPriceType
        {
            // The getter parses the selected item's Tag, while the setter takes a list index, so a
            // value read back equals the one set only when each item's Tag matches its position.
            get { return Helper.toInt(((ComboBoxItem)PriceTypeComboBox.SelectedItem).Tag.ToString()); }
            set { PriceTypeComboBox.SelectedIndex = value; }
        }
        public double PriceVaule
        {
            get { return Helper.toDouble(PriceTypeVaule.Text); }
            set { PriceTypeVaule.Text = value.ToString(); }
        }
        public int MaxVolume
        {
            get { return Helper.toInt(OrderMaxVolume.Text); }
            set { OrderMaxVolume.Text = value.ToString(); }
        }
        public int Timeout
        {
            get { return Helper.toInt(OrderTimeout.Text); }
            set { OrderTimeout.Text = value.ToString(); }
        }

        #endregion

        #region XAML逻辑事件

        private void PriceTypeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged can fire while InitializeComponent is still building the control,
            // before these elements exist, so the handler returns early in that case.
            if (this.PriceTypeUnitLabel == null || this.PriceTypeVaule == null)
            {
                return;
            }
            // Index 0 shows the value box with no unit, index 2 hides the value box, and any other
            // index, such as 1, shows it with a 点 label.
            if (PriceTypeComboBox.SelectedIndex == 0)
            {
                PriceTypeUnitLabel.Content = "";
                PriceTypeVaule.Visibility = Visibility.Visible;
            }
            else if (PriceTypeComboBox.SelectedIndex == 2)
            {
                PriceTypeUnitLabel.Content = "";
                PriceTypeVaule.Visibility = Visibility.Collapsed;
            }
            else
            {
                PriceTypeUnitLabel.Content = "点";
                PriceTypeVaule.Visibility = Visibility.Visible;
            }
        }

        #endregion
    }

}
