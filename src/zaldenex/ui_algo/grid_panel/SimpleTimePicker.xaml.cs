/*
 * Lets the user type an hour and a minute into two digit-only text boxes and turns them into an
 * HH:mm string, or into an empty string when no time is set.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace zaldenex.ui_algo.grid_panel
{
    /// <summary>
    /// SimpleTimePicker.xaml 的交互逻辑
    /// </summary>
    public partial class SimpleTimePicker : UserControl
    {
        public SimpleTimePicker()
        {
            InitializeComponent();
            HourTB.Text = "00";
            MinuteTB.Text = "00";
        }

        /// <summary>
        /// Both boxes blank gives an empty string; if only one is blank, int.Parse throws a
        /// FormatException. An hour of 24 or more, or a minute of 60 or more, throws. Example: 9
        /// and 5 give 09:05, while 0 and 0 give an empty string, the same as blank.
        /// </summary>
        public string HourMinTime
        {
            get
            {
                if (HourTB.Text.Trim().Length == 0 && MinuteTB.Text.Trim().Length == 0)
                {
                    return "";
                }
                int hour = int.Parse(this.HourTB.Text.Trim());
                int minute = int.Parse(this.MinuteTB.Text.Trim());
                if (hour >= 24 || minute >= 60)
                {
                    throw new Exception("时间格式错误，请输入正确的时间格式！");
                }
                if (hour != 0 || minute != 0)
                {
                    return String.Format("{0:D2}:{1:D2}", hour, minute);
                }
                return "";
            }
            set
            {
                // Values longer than one character are split on a colon and must contain one, or
                // vs[1] throws. The parts are stored unpadded, so 9:30 shows 9 and 30. Shorter
                // values clear both boxes.
                if (value.Length > 1)
                {
                    var vs = value.Split(':');
                    HourTB.Text = vs[0];
                    MinuteTB.Text = vs[1];
                }
                else
                {
                    HourTB.Text = "";
                    MinuteTB.Text = "";
                }
            }
        }

        private void HourTB_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            try
            {
                // Setting Handled drops the typed text, so any input that contains a non-digit
                // never reaches the box.
                if (!System.Text.RegularExpressions.Regex.IsMatch(e.Text, @"^[0-9]+$"))
                {
                    e.Handled = true;
                }
            }
            catch (Exception)
            {
                e.Handled = true;
            }

        }

        private void MinuteTB_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            try
            {
                if (!System.Text.RegularExpressions.Regex.IsMatch(e.Text, @"^[0-9]+$"))
                {
                    e.Handled = true;
                }
            }
            catch (Exception)
            {
                e.Handled = true;
            }
        }
    }
}
