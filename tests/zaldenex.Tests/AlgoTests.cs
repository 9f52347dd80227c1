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
    /// Client algos (AlgoType 1..9) below AlgoManager, whose static table names the WPF windows:
    /// the models saved as AlgoManager saves them and rebuilt from the engine's JSON as its Load
    /// entries do, engine status reports reaching the algo as SystemEvent and the account pass
    /// them on, the account's algo and unit lists, and the parameter templates.
    /// </summary>
    [Collection("engine")]
    public class AlgoTests
    {
        private static readonly object s_initLock = new object();
        private static readonly AlvofenDll.AlgoStatusCallBack s_algoStatusCallBack = OnAlgoStatus;
        private static Exception s_callbackError;

        public AlgoTests()
        {
            lock (s_initLock)
            {
                // The reference data is loaded once for the collection by the program's start (ProgramStart).
                Assert.True(AlvofenDll.initEngine());
                AlvofenDll.regAlgoStatusCallBack(s_algoStatusCallBack);
            }
        }

        /// <summary>
        /// SystemEvent.asyncAlgoStatusCallBack without its post to the UI thread: the struct of
        /// the algo kind (as AlgoManager.GetAlgoStatusType gives it) into a UIAlgoStatus, handed to
        /// the listeners of the account.
        /// </summary>
        private static void OnAlgoStatus(string accId, int algoKind, long algoId, IntPtr p)
        {
            try
            {
                Type type = StatusType((AlgoType)algoKind);
                var obj = Marshal.PtrToStructure(p, type);
                var data = new UIAlgoStatus(algoId, ref obj);
                SystemEvent.Current.algoStatuslistener.execute(accId, data);
            }
            catch (Exception ex)
            {
                s_callbackError = ex;
            }
        }

        private static Type StatusType(AlgoType type)
        {
            switch (type)
            {
                case AlgoType.ALGO_ORDER: return typeof(AlvofenDll.AlgoOrderStatus);
                case AlgoType.ALGO_MOVE: return typeof(AlvofenDll.AlgoMoveOrderStatus);
                case AlgoType.ALGO_DLEG: return typeof(AlvofenDll.AlgoDLegStatus);
                case AlgoType.ALGO_TREND: return typeof(AlvofenDll.TrendAlgoStatus);
                case AlgoType.ALGO_UA1: return typeof(AlvofenDll.TrendAlgoEXStatus);
                case AlgoType.ALGO_UA3: return typeof(AlvofenDll.TrendAlgoA3Status);
                case AlgoType.ALGO_SHIKAR: return typeof(AlvofenDll.ShikarAlgoStatus);
                default: return typeof(AlvofenDll.FlexOrderStatus);
            }
        }

        private static UIAlgoStatus Report<T>(long algoId, T status)
        {
            object obj = status;
            return new UIAlgoStatus(algoId, ref obj);
        }

        /// <summary>
        /// AlgoManager.CreateAlgo (engine create, id) then SaveAlgo (the engine's JSON of the algo)
        /// and the Load entry of the kind, without the files.
        /// </summary>
        private static T CreateSaveAndReload<T>(T algo, Func<string, T> load) where T : AlgoBase
        {
            long id = AlvofenDll.createBAlgo(JsonTools.Obj2Json(algo, false), (int)algo.AlgoType);
            algo.SetID(id);
            string saved = null;
            AlvofenDll.getBAlgoJson(id, (long algoId, string json) => { saved = json; });
            Assert.Contains("\"AlgoID\":" + id, saved);
            return load(saved);
        }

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
        public void MoveOrderSurvivesEngineSaveAndReload()
        {
            var algo = MoveOrder("algotest.save");
            var loaded = CreateSaveAndReload(algo, json => new UICAlgo(json));

            Assert.True(loaded.GetID() > 0);
            Assert.Equal(algo.GetID(), loaded.GetID());
            Assert.Equal(1700000000, loaded.CreateSec);
            Assert.Equal(JsonTools.Obj2Json(algo), JsonTools.Obj2Json(loaded));
        }

        [Fact]
        public void M82A1SurvivesEngineSaveAndReload()
        {
            var algo = M82A1("algotest.save");
            var loaded = CreateSaveAndReload(algo, json => new UIU1Algo(json));

            Assert.Equal(algo.GetID(), loaded.GetID());
            Assert.Equal(JsonTools.Obj2Json(algo), JsonTools.Obj2Json(loaded));
        }

        [Fact]
        public void M82A3SurvivesEngineSaveAndReload()
        {
            var algo = new UIMUA3Algo
            {
                AccId = "algotest.save", Code = "rb2605", IsBuy = false, Vol = 3, OrderPriceType = 2,
                OrderPriceValue = 1, OrderMaxVol = 1, OrderTimeout = 6, CreateSec = 1700000000, StopProfitPoint = 40,
                StopLossPoint = 25, MoveProfitPoint = 20, SaveProfitPoint = 6, MaxSaveDistance = 9,
                ProfitAddOpenPoint = 11, ProfitAddOpenLevel = 2, ProfitAddOpenVolRate = 0.5, LossAddOpenPoint = 13,
                LossAddOpenLevel = 3, LossAddOpenVolRate = 1.5, OpenCond = 1, OpenCondType = 2, OpenCondValue = 3100,
                OpenCondValueUnit = 1
            };
            var loaded = CreateSaveAndReload(algo, json => new UIMUA3Algo(json));

            Assert.Equal(algo.GetID(), loaded.GetID());
            Assert.Equal(JsonTools.Obj2Json(algo), JsonTools.Obj2Json(loaded));
        }

        [Fact]
        public void ShikarSurvivesEngineSaveAndReload()
        {
            // QDAlgoWnd sets no direction or exchange; the model reads neither back.
            var algo = new UIShikarAlgo
            {
                AccId = "algotest.save", Code = "rb2610", Vol = 4, IntervalSec = 30, Volatility = 0.25,
                OrderPriceType = 1, OrderPriceValue = 2, OrderMaxVol = 2, OrderTimeout = 3, CreateSec = 1700000000,
                StopProfitPoint = 12, StopLossPoint = 8, MoveProfitPoint = 6, SaveProfitPoint = 2, MaxSaveDistance = 4
            };
            var loaded = CreateSaveAndReload(algo, json => new UIShikarAlgo(json));

            Assert.Equal(algo.GetID(), loaded.GetID());
            Assert.Equal(JsonTools.Obj2Json(algo), JsonTools.Obj2Json(loaded));
        }

        [Fact]
        public void SpreadOrderWithItsLegsSurvivesEngineSaveAndReload()
        {
            var algo = new UIMAlgo
            {
                AccId = "algotest.save", OffsetFlag = 0, ExecCondGT = true, ExecPriceDiff = -45, OrderPriceType = 1,
                OrderPriceValue = 1, OrderTimeout = 5, ExecCondition = "价差 > -45", CreateSec = 1700000000
            };
            algo.Product1.Code = "rb2605"; algo.Product1.ExchId = 1; algo.Product1.IsBuy = true; algo.Product1.ExecVolume = 2;
            algo.Product2.Code = "rb2610"; algo.Product2.ExchId = 1; algo.Product2.IsBuy = false; algo.Product2.ExecVolume = 3;
            var loaded = CreateSaveAndReload(algo, json => new UIMAlgo(json));

            Assert.Equal(algo.GetID(), loaded.GetID());
            Assert.Equal(JsonTools.Obj2Json(algo), JsonTools.Obj2Json(loaded));
            loaded.InitUIData();
            Assert.Equal("rb2605 - rb2610", loaded.CodeInfo);
            Assert.Equal("买 / 卖", loaded.DirectInfo);
        }

        [Fact]
        public void EngineStatusReachesTheAlgoOfTheAccountList()
        {
            const string accId = "algotest.status";
            var algos = new AlgoCollection();
            Action<string, UIAlgoStatus> onPush = (id, data) => algos.UpdateStatus(data);
            SystemEvent.Current.algoStatuslistener.registry(accId, onPush);
            try
            {
                var algo = MoveOrder(accId);
                long id = AlvofenDll.createBAlgo(JsonTools.Obj2Json(algo), (int)algo.AlgoType);
                algo.SetID(id);
                algo.InitUIData();
                algos.add(algo);

                Assert.True(AlvofenDll.startBAlgo(id));

                Assert.Null(s_callbackError);
                Assert.Equal(1, algo.Status);
                Assert.Equal("运行中", algo.StatusInfo);
                Assert.Single(algo.ExecLogList);
            }
            finally
            {
                SystemEvent.Current.algoStatuslistener.remove(accId, onPush);
            }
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

            Assert.False(algo.UpdateStatus(Report(41, status)));
            Assert.Equal(0, algo.Status);
            Assert.Empty(algo.ExecLogList);

            Assert.True(algo.UpdateStatus(Report(42, status)));
            Assert.Equal(1, algo.Status);
            Assert.Equal("4@3550.5", algo.BuyInfo);
            Assert.Null(algo.SellInfo);
            Assert.Equal("移动执行价 3540 / 3560", algo.PriceInfo);
            Assert.Equal("成交数 4", algo.TradeInfo);
            Assert.Single(algo.ExecLogList);
        }

        [Fact]
        public void M82A1StatusIsRemappedAndGivesThePositionPrice()
        {
            var algo = M82A1("algotest.rule");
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
            Assert.Equal(2, algo.PositionVolume);
            Assert.Equal(3490, algo.PositionPrice, 6);
            Assert.Equal("3@3500", algo.BuyInfo);
            Assert.Equal("1@3520", algo.SellInfo);
            Assert.Equal("开仓数 2 / 3", algo.TradeInfo);
            Assert.Contains("[止盈]", algo.ExecLogList.Single().Message);
        }

        [Fact]
        public void AnAlgoMayBeDeletedOnlyWhenNothingOfItRuns()
        {
            var algo = M82A1("algotest.rule");
            algo.AlgoId = 78;
            var status = new AlvofenDll.TrendAlgoEXStatus { status = 4 };

            // UserAlgoTable's delete check on the status the model shows: paused, completed, stopped
            Assert.True(algo.UpdateStatus(Report(78, status)));
            Assert.False(Helper.IsEnableRemoveAlgoStatus(algo.Status));
            status.status = 2;
            algo.UpdateStatus(Report(78, status));
            Assert.True(Helper.IsEnableRemoveAlgoStatus(algo.Status));
            status.status = 3;
            algo.UpdateStatus(Report(78, status));
            Assert.True(Helper.IsEnableRemoveAlgoStatus(algo.Status));
        }

        [Fact]
        public void AccountAlgoListUpdatesTheStoredAlgoInPlace()
        {
            var algos = new AlgoCollection();
            var stored = MoveOrder("algotest.list", 7);
            stored.InitUIData();
            algos.add(stored);

            var edited = MoveOrder("algotest.list", 7);
            edited.Code = "rb2610";
            edited.Vol = 5;
            Assert.True(algos.update(edited));

            Assert.Same(stored, algos.find(7));
            Assert.Same(stored, algos.Items.Single());
            Assert.Equal(5, stored.Vol);
            Assert.Equal("rb2610", stored.CodeInfo);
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
            var manual = new AlvofenDll.OrderData { ordId = 1002, srcId = 0, code = "rb2605", isBuy = 1, price = 3100, status = 5 };
            var trade = new AlvofenDll.TradeData { id = "T1", ordId = 1001, srcId = 7, code = "rb2605", isBuy = 1, price = 3100, vol = 2 };

            algos.UpdateOrder(new UIOrderData("algotest.log", ref order, null));
            algos.UpdateOrder(new UIOrderData("algotest.log", ref manual, null));
            algos.UpdateTrade(new UITradeData(ref trade, false, null));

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
            unit.closeVol = 1;
            unit.closePrice = 3110;
            algos.UpdateUnit(new UIAlgoUnitStatus(ref unit));

            var units = algos.GetAlgoUnitManager(90);
            Assert.Same(row, units.Data.Single());
            Assert.Equal(1, row.CloseVol);
            Assert.Equal(10, row.VolumeSize);

            units.UpdateLastPrice(3120);
            // 2 lots still open, bought at 3100, last 3120, multiplier 10
            Assert.Equal(StringTools.DoubleToCash(400), row.OpenProfit);
        }

        [Fact]
        public void SavedTemplateIsListedAfterLoadingAndReadBackWithoutAnId()
        {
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
                Assert.False(templetes.Exists(AlgoType.ALGO_UA3, name));
                var loaded = new UIU1Algo(File.ReadAllText(file));
                Assert.Equal(0, loaded.GetID());
                Assert.Equal(JsonTools.Obj2Json(algo), JsonTools.Obj2Json(loaded));
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
