/*
 * A picker with separate hour and minute text boxes that exchanges its time as an "HH:mm" string.
 * Each typed input is filtered as it arrives, and the getter parses and range-checks the full
 * values, throwing on bad text.
 */
using VellaTro.utility;
using System;
using System.Windows.Controls;
using System.Windows.Input;

namespace zaldenex.ui_control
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

        public string HourMinTime
        {
            get
            {
                // int.Parse throws on an empty or non-numeric box. Hour "7" and minute "5" give
                // "07:05".
                int hour = int.Parse(HourTB.Text);
                int minute = int.Parse(MinuteTB.Text);

                if (hour >= 24 || minute >= 60)
                    throw new Exception("时间格式错误，请输入正确的时间格式！");

                return string.Format("{0:D2}:{1:D2}", hour, minute);
            }
            set
            {
                // The setter needs one colon and copies both parts as they are, with no padding or
                // range checks, so "8:5" shows 8 and 5.
                string[] timeSplit = value.Split(':');
                HourTB.Text = timeSplit[0];
                MinuteTB.Text = timeSplit[1];
            }
        }


        private void HourTB_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            try
            {
                int value = int.Parse(e.Text);
                // Each typed input is checked alone: a non-digit fails int.Parse and is blocked,
                // and so is a third character. A value such as 99, typed one digit at a time, is
                // caught later by the HourMinTime getter.
                e.Handled = (HourTB.Text.Length > 1) || (value >= 24 || value < 0);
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
                int value = int.Parse(e.Text);
                // The minute box uses the same filter, and the getter checks the full value
                // against 0–59.
                e.Handled = (MinuteTB.Text.Length > 1) || (value >= 60 || value < 0);
            }
            catch (Exception)
            {
                e.Handled = true;
            }
        }
    }
}
