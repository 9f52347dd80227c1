using System;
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
    /// The program's start (AppCore.Init, as LoginProgressWnd runs it) on the stand-in engine, once
    /// for the collection, and its exit (AppCore.OnExit) when the collection is done. The strategy
    /// tests' strategies and their account are made before the start, so that the start's
    /// StrategyManager.Load finds them as it finds the saved ones. First comes the run before this
    /// one: an account added, its passwords changed and the engine released, so that only the
    /// engine's file (alvofen.acc) holds it for the start. SystemData keeps it from its add, as the
    /// add-account flow does: a saved account that the start has to initialise itself cannot be
    /// used here, FutTradeAccount.Init loads AlgoManager, whose static table names WPF windows.
    /// </summary>
    public class ProgramStart : IDisposable
    {
        public readonly bool Started;
        public readonly LoadedStrategies Strategies;
        public readonly FutTradeAccount Saved;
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
            var data = new AlvofenDll.AccountData
            {
                investorId = "saved", password = "first1", brokerNo = "starttest", brokerName = "测试期货",
                accountType = "CTP", accountTypeName = "CTP", tradeAddress = "tcp://127.0.0.1:1", authCode = "", appID = ""
            };
            Assert.True(AlvofenDll.initEngine());
            Assert.True(AlvofenDll.addAccount(ref data));
            Saved = SystemData.Current.AddAccountData(ref data);
            AlvofenDll.updateCTPLoginPassword(data.id, "first1", "second2");
            AlvofenDll.updateCTPMoneyPassword(data.id, "first1", "fund22");
            AlvofenDll.releaseEngine();
            Strategies = new LoadedStrategies();
            Started = AppCore.Init();
            Strategies.AwaitLoad();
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
    /// order panel's cancel all and close all, and the trading calendar.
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
        private static long Submit(FutTradeAccount acc, string code, double price, int vol, bool isBuy, OrderOffset offset,
            ORDER_PRICE_TYPE type = ORDER_PRICE_TYPE.LIMIT_PRICE)
        {
            var inst = SystemData.Current.findInst(code);
            var order = new AlvofenDll.SubmitOrderData
            {
                accId = acc.AccountId, srcId = 0, exchId = inst == null ? 1 : inst.exchId, code = code,
                priceType = (byte)type, priceValue = price, vol = vol,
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
        public void StartLoadsTheEnginesReferenceDataAndKeepsTheAccountsAddedBeforeIt()
        {
            Assert.True(_start.Started);
            Assert.Equal(6, SystemData.Current.ExchangeMap().Count);
            Assert.Equal(10, SystemData.Current.ProductMap().Count);
            Assert.Equal(13, SystemData.Current.getInstMap().Count);

            var gold = SystemData.Current.findInst("au2606");
            Assert.Equal(2, gold.dotLen);
            Assert.Equal("SHFE", gold.exchName);
            Assert.Contains("20290408", OptionPool.Current.GetExpireDate("m2605"));

            Assert.Same(_start.Strategies.Account, SystemData.Current.findAccountData(_start.Strategies.Account.AccountId));
        }

        [Fact]
        public void AccountOfTheRunBeforeIsLoggedInByTheStartWithItsChangedPasswords()
        {
            var saved = new AlvofenDll.AccountData();
            AlvofenDll.qryAccount((ref AlvofenDll.AccountData a) => { if (a.id == _start.Saved.AccountId) saved = a; });
            Assert.Equal("second2", saved.password);
            Assert.Equal((int)AlvofenDll.BQTD_LogonStatus.LOGON_STATUS_TRADE, saved.status);
            Assert.Equal(0, Helper.ConvertError(AlvofenDll.updateCTPMoneyPassword(saved.id, "fund22", "fund33")).errId);
        }

        [Fact]
        public void PasswordChangesTakeOnlyTheRightOldPassword()
        {
            string id = Account().AccountId;
            Func<IntPtr, int> err = p => Helper.ConvertError(p).errId;
            Assert.NotEqual(0, err(AlvofenDll.updateCTPLoginPassword(id, "wrong1", "trade2")));
            Assert.Equal(0, err(AlvofenDll.updateCTPLoginPassword(id, "1", "trade2")));
            // The funds password is kept apart: it is still the first password.
            Assert.NotEqual(0, err(AlvofenDll.updateCTPMoneyPassword(id, "trade2", "fund2")));
            Assert.Equal(0, err(AlvofenDll.updateCTPMoneyPassword(id, "1", "fund2")));
        }

        [Fact]
        public void AnEditedAccountTakesNoOrderOnceStopped()
        {
            var acc = Account();
            // As the edit form (AccountAddWnd, mode 1) fills it: status 0.
            var form = new AlvofenDll.AccountData { id = acc.AccountId, investorId = acc.InvestorId, password = "1", nick = "改名", brokerNo = acc.BrokerNo };
            Assert.True(AlvofenDll.updateAccount(ref form));
            AlvofenDll.stopAccount(acc.AccountId);
            Assert.Equal(0, Submit(acc, "rb2605", 3120, 1, true, OrderOffset.OPEN));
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

        /// <summary>
        /// 全撤 then 平仓 as SubmitPanel sends them for its account (strategy id 0): the resting
        /// orders are cancelled, which frees the lot a resting close held, and every lot is closed.
        /// </summary>
        [Fact]
        public void CancelAllThenCloseAllLeaveNoRestingOrderAndNoPosition()
        {
            var acc = Account();
            var rb = SystemData.Current.findInst("rb2605");
            MarketPriceTrader.SubmitOrder(acc, rb, 3200, true, 3, MarketPriceTradeType.OPEN);
            MarketPriceTrader.SubmitOrder(acc, rb, 3300, false, 1, MarketPriceTradeType.CLOSE_TODAY);
            MarketPriceTrader.SubmitOrder(acc, rb, 3000, true, 1, MarketPriceTradeType.OPEN);
            StrategyEngine.PushPositions(acc);
            Assert.Equal(3, acc.GetLongPosition("rb2605").Vol);

            AlvofenDll.cancelAllOrder(acc.AccountId, 0);
            AlvofenDll.closeAllPosition(acc.AccountId, 0);

            var orders = StrategyEngine.Orders(acc.AccountId).Select(o => new OrgOrderData(ref o, false, rb)).ToList();
            Assert.Equal(2, orders.Count(o => o.IsCanceled()));
            Assert.All(orders, o => Assert.True(o.isCompleted()));
            StrategyEngine.PushPositions(acc);
            Assert.Empty(acc.PositionList);
        }

        [Fact]
        public void OpponentPricePlusTicksGoesThatManyTicksThroughTheAskOrBid()
        {
            // IF2601: last 3921.4, tick 0.2, so ask 3921.6 and bid 3921.2; the panel sends 2 ticks
            var acc = Account();
            Submit(acc, "IF2601", 2, 1, true, OrderOffset.OPEN, ORDER_PRICE_TYPE.ASK_PRICE);
            Submit(acc, "IF2601", 2, 1, false, OrderOffset.OPEN, ORDER_PRICE_TYPE.ASK_PRICE);

            Assert.Equal(new[] { 3920.8, 3922.0 }, acc.TradeList.Select(t => Math.Round(t.price, 6)).OrderBy(p => p));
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
        public void SoundAskedForAfterThePlayerStoppedIsDropped()
        {
            // AppCore.OnExit stops the player before the accounts' disconnect reports ask for theirs
            var player = new SoundPlayer();
            player.Stop();
            player.Player(AppDomain.CurrentDomain.BaseDirectory + "sound/disconnected");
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
