/*
 * Runs the order entry panel for one trading account. initUI wires the embedded order input
 * control so that each instrument change disposes the previous quote subscription and opens a new
 * one, whose callbacks are sent to the UI thread and drawn by UpdateMarket. The latest quote is
 * kept so a price type change can feed it back to the input control. All six buy and sell buttons
 * go through submitOrder with a side and an offset, while cancel-all and close-all act on the
 * whole account. initUI must run first, since it sets the account id every call uses.
 */
using VellaTro.cmpt;
using VellaTro.configure;
using VellaTro.dll;
using VellaTro.tdcore;
using VellaTro.utility;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using zaldenex.crystal.window;
using zaldenex.ui_shell.ui_page;

namespace zaldenex
{
    /// <summary>
    /// SubmitPanel.xaml 的交互逻辑
    /// </summary>
    public partial class SubmitPanel : UserControl
    {
        /// <summary>
        /// Set by initUI and sent with every order, cancel-all and close-all call.
        /// </summary>
        private string m_accId;
        /// <summary>
        /// Always 0 here, so cancel-all and close-all pass strategy 0.
        /// </summary>
        private long m_strategyId;
        /// <summary>
        /// Instrument currently subscribed; null until the first instrument change, and compared by
        /// selectInstrument and UpdateMarket.
        /// </summary>
        private UIInstrumentData m_currCode;
        /// <summary>
        /// Latest accepted quote; cleared on instrument change so a price type change cannot push
        /// the previous contract's quote.
        /// </summary>
        private UIMarketData m_currMarketData;
        /// <summary>
        /// Holds the single live subscription; it is disposed before being replaced, so only one
        /// feed is active at a time.
        /// </summary>
        private MarketSubscriber m_codeUnit;
        public SubmitPanel()
        {
            InitializeComponent();
            Helper.setInputLanguage();
        }

        private Dictionary<string, int> m_code2Row = new Dictionary<string, int>();

        public void initUI(FutTradeAccount accData)
        {
            m_accId = accData.AccountId;
            m_strategyId = 0;

            OrderInputParam.OnInstrumentChanged = (instr) =>
            {
                // The old quote is dropped before the new subscription starts, so only ticks for
                // the new contract can fill it again.
                m_currMarketData = null;
                m_currCode = instr;
                if (m_codeUnit != null)
                {
                    m_codeUnit.Dispose();
                }
                // Quote callbacks may arrive off the UI thread, so ExecInMain moves them there
                // before any label is touched.
                m_codeUnit = new MarketSubscriber(m_currCode, (data) =>
                {
                    Helper.ExecInMain(() =>
                    {
                        UpdateMarket(data);
                    });
                });
            };
            OrderInputParam.OnPriceTypeChanged = (priceType) =>
            {
                // Pushes the last quote again so the input control is refreshed under the new
                // price type without waiting for the next tick.
                if (m_currMarketData != null)
                {
                    OrderInputParam.UpdateMarket(m_currMarketData);
                }
            };
            OrderInputParam.Init();
        }

        public void selectInstrument(string code,int vol = 1)
        {
            //相同合约行情订阅不要重复进行订阅
            if (m_currCode != null && m_currCode.code == code)
            {
                return;
            }
            // An unknown code leaves the current contract unchanged, but the volume is still
            // applied; for example, ("XX", 3) keeps the old contract with volume 3.
            var instData = SystemData.Current.findInst(code);
            if (instData != null)
            {
                OrderInputParam.InstrumentData = instData;
            }
            OrderInputParam.Volume = vol;
        }

        /// <summary>
        /// Selects the instrument for the given direction; opening starts from the default volume.
        /// </summary>
        public void selectInstrument(string code, UIDirection dir)
        {
            selectInstrument(code);
        }

