/*
 * Base of the per-account client algos (AlgoType 1..9): id, type, status and times, the display
 * texts the algo list binds to, the run log, and the status hook the engine reports go through.
 */
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using VellaTro.dll;
using VellaTro.tdcore.algo;
using VellaTro.utility;

namespace VellaTro.tdcore
{
    /// <summary>
    /// Subclasses serialize OptIn; the base adds Status and the two times under the JSON names
    /// CreateTime / UpdateTime that the JSON constructors read back.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public abstract class AlgoBase : INotifyPropertyChanged
    {
        protected long _algoId;
        protected ObservableCollection<AlgoExecLog> _execLogList = new ObservableCollection<AlgoExecLog>();

        private readonly AlgoType _algoType;
        private int _status;
        private int _createSec;
        private int _updateSec;
        private string _codeInfo;
        private string _directInfo;
        private string _offsetInfo;
        private string _buyInfo;
        private string _sellInfo;
        private string _priceInfo;
        private string _tradeInfo;
        private double _openProfit;
        private double _profit;
        private double _profitOpenPrice;
        private double _loseOpenPrice;

        public event PropertyChangedEventHandler PropertyChanged;

        protected AlgoBase(AlgoType type)
        {
            _algoType = type;
        }

        public AlgoType AlgoType
        {
            get { return _algoType; }
        }

        /// <summary>
        /// Name of the algo kind as the metadata table gives it.
        /// </summary>
        public string AlgoName
        {
            get { return AlgoManager.GetAlgoTypeName(_algoType); }
        }

        public long GetID()
        {
            return _algoId;
        }

        public void SetID(long algoId)
        {
            _algoId = algoId;
            SendPropertyChanged("StrategyID");
        }

        /// <summary>
        /// The id the engine gave the algo, as shown in window titles and the list.
        /// </summary>
        public long StrategyID
        {
            get { return _algoId; }
        }

        /// <summary>
        /// Display status code (0 = 就绪, see Helper.getAlgoStatusString).
        /// </summary>
        [JsonProperty]
        public int Status
        {
            get { return _status; }
            set
            {
                if (_status != value)
                {
                    _status = value;
                    SendPropertyChanged("Status");
                    SendPropertyChanged("StatusInfo");
                }
            }
        }

        public string StatusInfo
        {
            get { return Helper.getAlgoStatusString(_status); }
        }

        [JsonProperty("CreateTime")]
        public int CreateSec
        {
            get { return _createSec; }
            set
            {
                if (_createSec != value)
                {
                    _createSec = value;
                    SendPropertyChanged("CreateSec");
                }
            }
        }

        [JsonProperty("UpdateTime")]
        public int UpdateSec
        {
            get { return _updateSec; }
            set
            {
                if (_updateSec != value)
                {
                    _updateSec = value;
                    SendPropertyChanged("UpdateSec");
                }
            }
        }

        public ObservableCollection<AlgoExecLog> ExecLogList
        {
            get { return _execLogList; }
        }

        public string CodeInfo
        {
            get { return _codeInfo; }
            set { _codeInfo = value; SendPropertyChanged("CodeInfo"); }
        }

        public string DirectInfo
        {
            get { return _directInfo; }
            set { _directInfo = value; SendPropertyChanged("DirectInfo"); }
        }

        public string OffsetInfo
        {
            get { return _offsetInfo; }
            set { _offsetInfo = value; SendPropertyChanged("OffsetInfo"); }
        }

        public string BuyInfo
        {
            get { return _buyInfo; }
            set { _buyInfo = value; SendPropertyChanged("BuyInfo"); }
        }

        public string SellInfo
        {
            get { return _sellInfo; }
            set { _sellInfo = value; SendPropertyChanged("SellInfo"); }
        }

        public string PriceInfo
        {
            get { return _priceInfo; }
            set { _priceInfo = value; SendPropertyChanged("PriceInfo"); }
        }

        public string TradeInfo
        {
            get { return _tradeInfo; }
            set { _tradeInfo = value; SendPropertyChanged("TradeInfo"); }
        }

        /// <summary>
        /// Floating profit of the open volume at the last price.
        /// </summary>
        public double OpenProfit
        {
            get { return _openProfit; }
            set
            {
                if (_openProfit != value)
                {
                    _openProfit = value;
                    SendPropertyChanged("OpenProfit");
                }
            }
        }

        /// <summary>
        /// Closed profit the engine reports; double.MaxValue means none.
        /// </summary>
        public double Profit
        {
            get { return _profit; }
            set
            {
                if (_profit != value)
                {
                    _profit = value;
                    SendPropertyChanged("Profit");
                }
            }
        }

        /// <summary>
        /// Price of the next add-on open with the trend (顺势加仓价).
        /// </summary>
        public double ProfitOpenPrice
        {
            get { return _profitOpenPrice; }
            set
            {
                if (_profitOpenPrice != value)
                {
                    _profitOpenPrice = value;
                    SendPropertyChanged("ProfitOpenPrice");
                }
            }
        }

        /// <summary>
        /// Price of the next add-on open against the trend (逆势加仓价).
        /// </summary>
        public double LoseOpenPrice
        {
            get { return _loseOpenPrice; }
            set
            {
                if (_loseOpenPrice != value)
                {
                    _loseOpenPrice = value;
                    SendPropertyChanged("LoseOpenPrice");
                }
            }
        }

        /// <summary>
        /// Fills the display texts from the parameters (after create, load or update).
        /// </summary>
        public abstract void InitUIData();

        public abstract AlgoBase CloneAlgo();

        /// <summary>
        /// Copies the parameters onto dst, which must be of the same class.
        /// </summary>
        public abstract void Copy(AlgoBase dst);

        /// <summary>
        /// Accepts only a report for this algo; subclasses read their status struct after this
        /// returns true.
        /// </summary>
        public virtual bool UpdateStatus(UIAlgoStatus algoStatus)
        {
            return algoStatus != null && algoStatus.AlgoID == _algoId;
        }

        /// <summary>
        /// An order the algo placed changed; it goes into the run log.
        /// </summary>
        public virtual void UpdateOrder(UIOrderData order)
        {
            _execLogList.Add(new AlgoExecLog
            {
                UpdateTime = Helper.timestampToString(Helper.getCurrentSec()),
                Message = String.Format("委托 {0} {1} {2} {3} @{4}{5}", order.id, order.code, Helper.GetDirect(order.isBuy == 1),
                    Helper.GetOffsetName((OrderOffset)order.offset), order.price, order.isCompleted() ? " 已完成" : "")
            });
        }

        /// <summary>
        /// A trade of the algo's orders; it goes into the run log.
        /// </summary>
        public virtual void UpdateTrade(UITradeData trade)
        {
            _execLogList.Add(new AlgoExecLog
            {
                UpdateTime = Helper.timestampToString(Helper.getCurrentSec()),
                Message = String.Format("成交 {0} {1} {2} {3}@{4}", trade.code, Helper.GetDirect(trade.isBuy == 1),
                    Helper.GetOffsetName((OrderOffset)trade.offset), trade.vol, trade.price)
            });
        }

        protected void SendPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// "数量@均价", empty while nothing has traded on that side.
        /// </summary>
        protected string GetPQString(double avgPrice, int vol)
        {
            if (vol == 0)
            {
                return "";
            }
            return String.Format("{0}@{1}", vol, Math.Round(avgPrice, 4));
        }

        /// <summary>
        /// Display status (Helper.getAlgoStatusString) of the engine's status code, as UIAlgoEX maps
        /// it: 2 完成 is 7, 3 停止 is 6, 4 暂停 is 8, and an unknown code shows as running.
        /// </summary>
        protected static int ToDisplayStatus(int engineStatus)
        {
            switch (engineStatus)
            {
                case 0: return 0;
                case 2: return 7;
                case 3: return 6;
                case 4: return 8;
                default: return 1;
            }
        }

        protected void SetSingleInfo(string code, bool isBuy, int offsetFlag)
        {
            CodeInfo = code;
            DirectInfo = Helper.GetDirect(isBuy);
            OffsetInfo = Helper.GetOffsetName((OrderOffset)offsetFlag);
        }
    }
}
