/*
 * Fills an account report view from an AccountReportData and supplies one-way value converters for
 * its bound cells. Init writes the summary totals into text fields, feeds each daily balance to
 * the embedded chart and then redraws it, and points three tables at the report's lists. The
 * converters only format values for display. Every ConvertBack throws NotSupportedException, so
 * these converters work only in one-way bindings.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using VellaTro.tdcore.report;

using System.Globalization;


namespace zaldenex.crystal.report
{
    /// <summary>
    /// AccountReport.xaml 的交互逻辑
    /// </summary>
    public partial class AccountReport : UserControl
    {
        public AccountReport()
        {
            InitializeComponent();
        }
        public void Init(AccountReportData reportData)
        {
            // With no daily rows, Init returns before touching any control, so whatever an earlier
            // call displayed stays on screen.
            if (reportData.DayCapitalList.Count == 0)
            {
                return;
            }
            // Day holds a yyyyMMdd number, so its decimal text parses directly with this pattern.
            DateTime start = DateTime.ParseExact(reportData.DayCapitalList[0].Day.ToString(), "yyyyMMdd", CultureInfo.CurrentCulture);
            // The end date is taken from the last row, so the range label assumes DayCapitalList
            // runs in date order.
            DateTime end = DateTime.ParseExact(reportData.DayCapitalList[reportData.DayCapitalList.Count-1].Day.ToString(), "yyyyMMdd", CultureInfo.CurrentCulture);
            this.StatRangeText.Text = String.Format("{0} - {1}",start.ToString("yyyy/MM/dd"),end.ToString("yyyy/MM/dd"));
            // N2 groups thousands and keeps two decimals in the current culture, e.g. 1234567.891
            // shows as 1,234,567.89.
            this.Cash1.Text = reportData.BeginCapital.ToString("N2");
            this.Cash2.Text = reportData.EndCapital.ToString("N2");
            this.Cash3.Text = reportData.Avail.ToString("N2");
            this.Cash4.Text = reportData.Margin.ToString("N2");
            this.Cash5.Text = reportData.ProfitSum.ToString("N2");
            this.Cash6.Text = reportData.DepositWithdrawal.ToString("N2");
            // P multiplies by 100 and adds a percent sign with two decimals, so a stored ratio of
            // 0.1234 shows as 12.34 %.
            this.Cash7.Text = reportData.MaxWithdrawalRate.ToString("P");
            this.Cash8.Text = reportData.Commission.ToString("N2");
            // Reset drops the previous points before the new ones are added. Refresh comes last
            // because Add does not redraw anything.
            this.DataChart.Reset();
            foreach (AccountReportData.DayCapital item in reportData.DayCapitalList)
            {
                this.DataChart.Add(item.Day,item.Balance);
            }
            this.DataChart.Refresh();
            // The tables bind the report's own collections.
            this.PositionTable.ItemsSource = reportData.TotalPositions;
            this.TradeTable.ItemsSource = reportData.TradeList;
            this.TradeDetailTable.ItemsSource = reportData.TradeDetailList;
        }
        
    }

    /// <summary>
    /// Formats a double amount as a whole number with group separators, e.g. 1234567.8 becomes
    /// 1,234,568.
    /// </summary>
    public class CashConverter : IValueConverter
    {
        public object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            // The bound value must be a boxed double, or the cast throws. Formatting uses the
            // thread's current culture, not the culture argument.
            Double amount = (Double)value;
            return amount.ToString("#,##0");
        }
        public Object ConvertBack(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
    /// <summary>
    /// Shows zero as an empty cell and passes any other value through unchanged.
    /// </summary>
    public class VolConverter : IValueConverter
    {
        public object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a boxed int, or this cast throws.
            if ((int)value == 0)
            {
                return "";
            }
            return value;
        }
        public Object ConvertBack(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
    /// <summary>
    /// Maps a bool to a direction label: false gives 卖 and true gives 买.
    /// </summary>
    public class BuySellBOOLConverter : IValueConverter
    {
        public Object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            if (((bool)value) == false)
            {
                return "卖";
            }
            else
            {
                return "买";
            }
        }
        public Object ConvertBack(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
    /// <summary>
    /// Maps a bool to an open/close label: false gives 平 and true gives 开.
    /// </summary>
    public class OpenCloseBOOLConverter : IValueConverter
    {
        public Object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            if (((bool)value) == false)
            {
                return "平";
            }
            else
            {
                return "开";
            }
        }
        public Object ConvertBack(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
        
    }

    /// <summary>
    /// Zero returns null, so the cell stays blank. Other amounts are rounded to whole numbers with
    /// group separators by N0, e.g. 2500.6 shows as 2,501.
    /// </summary>
    public class DoubleToLongCashConverter : IValueConverter
    {
        public Object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            Double amount = (Double)value;
            if (amount == 0.0)
            {
                return null;
            }
            return amount.ToString("N0");
        }
        public Object ConvertBack(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
