/*
 * Shows the shared risk log list in a window registered with WndManager under WND_ID, and removes
 * the registration on close. Each change to the list scrolls the view to the bottom, keeping the
 * newest entry visible. The last grid column is resized to fill the width the other columns leave.
 * Buttons toggle always-on-top and open the full log file.
 */
using VellaTro.cmpt;
using VellaTro.utility;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace zaldenex.ui_risk
{
    /// <summary>
    /// 风控日志界面
    /// </summary>
    public partial class RiskLogWnd : MahApps.Metro.Controls.MetroWindow
    {
        public static string WND_ID = "RiskLogWnd";
        public RiskLogWnd()
        {
            WndManager.AddWnd(WND_ID,this);
            InitializeComponent();
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            this.listView.ItemsSource = RiskLogRecords.Current.Records;
            ((INotifyCollectionChanged)this.listView.Items).CollectionChanged+=(sender,e)=> {
                if (VisualTreeHelper.GetChildrenCount(listView) > 0)
                {
                    ((ScrollViewer)VisualTreeHelper.GetChild((Border)VisualTreeHelper.GetChild(listView, 0), 0)).ScrollToBottom();
                }
            };
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            WndManager.RemoveWnd(WND_ID);
            base.OnClosing(e);
        }

        private void ListView_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateColumnsWidth(sender as ListView);
        }

        private void ListView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateColumnsWidth(sender as ListView);
        }

        /// <summary>
        /// Example: a list 600 wide, with other columns of 150 and 200, gives the last column 250.
        /// A negative remainder is clamped to 0.
        /// </summary>
        private void UpdateColumnsWidth(ListView listView)
        {
            int lastIndex = (listView.View as GridView).Columns.Count - 1;
            if (listView.ActualWidth == double.NaN)
            {
                listView.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            }

            double remainWidth = listView.ActualWidth;
            for (int i = 0; i < (listView.View as GridView).Columns.Count; i++)
            {
                if (i != lastIndex)
                {
                    remainWidth -= (listView.View as GridView).Columns[i].ActualWidth;
                }
            }

            (listView.View as GridView).Columns[lastIndex].Width = remainWidth >= 0 ? remainWidth : 0;
        }


        /// <summary>
        /// Flips Topmost on each click.
        /// </summary>
        private void TopMost_Click(object sender, RoutedEventArgs e)
        {
            if (this.Topmost)
            {
                this.Topmost = false;
                return;
            }
            this.Topmost = true;
        }
        private void OpenHis_Click(object sender, RoutedEventArgs e)
        {
            RiskLogRecords.Current.OpenLog();
        }
    }
}
