/*
 * Follows one master signal and the follower orders sent for it, cancelling and resubmitting them
 * under a guard model. A guard can cancel after a timeout, or when the last price moves against
 * the first order by a set amount. OnOrderEvent waits until every order has settled, then either
 * ends the signal or resubmits the unfilled rest at a new price through the send function it was
 * given. The order list holds the same SignalOrder objects that LocalGdUnit updates from order
 * reports. The tracer ends after the guard's RetryTimes rounds, or once all orders settle after a
 * master cancel.
 */
using VellaTro.dll;
using VellaTro.module.gdsyn.model;
using VellaTro.tdcore;
using VellaTro.utility;
using System;
using System.Collections.Generic;

namespace VellaTro.gdsyn.model {

    public class TradeSignalTracer {
        TradeSignal m_tradeSignal;
        List<SignalOrder> m_orderList;
        GDGuardModel m_guardModel;
        /// <summary>
        /// Number of resubmit rounds done, compared with the guard's RetryTimes.
        /// </summary>
        int m_retryTimes = 0;
        /// <summary>
        /// Set when the master signal is cancelled, so the tracer ends instead of resubmitting once
        /// all orders settle.
        /// </summary>
        bool m_signalCancel;
        UIMarketData m_marketData;
        /// <summary>
        /// Id of the scheduled cancel-timeout or order-timeout task; 0 means none is tracked.
        /// </summary>
        long m_mmTimerId;
        /// <summary>
        /// True between issuing cancels and the next resubmit; OnOrderEvent resubmits only while it
        /// is set.
        /// </summary>
        bool IsCancelMode = false;
        /// <summary>
        /// Market observer registration for the price-tick guard; 0 means not registered.
        /// </summary>
        int _marketSubscriberID = 0;
        /// <summary>
        /// Submit function from LocalGdUnit; it returns null when an order could not be sent.
        /// </summary>
        Func<SignalOrder, SignalOrder> m_sendOrder;

        /// <summary>
        /// For a restored signal: the order list starts empty and is filled by LoadOrder, and no
        /// guard is started.
        /// </summary>
        public TradeSignalTracer(TradeSignal tradeSignal, GDGuardModel guardSetting,
            Func<SignalOrder, SignalOrder> sendOrderFn) {
            m_tradeSignal = tradeSignal;
            m_marketData = SystemData.Current.FutureMarketPool.Find(tradeSignal.Symbol);
            m_orderList = new List<SignalOrder>();
            m_guardModel = guardSetting;
            m_sendOrder = sendOrderFn;
            IsCompleted = false;
        }

        public void LoadOrder(SignalOrder order) {
            m_orderList.Add(order);
        }

        /// <summary>
        /// For a newly followed signal: keeps the caller's list object as its order list and starts
        /// the guard at once.
        /// </summary>
        public TradeSignalTracer(FutTradeAccount signalSource, OrgOrderData signal, List<SignalOrder> signalOrders, GDGuardModel guardSetting, Func<SignalOrder, SignalOrder> sendOrderFn) {
            m_tradeSignal = new TradeSignal(signalSource, signal);
            string symbol = signal._data.code;
            m_marketData = SystemData.Current.FutureMarketPool.Find(symbol);
            m_orderList = signalOrders;
            m_guardModel = guardSetting;
            m_sendOrder = sendOrderFn;
            IsCompleted = false;
            IsCancelMode = false;

            StartGuard();
        }

        private void StartGuard() {
            if (m_guardModel == null) return;
            if (m_guardModel.CancelByTimeout > 0) {
                m_mmTimerId = MMTimer.Current.AddMSTask(m_guardModel.CancelByTimeout, new Action(OnCancelEvent));
            }
            if (m_guardModel.CancelByPriceTick > 0) {
                // Price guard example: the first order buys at 3500 and CancelByPriceTick is 3, so
                // a last price of 3503 gives 3 and fires the cancel. The difference is in price
                // units, and only the first order's price and side are used.
                _marketSubscriberID = m_marketData.Observer.RegistryWithID((md) => {
                    if (m_orderList.Count > 0) {
                        double adsPriceTick = m_orderList[0].IsBuy ?
                            md.LastPrice - m_orderList[0].OrderPrice :
                            m_orderList[0].OrderPrice - md.LastPrice;
                        if (adsPriceTick >= m_guardModel.CancelByPriceTick) {
                            OnCancelEvent();
                        }
                    } else {
                        // With no orders left, the observer removes itself.
                        UnsubscribeMarket();
                    }
                });
            }
        }

