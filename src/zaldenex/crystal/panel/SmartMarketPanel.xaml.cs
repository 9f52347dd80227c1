/*
 * Fills a quote board for one instrument from a market snapshot. For each row it shows the price,
 * the percent change and the change against a reference price. The upper and lower limit rows are
 * refreshed on every update. The highest, ask 1, last, bid 1 and lowest rows are refreshed only
 * once a positive last price exists. Instrument must be set before UpdateMarket, since every price
 * is formatted with its dotLen.
 */
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using VellaTro.tdcore;
using VellaTro.utility;

namespace zaldenex.crystal.panel
{
    public partial class SmartMarketPanel 
    {
        private UIInstrumentData m_currCode;

        public SmartMarketPanel()
        {
            InitializeComponent();
        }

        public UIInstrumentData Instrument { set { m_currCode = value; } get { return m_currCode; } }

        public void UpdateMarket(UIMarketData data)
        {
            // Every change is measured from the previous settlement, falling back to the open
            // price. When both read 0 the update is skipped, which also prevents the divisions
            // below from dividing by zero.
            double presettleprice = Helper.NOR_VALUE(data.PreSettlementPrice);
            if (presettleprice == 0.0) presettleprice = Helper.NOR_VALUE(data.OpenPrice);
            if (presettleprice == 0.0) return;

            // E.g. a reference of 100 and an upper limit of 110 give a change of 10 and "10.00 %".
            double zd = data.UpperLimitPrice - presettleprice;

            lbTopPrice.Content = Helper.ToPriceString(data.UpperLimitPrice, m_currCode.dotLen);
            lbTopPer.Content = string.Format("{0:F} %", zd * 100 / presettleprice);
            lbTopZD.Content = Helper.ToPriceString(zd, m_currCode.dotLen);
            
            // Before trading has a last price, these rows keep whatever they showed last.
            if (Helper.NOR_VALUE(data.LastPrice) > 0)
            {
                // The colour stays null when the last price equals the reference, and the
                // last-price labels then keep their current colour.
                Brush last_color = null;
                //涨跌
                double lpzd = data.LastPrice - presettleprice;
                if (lpzd > 0)
                {
                    last_color = Helper.getUpperColor();
                }
                else if (lpzd < 0)
                {
                    last_color = Helper.getDownColor();
                }

                zd = data.HighestPrice - presettleprice;
                lbHighestPrice.Content = Helper.ToPriceString(data.HighestPrice, m_currCode.dotLen);
                lbHighestPer.Content = string.Format("{0:F} %", zd * 100 / presettleprice);
                lbHighestZD.Content = Helper.ToPriceString(zd, m_currCode.dotLen);

                zd = data.AskPrice1 - presettleprice;
                // Shown as volume / price.
                lbAskPrice1.Content = string.Format("{0} / {1}", data.AskVolume1, Helper.ToPriceString(data.AskPrice1, m_currCode.dotLen));
                lbAsk1Per.Content = string.Format("{0:F} %", zd * 100 / presettleprice);
                lbAsk1ZD.Content = Helper.ToPriceString(zd, m_currCode.dotLen);

                zd = data.LastPrice - presettleprice;
                lbLastPrice.Content = Helper.ToPriceString(data.LastPrice, m_currCode.dotLen);
                lbLastPer.Content = string.Format("{0:F} %", zd * 100 / presettleprice);
                lbLastZD.Content = Helper.ToPriceString(zd, m_currCode.dotLen);

                if (last_color != null)
                {
                    lbLastPrice.Foreground = last_color;
                    lbLastPer.Foreground = last_color;
                    lbLastZD.Foreground = last_color;
                }

                zd = data.BidPrice1 - presettleprice;
                lbBidPrice1.Content = string.Format("{0} / {1}", data.BidVolume1, Helper.ToPriceString(data.BidPrice1, m_currCode.dotLen));
                lbBid1Per.Content = string.Format("{0:F} %", zd * 100 / presettleprice);
                lbBid1ZD.Content = Helper.ToPriceString(zd, m_currCode.dotLen);

                zd = data.LowestPrice - presettleprice;
                lbLowestPrice.Content = Helper.ToPriceString(data.LowestPrice, m_currCode.dotLen);
                lbLowestPer.Content = string.Format("{0:F} %", zd * 100 / presettleprice);
                lbLowestZD.Content = Helper.ToPriceString(zd, m_currCode.dotLen);
            }

            zd = data.LowerLimitPrice - presettleprice;
            lbBottomPrice.Content = Helper.ToPriceString(data.LowerLimitPrice, m_currCode.dotLen);
            lbBottomPer.Content = string.Format("{0:F} %", zd * 100 / presettleprice);
            lbBottomZD.Content = Helper.ToPriceString(zd, m_currCode.dotLen);
            
            // Milliseconds are padded to three digits, e.g. 5 becomes ".005".
            lbLastTime.Content = data.UpdateTime + string.Format(".{0:D3}", data.UpdateMillisec);
        }
    }
}
