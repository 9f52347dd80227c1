/*
 * Models a "move"-type algorithm order (tagged AlgoType.ALGO_MOVE) for the UI, holding its
 * parameters and the live state reported for it. An instance is built from an algorithm JSON
 * string, or empty and then filled by Copy when cloned. After that, each UpdateStatus call takes a
 * native status struct and refreshes the move prices, volumes, display strings and execution log.
 * Most parameter setters raise SendPropertyChanged so bound views redraw.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using VellaTro.utility;
using VellaTro.dll;

namespace VellaTro.tdcore.algo.model
{
    /// <summary>
    /// With OptIn serialization only the [JsonProperty] members are written, so move prices,
    /// MoveCondition and the traded and ordered volumes are left out of any JSON produced from this
    /// object.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class UICAlgo : AlgoBase
    {
        /// <summary>
        /// Backing fields for the notifying properties below; each setter compares against these
        /// before raising a change event.
        /// </summary>
        private bool _isBuy;
        private int _offsetFlag;
        private int _vol;

        private int _orderPriceType;
        private double _orderPriceValue;
        private int _orderMaxVol;
        private int _orderTimeout;

        /// <summary>
        /// Runtime move state. Base and stop price come only from UpdateStatus; the condition is
        /// set through its property or carried over by Copy.
        /// </summary>
        private double _moveBasePrice;
        private double _moveStopPrice;
        private string _moveCondition;

        /// <summary>
        /// Cumulative counts reported by the native status; they start at zero and change only in
        /// UpdateStatus.
        /// </summary>
        private int _tradeVolume;
        private int _orderVolume;
        
        /// <summary>
        /// Used by CloneAlgo, which then fills every parameter through Copy.
        /// </summary>
        public UICAlgo() : base(AlgoType.ALGO_MOVE)
        {
        }
        public UICAlgo(string algoJson) :  base(AlgoType.ALGO_MOVE)
        {

            // A missing key makes the following ToString calls dereference null and throw, so the
            // JSON must carry every field read here. The constructor also reads no exchange id, so
            // ExchId stays at its default.
            var json = JObject.Parse(algoJson);
            AlgoId = (long)json["AlgoID"];
            AccId = json["AccId"].ToString();
            Code = json["Code"].ToString();
            IsBuy = (bool)json["IsBuy"];
            OffsetFlag = (int)json["OffsetFlag"];
            Vol = (int)json["Vol"];
            OrderPriceType = (int)json["OrderPriceType"];
            // Prices and some ints are read through their string form and Helper, rather than by a
            // direct token cast like the neighbouring fields.
            OrderPriceValue = Helper.toDouble(json["OrderPriceValue"].ToString());
            OrderMaxVol = (int)json["OrderMaxVol"];
            OrderTimeout = Helper.toInt(json["OrderTimeout"].ToString());

            // The create and update times arrive as second-based values and fill the base class's
            // CreateSec and UpdateSec.
            CreateSec = Helper.toInt(json["CreateTime"].ToString());
            UpdateSec = Helper.toInt(json["UpdateTime"].ToString());

            ExecLimitDirect = (int)json["ExecLimitDirect"];
            ExecPriceType = (int)json["ExecPriceType"];
            ExecPriceValue = Helper.toDouble(json["ExecPriceValue"].ToString());
            ExecPriceUnit = (int)json["ExecPriceUnit"];
            ExecProposedPrice = Helper.toDouble(json["ExecProposedPrice"].ToString());
            ExecProposedBackPricePick = (int)json["ExecProposedBackPricePick"];
        }

        /// <summary>
        /// Hands the instrument code, side and offset flag to the base SetSingleInfo, which
        /// prepares the single-instrument display.
        /// </summary>
        public override void InitUIData()
        {
            this.SetSingleInfo(this.Code, this.IsBuy, this.OffsetFlag);
        }

        /// <summary>
        /// Clone is an empty instance filled by Copy, so it gets its own id and a fresh creation
        /// time and runtime state instead of this object's.
        /// </summary>
        public override AlgoBase CloneAlgo()
        {
            UICAlgo dst = new UICAlgo();
            this.Copy(dst);
            return dst;
        }
        /// <summary>
        /// Copy assumes dst is a UICAlgo; the cast throws InvalidCastException for any other
        /// AlgoBase. AlgoId is never copied, so the copy keeps its own id. CreateSec is stamped
        /// with the current time rather than copied. MoveCondition is the only move-state field
        /// carried over; base price, stop price and volumes start fresh.
        /// </summary>
        public override void Copy(AlgoBase dst)
        {
            UICAlgo udst = (UICAlgo)dst;
            udst.AccId = this.AccId;
            udst.ExchId = this.ExchId;
            udst.Code = this.Code;
            udst.IsBuy = this.IsBuy;
            udst.OffsetFlag = this.OffsetFlag;
            udst.Vol = this.Vol;
            udst.ExecLimitDirect = this.ExecLimitDirect;
            udst.ExecPriceType = this.ExecPriceType;
            udst.ExecPriceValue = this.ExecPriceValue;
            udst.ExecPriceUnit = this.ExecPriceUnit;
            udst.ExecProposedPrice = this.ExecProposedPrice;
            udst.ExecProposedBackPricePick = this.ExecProposedBackPricePick;
            udst.OrderPriceType = this.OrderPriceType;
            udst.OrderPriceValue = this.OrderPriceValue;
            udst.OrderMaxVol = this.OrderMaxVol;
            udst.OrderTimeout = this.OrderTimeout;
            udst.CreateSec = Helper.getCurrentSec();            
            udst.MoveCondition = this.MoveCondition;
        }
        public override bool UpdateStatus(UIAlgoStatus algoStatus)
        {
            // If the base class rejects the status, none of this object's fields or its log are
            // touched.
            if (base.UpdateStatus(algoStatus) != true)
            {
                return false;
            }
            // The status payload is read as the native move-order struct; its fields map
            // one-to-one onto the properties set below.
            AlvofenDll.AlgoMoveOrderStatus dllAlgoStatus = algoStatus.GetInfoObject<AlvofenDll.AlgoMoveOrderStatus>();
            
            UpdateSec = dllAlgoStatus.updateSec;

            // Status is set before the log entry is built, so the entry shows the state just
            // received.
            Status = ToDisplayStatus(dllAlgoStatus.status);
            TradeVolume = dllAlgoStatus.tradeVolume;
            OrderVolume = dllAlgoStatus.orderVolume;

            MoveBasePrice = dllAlgoStatus.moveBasePrice;
            MoveStopPrice = dllAlgoStatus.moveStopPrice;
            
            // Only the side matching IsBuy is refreshed. For example, a buy with tradeAvg 10.5 and
            // tradeVolume 3 updates BuyInfo, and SellInfo keeps its previous value.
            if (IsBuy) {                
                BuyInfo = GetPQString(dllAlgoStatus.tradeAvg, dllAlgoStatus.tradeVolume);                
            } else {                
                SellInfo = GetPQString(dllAlgoStatus.tradeAvg, dllAlgoStatus.tradeVolume);
            }
            // The display text puts the stop price first and the base price second, the same order
            // the log message below uses.
            PriceInfo = String.Format("移动执行价 {0} / {1}", MoveStopPrice, MoveBasePrice);
            TradeInfo = String.Format("成交数 {0}", TradeVolume);
            // Every accepted status appends one entry, even when nothing changed, so the log grows
            // by one per update.
            _execLogList.Add(new AlgoExecLog { 
                UpdateTime = Helper.timestampToString(UpdateSec),
                Message = String.Format("[{0}] 移动执行价 {1} / {2} 成交数 {3} / 委托数 {4}", 
                Helper.getAlgoStatusString(Status), MoveStopPrice, MoveBasePrice, TradeVolume, OrderVolume) 
            });

            return true;
        }


        [JsonProperty]
        public Int64 AlgoId { 
            get
            {
                return _algoId;
            }
            set
            {
                this._algoId = value;
            }
        }
        [JsonProperty]
        public String AccId
        {
            get;
            set;
        }
        [JsonProperty]
        public int ExchId
        {
            get;
            set;
        }
        [JsonProperty]
        public String Code
        {
            get;
            set;
        }
        /// <summary>
        /// IsBuy also chooses whether UpdateStatus fills BuyInfo or SellInfo.
        /// </summary>
        [JsonProperty]
        public bool IsBuy { 
            get
            {
                return _isBuy;
            }
            set
            {
                if (this._isBuy != value)
                {
                    this._isBuy = value;
                    this.SendPropertyChanged("IsBuy");
                }
            }
        }
        [JsonProperty]
        public int OffsetFlag { 
            get
            {
                return _offsetFlag;
            }
            set
            {
                if (this._offsetFlag != value)
                {
                    this._offsetFlag = value;
                    this.SendPropertyChanged("OffsetFlag");
                }
            }
        }
        [JsonProperty]
        public int Vol { 
            get
            {
                return _vol;
            }
            set
            {                
                if (this._vol != value)
                {
                    this._vol = value;
                    SendPropertyChanged("Vol");
                }
            }
        }
        /// <summary>
        /// The Exec* settings are plain auto-properties, serialized and copied but never announced
        /// to bound views.
        /// </summary>
        [JsonProperty]
        public int ExecLimitDirect { get; set; }
        [JsonProperty]
        public int ExecPriceType { get; set; }
        [JsonProperty]
        public double ExecPriceValue { get; set; }
        [JsonProperty]
        public int ExecPriceUnit { get; set; }
        [JsonProperty]
        public double ExecProposedPrice { get; set; }
        [JsonProperty]
        public int ExecProposedBackPricePick { get; set; }
        [JsonProperty]
        public int OrderPriceType { 
            get
            {
                return _orderPriceType;
            }
            set
            {
                if (this._orderPriceType != value)
                {
                    this._orderPriceType = value;
                    this.SendPropertyChanged("OrderPriceType");
                }
            }
        }
        [JsonProperty]
        public double OrderPriceValue { get
            {
                return _orderPriceValue;
            }
            set
            {
                // The double comparison is exact, so any bitwise change, however small, raises a
                // notification.
                if (this._orderPriceValue != value)
                {
                    this._orderPriceValue = value;
                    this.SendPropertyChanged("OrderPriceValue");
                }
            }
        }
        [JsonProperty]
        public int OrderMaxVol { 
            get
            {
                return _orderMaxVol;
            }
            set
            {
                if (this._orderMaxVol != value)
                {
                    this._orderMaxVol = value;
                    this.SendPropertyChanged("OrderMaxVol");
                }
            }
        }
        [JsonProperty]
        public int OrderTimeout { 
            get
            {
                return _orderTimeout;
            }
            set
            {
                if (this._orderTimeout != value)
                {
                    this._orderTimeout = value;
                    this.SendPropertyChanged("OrderTimeout");
                }
            }
        }

        /// <summary>
        /// Not serialized; overwritten from the native status on every update.
        /// </summary>
        public double MoveBasePrice
        {
            get
            {
                return _moveBasePrice;
            }
            set
            {
                if (this._moveBasePrice != value)
                {
                    this._moveBasePrice = value;
                    this.SendPropertyChanged("MoveBasePrice");
                }
            }
        }
        public double MoveStopPrice
        {
            get
            {
                return _moveStopPrice;
            }
            set
            {
                if (this._moveStopPrice != value)
                {
                    this._moveStopPrice = value;
                    this.SendPropertyChanged("MoveStopPrice");
                }
            }
        }
        /// <summary>
        /// Unlike the other setters, this one notifies even when the value is unchanged.
        /// </summary>
        public string MoveCondition
        {
            get
            {
                return _moveCondition;
            }
            set
            {
                this._moveCondition = value;
                this.SendPropertyChanged("MoveCondition");
            }
        }
        /// <summary>
        /// Also passed to GetPQString as the quantity for the side display, and shown in the trade
        /// text.
        /// </summary>
        public int TradeVolume
        {
            get
            {
                return _tradeVolume;
            }
            set
            {
                if (this._tradeVolume != value)
                {
                    this._tradeVolume = value;
                    this.SendPropertyChanged("TradeVolume");
                }
            }
        }
        public int OrderVolume
        {
            get
            {
                return _orderVolume;
            }
            set
            {
                if (this._orderVolume != value)
                {
                    this._orderVolume = value;
                    this.SendPropertyChanged("OrderVolume");
                }
            }
        }
    }
}
