/*
 * An about window that shows the running assembly's version with the assembly file's last write
 * time, and opens the home page link in the system's default handler.
 */
using System;
using MahApps.Metro.Controls;
using System.Windows;
using VellaTro.utility;

namespace zaldenex
{
    /// <summary>
    /// Interaction logic for About.xaml
    /// </summary>
    public partial class About : MetroWindow
    {
        public About()
        {
            this.InitializeComponent();

            this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
          
            Version currentVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            //获取控件库的最新修改时间
            string updateTime = System.IO.File.GetLastWriteTime(this.GetType().Assembly.Location).ToString();
            VerLabel.Content = String.Format("{0} - {1}", currentVersion.ToString(), updateTime);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void OpenMainPage_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            // Starts the link through the shell so the default handler opens it; marking the event
            // handled stops WPF from navigating by itself.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(OpenMainPage.NavigateUri.ToString()) { UseShellExecute = true });
            e.Handled = true;
        }
      
    }
}
