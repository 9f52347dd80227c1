/*
 * Timed close (定时平仓, ALGO_FLEX) that the auto-close risk rule creates: closes Vol of one
 * position with the given price type, retrying up to RetryTimes; status from FlexOrderStatus.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using VellaTro.dll;
using VellaTro.utility;

namespace VellaTro.tdcore.algo.model
{
    /// <summary>
    /// Only JsonProperty members are saved, so the traded volume exists only in the display texts
    /// and run log. A reloaded algo shows no trades until the next report.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class FlexOrderAlgoData : AlgoBase
    {
        public FlexOrderAlgoData() : base(AlgoType.ALGO_FLEX)
        {
        }

        /// <summary>
        /// Reads a saved algo back; AlgoID, CreateTime and UpdateTime may be absent.
        /// </summary>
        public FlexOrderAlgoData(string algoJson) : base(AlgoType.ALGO_FLEX)
        {
            var json = JObject.Parse(algoJson);
            // AlgoID, CreateTime and UpdateTime fall back to 0, and every other key is read
            // unguarded. No ExchId is stored for this algo kind.
            AlgoId = json.ContainsKey("AlgoID") ? (long)json["AlgoID"] : 0;
            AccId = json["AccId"].ToString();
            Code = json["Code"].ToString();
            IsBuy = (bool)json["IsBuy"];
            OffsetFlag = (int)json["OffsetFlag"];
            Vol = (int)json["Vol"];
            OrderPriceType = (int)json["OrderPriceType"];
            // OrderPriceValue and OrderTimeout are read through their text and Helper, while the
            // other ints are cast from the token.
            OrderPriceValue = Helper.toDouble(json["OrderPriceValue"].ToString());
            OrderMaxVol = (int)json["OrderMaxVol"];
            OrderTimeout = Helper.toInt(json["OrderTimeout"].ToString());
            RetryTimes = (int)json["RetryTimes"];
            CreateSec = json.ContainsKey("CreateTime") ? Helper.toInt(json["CreateTime"].ToString()) : 0;
            UpdateSec = json.ContainsKey("UpdateTime") ? Helper.toInt(json["UpdateTime"].ToString()) : 0;
        }

        public override void InitUIData()
        {
            // The stored OffsetFlag is shown here, unlike the trend algo's fixed 0, so a close or
            // close-today flag appears as such.
            SetSingleInfo(Code, IsBuy, OffsetFlag);
        }

        public override AlgoBase CloneAlgo()
        {
            // The new instance has id 0, status 0 and an empty log; the parameters come from Copy.
            FlexOrderAlgoData dst = new FlexOrderAlgoData();
            Copy(dst);
            return dst;
        }

        public override void Copy(AlgoBase dst)
        {
            // dst must be a FlexOrderAlgoData or the cast throws. The id, status and log of dst
            // stay as they are, and CreateSec below is stamped with the current time.
            FlexOrderAlgoData udst = (FlexOrderAlgoData)dst;
            udst.AccId = AccId;
            udst.Code = Code;
            udst.IsBuy = IsBuy;
            udst.OffsetFlag = OffsetFlag;
            udst.Vol = Vol;
            udst.OrderPriceType = OrderPriceType;
            udst.OrderPriceValue = OrderPriceValue;
            udst.OrderMaxVol = OrderMaxVol;
            udst.OrderTimeout = OrderTimeout;
            udst.RetryTimes = RetryTimes;
            udst.CreateSec = Helper.getCurrentSec();
        }

        public override bool UpdateStatus(UIAlgoStatus algoStatus)
        {
            // A report that is null or carries another algo id is ignored and returns false.
            if (!base.UpdateStatus(algoStatus))
            {
                return false;
            }
            // The report must box a FlexOrderStatus, or the unboxing cast throws.
            AlvofenDll.FlexOrderStatus status = algoStatus.GetInfoObject<AlvofenDll.FlexOrderStatus>();
            UpdateSec = status.updateSec;
            Status = ToDisplayStatus(status.status);
            // Only the algo's own side is written, so the other side's text stays unset.
            if (IsBuy)
            {
                BuyInfo = GetPQString(status.tradeAvg, status.tradeVolume);
            }
            else
            {
                SellInfo = GetPQString(status.tradeAvg, status.tradeVolume);
            }
            // Shows traded volume against the target; for example, 3 traded of Vol 5 gives "成交数 3
            // / 5".
            TradeInfo = String.Format("成交数 {0} / {1}", status.tradeVolume, Vol);
            // Appends one line per accepted report, timed by the report's updateSec. It comes
            // after Status is set, so the status text it prints is current.
            _execLogList.Add(new AlgoExecLog
            {
                UpdateTime = Helper.timestampToString(UpdateSec),
                Message = String.Format("[{0}] 成交数 {1} / {2}", Helper.getAlgoStatusString(Status), status.tradeVolume, Vol)
            });
            return true;
        }

        [JsonProperty]
        public long AlgoId
        {
            get { return _algoId; }
            set { _algoId = value; }
        }
        [JsonProperty]
        public string AccId { get; set; }
        [JsonProperty]
        public string Code { get; set; }
        [JsonProperty]
        public bool IsBuy { get; set; }
        [JsonProperty]
        public int OffsetFlag { get; set; }
        [JsonProperty]
        public int Vol { get; set; }
        [JsonProperty]
        public int OrderPriceType { get; set; }
        [JsonProperty]
        public double OrderPriceValue { get; set; }
        [JsonProperty]
        public int OrderMaxVol { get; set; }
        [JsonProperty]
        public int OrderTimeout { get; set; }
        /// <summary>
        /// Stored and copied along with the other parameters; nothing in this class reads it.
        /// </summary>
        [JsonProperty]
        public int RetryTimes { get; set; }
    }
}
