/*
 * Shows a trade report for one futures account over a date range the user picks. DoQuery checks
 * both dates, disables the query button, starts the progress ring and hands Execute to
 * Helper.ExecTask. Execute creates a ReportBuilder, builds the report and, through
 * Helper.ExecInMain, fills ReportPanel and restores the controls. The builder is kept in a field
 * so OnClosing can release it. DoSave renders ReportPanel to a bitmap and writes it as a PNG file
 * chosen in a save dialog.
 */
using MahApps.Metro.Controls;

using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.IO;
using System.Windows.Markup;
using VellaTro.tdcore.report;


namespace zaldenex.crystal.report
{
    /// <summary>
    /// TradeReport.xaml 的交互逻辑
    /// </summary>
    public partial class TradeReportWnd : MetroWindow
    {
        private VellaTro.tdcore.FutTradeAccount m_tradeAccount;

        private string m_accId;
        private string m_accName;

        /// <summary>
        /// Every Execute call creates a new builder here; OnClosing releases whichever builder is
        /// current and then clears the field.
        /// </summary>
        private ReportBuilder m_reportBuilder;

        private readonly object m_builderLock = new object();

        public TradeReportWnd(VellaTro.tdcore.FutTradeAccount tradeAccount)
        {
            m_tradeAccount = tradeAccount;
            m_accId = tradeAccount.AccountId;
            m_accName = tradeAccount.AccountNick;
            InitializeComponent();

            // The title shows the account nickname, not the account id.
            this.Title = string.Format("账号【{0}】交易报告",m_accName);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.Top = 16;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            lock (m_builderLock)
            {
                if (m_reportBuilder != null)
                {
                    m_reportBuilder.Release();
                }

                m_reportBuilder = null;
            }
            base.OnClosing(e);
        }

        /// <summary>
        /// 查询资金情况
        /// </summary>
        private void DoQuery(object sender, RoutedEventArgs e)
        {
            // Both pickers must hold a date. If either is empty, the query stops with an error and
            // no control is disabled.
            if ((!DateBegin.SelectedDate.HasValue) || (!DateEnd.SelectedDate.HasValue))
            {
                VellaTro.utility.Helper.showErrorMsg("请选择开始日和结束日!",this);
                return;
            }

            // The dates are captured here, so Execute works only with these values and never reads
            // the pickers.
            DateTime beginDate = DateTime.Parse(DateBegin.Text);
            DateTime endDate = DateTime.Parse(DateEnd.Text);

            // Execute re-enables the button once the report is shown or an error is reported, so a
            // second query can't start while one is running.
            QueryButton.IsEnabled = false;
            ProgressCtrl.IsActive = true;
            VellaTro.utility.Helper.ExecTask(() => Execute(beginDate, endDate));
        }

        private void Execute(DateTime beginDate, DateTime endDate)
        {
            ReportBuilder builder = null;
            try
            {
                lock (m_builderLock)
                {
                    if (m_reportBuilder != null)
                    {
                        m_reportBuilder.Release();
                    }
                    builder = m_reportBuilder = new ReportBuilder();
                }
                var assetReport = builder.Create(m_tradeAccount.AccountId,m_tradeAccount.CounterType, beginDate, endDate);

                // The field is read again after Create. OnClosing releases the builder and sets the
                // field to null, and in that case the panel is not updated.
                lock (m_builderLock)
                {
                    if (m_reportBuilder != builder)
                    {
                        return;
                    }
                }

                // The panel and the controls are touched only inside this ExecInMain callback.
                VellaTro.utility.Helper.ExecInMain(this, () =>
                    {
                        this.ReportPanel.Init(assetReport);
                        ProgressCtrl.IsActive = false;
                        QueryButton.IsEnabled = true;
                    });
            }

            catch (Exception e)
            {
                // Any exception from building the report lands here: the controls are restored and
                // the exception message is shown in an error box.
                VellaTro.utility.Helper.ExecInMain(this, () =>
                {
                    ProgressCtrl.IsActive = false;
                    QueryButton.IsEnabled = true;

                    VellaTro.utility.Helper.showErrorMsg(string.Format("程序异常({0}),请联系技术支持!", e.Message), this);
                });

                return;
            }
        }

        private void DoSave(object sender, RoutedEventArgs e)
        {
            // The size is the panel's laid-out size, truncated by the int cast, so a width of
            // 800.6 gives 800 pixels. At 96 DPI one device-independent unit maps to one pixel.
            RenderTargetBitmap source = new RenderTargetBitmap((int)ReportPanel.ActualWidth, (int)ReportPanel.ActualHeight, 96, 96, PixelFormats.Pbgra32);
            source.Render(ReportPanel);

            var dlg = new Microsoft.Win32.SaveFileDialog() { Filter = "PNG图片|*.png", FileName = string.Format("交易报告_{0}.png", m_accName) };
            if (dlg.ShowDialog(this) == true)
            {
                SaveRTBAsPNG(source, dlg.FileName);
            }

        }
 
        /// <summary>
        /// File.Create overwrites an existing file, and the using block closes the stream after the
        /// encoder writes its single frame.
        /// </summary>
        private static void SaveRTBAsPNG(RenderTargetBitmap bmp, string filename)
        {
            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bmp));
            using (Stream stm = File.Create(filename))
            {
                encoder.Save(stm);
            }
        }
 
    }
}
