using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Documents;
using VellaTro.dll;
using VellaTro.tdcore;
using VellaTro.utility;
using MahApps.Metro.Controls;
using zaldenex.core;

namespace zaldenex.ui_config
{
    public partial class SettlementReportWnd : MetroWindow
    {
        /// <summary>
        /// The delegate is kept in a static field so the garbage collector cannot collect it while
        /// native code may still call it.
        /// </summary>
        private static AlvofenDll.SettlementInfoCallBack m_cb = new AlvofenDll.SettlementInfoCallBack(OnSettleOrder);

        private FutTradeAccount m_acc;

        private GCHandle m_gch;

        /// <summary>
        /// The day last queried (yyyyMMdd); the callback caches the statement under it.
        /// </summary>
        private string m_day;

        public SettlementReportWnd(FutTradeAccount acc)
        {
            m_acc = acc;
            InitializeComponent();
            Title = string.Format("账号【{0}】结算报告", m_acc.AccountNick);
            // The handle keeps this window reachable and gives native code an IntPtr that the
            // callback turns back into the window.
            m_gch = GCHandle.Alloc(this);
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // After this call the IntPtr passed to an unfinished query is no longer valid.
            m_gch.Free();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Any parse or query exception is reported as a bad trading date.
                DateTime date = DateTime.Parse(DateSelectPicker.Text);
                m_day = date.ToString("yyyyMMdd");
                // A statement already cached for this account and day (shared with the trading
                // report) is shown without asking the counter again.
                string file = ConfigFile.GetAccountSettleDir(m_acc.AccountId) + m_day;
                if (System.IO.File.Exists(file))
                {
                    new TextRange(ContentRichTextBox.Document.ContentStart, ContentRichTextBox.Document.ContentEnd).Text = ConfigFile.ReadFileContentByBin(file);
                    return;
                }
                Helper.showApiError(AlvofenDll.qrySettlementInfo(m_acc.AccountId, m_day, m_cb, GCHandle.ToIntPtr(m_gch)), this);
            }
            catch (Exception)
            {
                Helper.showErrorMsg("交易日期输入错误，请重新输入!", this);
            }
        }

        /// <summary>
        /// This runs on a native thread; the window is found again through the handle passed as
        /// param.
        /// </summary>
        private static void OnSettleOrder(string content, IntPtr param)
        {
            GCHandle handle = GCHandle.FromIntPtr(param);
            SettlementReportWnd self = (SettlementReportWnd)handle.Target;
            if (self == null)
            {
                return;
            }
            // Only a real statement is cached: like ReportBuilder, 100 characters or fewer means
            // none yet, so that day is asked again next time.
            if (content != null && content.Length > 100)
                ConfigFile.WriteFileByBin(ConfigFile.GetAccountSettleDir(self.m_acc.AccountId) + self.m_day, content);

            // The rich text box may only be touched on the UI thread, so the update is marshalled
            // there.
            Helper.ExecInMain(() =>
            {
                TextRange range = new TextRange(self.ContentRichTextBox.Document.ContentStart, self.ContentRichTextBox.Document.ContentEnd);
                // Setting Text on the whole range replaces the previous report.
                range.Text = content;
            });
        }
    }
}
