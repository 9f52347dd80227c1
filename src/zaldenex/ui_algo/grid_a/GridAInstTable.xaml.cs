/*
 * Shows the grid strategy instances from GridInstAManager.Current.AlgoList in a DataGrid grouped
 * by GroupId, and handles its context menu and double-click. Init must run before the grid shows
 * any rows, since the items source is set only there. Pause, force-close and delete send each
 * selected instance to AlvofenDll.controlST. Pause ignores the result, while force-close and
 * delete stop at the first instance that returns 1. Edit, copy and create open a modal
 * GridInstSetting dialog, and double-click opens a status window for one instance.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using VellaTro.cmpt;
using VellaTro.dll;
using VellaTro.module;
using VellaTro.module.gdsyn;
using VellaTro.utility;

namespace zaldenex.ui_algo.grid_a
{
    /// <summary>
    /// GridAInstTable.xaml 的交互逻辑
    /// </summary>
    public partial class GridAInstTable : UserControl
    {
        public GridAInstTable()
        {
            InitializeComponent();
        }

        public void Init()
        {
            // The grouped view wraps the manager's shared list, so Algo_Delete's removals through
            // GridInstAManager act on the same collection the grid shows.
            this.AlgoListTable.ItemsSource = UIHelper.CreateListCollectionView(GridInstAManager.Current.AlgoList,
                "GroupId");
        }

        private void OnUpdateAssistant(object sender, RoutedEventArgs e)
        {
            GridInstA st = AlgoListTable.SelectedItem as GridInstA;
            // SelectedItem is null when no row is selected, and the cast gives null for a row that
            // isn't a GridInstA.
            if (st == null)
                return;

            NetGridAssistantSetting dlg = new NetGridAssistantSetting(st);
            dlg.ShowDialog();
        }

        private void Algo_Start(object sender, RoutedEventArgs e)
        {
            foreach (object item in AlgoListTable.SelectedItems)
            {
                GridInstA st = item as GridInstA;
                if (st != null)
                {
                    // The first instance that fails the rights check shows the message and ends
                    // the loop, so later selections are never checked.
                    if(!AlgoRights.StartST(st.InstType, st.InstID))
                    {
                        Helper.showErrorMsg("无启动此策略权限，请联系客服！", Window.GetWindow(this));
                        return;
                    }
                }
            }
        }


        private void Algo_Pause(object sender, RoutedEventArgs e)
        {
            foreach (object item in AlgoListTable.SelectedItems)
            {
                GridInstA st = item as GridInstA;
                // The return value of controlST is ignored here, so a failing instance does not
                // stop the rest.
                if (st != null)
                    AlvofenDll.controlST(st.InstID, st.InstType, 1);
            }
        }

        private void Algo_CloseALL(object sender, RoutedEventArgs e)
        {
            // One confirmation covers the whole selection, and cancelling sends nothing.
            bool ret = Helper.ConfirmDialog("确认强平所选策略持仓吗？", "强平确认", Window.GetWindow(this));
            if (!ret)
                return;
            foreach (object item in AlgoListTable.SelectedItems)
            {
                GridInstA st = item as GridInstA;
                if (st != null)
                {
                    // A result of 1 shows "stop the strategy first" and abandons the remaining
                    // instances. Instances earlier in the selection have already been sent.
                    if (AlvofenDll.controlST(st.InstID, st.InstType, 3) == 1)
                    {
                        Helper.showErrorMsg("请先停止策略!", Window.GetWindow(this));
                        return;
                    }
                }
            }
        }

        private void Algo_Update(object sender, RoutedEventArgs e)
        {
            GridInstA st = AlgoListTable.SelectedItem as GridInstA;
            if (st != null)
            {
                // Algo_Copy opens the same dialog for the selected instance with false instead of
                // true.
                GridInstSetting settingWnd = new GridInstSetting(st, true);
                settingWnd.ShowDialog();
            }
        }

        private void Algo_Copy(object sender, RoutedEventArgs e)
        {
            GridInstA st = AlgoListTable.SelectedItem as GridInstA;
            if (st != null)
            {
                GridInstSetting settingWnd = new GridInstSetting(st, false);
                settingWnd.ShowDialog();
            }
        }

        private void Algo_Create(object sender, RoutedEventArgs e)
        {
            GridInstSetting settingWnd = new GridInstSetting();
            settingWnd.ShowDialog();
        }

        private void Algo_Delete(object sender, RoutedEventArgs e)
        {
            // The selection is copied first because Remove changes the list that SelectedItems
            // reflects, and enumerating it while removing would walk a changing collection.
            List<GridInstA> selectList = new List<GridInstA>();
            foreach (object item in AlgoListTable.SelectedItems)
            {
                selectList.Add(item as GridInstA);
            }

            foreach (GridInstA item in selectList)
            {
                int ret = AlvofenDll.controlST(item.InstID, item.InstType, 2);
                // Only 0 removes the instance from the manager. A result of 1 stops the loop, and
                // any other value leaves the instance and moves on.
                if (ret == 0)
                    GridInstAManager.Current.Remove(item);
                else if(ret == 1)
                {
                    Helper.showErrorMsg("请先停止策略!", Window.GetWindow(this));
                    return;
                }
            }
        }

        private void Algo_Log(object sender, RoutedEventArgs e)
        {

        }

        private void Algo_Export(object sender, RoutedEventArgs e)
        {

        }

        private void AlgoListTable_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            GridInstA st = AlgoListTable.SelectedItem as GridInstA;
            if (st != null)
            {
                // A new GridAStatusWnd is created and shown only when ShowWnd returns false for
                // this instance's window ID.
                if (!WndManager.ShowWnd(GridAStatusWnd.GetWndID(st)))
                {
                    GridAStatusWnd dlg = new GridAStatusWnd(st);
                    dlg.Show();
                }
            }
        }
    }
}
