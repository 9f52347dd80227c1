/*
 * Live quote of one instrument (UIMarketData) and of a two-leg spread (DLeggedMarketData). The
 * pool (MarketDataPool) keeps one UIMarketData per instrument and calls Update with each depth
 * snapshot; that refreshes the bound grids and calls the Observer's actions.
 */
using System.ComponentModel;
using VellaTro.dll;
using VellaTro.utility;

namespace VellaTro.tdcore
{
    public class UIMarketData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private ObjectSubscriber<UIMarketData> m_observer = new ObjectSubscriber<UIMarketData>();
        private int m_volume = -1;

        public UIMarketData(UIInstrumentData inst)
        {
            Instrument = inst;
            InstrumentID = inst.code;
            ExchangeID = inst.exchName;
            PriceTick = inst.priceTick;
            dotLen = inst.dotLen;
        }

        /// <summary>
        /// A row with no instrument of its own (a spread of two legs).
        /// </summary>
        protected UIMarketData(string instrumentID)
        {
            InstrumentID = instrumentID;
        }

        /// <summary>
        /// Actions called after every update, with this object.
        /// </summary>
        public ObjectSubscriber<UIMarketData> Observer
        {
            get { return m_observer; }
        }

        public UIInstrumentData Instrument { get; private set; }
        public string InstrumentID { get; protected set; }
        /// <summary>
        /// 交易所名称（如 SHFE），也是自选列表保存的交易所
        /// </summary>
        public string ExchangeID { get; protected set; }
        public double LastPrice { get; protected set; }
        public double ZdValue { get; protected set; }
        /// <summary>
        /// 涨跌幅，比例（0.01 即 1%）
        /// </summary>
        public double ZdValueRate { get; protected set; }
        public double BidPrice1 { get; protected set; }
        public int BidVolume1 { get; protected set; }
        public double AskPrice1 { get; protected set; }
        public int AskVolume1 { get; protected set; }
        public double OpenPrice { get; protected set; }
        public double HighestPrice { get; protected set; }
        public double LowestPrice { get; protected set; }
        public double PreSettlementPrice { get; protected set; }
        public double UpperLimitPrice { get; protected set; }
        public double LowerLimitPrice { get; protected set; }
        public int Volume { get; protected set; }
        /// <summary>
        /// 现手：与上一笔行情相比的成交量增加，首笔为 0
        /// </summary>
        public int ChangeVolume { get; protected set; }
        public string UpdateTime { get; protected set; }
        public int UpdateMillisec { get; protected set; }
        public double PriceTick { get; protected set; }
        public int dotLen { get; protected set; }

        /// <summary>
        /// "HH:mm:ss.fff" of the last update.
        /// </summary>
        public string LastUpdateTime
        {
            get { return UpdateTime == null ? "" : string.Format("{0}.{1:D3}", UpdateTime, UpdateMillisec); }
        }

        /// <summary>
        /// True once a quote with a last price has arrived.
        /// </summary>
        public bool IsValid
        {
            get { return LastPrice > 0; }
        }

        public void Update(ref AlvofenDll.CThostFtdcDepthMarketDataField md)
        {
            if (!string.IsNullOrEmpty(md.ExchangeID))
                ExchangeID = md.ExchangeID;
            LastPrice = Helper.NOR_VALUE(md.LastPrice);
            PreSettlementPrice = Helper.NOR_VALUE(md.PreSettlementPrice);
            OpenPrice = Helper.NOR_VALUE(md.OpenPrice);
            HighestPrice = Helper.NOR_VALUE(md.HighestPrice);
            LowestPrice = Helper.NOR_VALUE(md.LowestPrice);
            UpperLimitPrice = Helper.NOR_VALUE(md.UpperLimitPrice);
            LowerLimitPrice = Helper.NOR_VALUE(md.LowerLimitPrice);
            BidPrice1 = Helper.NOR_VALUE(md.BidPrice1);
            BidVolume1 = md.BidVolume1;
            AskPrice1 = Helper.NOR_VALUE(md.AskPrice1);
            AskVolume1 = md.AskVolume1;
            ChangeVolume = m_volume < 0 ? 0 : md.Volume - m_volume;
            m_volume = md.Volume;
            Volume = md.Volume;
            UpdateTime = md.UpdateTime;
            UpdateMillisec = md.UpdateMillisec;
            if (LastPrice > 0 && PreSettlementPrice > 0)
            {
                ZdValue = LastPrice - PreSettlementPrice;
                ZdValueRate = ZdValue / PreSettlementPrice;
            }
            else
            {
                ZdValue = 0;
                ZdValueRate = 0;
            }
            Notify();
        }

        /// <summary>
        /// Refreshes every binding of the row, then calls the observers.
        /// </summary>
        protected void Notify()
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(string.Empty));
            m_observer.emit(this);
        }
    }

    /// <summary>
    /// A spread leg1 − leg2: the last price is the difference of the legs' last prices, the bid
    /// is what selling leg1 and buying leg2 gives (bid1 − ask2), the ask the reverse (ask1 −
    /// bid2). Either built for a combination instrument of the exchange, or from two codes for
    /// the user's own spreads, whose legs are fed by UpdateMarketData1/2.
    /// </summary>
    public class DLeggedMarketData : UIMarketData
    {
        private UIMarketData m_leg1;
        private UIMarketData m_leg2;

        public DLeggedMarketData(UIInstrumentData inst) : base(inst)
        {
            InstrumentID1 = inst.Leg1Sym;
            InstrumentID2 = inst.Leg2Sym;
            InstrumentName = inst.code;
        }

        public DLeggedMarketData(string code1, string code2) : base(string.Format("{0}&{1}", code1, code2))
        {
            InstrumentID1 = code1;
            InstrumentID2 = code2;
            InstrumentName = InstrumentID;
        }

        public string InstrumentID1 { get; private set; }
        public string InstrumentID2 { get; private set; }
        /// <summary>
        /// "code1&amp;code2"
        /// </summary>
        public string InstrumentName { get; private set; }

        public void UpdateMarketData1(UIMarketData md)
        {
            m_leg1 = md;
            Calc();
        }

        public void UpdateMarketData2(UIMarketData md)
        {
            m_leg2 = md;
            Calc();
        }

        private void Calc()
        {
            if (m_leg1 == null || m_leg2 == null)
            {
                Notify();
                return;
            }
            LastPrice = m_leg1.LastPrice - m_leg2.LastPrice;
            BidPrice1 = m_leg1.BidPrice1 - m_leg2.AskPrice1;
            BidVolume1 = System.Math.Min(m_leg1.BidVolume1, m_leg2.AskVolume1);
            AskPrice1 = m_leg1.AskPrice1 - m_leg2.BidPrice1;
            AskVolume1 = System.Math.Min(m_leg1.AskVolume1, m_leg2.BidVolume1);
            PreSettlementPrice = m_leg1.PreSettlementPrice - m_leg2.PreSettlementPrice;
            ZdValue = LastPrice - PreSettlementPrice;
            UpdateTime = m_leg1.UpdateTime;
            UpdateMillisec = m_leg1.UpdateMillisec;
            if (string.Compare(m_leg2.LastUpdateTime, m_leg1.LastUpdateTime, System.StringComparison.Ordinal) > 0)
            {
                UpdateTime = m_leg2.UpdateTime;
                UpdateMillisec = m_leg2.UpdateMillisec;
            }
            Notify();
        }
    }
}
