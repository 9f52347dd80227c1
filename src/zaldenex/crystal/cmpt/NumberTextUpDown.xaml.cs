/*
 * A text box with up and down buttons for numeric entry. The buttons do not change the number:
 * each raises a bubbling routed event, OnUpClick or OnDownClick, and a listener must read and
 * write Value to step it. Value parses the text on every read, and text edits are passed on
 * through the TextChanged callback.
 */
using System;
using System.Windows;
using System.Windows.Controls;
namespace zaldenex.crystal.cmpt
{
    /// <summary>
    /// NumberTextUpDown.xaml 的交互逻辑
    /// </summary>
    public partial class NumberTextUpDown : UserControl
    {
        /// <summary>
        /// Registered under the name OnUpClick. Because it bubbles, a parent element can also
        /// handle it with AddHandler.
        /// </summary>
        public static readonly RoutedEvent UpClickEvent =
            EventManager.RegisterRoutedEvent("OnUpClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(NumberTextUpDown));

        public static readonly RoutedEvent DownClickEvent =
            EventManager.RegisterRoutedEvent("OnDownClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(NumberTextUpDown));


        public NumberTextUpDown()
        {
            InitializeComponent();
        }

        public double? Value
        {
            get
            {
                double? num = null;
                // Empty text gives null. Text that double.Parse rejects, such as "abc", also gives
                // null, so callers can't tell empty input from invalid input. Parsing follows the
                // current culture's decimal separator.
                if (TextBoxObject.Text.Length <= 0)
                {
                    return null;
                }
                else
                {
                    try
                    {
                        num = double.Parse(TextBoxObject.Text);
                    }
                    catch (System.Exception)
                    {
                        num = null;
                    }
                }

                return num;
            }

            set
            {
                // Null clears the box. Because the text changes, setting Value also invokes the
                // TextChanged callback.
                TextBoxObject.Text = value == null ? "" : value.ToString();
            }
        }
        // Provide CLR accessors for the event 
        public event RoutedEventHandler OnUpClick
        {
            add { AddHandler(UpClickEvent, value); }
            remove { RemoveHandler(UpClickEvent, value); }
        }

        private void UpButton_Click(object sender, RoutedEventArgs e)
        {
            // RaiseEvent makes this control the event source, so handlers see the control rather
            // than the inner button.
            RoutedEventArgs newEventArgs = new RoutedEventArgs(NumberTextUpDown.UpClickEvent);
            RaiseEvent(newEventArgs);
        }

        // Provide CLR accessors for the event 
        public event RoutedEventHandler OnDownClick
        {
            add { AddHandler(DownClickEvent, value); }
            remove { RemoveHandler(DownClickEvent, value); }
        }

        private void DownButton_Click(object sender, RoutedEventArgs e)
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(NumberTextUpDown.DownClickEvent);
            RaiseEvent(newEventArgs);
        }

        #region TextChanged
        /// <summary>
        /// Holds one listener at a time, and it receives the raw text rather than the parsed
        /// number.
        /// </summary>
        public System.Action<string> TextChanged
        {
            get;
            set;
        }
        private void TextBoxObject_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (TextChanged != null)
            {
                TextChanged(TextBoxObject.Text);
            }
        }
        #endregion

    }
}
