/*
 * Lists one trading account's algo orders in a grid and turns the grid's menu, double-click and
 * checkbox actions into calls on the native AlvofenDll module, the account's AlgoManager and
 * per-algo windows. Init must run first, because it stores the account id and algo collection that
 * every handler reads. Most handlers act on the single selected row and return silently when it is
 * not an AlgoBase. The two batch-close handlers act on checked rows instead. Algos of type
 * ALGO_FLEX are skipped by pause, edit, create, copy, log and close, but not by start, cancel,
 * delete or double-click.
 */
using VellaTro.cmpt;
using VellaTro.configure;
using VellaTro.dll;
using VellaTro.tdcore;
using VellaTro.tdcore.algo;
using VellaTro.utility;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace zaldenex.ui_algo
{
    /// <summary>
    /// UserAlgoTable.xaml 的交互逻辑
    /// </summary>
    public partial class UserAlgoTable : UserControl
    {
        private AlgoCollection m_algoCollection;
        private string m_accId;
        public UserAlgoTable()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Binds the grid straight to the account's collection, so rows added to or removed from
        /// that collection show up in the table without further calls.
        /// </summary>
        public void Init(FutTradeAccount accData)
        {
            m_accId = accData.AccountId;
            m_algoCollection = accData.AlgoCollectionObject;
            AlgoDataGrid.ItemsSource = m_algoCollection.Items;
        }

        private void Algo_Start(object sender, RoutedEventArgs e)
        {
            AlgoBase algo = AlgoDataGrid.SelectedItem as AlgoBase;
            if(algo == null)
            {
                return;
            }
            // A false return from the native start call is the only failure shown to the user; the
            // pause and cancel handlers below show no message for their calls.
            if (!AlvofenDll.startBAlgo(algo.GetID()))
            {
                Helper.showErrorMsg("Failed to start algo!");
            }
        }

        private void Algo_Pause(object sender, RoutedEventArgs e)
        {
            AlgoBase algo = AlgoDataGrid.SelectedItem as AlgoBase;
            if(algo == null)
            {
                return;
            }
            if(algo.AlgoType == AlgoType.ALGO_FLEX)
            {
                return;
            }
            AlvofenDll.stopBAlgo(algo.GetID());
        }

        private void Algo_Cancel(object sender, RoutedEventArgs e)
        {
            AlgoBase algo = AlgoDataGrid.SelectedItem as AlgoBase;
                if(algo == null)
            {
                return;
            }
            AlvofenDll.cancelBAlgo(algo.GetID());
        }

        private void Algo_Update(object sender, RoutedEventArgs e)
        {
            AlgoBase algo = AlgoDataGrid.SelectedItem as AlgoBase;
                if(algo == null)
            {
                return;
            }
            if (algo.AlgoType == AlgoType.ALGO_FLEX)
            {
                return;
            }
            // Only algos still in ALGO_INIT may be edited; in any other status the user gets an
            // error and no window opens.
            if(algo.Status != (int)AlgoStatus.ALGO_INIT)
            {
                Helper.showErrorMsg("此状态算法单不可修改!");
                return;
            }
            // Unlike the create and double-click handlers, this looks up the metadata through the
            // account's AlgoManager rather than the local collection.
            AlgoManager.AlgoMetaData metaData = AlgoManager.Get(m_accId).FindAlgoMeta(algo);
            if (metaData != null)
            {
                metaData.Update(algo).ShowDialog();
            }
        }

        private void Algo_Create(object sender, RoutedEventArgs e)
        {
            AlgoBase algo = AlgoDataGrid.SelectedItem as AlgoBase;
                if(algo == null)
            {
                return;
            }
            if (algo.AlgoType == AlgoType.ALGO_FLEX)
            {
                return;
            }
            // The selected algo acts as the template: its metadata's Create builds a modal window
            // from it, for a new order rather than an edit.
            AlgoManager.AlgoMetaData metaData = m_algoCollection.FindAlgoMeta(algo);
            if (metaData != null)
            {
                metaData.Create(algo).ShowDialog();
            }
        }

        /// <summary>
        /// Opens the empty new-algo window of the type named by the item's Tag for this account.
        /// </summary>
        private void Algo_New(object sender, RoutedEventArgs e)
        {
            Window wnd = null;
            // The menu item's Tag must hold the exact name of an AlgoType member, because
            // Enum.Parse throws on any other text; the seven cases map each type to its own entry
            // window for this account.
            switch (Enum.Parse<AlgoType>((string)((MenuItem)sender).Tag))
            {
                case AlgoType.ALGO_ORDER: wnd = new BAlgoWnd(m_accId); break;
                case AlgoType.ALGO_MOVE: wnd = new CAlgoWnd(m_accId); break;
                case AlgoType.ALGO_DLEG: wnd = new MAlgoWnd(m_accId); break;
                case AlgoType.ALGO_TREND: wnd = new TraceAlgoWnd(m_accId); break;
                case AlgoType.ALGO_UA1: wnd = new UAlgoWnd(m_accId); break;
                case AlgoType.ALGO_UA3: wnd = new UA3AlgoWnd(m_accId); break;
                case AlgoType.ALGO_SHIKAR: wnd = new QDAlgoWnd(m_accId); break;
            }
            wnd.ShowDialog();
        }

        private void Algo_Delete(object sender, RoutedEventArgs e)
        {
            AlgoBase algo = AlgoDataGrid.SelectedItem as AlgoBase;
                if(algo == null)
            {
                return;
            }
            // Helper.IsEnableRemoveAlgoStatus decides which statuses may be deleted; the row
            // leaves the grid's collection before the manager removes it by id and type.
            if (Helper.IsEnableRemoveAlgoStatus(algo.Status))
            {
                m_algoCollection.remove(algo);
                AlgoManager.Get(m_accId).RemoveAlgo(algo.GetID(), algo.AlgoType);
            }
            else
            {
                Helper.showErrorMsg("只能删除（就绪）状态算法单不可删除!");
            }
        }

        private void Algo_Copy(object sender, RoutedEventArgs e)
        {
            AlgoBase algo = AlgoDataGrid.SelectedItem as AlgoBase;
            if (algo == null)
            {
                return;
            }
            if (algo.AlgoType == AlgoType.ALGO_FLEX)
            {
                return;
            }
            // The clone goes to AlgoManager.CreateAlgo and is not added to m_algoCollection here.
            AlgoBase newAlgo = algo.CloneAlgo();
            AlgoManager.Get(m_accId).CreateAlgo(newAlgo);
        }

        private void AlgoDataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            AlgoBase algo = AlgoDataGrid.SelectedItem as AlgoBase;
            if(algo == null)
            {
                return;
            }
            AlgoManager.AlgoMetaData metaData = m_algoCollection.FindAlgoMeta(algo);
            if (metaData != null)
            {
                (algo.Status == (int)AlgoStatus.ALGO_INIT ? metaData.Update(algo) : metaData.Look(algo))?.ShowDialog(); ;
            }
        }

        private void Algo_PositionTable(object sender, RoutedEventArgs e)
        {
            AlgoBase algo = AlgoDataGrid.SelectedItem as AlgoBase;
            if (algo == null)
            {
                return;
            }
            // Position detail exists only for ALGO_UA1 and ALGO_UA3 algos.
            if (algo.AlgoType != AlgoType.ALGO_UA1 && algo.AlgoType != AlgoType.ALGO_UA3)
            {
                return;
            }
            // The window name is unique per algo, for example id 42 gives "algo_order_detail42",
            // and WndManager.ShowWnd returns true when it has shown a window with that name, so a
            // second click does not open a copy.
            string wndName = String.Format("algo_order_detail{0}", algo.GetID());
            if(WndManager.ShowWnd(wndName))
            {
                return;
            }
            AlgoUnitManager algoUnitManager =  m_algoCollection.GetAlgoUnitManager(algo.GetID());
            AlgoOrderWnd wndForm = new AlgoOrderWnd(algo, algoUnitManager, wndName);
            wndForm.Show();
        }

        private void Algo_Log(object sender, RoutedEventArgs e)
        {
            AlgoBase algo = AlgoDataGrid.SelectedItem as AlgoBase;
            if (algo == null)
            {
                return;
            }
            if (algo.AlgoType == AlgoType.ALGO_FLEX)
            {
                return;
            }
            ShowAlgoLogWnd(algo);
        }

        private void ShowAlgoLogWnd(AlgoBase algo)
        {
            // An algo still in ALGO_INIT gets no log window; other statuses reuse a window per
            // algo in the same way as the position table.
            if (algo.Status == (int)AlgoStatus.ALGO_INIT)
            {
                return;
            }
            string wndName = String.Format("algo_log{0}", algo.GetID());
            if (WndManager.ShowWnd(wndName))
            {
                return;
            }
            AlgoLogWnd wndForm = new AlgoLogWnd(algo, wndName);
            wndForm.Show();
        }

        private void Algo_Export(object sender, RoutedEventArgs e)
        {
            Helper.exportFile(AlgoDataGrid);
        }

        private void Algo_CloseALL(object sender, RoutedEventArgs e)
        {
            AlgoBase algo = AlgoDataGrid.SelectedItem as AlgoBase;
            if (algo == null)
            {
                return;
            }
            if(algo.AlgoType == AlgoType.ALGO_FLEX)
            {
                return;
            }
            // The user must confirm before anything is sent; the native call receives 0 here and 1
            // in the close-profit handler, each paired with its own confirmation type.
            if (!ConfirmParam.Current.Confirm(ConfirmType.ALGO_CLOSE_ALL))
            {
                return;
            }
            AlvofenDll.closeBAlgo(algo.GetID(), 0);
        }

        private void Algo_CloseProfit(object sender, RoutedEventArgs e)
        {
            AlgoBase algo = AlgoDataGrid.SelectedItem as AlgoBase;
            if (algo == null)
            {
                return;
            }
            if (algo.AlgoType == AlgoType.ALGO_FLEX)
            {
                return;
            }
            if (!ConfirmParam.Current.Confirm(ConfirmType.ALGO_CLOSE_PROFIT))
            {
                return;
            }
            AlvofenDll.closeBAlgo(algo.GetID(), 1);
        }

        private void CkbSelectedAll_Checked(object sender, RoutedEventArgs e)
        {
            UIHelper.SetDataGridCheckALL(AlgoDataGrid, true);
        }

        private void CkbSelectedAll_Unchecked(object sender, RoutedEventArgs e)
        {
            UIHelper.SetDataGridCheckALL(AlgoDataGrid, false);
        }

        private void CloseALL_Click(object sender, RoutedEventArgs e)
        {
            // Batch actions read the rows whose checkbox is ticked, not the highlighted row, and
            // ask for confirmation once for the whole batch.
            List<Object> items = UIHelper.GetDataGridCheckedItems(AlgoDataGrid);
            if (items.Count == 0)
            {
                return;
            }
            if (!ConfirmParam.Current.Confirm(ConfirmType.ALGO_CLOSE_ALL))
            {
                return;
            }
            foreach (var item in items)
            {
                AlgoBase algo = item as AlgoBase;
                if (algo != null)
                {
                    // ALGO_FLEX rows and items that are not AlgoBase are skipped silently, so a
                    // batch may close fewer algos than were ticked.
                    if(algo.AlgoType != AlgoType.ALGO_FLEX)
                    AlvofenDll.closeBAlgo(algo.GetID(), 0);
                }
            }
        }

        private void CloseProfit_Click(object sender, RoutedEventArgs e)
        {
            List<Object> items = UIHelper.GetDataGridCheckedItems(AlgoDataGrid);
            if (items.Count == 0)
            {
                return;
            }
            if (!ConfirmParam.Current.Confirm(ConfirmType.ALGO_CLOSE_PROFIT))
            {
                return;
            }
            foreach (var item in items)
            {
                AlgoBase algo = item as AlgoBase;
                if (algo != null)
                {
                    // The same filter as close-all, sending 1 instead of 0 for each remaining
                    // checked algo.
                    if (algo.AlgoType != AlgoType.ALGO_FLEX)
                        AlvofenDll.closeBAlgo(algo.GetID(), 1);
                }
            }
        }

     
    }
}
