/*
 * Turns signals from a master account into follower orders on this unit's trade account, as set by
 * a LocalGdConfig. OnSignal filters a new signal by the rule's enabled flag, its trigger, the
 * signal-source setting and the instrument. It then sizes the signal with CalcVol, splits it into
 * close and open legs by close-first mode and available position, and submits each leg through
 * sendSignalOrder. OnTrace wraps the orders that were sent in a TradeSignalTracer, which can later
 * resubmit through the same sendSignalOrder. Two dictionaries are the shared state: tracers keyed
 * by signal id, and follower orders keyed by submit id, which OnOrderUpdate and OnOrderTrade use
 * to pick their own orders out of account callbacks. Loaded signals must come before their loaded
 * orders so the orders can attach.
 */
using VellaTro.dll;
using VellaTro.module.gdsyn.model;
using VellaTro.tdcore;
using VellaTro.utility;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace VellaTro.gdsyn.model {
    public class LocalGdUnit {
        private LocalGdConfig m_rule;
        private GdTrigger m_trigger;
        /// <summary>
        /// Follower orders keyed by OrderId, the submit id set by the submit callback; membership
        /// decides which account order and trade callbacks belong to this unit.
        /// </summary>
        private Dictionary<String, SignalOrder> m_signalOrderDict = new Dictionary<string, SignalOrder>();
        /// <summary>
        /// Tracers keyed by the master signal's OrderId, the same value as SignalOrder.SignalId; an
        /// entry marks a signal as already handled, so OnSignal does not place orders for it twice.
        /// </summary>
        private Dictionary<string, TradeSignalTracer> m_signalTracerDict = new Dictionary<string, TradeSignalTracer>();
        Random _random = new Random();

        /// <summary>
        /// Hooks this unit into its master's signal feed (keyed by the follower account id) and
        /// into the follower account's order and trade callbacks; Release must undo each
        /// registration before the unit is dropped.
        /// </summary>
        public LocalGdUnit(LocalGdConfig gdConfig) {
            m_rule = gdConfig;
            m_rule.MasterTradeAccount.LocalGdSignalSubscriber.Registry(m_rule.TradeAccount.AccountId, OnSignal);
            m_rule.TradeAccount.OrderListeners.Add(OnOrderUpdate);
            m_rule.TradeAccount.TradeListeners.Add(OnOrderTrade);
            m_rule.OnChangeStatus += OnChangeStatus;
        }

        public void Release() {
            m_rule.OnChangeStatus -= OnChangeStatus;
            m_rule.MasterTradeAccount.LocalGdSignalSubscriber.UnRegistry(m_rule.TradeAccount.AccountId);
            m_rule.TradeAccount.OrderListeners.Remove(OnOrderUpdate);
            m_rule.TradeAccount.TradeListeners.Remove(OnOrderTrade);
        }

        public string Id {
            get { return m_rule.Id; }
        }

        public Dictionary<String, TradeSignalTracer> SignalTraceDict {
            get { return m_signalTracerDict; }
        }

        /// <summary>
        /// Restores a known signal; a signal whose id is already traced is ignored.
        /// </summary>
        public void LoadSignal(TradeSignal tradeSignal) {
            if (m_signalTracerDict.ContainsKey(tradeSignal.Id)) {
                return;
            }
            // Open-offset signals get the open guard model and all others the close one; a missing
            // or invalid model becomes null, which leaves the tracer without timeout, price-tick
            // or retry handling.
            GDGuardModel guardModel = AlvofenDll.IsOpen(tradeSignal.Offset) ? m_rule.OpenGuardModel : m_rule.CloseGuardModel;
            if (guardModel == null || !guardModel.IsValid) {
                guardModel = null;
            }
            // This tracer constructor starts no guard, so a loaded signal gets no timeout or
            // price-tick cancel, but it still reacts to later signal and order events.
            var tracer = new TradeSignalTracer(tradeSignal, guardModel, this.sendSignalOrder);
            m_signalTracerDict.Add(tradeSignal.Id, tracer);
        }

        /// <summary>
        /// Registers a stored follower order and ignores duplicates by OrderId; the order joins its
        /// tracer only if LoadSignal already added that signal, but it is tracked for reports
        /// either way.
        /// </summary>
        public void LoadSignalOrder(SignalOrder signalOrder) {
            if (m_signalOrderDict.ContainsKey(signalOrder.OrderId)) {
                return;
            }
            TradeSignalTracer tracer;
            if (m_signalTracerDict.TryGetValue(signalOrder.SignalId, out tracer)) {
                tracer.LoadOrder(signalOrder);
            }
            m_signalOrderDict.Add(signalOrder.OrderId, signalOrder);
        }

        /// <summary>
        /// Wraps the orders sent for a signal in a guarded tracer, publishes the signal and each of
        /// its orders, and persists the signal.
        /// </summary>
        private void OnTrace(OrgOrderData signalData, List<SignalOrder> tmpOrderList) {
            // When no order was sent, no tracer is made, so the signal id stays untraced and a
            // later report with the same id can start a new attempt.
            if (tmpOrderList.Count == 0) return;
            GDGuardModel guardModel = AlvofenDll.IsOpen(signalData._data.offset) ? m_rule.OpenGuardModel : m_rule.CloseGuardModel;
            if (guardModel == null || !guardModel.IsValid) {
                guardModel = null;
            }
            var tracer = new TradeSignalTracer(m_rule.MasterTradeAccount, signalData, tmpOrderList, guardModel, this.sendSignalOrder);
            m_signalTracerDict.Add(signalData.OrderId, tracer);

            LocalGdSystem.Current.OnSignalEvent(tracer.TradeSignal);
            foreach (var so in tmpOrderList) {
                LocalGdSystem.Current.OnSignalOrderEvent(so);
            }
            Helper.ExecTaskWithCatch(() => {
                TradeSignalTable.Insert(Id, tracer.TradeSignal);
            });
        }

        /// <summary>
        /// Follows the rule's enabled flag: enabling starts the trigger only if the trigger itself
        /// is enabled, while disabling stops it in any case.
        /// </summary>
        public void OnChangeStatus(LocalGdConfig config, bool newStatus) {
            if (newStatus) {
                if (m_trigger != null && m_trigger.IsEnabled) {
                    m_trigger.Start(config);
                }
            } else {
                if (m_trigger != null) {
                    m_trigger.Stop();
                }
            }
        }

        /// <summary>
        /// Clearing stops the current trigger first; setting a new one stops a different, enabled
        /// old one, and starts the new one only if both it and the rule are enabled.
        /// </summary>
        public void SetTrigger(GdTrigger trigger) {
            if (trigger == null) {
                if (m_trigger != null && m_trigger.IsEnabled) {
                    m_trigger.Stop();
                }
                m_trigger = null;
                return;
            }
            if (m_trigger != null && m_trigger != trigger && m_trigger.IsEnabled) {
                m_trigger.Stop();
            }
            m_trigger = trigger;
            if (trigger.IsEnabled && m_rule.IsEnabled) {
                m_trigger.Start(m_rule);
            }
        }

        /// <summary>
        /// Entry point for master signals: an order-type signal whose id is already traced is an
        /// update to that signal, and anything else is a possible new signal to follow.
        /// </summary>
        public void OnSignal(String masterAccId, OrgOrderData signalData) {
            TradeSignalTracer signalTracer;
            // A cancel status is reported out before the tracer cancels its follower orders; the
            // tracer is then persisted and published.
            if (signalData.IsOrder && m_signalTracerDict.TryGetValue(signalData.OrderId, out signalTracer)) {
                if (signalData.IsOrder && signalData._data.status == (int)OrderStatus.ORDER_STATUS_CANCELED)
                    ExtensionService.Current.SendSignalStatus(m_rule.MasterTradeAccount.AccountNick, signalData);

                signalTracer.OnSignalEvent(signalData);
                Helper.ExecTaskWithCatch(() => {
                    TradeSignalTable.Insert(Id, signalTracer.TradeSignal);
                });
                LocalGdSystem.Current.OnSignalEvent(signalTracer.TradeSignal);
            } else {
                // A trade-type report for an order signal that is already traced stops here, so
                // fills of a signal followed at order time do not produce a second set of orders.
                if (m_signalTracerDict.ContainsKey(signalData.OrderId)) return;
                if (!m_rule.IsEnabled) return;
                // A trigger that is set but not passing blocks new signals; with no trigger, only
                // the rule's enabled flag gates them.
                if (m_trigger != null && !m_trigger.IsPassing) return;
                // 1、过滤信号类型
                if (signalData.IsOpen) {
                    // 信号开仓下单于成交
                    if (m_rule.OpenSignalSourceValue == 0) {
                        // Source setting 0 accepts only order-type signals in QUEUEING, SUCCEED or
                        // PARTED status; setting 1 drops order-type signals and keeps trade ones;
                        // setting 2 needs an order-type signal that has traded some volume. Any
                        // other value passes everything.
                        if (!signalData.IsOrder ||
                            (signalData._data.status != (int)OrderStatus.ORDER_STATUS_QUEUEING &&
                             signalData._data.status != (int)OrderStatus.ORDER_STATUS_SUCCEED &&
                             signalData._data.status != (int)OrderStatus.ORDER_STATUS_PARTED)) return;
                    } else {
                        // 信号开仓成交
                        if (m_rule.OpenSignalSourceValue == 1 && signalData.IsOrder) return;
                        // 信号开仓下单
                        if (m_rule.OpenSignalSourceValue == 2 && (!signalData.IsOrder || signalData._data.tradedVol == 0)) return;
                    }
                } else {
                    // 信号平仓下单于成交
                    if (m_rule.CloseSignalSourceValue == 0) {
                        // Same rules as for opening, read from CloseSignalSourceValue.
                        if (!signalData.IsOrder ||
                            (signalData._data.status != (int)OrderStatus.ORDER_STATUS_QUEUEING &&
                             signalData._data.status != (int)OrderStatus.ORDER_STATUS_SUCCEED &&
                             signalData._data.status != (int)OrderStatus.ORDER_STATUS_PARTED)) return;
                    } else {
                        // 信号平仓成交
                        if (m_rule.CloseSignalSourceValue == 1 && signalData.IsOrder) return;
                        // 信号平仓下单
                        if (m_rule.CloseSignalSourceValue == 2 &&
                            (!signalData.IsOrder || signalData._data.tradedVol == 0)) return;
                    }
                }
                // 2、过滤下单合约
                if (!m_rule.IsEnabledExec(signalData.Instrument)) {
                    return;
                }
                TradeEventHandler.OnRecvGDSignal(null);
                // 计算下单手数
                int openVol = m_rule.CalcVol(signalData.Instrument, signalData._data.originalVol);
                // CalcVol maps the master's original volume to this account; a result of 0 drops
                // the signal before any status is sent or a tracer is created.
                if (openVol == 0) return;
                ExtensionService.Current.SendSignalStatus(m_rule.MasterTradeAccount.AccountNick, signalData);

                var orderList = new List<SignalOrder>();
                // In close-first mode the signal's own offset is not used: the follower first
                // closes what GetAvailClosePosition reports for its direction, then opens the
                // rest. Example: openVol 5 with 2 closable gives a close of 2 with CLOSEYESTERDAY,
                // then an open of 3.
                if (GDCloseFirstModeTool.IsCloseFirst(m_rule.CloseFirstMode)) {
                    // Follower direction: the master's isBuy flag (1 means buy) is flipped when
                    // the rule is reversed, the same formula buildSignalOrder uses.
                    var isBuyAction = m_rule.IsReversed ? signalData._data.isBuy != 1 : signalData._data.isBuy == 1;
                    var availClosePosi = m_rule.TradeAccount.GetAvailClosePosition(signalData.Instrument.code, false, isBuyAction);
                    if (availClosePosi > 0) {
                        int closeVol = Math.Min(availClosePosi, openVol);
                        SignalOrder signalOrder = buildSignalOrder(m_rule, signalData, signalData.Instrument, closeVol, (int)ORDER_OFFSET.CLOSE_OFFSET_CLOSEYESTERDAY);
                        // A failed first leg ends processing with nothing recorded, because no
                        // order has been sent yet.
                        if (sendSignalOrder(signalOrder) == null) {
                            TradeEventHandler.OnGDFailed(signalOrder);
                            return;
                        }
                        openVol -= closeVol;
                        orderList.Add(signalOrder);
                    }
                    // On the exchange for which AlvofenDll.isSHHF is true, today's position has to
                    // be closed with its own offset (2). The offset-1 close above covered only the
                    // other part.
                    if (openVol > 0 && AlvofenDll.isSHHF(signalData.Instrument.exchId)) {
                        availClosePosi = m_rule.TradeAccount.GetAvailClosePosition(signalData.Instrument.code, true, isBuyAction);
                        if (availClosePosi > 0) {
                            int closeVol = Math.Min(availClosePosi, openVol);
                            SignalOrder signalOrder = buildSignalOrder(m_rule, signalData, signalData.Instrument, closeVol, (int)ORDER_OFFSET.CLOSE_OFFSET_TODAY_POSITION);
                            if (sendSignalOrder(signalOrder) == null) {
                                // Records the legs already sent before giving up, so they stay
                                // tracked by a tracer.
                                OnTrace(signalData, orderList);
                                TradeEventHandler.OnGDFailed(signalOrder);
                                return;
                            }
                            openVol -= closeVol;
                            orderList.Add(signalOrder);
                        }
                    }
                    // Whatever is left after the closes is opened; if the open fails, it is
                    // reported, but the close legs are still recorded below.
                    if (openVol > 0) {
                        SignalOrder signalOrder = buildSignalOrder(m_rule, signalData, signalData.Instrument, openVol, (int)ORDER_OFFSET.OPEN_OFFSET_KAICANG);
                        if (sendSignalOrder(signalOrder) == null) {
                            TradeEventHandler.OnGDFailed(signalOrder);
                        } else {
                            orderList.Add(signalOrder);
                        }
                    }
                } else {
                    // Close-yesterday-first mode closes up to openVol of the yesterday-side
                    // position before the signal's own offset is handled; if that covers the whole
                    // volume, only this leg is recorded.
                    if (GDCloseFirstModeTool.IsCloseYestodayFirst(m_rule.CloseFirstMode)) {
                        var isBuyAction = m_rule.IsReversed ? signalData._data.isBuy != 1 : signalData._data.isBuy == 1;
                        var availCloseYesterdayPosi = m_rule.TradeAccount.GetAvailClosePosition(signalData.Instrument.code, false, isBuyAction);
                        if (availCloseYesterdayPosi > 0) {
                            int closeVol = Math.Min(availCloseYesterdayPosi, openVol);
                            SignalOrder signalOrder = buildSignalOrder(m_rule, signalData, signalData.Instrument, closeVol, (int)ORDER_OFFSET.CLOSE_OFFSET_CLOSEYESTERDAY);//强制平昨
                            if (sendSignalOrder(signalOrder) == null) {
                                TradeEventHandler.OnGDFailed(signalOrder);
                                return;
                            }
                            openVol -= closeVol;
                            orderList.Add(signalOrder);
                            if (openVol == 0) {
                                OnTrace(signalData, orderList);
                                return;
                            }
                        }
                    }

                    if (signalData._data.offset == (int)ORDER_OFFSET.OPEN_OFFSET_KAICANG) {
                        // The margin guard applies only for a rate strictly between 0 and 1; for
                        // example, a rate of 0.8 with a use ratio of 0.85 skips the open.
                        if (m_rule.MarginRiskRate > 0 && m_rule.MarginRiskRate < 1 && m_rule.TradeAccount.AssetData.getUseRatio() >= m_rule.MarginRiskRate) {
                            // 非报单信号，已达到风险率，只挂平昨部分
                            OnTrace(signalData, orderList);
                            return;
                        }
                        SignalOrder signalOrder = buildSignalOrder(m_rule, signalData, signalData.Instrument, openVol);
                        if (sendSignalOrder(signalOrder) == null) {
                            TradeEventHandler.OnGDFailed(signalOrder);
                        } else {
                            orderList.Add(signalOrder);
                        }
                    } else {
                        var isBuyAction = m_rule.IsReversed ? signalData._data.isBuy != 1 : signalData._data.isBuy == 1;
                        // Only a close-today offset counts as today; every other close offset
                        // looks up the yesterday side.
                        bool isPositionToday = signalData._data.offset == (int)ORDER_OFFSET.CLOSE_OFFSET_TODAY_POSITION;

                        var availClosePosi = m_rule.TradeAccount.GetAvailClosePosition(signalData.Instrument.code, isPositionToday, isBuyAction);
                        // Example on an isSHHF exchange: a close-today signal for 5 with 3
                        // closable today sends 3 with the signal's offset, then up to 2 from
                        // yesterday with CLOSEYESTERDAY. On other exchanges the volume is simply
                        // capped to what is closable.
                        if (availClosePosi < openVol && AlvofenDll.isSHHF(signalData.Instrument.exchId)) { // 平仓手数不足需要上期平今
                            if (availClosePosi > 0) { //先下普通平仓
                                SignalOrder signalOrder = buildSignalOrder(m_rule, signalData, signalData.Instrument, availClosePosi);
                                if (sendSignalOrder(signalOrder) == null) {
                                    OnTrace(signalData, orderList);
                                    TradeEventHandler.OnGDFailed(signalOrder);
                                    return;
                                }
                                openVol -= availClosePosi;
                                orderList.Add(signalOrder);
                            }
                            // Queries the opposite day's position and caps openVol to it, so any
                            // volume that neither side can cover is dropped.
                            availClosePosi = m_rule.TradeAccount.GetAvailClosePosition(signalData.Instrument.code, !isPositionToday, isBuyAction);
                            if (availClosePosi > 0) {
                                openVol = Math.Min(openVol, availClosePosi);
                                SignalOrder signalOrder = buildSignalOrder(m_rule, signalData, signalData.Instrument, openVol);
                                signalOrder.Offset = isPositionToday ? (int)ORDER_OFFSET.CLOSE_OFFSET_CLOSEYESTERDAY : (int)ORDER_OFFSET.CLOSE_OFFSET_TODAY_POSITION;
                                if (sendSignalOrder(signalOrder) == null) {
                                    OnTrace(signalData, orderList);
                                    TradeEventHandler.OnGDFailed(signalOrder);
                                    return;
                                }
                                orderList.Add(signalOrder);
                            }
                        } else {
                            // Also reached on an isSHHF exchange when enough position is
                            // available; a cap of zero records only the earlier legs.
                            openVol = Math.Min(openVol, availClosePosi);
                            if (openVol == 0) {
                                OnTrace(signalData, orderList);
                                return;
                            }
                            SignalOrder signalOrder = buildSignalOrder(m_rule, signalData, signalData.Instrument, openVol);
                            if (sendSignalOrder(signalOrder) == null) {
                                TradeEventHandler.OnGDFailed(signalOrder);
                            } else {
                                orderList.Add(signalOrder);
                            }
                        }
                    }
                }

                // 3.生成本地单
                OnTrace(signalData, orderList);
            }
        }

        /// <summary>
        /// Trade reports from accounts arrive here; only those for this follower account whose
        /// submit id belongs to an order this unit placed or loaded are forwarded.
        /// </summary>
        public void OnOrderTrade(FutTradeAccount accountData, UITradeData tradeData) {
            if (!accountData.AccountId.Equals(m_rule.TradeAccountID) ||
                !m_signalOrderDict.ContainsKey(tradeData.orderSubmitId)) {
                return;
            }
            ExtensionService.Current.SendTradeNotify(accountData.AccountNick, tradeData);
        }

        // 成交、回报、撤单回报都走这里
        public void OnOrderUpdate(FutTradeAccount accountData, OrgOrderData order) {
            SignalOrder so;
            if (order.IsOrder && m_signalOrderDict.TryGetValue(order.OrderId, out so)) {
                // Once the stored status is a completed one, later reports are ignored, so a late
                // report cannot move the order out of its final state; a stored status of 0 skips
                // this test.
                if (so.Status!=0 && AlvofenDll.isCompletedStatus((OrderStatus)so.Status)) { //已经是终结状态了
                    return;
                }
                so.OrderPrice = order._data.price;
                so.Status = order._data.status;
                so.TradedVol = order._data.tradedVol;
                so.UpdateTime = order._data.updateTime;
                SaveSignalOrder(so);
                if (order.isCompleted()) {
                    ExtensionService.Current.SendOrderStatus(so);
                }
                TradeSignalTracer tracer;
                // The dictionary entry is the same SignalOrder instance held in the tracer's order
                // list, so the fields just updated are what the tracer's OnOrderEvent counts.
                if (m_signalTracerDict.TryGetValue(so.SignalId,out tracer)) {
                    tracer.OnOrderEvent(order);
                }

                LocalGdSystem.Current.OnSignalOrderEvent(so);
            }
        }

        /// <summary>
        /// 使用原始单
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="order"></param>
        /// <param name="inst"></param>
        /// <param name="vol"></param>
        /// <returns></returns>
        private SignalOrder buildSignalOrder(LocalGdConfig cfg, OrgOrderData order,
                                                    UIInstrumentData inst, int vol) {
            // Keeps the master signal's offset for the follower order.
            return buildSignalOrder(cfg, order, inst, vol, order._data.offset);
        }

        /// <summary>
        /// 强制平昨使用此函数构造本地单
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="order"></param>
        /// <param name="inst"></param>
        /// <param name="vol"></param>
        /// <param name="orderOffset"></param>
        /// <returns></returns>
        private SignalOrder buildSignalOrder(LocalGdConfig cfg, OrgOrderData order,
                                                    UIInstrumentData inst, int vol, int orderOffset) {
            // Builds the follower order from the master signal; SignalId links it to the tracer,
            // and it has no OrderId until sendSignalOrder submits it.
            var signalOrder = new SignalOrder();
            signalOrder.TradingDay = order._data.tradingDay;
            signalOrder.CreateTime = TimeTools.GetCurrentTimestamp();
            signalOrder.SignalId = order.OrderId;
            signalOrder.TradeAccount = cfg.TradeAccountID;
            signalOrder.Nick = cfg.TradeAccount.AccountNick;
            signalOrder.SrcId = 0;
            signalOrder.ExchId = inst.exchId;
            signalOrder.InstrumentCode = inst.code;
            signalOrder.IsBuy = cfg.IsReversed ? order._data.isBuy != 1 : order._data.isBuy == 1;
            // The price type comes from the rule, chosen by whether this leg opens; the master's
            // price stays in PriceValue and the adjusted price goes to OrderPrice.
            signalOrder.PriceType = cfg.GetPriceType(orderOffset == (int)ORDER_OFFSET.OPEN_OFFSET_KAICANG);

            signalOrder.PriceValue = order._data.price;
            if (signalOrder.PriceType == (int)ORDER_PRICE_TYPE.LIMIT_PRICE) {
                // A limit price type with no master price (0) falls back to market.
                if (signalOrder.PriceValue == 0) {
                    signalOrder.PriceType = (int)ORDER_PRICE_TYPE.MARKET_PRICE;
                    signalOrder.OrderPrice = 0;
                } else {
                    // A limit price moves against the follower by the configured ticks: price
                    // 3500, tick 1 and 2 add-ticks give a buy at 3502 or a sell at 3498.
                    double addPrice = (orderOffset == (int)ORDER_OFFSET.OPEN_OFFSET_KAICANG ? cfg.OpenAddPriceTick : cfg.CloseAddPriceTick) *
                        inst.priceTick;
                    signalOrder.OrderPrice = signalOrder.IsBuy ? order._data.price + addPrice : order._data.price - addPrice;
                }
            } else if (signalOrder.PriceType == (int)ORDER_PRICE_TYPE.ASK_PRICE ||
                signalOrder.PriceType == (int)ORDER_PRICE_TYPE.BEST_PRICE ||
                signalOrder.PriceType == (int)ORDER_PRICE_TYPE.NEW_PRICE) {
                // For these types OrderPrice carries the configured add-tick count itself, not a
                // price.
                signalOrder.OrderPrice = orderOffset == (int)ORDER_OFFSET.OPEN_OFFSET_KAICANG ?
                    cfg.OpenAddPriceTick : cfg.CloseAddPriceTick;
            } else if (signalOrder.PriceType == (int)ORDER_PRICE_TYPE.MARKET_PRICE) {
                signalOrder.OrderPrice = 0;
            } else {
                // Any other price type becomes market with price 0.
                signalOrder.PriceType = (int)ORDER_PRICE_TYPE.MARKET_PRICE;
                signalOrder.OrderPrice = 0;
            }

            signalOrder.Offset = orderOffset;
            signalOrder.Volume = vol;
            signalOrder.IsReversed = cfg.IsReversed;
            signalOrder.LocalOrderId = 0;
            return signalOrder;
        }

        /// <summary>
        /// Submits the order and registers it. Returns null for zero volume or when the submit call
        /// returns 0, and callers treat null as failure. The tracer's resubmits also come through
        /// here.
        /// </summary>
        private SignalOrder sendSignalOrder(SignalOrder signalOrder) {
            if (signalOrder.Volume == 0) return null;

            var order = new AlvofenDll.SubmitOrderData {
                accId = signalOrder.TradeAccount,
                srcId = 0,
                exchId = signalOrder.ExchId,
                code = signalOrder.InstrumentCode,
                priceType = (byte)signalOrder.PriceType,
                priceValue = signalOrder.OrderPrice,
                vol = signalOrder.Volume,
                isBuy = signalOrder.IsBuy ? (byte)1 : (byte)0,
                offset = (byte)signalOrder.Offset
            };
            // The callback fills OrderId with the submit id, which is the dictionary key below and
            // the key that order reports are matched by, so it has to be set by the time the
            // submit call returns.
            var retOrderId = AlvofenDll.submitOrderWithTimeout(ref order, 0, delegate (string submitId) {
                signalOrder.OrderId = submitId;
            });
            if (retOrderId == 0) return null;

            // A submitted order starts as QUEUEING until its first order report.
            signalOrder.Status = (int)OrderStatus.ORDER_STATUS_QUEUEING;

            if (retOrderId != 0) {
                signalOrder.LocalOrderId = retOrderId;
                m_signalOrderDict.Add(signalOrder.OrderId, signalOrder);
            }

            // The status goes out and is stored only for orders that were submitted.
            ExtensionService.Current.SendOrderStatus(signalOrder);
            SaveSignalOrder(signalOrder);
            return signalOrder;
        }

        /// <summary>
        /// Stores the order under this unit's Id; it is called on submit and on each report, so
        /// storage follows the in-memory state.
        /// </summary>
        private void SaveSignalOrder(SignalOrder signalOrder) {
            Helper.ExecTaskWithCatch(() => {
                SignalOrderTable.Insert(Id, signalOrder);
            });
        }
    }
}
