/*
 * Two-leg spread order (套利下单, ALGO_DLEG): when the price difference leg1 - leg2 crosses
 * ExecPriceDiff both legs are sent with their own direction and volume; status from AlgoDLegStatus.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using VellaTro.dll;
using VellaTro.utility;

namespace VellaTro.tdcore.algo.model
{
    /// <summary>
    /// One leg of a spread order.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class UIMAlgoLeg
    {
        [JsonProperty]
        public string Code { get; set; }
        [JsonProperty]
        public int ExchId { get; set; }
        [JsonProperty]
        public bool IsBuy { get; set; }
        [JsonProperty]
        public int ExecVolume { get; set; }

        /// <summary>
        /// Copies every serialized field of the leg into dst. dst keeps its own leg object, so the
        /// source and the copy never share a leg that a later edit could change in both.
        /// </summary>
        public void CopyTo(UIMAlgoLeg dst)
        {
            dst.Code = Code;
            dst.ExchId = ExchId;
            dst.IsBuy = IsBuy;
            dst.ExecVolume = ExecVolume;
        }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class UIMAlgo : AlgoBase
    {
        /// <summary>
        /// Both legs start as empty objects. Copy can then write into the legs of a freshly built
        /// instance through CopyTo, without creating them itself.
        /// </summary>
        public UIMAlgo() : base(AlgoType.ALGO_DLEG)
        {
            Product1 = new UIMAlgoLeg();
            Product2 = new UIMAlgoLeg();
        }

        /// <summary>
        /// Reads a saved algo back; AlgoID, CreateTime, UpdateTime and ExecCondition may be absent.
        /// </summary>
        public UIMAlgo(string algoJson) : this()
        {
            var json = JObject.Parse(algoJson);
            // A missing AlgoID gives 0. Every other key read without ContainsKey must be present:
            // the indexer returns null for it, and the cast or ToString on that null throws.
            AlgoId = json.ContainsKey("AlgoID") ? (long)json["AlgoID"] : 0;
            AccId = json["AccId"].ToString();
            OffsetFlag = (int)json["OffsetFlag"];
            ExecCondGT = (bool)json["ExecCondGT"];
            // The token is passed through ToString, so both a JSON number and a quoted number are
            // read. Text that cannot be read gives 0.
            ExecPriceDiff = Helper.toDouble(json["ExecPriceDiff"].ToString());
            OrderPriceType = (int)json["OrderPriceType"];
            OrderPriceValue = Helper.toDouble(json["OrderPriceValue"].ToString());
            OrderTimeout = Helper.toInt(json["OrderTimeout"].ToString());
            ExecCondition = json.ContainsKey("ExecCondition") ? json["ExecCondition"].ToString() : "";
            // An absent CreateTime or UpdateTime leaves 0, which timestampToString shows as empty
            // text.
            CreateSec = json.ContainsKey("CreateTime") ? Helper.toInt(json["CreateTime"].ToString()) : 0;
            UpdateSec = json.ContainsKey("UpdateTime") ? Helper.toInt(json["UpdateTime"].ToString()) : 0;
            // The JSON legs replace the empty ones from this(). Only the four JsonProperty members
            // of a leg are filled.
            Product1 = json["Product1"].ToObject<UIMAlgoLeg>();
            Product2 = json["Product2"].ToObject<UIMAlgoLeg>();
        }

        public override void InitUIData()
        {
            CodeInfo = String.Format("{0} - {1}", Product1.Code, Product2.Code);
            // For example, a buying leg 1 and a selling leg 2 give "买 / 卖".
            DirectInfo = String.Format("{0} / {1}", Helper.GetDirect(Product1.IsBuy), Helper.GetDirect(Product2.IsBuy));
            // OffsetFlag is cast to OrderOffset. A value GetOffsetName has no case for is shown as
            // the enum's ToString.
            OffsetInfo = Helper.GetOffsetName((OrderOffset)OffsetFlag);
            PriceInfo = ExecCondition;
        }

        public override AlgoBase CloneAlgo()
        {
            UIMAlgo dst = new UIMAlgo();
            Copy(dst);
            return dst;
        }

        /// <summary>
        /// Parameters only; the id stays the target's and CreateSec is stamped now.
        /// </summary>
        public override void Copy(AlgoBase dst)
        {
            // A dst that is not a UIMAlgo makes this cast throw before anything is copied.
            UIMAlgo udst = (UIMAlgo)dst;
            udst.AccId = AccId;
            udst.OffsetFlag = OffsetFlag;
            udst.ExecCondGT = ExecCondGT;
            udst.ExecPriceDiff = ExecPriceDiff;
            udst.OrderPriceType = OrderPriceType;
            udst.OrderPriceValue = OrderPriceValue;
            udst.OrderTimeout = OrderTimeout;
            udst.ExecCondition = ExecCondition;
            // These calls write into dst's existing legs, so dst.Product1 and dst.Product2 must be
            // non-null.
            Product1.CopyTo(udst.Product1);
            Product2.CopyTo(udst.Product2);
            udst.CreateSec = Helper.getCurrentSec();
        }

        public override bool UpdateStatus(UIAlgoStatus algoStatus)
        {
            // When the base rejects the status, nothing in this object changes and false is
            // returned.
            if (!base.UpdateStatus(algoStatus))
            {
                return false;
            }
            AlvofenDll.AlgoDLegStatus status = algoStatus.GetInfoObject<AlvofenDll.AlgoDLegStatus>();
            UpdateSec = status.updateSec;
            // The display code comes from ToDisplayStatus, and getAlgoStatusString later turns it
            // into text.
            Status = ToDisplayStatus(status.status);
            // Leg 1 and leg 2 fill on opposite sides when their directions differ.
            string leg1 = GetPQString(status.leg1TradeAvg, status.leg1TradeVolume);
            string leg2 = GetPQString(status.leg2TradeAvg, status.leg2TradeVolume);
            // With Product1.IsBuy true, BuyInfo gets leg 1 and SellInfo leg 2. With it false, the
            // two are swapped.
            BuyInfo = Product1.IsBuy ? leg1 : leg2;
            SellInfo = Product1.IsBuy ? leg2 : leg1;
            // Leg volumes 3 and 2 give "成交数 3 / 2".
            TradeInfo = String.Format("成交数 {0} / {1}", status.leg1TradeVolume, status.leg2TradeVolume);
            // Each accepted update adds one log entry. Its time comes from the UpdateSec set
            // above, and is empty when that is 0.
            _execLogList.Add(new AlgoExecLog
            {
                UpdateTime = Helper.timestampToString(UpdateSec),
                Message = String.Format("[{0}] {1} 成交 {2}, {3} 成交 {4}", Helper.getAlgoStatusString(Status),
                    Product1.Code, leg1, Product2.Code, leg2)
            });
            return true;
        }

        /// <summary>
        /// The property reads and writes the base's _algoId, so serialization and the base share
        /// one id.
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
        public int OffsetFlag { get; set; }
        /// <summary>
        /// True: run when the spread is above ExecPriceDiff; false: below.
        /// </summary>
        [JsonProperty]
        public bool ExecCondGT { get; set; }
        [JsonProperty]
        public double ExecPriceDiff { get; set; }
        [JsonProperty]
        public int OrderPriceType { get; set; }
        [JsonProperty]
        public double OrderPriceValue { get; set; }
        [JsonProperty]
        public int OrderTimeout { get; set; }
        [JsonProperty]
        public string ExecCondition { get; set; }
        /// <summary>
        /// The JSON constructor replaces this object, while Copy only writes into it.
        /// </summary>
        [JsonProperty]
        public UIMAlgoLeg Product1 { get; set; }
        [JsonProperty]
        public UIMAlgoLeg Product2 { get; set; }
    }
}
