/*
 * Shows the position units of a UA1 or UA3 strategy together with a summary of its prices,
 * volumes, counts and profit. After the window loads, it fills in the contract code and calls
 * Update once. A DispatcherTimer then calls Update every three seconds, and each call reads the
 * algorithm object and passes the market's last price to the unit manager. Closing stops the
 * timer, sets m_isClose and unregisters the window id. The buttons send per-unit commands through
 * AlvofenDll for the selected rows.
 */
using VellaTro.cmpt;
using VellaTro.dll;
using VellaTro.tdcore;
using VellaTro.tdcore.algo;
using VellaTro.tdcore.algo.model;
using VellaTro.utility;
using MahApps.Metro.Controls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace zaldenex.ui_algo
{
    /// <summary>
    /// AlgoOrderWnd.xaml 的交互逻辑
    /// </summary>
    public partial class AlgoOrderWnd : MetroWindow
    {
        private string _wndID;
        private AlgoBase m_algoObj;
        private AlgoUnitManager m_manager;
        /// <summary>
        /// Set in OnClosing so that any Update call that runs afterwards returns without touching
        /// the controls.
        /// </summary>
        private bool m_isClose;
        /// <summary>
        /// Created in the Loaded handler rather than in the constructor.
        /// </summary>
        private DispatcherTimer m_timer;

        /// <summary>
        /// The manager may be null, in which case the table has no source and Update shows no
        /// summary.
        /// </summary>
        public AlgoOrderWnd(AlgoBase algo, AlgoUnitManager algoUnitManager, string wndId)
        {
            m_algoObj = algo;
            m_manager = algoUnitManager;

            _wndID = wndId;
            VellaTro.cmpt.WndManager.AddWnd(_wndID, this);

            InitializeComponent();

            this.Title = String.Format("策略[{0}]持仓单", algo.StrategyID);
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            this.Loaded += AlgoOrderWnd_Loaded;

            // With no manager, the table keeps no item source.
            if (algoUnitManager != null)
            {
                this.PositionOrderTable.ItemsSource = algoUnitManager.Data;
            }

            ((System.Collections.Specialized.INotifyCollectionChanged)this.PositionOrderTable.Items).CollectionChanged += (sender, e) =>
            {
                // Same auto-scroll as the log window: once the template exists, the first child
                // Border holds the ScrollViewer, and it scrolls to the newest row.
                if (VisualTreeHelper.GetChildrenCount(this.PositionOrderTable) > 0)
                {
                    var border = (Border)VisualTreeHelper.GetChild(this.PositionOrderTable, 0);
                    var scrollViewer = (ScrollViewer)VisualTreeHelper.GetChild(border, 0);
                    scrollViewer.ScrollToBottom();
                }
            };
        }

        public void Update()
        {
            // Update needs the manager both for DotLen and for the last-price push, so it does
            // nothing without one.
            if (m_isClose || null == m_manager)
                return;

            // The casts rely on AlgoType matching the object's runtime type. For any other type
            // the summary fields keep their current text.
            if (m_algoObj.AlgoType == AlgoType.ALGO_UA1)
            {
                UIU1Algo algo = (UIU1Algo)m_algoObj;
                
                // DotLen gives the number of decimals each price is formatted with.
                OpenPrice.Text = Helper.ToPriceString(algo.OpenPrice, m_manager.DotLen);
                ProfitAppendPrice.Text = Helper.ToPriceString(algo.ProfitOpenPrice, m_manager.DotLen);
                LossAppendPrice.Text = Helper.ToPriceString(algo.LoseOpenPrice, m_manager.DotLen);

                // Each pair is shown as "first / second", for example "3 / 2" for three bought and
                // two sold.
                SumBuySellVol.Text = String.Format("{0} / {1}", algo.BuyVolume, algo.SellVolume);
                SumProfitLossTimes.Text = String.Format("{0} / {1}", algo.ProfitTimes, algo.LossTimes);
                SumAppendTimes.Text = String.Format("{0} / {1}", algo.ProfitAppendTimes, algo.LossAppendTimes);
                SumAbandonTimes.Text = algo.AbandonAppendTimes.ToString();

                SumCloseProfit.Text = StringTools.DoubleToCash(algo.Profit);
                SumOpenProfit.Text = StringTools.DoubleToCash(algo.OpenProfit);

                // Looks up the market data by contract code. If none is found, the unit manager
                // keeps its previous last price.
                UIMarketData md = SystemData.Current.FutureMarketPool.Find(algo.Code);
                if (null != md)
                {
                    m_manager.UpdateLastPrice(md.LastPrice);
                }
            }
            else if(m_algoObj.AlgoType == AlgoType.ALGO_UA3)
            {
                UIMUA3Algo algo = (UIMUA3Algo)m_algoObj;

                OpenPrice.Text = Helper.ToPriceString(algo.OpenPrice, m_manager.DotLen);
                ProfitAppendPrice.Text = Helper.ToPriceString(algo.ProfitOpenPrice, m_manager.DotLen);
                LossAppendPrice.Text = Helper.ToPriceString(algo.LoseOpenPrice, m_manager.DotLen);

                SumBuySellVol.Text = String.Format("{0} / {1}", algo.BuyVolume, algo.SellVolume);
                SumProfitLossTimes.Text = String.Format("{0} / {1}", algo.ProfitTimes, algo.LossTimes);
                SumAppendTimes.Text = String.Format("{0} / {1}", algo.ProfitAppendTimes, algo.LossAppendTimes);
                // The UA3 branch has no abandon counter, so the field is cleared.
                SumAbandonTimes.Text = "";

                SumCloseProfit.Text = StringTools.DoubleToCash(algo.Profit);
                SumOpenProfit.Text = StringTools.DoubleToCash(algo.OpenProfit);

                UIMarketData md = SystemData.Current.FutureMarketPool.Find(algo.Code);
                if(null != md)
                {
                    m_manager.UpdateLastPrice(md.LastPrice);
                }
            }
        }

        #region Event

        private void AlgoOrderWnd_Loaded(object sender, RoutedEventArgs e)
        {
            if (m_algoObj.AlgoType == AlgoType.ALGO_UA1)
            {
                UIU1Algo algo = (UIU1Algo)m_algoObj;
                this.Code.Text = algo.Code;
            }
            else if(m_algoObj.AlgoType == AlgoType.ALGO_UA3)
            {
                UIMUA3Algo algo = (UIMUA3Algo)m_algoObj;
                this.Code.Text = algo.Code;
            }

            // Runs once immediately so the fields are filled before the first timer tick.
            Update();

            m_timer = new DispatcherTimer();
            m_timer.Tick += (sender1, e1) =>
            {
                Update();
            };
            m_timer.Interval = new TimeSpan(0, 0, 3);
            m_timer.Start();
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            m_timer.Stop();
            m_isClose = true;
            VellaTro.cmpt.WndManager.RemoveWnd(_wndID);
            base.OnClosing(e);
        }

        // 委托平仓
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            foreach (var obj in this.PositionOrderTable.SelectedItems)
            {
                UIAlgoUnitStatus orderStatus = obj as UIAlgoUnitStatus;
                if (null == orderStatus)
                    return;

                // Sends a PUT_ORDER command for each selected unit, identified by algorithm id and
                // unit number.
                AlvofenDll.changeAlgoUnit(orderStatus.AlgoId, (int)orderStatus.UnitNo,
                    (int)AlgoUnitComdType.PUT_ORDER);
            }
        }

        // 弃委托
        private void Drop_Click(object sender, RoutedEventArgs e)
        {
            // Sends CHANGE_TO_INACTIVE for each selected unit and skips any selected item that is
            // not a UIAlgoUnitStatus.
            foreach (var obj in this.PositionOrderTable.SelectedItems)
            {
                UIAlgoUnitStatus orderStatus = obj as UIAlgoUnitStatus;
                if (null != orderStatus)
                {
                    AlvofenDll.changeAlgoUnit(orderStatus.AlgoId, (int)orderStatus.UnitNo,
                        (int)AlgoUnitComdType.CHANGE_TO_INACTIVE);
                }
            }
        }

        // 导出
        private void Export_Click(object sender, RoutedEventArgs e)
        {
            // Exports the position table as it is currently shown.
            Helper.exportFile(this.PositionOrderTable);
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
