/*
 * Client-side model of one UA3 strategy: it holds the user's settings, serialized by Json.NET, and
 * mirrors the state reported by the native engine. It is built either from a JSON string or
 * through CloneAlgo, which copies the settings onto a fresh instance. UpdateStatus turns each
 * native report into display fields, a position price and an execution log entry. While the
 * strategy runs, it keeps one market subscription whose ticks feed UpdateMarket, which computes
 * floating profit on the main thread. Code must be set first, because its setter resolves the
 * instrument that the Code getter, UpdateStatus and UpdateMarket all read.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using VellaTro.dll;
using static VellaTro.dll.AlvofenDll;
using VellaTro.utility;

namespace VellaTro.tdcore.algo.model
{
    [JsonObject(MemberSerialization.OptIn)]
    public class UIMUA3Algo : AlgoBase
    {
        /// <summary>
        /// Resolved from SystemData whenever Code is set. It supplies the instrument code and the
        /// volume multiple.
        /// </summary>
        private UIInstrumentData m_instrument;
        /// <summary>
        /// Live market subscription. It is replaced on each running status report and disposed when
        /// UpdateMarket finds nothing open.
        /// </summary>
        private MarketSubscriber m_codeUnit;

        private bool _isBuy;
        private int _vol;
        private int _orderPriceType;
        private double _orderPriceValue;
        private int _orderMaxVol;
        private int _orderTimeout;
        private double _maxSaveDistance;
        private double _openPrice;
        private int _alreadyOpenTimes;
        private int _positionVolume;
        private double _positionPrice;

        /// <summary>
        /// Used by CloneAlgo. It leaves every setting at its default and m_instrument unset until
        /// Code is assigned.
        /// </summary>
        public UIMUA3Algo()
            :
            base(AlgoType.ALGO_UA3)
        {

        }

        /// <summary>
        /// A required key that is absent makes the constructor throw. Only AlgoID, CreateTime,
        /// UpdateTime and OpenCond are optional. Most numbers go through Helper conversions of
        /// their string form, and ExchId is not read here.
        /// </summary>
        public UIMUA3Algo(string algoJson)
            :
            base(AlgoType.ALGO_UA3)
        {
            JObject algoObj = JObject.Parse(algoJson);
            // A missing AlgoID gives 0.
            this.AlgoId = algoObj.ContainsKey("AlgoID") ? (long)algoObj["AlgoID"] : 0;
            this.AccId = algoObj["AccId"].ToString();
            this.Code = algoObj["Code"].ToString();
            this.IsBuy = (bool)algoObj["IsBuy"];
            this.Vol = (int)algoObj["Vol"];
            this.OrderPriceType = (int)algoObj["OrderPriceType"];
            this.OrderPriceValue = Helper.toDouble(algoObj["OrderPriceValue"].ToString());
            this.OrderMaxVol = Helper.toInt(algoObj["OrderMaxVol"].ToString());
            this.OrderTimeout = Helper.toInt(algoObj["OrderTimeout"].ToString());
            // Missing timestamps default to 0.
            this.CreateSec = algoObj.ContainsKey("CreateTime") ? Helper.toInt(algoObj["CreateTime"].ToString()) : 0;
            this.UpdateSec = algoObj.ContainsKey("UpdateTime") ? Helper.toInt(algoObj["UpdateTime"].ToString()) : 0;

            this.StopProfitPoint = Helper.toInt(algoObj["StopProfitPoint"].ToString());
            this.StopLossPoint = Helper.toInt(algoObj["StopLossPoint"].ToString());
            this.MoveProfitPoint = Helper.toInt(algoObj["MoveProfitPoint"].ToString());
            this.SaveProfitPoint = Helper.toInt(algoObj["SaveProfitPoint"].ToString());
            // Stored as a magnitude, so -5 and 5 both give 5.
            this.MaxSaveDistance = Math.Abs(Helper.toDouble(algoObj["MaxSaveDistance"].ToString()));

            this.ProfitAddOpenPoint = Helper.toInt(algoObj["ProfitAddOpenPoint"].ToString());
            this.ProfitAddOpenLevel = Helper.toInt(algoObj["ProfitAddOpenLevel"].ToString());
            this.ProfitAddOpenVolRate = Helper.toDouble(algoObj["ProfitAddOpenVolRate"].ToString());

            this.LossAddOpenPoint = Helper.toInt(algoObj["LossAddOpenPoint"].ToString());
            this.LossAddOpenLevel = Helper.toInt(algoObj["LossAddOpenLevel"].ToString());
            this.LossAddOpenVolRate = Helper.toDouble(algoObj["LossAddOpenVolRate"].ToString());

            // Without OpenCond, the value defaults to 1 for a buy and 0 for a sell. This is why
            // IsBuy must be assigned earlier.
            this.OpenCond = algoObj.ContainsKey("OpenCond") ? Helper.toInt(algoObj["OpenCond"].ToString()) : (this.IsBuy ? 1 : 0);
            this.OpenCondType = Helper.toInt(algoObj["OpenCondType"].ToString());
            this.OpenCondValue = Helper.toDouble(algoObj["OpenCondValue"].ToString());
            this.OpenCondValueUnit = Helper.toInt(algoObj["OpenCondValueUnit"].ToString());
        }

        /// <summary>
        /// Passes the code, the direction and a zero to SetSingleInfo, so Code must already
        /// resolve.
        /// </summary>
        public override void InitUIData()
        {
            SetSingleInfo(this.Code, this.IsBuy, 0);
        }

        /// <summary>
        /// The clone keeps the settings but gets the current time as CreateSec. It receives no
        /// AlgoId, UpdateSec or reported state.
        /// </summary>
        public override AlgoBase CloneAlgo()
        {
            UIMUA3Algo algo = new UIMUA3Algo();
            Copy(algo);
            return algo;
        }

        public override void Copy(AlgoBase dst)
        {
            // The cast throws InvalidCastException if dst is another AlgoBase subtype. Code is
            // copied through its setter, so the instrument is looked up again.
            UIMUA3Algo algo = (UIMUA3Algo)dst;
            algo.AccId = this.AccId;
            algo.ExchId = this.ExchId;
            algo.Code = this.Code;
            algo.IsBuy = this.IsBuy;
            algo.Vol = this.Vol;
            algo.OrderPriceType = this.OrderPriceType;
            algo.OrderPriceValue = this.OrderPriceValue;
            algo.OrderMaxVol = this.OrderMaxVol;
            algo.OrderTimeout = this.OrderTimeout;
            algo.CreateSec = Helper.getCurrentSec();
            algo.StopProfitPoint = this.StopProfitPoint;
            algo.StopLossPoint = this.StopLossPoint;
            algo.MoveProfitPoint = this.MoveProfitPoint;
            algo.SaveProfitPoint = this.SaveProfitPoint;
            algo.MaxSaveDistance = this.MaxSaveDistance;

            algo.ProfitAddOpenPoint = this.ProfitAddOpenPoint;
            algo.ProfitAddOpenLevel = this.ProfitAddOpenLevel;
            algo.ProfitAddOpenVolRate = this.ProfitAddOpenVolRate;

            algo.LossAddOpenPoint = this.LossAddOpenPoint;
            algo.LossAddOpenLevel = this.LossAddOpenLevel;
            algo.LossAddOpenVolRate = this.LossAddOpenVolRate;

            algo.OpenCond = this.OpenCond;
            algo.OpenCondType = this.OpenCondType;
            algo.OpenCondValue = this.OpenCondValue;
            algo.OpenCondValueUnit = this.OpenCondValueUnit;
        }

        public override bool UpdateStatus(UIAlgoStatus algoStatus)
        {
            // A report rejected by the base class leaves every field unchanged.
            if (!base.UpdateStatus(algoStatus)) return false;

            TrendAlgoA3Status algoData = algoStatus.GetInfoObject<TrendAlgoA3Status>();
            this.UpdateSec = algoData.updateSec;

            double sellCost, buyCost, outPrice;
            // Maps the native status to the display Status. 0 stays 0; 1 maps stages 0 to 4 onto 1
            // to 5, with an unknown stage giving 1; 2 becomes 7, 3 becomes 6 and 4 becomes 8; any
            // other status gives 1.
            switch (algoData.status)
            {
                case 0: this.Status = 0; break;
                case 1: {
                        switch (algoData.stages)
                        {
                            case 0: this.Status = 1; break;
                            case 1: this.Status = 2; break;
                            case 2: this.Status = 3; break;
                            case 3: this.Status = 4; break;
                            case 4: this.Status = 5; break;
                            default: this.Status = 1; break;
                        }

                        // Every running report disposes the old subscription before creating a new
                        // one, so at most one stays live. Its ticks are forwarded to the main
                        // thread.
                        if (m_codeUnit != null)
                        {
                            m_codeUnit.Dispose();
                        }
                        m_codeUnit = new MarketSubscriber(m_instrument, (data) => {
                            Helper.ExecInMain(() => { this.UpdateMarket(data); });
                        });
                    }; break;
                case 2: this.Status = 7; break;
                case 3: this.Status = 6; break;
                case 4: this.Status = 8; break;
                default: this.Status = 1; break;
            }
            this.OpenPrice = algoData.openPrice;
            this.ProfitOpenPrice = algoData.profitAddOpenPrice;
            this.LoseOpenPrice = algoData.lossAddOpenPrice;
            this.AlreadyOpenTimes = algoData.alreadyOpenTimes;
            this.ProfitAppendTimes = algoData.profitAppendTimes;
            this.LossAppendTimes = algoData.lossAppendTimes;
            this.AbandonAppendTimes = algoData.abandonAppendTimes;
            this.ProfitTimes = algoData.profitTimes;
            this.LossTimes = algoData.lossTimes;
            // The raw sums and averages are kept because UpdateMarket needs them between reports.
            this.BuyVolume = algoData.buySumVol;
            this.BuyPrice = algoData.buyAvg;
            this.SellVolume = algoData.sellSumVol;
            this.SellPrice = algoData.sellAvg;
            // Net lots regardless of side: buying 3 and selling 1 gives 2.
            this.PositionVolume = Math.Abs(algoData.buySumVol - algoData.sellSumVol);

            // PositionPrice reads _positionVolume, so PositionVolume must be set first. Example
            // with IsBuy, buy 3 at 100, sell 1 at 110, multiple 10 and profitAmount 0: buyCost is
            // 3000, sellCost is 1100 and outPrice is 1900, so PositionPrice is 1900 / 2 / 10 = 95.
            // A profitAmount of double.MaxValue counts as 0, and a flat position gives 0 instead
            // of dividing by zero.
            sellCost = algoData.sellAvg * algoData.sellSumVol * m_instrument.volumeMultiple;
            buyCost = algoData.buyAvg * algoData.buySumVol * m_instrument.volumeMultiple;
            outPrice = ((this.IsBuy ? 1 : -1) * (buyCost + (algoData.profitAmount == double.MaxValue ? 0 : algoData.profitAmount) - sellCost));
            this.PositionPrice = _positionVolume == 0 ? 0 : outPrice / _positionVolume / m_instrument.volumeMultiple;

            this.SellInfo = GetPQString(algoData.sellAvg, algoData.sellSumVol);
            this.BuyInfo = GetPQString(algoData.buyAvg, algoData.buySumVol);
            this.Profit = algoData.profitAmount;

            this.PriceInfo = String.Format("开仓价 {0}", OpenPrice);
            this.TradeInfo = String.Format("开仓数 {0}", AlreadyOpenTimes);

            // One log entry is added for each accepted report, labelled with the stage text from
            // getStagesText.
            _execLogList.Add(new AlgoExecLog()
            {
                UpdateTime = Helper.timestampToString(this.UpdateSec),
                Message = String.Format("[{0}] 开仓价 {1}, 顺势/逆势 {2}/{3}, 卖量/买量 {4}/{5}, 加仓次数 {6}", this.getStagesText(algoData.stages), OpenPrice, ProfitOpenPrice, LoseOpenPrice, algoData.sellSumVol, algoData.buySumVol, AlreadyOpenTimes)
            });
            return true;
        }

        private void UpdateMarket(UIMarketData data)
        {
            // Ready (0), paused (8), finished (7), stopped (6) or flat strategies have no floating
            // profit, so the market feed is released and the value is cleared.
            if (this.Status == 0 || this.Status == 8 || this.Status == 7 || this.Status == 6 || this.SellVolume == this.BuyVolume)
            {
                if (m_codeUnit != null)
                {
                    m_codeUnit.Dispose();
                }
                OpenProfit = 0;
                return;
            }

            // Example with buy 3 at 100, sell 1 at 110 and last price 105: 1 × 5 + 3 × 5 = 20, and
            // a multiple of 10 gives 200. Profit is then subtracted from that, unless Profit is
            // double.MaxValue.
            double openDuration = this.SellVolume * (this.SellPrice - data.LastPrice) + this.BuyVolume * (data.LastPrice - this.BuyPrice);
            double openProfit = openDuration * m_instrument.volumeMultiple;
            OpenProfit = this.Profit == double.MaxValue ? openProfit : openProfit - this.Profit;
        }

        /// <summary>
        /// Stages 0 to 4 each have their own label; any other value gets a default label.
        /// </summary>
        private String getStagesText(int stages)
        {
            switch (stages)
            {
                case 0: return "开仓";
                case 1: return "顺势加仓";
                case 2: return "逆势加仓";
                case 3: return "止盈";
                case 4: return "止损";
            }
            return "准备";
        }

        /// <summary>
        /// A plain pass-through to _algoId, with no change notification.
        /// </summary>
        [JsonProperty]
        public long AlgoId
        {
            get
            {
                return _algoId;
            }
            set
            {
                _algoId = value;
            }
        }

        [JsonProperty]
        public String AccId { set; get; }
        /// <summary>
        /// Not read by the JSON constructor; only Copy and outside assignments set it.
        /// </summary>
        [JsonProperty]
        public int ExchId { set; get; }
        /// <summary>
        /// The getter reads m_instrument.code, so it throws if Code was never set or if the lookup
        /// left m_instrument null.
        /// </summary>
        [JsonProperty]
        public string Code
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
        [JsonProperty]
        public bool IsBuy
        {
            get
            {
                return _isBuy;
            }
            set
            {
                if (_isBuy != value)
                {
                    _isBuy = value;
                    // A direction change refreshes views bound to IsBuy.
                    this.SendPropertyChanged("IsBuy");
                }
            }
        }
        /// <summary>
        /// Like the other backed setters here, this sends a notification only when the value
        /// changes. UpdateStatus assigning the same value on each report raises nothing.
        /// </summary>
        [JsonProperty]
        public int Vol
        {
            get
            {
                return _vol;
            }
            set
            {
                if (_vol != value)
                {
                    _vol = value;
                    this.SendPropertyChanged("Vol");
                }
            }
        }
        [JsonProperty]
        public int OrderPriceType
        {
            get
            {
                return _orderPriceType;
            }
            set
            {
                if (_orderPriceType != value)
                {
                    _orderPriceType = value;
                    this.SendPropertyChanged("OrderPriceType");
                }
            }
        }
        /// <summary>
        /// Compared by exact double equality, so any tiny difference counts as a change.
        /// </summary>
        [JsonProperty]
        public double OrderPriceValue
        {
            get
            {
                return _orderPriceValue;
            }
            set
            {
                if (_orderPriceValue != value)
                {
                    _orderPriceValue = value;
                    this.SendPropertyChanged("OrderPriceValue");
                }
            }
        }
        [JsonProperty]
        public int OrderMaxVol
        {
            get
            {
                return _orderMaxVol;
            }
            set
            {
                if (_orderMaxVol != value)
                {
                    _orderMaxVol = value;
                    this.SendPropertyChanged("OrderMaxVol");
                }
            }
        }
        [JsonProperty]
        public int OrderTimeout
        {
            get
            {
                return _orderTimeout;
            }
            set
            {
                if (_orderTimeout != value)
                {
                    _orderTimeout = value;
                    this.SendPropertyChanged("OrderTimeout");
                }
            }
        }
        /// <summary>
        /// Auto-properties such as this one raise no change notification when set.
        /// </summary>
        [JsonProperty]
        public int StopProfitPoint { set; get; }

        [JsonProperty]
        public int StopLossPoint { set; get; }

        [JsonProperty]
        public int MoveProfitPoint { set; get; }

        [JsonProperty]
        public int SaveProfitPoint { set; get; }

        [JsonProperty]
        public double MaxSaveDistance
        {
            get
            {
                return _maxSaveDistance;
            }
            set
            {
                if (_maxSaveDistance != value)
                {
                    _maxSaveDistance = value;
                    this.SendPropertyChanged("MaxSaveDistance");
                }
            }
        }

        [JsonProperty]
        public int ProfitAddOpenPoint { set; get; }
        [JsonProperty]
        public int ProfitAddOpenLevel { set; get; }
        [JsonProperty]
        public double ProfitAddOpenVolRate { set; get; }

        [JsonProperty]
        public int LossAddOpenPoint { set; get; }
        [JsonProperty]
        public int LossAddOpenLevel { set; get; }
        [JsonProperty]
        public double LossAddOpenVolRate { set; get; }

        [JsonProperty]
        public int OpenCond { set; get; }
        [JsonProperty]
        public int OpenCondType { set; get; }
        [JsonProperty]
        public double OpenCondValue { set; get; }
        [JsonProperty]
        public int OpenCondValueUnit { set; get; }

        /// <summary>
        /// Set from each status report and read by the price and log strings built in UpdateStatus.
        /// </summary>
        public double OpenPrice
        {
            get
            {
                return _openPrice;
            }
            set
            {
                if (_openPrice != value)
                {
                    _openPrice = value;
                    this.SendPropertyChanged("OpenPrice");
                }
            }
        }

        /// <summary>
        /// Shown as the count in TradeInfo and in the log message.
        /// </summary>
        public int AlreadyOpenTimes
        {
            get
            {
                return _alreadyOpenTimes;
            }
            set
            {
                if (_alreadyOpenTimes != value)
                {
                    _alreadyOpenTimes = value;
                    this.SendPropertyChanged("AlreadyOpenTimes");
                }
            }
        }

        /// <summary>
        /// Counters refreshed on every report, with no change notification.
        /// </summary>
        public int ProfitAppendTimes { set; get; }
        public int LossAppendTimes { set; get; }
        public int AbandonAppendTimes { set; get; }

        public int ProfitTimes { set; get; }
        public int LossTimes { set; get; }

        /// <summary>
        /// Never negative, because it is the absolute difference between bought and sold volume.
        /// </summary>
        public int PositionVolume
        {
            get
            {
                return _positionVolume;
            }
            set
            {
                if (_positionVolume != value)
                {
                    _positionVolume = value;
                    this.SendPropertyChanged("PositionVolume");
                }
            }
        }

        /// <summary>
        /// Average price per lot of the net position, or 0 when flat.
        /// </summary>
        public double PositionPrice
        {
            get
            {
                return _positionPrice;
            }
            set
            {
                if (_positionPrice != value)
                {
                    _positionPrice = value;
                    this.SendPropertyChanged("PositionPrice");
                }
            }
        }

        /// <summary>
        /// Sums and averages from the last report. UpdateMarket uses them for floating profit and
        /// treats equal buy and sell volume as flat.
        /// </summary>
        public int BuyVolume { set; get; }
        public double BuyPrice { set; get; }
        public int SellVolume { set; get; }
        public double SellPrice { set; get; }
    }
}
