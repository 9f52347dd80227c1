/*
 * Runs a price-ladder order panel for one account and one futures contract, with one DataGrid row
 * per price tick from the upper limit at row 0 down to the lower limit. Selecting a contract or an
 * account first tears down the old state. It then rebuilds the ladder from cached or live quotes,
 * loads that account's running orders and positions onto the rows, and registers per-contract
 * order and position callbacks on the account. Live quotes move the bid, ask, last-trade and
 * high/low marks, and order callbacks keep per-row leaves and four per-direction counters in step.
 * Dragging a resting order to another row cancels it and records the target price; the cancel
 * callback then resubmits the unfilled rest there.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using VellaTro.tdcore;
using VellaTro.utility;
using VellaTro.dll;

using zaldenex.core;
using zaldenex.crystal.cmpt;

namespace zaldenex.ui_control
{
    /// <summary>
    /// GridTradePanel.xaml 的交互逻辑
    /// </summary>
    public partial class GridTradePanel : UserControl
    {
        /// <summary>
        /// Shared by every panel instance; OnUpdateLastPrice sets its decimal digits from each
        /// quote right before formatting, so the precision always comes from the latest quote
        /// handled.
        /// </summary>
        private static NumberFormatInfo fmtProvider = new NumberFormatInfo();// 价格显示格式.

        private FutTradeAccount _account = null;    // 交易账号
        private UIInstrumentData _currInst = null;  // 交易证券

        //  背景色
        public static SolidColorBrush PriceTableBg = new SolidColorBrush(Color.FromArgb(0x99, 0x00, 0x00, 0x00));
        public static SolidColorBrush PriceTableSellBg = new SolidColorBrush(Color.FromArgb(0x99, 0x00, 0x80, 0x00));
        public static SolidColorBrush PriceTableBuyBg = new SolidColorBrush(Color.FromArgb(0x99, 0xFF, 0x00, 0x00));
        public static SolidColorBrush PriceTableAsk1Bg = new SolidColorBrush(Color.FromArgb(0xFF, 0x00, 0x80, 0x00));
        public static SolidColorBrush PriceTableBid1Bg = new SolidColorBrush(Color.FromArgb(0xFF, 0xFF, 0x00, 0x00));

        // 左侧买单边，前景色
        public static SolidColorBrush BuySideUpBg = new SolidColorBrush(Color.FromArgb(0x99, 0xFF, 0x00, 0x00));
        public static SolidColorBrush BuySideMidBg = new SolidColorBrush(Color.FromArgb(0xFF, 0xFF, 0x00, 0x00));
        public static SolidColorBrush BuySideDownBg = new SolidColorBrush(Color.FromArgb(0xFF, 0xFF, 0x00, 0x00));

        // 右侧卖单边，前景色
        public static SolidColorBrush SellSideDownBg = new SolidColorBrush(Color.FromArgb(0x99, 0x00, 0x80, 0x00));
        public static SolidColorBrush SellSideMidBg = new SolidColorBrush(Color.FromArgb(0xFF, 0x00, 0x80, 0x00));
        public static SolidColorBrush SellSideUpBg = new SolidColorBrush(Color.FromArgb(0xFF, 0x00, 0x80, 0x00));

        /// <summary>
        /// Quote feed for the current contract; disposed and replaced on every contract switch and
        /// disposed in OnExit.
        /// </summary>
        private MarketSubscriber _marketSubscriber;

        /// <summary>
        /// Rows bound to PriceTable; a row's index equals GetRowNo of its price, so index 0 holds
        /// the upper limit and the last index holds the lower limit.
        /// </summary>
        private ObservableCollection<MarketPriceLevel> _levels = new ObservableCollection<MarketPriceLevel>();
        /// <summary>
        /// Prices of the rows carrying the session high and low flags; NaN until InitBook finds a
        /// row matching the quote's high or low.
        /// </summary>
        private double _highestPrice = double.NaN;
        private double _lowestPrice = double.NaN;
        /// <summary>
        /// Ladder bounds and tick from InitBook: begin is the lower limit and end the upper limit;
        /// GetRowNo counts rows down from end in steps.
        /// </summary>
        private double _beginPrice = double.NaN;
        private double _endPrice = double.NaN;
        private double _step = double.NaN;
        /// <summary>
        /// Number of rows built; while it is 0 no row index can pass FindLevel's bounds check, so
        /// every lookup returns null.
        /// </summary>
        private int _levelCount = 0;
        private int _bid1Level = -1;  // 当前买 1 价的所在行数
        private int _ask1Level = -1;  // 当前卖 1 价的所在行数
        private int _lastLevel = -1;  // 当前最新价的所在行数
        // * 最后一笔成交位置
        private MarketPriceLevel _lastLevelObj = null; // 最近成交价级

        // 各方向冻结的委托量
        private int _buyOpenFrozen = 0;
        private int _buyCloseFrozen = 0;
        private int _sellOpenFrozen = 0;
        private int _sellCloseFrozen = 0;

        /// <summary>
        /// The grid is made a drop target, and its preview mouse-down starts drags, so it sees a
        /// press before the cell TextBlocks' own MouseLeftButtonDown handlers do.
        /// </summary>
        public GridTradePanel()
        {
            InitializeComponent();

            AccountListCombo.Init();
            CodeListCombo.Init();

            PriceTable.AllowDrop = true;
            PriceTable.DragEnter += new DragEventHandler(PriceTable_DragEnter);
            PriceTable.Drop += new DragEventHandler(PriceTable_Drop);
            PriceTable.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(PriceTable_PreviewMouseLeftButtonDown);
        }

        /// <summary>
        /// 初始化交易面板状态
        /// </summary>
        /// <param name="inst"></param>
        /// <param name="account"></param>
        public void Init(UIInstrumentData inst, FutTradeAccount account)
        {
            // With no contract given, the first contract is selected and the method stops, so the
            // account argument is not applied in that case.
            if (inst == null)
            {
                if (CodeListCombo.Items.Count > 0)
                { 
                    CodeListCombo.SelectedIndex = 0;
                }
                return;
            }
            else
            {
                CodeListCombo.Instrument = inst;
            }

            if (account == null)
            {
                if (AccountListCombo.Items.Count > 0)
                {
                    AccountListCombo.SelectedIndex = 0;
                }
            }
            else
            {
                // Items are matched against the account by reference, so an equal but distinct
                // account object selects nothing.
                foreach (var item in AccountListCombo.Items)
                {
                    AccountComboItem comboItem = item as AccountComboItem;
                    if (comboItem.Key == account)
                    {
                        AccountListCombo.SelectedItem = item;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// 退出清理相关数据
        /// </summary>
        public void OnExit()
        {
            // Listeners live on the account under the contract code, so they can only be found and
            // removed while both are set.
            if (_account != null && _currInst != null)
            {
                UnregOrderEvent();
            }
            if (_marketSubscriber != null)
            {
                _marketSubscriber.Dispose();
                _marketSubscriber = null;
            }
        }

        /// <summary>
        /// 获取价格对应的行数
        /// </summary>
        /// <param name="price"></param>
        /// <returns></returns>
        private int GetRowNo(double price)
        {
            // Rows count down from the upper limit: end 4000, step 2, price 3990 gives (4000 -
            // 3990) / 2 = 5, rounded to the nearest row against floating-point error (IF's
            // 0.2 tick gives 4.999..); a NaN price gives -1.
            if (!double.IsNaN(price))
            {
                return (int)Math.Round((_endPrice - price) / _step);
            }
            return -1;
        }

        /// <summary>
        /// 查找指定价格的价位定义
        /// </summary>
        /// <param name="price"></param>
        /// <returns></returns>
        private MarketPriceLevel FindLevel(double price)
        {
            int row = GetRowNo(price);
            // Any row outside 0 to _levelCount - 1 returns null instead of indexing out of range.
            if (row < _levelCount && row >= 0)
                return _levels[row];
            return null;
        }

        /// <summary>
        /// 切换证券品种之前
        /// </summary>
        private void BeforeSwitchCode()
        {
            // Clears rows and all markers so InitBook, which does nothing while _levels has items,
            // can rebuild for the new contract. BeforeSwitchOrder must run first because it walks
            // these rows.
            _levels.Clear();
            _levelCount = 0;
            _highestPrice = double.NaN;
            _lowestPrice = double.NaN;
            _beginPrice = double.NaN;
            _endPrice = double.NaN;
            _step = double.NaN;
            _bid1Level = -1;  // 当前买 1 价的所在行数
            _ask1Level = -1;  // 当前卖 1 价的所在行数
            _lastLevel = -1;  // 当前最新价的所在行数
            // * 最后一笔成交位置
            _lastLevelObj = null; // 最近成交价级
        }

        /// <summary>
        /// 初始化盘口价位栈
        /// </summary>
        /// <param name="marketData"></param>
        public void InitBook(UIMarketData marketData)
        {
            // The ladder is built once per contract; BeforeSwitchCode must empty it before a
            // rebuild.
            if (_levels.Count > 0)
                return;

            PriceTable.Items.Refresh(); 

            // Example: lower 3900, upper 4000, tick 2 gives (4000 - 3900) / 2 = 50, then 51 rows
            // once incremented so both limits get a row; the count is rounded to the nearest
            // whole number as in GetRowNo (au's 0.02 tick gives 6104.99..). A count of zero or
            // less leaves the ladder empty with the bounds already stored.
            this._beginPrice = marketData.LowerLimitPrice;
            this._endPrice = marketData.UpperLimitPrice;
            this._step = marketData.PriceTick;

            _levelCount = (int)Math.Round((_endPrice - _beginPrice) / _step);
            if (_levelCount <= 0)
            {
                return;
            }
            _levelCount++;

            // 自上而下填充
            for (int i = _levelCount - 1; i >= 0; i--)
            {
                // Filling from the top adds the upper limit first, so the index matches GetRowNo;
                // in the example above, i = 50 gives 4000 at index 0 and i = 0 gives 3900 at index
                // 50.
                double p = _beginPrice + i * _step;
                MarketPriceLevel mpl = new MarketPriceLevel();
                mpl.Price = p;
                mpl.IsUpMidDown = 0;
                mpl.SetPriceFlag(marketData);

                // The high and low are matched with Helper.isZero on the difference rather than
                // ==, since p is computed as begin plus i ticks.
                if (Helper.isZero(p - marketData.HighestPrice)) 
                {
                    _highestPrice = p;
                }
                if (Helper.isZero(p - marketData.LowestPrice))
                {
                    _lowestPrice = p;
                }

                // Rows at or above ask1 are ask side (1), rows at or below bid1 are bid side (2),
                // and the gap between them is 0. The exact ask and bid rows also get PriceType 2
                // and 3. Their indexes, read as _levels.Count before Add, become _ask1Level and
                // _bid1Level.
                if (p >= marketData.AskPrice1)
                {
                    mpl.IsUpMidDown = 1;
                    if (Helper.isZero(p - marketData.AskPrice1))
                    {
                        mpl.PriceType = 2;
                        _ask1Level = _levels.Count;
                    }
                }
                else if (p <= marketData.BidPrice1)
                {
                    mpl.IsUpMidDown = 2;
                    if (Helper.isZero(p - marketData.BidPrice1))
                    {
                        mpl.PriceType = 3;
                        _bid1Level = _levels.Count;
                    }
                }
                else
                {
                    mpl.IsUpMidDown = 0;
                }
                _levels.Add(mpl);
            }

            // Bound only after filling; the following SetLastPrice call also scrolls, because
            // _lastLevel is still -1 after a switch.
            PriceTable.ItemsSource = _levels;
            SetLastPrice(marketData.LastPrice, marketData.ChangeVolume);
        }

        #region UI事件

        private void TbVolume_OnUpClick(object sender, RoutedEventArgs e)
        {
            // Value is nullable and null counts as 0; the down handler below clamps at zero, so
            // stepping down from 0 stays at 0.
            NumberTextUpDown upDown = sender as NumberTextUpDown;
            double v = upDown.Value.GetValueOrDefault() + 1;
            upDown.Value = v;
        }

        private void TbVolume_OnDownClick(object sender, RoutedEventArgs e)
        {
            NumberTextUpDown upDown = sender as NumberTextUpDown;
            double v = upDown.Value.GetValueOrDefault() - 1;
            if (v < 0)
            {
                v = 0;
            }
            upDown.Value = v;
        }

        /// <summary>
        /// 买开
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Buy_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var tb = sender as TextBlock;
            // Tag is bound to the row's Price, so it unboxes to double; prices that FindLevel does
            // not place on the ladder submit nothing.
            double price = (double)tb.Tag;
            if (null == FindLevel(price))
            {
                return;
            }
            // The combo's selected index is cast straight to MarketPriceTradeType, so the combo's
            // item order must match the enum's values.
            MarketPriceTradeType offsetType = (MarketPriceTradeType)BuyOffsetCombo.SelectedIndex;
            MarketPriceTrader.SubmitOrder(_account, _currInst, price, true, this.BuyDefautVolTxt.Value.Value, offsetType);
        }

        /// <summary>
        /// 买开撤单
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BuyCancel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var tb = sender as TextBlock;
            double price = (double)tb.Tag;
            // Cancels every order recorded in that row's buy list as one batch through
            // CancelLevelOrder.
            MarketPriceLevel level = FindLevel(price);
            if (null == level)
            {
                return;
            }
            CancelLevelOrder(level.BuyOrderList);
        }

        /// <summary>
        /// 卖开
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Sell_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var tb = sender as TextBlock;
            double price = (double)tb.Tag;
            if (null == FindLevel(price))
            {
                return;
            }
            MarketPriceTradeType offsetType = (MarketPriceTradeType)SellOffsetCombo.SelectedIndex;
            MarketPriceTrader.SubmitOrder(_account, _currInst, price, false, this.SellDefautVolTxt.Value.Value, offsetType);
        }

        /// <summary>
        /// 卖开撤单
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SellCancel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var tb = sender as TextBlock;
            double price = (double)tb.Tag;
            MarketPriceLevel level = FindLevel(price);
            if (null == level)
            {
                return;
            }
            CancelLevelOrder(level.SellOrderList);
        }

        /// <summary>
        /// 撤销价位上的委托
        /// </summary>
        /// <param name="prices"></param>
        private void CancelLevelOrder(List<PriceOrderValue> prices)
        {
            // Builds one CancelOrderData per order id, all under the current account, and sends
            // them in a single cancelOrders call with the count; an empty list sends nothing.
            int order_num = prices.Count;
            if (order_num > 0)
            {
                AlvofenDll.CancelOrderData[] list = new AlvofenDll.CancelOrderData[order_num];
                for (int i = 0; i < order_num; ++i)
                {
                    list[i] = new AlvofenDll.CancelOrderData()
                    {
                        accId = _account.AccountId,
                        ordId = prices[i].OrdId
                    };
                }
                AlvofenDll.cancelOrders(list, order_num);
            }
        }

        // 多空开平撤单
        private void CancelOrder(bool isBuy, bool isOpen)
        {
            // Scans every running order on the account and cancels each one on this contract whose
            // side and offset match, with one cancelOrders call per order. For example, isBuy true
            // and isOpen false cancels orders with isBuy == 1 and an offset other than 0.
            if (null == _account || null == _currInst)
            {
                return;
            }
            List<UIOrderData> orderList = _account.RunningOrderList.ToList();
            foreach (UIOrderData v in orderList)
            {
                if (v.code != _currInst.code)
                    continue;

                // Parsed as (v.isBuy == 1) != isBuy, which skips orders on the other side; the
                // offset test below treats offset 0 as open.
                if (v.isBuy == 1 != isBuy)
                    continue;

                if (v.offset == 0 != isOpen)
                    continue;

                AlvofenDll.CancelOrderData[] cancelData = new AlvofenDll.CancelOrderData[1];
                cancelData[0] = new AlvofenDll.CancelOrderData()
                {
                    accId = _account.AccountId,
                    ordId = v.id
                };
                AlvofenDll.cancelOrders(cancelData, 1);
            }
        }

        #region 价格报单面板

        /// <summary>
        /// The four buttons map to (buy, open), (buy, close), (sell, open) and (sell, close).
        /// </summary>
        private void BuyOpenCancel_Click(object sender, RoutedEventArgs e)
        {
            CancelOrder(true, true);
        }

        private void BuyCloseCancel_Click(object sender, RoutedEventArgs e)
        {
            CancelOrder(true, false);
        }

        private void SellOpenCancel_Click(object sender, RoutedEventArgs e)
        {
            CancelOrder(false, true);
        }

        private void SellCloseCancel_Click(object sender, RoutedEventArgs e)
        {
            CancelOrder(false, false);
        }

        /// <summary>
        /// 证券品种发生切换
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CodeListCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (null == CodeListCombo)
            {
                return;
            }
            // Reselecting the current contract changes nothing; otherwise the panel switches to
            // the new one.
            if (null != _currInst && _currInst == CodeListCombo.Instrument)
            {
            }
            else
            {
                // Order matters: BeforeSwitchOrder unregisters and clears orders using the old
                // _currInst and old rows, BeforeSwitchCode then empties the rows, and only after
                // that is _currInst replaced.
                BeforeSwitchOrder();
                BeforeSwitchCode();
                _currInst = CodeListCombo.Instrument;
                UpdateTitle();
                if (null != _currInst)
                {
                    if (null != _marketSubscriber)
                    {
                        _marketSubscriber.Dispose();
                    }
                    // 恢复上次盘口..
                    UIMarketData md = SystemData.Current.FutureMarketPool.Find(_currInst.code);
                    // With a cached quote the ladder is built now, so AfterSwitchOrder can place
                    // orders and positions on rows. Without one, FindLevel returns null and
                    // AfterSwitchOrder places nothing, though it still registers the listeners.
                    if (md != null)
                    {
                        InitBook(md);
                    }
                    // Each quote goes through Helper.ExecInMain; the first one builds the ladder
                    // if no cached quote did, then the markers and the position line are updated.
                    _marketSubscriber = new MarketSubscriber(_currInst, 
                        new Action<UIMarketData>(marketData =>
                        {
                            Helper.ExecInMain(() =>
                            {
                                if (_levels.Count == 0)
                                {
                                    // 初始化盘口数据..
                                    InitBook(marketData);
                                }
                                OnUpdateLastPrice(marketData);
                                OnUpdatePosition();
                            });
                        }));

                    AfterSwitchOrder();
                }
            }
        }

        /// <summary>
        /// 交易账号发生切换
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AccountListCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (null == AccountListCombo || null == AccountListCombo.SelectedAccount)
            {
                return;
            }
            // BeforeSwitchOrder must run while _account still holds the old account, since it
            // unregisters the listeners from it.
            BeforeSwitchOrder();
            _account = AccountListCombo.SelectedAccount;
            UpdateTitle();
            if (null != _account)
            {
                AfterSwitchOrder();
                OnUpdatePosition();
            }
        }

        /// <summary>
        /// 持仓变化事件
        /// </summary>
        /// <param name="price"></param>
        /// <param name="isLong"></param>
        /// <param name="chgVol"></param>
        public void OnPositionUpdate(double price, bool isLong, int chgVol)
        {
            // chgVol is added as given, so a negative change reduces the row's position; prices
            // off the ladder are dropped.
            MarketPriceLevel level = FindLevel(price);
            if (null != level)
            {
                if (isLong)
                {
                    level.BuyPosition += chgVol;
                }
                else
                {
                    level.SellPosition += chgVol;
                }
            }
        }

        /// <summary>
        /// 委托变化事件
        /// </summary>
        /// <param name="order"></param>
        public void OnOrderUpdate(OrgOrderData order)
        {
            // The difference in leave before and after UpdateOrder is this callback's effect.
            // Example: buy leave 5, then 2 fill, leaving 3, so -2 goes to the buy-open or
            // buy-close counter depending on IsOpen.
            MarketPriceLevel level = FindLevel(order._data.price);
            if (null != level)
            {
                int before_buy_open_leave = level.BuyOrderLeave;
                int before_sell_open_leave = level.SellOrderLeave;
                level.UpdateOrder(order);

                if (order.IsBuy)
                {
                    if (order.IsOpen)
                    {
                        AddBuyOpenVol(level.BuyOrderLeave - before_buy_open_leave);
                    }
                    else
                    {
                        AddBuyCloseVol(level.BuyOrderLeave - before_buy_open_leave);
                    }
                }
                else
                {
                    if (order.IsOpen)
                    {
                        AddSellOpenVol(level.SellOrderLeave - before_sell_open_leave);
                    }
                    else
                    {
                        AddSellCloseVol(level.SellOrderLeave - before_sell_open_leave);
                    }
                }

                // A cancel confirmation also finishes a drag move; RetrySubmit acts only if
                // PriceTable_Drop recorded this order id.
                if (order.IsCanceled())
                {
                    RetrySubmit(order);
                }
            }
        }

        /// <summary>
        /// Each Add*Vol adds a signed change to its counter and rewrites its button caption with
        /// the new total, e.g. 0 plus 3 shows 撤开(3); BeforeSwitchOrder zeroes all four.
        /// </summary>
        private void AddBuyOpenVol(int vol)
        {
            this._buyOpenFrozen += vol;
            this.BOCancelBtn.Content = string.Format("撤开({0})", this._buyOpenFrozen);
        }

        private void AddBuyCloseVol(int vol)
        {
            this._buyCloseFrozen += vol;
            this.BCCancelBtn.Content = string.Format("撤平({0})", this._buyCloseFrozen);
        }

        private void AddSellOpenVol(int vol)
        {
            this._sellOpenFrozen += vol;
            this.SOCancelBtn.Content = string.Format("撤开({0})", this._sellOpenFrozen);
        }

        private void AddSellCloseVol(int vol)
        {
            this._sellCloseFrozen += vol;
            this.SCCancelBtn.Content = string.Format("撤平({0})", this._sellCloseFrozen);
        }

        /// <summary>
        /// 切换交易账号/品种之前
        /// </summary>
        private void BeforeSwitchOrder()
        {
            // Rows were loaded and listeners registered only when both were set, so only then is
            // there anything to undo; the counters are reset in every case.
            if (null != _account
                && null != _currInst)
            {
                // 1 解除该账号该证券的委托回调监听
                UnregOrderEvent();

                // 2 清除价格栈的委托信息
                foreach (var level in _levels)
                {
                    level.ClearOrderInfo();
                }
            }

            // 清空冻结的委托量
            this._buyOpenFrozen = 0;
            this._buyCloseFrozen = 0;
            this._sellOpenFrozen = 0;
            this._sellCloseFrozen = 0;
        }

        /// <summary>
        /// 切换交易账号/品种之后
        /// </summary>
        private void AfterSwitchOrder()
        {
            // For each running order on this contract, LoadOrderList puts it on its row. The growth
            // of the row's leave is then added to the matching counter, and orders priced off the
            // ladder are skipped.
            if (null != _account
                && null != _currInst)
            {
                // 1 检查该账号在该证券上的活动委托
                List<UIOrderData> runningOrders = _account.RunningOrderList.ToList();
                foreach (var v in runningOrders)
                {
                    if (v.code != _currInst.code)
                        continue;

                    MarketPriceLevel level = FindLevel(v.price);
                    if (null == level)
                        continue;

                    int before_buy_leave = level.BuyOrderLeave;
                    int before_sell_leave = level.SellOrderLeave;
                    level.LoadOrderList(v);

                    // 累计各个方向的挂单数量
                    if (v.isBuy == 1)
                    {
                        if (v.offset == 0)
                        {
                            AddBuyOpenVol(level.BuyOrderLeave - before_buy_leave);
                        }
                        else
                        {
                            AddBuyCloseVol(level.BuyOrderLeave - before_buy_leave);
                        }
                    }
                    else
                    {
                        if (v.offset == 0)
                        {
                            AddSellOpenVol(level.SellOrderLeave - before_sell_leave);
                        }
                        else
                        {
                            AddSellCloseVol(level.SellOrderLeave - before_sell_leave);
                        }
                    }
                }

                // 2 检查该账号在该证券上的持仓信息
                var pos = _account.FindPositionDetail(_currInst.code);
                // Entries in index 0 add to SellPosition and entries in index 1 add to
                // BuyPosition; entries priced off the ladder are skipped.
                if (null != pos)
                {
                    // 累积各个方向的持仓信息到价格栈
                    foreach (var v in pos[0])
                    {
                        MarketPriceLevel level = FindLevel(v._data.price);
                        if (null == level)
                            continue;

                        level.SellPosition += v.Position;
                    }
                    foreach (var v in pos[1])
                    {
                        MarketPriceLevel level = FindLevel(v._data.price);
                        if (null == level)
                            continue;

                        level.BuyPosition += v.Position;
                    }
                }

                // 3 添加当前账号的委托事件监听
                RegOrderEvent();
            }
        }

        /// <summary>
        /// 监听委托相关的回调
        /// </summary>
        public void RegOrderEvent()
        {
            // Listeners are per-code multicast delegates on the account. += extends an existing
            // entry and Add creates a new one, so each call adds one more subscription and must be
            // paired with UnregOrderEvent.
            if (_account.CodeOrderListeners.ContainsKey(_currInst.code))
            {
                _account.CodeOrderListeners[_currInst.code] += new Action<OrgOrderData>(OnOrderUpdate);
            }
            else
            {
                _account.CodeOrderListeners.Add(_currInst.code, new Action<OrgOrderData>(OnOrderUpdate));
            }
            if (_account.PositionDetailListener.ContainsKey(_currInst.code))
            {
                _account.PositionDetailListener[_currInst.code] += new Action<double, bool, int>(OnPositionUpdate);
            }
            else
            {
                _account.PositionDetailListener.Add(_currInst.code, new Action<double, bool, int>(OnPositionUpdate));
            }
        }

        /// <summary>
        /// 注销委托相关的回调
        /// </summary>
        public void UnregOrderEvent()
        {
            Action<OrgOrderData> od;
            // Removing through a new delegate instance works because delegate equality compares
            // target and method. -= changes only the local copy, so the shrunk delegate is written
            // back, or the key is removed once no handler is left.
            if (_account.CodeOrderListeners.TryGetValue(_currInst.code, out od))
            {
                od -= new Action<OrgOrderData>(OnOrderUpdate);
                if (null == od)
                {
                    _account.CodeOrderListeners.Remove(_currInst.code);
                }
                else
                {
                    _account.CodeOrderListeners[_currInst.code] = od;
                }
            }
            Action<double, bool, int> pd;
            if (_account.PositionDetailListener.TryGetValue(_currInst.code, out pd))
            {
                pd -= new Action<double, bool, int>(OnPositionUpdate);
                if (null == pd)
                {
                    _account.PositionDetailListener.Remove(_currInst.code);
                }
                else
                {
                    _account.PositionDetailListener[_currInst.code] = pd;
                }
            }
        }

        /// <summary>
        /// 更新最后成交价位上的成交量
        /// </summary>
        /// <param name="price"></param>
        /// <param name="vol"></param>
        private void SetLastPrice(double price, int vol)
        {
            // Work is done only when the row changes. On the first call (_lastLevel -1) the grid
            // scrolls to about 12 rows below the trade: row 5 of 51 scrolls to item 17, and row 45
            // clamps to item 50. On later changes the previous row's TradeVol is cleared. A price
            // off the ladder (no trade yet gives 0) marks nothing.
            int row = GetRowNo(price);
            if (row < 0 || row >= _levelCount) return;
            if (_lastLevel != row)
            {
                if (_lastLevel == -1)
                {
                    if (row >= 0 && row < PriceTable.Items.Count)
                    {
                        PriceTable.ScrollIntoView(PriceTable.Items[Math.Min(row + 12, _levelCount - 1)]);
                    }
                }
                else
                {
                    // 清除上一笔成交的成交量标记
                    _lastLevelObj.TradeVol = 0;
                }
                _lastLevel = row;
                // The row object is cached so the next change can clear its TradeVol directly.
                _lastLevelObj = _levels[_lastLevel];
            }

            _lastLevelObj.TradeVol = vol;
        }

        /// <summary>
        /// 响应实时行情
        /// </summary>
        /// <param name="marketData"></param>
        private void OnUpdateLastPrice(UIMarketData marketData)
        {
            if (!marketData.IsValid)
                return;

            if (marketData.AskPrice1 <= marketData.BidPrice1) //过滤跌停价报价<买一价 情况
                return;

            // dotLen sets the decimals for the "N" format of the last price and change. The rate
            // is multiplied by 100 and shown with F's default two decimals, e.g. 0.0123 shows
            // 1.23%.
            fmtProvider.NumberDecimalDigits = marketData.dotLen;

            // 更新最新价
            this.LastPriceTxt.Text = marketData.LastPrice.ToString("N", fmtProvider);

            // 更新成交量
            this.LastVolTxt.Text = marketData.ChangeVolume.ToString();

            // 更新涨跌幅
            this.ZdTxt.Text = string.Format("{0}|{1:F}%", 
                marketData.ZdValue.ToString("N", fmtProvider),
                marketData.ZdValueRate * 100);

            // * 根据品种盈亏决定显示颜色
            if (marketData.ZdValue >= 0)
            {
                // A change of zero or more shows red and a negative change shows green.
                this.LastPriceTxt.Foreground = Brushes.Red;
                this.ZdTxt.Foreground = Brushes.Red;
            }
            else
            {
                this.LastPriceTxt.Foreground = Brushes.Green;
                this.ZdTxt.Foreground = Brushes.Green;
            }

            // * 更新最后成交时间
            this.LastTimeTxt.Text = marketData.LastUpdateTime;

            // 更新最高价
            if (marketData.HighestPrice > _highestPrice)
            {
                // The high only moves up: the old high row loses its flag and the new one gains
                // it, and a new high off the ladder leaves no row flagged. The low block mirrors
                // this downward.
                MarketPriceLevel highest = FindLevel(_highestPrice);
                if (null != highest)
                {
                    highest.RemoveHighestFlag();
                }

                _highestPrice = marketData.HighestPrice;

                highest = FindLevel(_highestPrice);
                if (null != highest)
                {
                    highest.SetHighestFlag();
                }
            }
            // 更新最低价
            if (marketData.LowestPrice < _lowestPrice)
            {
                MarketPriceLevel lowest = FindLevel(_lowestPrice);
                if (null != lowest)
                {
                    lowest.RemoveLowestFlag();
                }

                _lowestPrice = marketData.LowestPrice;

                lowest = FindLevel(_lowestPrice);
                if (null != lowest)
                {
                    lowest.SetLowestFlag();
                }
            }

            // 更新价格栈上的上的最后成交量
            SetLastPrice(marketData.LastPrice, marketData.ChangeVolume);

            // 更新价格栈的上的买一量
            int bid1Row = GetRowNo(marketData.BidPrice1);
            // Row numbers grow as price falls. When the bid rises, the first loop steps up and
            // marks each newly covered row as bid side (2). When it falls, the second loop resets
            // the rows left behind to 0. Example: old row 20 and new 18 mark rows 19 and 18; old
            // 18 and new 20 reset rows 18 and 19. On the first quote _bid1Level is set to bid1Row,
            // so neither loop runs. A bid off the ladder (a zero bid at limit-down) moves nothing.
            if (_bid1Level != bid1Row && null != FindLevel(marketData.BidPrice1))
            {
                if (_bid1Level != -1)
                {
                    // 清除老的买一量显示
                    _levels[_bid1Level].Vol = 0;
                    _levels[_bid1Level].PriceType = 0;
                }
                else
                {
                    _bid1Level = bid1Row;
                }

                while (bid1Row < _bid1Level)
                {
                    // 上涨多少格，改变背景色
                    _levels[--_bid1Level].IsUpMidDown = 2;
                }

                while (bid1Row > _bid1Level)
                {
                    // 下跌多少格，改变背景色
                    _levels[_bid1Level++].IsUpMidDown = 0;
                }
                // 刷新背景色
                _levels[_bid1Level].PriceType = 3;
            }

            // 更新买一量
            if (_bid1Level != -1)
                _levels[_bid1Level].Vol = marketData.BidVolume1;

            // 更新价格栈的上的卖一量
            int ask1Level = GetRowNo(marketData.AskPrice1);
            // Ask rows sit above the bid. When the ask falls, rows down to it become ask side (1);
            // when it rises, rows left behind reset to 0 only while above _bid1Level, so bid rows
            // keep 2. Example: old 15 and new 17 mark rows 16 and 17; old 17 and new 15 reset rows
            // 17 and 16. This block runs after the bid update because it reads _bid1Level.
            if (_ask1Level != ask1Level)
            {
                if (_ask1Level != -1)
                {
                    // 清除老的卖一量显示
                    _levels[_ask1Level].Vol = 0;
                    if (_bid1Level != _ask1Level)
                    {
                        _levels[_ask1Level].PriceType = 0;
                    }
                }
                else
                {
                    _ask1Level = ask1Level;
                }

                while (ask1Level > _ask1Level)
                {
                    // 下跌多少格，改变背景色
                    _levels[++_ask1Level].IsUpMidDown = 1;
                }

                while (ask1Level < _ask1Level)
                {
                    // 上涨多少格，改变背景色
                    if (_ask1Level < _bid1Level)
                    {
                        _levels[_ask1Level].IsUpMidDown = 0;
                    }
                    _ask1Level--;
                } 
                // 刷新背景色
                _levels[_ask1Level].PriceType = 2;
            }

            // 更新卖一量
            _levels[_ask1Level].Vol = marketData.AskVolume1;
        }

        #endregion

        #region 价格委托面板(冻结、转换)


        /// <summary>
        /// 登录账号和订阅证券变更时，更新整体持仓
        /// </summary>
        private void OnUpdatePosition()
        {
            // A missing long or short position shows "--" and counts 0 profit. The total and both
            // parts are truncated to int, e.g. 120.7 and -30.2 give 90（120 | -30）. The color
            // follows the unrounded sum: red above zero, green below, black at zero.
            if (null != _account && null != _currInst)
            {
                double profit1 = 0, profit2 = 0;
                UIPositionData pos1 = _account.GetLongPosition(_currInst.code);
                if (null != pos1)
                {
                    profit1 = pos1.Profit;
                    this.LongPositionTxt.Text = pos1.Vol.ToString();
                }
                else
                {
                    this.LongPositionTxt.Text = "--";
                }
                UIPositionData pos2 = _account.GetShortPosition(_currInst.code);
                if (null != pos2)
                {
                    profit2 = pos2.Profit;
                    this.ShortPositionTxt.Text = pos2.Vol.ToString();
                }
                else
                {
                    this.ShortPositionTxt.Text = "--";
                }

                double profit = profit1 + profit2;
                this.PositionProfitTxt.Text = string.Format("{0}（{1} | {2}）", 
                    (int)profit, (int)profit1, (int)profit2);
                if (profit > 0)
                {
                    PositionProfitTxt.Foreground = Brushes.Red;
                }
                else if (profit < 0)
                {
                    PositionProfitTxt.Foreground = Brushes.Green;
                }
                else
                {
                    PositionProfitTxt.Foreground = Brushes.Black;
                }
            }
        }

        /// <summary>
        /// 更新交易器当前标题
        /// </summary>
        void UpdateTitle()
        {
            if (null != _account && null != _currInst)
            {
                // GetWindow returns null while the control is not hosted in a window; in that case
                // the title is left unchanged.
                Window win = Window.GetWindow(this);
                if (null != win)
                {
                    win.Title = string.Format("{0} - {1}", _account.AccountNick, _currInst.code);
                }
            }
        }
        #endregion

        #region DataGrid 拖拽

        /// <summary>
        /// Drag state is set on press and read on drop: the source row, and its column display
        /// index, 1 for the buy column or 3 for the sell column in the grid's column order.
        /// </summary>
        private MarketPriceLevel _dragPriceLevel = null;
        private int _dragColumn = -1;
        private void PriceTable_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Walks up the visual tree from the element under the mouse until it reaches a
            // DataGridCell or the grid itself; a press with no cell drags nothing.
            _dragPriceLevel = null;
            IInputElement ele = PriceTable.InputHitTest(e.GetPosition(PriceTable));
            while (ele != PriceTable)
            {
                if (null != ele && ele is DataGridCell)
                {
                    _dragPriceLevel = (MarketPriceLevel)((DataGridCell)ele).DataContext;
                    _dragColumn = ((DataGridCell)ele).Column.DisplayIndex;
                    if (_dragColumn == 1) // 买一列
                    {
                        // A press on a buy or sell cell with no leave returns without dragging,
                        // and the press still reaches the cell's own handler because nothing marks
                        // it handled.
                        if (_dragPriceLevel.BuyOrderLeave == 0)
                        {
                            return;
                        }
                    }
                    if (_dragColumn == 3) // 卖一列
                    {
                        if (_dragPriceLevel.SellOrderLeave == 0)
                        {
                            return;
                        }
                    }
                    Console.WriteLine(string.Format("MouseLeftButtonDown Enter {0}:{1}",
                        _dragPriceLevel.Price, _dragColumn));
                    break;
                }
                if (null != ele)
                {
                    ele = VisualTreeHelper.GetParent(ele as DependencyObject) as IInputElement;
                }
            }
            // Only the buy and sell columns start a drag; for any other press _dragColumn is reset
            // to -1.
            if (null == _dragPriceLevel || (_dragColumn != 1 && _dragColumn != 3))
            {
                _dragColumn = -1;
                return;
            }

            // 先试下 控件支持的拖拽格式
            var effect = System.Windows.DragDrop.DoDragDrop(PriceTable, _dragPriceLevel,
                            DragDropEffects.Move);

            // DoDragDrop runs the whole drag before returning, so the drop handler has already
            // acted; the effect here is only logged.
            if (effect != DragDropEffects.None)
            {
                Console.WriteLine(string.Format("MouseLeftButtonDown {0}",
                    _dragPriceLevel.Price));
            }
            return;
        }
        
        /// <summary>
        /// 数据行允许拽放
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PriceTable_DragEnter(object sender, DragEventArgs e)
        {
            if (sender is DataGrid)
            {
                // A DataObject built from a MarketPriceLevel exposes its type's full name as the
                // format, so only rows dragged from a ladder are accepted.
                if (!e.Data.GetDataPresent("zaldenex.core.MarketPriceLevel"))
                {
                    e.Effects = DragDropEffects.None;
                    Console.WriteLine(string.Format("DragEnter None>>>"));
                }
                else
                {
                    e.Effects = DragDropEffects.Move;
                    Console.WriteLine(string.Format("DragEnter Move<<<"));
                }
            }
            return;
        }

        /// <summary>
        /// Maps each order id cancelled by a drag to its destination price until RetrySubmit
        /// consumes it on the cancel callback; a repeated id keeps its first target.
        /// </summary>
        private Dictionary<long, double> _dragTargetPrices = new Dictionary<long,double>();

        private void PriceTable_Drop(object sender, DragEventArgs e)
        {
            DataGrid grid = sender as DataGrid;
            if (null == grid)
            {
                return;
            }
            if (!e.Data.GetDataPresent("zaldenex.core.MarketPriceLevel"))
            {
                return;
            }
            // 拖动后的行的价格水平
            Point p = e.GetPosition(grid);
            // The hit is expected on a cell template's Grid, whose DataContext is the target row;
            // any other hit drops nothing.
            HitTestResult ht = VisualTreeHelper.HitTest(grid, p);
            MarketPriceLevel destPriceLevel = null;
            if (ht.VisualHit is Grid)
            {
                destPriceLevel = (ht.VisualHit as Grid).DataContext as MarketPriceLevel;
            }
            if (null == destPriceLevel)
            {
                return;
            }
            // 拖动后的列的编号
            DataGridColumn dc = null;
            // Finds the column by summing ActualWidth from the left until it passes X. With widths
            // 30, 60, 80, 60, 30 and X = 100, the totals run 30, 90, 170, so the third (price)
            // column is picked.
            double th = 0;
            foreach (DataGridColumn col in grid.Columns)
            {
                th += col.ActualWidth;
                if (th > p.X)
                {
                    dc = col;
                    break;
                }
            }

            // Only a drop onto the same column the drag started in moves orders; any other drop is
            // just marked handled.
            if (null != dc && _dragColumn == dc.DisplayIndex)
            {
                // 把所有的旧委托撤单，然后把未成交部分挂在新价位上

                if (_dragColumn == 1)
                {
                    if (_dragPriceLevel.BuyOrderLeave > 0)
                    {
                        // Cancels go out first and every id is then recorded, so each resubmit
                        // waits for that order's own cancel callback.
                        CancelLevelOrder(_dragPriceLevel.BuyOrderList);

                        foreach (PriceOrderValue v in _dragPriceLevel.BuyOrderList)
                        {
                            if (!_dragTargetPrices.ContainsKey(v.OrdId))
                            {
                                _dragTargetPrices.Add(v.OrdId, destPriceLevel.Price);
                            }
                        }
                    }
                }
                else 
                {
                    if (_dragPriceLevel.SellOrderLeave > 0)
                    {
                        CancelLevelOrder(_dragPriceLevel.SellOrderList);

                        foreach (PriceOrderValue v in _dragPriceLevel.SellOrderList)
                        {
                            if (!_dragTargetPrices.ContainsKey(v.OrdId))
                            {
                                _dragTargetPrices.Add(v.OrdId, destPriceLevel.Price);
                            }
                        }
                    }
                }
            }

            e.Handled = true;
        }

        /// <summary>
        /// 如果撤单后，有剩余未成交的报单，用新价格补充
        /// </summary>
        /// <param name="orgOrder"></param>
        private void RetrySubmit(OrgOrderData orgOrder)
        {
            double destPrice;
            if (!_dragTargetPrices.TryGetValue(orgOrder._data.ordId, out destPrice))
            {
                return;
            }
            // Remaining volume is original minus traded: 10 and 4 give 6, resubmitted as a limit
            // order (priceType 0) at the destination price with the same side and offset. A fully
            // filled order is not resubmitted, and the map entry is removed either way, so a
            // repeated cancel callback does nothing.
            int porder_vol = orgOrder._data.originalVol - orgOrder._data.tradedVol;
            if (porder_vol > 0)
            {
                // 以限价按新价格重挂
                AlvofenDll.SubmitOrderData order = default(AlvofenDll.SubmitOrderData);
                order.accId = this._account.AccountId;
                order.srcId = 0;
                order.exchId = _currInst.exchId;
                order.code = _currInst.code;
                order.priceType = 0;
                order.priceValue = destPrice;
                order.isBuy = orgOrder._data.isBuy;
                order.vol = porder_vol;
                order.offset = orgOrder._data.offset;

                AlvofenDll.sendOrderWithTimeout(ref order, 0);
            }

            _dragTargetPrices.Remove(orgOrder._data.ordId);
        }

        #endregion

        #endregion
    }
}
