/*
 * Keeps the process-wide list of conditional algos, built from JSON objects and held both in an
 * observable list and in a dictionary keyed by id. AddInst and OnCreate parse, initialise and
 * register an algo. UpdateStatus copies fill totals from native status records onto the matching
 * algo, and RemoveConditionAlgo disposes and unregisters it.
 */
using VellaTro.dll;
using VellaTro.tdcore;
using VellaTro.utility;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace zaldenex.ui_algo.simple
{
    public class CondInstManager
    {
        public static CondInstManager Current = new CondInstManager();


        #region 天地缺口套利策略
        /// <summary>
        /// New algos are inserted at index 0, so the list runs newest first.
        /// </summary>
        public ObservableCollection<CondInst> AlgoList = new ObservableCollection<CondInst>();
        private Dictionary<long, CondInst> _condAlgoDict = new Dictionary<long, CondInst>();
        /// <summary>
        /// Returns false when no registered algo has the record's stId. Averages are guarded
        /// against zero volume; a buy volume of 4 with amount 400 gives BuyAvg 100, and a volume of
        /// 0 gives 0.0.
        /// </summary>
        public bool UpdateStatus(ref AlvofenDll.DualTrackSTStatus statusData)
        {
            CondInst algoObject;
            if (_condAlgoDict.TryGetValue(statusData.stId, out algoObject))
            {
                algoObject.BuyVol = statusData.sumBuyVol;
                algoObject.BuyAmount = statusData.sumBuyAmount;
                algoObject.BuyAvg = statusData.sumBuyVol > 0 ? (statusData.sumBuyAmount / statusData.sumBuyVol) : 0.0;
                algoObject.SellVol = statusData.sumSellVol;
                algoObject.SellAmount = statusData.sumSellAmount;
                algoObject.SellAvg = statusData.sumSellVol > 0 ? (statusData.sumSellAmount / statusData.sumSellVol) : 0.0;
                algoObject.Status = statusData.status;
                return true;
            }
            return false;
        }
        public void AddInst(JObject instJo)
        {
            CondInst condAlgo = BuildConditionAlgo(instJo);
            // Algos whose trade account cannot be found are dropped without being initialised or
            // registered.
            if (condAlgo.TradeAccount == null)
            {
                return;
            }
            condAlgo.UpdateTime = instJo["updateTime"].Value<int>();
            condAlgo.Status = instJo["status"].Value<int>();
            condAlgo.Init();
            // Dictionary.Add throws on an id that is already registered, which stops it before the
            // list insert.
            this._condAlgoDict.Add(condAlgo.InstID, condAlgo);
            this.AlgoList.Insert(0, condAlgo);
        }

        /// <summary>
        /// Unlike AddInst, does not check the trade account or read status and update time from the
        /// JSON.
        /// </summary>
        public bool OnCreate(string algoStr)
        {
            JObject instJo = JObject.Parse(algoStr);
            CondInst condAlgo = BuildConditionAlgo(instJo);
            condAlgo.Init();
            this._condAlgoDict.Add(condAlgo.InstID, condAlgo);
            this.AlgoList.Insert(0, condAlgo);
            return true;
        }

        /// <summary>
        /// Code is set first so the instrument is resolved before anything reads it.
        /// </summary>
        public CondInst BuildConditionAlgo(JObject instJo)
        {
            CondInst discreteAlgo = new CondInst();

            discreteAlgo.Code = instJo["symbol"].ToString();
            discreteAlgo.IsBuy = instJo["isBuy"].Value<int>() == 1;
            discreteAlgo.OpenCond = instJo["openCond"].Value<int>();
            this.UpdateConditionAlgoParam(discreteAlgo, instJo);
            discreteAlgo.TradeAccount = SystemData.Current.findAccountData(instJo["tradeAccountId"].ToString());
            discreteAlgo.InstID = instJo["id"].Value<long>();
            discreteAlgo.InstType = instJo["type"].Value<int>();
            discreteAlgo.CreateTime = instJo["createTime"].Value<int>();

            return discreteAlgo;
        }

        /// <summary>
        /// Only these parameters are changed here; IsBuy and OpenCond are set only when the algo is
        /// built.
        /// </summary>
        public void UpdateConditionAlgoParam(CondInst algo, JObject instJo)
        {
            algo.VolUnit = instJo["volUnit"].Value<int>();
            algo.GroupCount = instJo["volGroup"].Value<int>();
            algo.OpenThreshold = instJo["openThreshold"].Value<double>();
            algo.OpenThresholdWidth = instJo["openThresholdWidth"].Value<int>();
            algo.OpenPriceType = instJo["openPriceType"].Value<int>();
            // The meaning of openPriceValue depends on OpenPriceType: 0 stores it as a price, and
            // any other type truncates it to whole ticks, so 2.7 becomes 2.
            if (algo.OpenPriceType == 0)
            {
                algo.OpenPriceValue = instJo["openPriceValue"].Value<double>();
            }
            else
            {
                algo.OpenAddTicks = (int)(instJo["openPriceValue"].Value<double>());
            }
            // These four keys go through JsonTools.Get, with the property's current value passed
            // as the default argument.
            algo.SubmitTimeout = JsonTools.Get<int>(instJo, "submitTimeout", algo.SubmitTimeout);
            algo.StopProfitValue = JsonTools.Get<double>(instJo, "stopProfitValue", algo.StopProfitValue);
            algo.StopLoseValue = JsonTools.Get<double>(instJo, "stopLoseValue", algo.StopLoseValue);
            algo.UpdateTime = JsonTools.Get<int>(instJo, "updateTime", algo.UpdateTime);
        }

        public void RemoveConditionAlgo(CondInst algo)
        {
            // The algo is disposed first so its market callbacks are released before it leaves
            // both collections.
            algo.Dispose();
            this._condAlgoDict.Remove(algo.InstID);
            this.AlgoList.Remove(algo);
        }

        /// <summary>
        /// Returns null when the id is not registered.
        /// </summary>
        public CondInst FindConditionAlgo(long stId)
        {
            CondInst algoObject;
            if (!_condAlgoDict.TryGetValue(stId, out algoObject))
            {
                return null;
            }
            return algoObject;
        }
        #endregion
    }
}
