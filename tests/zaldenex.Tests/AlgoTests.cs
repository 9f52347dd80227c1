/*
 * Drives the native engine through the calls the client algo windows make, then checks what the
 * algo models, the account's algo and unit lists and the parameter templates show afterwards. The
 * constructor starts the engine and registers two static callbacks in place of the app's status
 * and unit pushes. Both callbacks feed one shared AlgoCollection, and each status pointer is
 * decoded as the struct type that Create set last. Tests that need no engine build reports
 * themselves through Report and call a model or a fresh AlgoCollection directly. Callback
 * exceptions are kept in s_callbackError instead of escaping into the engine, and only the first
 * Fact checks it.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using VellaTro.dll;
using VellaTro.tdcore;
using VellaTro.tdcore.algo;
using VellaTro.tdcore.algo.model;
using VellaTro.utility;
using Xunit;

namespace zaldenex.Tests
{
    /// <summary>
    /// Client algos (AlgoType 1..9) below AlgoManager, whose static table names the WPF windows
    /// (its type initialiser cannot run here): the models with the engine's status codes, the
    /// account's algo and unit lists, and the parameter templates.
    /// </summary>
    [Collection("engine")]
    public class AlgoTests
    {
        private static readonly object s_initLock = new object();
        /// <summary>
        /// Held in static fields so the delegates handed to native code stay reachable, and are not
        /// collected, while the engine may still call them.
        /// </summary>
        private static readonly AlvofenDll.AlgoStatusCallBack s_algoStatusCallBack = OnAlgoStatus;
        private static readonly AlvofenDll.AlgoUnitStatusCallBack s_algoUnitCallBack = OnAlgoUnit;
        // The account's algo list the engine's reports reach, and the status struct of the kind
        // under test (AlgoManager.GetAlgoStatusType, in the table that cannot load here).
        private static readonly AlgoCollection s_algos = new AlgoCollection();
        /// <summary>
        /// Only one kind is decoded at a time: every status report is read as this struct until the
        /// next Create replaces it.
        /// </summary>
        private static Type s_statusType = typeof(AlvofenDll.AlgoOrderStatus);
        /// <summary>
        /// Never cleared, so once a callback fails the error stays for the rest of the run.
        /// </summary>
        private static Exception s_callbackError;

        /// <summary>
        /// xUnit builds a new instance for every test, so the engine start and callback
        /// registration run before each one.
        /// </summary>
        public AlgoTests()
        {
            lock (s_initLock)
            {
                // The reference data is loaded once for the collection by the program's start (ProgramStart).
                Assert.True(AlvofenDll.initEngine());
                AlvofenDll.regAlgoStatusCallBack(s_algoStatusCallBack);
                AlvofenDll.regAlgoUnitStatusCallBack(s_algoUnitCallBack);
            }
        }

        /// <summary>
        /// SystemEvent.asyncAlgoStatusCallBack and FutTradeAccount.OnAlgoStatusPush without the post.
        /// </summary>
        private static void OnAlgoStatus(string accId, int algoKind, long algoId, IntPtr p)
        {
            try
            {
                // PtrToStructure copies the native struct into a boxed object, which UIAlgoStatus
                // then takes by ref.
                var obj = Marshal.PtrToStructure(p, s_statusType);
                s_algos.UpdateStatus(new UIAlgoStatus(algoId, ref obj));
            }
            catch (Exception ex)
            {
                s_callbackError = ex;
            }
        }

        /// <summary>
        /// SystemEvent.asyncAlgoUnitStatusCallBack and FutTradeAccount.OnAlgoUnitStatusPush without the post.
        /// </summary>
        private static void OnAlgoUnit(string accId, ref AlvofenDll.AlgoUnitStatus item)
        {
            s_algos.UpdateUnit(new UIAlgoUnitStatus(ref item));
        }

        /// <summary>
        /// AlgoManager.CreateAlgo's engine call, the algo joining the account's list.
        /// </summary>
        private static long Create<TStatus>(AlgoBase algo) where TStatus : struct
        {
            // Set before createBAlgo so that the reports for this algo are decoded as TStatus.
            s_statusType = typeof(TStatus);
            algo.SetID(AlvofenDll.createBAlgo(JsonTools.Obj2Json(algo, false), (int)algo.AlgoType));
            // The algo joins the list once the engine's ID is set, so the reports that
            // PauseAndCancel checks reach this same object.
            s_algos.add(algo);
            return algo.GetID();
        }

        private static UIAlgoStatus Report<T>(long algoId, T status)
        {
            // Boxed into a local because UIAlgoStatus takes an object by ref, the same shape
            // OnAlgoStatus passes.
            object obj = status;
            return new UIAlgoStatus(algoId, ref obj);
        }

        /// <summary>
        /// algoId defaults to 0 for algos that get their ID from the engine; the rule tests pass a
        /// fixed one so hand-made reports can match it.
        /// </summary>
        private static UICAlgo MoveOrder(string accId, long algoId = 0)
        {
            return new UICAlgo
            {
                AlgoId = algoId, AccId = accId, Code = "rb2605", IsBuy = true, OffsetFlag = 1, Vol = 10,
                OrderPriceType = 1, OrderPriceValue = 2, OrderMaxVol = 3, OrderTimeout = 5,
                CreateSec = 1700000000, UpdateSec = 1700000100, ExecLimitDirect = 1, ExecPriceType = 2,
                ExecPriceValue = 3500.5, ExecPriceUnit = 1, ExecProposedPrice = 3490, ExecProposedBackPricePick = 4
            };
        }

        private static UIU1Algo M82A1(string accId)
        {
            return new UIU1Algo
            {
                AccId = accId, Code = "rb2605", IsBuy = true, Vol = 2, OrderPriceType = 1, OrderPriceValue = 1,
                OrderMaxVol = 1, OrderTimeout = 4, CreateSec = 1700000000, StopProfitPoint = 30, StopLossPoint = 20,
                MoveProfitPoint = 15, SaveProfitPoint = 5, ProfitAddOpenPoint = 10, LossAddOpenPoint = 12,
                AddOpenTimes = 3, MaxOpenTimes = 4, AddVolRate = 1.5, MaxSaveDistance = 8, NoStop = true,
                EnableLoadStart = true, OpenEndTime = 1700003600
            };
        }

        [Fact]
        public void PauseAndCancelShowInEveryKindAndOnlyTheStoppedMayBeDeleted()
        {
            PauseAndCancel<AlvofenDll.AlgoOrderStatus>(new UIBAlgo { AccId = "algotest.status", Code = "rb2605", Vol = 2 });
            PauseAndCancel<AlvofenDll.AlgoMoveOrderStatus>(MoveOrder("algotest.status"));
            PauseAndCancel<AlvofenDll.AlgoDLegStatus>(new UIMAlgo { AccId = "algotest.status" });
            PauseAndCancel<AlvofenDll.TrendAlgoStatus>(new UITraceAlgo { AccId = "algotest.status", Code = "rb2605" });
            PauseAndCancel<AlvofenDll.TrendAlgoEXStatus>(M82A1("algotest.status"));
            PauseAndCancel<AlvofenDll.TrendAlgoA3Status>(new UIMUA3Algo { AccId = "algotest.status", Code = "rb2605" });
            PauseAndCancel<AlvofenDll.ShikarAlgoStatus>(new UIShikarAlgo { AccId = "algotest.status", Code = "rb2605" });
            PauseAndCancel<AlvofenDll.FlexOrderStatus>(new FlexOrderAlgoData { AccId = "algotest.status", Code = "rb2605" });
            // Checked last, so a decoding failure in any of the eight kinds fails this test even
            // though the callback swallowed it.
            Assert.Null(s_callbackError);
        }

        /// <summary>UserAlgoTable's pause and cancel, and its delete check.</summary>
        private static void PauseAndCancel<TStatus>(AlgoBase algo) where TStatus : struct
        {
            long id = Create<TStatus>(algo);
            // The status text and the remove check are read right after each engine call, so the
            // report must already have reached the algo by then.
            AlvofenDll.stopBAlgo(id);
            Assert.Equal("已暂停", algo.StatusInfo);
            // A paused algo may not be removed; only after cancelBAlgo does its Status allow it.
            Assert.False(Helper.IsEnableRemoveAlgoStatus(algo.Status));
            AlvofenDll.cancelBAlgo(id);
            Assert.Equal("已停止", algo.StatusInfo);
            Assert.True(Helper.IsEnableRemoveAlgoStatus(algo.Status));
        }

        [Fact]
        public void OpenedLotsAreListedAsUnitsThatCloseOrAreGivenUp()
        {
            var acc = StrategyEngine.OpenAccount("algounits");
            var algo = M82A1(acc.AccountId);
            algo.Code = "rb2610";
            // Created with createBAlgo directly rather than Create, so the algo itself is not in
            // s_algos; only its unit reports land there, under this ID.
            long id = AlvofenDll.createBAlgo(JsonTools.Obj2Json(algo, false), (int)algo.AlgoType);

            // UAlgoWnd's 开仓 of 2 lots, then AlgoOrderWnd's 委托平仓 and 弃委托
            AlvofenDll.openBAlgo(id, 2);
            // These are the row objects that later unit reports update in place, so the asserts
            // below see the changes without fetching the list again.
            var units = s_algos.GetAlgoUnitManager(id).Data;
            // 2 lots give 2 units of one lot each, so closing unit 0 later shows CloseVol 1.
            Assert.Equal(2, units.Count);
            Assert.All(units, u => Assert.Equal("持仓中", u.Status));
            Assert.All(StrategyEngine.Orders(acc.AccountId), o => Assert.Equal(id, o.srcId));
            AlvofenDll.changeAlgoUnit(id, (int)units[0].UnitNo, (int)AlgoUnitComdType.PUT_ORDER);
            AlvofenDll.changeAlgoUnit(id, (int)units[1].UnitNo, (int)AlgoUnitComdType.CHANGE_TO_INACTIVE);

            Assert.Equal("已平仓", units[0].Status);
            Assert.Equal(1, units[0].CloseVol);
            Assert.Equal("已放弃", units[1].Status);
            // 3 orders: the 2 opening ones and the close of unit 0; giving unit 1 up places no
            // order.
            Assert.Equal(3, StrategyEngine.Orders(acc.AccountId).Count);
        }

        [Fact]
        public void MoveOrderTakesOnlyItsOwnStatusReport()
        {
            var algo = MoveOrder("algotest.rule", 42);
            var status = new AlvofenDll.AlgoMoveOrderStatus
            {
                updateSec = 1700000200, status = 1, tradeVolume = 4, orderVolume = 6,
                moveBasePrice = 3560, moveStopPrice = 3540, tradeAvg = 3550.5
            };

            // A report for ID 41 is refused by algo 42: UpdateStatus returns false and neither the
            // status nor the log changes.
            Assert.False(algo.UpdateStatus(Report(41, status)));
            Assert.Equal(0, algo.Status);
            Assert.Empty(algo.ExecLogList);

            Assert.True(algo.UpdateStatus(Report(42, status)));
            Assert.Equal(1, algo.Status);
            // BuyInfo reads tradeVolume@tradeAvg; the algo buys, so SellInfo stays null.
            Assert.Equal("4@3550.5", algo.BuyInfo);
            Assert.Null(algo.SellInfo);
            // The price line shows moveStopPrice, then moveBasePrice.
            Assert.Equal("移动执行价 3540 / 3560", algo.PriceInfo);
            Assert.Equal("成交数 4", algo.TradeInfo);
            Assert.Single(algo.ExecLogList);
        }

        [Fact]
        public void M82A1StatusIsRemappedAndGivesThePositionPrice()
        {
            var algo = M82A1("algotest.rule");
            // Set by hand to match the report, as this algo never passes through the engine.
            algo.AlgoId = 77;
            var status = new AlvofenDll.TrendAlgoEXStatus
            {
                updateSec = 1700000300, status = 2, stages = 3, alreadyOpenTimes = 2, buySumVol = 3, buyAvg = 3500,
                sellSumVol = 1, sellAvg = 3520, profitAmount = double.MaxValue, openPrice = 3500
            };

            Assert.True(algo.UpdateStatus(Report(77, status)));

            // engine 2 (完成) shows as 7; 3 lots bought at 3500, 1 sold at 3520, multiplier 10
            Assert.Equal(7, algo.Status);
            Assert.Equal("已完成", algo.StatusInfo);
            // Net position: 3 bought − 1 sold = 2.
            Assert.Equal(2, algo.PositionVolume);
            // (3 × 3500 − 1 × 3520) / 2 = 6980 / 2 = 3490, compared to 6 decimal places; the
            // multiplier cancels out of the average.
            Assert.Equal(3490, algo.PositionPrice, 6);
            Assert.Equal("3@3500", algo.BuyInfo);
            Assert.Equal("1@3520", algo.SellInfo);
            Assert.Equal("开仓数 2 / 3", algo.TradeInfo);
            Assert.Contains("[止盈]", algo.ExecLogList.Single().Message);
        }

        [Fact]
        public void AccountAlgoListUpdatesTheStoredAlgoInPlace()
        {
            var algos = new AlgoCollection();
            var stored = MoveOrder("algotest.list", 7);
            // Only the stored copy gets InitUIData; update passes the edited values into it, so
            // its CodeInfo follows the new Code.
            stored.InitUIData();
            algos.add(stored);

            var edited = MoveOrder("algotest.list", 7);
            edited.Code = "rb2610";
            edited.Vol = 5;
            Assert.True(algos.update(edited));

            // update copies into the stored object instead of replacing it, so anything holding
            // that object sees the new values.
            Assert.Same(stored, algos.find(7));
            Assert.Same(stored, algos.Items.Single());
            Assert.Equal(5, stored.Vol);
            Assert.Equal("rb2610", stored.CodeInfo);
            // An ID that is not in the list returns false and is not added, as the empty list
            // after the removal shows.
            Assert.False(algos.update(MoveOrder("algotest.list", 8)));

            Assert.True(algos.remove(stored));
            Assert.Null(algos.find(7));
            Assert.Empty(algos.Items);
        }

        [Fact]
        public void OrdersAndTradesGoIntoTheRunLogOfTheAlgoThatPlacedThem()
        {
            var algos = new AlgoCollection();
            var algo = MoveOrder("algotest.log", 7);
            algos.add(algo);
            var order = new AlvofenDll.OrderData { ordId = 1001, srcId = 7, code = "rb2605", isBuy = 1, price = 3100, status = 5 };
            // Alike but for srcId: 7 names the algo, 0 marks an order placed by hand.
            var manual = new AlvofenDll.OrderData { ordId = 1002, srcId = 0, code = "rb2605", isBuy = 1, price = 3100, status = 5 };
            var trade = new AlvofenDll.TradeData { id = "T1", ordId = 1001, srcId = 7, code = "rb2605", isBuy = 1, price = 3100, vol = 2 };

            algos.UpdateOrder(new UIOrderData("algotest.log", ref order, null));
            algos.UpdateOrder(new UIOrderData("algotest.log", ref manual, null));
            algos.UpdateTrade(new UITradeData(ref trade, false, null));

            // 2 entries, order 1001 and its trade; the hand order adds none.
            Assert.Equal(2, algo.ExecLogList.Count);
            Assert.Contains("1001", algo.ExecLogList[0].Message);
            Assert.Contains("2@3100", algo.ExecLogList[1].Message);
        }

        [Fact]
        public void UnitReportsKeepOneRowPerUnitAndPriceTheOpenVolume()
        {
            var algos = new AlgoCollection();
            var unit = new AlvofenDll.AlgoUnitStatus
            {
                algoId = 90, unitNo = 1, code = "rb2605", isBuy = 1, status = 0, openVol = 3, openPrice = 3100
            };
            algos.UpdateUnit(new UIAlgoUnitStatus(ref unit));
            var row = algos.GetAlgoUnitManager(90).Data.Single();
            // The same algoId and unitNo with new close figures, so the existing row is updated
            // instead of a second one being added.
            unit.closeVol = 1;
            unit.closePrice = 3110;
            algos.UpdateUnit(new UIAlgoUnitStatus(ref unit));

            var units = algos.GetAlgoUnitManager(90);
            Assert.Same(row, units.Data.Single());
            Assert.Equal(1, row.CloseVol);
            // VolumeSize is not in the report, so the row takes 10 from the contract rb2605.
            Assert.Equal(10, row.VolumeSize);

            // (3120 − 3100) × (3 − 1) × 10 = 400, compared as DoubleToCash text.
            units.UpdateLastPrice(3120);
            // 2 lots still open, bought at 3100, last 3120, multiplier 10
            Assert.Equal(StringTools.DoubleToCash(400), row.OpenProfit);
        }

        [Fact]
        public void SavedTemplateIsListedAfterLoadingAndReadBackWithoutAnId()
        {
            // A GUID name keeps the file apart from real templates and from leftovers of earlier
            // runs.
            string name = "algotest-" + Guid.NewGuid().ToString("N");
            // SaveParamWnd writes <base>algo\<int AlgoType>\<name>
            string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "algo", ((int)AlgoType.ALGO_UA1).ToString());
            Directory.CreateDirectory(dir);
            var algo = M82A1("algotest.templete");
            string file = Path.Combine(dir, name);
            File.WriteAllText(file, JsonTools.Obj2Json(algo));
            try
            {
                var templetes = new AlgoTemplete();
                templetes.LoadALL();

                Assert.Contains(name, templetes.GetTempleteList(AlgoType.ALGO_UA1));
                Assert.True(templetes.Exists(AlgoType.ALGO_UA1, name));
                // Templates are kept apart by AlgoType folder, so the same name is not found under
                // ALGO_UA3.
                Assert.False(templetes.Exists(AlgoType.ALGO_UA3, name));
                var loaded = new UIU1Algo(File.ReadAllText(file));
                Assert.Equal(0, loaded.GetID());
                // Comparing both JSON forms checks that every written field survives the round
                // trip.
                Assert.Equal(JsonTools.Obj2Json(algo), JsonTools.Obj2Json(loaded));
            }
            finally
            {
                // Only the file is removed; the AlgoType folder is left in place.
                File.Delete(file);
            }
        }
    }
}
