/*
 * Shows the sync position configs from SyncPositionConfigManager.Current in a grid and lets the
 * user act on them: a select-all box checks every row, and the context menu creates, edits,
 * removes, or starts and stops the selected config. A double-click passes the row to a handler the
 * host sets through MouseDoubleClickRow, then opens the edit dialog. Create and edit open
 * SyncSettingWnd as a modal dialog owned by the window that holds this control. Init must be
 * called to bind the grid, and two converters turn a config's ExecStatus into the run button's
 * label and a color name.
 */
using VellaTro.module.gdsyn.model;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace zaldenex.tradesys
{
    /// <summary>
    /// SynAccountTable.xaml 的交互逻辑
    /// </summary>
    public partial class SynAccountTable : UserControl
    {
        public SynAccountTable()
        {
            InitializeComponent();
        }

        public void Init()
        {
            // Until this runs the grid has no rows, because the constructor does not bind it.
            this.SynAccountTableData.ItemsSource = SyncPositionConfigManager.Current.ConfigList;
        }

        private void CkbSelectedAll_Checked(object sender, RoutedEventArgs e)
        {
            // Both handlers pass the grid and the wanted state to the helper, so checking or
            // unchecking the header box sets every row the same way.
            VellaTro.utility.UIHelper.SetDataGridCheckALL(this.SynAccountTableData, true);
        }

        private void CkbSelectedAll_Unchecked(object sender, RoutedEventArgs e)
        {
            VellaTro.utility.UIHelper.SetDataGridCheckALL(this.SynAccountTableData, false);
        }

        /// <summary>
        /// This is a handler the host supplies, stored as a dependency property so it can be set
        /// from XAML or a binding. While it is null, a double-click does nothing and does not even
        /// open the editor.
        /// </summary>
        public MouseButtonEventHandler MouseDoubleClickRow
        {
            get { return (MouseButtonEventHandler)GetValue(MouseDoubleClickRowProperty); }
            set { SetValue(MouseDoubleClickRowProperty, value); }
        }

        public static readonly DependencyProperty MouseDoubleClickRowProperty =
            DependencyProperty.Register("MouseDoubleClickRow", typeof(MouseButtonEventHandler), typeof(SynAccountTable));

        private void SynAccountTableData_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (this.MouseDoubleClickRow != null)
            {
                // Only a selected SyncPositionConfig counts; a double-click with no selection, or
                // on an item of another type, is ignored.
                var row = SynAccountTableData.SelectedItem as SyncPositionConfig;
                if (row != null)
                {
                    // The config itself is passed as the sender, and the edit dialog opens only
                    // after the host's handler returns.
                    this.MouseDoubleClickRow(row, e);
                    ShowUpdate(row);
                }
            }
        }

        private void MenuItem_Create(object sender, RoutedEventArgs e)
        {
            var addWnd = new tradecpsys.SyncSettingWnd();
            addWnd.Owner = Window.GetWindow(this);
            addWnd.ShowDialog();
        }

        private void MenuItem_Update(object sender, RoutedEventArgs e)
        {
            var row = SynAccountTableData.SelectedItem as SyncPositionConfig;
            if (row != null)
            {
                ShowUpdate(row);
            }
        }

        private void RemoveRow_Click(object sender, RoutedEventArgs e)
        {
            var row = SynAccountTableData.SelectedItem as SyncPositionConfig;
            if (row != null)
            {
                // A running config can't be removed; the user gets an error message and the row
                // stays.
                if (row.Status == SyncPositionConfig.ExecStatus.EXEC_RUNNING)
                {
                    VellaTro.utility.Helper.showErrorMsg("删除前请先停止同步任务!", Window.GetWindow(this));
                    return;
                }
                SyncPositionConfigManager.Current.Remove(row);
            }
        }

        private void ExecRow_Click(object sender, RoutedEventArgs e)
        {
            var row = SynAccountTableData.SelectedItem as SyncPositionConfig;
            if (row != null)
            {
                // The toggle follows IsEnabled, not Status, so the action taken and the button
                // label from RunningButtonTextConverter come from different fields.
                if (row.IsEnabled)
                {
                    row.Stop();
                }
                else
                {
                    row.Start();
                }
            }
        }

        private void ShowUpdate(SyncPositionConfig config)
        {
            var updateWnd = new tradecpsys.SyncSettingWnd(config);
            updateWnd.Owner = Window.GetWindow(this);
            updateWnd.ShowDialog();
            // DialogResult is true only when the dialog closed by accepting; a cancel or a plain
            // close leaves it false or null, and the grid is not touched.
            if (updateWnd.DialogResult == true)
            {
                // Setting the same list again without clearing first would not change the
                // property, so clearing it first makes the grid reread every row, including edited
                // values.
                this.SynAccountTableData.ItemsSource = null;
                this.SynAccountTableData.ItemsSource = SyncPositionConfigManager.Current.ConfigList;
            }
        }
    }

    /// <summary>
    /// 转执行按钮的文字
    /// </summary>
    public class RunningButtonTextConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // value must be a boxed ExecStatus, or the cast throws. READY, FAIL and SUCCESS all
            // give the sync label and only RUNNING gives the stop label, so a failed config can be
            // started again.
            switch((SyncPositionConfig.ExecStatus)value)
            {
                case SyncPositionConfig.ExecStatus.EXEC_READY://待同步
                    return "同步";
                case SyncPositionConfig.ExecStatus.EXEC_RUNNING://同步中
                    return "停止";
                case SyncPositionConfig.ExecStatus.EXEC_FAIL://同步失败
                    return "同步";
                case SyncPositionConfig.ExecStatus.EXEC_SUCCESS://同步成功
                    return "同步";
                default:
                    return "";
            }
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // This converter only works one way, so any binding that uses it must be one-way.
            throw new System.NotSupportedException();
        }
    }

    /// <summary>
    /// 转执行颜色
    /// </summary>
    public class SyncExecStatusColorConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The result is a color name, not a brush: RUNNING and SUCCESS give green, FAIL gives
            // red, and READY or any other value falls through to black.
            switch ((SyncPositionConfig.ExecStatus)value)
            {
                case SyncPositionConfig.ExecStatus.EXEC_RUNNING://同步中
                    return "Green";
                case SyncPositionConfig.ExecStatus.EXEC_FAIL://同步失败
                    return "Red";
                case SyncPositionConfig.ExecStatus.EXEC_SUCCESS://同步成功
                    return "Green";
                default:
                    return "Black";
            }
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // This converter only works one way, so any binding that uses it must be one-way.
            throw new System.NotSupportedException();
        }
    }
}
