/*
 * Panel holding one simple execution condition: direction, price type, value and unit. Its
 * properties map directly to combo indexes and the value textbox, so each combo's item order must
 * match CondGL, CondPriceType and CondPriceUnit. Changing the price type resets the value and
 * shows or hides the unit box. Disabled locks all four inputs.
 */
using VellaTro.utility;
using System.Windows;
using System.Windows.Controls;

namespace zaldenex
{
    /// <summary>
    /// SimpleExecCondPanel.xaml 的交互逻辑
    /// </summary>
    public partial class SimpleExecCondPanel : UserControl
    {
        public SimpleExecCondPanel()
        {
            InitializeComponent();
        }

        public int CondDirect
        {
            // The index follows CondGL order: 0 is COND_GE and 1 is COND_LE. It is -1 when nothing
            // is selected.
            get => CondDirectComboBox.SelectedIndex;
            set => CondDirectComboBox.SelectedIndex = value;
        }

        public int PriceType
        {
            get => CondPriceTypeComboBox.SelectedIndex;
            set => CondPriceTypeComboBox.SelectedIndex = value;
        }

        public double PriceValue
        {
            get => OpenCondValue.Text.toDouble();
            set => OpenCondValue.Text = value.ToString();
        }

        public int PriceUnit
        {
            get => CondPriceUnitComboBox.SelectedIndex;
            set => CondPriceUnitComboBox.SelectedIndex = value;
        }

        public void Disabled()
        {
            CondDirectComboBox.IsEnabled = false;
            CondPriceTypeComboBox.IsEnabled = false;
            OpenCondValue.IsEnabled = false;
            CondPriceUnitComboBox.IsEnabled = false;
        }

        private void OpenCondTypeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            // SelectionChanged can fire during InitializeComponent, before the controls declared
            // later exist, so it returns until both have been created.
            if (OpenCondValue == null || CondPriceUnitComboBox == null)
            {
                return;
            }

            // Open-price mode resets the value to 0, shows the unit box and selects index 0
            // (COND_PER_UNIT). Limit-price mode resets the value and hides the unit box but keeps
            // its selection. Hidden still reserves the box's layout space.
            if (CondPriceTypeComboBox.SelectedIndex == (int)CondPriceType.COND_OPEN_PRCE)
            {
                OpenCondValue.Text = "0";
                CondPriceUnitComboBox.Visibility = Visibility.Visible;
                CondPriceUnitComboBox.SelectedIndex = 0;
            }
            else if (CondPriceTypeComboBox.SelectedIndex == (int)CondPriceType.COND_LIMIT_PRCE)
            {
                OpenCondValue.Text = "0";
                CondPriceUnitComboBox.Visibility = Visibility.Hidden;
            }
        }

        public enum CondGL
        {
            COND_GE,
            COND_LE
        }
        public enum CondPriceType
        {
            COND_OPEN_PRCE,
            COND_LIMIT_PRCE
        }
        public enum CondPriceUnit
        {
            COND_PER_UNIT,
            COND_POINT_UNIT
        }
    }
}
