// StrategyManager.cs - 共享策略管理器

using System.Collections.Generic;
using System.Collections.ObjectModel;
using VellaTro.dll;
using VellaTro.tdcore;
using VellaTro.utility;
using zaldenex.ui_algo.condition;
using zaldenex.ui_algo.simple;
using System.Windows.Controls;
using System.Windows;
using zaldenex.ui_algo.grid_a;
using VellaTro.gdsyn;
using Newtonsoft.Json.Linq;

namespace zaldenex.ui_algo
{
    public class StrategyManager
    {
        /// <summary>
        /// Shared instance used by other code; constructing it does nothing, so no native work
        /// starts until Load is called.
        /// </summary>
        public static StrategyManager Current = new StrategyManager();

        /// <summary>
        /// Keyed by order id, it records every order first seen while still incomplete. Entries are
        /// never removed here, so a later completion update for the same id is recognised.
        /// </summary>
        private Dictionary<long, UIOrderData> _orderDict = new Dictionary<long, UIOrderData>();

        /// <summary>
        /// Orders still running, newest first, as an observable collection for UI binding. Only
        /// OnOrder adds or removes items.
        /// </summary>
        public ObservableCollection<UIOrderData> _runningOrderList = new ObservableCollection<UIOrderData>();
        public ObservableCollection<UIOrderData> RunningOrderList
        {
            get { return _runningOrderList; }
        }

        /// <summary>
        /// Holding the delegate in a field keeps it reachable by the garbage collector for as long
        /// as this manager lives. The same object is handed to native code by regUpdateSTCallBack
        /// in Load.
        /// </summary>
        private AlvofenDll.UpdateSTCallBack _updateSTCallBack = new AlvofenDll.UpdateSTCallBack(asyncUpdateSTCallBack);

        public StrategyManager()
        {
        }

        /// <summary>
        /// The ref struct is copied to a local because a ref parameter cannot be captured by a
        /// lambda. The copy is then routed on the main thread by stType: dual-track single and
        /// combined types go to ConditionAlgoManager, the condition-algo type goes to
        /// CondInstManager, and any other type is dropped.
        /// </summary>
        public static void asyncUpdateSTCallBack(ref AlvofenDll.DualTrackSTStatus ntf)
        {
            var statusData = ntf;
            Helper.ExecInMain(() =>
            {
                if (statusData.stType == (int)StrategyType.DUALTRACK_SINGLE_TYPE || statusData.stType == (int)StrategyType.DUALTRACK_COMB_TYPE)
                {
                    ConditionAlgoManager.Current.UpdateStatus(ref statusData);
                }
                else if (statusData.stType == (int)StrategyType.COND_ALGO_TYPE)
                {
                    CondInstManager.Current.UpdateStatus(ref statusData);
                }
            });
        }

        public void Load()
        {
            // Inside the background task the steps keep their order: the native system is started,
            // then the status callback is registered, then each saved strategy is loaded, and grid
            // instances are loaded last.
            Helper.ExecTask(() =>
            {
                AlvofenDll.startSTSystem();
                AlvofenDll.regUpdateSTNtf(_updateSTCallBack);

                AlvofenDll.loadSTList(
                    (algoStr) =>
                    {
                        // Each loaded strategy arrives as a JSON string, and its integer "type"
                        // field picks the manager that takes it, using the same split as the
                        // status callback.
                        JObject st = JObject.Parse(algoStr);
                        int type = st["type"].Value<int>();
                        if ( type == (int)StrategyType.DUALTRACK_SINGLE_TYPE || type == (int)StrategyType.DUALTRACK_COMB_TYPE)
                        {
                            ConditionAlgoManager.Current.AddInst(st);
                        }
                        else if (type == (int)StrategyType.COND_ALGO_TYPE)
                        {
                            CondInstManager.Current.AddInst(st);
                        }
                    });

                GridInstAManager.Current.Load();
            });

            // 监听成交
            foreach (var acc in SystemData.Current.getAccountList())
            {
                acc.OnStrategyOrder += OnOrder;
                acc.OnStrategyTrade += OnTrade;
            }
        }

        public void Stop()
        {
            AlvofenDll.stopSTSystem();
        }

        /// <summary>
        /// A known id is only checked for completion, which removes its first list entry with a
        /// matching id. An unknown id is added to the dictionary and at index 0 of the list only
        /// while incomplete, so an order first seen already completed is ignored.
        /// </summary>
        public void OnOrder(UIOrderData order)
        {
            if (_orderDict.ContainsKey(order.id))
            {
                if (order.isCompleted())
                {
                    for (int i = 0; i < _runningOrderList.Count; ++i)
                    {
                        if (_runningOrderList[i].id == order.id)
                        {
                            _runningOrderList.RemoveAt(i);
                            break;
                        }
                    }
                }
            }
            else
            {
                if (!order.isCompleted())
                {
                    _orderDict.Add(order.id, order);
                    _runningOrderList.Insert(0, order);
                }
            }
        }

        /// <summary>
        /// The trade's srcId is looked up first among condition algos, then among grid instances.
        /// The first match sends the report from a background task, and a trade matching neither is
        /// ignored.
        /// </summary>
        public void OnTrade(UITradeData trade)
        {
            ConditionAlgo instA = ConditionAlgoManager.Current.FindConditionAlgo(trade.srcId);
            if (instA != null)
            {
                Helper.ExecTask(() =>
                {
                    // Turnover is volumeMultiple × price × vol; for example, a multiplier of 10,
                    // price 3500 and vol 2 give 70000.
                    var turnover = instA.Instrument.volumeMultiple * trade.price * trade.vol;
                    LGDClient.Current.SendAlgoTradeReport(instA.STType, instA.ID, trade.id, trade.DataUpdateTime, trade.offset, trade.isBuy == 1, trade.code, trade.price, trade.vol, turnover);
                });
                return;
            }

            GridInstA gridA = GridInstAManager.Current.Find(trade.srcId);
            if (gridA != null)
            {
                Helper.ExecTask(() =>
                {
                    var turnover = gridA.Instrument.volumeMultiple * trade.price * trade.vol;
                    LGDClient.Current.SendAlgoTradeReport(gridA.InstType, gridA.InstID, trade.id, trade.DataUpdateTime, trade.offset, trade.isBuy == 1, trade.code, trade.price, trade.vol, turnover);
                });
                return;
            }
        }
    }
}
