/*
 * Trend order (趋势下单, ALGO_TREND): opens Vol inside the open price range, then stops at a
 * profit/loss in points or trails the profit (move/save points); status from TrendAlgoStatus.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using VellaTro.dll;
using VellaTro.utility;

namespace VellaTro.tdcore
{
    /// <summary>
    /// Only JsonProperty members are saved: the trend parameters below plus the base's Status,
    /// CreateTime and UpdateTime. The display texts and the run log are not written.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class UITraceAlgo : AlgoBase
    {
        /// <summary>
        /// CloneAlgo and new algos use this constructor. Every parameter keeps its default, so the
        /// id is 0 until it is set.
        /// </summary>
        public UITraceAlgo() : base(AlgoType.ALGO_TREND)
        {
        }

        /// <summary>
        /// Reads a saved algo back; AlgoID, CreateTime and UpdateTime may be absent.
        /// </summary>
        public UITraceAlgo(string algoJson) : base(AlgoType.ALGO_TREND)
        {
            var json = JObject.Parse(algoJson);
            // AlgoID falls back to 0 when absent. The keys read without a ContainsKey guard are
            // expected in the saved JSON.
            AlgoId = json.ContainsKey("AlgoID") ? (long)json["AlgoID"] : 0;
            AccId = json["AccId"].ToString();
            ExchId = (int)json["ExchId"];
            Code = json["Code"].ToString();
            IsBuy = (bool)json["IsBuy"];
            Vol = (int)json["Vol"];
            OpenPriceFrom = Helper.toDouble(json["OpenPriceFrom"].ToString());
            OpenPriceTo = Helper.toDouble(json["OpenPriceTo"].ToString());
            StopProfitPoint = Helper.toInt(json["StopProfitPoint"].ToString());
            StopLossPoint = Helper.toInt(json["StopLossPoint"].ToString());
            MoveProfitPoint = Helper.toInt(json["MoveProfitPoint"].ToString());
            SaveProfitPoint = Helper.toInt(json["SaveProfitPoint"].ToString());
            MaxSaveDistance = Helper.toInt(json["MaxSaveDistance"].ToString());
            OrderPriceType = (int)json["OrderPriceType"];
            OrderPriceValue = Helper.toDouble(json["OrderPriceValue"].ToString());
            OrderMaxVol = (int)json["OrderMaxVol"];
            OrderTimeout = Helper.toInt(json["OrderTimeout"].ToString());
            // Status is not read back here, so a reloaded algo shows status 0 until its first
            // report.
            CreateSec = json.ContainsKey("CreateTime") ? Helper.toInt(json["CreateTime"].ToString()) : 0;
            UpdateSec = json.ContainsKey("UpdateTime") ? Helper.toInt(json["UpdateTime"].ToString()) : 0;
        }

        public override void InitUIData()
        {
            // The offset is always passed as 0, so OffsetInfo shows the open flag
            // (ZFOffsetFlag.ZF_OFS_OPEN) for every trend algo.
            SetSingleInfo(Code, IsBuy, 0);
            // If either bound is 0 the range counts as unset and the text is empty. For example,
            // bounds 3500 and 3520 give "3500 < 开仓价 < 3520". The first accepted status report
            // replaces this text.
            PriceInfo = (OpenPriceFrom == 0 || OpenPriceTo == 0) ? "" :
                String.Format("{0} < 开仓价 < {1}", OpenPriceFrom, OpenPriceTo);
        }

        public override AlgoBase CloneAlgo()
        {
            // The fresh instance has id 0, status 0 and an empty run log. Only the parameters
            // arrive through Copy.
            UITraceAlgo dst = new UITraceAlgo();
            Copy(dst);
            return dst;
        }

        /// <summary>
        /// Parameters only; the id stays the target's and CreateSec is stamped now.
        /// </summary>
        public override void Copy(AlgoBase dst)
        {
            // Throws InvalidCastException when dst is another algo class.
            UITraceAlgo udst = (UITraceAlgo)dst;
            udst.AccId = AccId;
            udst.ExchId = ExchId;
            udst.Code = Code;
            udst.IsBuy = IsBuy;
            udst.Vol = Vol;
            udst.OpenPriceFrom = OpenPriceFrom;
            udst.OpenPriceTo = OpenPriceTo;
            udst.StopProfitPoint = StopProfitPoint;
            udst.StopLossPoint = StopLossPoint;
            udst.MoveProfitPoint = MoveProfitPoint;
            udst.SaveProfitPoint = SaveProfitPoint;
            udst.MaxSaveDistance = MaxSaveDistance;
            udst.OrderPriceType = OrderPriceType;
            udst.OrderPriceValue = OrderPriceValue;
            udst.OrderMaxVol = OrderMaxVol;
            udst.OrderTimeout = OrderTimeout;
            // The UpdateSec, Status, display texts and run log of dst are left untouched.
            udst.CreateSec = Helper.getCurrentSec();
        }

        public override bool UpdateStatus(UIAlgoStatus algoStatus)
        {
            // A null report, or one for another algo id, leaves every field unchanged and returns
            // false.
            if (!base.UpdateStatus(algoStatus))
            {
                return false;
            }
            // The boxed struct must be a TrendAlgoStatus; any other type makes the unboxing cast
            // throw.
            AlvofenDll.TrendAlgoStatus status = algoStatus.GetInfoObject<AlvofenDll.TrendAlgoStatus>();
            UpdateSec = status.updateSec;
            // Status is set before the log entry below because that entry prints its text. For
            // example, engine status 2 maps to 7 and shows as completed.
            Status = ToDisplayStatus(status.status);
            BuyInfo = GetPQString(status.buyAvg, status.buySumVol);
            SellInfo = GetPQString(status.sellAvg, status.sellSumVol);
            // Replaces the configured range text from InitUIData with the open price the engine
            // reports.
            PriceInfo = "开仓价 " + status.openPrice;
            TradeInfo = String.Format("卖量/买量 {0}/{1}", status.sellSumVol, status.buySumVol);
            // Every accepted report appends one line. The line is stamped with the report's
            // updateSec, not the local clock that UpdateOrder and UpdateTrade use.
            _execLogList.Add(new AlgoExecLog
            {
                UpdateTime = Helper.timestampToString(UpdateSec),
                Message = String.Format("[{0}] 开仓价 {1}, 卖量/买量 {2}/{3}", Helper.getAlgoStatusString(Status),
                    status.openPrice, status.sellSumVol, status.buySumVol)
            });
            return true;
        }

        /// <summary>
        /// The setter writes the base _algoId directly, without the StrategyID notification that
        /// SetID sends.
        /// </summary>
        [JsonProperty]
        public long AlgoId
        {
            get { return _algoId; }
            set { _algoId = value; }
        }
        [JsonProperty]
        public string AccId { get; set; }
        [JsonProperty]
        public int ExchId { get; set; }
        [JsonProperty]
        public string Code { get; set; }
        [JsonProperty]
        public bool IsBuy { get; set; }
        [JsonProperty]
        public int Vol { get; set; }
        [JsonProperty]
        public double OpenPriceFrom { get; set; }
        [JsonProperty]
        public double OpenPriceTo { get; set; }
        [JsonProperty]
        public int StopProfitPoint { get; set; }
        [JsonProperty]
        public int StopLossPoint { get; set; }
        [JsonProperty]
        public int MoveProfitPoint { get; set; }
        [JsonProperty]
        public int SaveProfitPoint { get; set; }
        [JsonProperty]
        public int MaxSaveDistance { get; set; }
        /// <summary>
        /// 0 对价, 1 挂单价, 2 最新价.
        /// </summary>
        [JsonProperty]
        public int OrderPriceType { get; set; }
        [JsonProperty]
        public double OrderPriceValue { get; set; }
        [JsonProperty]
        public int OrderMaxVol { get; set; }
        [JsonProperty]
        public int OrderTimeout { get; set; }
    }
}
