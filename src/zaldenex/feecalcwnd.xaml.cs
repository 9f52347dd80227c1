/*
 * Works out the opening, closing and close-today commissions and the long and short margins for
 * one contract, from a typed price and volume. Each figure is the notional value times a by-money
 * ratio plus the volume times a by-volume ratio.
 */
using VellaTro.tdcore;
using VellaTro.utility;
using MahApps.Metro.Controls;

namespace zaldenex
{
    /// <summary>
    /// FeeCalcWnd.xaml 的交互逻辑
    /// </summary>
    public partial class FeeCalcWnd : MetroWindow
    {
        private UIInstrumentCMRatio m_cmRatio;
        public FeeCalcWnd(UIInstrumentCMRatio cmRatio)
        {
            InitializeComponent();
            m_cmRatio = cmRatio;
            this.Title = string.Format("计算[{0}]费用", m_cmRatio.code);
            this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
        }

        private void Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                var inst = SystemData.Current.findInst(m_cmRatio.code);
                if (inst == null)
                {
                    // A contract that cannot be found is sent to the same catch block, so it shows
                    // the same input error as bad text.
                    throw new System.ArgumentException();
                }
                double price = double.Parse(TbPrice.Text);
                // Volume is parsed as an integer, so "1.5" is rejected.
                double vol = int.Parse(TbVolume.Text);
                // Example: multiplier 10, price 4000, volume 2 gives 80000; an open by-money ratio
                // of 0.0001 with no by-volume ratio gives a commission of 8.
                double total = inst.volumeMultiple * price * vol;
                TbCommission.Text = (total*m_cmRatio.OpenRatioByMoney+vol*m_cmRatio.OpenRatioByVolume).toPriceStr();
                TbCloseCommission.Text = (total * m_cmRatio.CloseRatioByMoney + vol * m_cmRatio.CloseRatioByVolume).toPriceStr();
                TbCloseTodayCommission.Text = (total * m_cmRatio.CloseTodayRatioByMoney + vol * m_cmRatio.CloseTodayRatioByVolume).toPriceStr();
                TbLongMargin.Text = (total * m_cmRatio.LongMarginRatioByMoney + vol * m_cmRatio.LongMarginRatioByVolume).toPriceStr();
                TbShortMargin.Text = (total * m_cmRatio.ShortMarginRatioByMoney + vol * m_cmRatio.ShortMarginRatioByVolume).toPriceStr();
            }
            catch (System.Exception )
            {
                Helper.showErrorMsg("价格或数量输入有误，请重新输入!");
                TbPrice.Focus();
            }
        }
    }
}