        public TradeSignal TradeSignal { get { return m_tradeSignal; } }
        public List<SignalOrder> OrderList { get { return m_orderList; } }
        public bool IsCompleted { get; set; }

        /// <summary>
        /// Shared by both guards: removes both so that neither fires again, then cancels orders in
        /// flight. If none were in flight, the rest is resubmitted now; otherwise OnOrderEvent
        /// resubmits once the cancels settle.
        /// </summary>
        private void OnCancelEvent() {
            if (m_guardModel != null) {
                if (m_guardModel.CancelByTimeout > 0 && m_mmTimerId != 0) {
                    MMTimer.Current.RemoveTask(m_mmTimerId);
                    m_mmTimerId = 0;
                }
                if (m_guardModel.CancelByPriceTick > 0) {
                    UnsubscribeMarket();
                }
            }
            if (CancelOrder() == 0) // 没有在途单，持续追单
            {
                RetrySubmitOrder();
            }
        }

        // 处理终端未收到signal(撤单、追单)
        public void OnSignalEvent(OrgOrderData order) {
            if (!m_tradeSignal.Id.Equals(order.OrderId)) {
                return;
            }
            if (order.IsOrder) {
                // A master cancel cancels the unfinished follower orders and marks the signal, so
                // no resubmit follows once they settle.
                if (order._data.status == (int)OrderStatus.ORDER_STATUS_CANCELED) {
                    m_tradeSignal.UpdateTime = order._data.updateTime;
                    m_signalCancel = true;
                    CancelOrder();
                } else if (order._data.status == (int)OrderStatus.ORDER_STATUS_PENDING && m_guardModel != null && m_guardModel.OrderModeCancelTimeout >= 0) {
                    if (m_guardModel.OrderModeCancelTimeout > 0) {
                        MMTimer.Current.AddMSTask(m_guardModel.OrderModeCancelTimeout, () => {
                            CancelOrder();
                        });
                    } else {
                        CancelOrder();
                    }
                }
            }
        }

        /// <summary>
        /// Called from reports on this tracer's orders; LocalGdUnit has already updated the order
        /// fields, so this only counts statuses over the whole list.
        /// </summary>
        public void OnOrderEvent(OrgOrderData order) {
            int completeCnt = 0, pendingCnt = 0;
            foreach (var so in m_orderList) {
                if (so.Status == (int)OrderStatus.ORDER_STATUS_PENDING) {
                    pendingCnt++;
                } else if (AlvofenDll.isCompletedStatus((OrderStatus)so.Status)) {
                    completeCnt++;
                }
            }
            // An empty list also matches here (0 of 0), so a tracer whose orders were all dropped
            // ends on the next report.
            if (pendingCnt == m_orderList.Count) {
                OnEnd();
            } else if (completeCnt + pendingCnt == m_orderList.Count) {
                if (m_signalCancel) {
                    OnEnd();
                } else {
                    if (IsCancelMode) RetrySubmitOrder();
                }
            }
        }

