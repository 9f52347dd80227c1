/*
 * Holds the settings and running fill totals of one conditional algo on one instrument, and
 * recomputes its profit from live market prices. A caller first sets Code, which looks up the
 * instrument, then calls Init to attach a market source. Init also asks AlvofenDll to subscribe to
 * the code. For a combination instrument the source is a two-leg subscriber, and for a plain one
 * it is an observer on the future market pool. Status updates from CondInstManager write the buy
 * and sell totals that the price callbacks use to mark the open position to the last price.
 * Dispose releases whichever source Init attached.
 */
using VellaTro.dll;
using VellaTro.tdcore;
using VellaTro.utility;
using System.Windows.Controls;
using zaldenex.core;
using zaldenex.ui_algo.grid_object;

namespace zaldenex.ui_algo.simple
{
    public class CondInst : InstObjectBase
    {
        /// <summary>
        /// Reads the looked-up instrument, so it, Code and Leg1DotLen need Code to have been set
        /// first.
        /// </summary>
        public string GroupId
        {
            get
            {
                return Instrument.code;
            }
        }
        #region 字段
        public UIInstrumentData Instrument;
        /// <summary>
        /// 产品名称
        /// </summary>
        public string ProductName { get; set; }
        /// <summary>
        /// Setting Code stores the instrument found by SystemData.Current.findInst, not the string
        /// itself, and the getter reads the code back from that instrument.
        /// </summary>
        public string Code
        {
            get
            {
                return Instrument.code;
            }

            set
            {
                Instrument = SystemData.Current.findInst(value);
            }
        }
        public int Leg1DotLen
        {
            get
            {
                return Instrument.dotLen;
            }
        }
        private double _leg1LastPrice = 0;
        public double Leg1LastPrice
        {
            get
            {
                return _leg1LastPrice;
            }
            set
            {
                // Every property setter in this class goes through the base class's Set with the
                // backing field.
                Set(ref _leg1LastPrice, value);
            }
        }
        private string _leg1LastTime = null;
        public string Leg1LastTime
        {
            get
            {
                return _leg1LastTime;
            }
            set
            {
                Set(ref _leg1LastTime, value);
            }
        }
        private int _volUnit = 0;
        public int VolUnit
        {
            get
            {
                return _volUnit;
            }
            set
            {
                Set(ref _volUnit, value);
            }
        }

        private int _groupCount = 0;
        public int GroupCount
        {
            get
            {
                return _groupCount;
            }
            set
            {
                Set(ref _groupCount, value);
            }
        }
        private bool _isBuy = false;
        public bool IsBuy
        {
            get
            {
                return _isBuy;
            }
            set
            {
                Set(ref _isBuy, value);
            }
        }
        public FutTradeAccount TradeAccount { get; set; }
        private int _openPriceType = 0;
        public int OpenPriceType
        {
            get
            {
                return _openPriceType;
            }
            set
            {
                Set(ref _openPriceType, value);
            }
        }
        private double _openPriceValue = 0;
        public double OpenPriceValue
        {
            get
            {
                return _openPriceValue;
            }
            set
            {
                Set(ref _openPriceValue, value);
            }
        }
        private int _openAddTicks = 0;
        public int OpenAddTicks
        {
            get
            {
                return _openAddTicks;
            }
            set
            {
                Set(ref _openAddTicks, value);
            }
        }
        private int _submitTimeout = 0;
        public int SubmitTimeout
        {
            get
            {
                return _submitTimeout;
            }
            set
            {
                Set(ref _submitTimeout, value);
            }
        }
        private int _openCond = 0;
        public int OpenCond
        {
            get
            {
                return _openCond;
            }
            set
            {
                Set(ref _openCond, value);
            }
        }

        private double _openThreshold = 0;
        /// <summary>
        /// 开仓价差 核心参数
        /// </summary>
        public double OpenThreshold
        {
            get
            {
                return _openThreshold;
            }
            set
            {
                Set(ref _openThreshold, value);
            }
        }
        private int _openThresholdWidth = 0;
        /// <summary>
        /// 开仓阈值波动
        /// </summary>

        public int OpenThresholdWidth
        {
            get
            {
                return _openThresholdWidth;
            }
            set
            {
                Set(ref _openThresholdWidth, value);
            }
        }
        private double _stopProfitValue = 0;
        public double StopProfitValue
        {
            get
            {
                return _stopProfitValue;
            }
            set
            {
                Set(ref _stopProfitValue, value);
            }
        }
        private double _stopLoseValue = 0;
        public double StopLoseValue
        {
            get
            {
                return _stopLoseValue;
            }
            set
            {
                Set(ref _stopLoseValue, value);
            }
        }

        /// <summary>
        /// BuyVol, BuyAmount, SellVol and SellAmount are cumulative fill totals written by
        /// CondInstManager.UpdateStatus, and the profit formulas read their backing fields
        /// directly.
        /// </summary>
        private int _buyVol;
        public int BuyVol
        {
            get
            {
                return _buyVol;
            }
            set
            {
                Set(ref _buyVol, value);
            }
        }
        private double _buyAmount;
        public double BuyAmount
        {
            get
            {
                return _buyAmount;
            }
            set
            {
                Set(ref _buyAmount, value);
            }
        }
        private double _buyAvg = 0;
        public double BuyAvg
        {
            get
            {
                return _buyAvg;
            }
            set
            {
                Set(ref _buyAvg, value);
            }
        }
        private int _sellVol;
        public int SellVol
        {
            get
            {
                return _sellVol;
            }
            set
            {
                Set(ref _sellVol, value);
            }
        }
        private double _sellAmount;
        public double SellAmount
        {
            get
            {
                return _sellAmount;
            }
            set
            {
                Set(ref _sellAmount, value);
            }
        }
        private double _sellAvg = 0;
        public double SellAvg
        {
            get
            {
                return _sellAvg;
            }
            set
            {
                Set(ref _sellAvg, value);
            }
        }

