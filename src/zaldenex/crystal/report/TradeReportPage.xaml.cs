/*
 * Lets the user pick a date range and builds an account report for the account given at
 * construction. DoQuery checks that both dates are set, locks the query button, shows progress and
 * passes Execute to Helper.ExecTask. Execute builds the report with ReportBuilder. Through
 * Helper.ExecInMain it then either loads the report into ReportPanel or shows the error, and in
 * both cases unlocks the UI.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using VellaTro;
using VellaTro.tdcore;
using VellaTro.utility;
using VellaTro.tdcore.report;

namespace zaldenex.crystal.report
{
    /// <summary>
    /// TradeReportPage.xaml 的交互逻辑
    /// </summary>
    public partial class TradeReportPage : Page
    {
        string m_accId = null;
        /// <summary>
        /// m_owner is the parent for error dialogs and is also passed to Helper.ExecInMain.
        /// </summary>
        Window m_owner = null;
        ReportBuilder m_reportBuilder = new ReportBuilder();
        public TradeReportPage(string accId,Window owner)
        {
            m_accId = accId;
            m_owner = owner;
            InitializeComponent();
        }


        private void DoQuery(object sender, RoutedEventArgs e)
        {
            // Both dates must be chosen, or nothing runs.
            if (!DateBegin.SelectedDate.HasValue || !DateEnd.SelectedDate.HasValue)
            {
                Helper.showErrorMsg("请选择开始日和结束日!", m_owner);
                return;
            }
            // Parses the pickers' displayed text in the current culture.
            var begin = DateTime.Parse(DateBegin.Text);
            var end = DateTime.Parse(DateEnd.Text);
            // The button stays disabled until Execute finishes, so a second query cannot start
            // while one is running.
            QueryButton.IsEnabled = false;
            ProgressCtrl.IsActive = true;
            Helper.ExecTask(() =>
            {
                this.Execute(begin, end);
            });
        }

        private void Execute(DateTime beginDate, DateTime endDate)
        {
            try
            {
                // A failed account lookup or report build ends in the catch branch.
                AccountReportData assetReport = m_reportBuilder.Create(m_accId, SystemData.Current.findAccountData(m_accId).CounterType, beginDate, endDate);
                // Controls are touched only inside ExecInMain callbacks.
                Helper.ExecInMain(m_owner, () =>
                {
                    this.ReportPanel.Init(assetReport);
                    this.ProgressCtrl.IsActive = false;
                    this.QueryButton.IsEnabled = true;
                });
            }
            catch (Exception e)
            {
                // Restores the button and progress state as the success path does, then reports
                // e.Message.
                Helper.ExecInMain(m_owner, () =>
                {
                    ProgressCtrl.IsActive = false;
                    this.QueryButton.IsEnabled = true;
                    Helper.showErrorMsg(String.Format("程序异常({0}),请联系技术支持!", e.Message), m_owner);
                });
            }
        }
    }
}
