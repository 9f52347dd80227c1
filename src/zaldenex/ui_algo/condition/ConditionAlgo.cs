/*
 * Holds the settings and running statistics of one conditional order on a single or combination
 * instrument, and exposes each value as a property. Code looks up the instrument, and Init must be
 * called after that. Init either builds a combination subscriber over both legs or registers an
 * observer on the single instrument's market data, then subscribes the code through AlvofenDll.
 * Market callbacks refresh the last price and time and recompute Profit from the buy and sell
 * totals. Dispose releases whichever subscriber or observer Init created for the same mode.
 */
using Newtonsoft.Json;
using VellaTro.tdcore;
using VellaTro.utility;
using VellaTro.dll;
using Newtonsoft.Json.Linq;
using zaldenex.core;

namespace zaldenex.ui_algo.condition
{
    public class ConditionAlgo : VerifyViewModelBase
    {
        /// <summary>
        /// Must be set, usually through Code, before GroupId, Code's getter, Leg1DotLen, Init,
        /// Dispose or any market callback is used, since each of them reads it without a null
        /// check.
        /// </summary>
        public UIInstrumentData Instrument;

        /// <summary>
        /// Latest price used by the Profit formulas; for a combination it is the combination
        /// subscriber's LastPrice, not either leg's own price.
        /// </summary>
        double _leg1LastPrice = 0.0;

        /// <summary>
        /// 子腿最新时间
        /// </summary>
        string _leg1LastTime;

        int _vol;

        /// <summary>
        /// 买入方向,1:买入，0：卖出
        /// </summary>
        int _direction;

        /// <summary>
        /// 入场价格上限
        /// </summary>
        double _upperBoundPrice = 0.0;

        /// <summary>
        /// 入场价格下限
        /// </summary>
        double _downBoundPrice = 0.0;

        int _stopProfitUpPoint;

        int _stopProfitDownPoint = 0;

        double _stopLoseUpPrice = 0.0;

        double _stopLoseDownPrice = 0.0;

        int _maxLoseTimes = 0;

        int _openPriceType = 0;

        double _openBuyPrice = 0.0;

        double _openSellPrice = 0.0;

        int _openAddTicks = 0;

        int _openTimeout;

        bool _isLoop = false;

        int _updateTime = 0;

        /// <summary>
        /// 状态，1：启动运行中，暂停中，2：终止
        /// </summary>
        int _status;

        /// <summary>
        /// Filled buy lots and their total amount; together with the sell totals they feed the
        /// Profit formulas in both market callbacks.
        /// </summary>
        int _buyVol = 0;

        double _buyAmount = 0.0;

        double _buyAvg = 0.0;

        int _sellVol = 0;

        double _sellAmount = 0.0;

        double _sellAvg = 0.0;

        double _profit = 0.0;

        int _profitCount = 0;

        int _loseCount = 0;


        /// <summary>
        /// Leg instruments of a combination, filled only by Init; _legs[0] supplies the multiplier
        /// for combination profit.
        /// </summary>
        UIInstrumentData[] _legs = new UIInstrumentData[2];

        /// <summary>
        /// _marketData and _mdObserver are set only for a single instrument and
        /// _combMarketSubscriber only for a combination; Dispose picks which one to release from
        /// Instrument.IsComb.
        /// </summary>
        UIMarketData _marketData = null;

        BaseCombMarketSubscriber _combMarketSubscriber = null;

        ObjectSubscriber<UIMarketData>.Observer _mdObserver = null;

        public string GroupId
        {
            get { return Instrument.code; }
        }


        public long ID { get; set; }

        public int STType { get; set; }

        public string ProductName { get; set; }

        public string Code
        {
            get { return Instrument.code; }
            // Setting the code replaces Instrument with SystemData's lookup result rather than
            // changing the current instrument.
            set { this.Instrument = SystemData.Current.findInst(value); }
        }

        public int Leg1DotLen
        {
            get
            {
                return Instrument.dotLen;
            }
        }

