/*
 * Wraps a Windows Forms date-time picker for WPF and exposes its value both as a DateTime and as
 * whole seconds from the 1970 epoch converted to local time. An empty state is represented by the
 * epoch value with a blank custom format. Clear, a zero Timestamp and backspace all produce this
 * state, and any later value change shows the date again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;

namespace zaldenex
{
    public partial class CDateTimePicker : System.Windows.Controls.UserControl
    {
        public CDateTimePicker()
        {
            InitializeComponent();
            // Detaching before attaching keeps one subscription per handler. The handlers are
            // static and act on the sender, so they never touch this wrapper's fields.
            WFIDateTimePicker.ValueChanged -= DateTimePicker_ValueChanged;
            WFIDateTimePicker.ValueChanged += DateTimePicker_ValueChanged;
            WFIDateTimePicker.KeyPress -= DateTimePicker_KeyPress;
            WFIDateTimePicker.KeyPress += DateTimePicker_KeyPress;
        }

        public DateTime DateTime
        {
            get { return WFIDateTimePicker.Value; }
            set { WFIDateTimePicker.Value = value; }
        }

        /// <summary>
        /// Seconds between the shown value and the epoch, both taken in local time. For example,
        /// setting 60 shows the epoch plus one minute, and reading it back gives 60.
        /// </summary>
        public Int64 Timestamp {
            get {
                DateTime startTime = TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 1, 1));
                return (long)(DateTime - startTime).TotalSeconds;
            }
            set {
                // Zero is the empty value and clears the picker. Reading Timestamp after Clear
                // gives 0 again because the value is the epoch itself.
                if (value == 0) {
                    Clear();
                } else {
                    System.DateTime startTime = TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 1, 1));
                    this.DateTime = startTime.AddSeconds(value);
                }
            }
        }

        /// <summary>
        /// The value is set first because that can raise ValueChanged, whose handler restores the
        /// visible format. The blank format applied afterwards therefore wins.
        /// </summary>
        public void Clear()
        {
            this.DateTime = TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 1, 1));
            this.WFIDateTimePicker.Format = DateTimePickerFormat.Custom;
            this.WFIDateTimePicker.CustomFormat = " ";
        }

        /// <summary>
        /// Any value change makes the date visible again in yyyy-MM-dd HH:mm:ss form and unchecks
        /// the picker.
        /// </summary>
        public static void DateTimePicker_ValueChanged(object sender, EventArgs e)
        {
            DateTimePicker instance = (DateTimePicker)sender;
            instance.Format = DateTimePickerFormat.Custom;
            instance.CustomFormat = "yyyy-MM-dd HH:mm:ss";
            instance.Checked = false;
        }

        public static void DateTimePicker_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            // KeyChar 8 is backspace. It clears the picker the same way as Clear: value first,
            // blank format last.
            if (e.KeyChar == 8) {
                DateTimePicker instance = (DateTimePicker)sender;
                instance.Value = TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 1, 1));
                instance.Format = DateTimePickerFormat.Custom;
                instance.CustomFormat = " ";
            }
        }
    }
}
