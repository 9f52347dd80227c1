/*
 * Tests that strategies created on the native engine are loaded into the manager of their type,
 * take status pushes and lay out grid levels, and that price-ladder orders reach the engine with
 * the expected offsets and volumes. StrategyEngine reaches the engine's internal data holder by
 * reflection to find instruments and register accounts. It copies position and order arrays out of
 * native memory before releasing them. LoadedStrategies is built once through the ProgramStart
 * fixture: it creates four strategies, runs the manager load, then registers a status callback
 * that keeps the last report in a static field. The order tests open their own accounts, so each
 * account's order list holds only that test's orders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Newtonsoft.Json.Linq;
using VellaTro.dll;
using VellaTro.tdcore;
using Xunit;
using zaldenex.core;
using zaldenex.ui_algo;
using zaldenex.ui_algo.condition;
using zaldenex.ui_algo.grid_a;
using zaldenex.ui_algo.grid_object;
using zaldenex.ui_algo.simple;

namespace zaldenex.Tests
{
    /// <summary>
    /// The engine side of the program as the strategy tests set it up: reference data loaded by
    /// the program's start (ProgramStart), accounts added to the engine, logged in and held by SystemData as the
    /// add-account flow does (SystemData is internal: reached by reflection).
    /// </summary>
    internal static class StrategyEngine
    {
        /// <summary>
        /// Held only around initEngine, so concurrent Init calls start the engine one at a time.
        /// </summary>
        private static readonly object s_lock = new object();
        /// <summary>
        /// SystemData is looked up by name in the assembly that defines UIInstrumentData; if the
        /// name is not found this is null and every member below fails.
        /// </summary>
        private static readonly Type s_dataType = typeof(UIInstrumentData).Assembly.GetType("VellaTro.tdcore.SystemData");
        /// <summary>
        /// Read on each access, so it follows whatever instance the static Current field holds at
        /// that moment.
        /// </summary>
        private static object Data { get { return s_dataType.GetField("Current").GetValue(null); } }

        public static void Init()
        {
            // The reference data is loaded once for the collection by the program's start (ProgramStart).
            lock (s_lock)
            {
                // Each call must return true, including calls made after the engine has already
                // started.
                Assert.True(AlvofenDll.initEngine());
            }
        }

        public static UIInstrumentData Inst(string code)
        {
            // Calls the instance findInst with the code; a null result passes through the cast as
            // null.
            return (UIInstrumentData)s_dataType.GetMethod("findInst").Invoke(Data, new object[] { code });
        }

        public static FutTradeAccount OpenAccount(string investorId)
        {
            // id is not set here; addAccount takes the struct by ref, and openAccount and
            // AddAccountData read the id it holds after that call.
            var data = new AlvofenDll.AccountData
            {
                investorId = investorId, password = "1", brokerNo = "strattest", brokerName = "测试期货",
                accountType = "CTP", accountTypeName = "CTP", tradeAddress = "tcp://127.0.0.1:1", authCode = "", appID = ""
            };
            Assert.True(AlvofenDll.addAccount(ref data));
            AlvofenDll.openAccount(data.id);
            // The struct is boxed into the argument array for the reflective call, which returns
            // the FutTradeAccount the tests use.
            object[] args = { data };
            return (FutTradeAccount)s_dataType.GetMethod("AddAccountData").Invoke(Data, args);
        }

        /// <summary>
        /// The account's positions as the engine reports them, handed to the account as its
        /// position push listener does (SystemEvent.asyncUpdatePosition posts each report there; the
        /// account's own Init cannot run here: LoadOrder reaches Helper's WPF-typed statics).
        /// </summary>
        public static void PushPositions(FutTradeAccount acc)
        {
            IntPtr p = IntPtr.Zero;
            // The query writes a pointer to n contiguous PositionData records into p and returns
            // n; zero or less skips the loop.
            int n = AlvofenDll.qryAccountPosition(acc.AccountId, ref p);
            int size = Marshal.SizeOf(typeof(AlvofenDll.PositionData));
            for (int i = 0; i < n; i++)
            {
                // Element i starts i * size bytes into the buffer; PtrToStructure copies it into a
                // managed struct, so releasing the buffer after the loop leaves the copies intact.
                var pos = Marshal.PtrToStructure<AlvofenDll.PositionData>(p + i * size);
                // Each position is paired with its instrument, looked up by the position's code.
                acc.UpdatePosition(new OrgPositionData(ref pos, Inst(pos.code)));
            }
            // Called even when n is zero, on whatever pointer the query left in p.
            AlvofenDll.releaseArrayPtr(p);
        }

        public static List<AlvofenDll.OrderData> Orders(string accId)
        {
            var result = new List<AlvofenDll.OrderData>();
            IntPtr p = IntPtr.Zero;
            int n = AlvofenDll.qryAccountOrder(accId, ref p);
            int size = Marshal.SizeOf(typeof(AlvofenDll.OrderData));
            for (int i = 0; i < n; i++)
            {
                // Each record is copied into the list, so the returned structs stay valid after
                // the buffer is released below.
                result.Add(Marshal.PtrToStructure<AlvofenDll.OrderData>(p + i * size));
            }
            AlvofenDll.releaseArrayPtr(p);
            return result;
        }
    }

    /// <summary>
    /// Strategies created on the stand-in engine (createST, the call AlgoRights.CreateST makes once
    /// its rights check has passed) for an account added after the program's start (ProgramStart),
    /// then loaded as the start's step 7 loads the saved ones (StrategyManager.Load): the start
    /// itself held no account, so it listed none, and its own load has ended before they are
    /// made. Load registers a status handler that posts to the UI thread (Helper.ExecInMain, WPF);
    /// once the load is done it is replaced by a capturing one, so engine status reports can be
    /// handed to the managers' update methods below that post.
    /// </summary>
    public class LoadedStrategies
    {
        public FutTradeAccount Account;
        public long CondAlgoId, CondInstId, GridId, OrphanId;

        /// <summary>
        /// Written by s_stCapture on each report; tests read it right after controlST, so the
        /// report must arrive before that call returns.
        /// </summary>
        public static AlvofenDll.DualTrackSTStatus LastStatus;
        /// <summary>
        /// Kept in a static readonly field so the delegate handed to native code stays reachable
        /// for as long as the engine may call it.
        /// </summary>
        private static readonly AlvofenDll.UpdateSTCallBack s_stCapture = (ref AlvofenDll.DualTrackSTStatus s) => { LastStatus = s; };

        public LoadedStrategies()
        {
            // Opened first so three of the strategies below can name its AccountId.
            Account = StrategyEngine.OpenAccount("load");

            CondAlgoId = Create(100, DualTrack(Account.AccountId));
            // Same dual-track settings under an account id that is never added, so the load is
            // expected to skip it.
            OrphanId = Create(101, DualTrack("strattest.nobody"));
            CondInstId = Create(102, new JObject
            {
                ["type"] = 102, ["tradeAccountId"] = Account.AccountId, ["symbol"] = "rb2605", ["isBuy"] = 1,
                ["volUnit"] = 2, ["volGroup"] = 3, ["openCond"] = 1, ["openThreshold"] = 3150.0, ["openThresholdWidth"] = 5,
                ["openPriceType"] = 1, ["openPriceValue"] = 2, ["stopProfitValue"] = 800.0, ["stopLoseValue"] = 400.0, ["submitTimeout"] = 10
            });
            // The grid's JSON carries id 0; Create reads the id from the engine's reply, as it
            // does for the others.
            GridId = Create((int)AlvofenDll.InstType.QH, StrategyTests.GridJson(Account.AccountId, 0));
            string assistant = null;
            // Attached before Load, so the loaded grid is expected to carry MaxPosition 6,
            // MinPosition 2 and the 14:55 day close time.
            AlvofenDll.updateAssistant(GridId, (int)AlvofenDll.InstType.QH,
                new NGAssistantSetting { MaxPosition = 6, MinPosition = 2, DayCloseTime = "14:55" }.ToString(), s => assistant = s);
            // The callback must have run before updateAssistant returned; null means no reply
            // came.
            Assert.NotNull(assistant);

            using (new QueuedWork())
            {
                // Load runs inside the QueuedWork scope, which is disposed before the capture
                // callback is registered.
                StrategyManager.Current.Load();
            }
            // Must come after Load: registering earlier would be overwritten by the handler Load
            // registers.
            AlvofenDll.regUpdateSTNtf(s_stCapture);
        }

        private static JObject DualTrack(string accId)
        {
            // Tracks at 3200 and 3050 with the loss prices outside them; the load test expects
            // these as the upper and lower bounds and loop 1 as IsLoop.
            return new JObject
            {
                ["type"] = 100, ["account"] = accId, ["sym"] = "rb2605", ["vol"] = 3, ["direct"] = 3,
                ["upperTrackPrice"] = 3200.0, ["downTracePrice"] = 3050.0, ["downLosePrice"] = 3000.0, ["upperLosePrice"] = 3250.0,
                ["downProfitPoint"] = 20, ["upperProfitPoint"] = 25, ["openPriceType"] = 1, ["openBuyPrice"] = 0.0,
                ["openSellPrice"] = 0.0, ["openAddTicks"] = 2, ["openTimeout"] = 5, ["maxLoseTimes"] = 3, ["loop"] = 1
            };
        }

        private static long Create(int stType, JObject json)
        {
            string created = null;
            // created is parsed right after createST, so the callback must run before createST
            // returns; the error argument is ignored, and a missing reply fails the constructor.
            AlvofenDll.createST(stType, json.ToString(), (s, err) => { created = s; });
            return JObject.Parse(created)["id"].Value<long>();
        }
    }

    /// <summary>
    /// Strategies (dual-track algos, conditional orders, grid A) below their windows, and the
    /// price ladder's order sending, on the stand-in engine.
    /// </summary>
    [Collection("engine")]
    public class StrategyTests
    {
        private readonly LoadedStrategies _loaded;

        public StrategyTests(ProgramStart start)
        {
            // Every test reads the same LoadedStrategies from the ProgramStart fixture, so a
            // status one test applies is still visible to later tests.
            _loaded = start.Strategies;
        }

        /// <summary>
        /// Mid 3000, width 30 above and 20 below, both in steps of 10: three levels up and two
        /// down.
        /// </summary>
        internal static JObject GridJson(string accId, long id)
        {
            return new JObject
            {
                ["id"] = id, ["instType"] = (int)AlvofenDll.InstType.QH, ["createTime"] = 1700000000, ["tradeAccountId"] = accId,
                ["symbol"] = "rb2605", ["volUnit"] = 2, ["priceMidValue"] = 3000.0,
                ["priceWidthUP"] = 30.0, ["priceUnitUP"] = 10.0, ["closeProfitUP"] = 5.0, ["volTimesUP"] = 1,
                ["priceWidthDOWN"] = 20.0, ["priceUnitDOWN"] = 10.0, ["closeProfitDOWN"] = 5.0, ["volTimesDOWN"] = 2
            };
        }

        [Fact]
        public void LoadedStrategiesReachTheManagerOfTheirType()
        {
            var algo = ConditionAlgoManager.Current.FindConditionAlgo(_loaded.CondAlgoId);
            Assert.NotNull(algo);
            Assert.Contains(algo, ConditionAlgoManager.Current.AlgoList);
            Assert.Same(_loaded.Account, algo.TradeAccount);
            Assert.Equal(100, algo.STType);
            Assert.Equal(3200, algo.UpperBoundPrice);
            Assert.Equal(3050, algo.DownBoundPrice);
            Assert.True(algo.IsLoop);
            Assert.Equal("螺纹钢", algo.ProductName);

            var inst = CondInstManager.Current.FindConditionAlgo(_loaded.CondInstId);
            Assert.NotNull(inst);
            Assert.Contains(inst, CondInstManager.Current.AlgoList);
            Assert.True(inst.IsBuy);
            Assert.Equal(2, inst.OpenAddTicks);
            // The conditional order is held only by CondInstManager; the dual-track manager does
            // not find its id.
            Assert.Null(ConditionAlgoManager.Current.FindConditionAlgo(_loaded.CondInstId));

            // A strategy of an account this client does not hold is not listed.
            Assert.Null(ConditionAlgoManager.Current.FindConditionAlgo(_loaded.OrphanId));
        }

        [Fact]
        public void StatusPushUpdatesTheListedStrategy()
        {
            // A 0 return from controlST comes with a status report for that strategy, which
            // s_stCapture stores in LastStatus.
            Assert.Equal(0, AlvofenDll.controlST(_loaded.CondAlgoId, 100, 0));
            var status = LoadedStrategies.LastStatus;
            Assert.Equal(_loaded.CondAlgoId, status.stId);
            // True means the manager holds the id and applied the report.
            Assert.True(ConditionAlgoManager.Current.UpdateStatus(ref status));
            var algo = ConditionAlgoManager.Current.FindConditionAlgo(_loaded.CondAlgoId);
            Assert.Equal(1, algo.Status);

            // Averages come from the running totals; a side without volume averages 0.
            status.sumBuyVol = 3;
            // 9360 / 3 = 3120 is expected as BuyAvg; the sell totals are left as reported, so
            // SellAvg is 0.
            status.sumBuyAmount = 9360;
            Assert.True(ConditionAlgoManager.Current.UpdateStatus(ref status));
            Assert.Equal(3120, algo.BuyAvg);
            Assert.Equal(0, algo.SellAvg);

            Assert.Equal(0, AlvofenDll.controlST(_loaded.CondInstId, 102, 0));
            status = LoadedStrategies.LastStatus;
            Assert.True(CondInstManager.Current.UpdateStatus(ref status));
            Assert.Equal(1, CondInstManager.Current.FindConditionAlgo(_loaded.CondInstId).Status);
            // Pushes for an id the manager does not hold are dropped.
            Assert.False(ConditionAlgoManager.Current.UpdateStatus(ref status));

            // Both strategies receive controlST with 1 before the test ends; the return values are
            // not checked.
            AlvofenDll.controlST(_loaded.CondAlgoId, 100, 1);
            AlvofenDll.controlST(_loaded.CondInstId, 102, 1);
        }

        [Fact]
        public void GridsLoadFromTheEngineWithLevelsAndAssistant()
        {
            var grid = GridInstAManager.Current.Find(_loaded.GridId);
            Assert.NotNull(grid);
            Assert.Contains(grid, GridInstAManager.Current.AlgoList);
            Assert.Same(_loaded.Account, grid.TradeAccount);
            // 30 / 10 = 3 levels above the mid plus 20 / 10 = 2 below; the mid is not counted.
            Assert.Equal(5, grid.DataLevelCount);
            Assert.Equal(6, grid.MaxPosition);
            Assert.Equal(2, grid.MinPosition);
            Assert.Equal("14:55", grid.Assistant.DayCloseTime);
            Assert.True(grid.CreateTime > 0);
            Assert.Equal("螺纹钢", grid.ProductName);
        }

        [Fact]
        public void GridLevelsFollowMidWidthAndUnit()
        {
            // Built from JSON directly rather than through the load, under an account id no test
            // opens.
            var grid = GridInstAManager.Current.Build(GridJson("strattest.none", 1));

            Assert.Equal((int)EM_DIRECTION.DOUBLE, grid.Direction);
            Assert.Equal(5, grid.DataLevelCount);
            // Highest price first: 3000 + 3 * 10 down to 3000 - 2 * 10, with the mid included,
            // giving six entries.
            Assert.Equal(new double[] { 3030, 3020, 3010, 3000, 2990, 2980 }, grid.UILevels.Select(l => l.PriceLevel));
            var top = grid.UILevels[0];
            Assert.False(top.IsBuy);
            // The top sell level closes closeProfitUP below its price: 3030 - 5 = 3025.
            Assert.Equal(3025, top.ClosePrice);
            // Three up levels times volTimesUP 1 times volUnit 2.
            Assert.Equal(3 * 1 * 2, top.RuleSellPosition);
            var bottom = grid.UILevels[5];
            Assert.True(bottom.IsBuy);
            // The bottom buy level closes closeProfitDOWN above its price: 2980 + 5 = 2985.
            Assert.Equal(2985, bottom.ClosePrice);
            // Two down levels times volTimesDOWN 2 times volUnit 2.
            Assert.Equal(2 * 2 * 2, bottom.RuleBuyPosition);
            // Index 3 is the mid, right after the three up levels.
            Assert.Same(grid.MidValueLevel, grid.UILevels[3]);
        }

        [Fact]
        public void OneSidedGridTakesItsDirectionAndWholeLevelsOnly()
        {
            var json = GridJson("strattest.none", 2);
            // 25 / 10 = 2.5 keeps two whole levels, and a zero down width leaves only the up side,
            // which the test expects as LONG.
            json["priceWidthUP"] = 25.0;
            json["priceWidthDOWN"] = 0.0;
            var grid = GridInstAManager.Current.Build(json);

            Assert.Equal((int)EM_DIRECTION.LONG, grid.Direction);
            Assert.Equal(2, grid.DataLevelCount);
            Assert.Equal(new double[] { 3020, 3010, 3000 }, grid.UILevels.Select(l => l.PriceLevel));
        }

        [Fact]
        public void AssistantWithoutAPositionLimitIsSavedWithoutItAndReadBackAsNoLimit()
        {
            // No limit (-1) is written as no key and read back as -1, over a limit held before.
            var set = new NGAssistantSetting { MaxPosition = -1 };
            Assert.DoesNotContain("maxPosition", set.ToString());
            var back = new NGAssistantSetting { MaxPosition = 6 };
            back.ParseJson(set.ToString());
            Assert.Equal(-1, back.MaxPosition);
        }

        [Fact]
        public void LadderClickSendsALimitOrderAtItsPrice()
        {
            var acc = StrategyEngine.OpenAccount("ladder");
            var inst = StrategyEngine.Inst("rb2605");

            // Buy 3 at 3000 as an open; this must reach the engine as one limit order at that
            // price.
            MarketPriceTrader.SubmitOrder(acc, inst, 3000, true, 3, MarketPriceTradeType.OPEN);

            // The account was just opened, so Single expects this order to be the only one.
            var order = Assert.Single(StrategyEngine.Orders(acc.AccountId));
            Assert.Equal(1, order.isBuy);
            Assert.Equal((byte)OrderOffset.OPEN, order.offset);
            Assert.Equal((int)OrderPriceType.LIMIT_PRICE, order.isLimit);
            Assert.Equal(3000, order.price);
            Assert.Equal(3, order.originalVol);
            Assert.Equal("rb2605", order.code);
        }

        /// <summary>
        /// Opens a short of 2 lots today (a sell at or below the last price fills), optionally
        /// leaves a close order of 1 lot resting, then hands the engine's position to the account.
        /// </summary>
        private static FutTradeAccount ShortOfTwo(string investorId, string code, double price, bool oneLotFrozen)
        {
            var acc = StrategyEngine.OpenAccount(investorId);
            var inst = StrategyEngine.Inst(code);
            MarketPriceTrader.SubmitOrder(acc, inst, price, false, 2, MarketPriceTradeType.OPEN);
            if (oneLotFrozen)
            {
                // A buy 100 below the open price rests as a close of 1 lot; exchanges for which
                // isSHHF is true take the close-today type, others a plain close.
                MarketPriceTrader.SubmitOrder(acc, inst, price - 100, true, 1,
                    AlvofenDll.isSHHF(inst.exchId) ? MarketPriceTradeType.CLOSE_TODAY : MarketPriceTradeType.CLOSE);
            }
            // Pushed after both orders, so the account receives the engine's position with any
            // resting close already placed.
            StrategyEngine.PushPositions(acc);
            return acc;
        }

        private static IEnumerable<(int offset, int vol)> SentAfter(FutTradeAccount acc, int skip)
        {
            // Skips the orders ShortOfTwo sent (1, or 2 with the resting close) and yields each
            // later order's offset and volume; the buy check runs lazily as the caller enumerates.
            return StrategyEngine.Orders(acc.AccountId).Skip(skip).Select(o =>
            {
                Assert.Equal(1, o.isBuy);
                return ((int)o.offset, o.originalVol);
            });
        }

        [Fact]
        public void AutoModeClosesTheFreeOppositePositionThenOpensTheRest()
        {
            // SHFE: today's lots are closed with 平今.
            var shfe = ShortOfTwo("auto.shfe", "rb2605", 3100, false);
            // Buy 3 against a free short of 2: 2 close today and 1 opens. Every lot was opened in
            // this test, and both auto modes give this split.
            MarketPriceTrader.SubmitOrder(shfe, StrategyEngine.Inst("rb2605"), 3000, true, 3, MarketPriceTradeType.AUTO_CLOSE_YESTODAY_FIRST);
            Assert.Equal(new[] { ((int)OrderOffset.CLOSE_TODAY, 2), ((int)OrderOffset.OPEN, 1) }, SentAfter(shfe, 1));

            // Other exchanges: a plain close.
            var dce = ShortOfTwo("auto.dce", "m2605", 2980, false);
            MarketPriceTrader.SubmitOrder(dce, StrategyEngine.Inst("m2605"), 2900, true, 3, MarketPriceTradeType.AUTO_CLOSE_TODAY_FIRST);
            Assert.Equal(new[] { ((int)OrderOffset.CLOSE, 2), ((int)OrderOffset.OPEN, 1) }, SentAfter(dce, 1));
        }

        [Fact]
        public void AutoModeLeavesLotsHeldByRestingClosesAlone()
        {
            var shfe = ShortOfTwo("frozen.shfe", "rb2605", 3100, true);
            MarketPriceTrader.SubmitOrder(shfe, StrategyEngine.Inst("rb2605"), 3000, true, 3, MarketPriceTradeType.AUTO_CLOSE_TODAY_FIRST);
            // One of the two lots is held by the resting close, so only 1 closes and 3 - 1 = 2
            // open; skipping 2 passes the opening sell and the resting close.
            Assert.Equal(new[] { ((int)OrderOffset.CLOSE_TODAY, 1), ((int)OrderOffset.OPEN, 2) }, SentAfter(shfe, 2));

            var dce = ShortOfTwo("frozen.dce", "m2605", 2980, true);
            MarketPriceTrader.SubmitOrder(dce, StrategyEngine.Inst("m2605"), 2900, true, 3, MarketPriceTradeType.AUTO_CLOSE_YESTODAY_FIRST);
            // Same split with a plain close: 1 lot is held by the resting order, and 2 open.
            Assert.Equal(new[] { ((int)OrderOffset.CLOSE, 1), ((int)OrderOffset.OPEN, 2) }, SentAfter(dce, 2));
        }

        [Fact]
        public void LadderRowCountsTheUnfilledVolumeOfItsOrders()
        {
            var acc = StrategyEngine.OpenAccount("row");
            var inst = StrategyEngine.Inst("rb2605");
            MarketPriceTrader.SubmitOrder(acc, inst, 3000, true, 3, MarketPriceTradeType.OPEN);
            MarketPriceTrader.SubmitOrder(acc, inst, 3000, true, 2, MarketPriceTradeType.OPEN);
            var row = new MarketPriceLevel { Price = 3000 };
            foreach (var o in StrategyEngine.Orders(acc.AccountId))
            {
                // Copied to a local because the foreach variable cannot be passed by ref.
                var report = o;
                row.UpdateOrder(new OrgOrderData(ref report, false, inst));
            }
            // 3 + 2 unfilled buy lots at 3000.
            Assert.Equal(5, row.BuyOrderLeave);
            Assert.Equal(0, row.SellOrderLeave);

            // Index 0 is taken as the first order submitted, so this relies on the query returning
            // orders in submission order.
            long first = StrategyEngine.Orders(acc.AccountId)[0].ordId;
            AlvofenDll.cancelOrders(new[] { new AlvofenDll.CancelOrderData { accId = acc.AccountId, ordId = first } }, 1);
            var cancelled = StrategyEngine.Orders(acc.AccountId)[0];
            // The cancelled report replaces the first order's entry, leaving 5 - 3 = 2 unfilled.
            row.UpdateOrder(new OrgOrderData(ref cancelled, false, inst));

            Assert.Equal(2, row.BuyOrderLeave);
            Assert.DoesNotContain(row.BuyOrderList, v => v.OrdId == first);
        }
    }
}