        private void RetrySubmitOrder() {
            if (m_guardModel == null) {
                return;
            }
            // Example: RetryTimes 2 allows rounds at counts 0 and 1, and the third attempt ends
            // the tracer.
            if (m_guardModel.RetryTimes <= m_retryTimes) { // 下单过多直接结束
                OnEnd();
                return;
            }

            // The old list is swapped out, so only orders sent in this round are tracked from now
            // on.
            var ownOrderList = m_orderList;
            m_orderList = new List<SignalOrder>();

            foreach (var own in ownOrderList) {
                if (own.Status == (int)OrderStatus.ORDER_STATUS_PENDING)
                    continue;
                var signalOrder = new SignalOrder();
                signalOrder.Nick = own.Nick;
                signalOrder.TradingDay = own.TradingDay;
                signalOrder.CreateTime = TimeTools.GetCurrentTimestamp();
                signalOrder.SignalId = own.SignalId;
                signalOrder.TradeAccount = own.TradeAccount;
                signalOrder.SrcId = own.SrcId;
                signalOrder.ExchId = own.ExchId;
                signalOrder.InstrumentCode = own.InstrumentCode;
                signalOrder.IsBuy = own.IsBuy;
                signalOrder.Offset = own.Offset;
                // Resubmits only the unfilled part: 5 ordered and 3 traded gives 2. A fully traded
                // order gives 0, which the send function refuses, so it drops out.
                signalOrder.Volume = own.Volume - own.TradedVol;
                signalOrder.IsReversed = own.IsReversed;
                signalOrder.LocalOrderId = 0;

                signalOrder.PriceValue = own.PriceValue;
                // ANY_PRICE goes to market, and LAST_PRICE and DUI_PRICE price from the current
                // quote. Otherwise the previous order price is pushed further: a buy at 3500 with
                // tick 1 and AddPriceTick 2 gives 3502, then 3504 on the next round.
                if (m_guardModel.OrderPriceType == GDGuardModel.FollowPriceType.ANY_PRICE) {
                    signalOrder.PriceType = (int)ORDER_PRICE_TYPE.MARKET_PRICE;
                    signalOrder.OrderPrice = 0;
                } else {
                    signalOrder.PriceType = (int)ORDER_PRICE_TYPE.LIMIT_PRICE;
                    if (m_guardModel.OrderPriceType == GDGuardModel.FollowPriceType.LAST_PRICE) {
                        signalOrder.OrderPrice = own.IsBuy ? m_marketData.LastPrice + m_guardModel.AddPriceTick * m_marketData.PriceTick :
                            m_marketData.LastPrice - m_guardModel.AddPriceTick * m_marketData.PriceTick;
                    } else if (m_guardModel.OrderPriceType == GDGuardModel.FollowPriceType.DUI_PRICE) {
                        signalOrder.OrderPrice = own.IsBuy ? m_marketData.AskPrice1 + m_guardModel.AddPriceTick * m_marketData.PriceTick :
                            m_marketData.BidPrice1 - m_guardModel.AddPriceTick * m_marketData.PriceTick;
                    } else {
                        signalOrder.OrderPrice = own.IsBuy ? own.OrderPrice + m_guardModel.AddPriceTick * m_marketData.PriceTick :
                            own.OrderPrice - m_guardModel.AddPriceTick * m_marketData.PriceTick;
                    }
                }

                var newSignalOrder = m_sendOrder(signalOrder);
                if (newSignalOrder != null) m_orderList.Add(newSignalOrder);
            }

            // The round counts even if nothing was sent.
            m_retryTimes++;
            IsCancelMode = false;
            // Arms the order timeout only when something was sent; its id replaces m_mmTimerId.
            if (m_orderList.Count > 0 && m_guardModel.OrderTimeout > 0) {
                m_mmTimerId = MMTimer.Current.AddMSTask(m_guardModel.OrderTimeout, new Action(OnTraceOrderTimeout));
            }
        }
        /// <summary>
        /// Same cancel-or-resubmit choice as OnCancelEvent, without removing the guards.
        /// </summary>
        private void OnTraceOrderTimeout() {
            if (CancelOrder() == 0) {
                RetrySubmitOrder();
            }
        }

        // return: 在途单数量
        private int CancelOrder() {
            if (m_orderList.Count == 0) {
                return 0;
            }
            // The array is sized for every order in the list; only the first cnt entries are
            // filled and passed to the cancel call.
            var cancelOrders = new AlvofenDll.CancelOrderData[m_orderList.Count];
            int cnt = 0;
            for (int i = 0; i < m_orderList.Count; ++i) {
                if (AlvofenDll.isCompletedStatus((OrderStatus)m_orderList[i].Status))
                    continue;
                cancelOrders[cnt].accId = m_orderList[i].TradeAccount;
                cancelOrders[cnt].srcId = 0;
                if (m_orderList[i].IsNowOrder) {
                    cancelOrders[cnt].ordId = m_orderList[i].LocalOrderId;
                } else {
                    var account = SystemData.Current.findAccountData(m_orderList[i].TradeAccount);
                    if (account != null) {
                        foreach (var now in account.RunningOrderList) {
                            if (now.SubmitId.Equals(m_orderList[i].OrderId)) {
                                cancelOrders[cnt].ordId = now.id;
                                break;
                            }
                        }
                    }
                }
                cnt++;
            }
            // Cancel mode is set only when something was actually sent for cancelling; the count
            // returned tells callers whether to wait for reports or resubmit now.
            if (cnt > 0) {
                IsCancelMode = true;
                AlvofenDll.cancelOrders(cancelOrders, cnt);
            }
            return cnt;
        }

        /// <summary>
        /// Final state: the observer is removed, the list is cleared and IsCompleted is set.
        /// Because the list is cleared, a later report meets an empty list and simply repeats these
        /// steps.
        /// </summary>
        private void OnEnd() {
            UnsubscribeMarket();
            m_orderList.Clear();
            IsCompleted = true;
        }

        private void UnsubscribeMarket() {
            // Resetting the id makes repeated calls do nothing.
            if (_marketSubscriberID != 0) {
                m_marketData.Observer.unregistry(_marketSubscriberID);
                _marketSubscriberID = 0;
            }
        }
    }
}