        public double Leg1LastPrice
        {
            get { return _leg1LastPrice; }
            set { this.Set(ref _leg1LastPrice, value); }
        }

        public string Leg1LastTime
        {
            get { return _leg1LastTime; }
            set { this.Set(ref _leg1LastTime, value); }
        }

        public int Vol
        {
            get { return _vol; }
            set { this.Set(ref _vol, value); }
        }

        public int Direction
        {
            get { return _direction; }
            set { this.Set(ref _direction, value); }
        }

        public double UpperBoundPrice
        {
            get { return _upperBoundPrice; }
            set { this.Set(ref _upperBoundPrice, value); }
        }


        public double DownBoundPrice
        {
            get { return _downBoundPrice; }
            set { this.Set(ref _downBoundPrice, value); }
        }

        public int StopProfitUpPoint
        {
            get { return _stopProfitUpPoint; }
            set { this.Set(ref _stopProfitUpPoint, value); }
        }

        public int StopProfitDownPoint
        {
            get { return _stopProfitDownPoint; }
            set { this.Set(ref _stopProfitDownPoint, value); }
        }

        public double StopLoseUpPrice
        {
            get { return _stopLoseUpPrice; }
            set { this.Set(ref _stopLoseUpPrice, value); }
        }

        public double StopLoseDownPrice
        {
            get { return _stopLoseDownPrice; }
            set { this.Set(ref _stopLoseDownPrice, value); }
        }

        public int MaxLoseTimes
        {
            get { return _maxLoseTimes; }
            set { this.Set(ref _maxLoseTimes, value); }
        }

        public int OpenPriceType
        {
            get { return _openPriceType; }
            set { this.Set(ref _openPriceType, value); }
        }

        public double OpenBuyPrice
        {
            get { return _openBuyPrice; }
            set { this.Set(ref _openBuyPrice, value); }
        }

        public double OpenSellPrice
        {
            get { return _openSellPrice; }
            set { this.Set(ref _openSellPrice, value); }
        }

        public int OpenAddTicks
        {
            get { return _openAddTicks; }
            set { this.Set(ref _openAddTicks, value); }
        }

        public int OpenTimeout
        {
            get { return _openTimeout; }
            set { this.Set(ref _openTimeout, value); }
        }

        public bool IsLoop
        {
            get { return _isLoop; }
            set { this.Set(ref _isLoop, value); }
        }

        public FutTradeAccount TradeAccount { get; set; }

        public int CreateTime { get; set; }

        public int UpdateTime
        {
            get { return _updateTime; }
            set { this.Set(ref _updateTime, value); }
        }

        public int Status
        {
            get { return _status; }
            set { this.Set(ref _status, value); }
        }

        public int BuyVol
        {
            get { return _buyVol; }
            set { this.Set(ref _buyVol, value); }
        }


        public double BuyAmount
        {
            get { return _buyAmount; }
            set { this.Set(ref _buyAmount, value); }
        }

        public double BuyAvg
        {
            get { return _buyAvg; }
            set { this.Set(ref _buyAvg, value); }
        }

        public int SellVol
        {
            get { return _sellVol; }
            set { this.Set(ref _sellVol, value); }
        }

        public double SellAmount
        {
            get { return _sellAmount; }
            set { this.Set(ref _sellAmount, value); }
        }

        public double SellAvg
        {
            get { return _sellAvg; }
            set { this.Set(ref _sellAvg, value); }
        }

        public double Profit
        {
            get { return _profit; }
            set { this.Set(ref _profit, value); }
        }

        public int ProfitCount
        {
            get { return _profitCount; }
            set { this.Set(ref _profitCount, value); }
        }

        public int LoseCount
        {
            get { return _loseCount; }
            set { this.Set(ref _loseCount, value); }
        }

