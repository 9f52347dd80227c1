/*
 * Shows an HTML document from the about folder under the application base directory in a wide
 * window. Agree sets the INVESTOR_CONFIRM parameter to false, saves it and closes; Refuse closes
 * without changing anything.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using MahApps.Metro.Controls;
using VellaTro.utility;
using VellaTro.cmpt;
using VellaTro.configure;

namespace zaldenex
{
    public partial class InvestorConfirmWnd : MetroWindow
    {
        private const String FILE_NAME = "inverstor_confirm.htm";
        private String m_filePath;

        public InvestorConfirmWnd()
        {
            this.InitializeComponent();
            this.Title = "策略说明";
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            // The base directory is joined to "about\" with no separator added, so the path relies
            // on that directory ending with a backslash.
            this.m_filePath = String.Format("{0}about\\{1}", AppDomain.CurrentDomain.BaseDirectory, FILE_NAME);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Example on a 1920×1080 screen: width 1920 − 10 = 1910, height 720, left 5, top 720 /
            // 4 = 180.
            int bound = 5;
            this.Width = SystemParameters.PrimaryScreenWidth - bound * 2;
            this.Height = SystemParameters.PrimaryScreenHeight * 2 / 3;
            this.Left = bound;
            this.Top = this.Height * 1 / 4;
            this.HtmText.Navigate(new Uri(m_filePath));
        }

        private void Agree_Click(object sender, RoutedEventArgs e)
        {
            ConfirmParam.Current.SetParam(ConfirmType.INVESTOR_CONFIRM, false);
            ConfirmParam.Current.Save();
            this.Close();
        }

        private void Refuse_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