        private double _profit = 0;
        public double Profit
        {
            get
            {
                return _profit;
            }
            set
            {
                Set(ref _profit, value);
            }
        }
        #endregion

        /// <summary>
        /// Must follow the Code setter, since both branches read Instrument; a combination resolves
        /// both legs and subscribes to them, while a plain instrument gets its product name and a
        /// pool observer.
        /// </summary>
        public override void Init()
        {
            // ProductName is left unset on the combination path.
            if (Instrument.IsComb)
            {
                this._legs[0] = SystemData.Current.findInst(Instrument.Leg1Sym);
                this._legs[1] = SystemData.Current.findInst(Instrument.Leg2Sym);
                this._combMarketSubscriber = new BaseCombMarketSubscriber(Instrument.Leg1Sym, this.UpdateCombLeg1Market, Instrument.Leg2Sym, this.UpdateCombLeg2Market, this.OnUpdateCombMarket);
            }
            else
            {
                UIProductData productData = null;
                // Falls back to the raw product id as the display name when the product map has no
                // entry for it.
                if (SystemData.Current.ProductMap().TryGetValue(Instrument.productID, out productData))
                {
                    this.ProductName = productData._data.productName;
                }
                else
                {
                    this.ProductName = Instrument.productID;
                }




                // The observer handle is kept so Dispose can unregister it; the UpdateLeg1Market
                // callback then runs on every price change.
                this._marketData = SystemData.Current.FutureMarketPool.Find(Instrument.code);
                _mdObserver = _marketData.Observer.registry(UpdateLeg1Market);
            }
            AlvofenDll.subscribe(Instrument.code, 1);
        }

        /// <summary>
        /// Releases only the source matching the branch Init took, so calling it before Init leaves
        /// nothing to release.
        /// </summary>
        public override void Dispose()
        {
            if (Instrument.IsComb)
            {
                this._combMarketSubscriber.Dispose();
            }
            else
            {
                _mdObserver.dispose();
            }
        }

        /// <summary>
        /// Holds the two resolved legs of a combination; slot 0 supplies the volume multiple for
        /// combination profit.
        /// </summary>
        private UIInstrumentData[] _legs = new UIInstrumentData[2];
        //Market Data
        /// <summary>
        /// 主行情数据
        /// </summary>
        private UIMarketData _marketData;
        BaseCombMarketSubscriber _combMarketSubscriber;
        //Market Data Observer
        ObjectSubscriber<UIMarketData>.Observer _mdObserver;

        /// <summary>
        /// Runs the update through Helper.ExecInMain, then values the open net position at the last
        /// price. With 3 sold for 300, 1 bought for 95, last price 100 and multiple 10, profit is
        /// (300 − 2×100 − 95)×10 = 50.
        /// </summary>
        public void UpdateLeg1Market(UIMarketData market)
        {
            Helper.ExecInMain(() =>
          {
              this.Leg1LastTime = market.LastUpdateTime;
              this.Leg1LastPrice = market.LastPrice;
              if (_sellVol > _buyVol)
              {
                  // More sold than bought: the open short of (sell − buy) lots is valued as if
                  // bought back at the last price.
                  this.Profit = ((this._sellAmount - (_sellVol - _buyVol) * _leg1LastPrice - this._buyAmount) * Instrument.volumeMultiple);
              }
              else if (_buyVol > _sellVol)
              {
                  // More bought than sold: the open long is valued as if sold at the last price; 2
                  // bought for 190 with last 100 and multiple 10 give (0 + 200 − 190)×10 = 100.
                  this.Profit = ((this._sellAmount + (_buyVol - _sellVol) * _leg1LastPrice - this._buyAmount) * Instrument.volumeMultiple);
              }
              else
              {
                  // When the two volumes match, profit is the amount difference times the
                  // multiple, with no price term.
                  this.Profit = ((this._sellAmount - this._buyAmount) * Instrument.volumeMultiple);
              }
          });

        }
        /// <summary>
        /// Uses the combination's own LastPrice and leg 0's volume multiple in the same three-way
        /// formula as UpdateLeg1Market.
        /// </summary>
        void OnUpdateCombMarket(BaseCombMarketSubscriber market)
        {
            // Returns early until Init has assigned the subscriber field.
            if (_combMarketSubscriber == null)
            {
                return;
            }
            Helper.ExecInMain(() =>
            {
                this.Leg1LastPrice = market.LastPrice;
                if (_sellVol > _buyVol)
                {
                    this.Profit = ((this._sellAmount - (_sellVol - _buyVol) * _leg1LastPrice - this._buyAmount) * _legs[0].volumeMultiple);
                }
                else if (_buyVol > _sellVol)
                {
                    this.Profit = ((this._sellAmount + (_buyVol - _sellVol) * _leg1LastPrice - this._buyAmount) * _legs[0].volumeMultiple);
                }
                else
                {
                    this.Profit = ((this._sellAmount - this._buyAmount) * _legs[0].volumeMultiple);
                }
            });
        }
        /// <summary>
        /// Both leg callbacks write the same Leg1LastTime, so it shows the time of whichever leg
        /// updated last.
        /// </summary>
        public void UpdateCombLeg1Market(UIMarketData market)
        {
            Helper.ExecInMain(() =>
            {
                this.Leg1LastTime = market.LastUpdateTime;

            });

        }
        public void UpdateCombLeg2Market(UIMarketData market)
        {
            Helper.ExecInMain(() =>
            {
                this.Leg1LastTime = market.LastUpdateTime;
            });
        }
    }

}
