/*
 * Runs a read-only grid of two-band algorithms from its context menu. Init binds the grid to
 * ConditionAlgoManager's list, grouped by GroupId. Start, pause, force-close and delete walk the
 * selected rows and call the rights module or controlST with each algorithm's ID and type. Edit,
 * copy and create open ConditionAlgoSetting modally, and a double click opens a detail window.
 */
using VellaTro.tdcore;
using VellaTro.utility;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using VellaTro.dll;

namespace zaldenex.ui_algo.condition
{
    /// <summary>
    /// Interaction logic for ConditionAlgoTable.xaml
    /// </summary>
    public partial class ConditionAlgoTable : UserControl
    {
        public ConditionAlgoTable()
        {
            InitializeComponent();
        }

        public void Init()
        {
            // Must be called before the grid shows any data, since the constructor sets no
            // ItemsSource.
            this.AlgoListTable.ItemsSource = UIHelper.CreateListCollectionView(ConditionAlgoManager.Current.AlgoList, "GroupId");
        }

        private void Algo_Start(object sender, RoutedEventArgs e)
        {

            // Stops at the first algorithm that StartST refuses, so later selected rows are not
            // started. Rows that are not ConditionAlgo are skipped.
            foreach (var f in this.AlgoListTable.SelectedItems)
            {
                ConditionAlgo algo = f as ConditionAlgo;
                if (algo != null)
                {
                    if (!VellaTro.module.gdsyn.AlgoRights.StartST(algo.STType, algo.ID))
                    {
                        Helper.showErrorMsg("无启动此算法权限，请联系客服！", Window.GetWindow(this));
                        return;
                    }
                }
            }
        }

        private void Algo_Pause(object sender, RoutedEventArgs e)
        {
            foreach (var f in this.AlgoListTable.SelectedItems)
            {
                ConditionAlgo algo = f as ConditionAlgo;
                if (algo != null)
                {
                    // Pause passes control code 1 and ignores the result.
                    AlvofenDll.controlST(algo.ID, algo.STType, 1);
                }
            }
        }

        private void Algo_CloseALL(object sender, RoutedEventArgs e)
        {
            if (!Helper.ConfirmDialog("确认强平所选算法持仓吗？", "强平确认", Window.GetWindow(this)))
                return;

            foreach (var f in this.AlgoListTable.SelectedItems)
            {
                ConditionAlgo algo = f as ConditionAlgo;
                if (algo != null)
                {
                    // Force-close passes code 3. A result of 1 shows the stop-first message and
                    // ends the loop, leaving the remaining selected algorithms untouched.
                    int ret = AlvofenDll.controlST(algo.ID, algo.STType, 3);
                    if (ret == 1)
                    {
                        Helper.showErrorMsg("请先停止算法!", Window.GetWindow(this));
                        return;
                    }
                }
            }


        }

        private void Algo_Update(object sender, RoutedEventArgs e)
        {
            ConditionAlgo algo = this.AlgoListTable.SelectedItem as ConditionAlgo;
            if (algo != null)
            {
                // SelectedItem is the first selected row, so only one algorithm is edited;
                // IsUpdate true makes submission modify it.
                ConditionAlgoSetting setting = new ConditionAlgoSetting(algo, true);
                setting.ShowDialog();
            }
        }

      

        private void Algo_Copy(object sender, RoutedEventArgs e)
        {
            ConditionAlgo algo = this.AlgoListTable.SelectedItem as ConditionAlgo;
            if (algo != null)
            {
                // IsUpdate false fills the form from this algorithm, but submission creates a new
                // one.
                ConditionAlgoSetting setting = new ConditionAlgoSetting(algo,false);
                setting.ShowDialog();
            }
        }

        private void Algo_Create(object sender, RoutedEventArgs e)
        {
            ConditionAlgoSetting setting = new ConditionAlgoSetting();
            setting.ShowDialog();
        }

        private void Algo_Delete(object sender, RoutedEventArgs e)
        {
            // The selection is copied first because removing algorithms from the bound list
            // changes SelectedItems, which would break enumeration inside the loop.
            List<ConditionAlgo> ls = new List<ConditionAlgo>();
            foreach (var f in this.AlgoListTable.SelectedItems)
            {
                ls.Add(f as ConditionAlgo);
            }

            foreach (var algo in ls)
            {
                // Delete passes code 2. A result of 0 removes the algorithm from the manager; 1
                // shows the stop-first message and stops; any other result leaves the algorithm
                // and moves on.
                int ret = AlvofenDll.controlST(algo.ID, algo.STType, 2);
                if (ret == 0)
                {
                    ConditionAlgoManager.Current.RemoveConditionAlgo(algo);
                }
                else if (ret == 1)
                {
                    Helper.showErrorMsg("请先停止算法!", Window.GetWindow(this));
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
            ConditionAlgo algo = this.AlgoListTable.SelectedItem as ConditionAlgo;
            if (algo != null)
            {
                // A new detail window is created only when WndManager.ShowWnd returns false for
                // this algorithm's window ID.
                if (!VellaTro.cmpt.WndManager.ShowWnd(ConditionAlgoDetail.GetWndID(algo)))
                {
                    ConditionAlgoDetail dialog = new ConditionAlgoDetail(algo);
                    dialog.Show();
                }
            }

        }
    }
}
