/*
 * Drives the copy-trading path against the native engine. Each test builds master and follower
 * accounts through AlvofenDll and wraps them in FutTradeAccount. It describes the copy rule with
 * LocalGdConfig, passes a master order report to a LocalGdUnit through the master's
 * LocalGdSignalSubscriber, and reads back the follower orders the unit recorded under that
 * report's order id. The constructor starts the engine and LocalGdSystem once per process under a
 * lock, and the shared "engine" collection keeps xUnit from running these tests in parallel with
 * others in it. Other tests check that rules, triggers, sync rules and black lists are saved and
 * removed, that asset updates move trigger steps, that the guard cancels unfilled orders, that
 * licences are checked, and that a refused LGD login grants nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using VellaTro.dll;
using VellaTro.gdsyn;
using VellaTro.gdsyn.model;
using VellaTro.module.gdsyn;
using VellaTro.module.gdsyn.model;
using VellaTro.tdcore;
using VellaTro.utility;
using Xunit;
using zaldenex.gdlocal;

namespace zaldenex.Tests
{
    /// <summary>
    /// Copy trading (跟单) on the stand-in engine. The LGD login always refuses here, so the gate in
    /// FutTradeAccount (LGDClient.IsValid) never opens: the tests begin behind it, where the program
    /// hands a master's report to the units registered on the master (LocalGdSignalSubscriber).
    /// </summary>
    [Collection("engine")]
    public class CopyTradingTests
    {
        /// <summary>
        /// Guards s_inited; xUnit builds a new instance for every test, so without the lock and
        /// flag the engine and the rule store would be set up once per test.
        /// </summary>
        static readonly object s_initLock = new object();
        static bool s_inited;
        /// <summary>
        /// Running counter shared by every Unique call in the process.
        /// </summary>
        static int s_seq;

        public CopyTradingTests()
        {
            lock (s_initLock)
            {
                if (s_inited) return;
                Assert.True(AlvofenDll.initEngine());
                // Opens data/welnevex under the test folder and loads the stored rules.
                LocalGdSystem.Current.Init();
                s_inited = true;
            }
        }

        static string Unique(string prefix)
        {
            // Builds the prefix, the last four digits of the process id, "x" and the next counter
            // value. For example, prefix "M", process 123456 and third call give "M3456x3".
            // Interlocked keeps the counter distinct even if two calls overlap.
            return prefix + Environment.ProcessId % 10000 + "x" + Interlocked.Increment(ref s_seq);
        }

        /// <summary>A logged-in account of the stand-in engine with a unique investor id.</summary>
        static FutTradeAccount Account(string prefix)
        {
            // Each call registers a fresh investor id, so holdings and orders from one test do not
            // leak into another account's state.
            var data = new AlvofenDll.AccountData
            {
                investorId = Unique(prefix),
                password = "123456",
                brokerNo = "9000",
                brokerName = "测试",
            };
            Assert.True(AlvofenDll.addAccount(ref data));
            // data.id is read after addAccount returns, and that value keys both openAccount and
            // the FutTradeAccount. The result of openAccount is not checked.
            AlvofenDll.openAccount(data.id);
            return new FutTradeAccount(ref data);
        }

        // m2605 (DCE) and rb2605 (SHFE) as in stubs/alvofen/alvofen.dat
        static UIInstrumentData Inst(string code, string product, int exchId)
        {
            // A price tick of 1 makes every tick offset in these tests a whole price unit. For
            // example, one open tick off 3000 gives 2999.
            var data = new AlvofenDll.InstrumentData
            {
                code = code, name = code, exchId = exchId, productID = product, productType = 1,
                isTrading = 1, volumeMultiple = 10, priceTick = 1, maxLimitOrderVolume = 500, maxMarketOrderVolume = 30,
            };
            return new UIInstrumentData(ref data);
        }

        static readonly UIInstrumentData M2605 = Inst("m2605", "m", 2);
        static readonly UIInstrumentData RB2605 = Inst("rb2605", "rb", 1);
        /// <summary>
        /// Each MasterOrder takes the next id above this seed. Follow uses that id to look up the
        /// tracer the unit recorded for the report.
        /// </summary>
        static long s_ordId = 900000;

        static OrgOrderData MasterOrder(UIInstrumentData inst, bool isBuy, ORDER_OFFSET offset, int vol, double price,
            OrderStatus status = OrderStatus.ORDER_STATUS_QUEUEING)
        {
            // tradingDay is today's local date as an eight-digit yyyyMMdd number, so the report
            // counts as a current-day order.
            var data = new AlvofenDll.OrderData
            {
                ordId = Interlocked.Increment(ref s_ordId),
                exchId = inst.exchId,
                code = inst.code,
                isBuy = (byte)(isBuy ? 1 : 0),
                offset = (byte)offset,
                price = price,
                originalVol = vol,
                status = (int)status,
                tradingDay = int.Parse(DateTime.Now.ToString("yyyyMMdd")),
            };
            return new OrgOrderData(ref data, false, inst);
        }

        /// <summary>Fills at once on the stand-in (a buy at/above the last price, a sell at/below).</summary>
        static void Hold(FutTradeAccount acc, UIInstrumentData inst, bool isLong, int vol, double price)
        {
            // A limit open with timeout 0 and an empty callback. A nonzero return is taken as the
            // order being accepted, and the test goes on expecting the holding to exist.
            var order = new AlvofenDll.SubmitOrderData
            {
                accId = acc.AccountId, exchId = inst.exchId, code = inst.code,
                priceType = (byte)ORDER_PRICE_TYPE.LIMIT_PRICE, priceValue = price, vol = vol,
                isBuy = (byte)(isLong ? 1 : 0), offset = (byte)ORDER_OFFSET.OPEN_OFFSET_KAICANG,
            };
            Assert.NotEqual(0, AlvofenDll.submitOrderWithTimeout(ref order, 0, id => { }));
        }

        static LocalGdConfig Rule(FutTradeAccount master, FutTradeAccount follower)
        {
            // The defaults copy volume one to one (VolRate 1) within 1 to 100 lots and use limit
            // prices for both opens and closes. Tests change single fields from here.
            return new LocalGdConfig
            {
                MasterAccountID = master.AccountId, MasterTradeAccount = master,
                TradeAccountID = follower.AccountId, TradeAccount = follower,
                VolRate = 1, MinVol = 1, MaxVol = 100,
                PriceType = (int)ORDER_PRICE_TYPE.LIMIT_PRICE, ClosePriceType = (int)ORDER_PRICE_TYPE.LIMIT_PRICE,
            };
        }

        /// <summary>Starts the rule's unit the way LocalGdSystem does and hands it the master's report.</summary>
        static List<SignalOrder> Follow(LocalGdConfig rule, OrgOrderData signal)
        {
            var unit = new LocalGdUnit(rule);
            // The rule is switched on only after the unit exists, so the unit sees it enabled when
            // the report arrives.
            rule.IsEnabled = true;
            try
            {
                rule.MasterTradeAccount.LocalGdSignalSubscriber.Accept(rule.MasterAccountID, signal);
                TradeSignalTracer tracer;
                // When the unit skipped the report, no tracer exists under the order id and an
                // empty list comes back. This is what the filter test's Assert.Empty relies on.
                // ToList copies the orders before Release runs.
                return unit.SignalTraceDict.TryGetValue(signal.OrderId, out tracer) ? tracer.OrderList.ToList() : new List<SignalOrder>();
            }
            finally
            {
                // Runs even when Accept throws, so each call's unit ends within the call.
                unit.Release();
            }
        }

        [Fact]
        public void MasterOrderBecomesAScaledReversedFollowerOrder()
        {
            var master = Account("M");
            var follower = Account("F");
            var rule = Rule(master, follower);
            rule.VolRate = 2;
            rule.IsReversed = true;
            rule.OpenAddPriceTick = 1;

            // Worked through: 3 lots × VolRate 2 = 6, inside MinVol 1 to MaxVol 100. IsReversed
            // turns the master's buy into a sell. One open tick of 1 gives 3000 − 1 = 2999.
            var orders = Follow(rule, MasterOrder(M2605, true, ORDER_OFFSET.OPEN_OFFSET_KAICANG, 3, 3000));

            var order = Assert.Single(orders);
            Assert.False(order.IsBuy);
            Assert.Equal((int)ORDER_OFFSET.OPEN_OFFSET_KAICANG, order.Offset);
            Assert.Equal(6, order.Volume);
            // a sell moves the price one tick against the follower
            Assert.Equal(2999, order.OrderPrice);
            // A nonzero local id shows the follower order was actually submitted to the engine,
            // not only planned.
            Assert.NotEqual(0, order.LocalOrderId);
            Assert.Equal(follower.AccountId, order.TradeAccount);
        }

        [Fact]
        public void RuleSkipsSignalsOutsideItsSourceAndProductFilter()
        {
            var tradesOnly = Rule(Account("M"), Account("F"));
            tradesOnly.OpenSignalSourceValue = 1; // 信号开仓成交: an order report is not a signal
            Assert.Empty(Follow(tradesOnly, MasterOrder(M2605, true, ORDER_OFFSET.OPEN_OFFSET_KAICANG, 1, 3000)));

            var rbOnly = Rule(Account("M"), Account("F"));
            // The filter is a semicolon-separated list. The entry "rb" lets rb2605 through and
            // stops m2605.
            rbOnly.FilterList = "rb;";
            Assert.Empty(Follow(rbOnly, MasterOrder(M2605, true, ORDER_OFFSET.OPEN_OFFSET_KAICANG, 1, 3000)));
            Assert.Single(Follow(rbOnly, MasterOrder(RB2605, true, ORDER_OFFSET.OPEN_OFFSET_KAICANG, 1, 3200)));
        }

        [Fact]
        public void SavedBlackListReloadsWithItsOnFlagProductsAndInstruments()
        {
            // A per-process unique name in the temp folder, so parallel runs do not share one
            // file.
            string path = Path.Combine(Path.GetTempPath(), Unique("bl") + ".json");
            try
            {
                var saved = new TradeBlackList { IsEnabled = true };
                // A product class matches every instrument of that product, while AddTarget
                // matches one instrument code. That is why rb2610 below does not match.
                saved.AddProductClass("m");
                saved.AddTarget("rb2605");
                saved.SaveToFile(path);

                var loaded = new TradeBlackList();
                loaded.LoadFromFile(path);
                Assert.True(loaded.IsEnabled);
                Assert.True(loaded.IsMatch(M2605));
                Assert.True(loaded.IsMatch(RB2605));
                Assert.False(loaded.IsMatch(Inst("rb2610", "rb", 1)));

                // Saving again with the flag off shows the on/off state itself is stored.
                // Reloading into the same object shows LoadFromFile overwrites IsEnabled rather
                // than keeping the earlier true.
                saved.IsEnabled = false;
                saved.SaveToFile(path);
                loaded.LoadFromFile(path);
                Assert.False(loaded.IsEnabled);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void CloseFirstClosesTheFollowersOppositeHoldingThenOpensTheRest()
        {
            var master = Account("M");
            var follower = Account("F");
            // Short 3 m2605 at 2900, a sell at or below the last price, so it fills and the
            // follower starts with an opposite holding.
            Hold(follower, M2605, false, 3, 2900);
            var rule = Rule(master, follower);
            rule.CloseFirstMode = 2; // 平仓优先
            rule.CloseAddPriceTick = 2;

            // The master buys 5 to open. Close-first mode first buys back the follower's 3 short
            // lots, then opens the remaining 5 − 3 = 2. With tick 1 the close is 3000 + 2 = 3002
            // and the open stays at 3000.
            var orders = Follow(rule, MasterOrder(M2605, true, ORDER_OFFSET.OPEN_OFFSET_KAICANG, 5, 3000));

            Assert.Equal(2, orders.Count);
            Assert.True(orders.All(o => o.IsBuy));
            // On this DCE instrument the close is sent with the close-yesterday offset even though
            // the short was opened today.
            Assert.Equal((int)ORDER_OFFSET.CLOSE_OFFSET_CLOSEYESTERDAY, orders[0].Offset);
            Assert.Equal(3, orders[0].Volume);
            Assert.Equal((int)ORDER_OFFSET.OPEN_OFFSET_KAICANG, orders[1].Offset);
            Assert.Equal(2, orders[1].Volume);
            // the close takes the close ticks, the open the open ticks
            Assert.Equal(new[] { 3002.0, 3000.0 }, orders.Select(o => o.OrderPrice));
        }

        [Fact]
        public void ShfeCloseOfYesterdayIsSentAsCloseTodayWhenTheFollowerHoldsOnlyToday()
        {
            var master = Account("M");
            var follower = Account("F");
            // Follower is long 3 rb2605 opened today; it holds no older lots.
            Hold(follower, RB2605, true, 3, 3200);
            var rule = Rule(master, follower);

            // the master closes 5 old lots; the follower has 3 of today's to close
            var orders = Follow(rule, MasterOrder(RB2605, false, ORDER_OFFSET.CLOSE_OFFSET_CLOSEYESTERDAY, 5, 3100));

            var order = Assert.Single(orders);
            Assert.False(order.IsBuy);
            // Because the follower holds only today's lots, the offset becomes close-today and the
            // volume is capped at the 3 lots held, not the master's 5.
            Assert.Equal((int)ORDER_OFFSET.CLOSE_OFFSET_TODAY_POSITION, order.Offset);
            Assert.Equal(3, order.Volume);
            Assert.NotEqual(0, order.LocalOrderId);
        }
        [Fact]
        public void RuleIsStoredInSqliteWithItsOnOffStateAndDeletedWithIt()
        {
            var rule = Rule(Account("M"), Account("F"));
            rule.VolRate = 1.5;
            rule.IsReversed = true;
            rule.FilterList = "m;rb2605";
            // Guard settings are nested in the rule, and the test checks they survive the round
            // trip through the table.
            rule.OpenGuardModel = new GDGuardModel { CancelByTimeout = 3000, RetryTimes = 2 };
            // behind the rule quota (LGDClient.RuleCount): room for this one rule
            Assert.True(LocalGdSystem.Current.UpdateLocalGdConfig(rule, LocalGdConfigMananger.Current.ConfigList.Count + 1));
            try
            {
                rule.IsEnabled = true;
                // Saves the on flag separately from the rule body written by UpdateLocalGdConfig.
                LocalGdSystem.Current.UpdateConfigStatus(rule);

                // Reads the row back through the table rather than the in-memory rule, so the
                // asserts test what was stored.
                var stored = StoredRule(rule.Id);
                Assert.NotNull(stored);
                Assert.True(stored.IsEnabled);
                Assert.Equal(1.5, stored.VolRate);
                Assert.True(stored.IsReversed);
                Assert.Equal("m;rb2605", stored.FilterList);
                Assert.Equal(3000, stored.OpenGuardModel.CancelByTimeout);
                Assert.Equal(2, stored.OpenGuardModel.RetryTimes);
            }
            finally
            {
                // In finally so the row and unit are dropped even when an assertion above fails.
                LocalGdSystem.Current.RemoveLocalGdConfig(rule);
            }
            Assert.Null(StoredRule(rule.Id));
            // Removal clears both the stored row and the system's unit for that id.
            Assert.Null(LocalGdSystem.Current.FindGdUnit(rule.Id));
        }

        static LocalGdConfig StoredRule(string id)
        {
            LocalGdConfig found = null;
            // Query visits every stored row. The last row with a matching id wins, and null means
            // none was found.
            LocalGdConfigTable.Query(c => { if (c.Id == id) found = c; });
            return found;
        }

        static AlvofenDll.AssetData Asset(double preBalance, double balance, double deposit = 0)
        {
            // Available funds are set equal to the balance; only preBalance, balance and deposit
            // vary between the trigger tests.
            return new AlvofenDll.AssetData { currency = "CNY", preBalance = preBalance, balance = balance, deposit = deposit, avail = balance };
        }

        /// <summary>A rule's start condition as GDTriggerWnd saves it, on a running unit.</summary>
        static GdTrigger StartTrigger(LocalGdConfig rule, Action<GdTrigger> set)
        {
            var trigger = new GdTrigger { Id = rule.Id, IsEnabled = true, IsOnlyReport = true };
            set(trigger);
            // Saves the trigger before the unit is built, so StoredTrigger can read it and the
            // step changes are persisted.
            GDTriggerManager.Current.Update(trigger, true);
            var unit = new LocalGdUnit(rule);
            rule.IsEnabled = true;
            // Once attached, the trigger is driven by the master's asset updates, as the trigger
            // tests show.
            unit.SetTrigger(trigger);
            return trigger;
        }

        static GdTrigger StoredTrigger(string id)
        {
            GdTrigger found = null;
            LocalGdTriggerTable.Query(t => { if (t.Id == id) found = t; });
            return found;
        }

        [Fact]
        public void TriggerFiresWhenTheMastersBalanceFallsToTheLossValue()
        {
            var master = Account("M");
            var rule = Rule(master, Account("F"));
            var trigger = StartTrigger(rule, t => t.LossThresholdValue = 900000);
            try
            {
                // A balance of 950000 is above the 900000 loss value, so the trigger stays at step
                // 1, watching, and does not pass.
                var asset = Asset(1000000, 950000);
                master.UpdateAsset(ref asset);
                Assert.Equal(1, trigger.ExecStep);
                Assert.False(trigger.IsPassing);

                // A balance exactly equal to the loss value counts as reached and moves the
                // trigger to step 2. The new step is also written to the table.
                asset = Asset(1000000, 900000);
                master.UpdateAsset(ref asset);
                Assert.Equal(2, trigger.ExecStep);
                Assert.Equal(2, StoredTrigger(rule.Id).ExecStep);
            }
            finally
            {
                // The rule is switched off before the trigger is removed, so no later asset update
                // acts on it.
                rule.IsEnabled = false;
                GDTriggerManager.Current.Remove(rule.Id);
            }
            // Remove deletes the stored trigger row as well as the in-memory one.
            Assert.Null(StoredTrigger(rule.Id));
        }

        [Fact]
        public void TriggerSavedWhileWatchingWatchesAgainWhenStarted()
        {
            var master = Account("M");
            var rule = Rule(master, Account("F"));
            // step 1 is stored when the trigger is saved again while it watches the assets
            var trigger = StartTrigger(rule, t => { t.LossThresholdValue = 900000; t.ExecStep = 1; });
            try
            {
                // A single update at the loss value moves the stored step 1 on to 2, so a saved
                // watching state does not stop the trigger from firing.
                var asset = Asset(1000000, 900000);
                master.UpdateAsset(ref asset);
                Assert.Equal(2, trigger.ExecStep);
            }
            finally
            {
                rule.IsEnabled = false;
                GDTriggerManager.Current.Remove(rule.Id);
            }
        }

        [Fact]
        public void TriggerLossRateDoesNotCountDepositsAsGain()
        {
            var master = Account("M");
            var rule = Rule(master, Account("F"));
            // LossThresholdRate 0.1 means a 10 % loss. If the deposit were not subtracted, the
            // first update would read as a 5 % gain and the second as only a 1 % loss (1 −
            // 990000/1000000), so the trigger would never fire.
            var trigger = StartTrigger(rule, t => t.LossThresholdRate = 0.1);
            try
            {
                // 1 - (1050000 - 100000) / 1000000 = 5 %
                var asset = Asset(1000000, 1050000, 100000);
                master.UpdateAsset(ref asset);
                Assert.Equal(1, trigger.ExecStep);

                // 1 - (990000 - 100000) / 1000000 = 11 %
                asset = Asset(1000000, 990000, 100000);
                master.UpdateAsset(ref asset);
                Assert.Equal(2, trigger.ExecStep);
            }
            finally
            {
                rule.IsEnabled = false;
                GDTriggerManager.Current.Remove(rule.Id);
            }
        }

        static List<AlvofenDll.OrderData> EngineOrders(string accId)
        {
            var result = new List<AlvofenDll.OrderData>();
            IntPtr array = IntPtr.Zero;
            // The engine fills array with a pointer to native order structs and returns how many
            // there are.
            int n = AlvofenDll.qryAccountOrder(accId, ref array);
            int size = System.Runtime.InteropServices.Marshal.SizeOf(typeof(AlvofenDll.OrderData));
            for (int i = 0; i < n; i++)
            {
                // Each struct is copied out at offset i × its marshalled size before the native
                // memory is freed below.
                result.Add(System.Runtime.InteropServices.Marshal.PtrToStructure<AlvofenDll.OrderData>(array + i * size));
            }
            // The native buffer is released only after every element has been copied into managed
            // structs.
            AlvofenDll.releaseArrayPtr(array);
            return result;
        }

        [Fact]
        public void GuardCancelsTheUnfilledFollowerOrderAfterItsTimeout()
        {
            var follower = Account("F");
            var rule = Rule(Account("M"), follower);
            // An open guard with a cancel timeout and no retries.
            rule.OpenGuardModel = new GDGuardModel { CancelByTimeout = 50 };

            // below the last price (2985): the follower's buy stays open
            var order = Assert.Single(Follow(rule, MasterOrder(M2605, true, ORDER_OFFSET.OPEN_OFFSET_KAICANG, 1, 2900)));
            // The engine's ordId for the follower order equals the LocalOrderId the unit recorded.
            Func<int> status = () => EngineOrders(follower.AccountId).Single(o => o.ordId == order.LocalOrderId).status;
            Assert.Equal((int)OrderStatus.ORDER_STATUS_QUEUEING, status());

            // Cancellation happens after the timeout, outside this thread, so the test polls every
            // 20 ms for up to five seconds. The final assert then shows the last status seen.
            var deadline = DateTime.Now.AddSeconds(5);
            while (status() != (int)OrderStatus.ORDER_STATUS_CANCELED && DateTime.Now < deadline)
            {
                Thread.Sleep(20);
            }
            Assert.Equal((int)OrderStatus.ORDER_STATUS_CANCELED, status());
        }

        [Fact]
        public void LicenceHoldsOnlyForThisMachineAndVersionUpToItsExpiryDay()
        {
            string machine = VellaTro.utility.Helper.GetMachineCode();
            Func<DateTime, string, string, bool> valid = (expire, code, version) =>
                new LicenseBuilder { GdCount = 5, Expire = expire, MachineCode = code, Version = version }.IsVaild(machine, "1.0.0.1");

            // Expiry on today still holds, so the expiry day is inclusive.
            Assert.True(valid(DateTime.Today, machine, "1.0.0.1"));
            Assert.False(valid(DateTime.Today.AddDays(-1), machine, "1.0.0.1"));
            // A fixed code in place of this machine's code is refused even with 30 days left.
            Assert.False(valid(DateTime.Today.AddDays(30), "0123456789ABCDEF0123456789ABCDEF", "1.0.0.1"));
            // A licence for another version is refused.
            Assert.False(valid(DateTime.Today.AddDays(30), machine, "1.0.0.2"));
            // The extra 23 hours do not add a day; the count is 30.
            Assert.Equal(30, new LicenseBuilder { Expire = DateTime.Today.AddDays(30).AddHours(23) }.GetLeaveDay());
        }

        /// <summary>
        /// The LGD login as LGDClient binds it, its reply handed to the client's message handling
        /// (DoMessage) as Dispatch hands it, without the post to the UI thread (Helper.ExecInMain
        /// needs WPF, so LGDClient.Login itself cannot run here).
        /// </summary>
        [Fact]
        public void RefusedLgdLoginLeavesNoRightsDaysOrRuleCount()
        {
            RecvMsgBuffer reply = null;
            LGDClient.MessageEvent onMessage = (id, len, p) =>
            {
                var bytes = new byte[len];
                System.Runtime.InteropServices.Marshal.Copy(p, bytes, 0, len);
                reply = new RecvMsgBuffer(bytes, id);
            };
            // Log messages are ignored; the message callback copies the reply bytes into a buffer
            // with their message id.
            IntPtr imp = LGDClient.createLGDClient(s => { }, onMessage);
            LGDClient.loginLGDServer(imp, "gduser", "123456", 0);
            // reply is read right after this without waiting, so the test relies on the reply
            // arriving during loginLGDServer.
            LGDClient.releaseLGDClient(imp);

            var client = LGDClient.Current;
            int error = 0;
            client.OnLoginResult = (e, text) => error = e;
            try
            {
                // Calls the client's private message handler through reflection with the captured
                // id and buffer, on the test thread.
                typeof(LGDClient).GetMethod("DoMessage", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(client, new object[] { reply.MsgId, reply });
            }
            finally
            {
                // Cleared again so the shared client keeps no callback into this test.
                client.OnLoginResult = null;
            }
            Assert.NotEqual(0, error);
            Assert.False(client.IsValid);
            Assert.False(client.IsLoginAuthed);
            Assert.Equal(0, client.LeaveDay);
            Assert.Equal(0, client.RuleCount);
            Assert.Null(client.DeadlineDay);
            // Without rights, creating an algorithm is refused.
            Assert.False(AlgoRights.CreateST(100, "{}", (json, err) => { }));
        }

        [Fact]
        public void SavingASyncRuleSwitchesTheStoredRuleAsItsEnabledBoxSays()
        {
            var manager = new SyncPositionConfigManager();
            // Builds a sync rule for a new unique master/follower pair at the given rate.
            Func<double, SyncPositionConfig> model = rate => new SyncPositionConfig
            {
                MasterAccountID = Unique("SM"), SyncAccountID = Unique("SF"), SyncRate = rate,
                ExecPriceType = 2, TraceConfig = new GDGuardModel { RetryTimes = 1 },
                SyncPeriodEnabled = true, SyncPeriod = 60,
            };
            var first = model(1);
            Assert.True(manager.Update(first));
            try
            {
                // SyncSettingWnd hands over a new object with 启用 as ticked
                var edit = model(2);
                // Same account pair as the first rule, so Update treats this object as an edit of
                // it rather than a new rule.
                edit.MasterAccountID = first.MasterAccountID;
                edit.SyncAccountID = first.SyncAccountID;
                edit.IsEnabled = true;
                Assert.True(manager.Update(edit));

                var stored = StoredSync(first.Id);
                Assert.True(stored.IsEnabled);
                Assert.Equal(2, stored.SyncRate);
                // The manager keeps the original object and copies the edit into it, and the
                // stored row shows the new rate 2.
                Assert.Same(first, manager.ConfigList.Single());

                edit.IsEnabled = false;
                // Unticking the box and saving again switches the stored rule off.
                Assert.True(manager.Update(edit));
                Assert.False(StoredSync(first.Id).IsEnabled);
            }
            finally
            {
                // Removes the stored row even when an assertion above fails.
                manager.Remove(first);
            }
            Assert.Null(StoredSync(first.Id));
            // the removed rule's periodic timer is stopped and dropped
            Assert.Null(typeof(SyncPositionConfig).GetField("_timer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(first));
        }

        static SyncPositionConfig StoredSync(string id)
        {
            SyncPositionConfig found = null;
            // Like StoredRule: the last matching row wins, and null means none was found.
            SyncPositionConfigTable.Query(c => { if (c.Id == id) found = c; });
            return found;
        }

        [Fact]
        public void ShfeCloseTodayTakesTheFollowersTodayLotsThenItsYesterdayLots()
        {
            // alvofen.dat carries 3 long rb2605 lots from an earlier day for 9000.ydfollow
            var data = new AlvofenDll.AccountData { investorId = "ydfollow", password = "123456", brokerNo = "9000", brokerName = "测试" };
            Assert.True(AlvofenDll.addAccount(ref data));
            AlvofenDll.openAccount(data.id);
            var follower = new FutTradeAccount(ref data);
            // Adds 2 of today's long lots on top of the 3 older ones.
            Hold(follower, RB2605, true, 2, 3200);
            var rule = Rule(Account("M"), follower);

            // the master closes 5 of today's lots; the follower has 2 of today's and 3 older ones
            var orders = Follow(rule, MasterOrder(RB2605, false, ORDER_OFFSET.CLOSE_OFFSET_TODAY_POSITION, 5, 3100));

            Assert.Equal(new[] { ((int)ORDER_OFFSET.CLOSE_OFFSET_TODAY_POSITION, 2), ((int)ORDER_OFFSET.CLOSE_OFFSET_CLOSEYESTERDAY, 3) },
                orders.Select(o => (o.Offset, o.Volume)));
            // Both orders are sells, since they close the follower's long holding.
            Assert.All(orders, o => Assert.False(o.IsBuy));
            Assert.All(orders, o => Assert.NotEqual(0, o.LocalOrderId));
        }
    }
}
