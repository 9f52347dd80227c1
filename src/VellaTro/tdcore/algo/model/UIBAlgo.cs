/*
 * Split order (拆分下单, ALGO_ORDER): sends Vol in orders of at most OrderMaxVol while the price is
 * inside the execution range and cancels outside the stop range; status from AlgoOrderStatus.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using VellaTro.dll;
using VellaTro.utility;

namespace VellaTro.tdcore.algo.model
{
    /// <summary>
    /// Only JsonProperty members are saved. TradeVolume and OrderVolume are not, so they start at 0
    /// after a reload until a report arrives.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class UIBAlgo : AlgoBase
    {
        public UIBAlgo() : base(AlgoType.ALGO_ORDER)
        {
        }

        /// <summary>
        /// Reads a saved algo back (the engine's JSON of getBAlgoJson). AlgoID, CreateTime,
        /// UpdateTime and the two condition texts may be absent.
        /// </summary>
        public UIBAlgo(string algoJson) : base(AlgoType.ALGO_ORDER)
        {
            // AlgoID, CreateTime and UpdateTime default to 0, and the two condition texts default
            // to "". The remaining keys are read without a guard.
            var json = JObject.Parse(algoJson);
            AlgoId = json.ContainsKey("AlgoID") ? (long)json["AlgoID"] : 0;
            AccId = json["AccId"].ToString();
            ExchId = (int)json["ExchId"];
            Code = json["Code"].ToString();
            IsBuy = (bool)json["IsBuy"];
            OffsetFlag = (int)json["OffsetFlag"];
            Vol = (int)json["Vol"];
            ExecPriceFrom = Helper.toDouble(json["ExecPriceFrom"].ToString());
            ExecPriceTo = Helper.toDouble(json["ExecPriceTo"].ToString());
            StopPriceFrom = Helper.toDouble(json["StopPriceFrom"].ToString());
            StopPriceTo = Helper.toDouble(json["StopPriceTo"].ToString());
            OrderPriceType = (int)json["OrderPriceType"];
            OrderPriceValue = Helper.toDouble(json["OrderPriceValue"].ToString());
            OrderMaxVol = (int)json["OrderMaxVol"];
            OrderTimeout = Helper.toInt(json["OrderTimeout"].ToString());
            // Defaulting to "" means PriceInfo, which InitUIData copies from ExecCondition, is a
            // string rather than null when the key is absent.
            ExecCondition = json.ContainsKey("ExecCondition") ? json["ExecCondition"].ToString() : "";
            CancelCondition = json.ContainsKey("CancelCondition") ? json["CancelCondition"].ToString() : "";
            CreateSec = json.ContainsKey("CreateTime") ? Helper.toInt(json["CreateTime"].ToString()) : 0;
            UpdateSec = json.ContainsKey("UpdateTime") ? Helper.toInt(json["UpdateTime"].ToString()) : 0;
        }

        public override void InitUIData()
        {
            // OffsetFlag is passed as stored, so for example 2 shows the close-today name.
            SetSingleInfo(Code, IsBuy, OffsetFlag);
            // The execution condition text serves as the price line. Status reports leave
            // PriceInfo as it is.
            PriceInfo = ExecCondition;
        }

        public override AlgoBase CloneAlgo()
        {
            // The fresh instance has id 0, status 0, zero volumes and an empty log; Copy fills in
            // the parameters.
            UIBAlgo dst = new UIBAlgo();
            Copy(dst);
            return dst;
        }

        /// <summary>
        /// Parameters only; the id stays the target's and CreateSec is stamped now.
        /// </summary>
        public override void Copy(AlgoBase dst)
        {
            // Throws InvalidCastException for another algo class. The TradeVolume and OrderVolume
            // counters of dst are not copied.
            UIBAlgo udst = (UIBAlgo)dst;
            udst.AccId = AccId;
            udst.ExchId = ExchId;
            udst.Code = Code;
            udst.IsBuy = IsBuy;
            udst.OffsetFlag = OffsetFlag;
            udst.Vol = Vol;
            udst.ExecPriceFrom = ExecPriceFrom;
            udst.ExecPriceTo = ExecPriceTo;
            udst.StopPriceFrom = StopPriceFrom;
            udst.StopPriceTo = StopPriceTo;
            udst.OrderPriceType = OrderPriceType;
            udst.OrderPriceValue = OrderPriceValue;
            udst.OrderMaxVol = OrderMaxVol;
            udst.OrderTimeout = OrderTimeout;
            udst.ExecCondition = ExecCondition;
            udst.CancelCondition = CancelCondition;
            udst.CreateSec = Helper.getCurrentSec();
        }

        public override bool UpdateStatus(UIAlgoStatus algoStatus)
        {
            // A null or foreign-id report changes nothing and returns false.
            if (!base.UpdateStatus(algoStatus))
            {
                return false;
            }
            // The unboxing cast needs an AlgoOrderStatus; any other struct type throws.
            AlvofenDll.AlgoOrderStatus status = algoStatus.GetInfoObject<AlvofenDll.AlgoOrderStatus>();
            UpdateSec = status.updateSec;
            // Set before the log line because that line prints the status text. Engine status 3
            // maps to 6, 4 maps to 8, and any unknown code maps to 1.
            Status = ToDisplayStatus(status.status);
            // Stored before TradeInfo and the log line, because both read these properties rather
            // than the struct.
            TradeVolume = status.tradeVolume;
            OrderVolume = status.orderVolume;
            if (IsBuy)
            {
                BuyInfo = GetPQString(status.tradeAvg, status.tradeVolume);
            }
            else
            {
                SellInfo = GetPQString(status.tradeAvg, status.tradeVolume);
            }
            // For example, 4 traded of Vol 10 reads "成交数 4 / 10".
            TradeInfo = String.Format("成交数 {0} / {1}", TradeVolume, Vol);
            // One entry per accepted report, timed by the engine's updateSec. The third number is
            // the target Vol, for example "成交数 4 / 委托数 6 / 执行数 10".
            _execLogList.Add(new AlgoExecLog
            {
                UpdateTime = Helper.timestampToString(UpdateSec),
                Message = String.Format("[{0}] 成交数 {1} / 委托数 {2} / 执行数 {3}",
                    Helper.getAlgoStatusString(Status), TradeVolume, OrderVolume, Vol)
            });
            return true;
        }

        /// <summary>
        /// Setting this writes the base _algoId with no StrategyID notification, unlike SetID.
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
        /// <summary>
        /// ZFOffsetFlag: 0 开仓, 1 平仓, 2 平今.
        /// </summary>
        [JsonProperty]
        public int OffsetFlag { get; set; }
        [JsonProperty]
        public int Vol { get; set; }
        [JsonProperty]
        public double ExecPriceFrom { get; set; }
        [JsonProperty]
        public double ExecPriceTo { get; set; }
        [JsonProperty]
        public double StopPriceFrom { get; set; }
        [JsonProperty]
        public double StopPriceTo { get; set; }
        /// <summary>
        /// 0 指定价, 1 对手价加点, 2 市价.
        /// </summary>
        [JsonProperty]
        public int OrderPriceType { get; set; }
        [JsonProperty]
        public double OrderPriceValue { get; set; }
        [JsonProperty]
        public int OrderMaxVol { get; set; }
        [JsonProperty]
        public int OrderTimeout { get; set; }
        [JsonProperty]
        public string ExecCondition { get; set; }
        [JsonProperty]
        public string CancelCondition { get; set; }

        /// <summary>
        /// From status reports only, not serialized.
        /// </summary>
        public int TradeVolume { get; set; }
        /// <summary>
        /// Ordered volume from the last report. Like TradeVolume it raises no change notification,
        /// so views see it only through the run log line.
        /// </summary>
        public int OrderVolume { get; set; }
    }
}
