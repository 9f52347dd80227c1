/*
 * Two trading-algorithm view models, UIShikarAlgo and UIU1Algo, share one lifecycle. Each is built
 * empty or from a JSON settings string, cloned through Copy, and refreshed by UpdateStatus from a
 * status object decoded from the engine's report. UpdateStatus maps the engine's numeric state
 * onto UI Status codes, recomputes traded volumes, position size and position price, and appends a
 * line to the execution log. While a report says the algo is running, a MarketSubscriber for its
 * instrument is recreated, and each tick reaches UpdateMarket on the main thread to refresh
 * OpenProfit. The Code setter resolves m_instrument, which every money calculation reads, so Code
 * must be set before any status or market update.
 */
using VellaTro.dll;
using VellaTro.utility;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace VellaTro.tdcore.algo.model
{
    /// <summary>
    /// Opt-in serialization: only members marked [JsonProperty] are written, so the settings go
    /// into the JSON while runtime figures such as OpenPrice, the volumes and PositionPrice stay
    /// out.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class UIShikarAlgo : AlgoBase
    {
        /// <summary>
        /// Resolved by the Code setter; supplies the code returned by the Code getter and the
        /// volumeMultiple used in UpdateStatus and UpdateMarket.
        /// </summary>
        UIInstrumentData m_instrument;
        /// <summary>
        /// Replaced on each running report and disposed by UpdateMarket once the algo is idle.
        /// </summary>
        MarketSubscriber m_codeUnit;

        /// <summary>
        /// Empty instance with no instrument yet; CloneAlgo uses it as the target of Copy.
        /// </summary>
        public UIShikarAlgo()
            : base(dll.AlgoType.ALGO_SHIKAR)
        {

        }

        /// <summary>
        /// Keys read through json[...] without a ContainsKey check must be present, because a
        /// missing key yields a null token and the following ToString or cast fails. Only
        /// CreateTime and UpdateTime fall back to 0. IsBuy is not read here, so it keeps its
        /// default of false.
        /// </summary>
        public UIShikarAlgo(String algoJson)
            : base(dll.AlgoType.ALGO_SHIKAR)
        {
            JObject json = JObject.Parse(algoJson);
            AlgoId = (long)json["AlgoID"];
            AccId = json["AccId"].ToString();
            // Runs the instrument lookup in the Code setter; the string itself is not stored, only
            // the instrument found for it.
            Code = json["Code"].ToString();
            Vol = (int)json["Vol"];
            IntervalSec = (int)json["IntervalSec"];
            Volatility = (double)((double)json["Volatility"]);
            OrderPriceType = (int)json["OrderPriceType"];
            OrderPriceValue = Helper.toDouble(json["OrderPriceValue"].ToString());
            OrderMaxVol = (int)json["OrderMaxVol"];
            OrderTimeout = Helper.toInt(json["OrderTimeout"].ToString());
            CreateSec = json.ContainsKey("CreateTime") ? Helper.toInt(json["CreateTime"].ToString()) : 0;
            UpdateSec = json.ContainsKey("UpdateTime") ? Helper.toInt(json["UpdateTime"].ToString()) : 0;
            StopProfitPoint = Helper.toInt(json["StopProfitPoint"].ToString());
            StopLossPoint = Helper.toInt(json["StopLossPoint"].ToString());
            MoveProfitPoint = Helper.toInt(json["MoveProfitPoint"].ToString());
            SaveProfitPoint = Helper.toInt(json["SaveProfitPoint"].ToString());
            // Stored as an absolute value, so -5 and 5 both become 5.
            MaxSaveDistance = Math.Abs(Helper.toDouble(json["MaxSaveDistance"].ToString()));
        }

        /// <summary>
        /// Direction and offset text are filled in only once some volume has traded; before that
        /// they keep whatever they already held.
        /// </summary>
        public override void InitUIData()
        {
            this.CodeInfo = Code;
            if (SellVolume > 0 || BuyVolume > 0)
            {
                DirectInfo = Helper.GetDirect(IsBuy);
                OffsetInfo = Helper.GetOffsetName(OrderOffset.OPEN);
            }
        }

        /// <summary>
        /// Returns a new instance holding this algo's settings, as copied by Copy.
        /// </summary>
        public override AlgoBase CloneAlgo()
        {
            UIShikarAlgo algo = new UIShikarAlgo();
            Copy(algo);
            return algo;
        }
        /// <summary>
        /// Copies the editable settings only. AlgoId, IsBuy and the runtime figures are left at
        /// their defaults, and CreateSec is stamped with the current time, so the result is a new
        /// algo rather than a twin of a running one. dst must be a UIShikarAlgo, otherwise the cast
        /// throws InvalidCastException.
        /// </summary>
        public override void Copy(AlgoBase dst)
        {
            UIShikarAlgo algo = (UIShikarAlgo)dst;
            algo.AccId = AccId;
            algo.ExchId = ExchId;
            // Goes through both the getter and the setter of Code, so the copy does its own
            // instrument lookup by the resolved code.
            algo.Code = Code;
            algo.Vol = Vol;
            algo.IntervalSec = IntervalSec;
            algo.Volatility = Volatility;
            algo.OrderPriceType = OrderPriceType;
            algo.OrderPriceValue = OrderPriceValue;
            algo.OrderMaxVol = OrderMaxVol;
            algo.OrderTimeout = OrderTimeout;
            algo.StopProfitPoint = StopProfitPoint;
            algo.StopLossPoint = StopLossPoint;
            algo.MoveProfitPoint = MoveProfitPoint;
            algo.SaveProfitPoint = SaveProfitPoint;
            algo.MaxSaveDistance = MaxSaveDistance;
            algo.CreateSec = Helper.getCurrentSec();
        }

        /// <summary>
        /// Returns false and changes nothing when the base class rejects the report. Otherwise it
        /// decodes the Shikar status, refreshes figures, Status and the log, and returns true.
        /// </summary>
        public override bool UpdateStatus(UIAlgoStatus algoStatus)
        {
            if (!base.UpdateStatus(algoStatus))
            {
                return false;
            }

            AlvofenDll.ShikarAlgoStatus status = algoStatus.GetInfoObject<AlvofenDll.ShikarAlgoStatus>();
            UpdateSec = status.updateSec;
            OpenPrice = status.openPrice;
            BuyVolume = status.buySumVol;
            BuyPrice = status.buyAvg;
            SellVolume = status.sellSumVol;
            SellPrice = status.sellAvg;
            // Net open size regardless of side; for example, 3 bought and 1 sold gives 2.
            PositionVolume = Math.Abs(status.buySumVol - status.sellSumVol);
            double sellMount = status.sellAvg * status.sellSumVol * m_instrument.volumeMultiple;
            double buyMount = status.buyAvg * status.buySumVol * m_instrument.volumeMultiple;
            // A profitAmount equal to double.MaxValue counts as 0. The sign is flipped when IsBuy
            // is false, so the amount is expressed for the algo's direction.
            double profit = ((IsBuy ? 1 : -1) * (buyMount + (status.profitAmount == double.MaxValue ? 0 : status.profitAmount) - sellMount));
            // Reads _positionVolume, so it depends on PositionVolume being set just above. Example
            // with IsBuy true, multiple 10, buy 3 @ 100 (3000), sell 1 @ 110 (1100) and
            // profitAmount 0: (3000 − 1100) / 2 / 10 = 95. A flat position gives 0 instead of
            // dividing by zero.
            PositionPrice = (_positionVolume == 0 ? 0 : profit / _positionVolume / m_instrument.volumeMultiple);
            // Engine state to UI Status: 0→0, 1→1, 2→7, 3→6, 4→8, and any other value→1. Only
            // state 1 starts a market feed.
            switch (status.status)
            {
                case 0:
                    Status = 0;
                    break;
                case 1:
                    Status = 1;
                    // Every running report drops the previous subscriber before creating another,
                    // so this field holds at most one live feed.
                    if (m_codeUnit != null)
                    {
                        m_codeUnit.Dispose();
                    }
                    m_codeUnit = new MarketSubscriber(m_instrument, (UIMarketData data) =>
                    {
                        // ExecInMain moves the tick onto the main thread, so UpdateMarket sets the
                        // change-notifying properties there rather than on the subscriber's
                        // callback thread.
                        Helper.ExecInMain(() =>
                        {
                            UpdateMarket(data);
                        });
                    });
                    break;
                case 2: // 完成
                    Status = 7;
                    break;
                case 3: // 停止
                    Status = 6;
                    break;
                case 4: // 暂停
                    Status = 8;
                    break;
                default:
                    Status = 1;
                    break;
            }

            // Direction text is cleared on every accepted report, overriding what InitUIData set.
            DirectInfo = "";
            BuyInfo = GetPQString(status.buyAvg, status.buySumVol);
            SellInfo = GetPQString(status.sellAvg, status.sellSumVol);
            PriceInfo = "开仓价 " + OpenPrice;
            // One entry is added per accepted report, stamped with the engine's update time and
            // labelled with the mapped Status text. The list only grows here.
            _execLogList.Add(new AlgoExecLog
            {
                UpdateTime = Helper.timestampToString(UpdateSec),
                Message = "[" + Helper.getAlgoStatusString(Status) + "] 开仓价 " + OpenPrice +  
                    ", 卖量/买量 " + status.sellSumVol + "/" + status.buySumVol +
                    ", 移动执行价 " + status.movePrice + " / " + status.safePrice
            });

            return true;
        }

        /// <summary>
        /// Computes unrealised profit from the tick's last price and the averaged buy and sell
        /// fills held by the properties.
        /// </summary>
        void UpdateMarket(UIMarketData data)
        {
            // A ready (0), paused (8), finished (7) or stopped (6) algo, or one whose buy and
            // sell volumes are equal, drops its market feed. OpenProfit then keeps its last value,
            // and a later "running" report resubscribes.
            if (Status == 0 || Status == 8 || Status == 7 || Status == 6 || SellVolume == BuyVolume)
            {
                if (m_codeUnit != null)
                {
                    m_codeUnit.Dispose();
                }
                return;
            }

            double openProfit = 0;
            // Example with multiple 10, sell 1 @ 110, buy 3 @ 100 and last price 105: (1·(110−105)
            // + 3·(105−100))·10 = 200.
            openProfit = ((SellVolume * (SellPrice - data.LastPrice)) + (BuyVolume * (data.LastPrice - BuyPrice))) * m_instrument.volumeMultiple;
            OpenProfit = openProfit;
        }


        /// <summary>
        /// Backed by the base class field _algoId; both constructors and the serializer write it
        /// here.
        /// </summary>
        [JsonProperty]
        public long AlgoId
        {
            get { return _algoId; }
            set { _algoId = value; }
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

        /// <summary>
        /// The getter returns the resolved instrument's code and reads m_instrument, which stays
        /// null until the setter has run.
        /// </summary>
        [JsonProperty]
        public String Code
        {
            get
            {
                return m_instrument.code;
            }
            set
            {
                m_instrument = SystemData.Current.findInst(value);
            }
        }


        bool _isBuy = false;
        /// <summary>
        /// Sets the sign of the position-price calculation in UpdateStatus. Like the other
        /// properties with a backing field, it raises a change notification only when the value
        /// actually differs. The plain auto-properties in this class raise none.
        /// </summary>
        [JsonProperty]
        public bool IsBuy
        {
            get { return _isBuy; }
            set
            {
                if (_isBuy != value)
                {
                    _isBuy = value;
                    SendPropertyChanged("IsBuy");
                }
            }
        }


        int _vol;
        [JsonProperty]
        public int Vol
        {
            get { return _vol; }
            set
            {
                if (_vol != value)
                {
                    _vol = value;
                    this.SendPropertyChanged("Vol");
                }
            }
        }


        /// <summary>
        /// Kept as given and carried through Copy and serialization; nothing in this class computes
        /// with it.
        /// </summary>
        [JsonProperty]
        public int IntervalSec
        {
            get;
            set;
        }

        [JsonProperty]
        public double Volatility
        {
            get;
            set;
        }

        int _orderPriceType;
        [JsonProperty]
        public int OrderPriceType
        {
            get { return _orderPriceType; }
            set
            {
                if (_orderPriceType != value)
                {
                    _orderPriceType = value;
                    SendPropertyChanged("OrderPriceType");
                }
            }
        }

        double _orderPriceValue;
        [JsonProperty]
        public double OrderPriceValue
        {
            get { return _orderPriceValue; }
            set
            {
                if (_orderPriceValue != value)
                {
                    _orderPriceValue = value;
                    SendPropertyChanged("OrderPriceValue");
                }
            }
        }


        int _orderMaxVol;
        [JsonProperty]
        public int OrderMaxVol
        {
            get { return _orderMaxVol; }
            set
            {
                if (_orderMaxVol != value)
                {
                    _orderMaxVol = value;
                    SendPropertyChanged("OrderMaxVol");
                }
            }
        }

        int _orderTimeout;
        [JsonProperty]
        public int OrderTimeout
        {
            get { return _orderTimeout; }
            set
            {
                if (_orderTimeout != value)
                {
                    _orderTimeout = value;
                    SendPropertyChanged("OrderTimeout");
                }
            }

        }
        
        /// <summary>
        /// The four point settings are stored as given. The class itself only reads, copies and
        /// serializes them.
        /// </summary>
        [JsonProperty]
        public int StopProfitPoint
        {
            get;
            set;
        }
        
        [JsonProperty]
        public int StopLossPoint
        {
            get;
            set;
        }

        [JsonProperty]
        public int MoveProfitPoint
        {
            get;
            set;
        }

        [JsonProperty]
        public int SaveProfitPoint
        {
            get;
            set;
        }

        /// <summary>
        /// The setter keeps whatever it receives; only the JSON constructor applies Math.Abs.
        /// </summary>
        double _maxSaveDistance;
        [JsonProperty]
        public double MaxSaveDistance
        {
            get { return _maxSaveDistance; }
            set
            {
                if (_maxSaveDistance != value)
                {
                    _maxSaveDistance = value;
                    SendPropertyChanged("MaxSaveDistance");
                }
            }
        }

        /// <summary>
        /// Runtime figure refreshed by UpdateStatus; not serialized.
        /// </summary>
        double _openPrice=0;
        public double OpenPrice
        {
            get { return _openPrice; }
            set
            {
                if (_openPrice != value)
                {
                    _openPrice = value;
                    SendPropertyChanged("OpenPrice");
                }
            }
        }

        /// <summary>
        /// These four are written only by UpdateStatus, raise no change notification, and feed the
        /// zero-volume checks in InitUIData and UpdateMarket and the profit formula.
        /// </summary>
        public int BuyVolume
        {
            get;
            set;
        }
        public double BuyPrice
        {
            get;
            set;
        }
        public int SellVolume
        {
            get;
            set;
        }
        public double SellPrice
        {
            get;
            set;
        }

        /// <summary>
        /// Read directly by the PositionPrice calculation in UpdateStatus, right after
        /// PositionVolume assigns it.
        /// </summary>
        int _positionVolume = 0;
        public int PositionVolume
        {
            get { return _positionVolume; }
            set
            {
                if (_positionVolume != value)
                {
                    _positionVolume = value;
                    SendPropertyChanged("PositionVolume");
                }
            }
        }

        double _positionPrice = 0;
        public double PositionPrice
        {
            get { return _positionPrice; }
            set
            {
                if (_positionPrice != value)
                {
                    _positionPrice = value;
                    SendPropertyChanged("PositionPrice");
                }
            }
        }
    }

    /// <summary>
    /// Follows the same lifecycle as UIShikarAlgo for ALGO_UA1, adding add-position settings and
    /// counters. Status is refined by stage, and OpenProfit is net of the reported Profit.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class UIU1Algo : AlgoBase
    {
        UIInstrumentData m_instrument;
        MarketSubscriber m_codeUnit;

        public UIU1Algo()
            : base(dll.AlgoType.ALGO_UA1)
        {

        }

        /// <summary>
        /// AlgoID is optional here and becomes 0 when absent, and IsBuy is read. The keys cast
        /// directly, such as IsBuy, NoStop, EnableLoadStart, MaxOpenTimes and OpenEndTime, must be
        /// present or the cast fails.
        /// </summary>
        public UIU1Algo(String algoJson)
            : base(dll.AlgoType.ALGO_UA1)
        {
            JObject json = JObject.Parse(algoJson);
            AlgoId = json.ContainsKey("AlgoID") ? (long)json["AlgoID"] : 0;
            AccId = json["AccId"].ToString();
            Code = json["Code"].ToString();
            IsBuy = (bool)json["IsBuy"];
            Vol = (int)json["Vol"];
            OrderPriceType = (int)json["OrderPriceType"];
            OrderPriceValue = Helper.toDouble(json["OrderPriceValue"].ToString());
            OrderMaxVol = Helper.toInt(json["OrderMaxVol"].ToString());
            OrderTimeout = Helper.toInt(json["OrderTimeout"].ToString());
            CreateSec = json.ContainsKey("CreateTime") ? Helper.toInt(json["CreateTime"].ToString()) : 0;
            UpdateSec = json.ContainsKey("UpdateTime") ? Helper.toInt(json["UpdateTime"].ToString()) : 0;

            StopProfitPoint = Helper.toInt(json["StopProfitPoint"].ToString());
            StopLossPoint = Helper.toInt(json["StopLossPoint"].ToString());
            MoveProfitPoint = Helper.toInt(json["MoveProfitPoint"].ToString());
            SaveProfitPoint = Helper.toInt(json["SaveProfitPoint"].ToString());
            ProfitAddOpenPoint = Helper.toInt(json["ProfitAddOpenPoint"].ToString());
            LossAddOpenPoint = Helper.toInt(json["LossAddOpenPoint"].ToString());
            AddOpenTimes = Helper.toInt(json["AddOpenTimes"].ToString());
            AddVolRate = Helper.toDouble(json["AddVolRate"].ToString());
            MaxSaveDistance = Math.Abs(Helper.toDouble(json["MaxSaveDistance"].ToString()));
            NoStop = (bool)json["NoStop"];
            EnableLoadStart = (bool)json["EnableLoadStart"];
            MaxOpenTimes = (int)json["MaxOpenTimes"];
            // Read as a raw long and kept unchanged; this class does no conversion on it.
            OpenEndTime = (long)json["OpenEndTime"];
        }

        /// <summary>
        /// Display setup is handed to the base SetSingleInfo with the resolved code and direction.
        /// </summary>
        public override void InitUIData()
        {
            SetSingleInfo(Code, IsBuy, 0);
        }


        public override AlgoBase CloneAlgo()
        {
            UIU1Algo algo = new UIU1Algo();
            Copy(algo);
            return algo;
        }

        /// <summary>
        /// Copies every setting, including IsBuy and the add-position fields. It leaves out AlgoId
        /// and the runtime counters and stamps CreateSec with the current time. dst must be a
        /// UIU1Algo.
        /// </summary>
        public override void Copy(AlgoBase dst)
        {
            UIU1Algo algo = (UIU1Algo)dst;
            algo.AccId = AccId;
            algo.ExchId = ExchId;
            algo.Code = Code;
            algo.IsBuy = IsBuy;
            algo.Vol = Vol;
            algo.OrderPriceType = OrderPriceType;
            algo.OrderPriceValue = OrderPriceValue;
            algo.OrderMaxVol = OrderMaxVol;
            algo.OrderTimeout = OrderTimeout;
            algo.CreateSec = Helper.getCurrentSec();

            algo.StopProfitPoint = StopProfitPoint;
            algo.StopLossPoint = StopLossPoint;
            algo.MoveProfitPoint = MoveProfitPoint;
            algo.SaveProfitPoint = SaveProfitPoint;
            algo.ProfitAddOpenPoint = ProfitAddOpenPoint;
            algo.LossAddOpenPoint = LossAddOpenPoint;
            algo.AddOpenTimes = AddOpenTimes;
            algo.MaxOpenTimes = MaxOpenTimes;
            algo.MaxSaveDistance = MaxSaveDistance;
            algo.AddVolRate = AddVolRate;
            algo.NoStop = NoStop;
            algo.EnableLoadStart = EnableLoadStart;
            algo.OpenEndTime = OpenEndTime;
        }


        /// <summary>
        /// It has the same contract as the Shikar version: a rejected report returns false
        /// untouched. On acceptance it decodes the TrendAlgoEX status and also refreshes the
        /// add-position counters and the trade info.
        /// </summary>
        public override bool UpdateStatus(UIAlgoStatus algoStatus)
        {
            if (!base.UpdateStatus(algoStatus))
            {
                return false;
            }

            AlvofenDll.TrendAlgoEXStatus status = algoStatus.GetInfoObject<AlvofenDll.TrendAlgoEXStatus>();
            UpdateSec = status.updateSec;
            switch (status.status)
            {
                case 0:
                    Status = 0;
                    break;
                case 1:
                    // The running state is split by stage: stages 0 to 4 give Status 1 to 5, and
                    // any other stage gives 1. The outer states map as in UIShikarAlgo.
                    switch (status.stages)
                    {
                        case 0:
                            Status = 1;
                            break;
                        case 1:
                            Status = 2;
                            break;
                        case 2:
                            Status = 3;
                            break;
                        case 3:
                            Status = 4;
                            break;
                        case 4:
                            Status = 5;
                            break;
                        default:
                            Status = 1;
                            break;
                    }
                    // As in UIShikarAlgo, each running report replaces the feed, so a run of
                    // consecutive running reports keeps one live subscriber.
                    if (m_codeUnit != null)
                    {
                        m_codeUnit.Dispose();
                    }
                    m_codeUnit = new MarketSubscriber(m_instrument, (UIMarketData data) =>
                    {
                        Helper.ExecInMain(() =>
                        {
                            UpdateMarket(data);
                        });
                    });
                    break;
                case 2: // 完成
                    Status = 7;
                    break;
                case 3: // 停止
                    Status = 6;
                    break;
                case 4: // 暂停
                    Status = 8;
                    break;
                default:
                    Status = 1;
                    break;
            }
            OpenPrice = status.openPrice;
            ProfitOpenPrice = status.profitAddOpenPrice;
            LoseOpenPrice = status.lossAddOpenPrice;
            AlreadyOpenTimes = status.alreadyOpenTimes;
            ProfitAppendTimes = status.profitAppendTimes;
            LossAppendTimes = status.lossAppendTimes;
            AbandonAppendTimes = status.abandonAppendTimes;
            ProfitTimes = status.profitTimes;
            LossTimes = status.lossTimes;
            BuyVolume = status.buySumVol;
            BuyPrice = status.buyAvg;
            SellVolume = status.sellSumVol;
            SellPrice = status.sellAvg;
            // This is the same position arithmetic as UIShikarAlgo: net volume first, then a
            // position price that depends on it, with the MaxValue profit treated as 0.
            PositionVolume = Math.Abs(status.buySumVol - status.sellSumVol);
            double sellMount = status.sellAvg * status.sellSumVol * m_instrument.volumeMultiple;
            double buyMount = status.buyAvg * status.buySumVol * m_instrument.volumeMultiple;
            double profit = ((IsBuy ? 1 : -1) * (buyMount + (status.profitAmount == double.MaxValue ? 0 : status.profitAmount) - sellMount));
            PositionPrice = (_positionVolume == 0 ? 0 : profit / _positionVolume / m_instrument.volumeMultiple);
            SellInfo = GetPQString(status.sellAvg, status.sellSumVol);
            BuyInfo = GetPQString(status.buyAvg, status.buySumVol);
            // Stored unfiltered, so it can hold the double.MaxValue value; UpdateMarket checks for
            // it before subtracting.
            Profit = status.profitAmount;
            PriceInfo = "开仓价 " + OpenPrice;
            // Shows opens done against the configured AddOpenTimes, for example "3 / 5".
            TradeInfo = "开仓数 " + AlreadyOpenTimes + " / " + AddOpenTimes;
            // Unlike UIShikarAlgo, the log label comes from the engine stage through
            // getStagesText, not from Status.
            _execLogList.Add(new AlgoExecLog
            {
                UpdateTime = Helper.timestampToString(UpdateSec),
                Message = "[" + getStagesText(status.stages) + "] 开仓价 " + OpenPrice + ", 顺势/逆势 " + ProfitOpenPrice + "/" + LoseOpenPrice +
                    ", 卖量/买量 " + status.sellSumVol + "/" + status.buySumVol + ", 加仓次数 " + AlreadyOpenTimes
            });

            return true;
        }


        /// <summary>
        /// The stop condition differs from UIShikarAlgo: it stops only when both volumes are zero,
        /// not when they are merely equal, and it also resets OpenProfit to 0.
        /// </summary>
        void UpdateMarket(UIMarketData data)
        {
            if (Status == 0 || Status == 8 || Status == 7 || Status == 6 || (SellVolume == 0 && BuyVolume == 0))
            {
                if (m_codeUnit != null)
                {
                    m_codeUnit.Dispose();
                }
                OpenProfit = 0;
                return;
            }

            double openProfit = 0;
            openProfit = ((SellVolume * (SellPrice - data.LastPrice)) + (BuyVolume * (data.LastPrice - BuyPrice))) * m_instrument.volumeMultiple;
            // Example: the formula gives 200 and Profit is 50, so OpenProfit becomes 150. When
            // Profit is double.MaxValue, the gross 200 is kept.
            OpenProfit = (Profit != double.MaxValue? openProfit - Profit  : openProfit);
        }

        /// <summary>
        /// Stage labels for 0 to 4 line up with the Status 1 to 5 mapping in UpdateStatus, and any
        /// other stage gets the default label. The result is used only in the execution log.
        /// </summary>
        string getStagesText(int stages)
        {
            switch (stages)
            {
                case 0:
                    return "开仓";
                case 1:
                    return "顺势加仓";
                case 2:
                    return "逆势加仓";
                case 3:
                    return "止盈";
                case 4:
                    return "止损";
                default:
                    return "准备";
            }
        }

        [JsonProperty]
        public long AlgoId
        {
            // Backed by the base class field _algoId.
            get { return _algoId; }
            set { _algoId = value; }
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
            get
            {
                return m_instrument.code;
            }
            set
            {
                m_instrument = SystemData.Current.findInst(value);
            }
        }

        bool _isBuy = false;
        [JsonProperty]
        public bool IsBuy
        {
            get { return _isBuy; }
            set
            {
                if (_isBuy != value)
                {
                    _isBuy = value;
                    SendPropertyChanged("IsBuy");
                }
            }
        }


        int _vol;
        [JsonProperty]
        public int Vol
        {
            get { return _vol; }
            set
            {
                if (_vol != value)
                {
                    _vol = value;
                    this.SendPropertyChanged("Vol");
                }
            }
        }

        int _orderPriceType;
        [JsonProperty]
        public int OrderPriceType
        {
            get { return _orderPriceType; }
            set
            {
                if (_orderPriceType != value)
                {
                    _orderPriceType = value;
                    SendPropertyChanged("OrderPriceType");
                }
            }
        }

        double _orderPriceValue;
        [JsonProperty]
        public double OrderPriceValue
        {
            get { return _orderPriceValue; }
            set
            {
                if (_orderPriceValue != value)
                {
                    _orderPriceValue = value;
                    SendPropertyChanged("OrderPriceValue");
                }
            }
        }


        int _orderMaxVol;
        [JsonProperty]
        public int OrderMaxVol
        {
            get { return _orderMaxVol; }
            set
            {
                if (_orderMaxVol != value)
                {
                    _orderMaxVol = value;
                    SendPropertyChanged("OrderMaxVol");
                }
            }
        }

        int _orderTimeout;
        [JsonProperty]
        public int OrderTimeout
        {
            get { return _orderTimeout; }
            set
            {
                if (_orderTimeout != value)
                {
                    _orderTimeout = value;
                    SendPropertyChanged("OrderTimeout");
                }
            }

        }

        [JsonProperty]
        public int StopProfitPoint
        {
            get;
            set;
        }
        
        [JsonProperty]
        public int StopLossPoint
        {
            get;
            set;
        }
      
        [JsonProperty]
        public int MoveProfitPoint
        {
            get;
            set;
        }
     
        [JsonProperty]
        public int SaveProfitPoint
        {
            get;
            set;
        }
      
        [JsonProperty]
        public int ProfitAddOpenPoint
        {
            get;
            set;
        }
       
        [JsonProperty]
        public int LossAddOpenPoint
        {
            get;
            set;
        }
      
        /// <summary>
        /// This is the configured count that TradeInfo compares with AlreadyOpenTimes.
        /// </summary>
        [JsonProperty]
        public int AddOpenTimes
        {
            get;
            set;
        }

        [JsonProperty]
        public int MaxOpenTimes
        {
            get;
            set;
        }

        [JsonProperty]
        public double AddVolRate
        {
            get;
            set;
        }

        double _maxSaveDistance;
        [JsonProperty]
        public double MaxSaveDistance
        {
            get { return _maxSaveDistance; }
            set
            {
                if (_maxSaveDistance != value)
                {
                    _maxSaveDistance = value;
                    SendPropertyChanged("MaxSaveDistance");
                }
            }
        }
      
        [JsonProperty]
        public bool NoStop
        {
            get;
            set;
        }
       
        [JsonProperty]
        public bool EnableLoadStart
        {
            get;
            set;
        }
     
        /// <summary>
        /// Copied and serialized unchanged; nothing in this class interprets the value.
        /// </summary>
        [JsonProperty]
        public long OpenEndTime
        {
            get;
            set;
        }

        /// <summary>
        /// Runtime figures from here on are filled only by UpdateStatus and are not serialized.
        /// Only some of them raise change notifications.
        /// </summary>
        double _openPrice=0;
        public double OpenPrice
        {
            get { return _openPrice; }
            set
            {
                if (_openPrice != value)
                {
                    _openPrice = value;
                    SendPropertyChanged("OpenPrice");
                }
            }
        }

        int _alreadyOpenTimes = 0;
        public int AlreadyOpenTimes
        {
            get { return _alreadyOpenTimes; }
            set
            {
                if (_alreadyOpenTimes != value)
                {
                    _alreadyOpenTimes = value;
                    SendPropertyChanged("AlreadyOpenTimes");
                }
            }
        }

        public int ProfitAppendTimes
        {
            get;
            set;
        }
        public int LossAppendTimes
        {
            get;
            set;
        }
        public int AbandonAppendTimes
        {
            get;
            set;
        }
        public int ProfitTimes
        {
            get;
            set;
        }
        public int LossTimes
        {
            get;
            set;
        }

        /// <summary>
        /// Read directly by the PositionPrice calculation, so PositionVolume must be assigned first
        /// in UpdateStatus.
        /// </summary>
        int _positionVolume = 0;
        public int PositionVolume
        {
            get { return _positionVolume; }
            set
            {
                if (_positionVolume != value)
                {
                    _positionVolume = value;
                    SendPropertyChanged("PositionVolume");
                }
            }
        }

        double _positionPrice = 0;
        public double PositionPrice
        {
            get { return _positionPrice; }
            set
            {
                if (_positionPrice != value)
                {
                    _positionPrice = value;
                    SendPropertyChanged("PositionPrice");
                }
            }
        }

        /// <summary>
        /// Written only by UpdateStatus. UpdateMarket reads them for its zero-volume stop test and
        /// its profit formula.
        /// </summary>
        public int BuyVolume
        {
            get;
            set;
        }
        public double BuyPrice
        {
            get;
            set;
        }
        public int SellVolume
        {
            get;
            set;
        }
        public double SellPrice
        {
            get;
            set;
        }
    }
}
