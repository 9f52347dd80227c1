/*
 * Shows an algorithm's execution log in a list that scrolls to follow new entries. The constructor
 * registers the window with WndManager under the given id, and OnClosing removes it. The list is
 * bound directly to the algorithm's ExecLogList, so entries added there appear without further
 * calls. Load and resize events stretch the last grid column to fill the width left over.
 */
using VellaTro.dll;
using VellaTro.tdcore;
using MahApps.Metro.Controls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace zaldenex.ui_algo
{
    /// <summary>
    /// AlgoLogWnd.xaml 的交互逻辑
    /// </summary>
    public partial class AlgoLogWnd : MetroWindow
    {
        private string _wndID;

        public AlgoLogWnd(AlgoBase algo, string wndId)
        {
            _wndID = wndId;
            // Registration happens before InitializeComponent.
            VellaTro.cmpt.WndManager.AddWnd(_wndID, this);

            InitializeComponent();
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            this.Title = String.Format("算法[{0}]运行日志", algo.StrategyID);
            this.listView.ItemsSource = algo.ExecLogList;

            ((System.Collections.Specialized.INotifyCollectionChanged)this.listView.Items).CollectionChanged += (sender, e) =>
            {
                // Before the template is applied the list has no visual children, so the scroll is
                // skipped. Otherwise the first child is taken to be a Border that wraps the
                // ScrollViewer.
                if (VisualTreeHelper.GetChildrenCount(this.listView) > 0)
                {
                    var border = (Border)VisualTreeHelper.GetChild(this.listView, 0);
                    var scrollViewer = (ScrollViewer)VisualTreeHelper.GetChild(border, 0);
                    scrollViewer.ScrollToBottom();
                }
            };
        }

        #region Event

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            VellaTro.cmpt.WndManager.RemoveWnd(_wndID);
            base.OnClosing(e);
        }

        private void ListView_Loaded(object sender, RoutedEventArgs e)
        {
            this.UpdateColumnsWidth(sender as ListView);
        }

        private void ListView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.UpdateColumnsWidth(sender as ListView);
        }

        /// <summary>
        /// For a 500-wide list with columns of 100 and 150 plus a last column, the last column gets
        /// 500 - 100 - 150 = 250. If the other columns are wider than the list, the width is
        /// clamped to 0.
        /// </summary>
        private void UpdateColumnsWidth(ListView listView)
        {
            int count = ((listView.View as GridView).Columns.Count - 1);
            if (listView.ActualWidth == double.NaN) listView.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            double width = listView.ActualWidth;
            for (int i = 0; i < (listView.View as GridView).Columns.Count; i++)
            {
                if (i != count) width -= (listView.View as GridView).Columns[i].ActualWidth;
            }
            (listView.View as GridView).Columns[count].Width = width < 0 ? 0 : width;
        }

        // 置顶按钮
        private void TopMost_Click(object sender, RoutedEventArgs e)
        {
            // Each click flips whether the window stays above other windows.
            if (true == this.Topmost)
                this.Topmost = false;
            else
                this.Topmost = true;
        }

        #endregion Event
    }
}
