/*
 * Positions: OrgPositionData wraps one position report of the engine; UIPositionData is the row
 * an account keeps per instrument and side ("code.isLong"), updated from later reports and
 * valued at the last price while it is subscribed.
 */
using System.ComponentModel;
using VellaTro.dll;

namespace VellaTro.tdcore
{
    /// <summary>
    /// Wraps one position report together with the instrument it belongs to.
    /// </summary>
    public class OrgPositionData
    {
        public AlvofenDll.PositionData _data;
        public UIInstrumentData Instrument;

        public OrgPositionData(ref AlvofenDll.PositionData data, UIInstrumentData inst)
        {
            _data = data;
            Instrument = inst;
        }

        /// <summary>
        /// "code.isLong", e.g. "rb2605.1" for the long side.
        /// </summary>
        public string ID
        {
            // isLong is formatted as a number, so the short side of the same code gives
            // "rb2605.0". UIPositionData.ID uses the same format, so report and row keys match.
            get { return string.Format("{0}.{1}", _data.code, _data.isLong); }
        }

        /// <summary>
        /// Above 0 for a strategy's own position.
        /// </summary>
        public long StrategyId
        {
            get { return _data.strategyId; }
        }

        public int Vol
        {
            get { return _data.volume; }
        }
    }

    /// <summary>
    /// Holds the latest report and the latest last price. Calc derives Profit, MarketValue and
    /// optionRight from the two and refreshes the whole row.
    /// </summary>
    public class UIPositionData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private AlvofenDll.PositionData m_data;
        private UIAssetData m_asset;
        private MarketSubscriber m_subscriber;
        private double m_lastPrice;

        public UIPositionData(ref AlvofenDll.PositionData data, UIAssetData asset, UIInstrumentData inst)
        {
            m_data = data;
            m_asset = asset;
            Instrument = inst;
            // Calc reads Instrument.volumeMultiple, so Instrument must be assigned before this
            // call. With no price yet, the first values use the average price and the engine's
            // profit.
            Calc();
        }

        public UIPositionData(OrgPositionData org, UIAssetData asset)
        {
            m_data = org._data;
            m_asset = asset;
            Instrument = org.Instrument;
            Calc();
        }

        public UIInstrumentData Instrument { get; private set; }

        public string ID
        {
            get { return string.Format("{0}.{1}", m_data.code, m_data.isLong); }
        }

        public string code { get { return m_data.code; } }
        public int exchId { get { return m_data.exchId; } }
        /// <summary>
        /// 1 多 0 空
        /// </summary>
        public int isLong { get { return m_data.isLong; } }
        public bool isOption { get { return Instrument.IsOption; } }
        public int Vol { get { return m_data.volume; } }
        public int FrozenVol { get { return m_data.frozenVol; } }
        public int FrozenTodayVol { get { return m_data.frozenTodayVol; } }
        public double AvgPrice { get { return m_data.avgPrice; } }
        public double LastPrice { get { return m_lastPrice; } }
        public double Margin { get { return m_data.margin; } }
        /// <summary>
        /// 持仓盈亏，按最新价计（未收到行情时为引擎给出的值）
        /// </summary>
        public double Profit { get; private set; }
        /// <summary>
        /// 市值：最新价 × 手数 × 合约乘数
        /// </summary>
        public double MarketValue { get; private set; }
        /// <summary>
        /// 期权权利金市值（非期权为 0）
        /// </summary>
        public double optionRight { get; private set; }

        public int getTodayVol()
        {
            return m_data.todayVol;
        }

        public int getHisVol()
        {
            return m_data.hisVol;
        }

        public void Update(OrgPositionData org)
        {
            // Keeps m_lastPrice, so once a quote has arrived a new report is valued at that price
            // with its new volume and average price.
            m_data = org._data;
            Calc();
        }

        public void UpdateMarketPrice(double price)
        {
            // A price of zero or below is ignored, so the last good price remains in use.
            if (price <= 0)
                return;
            m_lastPrice = price;
            Calc();
        }

        /// <summary>
        /// Values the position at the last price while subscribed.
        /// </summary>
        public void Subscribe()
        {
            if (m_subscriber == null)
            {
                // Only one subscriber exists while subscribed, so repeated calls do nothing.
                // MarketSubscriber calls the action at once if a quote has already arrived.
                m_subscriber = new MarketSubscriber(Instrument, (md) => UpdateMarketPrice(md.LastPrice));
            }
        }

        public void UnSubscribe()
        {
            if (m_subscriber != null)
            {
                // m_lastPrice is kept, so after unsubscribing the values stay at the last price
                // received.
                m_subscriber.Dispose();
                m_subscriber = null;
            }
        }

        private void Calc()
        {
            int mult = Instrument.volumeMultiple;
            if (m_lastPrice > 0)
            {
                MarketValue = m_lastPrice * m_data.volume * mult;
                // Example: long 2 lots, average 3500, last 3520, multiple 10. MarketValue is 3520
                // × 2 × 10 = 70400, and Profit is 20 × 2 × 10 = 400. On the short side Profit is
                // −400.
                Profit = (m_lastPrice - m_data.avgPrice) * m_data.volume * mult * (m_data.isLong == 1 ? 1 : -1);
            }
            else
            {
                // Without a price, value is taken at average cost and profit is the engine's
                // figure as reported.
                MarketValue = m_data.avgPrice * m_data.volume * mult;
                Profit = m_data.profit;
            }
            // For options, optionRight mirrors MarketValue.
            optionRight = isOption ? MarketValue : 0;
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(string.Empty));
        }
    }
}
