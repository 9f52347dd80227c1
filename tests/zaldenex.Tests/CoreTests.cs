using System;
using System.Collections.Generic;
using System.Diagnostics.Tracing;
using System.IO;
using System.Linq;
using System.Threading;
using VellaTro.dll;
using VellaTro.tdcore;
using VellaTro.utility;
using Xunit;
using zaldenex.core;

namespace zaldenex.Tests
{
    /// <summary>
    /// Every test class that uses the engine or the program's singletons runs in this collection,
    /// after the program's start has run once for all of them.
    /// </summary>
    [CollectionDefinition("engine")]
    public class EngineCollection : ICollectionFixture<ProgramStart>
    {
    }

    /// <summary>
    /// The tasks queued on this thread while it lives (Helper.ExecTask's), told by the runtime's
    /// task events; Dispose returns once each of them has ended.
    /// </summary>
    public sealed class QueuedWork : EventListener
    {
        private readonly int _thread = Environment.CurrentManagedThreadId;
        private readonly HashSet<int> _running = new HashSet<int>();
        private bool _queuing = true;

        protected override void OnEventSourceCreated(EventSource source)
        {
            // Tasks (TaskScheduled) and TaskStops (TaskCompleted)
            if (source.Name == "System.Threading.Tasks.TplEventSource")
                EnableEvents(source, EventLevel.Informational, (EventKeywords)0x42);
        }

        protected override void OnEventWritten(EventWrittenEventArgs e)
        {
            int i = e.PayloadNames == null ? -1 : e.PayloadNames.IndexOf("TaskID");
            if (i < 0)
                return;
            lock (_running)
            {
                if (e.EventName == "TaskScheduled" && _queuing && Environment.CurrentManagedThreadId == _thread)
                    _running.Add((int)e.Payload[i]);
                else if (e.EventName == "TaskCompleted")
                    _running.Remove((int)e.Payload[i]);
            }
        }

        public override void Dispose()
        {
            lock (_running)
                _queuing = false;
            Assert.True(SpinWait.SpinUntil(() => { lock (_running) return _running.Count == 0; }, 10000));
            base.Dispose();
        }
    }

