/*
 * Data passed between master signals and follower orders: TradeSignal describes one master order
 * or trade, and SignalOrder describes one follower order placed for it, linked by SignalId equal
 * to the signal's Id. Both opt in to JSON, so only [JsonProperty] members are serialized, and Nick
 * and IsNowOrder stay out.
 */
using VellaTro.dll;
using VellaTro.tdcore;
using Newtonsoft.Json;

namespace VellaTro.gdsyn.model {
    /// <summary>
    /// 跟随信号关系
    /// 信号-信号单-子单
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class TradeSignal {

        /// <summary>
        /// Leaves every property at its default, for callers that fill properties one by one.
        /// </summary>
        public TradeSignal() { }

        /// <summary>
        /// Copies from the master account and signal; Id is the master's OrderId, which LocalGdUnit
        /// keys its tracer by. Volume is the original volume, not the traded one, and UpdateTime
        /// stays 0 until the tracer records a cancel.
        /// </summary>
        public TradeSignal(FutTradeAccount srcAccount, OrgOrderData signalData) {
            Nick = srcAccount.AccountNick;
            SourceAccount = srcAccount.AccountId;
            Id = signalData.OrderId;
            Symbol = signalData._data.code;
            Volume = signalData._data.originalVol;
            IsBuy = signalData.IsBuy;
            Offset = signalData._data.offset;
            Price = signalData._data.price;
            IsOrderSignal = signalData.IsOrder;
            CreateTime = signalData._data.submitTime;
            TradingDay = signalData._data.tradingDay;
        }

        // 不入库
        public string Nick { get; set; }
        [JsonProperty]
        public string SourceAccount { get; set; }
        [JsonProperty]
        public string Id { get; set; }
        [JsonProperty]
        public string Symbol { get; set; }
        [JsonProperty]
        public int Volume { get; set; }
        [JsonProperty]
        public bool IsBuy { get; set; }
        [JsonProperty]
        public int Offset { get; set; }
        [JsonProperty]
        public double Price { get; set; }
        [JsonProperty]
        public bool IsOrderSignal { get; set; }
        [JsonProperty]
        public long CreateTime { get; set; }
        [JsonProperty]
        public long UpdateTime { get; set; }
        [JsonProperty]
        public int TradingDay { get; set; }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class SignalOrder {

        public SignalOrder() { }

        public string Nick { get; set; }// 成交提醒显示
        [JsonProperty]
        public string SignalId { get; set; }
        [JsonProperty]
        public string TradeAccount { get; set; }
        [JsonProperty]
        public long SrcId { get; set; }
        [JsonProperty]
        public int ExchId { get; set; }
        [JsonProperty]
        public string InstrumentCode { get; set; }
        [JsonProperty]
        public int PriceType { get; set; }
        /// <summary>
        /// 源单委托价
        /// </summary>
        [JsonProperty]
        public double PriceValue { get; set; }
        /// <summary>
        /// Volume requested for this follower order; a resubmit sends Volume minus TradedVol.
        /// </summary>
        [JsonProperty]
        public int Volume { get; set; }

        /// <summary>
        /// 调整后的委托价
        /// </summary>
        [JsonProperty]
        public double OrderPrice { get; set; }
        [JsonProperty]
        public int TradedVol { get; set; }
        [JsonProperty]
        public bool IsBuy { get; set; }
        [JsonProperty]
        public int Offset { get; set; }
        /// <summary>
        /// 反向跟单
        /// </summary>
        [JsonProperty]
        public bool IsReversed { get; set; }
        /// <summary>
        /// Submit id filled by the submit callback; it is the key for matching order reports.
        /// </summary>
        [JsonProperty]
        public string OrderId { get; set; }
        /// <summary>
        /// Id returned by the submit call; used for cancelling while IsNowOrder is true.
        /// </summary>
        [JsonProperty]
        public long LocalOrderId { get; set; }
        /// <summary>
        /// Order status as an OrderStatus value, set to QUEUEING on submit.
        /// </summary>
        [JsonProperty]
        public int Status { get; set; }
        [JsonProperty]
        public long CreateTime { get; set; }
        [JsonProperty]
        public long UpdateTime { get; set; }
        [JsonProperty]
        public int TradingDay { get; set; }

        /// <summary>
        /// Not serialized; TradeSignalTracer cancels by LocalOrderId while this is true, and
        /// otherwise looks up the running order whose SubmitId equals OrderId.
        /// </summary>
        public bool IsNowOrder = true;
    }
}
