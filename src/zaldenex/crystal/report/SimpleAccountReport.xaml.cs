/*
 * Shows the same summary fields and balance chart as AccountReport from an AccountReportData, with
 * a position table and a trade table but no trade detail table.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using VellaTro.tdcore.report;

using System.Globalization;


namespace zaldenex.crystal.report
{
    /// <summary>
    /// SimpleAccountReport.xaml 的交互逻辑
    /// </summary>
    public partial class SimpleAccountReport : UserControl
    {
        public SimpleAccountReport()
        {
            InitializeComponent();
        }
        public void Init(AccountReportData reportData)
        {
            // Empty data leaves every control showing its previous contents.
            if (reportData.DayCapitalList.Count == 0)
            {
                return;
            }
            // Day is a yyyyMMdd number. The range label uses the first row as its start and the
            // last row as its end.
            DateTime start = DateTime.ParseExact(reportData.DayCapitalList[0].Day.ToString(), "yyyyMMdd", CultureInfo.CurrentCulture);
            DateTime end = DateTime.ParseExact(reportData.DayCapitalList[reportData.DayCapitalList.Count-1].Day.ToString(), "yyyyMMdd", CultureInfo.CurrentCulture);
            this.StatRangeText.Text = String.Format("{0} - {1}",start.ToString("yyyy/MM/dd"),end.ToString("yyyy/MM/dd"));
            this.Cash1.Text = reportData.BeginCapital.ToString("N2");
            this.Cash2.Text = reportData.EndCapital.ToString("N2");
            this.Cash3.Text = reportData.Avail.ToString("N2");
            this.Cash4.Text = reportData.Margin.ToString("N2");
            this.Cash5.Text = reportData.ProfitSum.ToString("N2");
            this.Cash6.Text = reportData.DepositWithdrawal.ToString("N2");
            // P prints the ratio as a percentage, e.g. 0.05 becomes 5.00 %.
            this.Cash7.Text = reportData.MaxWithdrawalRate.ToString("P");
            this.Cash8.Text = reportData.Commission.ToString("N2");
            // Old points are cleared before the new ones are added, and nothing is drawn until the
            // final Refresh.
            this.DataChart.Reset();
            foreach (AccountReportData.DayCapital item in reportData.DayCapitalList)
            {
                this.DataChart.Add(item.Day,item.Balance);
            }
            this.DataChart.Refresh();
            // The tables bind the report's own collections.
            this.PositionTable.ItemsSource = reportData.TotalPositions;
            this.TradeTable.ItemsSource = reportData.TradeList;
        }
    }
}
