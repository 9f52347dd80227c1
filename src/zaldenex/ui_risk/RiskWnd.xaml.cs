/*
 * Hosts the risk-control settings window: a tree of risk rules beside a navigation frame that
 * shows the page for the chosen rule. The constructor builds a fixed two-level tree of two groups,
 * each holding rule leaves whose ID is the name of a RiskType value. It also registers the window
 * with WndManager under WND_ID, and OnClosing removes that entry. Selecting a leaf creates its
 * page on first use and caches it on the node. Later selections therefore show the same page
 * instance, with whatever values were entered in it.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using VellaTro.tdcore;
using VellaTro.cmpt;
using VellaTro.utility;

namespace zaldenex.ui_risk
{
    /// <summary>
    /// RiskWnd.xaml 的交互逻辑
    /// </summary>
    public partial class RiskWnd : MahApps.Metro.Controls.MetroWindow
    {
        public static string WND_ID = "RiskWnd";

        List<RiskEvent> _riskEvents;
        /// <summary>
        /// These values are only used through ToString(), which gives the leaf IDs that the
        /// selection handler compares against.
        /// </summary>
        private enum RiskType { RC_ABS_LOSE, RC_DAY_LOSE, RC_SUM_LOSE, RC_FORBID_OPEN_BEFORE_CLOSE, RC_CLOSE_BEFORE_CLOSE }

        public RiskWnd()
        {
            InitializeComponent();
            
            _riskEvents = new List<RiskEvent>()
            {
                new RiskEvent() { Name="资金风控", Childern=new List<RiskEvent>()
                {
                    new RiskEvent() { ID=RiskType.RC_ABS_LOSE.ToString(), Name="账户资金保本值", IsSelected=true },
                    new RiskEvent() { ID=RiskType.RC_DAY_LOSE.ToString(), Name="当日资金保本比例" },
                    new RiskEvent() { ID=RiskType.RC_SUM_LOSE.ToString(), Name="累计资金保本比例" }
                } },

                new RiskEvent() { Name="交易风控", Childern=new List<RiskEvent>()
                {
                    new RiskEvent() { ID=RiskType.RC_FORBID_OPEN_BEFORE_CLOSE.ToString(), Name="收盘前禁止开仓" },
                    new RiskEvent() { ID=RiskType.RC_CLOSE_BEFORE_CLOSE.ToString(), Name="收盘前平仓" }
                } }
            };
            RiskEventTree.ItemsSource = _riskEvents;

            WndManager.AddWnd(WND_ID, this);
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Drops the WND_ID entry added in the constructor before the base class handles the
            // close.
            WndManager.RemoveWnd(WND_ID);
            base.OnClosing(e);
        }

        private void TreeViewItem_Selected(object sender, RoutedEventArgs e)
        {
            RiskEvent riskEvent = (e.OriginalSource as TreeViewItem).Header as RiskEvent;
            if (riskEvent == null)
            {
                return;
            }

            // A page is built only the first time its leaf is selected. Group nodes have no ID,
            // match no branch and keep RCPage null.
            if (riskEvent.RCPage == null)
            {
                if (riskEvent.ID == RiskType.RC_ABS_LOSE.ToString())
                    riskEvent.RCPage = new lose_risk.RCAbsLose();
                else if (riskEvent.ID == RiskType.RC_DAY_LOSE.ToString())
                    riskEvent.RCPage = new lose_risk.RCDayLose();
                else if (riskEvent.ID == RiskType.RC_SUM_LOSE.ToString())
                    riskEvent.RCPage = new lose_risk.RCSumLose();
                else if (riskEvent.ID == RiskType.RC_FORBID_OPEN_BEFORE_CLOSE.ToString())
                    riskEvent.RCPage = new open_risk.RCOpenLimit();
                else if (riskEvent.ID == RiskType.RC_CLOSE_BEFORE_CLOSE.ToString())
                    riskEvent.RCPage = new close_risk.RCAutoClose();
            }

            // Group headers stop here, so selecting one leaves the frame showing whatever page it
            // showed before.
            if (riskEvent.RCPage == null)
            {
                return;
            }

            PageNav.Navigate(riskEvent.RCPage);
        }
    }
}
