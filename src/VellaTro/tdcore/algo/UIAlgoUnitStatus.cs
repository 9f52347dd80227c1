/*
 * One position unit of a UA1/UA3 algo (each open it made) as shown in the position detail window:
 * the engine's AlgoUnitStatus plus the floating profit at the last price.
 */
using System.ComponentModel;
using VellaTro.dll;
using VellaTro.utility;

namespace VellaTro.tdcore
{
    public class UIAlgoUnitStatus : INotifyPropertyChanged
    {
        private AlvofenDll.AlgoUnitStatus m_data;
        private double m_lastPrice;

        public event PropertyChangedEventHandler PropertyChanged;

        public UIAlgoUnitStatus(ref AlvofenDll.AlgoUnitStatus item)
        {
            m_data = item;
        }

        public long AlgoId
        {
            get { return m_data.algoId; }
        }

        public long UnitNo
        {
            get { return m_data.unitNo; }
        }

        public string Code
        {
            get { return m_data.code; }
        }

        public string Direct
        {
            get { return Helper.GetDirect(m_data.isBuy == 1); }
        }

        /// <summary>
        /// 0 持仓中, 1 平仓中, 2 已平仓, 3 已放弃
        /// </summary>
        public string Status
        {
            get
            {
                switch (m_data.status)
                {
                    case 0: return "持仓中";
                    case 1: return "平仓中";
                    case 2: return "已平仓";
                    case 3: return "已放弃";
                    default: return m_data.status.ToString();
                }
            }
        }

        public int OpenVol
        {
            get { return m_data.openVol; }
        }

        public string OpenPrice
        {
            get { return Helper.ToPriceString(m_data.openPrice, DotLen); }
        }

        public int CloseVol
        {
            get { return m_data.closeVol; }
        }

        public string ClosePrice
        {
            get { return Helper.ToPriceString(m_data.closePrice, DotLen); }
        }

        public string CloseProfit
        {
            get { return StringTools.DoubleToCash(m_data.closeProfit); }
        }

        /// <summary>
        /// Floating profit of the volume still open, at the last price; 0 once the unit is closed
        /// or abandoned or before a price arrived.
        /// </summary>
        public string OpenProfit
        {
            get
            {
                int vol = m_data.openVol - m_data.closeVol;
                if (m_lastPrice == 0 || vol <= 0 || m_data.status >= 2)
                {
                    return StringTools.DoubleToCash(0);
                }
                double diff = m_data.isBuy == 1 ? m_lastPrice - m_data.openPrice : m_data.openPrice - m_lastPrice;
                return StringTools.DoubleToCash(diff * vol * VolumeSize);
            }
        }

        public string UpdateTime
        {
            get { return Helper.timestampToString(m_data.updateSec); }
        }

        /// <summary>
        /// Price decimals of the instrument, set by the unit manager.
        /// </summary>
        public int DotLen
        {
            get;
            set;
        }

        /// <summary>
        /// Contract multiplier of the instrument, set by the unit manager.
        /// </summary>
        public int VolumeSize
        {
            get;
            set;
        }

        /// <summary>
        /// Takes the newer report of the same unit; every display value is refreshed.
        /// </summary>
        public void Update(UIAlgoUnitStatus status)
        {
            m_data = status.m_data;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
        }

        public void UpdateLastPrice(double lastPrice)
        {
            if (m_lastPrice != lastPrice)
            {
                m_lastPrice = lastPrice;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("OpenProfit"));
            }
        }
    }
}
