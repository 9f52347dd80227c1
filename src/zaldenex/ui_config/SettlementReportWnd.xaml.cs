/*
 * Queries one account's settlement report for a date picked by the user and shows the returned
 * text. The query passes a shared static callback plus an IntPtr made from a GCHandle to this
 * window. The callback resolves that pointer back to the window and replaces the rich text box
 * content on the main thread, and a result that arrives after closing is dropped.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Documents;
using VellaTro.dll;
using VellaTro.tdcore;
using VellaTro.utility;
using MahApps.Metro.Controls;

namespace zaldenex.ui_config
{
    public partial class SettlementReportWnd : MetroWindow
    {
        /// <summary>
        /// One static delegate serves every window, keeping the callback reachable. The window each
        /// result belongs to is carried by the param pointer instead.
        /// </summary>
        private static AlvofenDll.SettlementInfoCallBack m_cb = new AlvofenDll.SettlementInfoCallBack(OnSettleOrder);

        private FutTradeAccount m_acc;

        private GCHandle m_gch;

        public SettlementReportWnd(FutTradeAccount acc)
        {
            m_acc = acc;
            InitializeComponent();
            Title = string.Format("账号【{0}】结算报告", m_acc.AccountNick);
            // A normal handle to this window, whose IntPtr form is the param value the native
            // query returns to OnSettleOrder.
            m_gch = GCHandle.Alloc(this);
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // The IntPtr passed to an unfinished query stays valid but no longer refers to this window.
            m_gch.Target = null;
            base.OnClosing(e);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A parse failure is reported as a bad trading date.
                DateTime date = DateTime.Parse(DateSelectPicker.Text);
                // The parsed date is sent as eight digits in yyyyMMdd order, and the query's
                // return code is passed to showApiError.
                Helper.showApiError(AlvofenDll.qrySettlementInfo(m_acc.AccountId, date.ToString("yyyyMMdd"), m_cb, GCHandle.ToIntPtr(m_gch)), this);
            }
            catch (FormatException)
            {
                Helper.showErrorMsg("交易日期输入错误，请重新输入!", this);
            }
            catch (Exception ex)
            {
                Helper.showErrorMsg(ex.Message, this);
            }
        }

        private static void OnSettleOrder(string content, IntPtr param)
        {
            GCHandle handle = GCHandle.FromIntPtr(param);
            SettlementReportWnd self = (SettlementReportWnd)handle.Target;
            if (self == null)
            {
                return;
            }

            Helper.ExecInMain(() =>
            {
                // The range spans the whole document, so setting Text replaces any earlier report
                // rather than appending.
                TextRange range = new TextRange(self.ContentRichTextBox.Document.ContentStart, self.ContentRichTextBox.Document.ContentEnd);
                range.Text = content;
            });
        }
    }
}
