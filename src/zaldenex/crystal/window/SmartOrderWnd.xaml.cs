/*
 * The fast order window (快速下单): an account picker, the order input panel and the seven-row
 * price ladder of SmartMarketPanel. Choosing a contract subscribes its quotes, which feed both
 * panels on the UI thread; the six buttons send buy/sell × open/close/close-today orders for the
 * chosen account, as SubmitPanel does. Closing the window drops the subscription.
 */
using System;
using System.Windows;
using MahApps.Metro.Controls;
using VellaTro.configure;
using VellaTro.dll;
using VellaTro.tdcore;
using VellaTro.utility;

namespace zaldenex.crystal.window
{
    public partial class SmartOrderWnd : MetroWindow
    {
        /// <summary>
        /// The quote subscription for the chosen contract. It is replaced on every contract change
        /// and disposed when the window closes, so at most one is open at a time.
        /// </summary>
        private MarketSubscriber m_codeUnit;
        private UIInstrumentData m_currCode;
        /// <summary>
        /// The last quote of the current contract. It stays null until the first tick after a
        /// contract change, so a price-type change never reuses the old contract's prices.
        /// </summary>
        private UIMarketData m_currMarketData;

        public SmartOrderWnd()
        {
            InitializeComponent();

            accountComboBox.Init();
            accountComboBox.SelectedIndex = 0;

            // The old quote and the new contract are set before the old subscription is dropped. A
            // null contract leaves the window with no subscription.
            OrderInputParam.OnInstrumentChanged = (instr) =>
            {
                m_currMarketData = null;
                m_currCode = instr;
                MarketPanel.Instrument = instr;
                if (m_codeUnit != null)
                {
                    m_codeUnit.Dispose();
                    m_codeUnit = null;
                }
                if (instr == null)
                {
                    return;
                }
                // Ticks reach UpdateMarket later on the main thread, when the contract may already
                // have changed; UpdateMarket checks for that.
                m_codeUnit = new MarketSubscriber(instr, (data) =>
                {
                    Helper.ExecInMain(() =>
                    {
                        UpdateMarket(data);
                    });
                });
            };
            // Refills the price from the last quote so the new price type takes effect without
            // waiting for the next tick. Before the first tick nothing happens.
            OrderInputParam.OnPriceTypeChanged = (priceType) =>
            {
                if (m_currMarketData != null)
                {
                    OrderInputParam.UpdateMarket(m_currMarketData);
                }
            };
            OrderInputParam.Init();

            // Without this the subscription would keep posting ticks to a window that is already
            // closed.
            this.Closed += (s, e) =>
            {
                if (m_codeUnit != null)
                {
                    m_codeUnit.Dispose();
                    m_codeUnit = null;
                }
            };
        }

        private void UpdateMarket(UIMarketData market)
        {
            // A late tick of the previous contract is dropped.
            if (m_currCode == null || !m_currCode.code.Equals(market.InstrumentID))
            {
                return;
            }
            // Kept for OnPriceTypeChanged, which replays it into the input panel.
            m_currMarketData = market;
            OrderInputParam.UpdateMarket(market);
            MarketPanel.UpdateMarket(market);
        }

        private void submitOrder(bool isBuy, OrderOffset offset)
        {
            // If the user declines the confirmation, no order is sent and no other check runs.
            if (!ConfirmParam.Current.Confirm(ConfirmType.ORDER_SUBMIT))
            {
                return;
            }
            FutTradeAccount acc = accountComboBox.SelectedAccount;
            if (acc == null)
            {
                Helper.showErrorMsg("请选择账户!", this);
                return;
            }
            // Null when the typed contract text matches no contract, so the message repeats the
            // text as typed.
            if (OrderInputParam.InstrumentData == null)
            {
                Helper.showErrorMsg(string.Format("合约【{0}】无效，请选择合约!", OrderInputParam.InstrumentText), this);
                return;
            }
            try
            {
                AlvofenDll.SubmitOrderData order = new AlvofenDll.SubmitOrderData();
                var inst = OrderInputParam.InstrumentData;
                order.accId = acc.AccountId;
                order.srcId = 0;
                order.exchId = inst.exchId;
                order.code = inst.code;
                order.priceType = (byte)OrderInputParam.PriceType;
                order.priceValue = OrderInputParam.ValidPrice;
                // The cast drops any fraction of the entered volume.
                order.vol = (int)OrderInputParam.Volume;
                order.isBuy = (byte)(isBuy ? 1 : 0);
                order.offset = (byte)offset;
                // The timeout comes from the input panel, unlike the ladder orders, which pass 0.
                // A return of 0 means the send failed.
                long ret = AlvofenDll.sendOrderWithTimeout(ref order, OrderInputParam.Timeout);
                if (ret == 0)
                {
                    Helper.showErrorMsg("提交报单失败!", this);
                }
            }
            catch (Exception ex)
            {
                // Any exception while the order is built or sent is shown as an input error
                // instead of leaving the click handler.
                Helper.showErrorMsg(string.Format("参数输入错误，提交订单失败,({0})", ex.Message), this);
            }
        }

        /// <summary>
        /// Each of the six buttons only fixes the side and offset; all checks and sending happen in
        /// submitOrder.
        /// </summary>
        private void btBuyOpen_Click(object sender, RoutedEventArgs e)
        {
            submitOrder(true, OrderOffset.OPEN);
        }

        private void btBuyClose_Click(object sender, RoutedEventArgs e)
        {
            submitOrder(true, OrderOffset.CLOSE);
        }

        private void btBuyCloseToday_Click(object sender, RoutedEventArgs e)
        {
            submitOrder(true, OrderOffset.CLOSE_TODAY);
        }

        private void btSellOpen_Click(object sender, RoutedEventArgs e)
        {
            submitOrder(false, OrderOffset.OPEN);
        }

        private void btSellClose_Click(object sender, RoutedEventArgs e)
        {
            submitOrder(false, OrderOffset.CLOSE);
        }

        private void btSellCloseToday_Click(object sender, RoutedEventArgs e)
        {
            submitOrder(false, OrderOffset.CLOSE_TODAY);
        }
    }
}
