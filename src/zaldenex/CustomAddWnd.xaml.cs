/*
 * Lets the user pick one instrument from codesComboBox and hands it to a handler supplied by the
 * caller, or, when no handler was given, registers it with SystemEvent.Current as a custom
 * listener.
 */
using System;
using System.Windows;
using VellaTro.tdcore;

namespace zaldenex
{
    /// <summary>
    /// CustomAddWnd.xaml 的交互逻辑
    /// </summary>
    public partial class CustomAddWnd
    {
        Action<UIInstrumentData> m_handler;

        public CustomAddWnd(Action<UIInstrumentData> handler=null)
        {
            this.m_handler = handler;

            this.InitializeComponent();

            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;

            this.codesComboBox.Init();
        }

        private void BtCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void BtAdd_Click(object sender, RoutedEventArgs e)
        {
            if (this.codesComboBox.Instrument != null)
            {
                if (this.m_handler != null)
                {
                    // With a handler the method returns before Close, so the window stays open;
                    // with no instrument selected it just closes.
                    this.m_handler(this.codesComboBox.Instrument);
                    return;
                }
                else
                {
                    SystemEvent.Current.addCustomlistener(this.codesComboBox.Instrument.code, this.codesComboBox.Instrument.exchName);
                }
            }            
            this.Close();
        }
    }
}
