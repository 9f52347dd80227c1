/*
 * Shows the orders held by CondInstManager in a DataGrid grouped by GroupId and turns context-menu
 * commands into calls on the selected rows. Start goes through AlgoRights.StartST, while pause,
 * force-close and delete call AlvofenDll.controlST with codes 1, 3 and 2. Modify, copy and create
 * open CondInstSetting modally. Init must be called before the grid shows anything, because the
 * constructor leaves ItemsSource unset.
 */
using VellaTro.dll;
using VellaTro.module.gdsyn;
using VellaTro.utility;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace zaldenex.ui_algo.simple
{
    /// <summary>
    /// CondInstTable.xaml 的交互逻辑
    /// </summary>
    public partial class CondInstTable : UserControl
    {
        public CondInstTable()
        {
            InitializeComponent();
        }

        public void Init()
        {
            this.AlgoListTable.ItemsSource = UIHelper.CreateListCollectionView(CondInstManager.Current.AlgoList, "GroupId");
        }

        #region 条件单命令

        /// <summary>
        /// Starts the selected orders in turn and returns at the first refused one, so later
        /// selections are not started.
        /// </summary>
        private void Algo_Start(object sender, RoutedEventArgs e)
        {
            foreach (var item in this.AlgoListTable.SelectedItems)
            {
                CondInst algo = item as CondInst;
                if (algo != null)
                {
                    if (!AlgoRights.StartST(algo.InstType,algo.InstID))
                    {
                        Helper.showErrorMsg("无启动此条件单权限，请联系客服！", Window.GetWindow(this));
                        return;
                    }
                }
            }
        }

        private void Algo_Pause(object sender, RoutedEventArgs e)
        {
            foreach (var item in this.AlgoListTable.SelectedItems)
            {
                CondInst algo = item as CondInst;
                if (algo != null)
                {
                    AlvofenDll.controlST(algo.InstID, algo.InstType, 1);
                }
            }
        }

        private void Algo_CloseALL(object sender, RoutedEventArgs e)
        {
            if (!Helper.ConfirmDialog("确认强平所选条件单持仓吗？", "强平确认", Window.GetWindow(this))) { return; }
            foreach (var item in this.AlgoListTable.SelectedItems)
            {
                CondInst algo = item as CondInst;
                if (algo != null)
                {
                    // Orders with equal buy and sell volumes are skipped; for example, BuyVol 2
                    // with SellVol 2 sends no command.
                    if (algo.BuyVol != algo.SellVol)
                    {
                        int rst = AlvofenDll.controlST(algo.InstID, algo.InstType, 3);
                        // A result of 1 ends the loop with a message, so the remaining selected
                        // orders are not sent.
                        if (rst == 1)
                        {
                            Helper.showErrorMsg("请先停止条件单!", Window.GetWindow(this));
                            return;
                        }
                    }
                }
            }
        }


        private void Algo_Update(object sender, RoutedEventArgs e)
        {
            CondInst algo = this.AlgoListTable.SelectedItem as CondInst;
            if (algo != null)
            {
                // Passing true locks the identifying fields and makes submit modify this order.
                CondInstSetting win = new CondInstSetting(algo, true);
                win.ShowDialog();
            }
        }

        private void Algo_Copy(object sender, RoutedEventArgs e)
        {
            CondInst algo = this.AlgoListTable.SelectedItem as CondInst;
            if (algo != null)
            {
                // Passing false prefills the form from this order but leaves _algo null, so submit
                // creates a new order with the same values.
                CondInstSetting win = new CondInstSetting(algo, false);
                win.ShowDialog();
            }
        }

        private void Algo_Create(object sender, RoutedEventArgs e)
        {
            CondInstSetting win = new CondInstSetting();
            win.ShowDialog();
        }

        private void Algo_Delete(object sender, RoutedEventArgs e)
        {
            // The selection is copied first because RemoveConditionAlgo changes the list the grid
            // is bound to, which can alter SelectedItems while it is being enumerated.
            List<CondInst> removeList = new List<CondInst>();
            foreach (var item in this.AlgoListTable.SelectedItems)
            {
                removeList.Add(item as CondInst);
            }
            foreach (var item in removeList)
            {
                // Result 0 removes the order from the manager, and 1 stops at that order with a
                // message. Any other result leaves the order in place and moves on to the next
                // one.
                int rst = AlvofenDll.controlST(item.InstID, item.InstType, 2);
                if (rst == 0)
                {
                    CondInstManager.Current.RemoveConditionAlgo(item);
                }
                else if (rst == 1)
                {
                    Helper.showErrorMsg("请先停止条件单!", Window.GetWindow(this));
                    return;
                }
            }
        }

        #endregion
    }
}