        public void Init()
        {
            // Combination path: both legs are looked up, and one subscriber receives each leg's
            // update plus the combined update.
            if (Instrument.IsComb)
            {
                _legs[0] = SystemData.Current.findInst(Instrument.Leg1Sym);
                _legs[1] = SystemData.Current.findInst(Instrument.Leg2Sym);

                _combMarketSubscriber = new BaseCombMarketSubscriber(Instrument.Leg1Sym, UpdateCombLeg1Market, Instrument.Leg2Sym, UpdateCombLeg2Market, OnUpdateCombMarket);

            }
            else
            {
                // Single path: ProductName falls back to the raw productID when the product map
                // has no entry for it.
                UIProductData pd;
                if (SystemData.Current.ProductMap().TryGetValue(Instrument.productID, out pd))
                {
                    this.ProductName = pd._data.productName;
                }
                else
                {
                    this.ProductName = Instrument.productID;
                }

                // Find's result is used directly, so the market pool must already hold this code
                // before Init runs.
                _marketData = SystemData.Current.FutureMarketPool.Find(Instrument.code);
                _mdObserver = _marketData.Observer.registry(UpdateLeg1Market);
            }

            // Runs on both paths, after the local subscription has been set up.
            AlvofenDll.subscribe(Instrument.code, 1);


        }


        public void Dispose()
        {

            // Must follow the same branch Init took; if Init has not run, the field this branch
            // uses is still null.
            if (Instrument.IsComb)
            {
                _combMarketSubscriber.Dispose();
            }
            else
            {
                _mdObserver.dispose();
            }

        }


        public void UpdateLeg1Market(UIMarketData market)
        {
            // The whole update, including the Profit recomputation, runs inside the delegate given
            // to Helper.ExecInMain rather than directly in this callback.
            Helper.ExecInMain(() =>
            {
                this.Leg1LastTime = market.LastUpdateTime;
                // Must come before the Profit lines, which read _leg1LastPrice rather than
                // market.LastPrice.
                this.Leg1LastPrice = market.LastPrice;
                // Profit marks the open position at the last price. Net short: sold 3 lots for
                // amount 300, bought 1 for 98, last 95 gives 300 - 2*95 - 98 = 12, times
                // volumeMultiple. Net long: bought 3 for 300, sold 1 for 102, last 105 gives 102 +
                // 2*105 - 300 = 12. When flat, only the realized difference remains.
                if (_sellVol > _buyVol)
                {
                    this.Profit = (_sellAmount - (_sellVol - _buyVol) * _leg1LastPrice - _buyAmount) * Instrument.volumeMultiple;
                }
                else if (_buyVol > _sellVol)
                {
                    this.Profit = (_sellAmount + (_buyVol - _sellVol) * _leg1LastPrice - _buyAmount) * Instrument.volumeMultiple;
                }
                else
                {
                    this.Profit = (_sellAmount - _buyAmount) * Instrument.volumeMultiple;
                }
            });
        }
        private void OnUpdateCombMarket(BaseCombMarketSubscriber market)
        {
            // Returns without updating while no combination subscriber is held.
            if (_combMarketSubscriber == null) return;

            Helper.ExecInMain(() =>
            {
                this.Leg1LastPrice = market.LastPrice;

                if (_sellVol > _buyVol)
                {
                    // Same marking as for a single instrument, but scaled by the first leg's
                    // volumeMultiple instead of Instrument's.
                    this.Profit = (_sellAmount - (_sellVol - _buyVol) * _leg1LastPrice - _buyAmount) * _legs[0].volumeMultiple;
                }
                else if (_buyVol > _sellVol)
                {
                    this.Profit = (_sellAmount + (_buyVol - _sellVol) * _leg1LastPrice - _buyAmount) * _legs[0].volumeMultiple;
                }
                else
                {
                    this.Profit = (_sellAmount - _buyAmount) * _legs[0].volumeMultiple;
                }
            });
        }

        /// <summary>
        /// Leg callbacks from the combination subscriber only refresh the time. Both legs write
        /// Leg1LastTime, so it shows whichever leg update was applied last.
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