        private void UpdateMarket(UIMarketData market)
        {
            // Any exception is swallowed, so a malformed tick leaves the labels showing the
            // previous values.
            try
            {
                // Drops a tick whose InstrumentID is not the current code, such as a late tick
                // from a subscription that was just disposed.
                if (m_currCode != null && !m_currCode.code.Equals(market.InstrumentID))
                {
                    return;
                }
                m_currMarketData = market;
                OrderInputParam.UpdateMarket(m_currMarketData);

                Brush matchColor = null;
                var percentStr = "0 / 0 %";
                // Without a positive previous settlement price there is no base to divide by, so
                // "0 / 0 %" is shown. Example: previous 4000, last 4040 gives 40 and 40*100/4000 =
                // 1, shown as "40.00 / 1.00%".
                if (Helper.NOR_VALUE(m_currMarketData.PreSettlementPrice) > 0)
                {
                    double priceChange = (m_currMarketData.LastPrice - m_currMarketData.PreSettlementPrice);
                    if (priceChange > 0)
                    {
                        matchColor = Helper.getUpperColor();
                    }
                    else if (priceChange < 0)
                    {
                        matchColor = Helper.getDownColor();
                    }
                    var change = priceChange * 100 / m_currMarketData.PreSettlementPrice;
                    percentStr = string.Format("{0:F} / {1:F}%", priceChange, change);
                }
                this.lbUpPer.Content = percentStr;
                // When the price is unchanged matchColor stays null, so the labels keep the colour
                // from the previous tick.
                if (matchColor != null)
                {
                    this.lbUpPer.Foreground = matchColor;
                }
                this.lbLastPrice.Content = Helper.ToPriceString(m_currMarketData.LastPrice,m_currCode.dotLen);
                if (matchColor != null)
                {
                    this.lbLastPrice.Foreground = matchColor;
                }
                this.lbTopPrice.Content = string.Format("{0}/{1}",
                    Helper.ToPriceString(m_currMarketData.UpperLimitPrice, m_currCode.dotLen),
                    Helper.ToPriceString(m_currMarketData.HighestPrice, m_currCode.dotLen));
                this.lbBottomPrice.Content = string.Format("{0}/{1}",
                    Helper.ToPriceString(m_currMarketData.LowerLimitPrice, m_currCode.dotLen),
                    Helper.ToPriceString(m_currMarketData.LowestPrice, m_currCode.dotLen));
                this.lbAskPrice1.Content = Helper.ToPriceString(m_currMarketData.AskPrice1, m_currCode.dotLen);
                this.lbAskVol1.Content = m_currMarketData.AskVolume1;
                this.lbBidPrice1.Content = Helper.ToPriceString(m_currMarketData.BidPrice1, m_currCode.dotLen);
                this.lbBidVol1.Content = m_currMarketData.BidVolume1;
                // Milliseconds are padded to three digits, so 5 is shown as ".005".
                this.lbLastTime.Content = m_currMarketData.UpdateTime + string.Format(".{0:D3}", m_currMarketData.UpdateMillisec);
            }
            catch (Exception )
            { }
        }
        private void submitOrder(bool isBuy,OrderOffset offset)
        {
            // Confirmation comes first; declining stops the order before any input is checked.
            if (!ConfirmParam.Current.Confirm(ConfirmType.ORDER_SUBMIT))
            {
                return;
            }
            if (OrderInputParam.InstrumentData == null)
            {
                Helper.showErrorMsg(string.Format("合约【{0}】无效，请选择合约!",this.OrderInputParam.InstrumentText));
                return;
            }
            try
            {
                AlvofenDll.SubmitOrderData order = new AlvofenDll.SubmitOrderData();
                var inst = OrderInputParam.InstrumentData;
                order.accId = m_accId;
                order.srcId = 0;
                order.exchId = inst.exchId;
                order.code = inst.code;
                order.priceType = (byte)OrderInputParam.PriceType;
                order.priceValue = OrderInputParam.ValidPrice;
                // Volume is cast to int for the order record.
                order.vol = (int)OrderInputParam.Volume;
                order.isBuy = (byte)(isBuy ? 1 : 0);
                order.offset = (byte)offset;
                // A return of 0 means the send failed; any other value is accepted silently.
                long ret = AlvofenDll.sendOrderWithTimeout(ref order,OrderInputParam.Timeout);
                if (ret == 0) {
                    Helper.showErrorMsg("提交报单失败!");
                }
            }
            catch (Exception ex)
            {
                // Exceptions raised while reading the input values or sending are reported with
                // their message instead of reaching the caller.
                Helper.showErrorMsg(string.Format("参数输入错误，提交订单失败,({0})",ex.Message));
            }
        }
        private void btBuyOpen_Click(object sender, RoutedEventArgs e)
        {
            //开多
            submitOrder(true, OrderOffset.OPEN);
        }

        private void btBuyClose_Click(object sender, RoutedEventArgs e)
        {
            //平空
            submitOrder(true, OrderOffset.CLOSE);
        }

        private void btBuyCloseToday_Click(object sender, RoutedEventArgs e)
        {
            //平空今
            submitOrder(true, OrderOffset.CLOSE_TODAY);
        }

        private void btSellOpen_Click(object sender, RoutedEventArgs e)
        {
            //开空
            submitOrder(false, OrderOffset.OPEN);
        }

        private void btSellClose_Click(object sender, RoutedEventArgs e)
        {
            //平多
            submitOrder(false, OrderOffset.CLOSE);
        }

        private void btSellCloseToday_Click(object sender, RoutedEventArgs e)
        {
            //平多今
            submitOrder(false, OrderOffset.CLOSE_TODAY);
        }

        private void btCancelAllOrder_Click(object sender, RoutedEventArgs e)
        {
            //全撤
            AlvofenDll.cancelAllOrder(m_accId, m_strategyId);
        }

        private void btCloseAllPos_Click(object sender, RoutedEventArgs e)
        {
            //平仓
            if (!ConfirmParam.Current.Confirm(ConfirmType.POSITION_CLOSE))
            {
                return;
            }
            AlvofenDll.closeAllPosition(m_accId, m_strategyId);
        }

        private void btFastOrder_Click(object sender, RoutedEventArgs e)
        {
            //快速下单
            var win = new SmartOrderWnd();
            win.Show();
        }


    }
}