    /// <summary>
    /// The program's start (AppCore.Init, as LoginProgressWnd runs it) on the stand-in engine, once
    /// for the collection, and its exit (AppCore.OnExit) when the collection is done. The start
    /// finds no saved account: every account it loads goes through FutTradeAccount.Init, whose
    /// LoadAlgo reaches AlgoManager, and its static table names WPF windows. The tests add their
    /// accounts after it, as the add-account flow does. The start is over once the work it queued
    /// (StrategyManager.Load) has ended; then the strategy tests' strategies are made.
    /// </summary>
    public class ProgramStart : IDisposable
    {
        public readonly bool Started;
        public readonly LoadedStrategies Strategies;
        // No account file of an earlier test run is read, and none is left for a later one.
        private static readonly string s_accountsPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "alvofen.acc");
        // Folders the start and the tests make in the app folder (settings, risk rules, log, the
        // copy-trading store, algo templates); found before the field below makes zcfg.
        private readonly string[] _newDirs = new[] { "zcfg", "risk", "log", "data", "algo" }
            .Select(d => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, d)).Where(d => !Directory.Exists(d)).ToArray();
        // Positions added to accounts join the watchlist, which is saved (StrategyTests, CoreTests).
        private readonly string _watchlistPath = ConfigFile.GetCustomProductFilePath();
        private readonly string _watchlist;

        public ProgramStart()
        {
            _watchlist = File.Exists(_watchlistPath) ? File.ReadAllText(_watchlistPath) : null;
            File.Delete(s_accountsPath);
            using (new QueuedWork())
            {
                Started = AppCore.Init();
            }
            Strategies = new LoadedStrategies();
        }

        /// <summary>
        /// The exit runs once: the first call releases the engine (it holds no account after it),
        /// a second call does nothing.
        /// </summary>
        public void Dispose()
        {
            int before = ExitSteps();
            AppCore.OnExit();
            AppCore.OnExit();
            Assert.Equal(before + 1, ExitSteps());
            Assert.Equal(0, AlvofenDll.qryAccount((ref AlvofenDll.AccountData a) => { }));
            File.Delete(s_accountsPath);

            if (_watchlist == null)
                File.Delete(_watchlistPath);
            else
                File.WriteAllText(_watchlistPath, _watchlist);
            foreach (string dir in _newDirs)
            {
                try
                {
                    // Settings and rules that other tests left in place are kept; the log, the
                    // copy-trading store and the template folders go whole.
                    Directory.Delete(dir, !dir.EndsWith("zcfg") && !dir.EndsWith("risk"));
                }
                catch (IOException)
                {
                }
            }
        }

        private static int ExitSteps()
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log", DateTime.Now.ToString("yyyyMMdd") + ".log");
            return File.Exists(path) ? File.ReadAllLines(path).Count(l => l.EndsWith("exit step 1")) : 0;
        }
    }

    /// <summary>
    /// The program's start, the trading account's order, trade, position and asset bookkeeping, the
    /// lots a login brings, and the trading calendar.
    /// </summary>
    [Collection("engine")]
    public class CoreTests : IDisposable
    {
        private static readonly AlvofenDll.UpdateOrderCallBack s_orderCallBack = OnOrder;
        private static readonly AlvofenDll.UpdateTradeCallBack s_tradeCallBack = OnTrade;
        private static readonly AlvofenDll.UpdatePositionDetailCallBack s_detailCallBack = OnDetail;
        private static Exception s_callbackError;
        private static int s_seq;

        private readonly ProgramStart _start;
        private readonly string _watchlistPath = ConfigFile.GetCustomProductFilePath();
        private readonly string _watchlist;

        public CoreTests(ProgramStart start)
        {
            _start = start;
            // Positions added to an account join the watchlist, which is saved.
            _watchlist = File.Exists(_watchlistPath) ? File.ReadAllText(_watchlistPath) : null;
            AlvofenDll.regAccountOrderUpdate(s_orderCallBack);
            AlvofenDll.regAccountTradeUpdate(s_tradeCallBack);
            AlvofenDll.regAccountPositionDetailUpdate(s_detailCallBack);
        }

        public void Dispose()
        {
            if (_watchlist == null)
                File.Delete(_watchlistPath);
            else
                File.WriteAllText(_watchlistPath, _watchlist);
            SystemData.Current.getCustomProduct().load();
        }

        /// <summary>SystemEvent.asyncUpdateOrder without its post.</summary>
        private static void OnOrder(string accId, ref AlvofenDll.OrderData item, byte isFromQry)
        {
            try
            {
                var inst = SystemData.Current.findInst(item.code);
                if (inst != null)
                    SystemEvent.Current.accountOrderListener.execute(accId, new OrgOrderData(ref item, isFromQry == 1, inst));
            }
            catch (Exception ex)
            {
                s_callbackError = ex;
            }
        }

        /// <summary>SystemEvent.asyncAddTrade without its post.</summary>
        private static void OnTrade(string accId, ref AlvofenDll.TradeData item, byte isFromQry)
        {
            try
            {
                var inst = SystemData.Current.findInst(item.code);
                if (inst != null)
                    SystemEvent.Current.accountTradeListener.execute(accId, new UITradeData(ref item, isFromQry == 1, inst));
            }
            catch (Exception ex)
            {
                s_callbackError = ex;
            }
        }

        /// <summary>SystemEvent.asyncUpdatePositionDetail without its post.</summary>
        private static void OnDetail(string accId, ref AlvofenDll.PositionDetailData item)
        {
            var inst = SystemData.Current.findInst(item.code);
            if (inst != null)
                SystemEvent.Current.accountPositionDetailListener.execute(accId, new OrgPositionDetailData(ref item, inst));
        }

        /// <summary>
        /// A logged-in account of the engine, held by SystemData as the add-account flow holds it
        /// and listening to its order, trade and position-detail reports as its LoadOrder /
        /// LoadTrade / LoadPosition register them, before it logs in as at the program's start.
        /// </summary>
        private static FutTradeAccount Account(string investorId = null)
        {
            var data = new AlvofenDll.AccountData
            {
                investorId = investorId ?? "core" + Environment.ProcessId % 10000 + "x" + Interlocked.Increment(ref s_seq),
                password = "1", brokerNo = "coretest", brokerName = "测试期货",
                accountType = "CTP", accountTypeName = "CTP", tradeAddress = "tcp://127.0.0.1:1", authCode = "", appID = ""
            };
            Assert.True(AlvofenDll.addAccount(ref data));
            var acc = SystemData.Current.AddAccountData(ref data);
            SystemEvent.Current.accountOrderListener.registry(acc.AccountId, (id, o) => acc.UpdateOrder(o));
            SystemEvent.Current.accountTradeListener.registry(acc.AccountId, (id, t) => acc.UpdateTrade(t));
            SystemEvent.Current.accountPositionDetailListener.registry(acc.AccountId, (id, d) => acc.UpdatePositionDetail(d));
            AlvofenDll.openAccount(data.id);
            return acc;
        }

        /// <summary>An account of its own, fed by hand below (no engine).</summary>
        private static FutTradeAccount LooseAccount()
        {
            var data = new AlvofenDll.AccountData { id = "coretest.loose" + Interlocked.Increment(ref s_seq), investorId = "loose", brokerName = "测试" };
            return new FutTradeAccount(ref data);
        }

        /// <summary>The order record as the order panel fills it (SubmitPanel.submitOrder).</summary>
        private static long Submit(FutTradeAccount acc, string code, double price, int vol, bool isBuy, OrderOffset offset)
        {
            var inst = SystemData.Current.findInst(code);
            var order = new AlvofenDll.SubmitOrderData
            {
                accId = acc.AccountId, srcId = 0, exchId = inst == null ? 1 : inst.exchId, code = code,
                priceType = (byte)ORDER_PRICE_TYPE.LIMIT_PRICE, priceValue = price, vol = vol,
                isBuy = (byte)(isBuy ? 1 : 0), offset = (byte)offset
            };
            return AlvofenDll.sendOrderWithTimeout(ref order, 0);
        }

        private static AlvofenDll.OrderData Order(long id, int status)
        {
            return new AlvofenDll.OrderData
            {
                ordId = id, exchId = 1, code = "rb2605", isBuy = 1, offset = 0, price = 3120, originalVol = 2,
                tradedVol = status == (int)OrderStatus.ORDER_TRADE_ALL ? 2 : 0, status = status, submitTime = 93000000000, tradingDay = 20260105
            };
        }

        private static UITradeData Trade(string id, bool isBuy, int offset, int vol, long time)
        {
            var t = new AlvofenDll.TradeData
            {
                id = id, ordId = 1, exchId = 1, code = "rb2605", isBuy = isBuy ? 1 : 0, offset = offset, price = 3120, vol = vol, datetime = time
            };
            return new UITradeData(ref t, false, SystemData.Current.findInst("rb2605"));
        }

        [Fact]
        public void StartLoadsTheEnginesReferenceData()
        {
            Assert.True(_start.Started);
            Assert.Equal(6, SystemData.Current.ExchangeMap().Count);
            Assert.Equal(10, SystemData.Current.ProductMap().Count);
            Assert.Equal(13, SystemData.Current.getInstMap().Count);

            var gold = SystemData.Current.findInst("au2606");
            Assert.Equal(2, gold.dotLen);
            Assert.Equal("SHFE", gold.exchName);
            Assert.Contains("20290408", OptionPool.Current.GetExpireDate("m2605"));
        }

        [Fact]
        public void MarketStartsOnlyWithASavedAddress()
        {
            string path = ConfigFile.GetAppConfigPath();
            string kept = File.Exists(path) ? File.ReadAllText(path) : null;
            var keptCfg = ConfigFile.AppCfg;
            try
            {
                File.WriteAllText(path, "{\"market\":{\"brokerName\":\"本机\",\"lineName\":\"电信\",\"address\":\"tcp://127.0.0.1:41213\",\"saved\":false},\"subscribeMode\":1}");
                ConfigFile.LoadAppConfig();
                Assert.False(AppCore.StartMarket());

                File.WriteAllText(path, "{\"market\":{\"brokerName\":\"本机\",\"lineName\":\"电信\",\"address\":\"tcp://127.0.0.1:41213\",\"saved\":true},\"subscribeMode\":1}");
                ConfigFile.LoadAppConfig();
                Assert.True(AppCore.StartMarket());
            }
            finally
            {
                if (kept == null)
                    File.Delete(path);
                else
                    File.WriteAllText(path, kept);
                ConfigFile.AppCfg = keptCfg;
            }
        }

        [Fact]
        public void OrderMovesFromRunningToCompletedOnce()
        {
            var acc = LooseAccount();
            var inst = SystemData.Current.findInst("rb2605");

            var accepted = Order(7001, (int)OrderStatus.ORDER_INSERT_ACCEPT);
            acc.UpdateOrder(new OrgOrderData(ref accepted, false, inst));
            Assert.Equal(7001, acc.RunningOrderList.Single().id);

            var filled = Order(7001, (int)OrderStatus.ORDER_TRADE_ALL);
            acc.UpdateOrder(new OrgOrderData(ref filled, false, inst));
            acc.UpdateOrder(new OrgOrderData(ref filled, false, inst));
            Assert.Empty(acc.RunningOrderList);
            Assert.Equal(7001, acc.CompletedOrderList.Single().id);
        }

        [Fact]
        public void TradesOpenAndCloseThePositionDetailsOncePerTradeId()
        {
            var acc = LooseAccount();

            acc.UpdateTrade(Trade("T1", true, (int)ORDER_OFFSET.OPEN_OFFSET_KAICANG, 2, 93000000000));
            acc.UpdateTrade(Trade("T1", true, (int)ORDER_OFFSET.OPEN_OFFSET_KAICANG, 2, 93000000000));
            var longs = acc.FindPositionDetail("rb2605")[1];
            Assert.Equal(2, longs.Single().Position);
            Assert.Empty(acc.FindPositionDetail("rb2605")[0]);
            Assert.Single(acc.TradeList);

            acc.UpdateTrade(Trade("T2", false, (int)ORDER_OFFSET.CLOSE_OFFSET_TODAY_POSITION, 1, 93100000000));
            Assert.Equal(1, acc.FindPositionDetail("rb2605")[1].Single().Position);
            Assert.Equal(2, acc.TradeList.Count);
        }

        [Fact]
        public void PositionReportWithNoVolumeRemovesThePosition()
        {
            var acc = LooseAccount();
            var inst = SystemData.Current.findInst("rb2605");
            var pos = new AlvofenDll.PositionData { day = 20260105, exchId = 1, code = "rb2605", isLong = 1, volume = 2, todayVol = 2, avgPrice = 3100 };

            acc.UpdatePosition(new OrgPositionData(ref pos, inst));
            Assert.Equal(2, acc.GetLongPosition("rb2605").Vol);
            Assert.Null(acc.GetShortPosition("rb2605"));

            pos.volume = 0;
            pos.todayVol = 0;
            acc.UpdatePosition(new OrgPositionData(ref pos, inst));
            Assert.Empty(acc.PositionList);
            Assert.Null(acc.GetLongPosition("rb2605"));
        }

        [Fact]
        public void AssetInAnotherCurrencyGoesToTheCashListOnce()
        {
            var acc = LooseAccount();
            var cny = new AlvofenDll.AssetData { currency = "CNY", balance = 1000000, avail = 900000 };
            var usd = new AlvofenDll.AssetData { currency = "USD", balance = 5000, avail = 5000 };

            acc.UpdateAsset(ref cny);
            acc.UpdateAsset(ref usd);
            usd.balance = 6000;
            acc.UpdateAsset(ref usd);

            Assert.Equal("CNY", acc.AssetData.Currency);
            Assert.Equal(1000000, acc.AssetData.Balance);
            var cash = acc.CashList.Single();
            Assert.Equal("USD", cash.Currency);
            Assert.Equal(6000, cash.Balance);
        }

        [Fact]
        public void LoginBringsTheCarriedLotsOnceAndTheTradesTodaysLots()
        {
            // alvofen.dat carries 1 long m2605 lot at 2970 for coretest.carried (DCE: older lots close first)
            var acc = Account("carried");
            Assert.Equal(new[] { 1 }, acc.FindPositionDetail("m2605")[1].Select(d => d.Position));

            Submit(acc, "m2605", 2985, 2, true, OrderOffset.OPEN);
            Assert.Equal(new[] { 1, 2 }, acc.FindPositionDetail("m2605")[1].Select(d => d.Position));

            Submit(acc, "m2605", 2985, 3, false, OrderOffset.CLOSE);
            Assert.Empty(acc.FindPositionDetail("m2605")[1]);
            Assert.Empty(acc.FindPositionDetail("m2605")[0]);
            Assert.Null(s_callbackError);
        }

        [Fact]
        public void WeekendsAndListedHolidaysAreRestDays()
        {
            var holiday = SystemData.Current.HolidayPool;
            Assert.True(holiday.IsRestDay(new DateTime(2026, 10, 1)));
            Assert.False(holiday.IsRestDay(new DateTime(2026, 10, 9)));
            Assert.True(holiday.IsRestDay(new DateTime(2026, 10, 10)));
        }

        [Fact]
        public void NightSessionBelongsToTheNextTradingDayPastHolidaysAndWeekends()
        {
            var holiday = SystemData.Current.HolidayPool;
            Assert.Equal(new DateTime(2026, 10, 8), holiday.GetTradingDay(new DateTime(2026, 9, 30, 17, 0, 0)));
            Assert.Equal(new DateTime(2026, 10, 12), holiday.GetTradingDay(new DateTime(2026, 10, 10, 10, 0, 0)));
            Assert.Equal(new DateTime(2026, 10, 9), holiday.GetTradingDay(new DateTime(2026, 10, 9, 10, 0, 0)));
        }
    }
}
