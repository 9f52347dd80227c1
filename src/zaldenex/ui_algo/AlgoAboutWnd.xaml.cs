/*
 * Shows a strategy's help page in its own window. ShowWnd builds the file path, shows an error
 * message and opens nothing if that file is missing, and otherwise creates and shows the window.
 * The constructor only stores the path, and the embedded HtmText control navigates to it once the
 * window has loaded.
 */
using VellaTro.cmpt;
using VellaTro.dll;
using VellaTro.tdcore;
using VellaTro.tdcore.algo;
using VellaTro.utility;

using MahApps.Metro.Controls;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace zaldenex.ui_algo
{
    /// <summary>
    /// AlgoAboutWnd.xaml 的交互逻辑
    /// </summary>
    public partial class AlgoAboutWnd : MetroWindow
    {
        private String m_filePath;
        public AlgoAboutWnd(String fileName)
        {
            InitializeComponent();

            this.Title = "策略说明";
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;

            m_filePath = fileName;
        }

        #region Event

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The stored value is a full local path, so the Uri becomes a file URI for the page.
            HtmText.Navigate(new Uri(m_filePath));
        }

        #endregion

        #region Function

        public static void ShowWnd(String fileName)
        {
            // BaseDirectory normally ends in a separator, so for "a_algo_qs.htm" the result is the
            // base directory followed by about\a_algo_qs.htm.
            string path = string.Format("{0}about\\{1}", AppDomain.CurrentDomain.BaseDirectory, fileName);
            if (!File.Exists(path))
            {
                Helper.showErrorMsg("不存在此策略说明文件!", null);
                return;
            }

            AlgoAboutWnd wnd = new AlgoAboutWnd(path);
            wnd.Show();
        }

        #endregion
    }
}
