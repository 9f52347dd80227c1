/*
 * Keeps the client-side set of condition algos both in a dictionary keyed by algo ID for lookups
 * and in an observable list for the UI, and adding or removing an algo updates both together.
 * Algos are built from JSON objects by BuildConditionAlgo, which reads the parameter fields
 * through UpdateConditionAlgoParam; they then get Init called and are inserted at the head of the
 * list, so the newest shows first. Status data forwarded from the strategy server is applied to an
 * existing algo found by ID, and removal disposes the algo before dropping it. One shared instance
 * is exposed as Current.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static VellaTro.dll.AlvofenDll;
using System.Windows;
using System.Windows.Controls;
using VellaTro.cmpt;
using zaldenex.core;
using VellaTro;
using VellaTro.tdcore;


namespace zaldenex.ui_algo.condition
{
    /// <summary>
    /// 条件单算法管理
    /// </summary>
    public class ConditionAlgoManager
    {
        /// <summary>
        /// instId -> ConditionAlgo
        /// </summary>
        private Dictionary<long, ConditionAlgo> _condAlgoDict = new Dictionary<long, ConditionAlgo>();
        /// <summary>
        /// 条件单算法列表
        /// </summary>
        public ObservableCollection<ConditionAlgo> AlgoList = new ObservableCollection<ConditionAlgo>();

        /// <summary>
        /// (策略服务端)转发过来的策略实例状态数据
        /// </summary>
        /// <param name="statusData"></param>
        public bool UpdateStatus(ref DualTrackSTStatus statusData)
        {
            // Returns false and changes nothing when stId is not a known algo ID.
            ConditionAlgo conditionAlgo;
            if (_condAlgoDict.TryGetValue(statusData.stId, out conditionAlgo))
            {
                conditionAlgo.BuyVol = statusData.sumBuyVol;
                conditionAlgo.BuyAmount = statusData.sumBuyAmount;
                // Averages are derived here from the sums; a zero or negative volume yields 0.0 so
                // no division by zero happens, e.g. amount 5000 over volume 100 gives 50.
                conditionAlgo.BuyAvg = (statusData.sumBuyVol <= 0) ? 0.0 : (statusData.sumBuyAmount / statusData.sumBuyVol);
                conditionAlgo.SellVol = statusData.sumSellVol;
                conditionAlgo.SellAmount = statusData.sumSellAmount;
                conditionAlgo.SellAvg = (statusData.sumSellVol <= 0) ? 0.0 : (statusData.sumSellAmount / statusData.sumSellVol);
                conditionAlgo.Status = statusData.status;
                conditionAlgo.ProfitCount = statusData.profitCount;
                conditionAlgo.LoseCount = statusData.loseCount;

                return true;
            }

            return false;
        }

        /// <summary>
        /// 添加实例
        /// </summary>
        /// <param name="instJo"></param>
        public void AddInst(JObject instJo)
        {
            // Algos whose TradeAccount comes back null are skipped without being added or
            // initialised.
            ConditionAlgo conditionAlgo = BuildConditionAlgo(instJo);
            if (conditionAlgo.TradeAccount == null)
            {
                return;
            }
            
            // Unlike the parameter update, both keys are read unconditionally here, so each must
            // be present.
            conditionAlgo.UpdateTime = instJo["updateTime"].Value<int>();
            conditionAlgo.Status = instJo["status"].Value<int>();
            conditionAlgo.Init();
            // Dictionary.Add throws on a duplicate ID, and since it runs before Insert the list
            // stays unchanged in that case.
            _condAlgoDict.Add(conditionAlgo.ID, conditionAlgo);
            AlgoList.Insert(0, conditionAlgo);
        }

        // 创建条件单算法
        public bool OnCreate(string algoStr)
        {
            // Unlike AddInst, this neither skips algos without an account nor reads status;
            // JObject.Parse throws on malformed JSON, otherwise the result is always true unless
            // Add throws on a duplicate ID.
            JObject instJo = JObject.Parse(algoStr);
            ConditionAlgo conditionAlgo = BuildConditionAlgo(instJo);
            conditionAlgo.Init();
            _condAlgoDict.Add(conditionAlgo.ID, conditionAlgo);
            AlgoList.Insert(0, conditionAlgo);
            return true;
        }

        /// <summary>
        /// Reads sym, account, id, type and createTime plus the parameter fields; status is left to
        /// the caller.
        /// </summary>
        public ConditionAlgo BuildConditionAlgo(JObject instJo)
        {
            ConditionAlgo conditionAlgo = new ConditionAlgo();
            // 证券代码
            conditionAlgo.Code = instJo["sym"].ToString();

            UpdateConditionAlgoParam(conditionAlgo, instJo);

            // AddInst drops the algo later if this lookup leaves TradeAccount null.
            conditionAlgo.TradeAccount = SystemData.Current.findAccountData(instJo["account"].ToString());
            // This ID becomes the dictionary key here and the window key in GetWndID.
            conditionAlgo.ID = instJo["id"].Value<long>(); 
            conditionAlgo.STType = instJo["type"].Value<int>(); // 算法类型
            conditionAlgo.CreateTime = instJo["createTime"].Value<int>();

            return conditionAlgo;
        }

        /// <summary>
        /// (可修改)更新算法参数
        /// </summary>
        /// <param name="algo"></param>
        /// <param name="instJo"></param>
        public void UpdateConditionAlgoParam(ConditionAlgo algo, JObject instJo)
        {
            // 下单数量
            algo.Vol = instJo["vol"].Value<int>();
            // 方向：多/空
            algo.Direction = instJo["direct"].Value<int>();
            algo.UpperBoundPrice = instJo["upperTrackPrice"].Value<double>();
            algo.DownBoundPrice = instJo["downTracePrice"].Value<double>();
            algo.StopLoseDownPrice = instJo["downLosePrice"].Value<double>();
            algo.StopLoseUpPrice = instJo["upperLosePrice"].Value<double>();
            algo.StopProfitDownPoint = instJo["downProfitPoint"].Value<int>();
            algo.StopProfitUpPoint = instJo["upperProfitPoint"].Value<int>();
            algo.OpenPriceType = instJo["openPriceType"].Value<int>();
            algo.OpenBuyPrice = instJo["openBuyPrice"].Value<double>();
            algo.OpenSellPrice = instJo["openSellPrice"].Value<double>();
            algo.OpenAddTicks = instJo["openAddTicks"].Value<int>();
            algo.OpenTimeout = instJo["openTimeout"].Value<int>();
            // loop is an int flag where only 1 counts as true.
            algo.IsLoop = instJo["loop"].Value<int>() == 1;
            algo.MaxLoseTimes = instJo["maxLoseTimes"].Value<int>();

            // updateTime is the only optional key; every key read above must be present or its
            // read throws.
            if (instJo.ContainsKey("updateTime"))
            {
                // 更新服务端更新时间
                algo.UpdateTime = instJo["updateTime"].Value<int>();
            }
        }

        /// <summary>
        /// 删除条件单算法
        /// </summary>
        /// <param name="algo"></param>
        public void RemoveConditionAlgo(ConditionAlgo algo)
        {
            // Dispose runs first, then the algo is removed from the dictionary by ID and from the
            // list by reference.
            algo.Dispose();
            _condAlgoDict.Remove(algo.ID);
            AlgoList.Remove(algo);
        }

        /// <summary>
        /// 查找指定ID的条件单算法
        /// </summary>
        /// <param name="stId"></param>
        /// <returns></returns>
        public ConditionAlgo FindConditionAlgo(long stId)
        {
            ConditionAlgo algo;
            // An unknown stId yields null instead of throwing.
            if (!_condAlgoDict.TryGetValue(stId, out algo))
            {
                return null;
            }

            return algo;
        }

        /// <summary>
        /// 全局
        /// </summary>
        public static ConditionAlgoManager Current = new ConditionAlgoManager();
    }
}
