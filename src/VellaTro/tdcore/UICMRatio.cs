/*
 * Commission and margin rates of an account: UICommissionRatio and UIMarginRatio hold one report
 * of the engine; UIInstrumentCMRatio is the row of one instrument that collects both.
 */
using System.ComponentModel;
using VellaTro.dll;

namespace VellaTro.tdcore
{
    /// <summary>
    /// Wraps one commission report as an object; updateCommission reads it.
    /// </summary>
    public class UICommissionRatio
    {
        public AlvofenDll.CommissionRatio _commission;

        public UICommissionRatio(ref AlvofenDll.CommissionRatio ratio)
        {
            _commission = ratio;
        }
    }

    /// <summary>
    /// Wraps one margin report as an object; updateMargin reads it.
    /// </summary>
    public class UIMarginRatio
    {
        public AlvofenDll.MarginRatio _margin;

        public UIMarginRatio(ref AlvofenDll.MarginRatio ratio)
        {
            _margin = ratio;
        }
    }

    /// <summary>
    /// Collects both kinds of report for one instrument. Each half is filled on its own, so the
    /// rates of a kind that has not yet been reported stay 0.
    /// </summary>
    public class UIInstrumentCMRatio : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The caller sets code and exchId; they are not taken from the reports passed to the
        /// update methods.
        /// </summary>
        public string code { get; set; }
        public int exchId { get; set; }

        public double OpenRatioByMoney { get; private set; }
        public double OpenRatioByVolume { get; private set; }
        public double CloseRatioByMoney { get; private set; }
        public double CloseRatioByVolume { get; private set; }
        public double CloseTodayRatioByMoney { get; private set; }
        public double CloseTodayRatioByVolume { get; private set; }
        public double LongMarginRatioByMoney { get; private set; }
        public double LongMarginRatioByVolume { get; private set; }
        public double ShortMarginRatioByMoney { get; private set; }
        public double ShortMarginRatioByVolume { get; private set; }

        /// <summary>
        /// Overwrites the six commission rates (by money and by volume, for open, close and
        /// close-today) and leaves the margin rates as they were.
        /// </summary>
        public void updateCommission(UICommissionRatio ratio)
        {
            OpenRatioByMoney = ratio._commission.openRatioByMoney;
            OpenRatioByVolume = ratio._commission.openRatioByVolume;
            CloseRatioByMoney = ratio._commission.closeRatioByMoney;
            CloseRatioByVolume = ratio._commission.closeRatioByVolume;
            CloseTodayRatioByMoney = ratio._commission.closeTodayRatioByMoney;
            CloseTodayRatioByVolume = ratio._commission.closeTodayRatioByVolume;
            Notify();
        }

        /// <summary>
        /// Overwrites the four margin rates (long and short, by money and by volume) and leaves the
        /// commission rates as they were.
        /// </summary>
        public void updateMargin(UIMarginRatio ratio)
        {
            LongMarginRatioByMoney = ratio._margin.longMarginRatioByMoney;
            LongMarginRatioByVolume = ratio._margin.longMarginRatioByVolume;
            ShortMarginRatioByMoney = ratio._margin.shortMarginRatioByMoney;
            ShortMarginRatioByVolume = ratio._margin.shortMarginRatioByVolume;
            Notify();
        }

        /// <summary>
        /// Raises one notification with an empty name, so every rate column refreshes.
        /// </summary>
        private void Notify()
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(string.Empty));
        }
    }
}
