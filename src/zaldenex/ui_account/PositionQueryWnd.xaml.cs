/*
 * Opens a historical position query for one account, titling the window with its nickname and
 * initialising the panel with its account id.
 */
using VellaTro.tdcore;
using MahApps.Metro.Controls;

namespace zaldenex.ui_account
{
    /// <summary>
    /// PositionQueryWnd.xaml 的交互逻辑
    /// </summary>
    public partial class PositionQueryWnd : MetroWindow
    {
        public PositionQueryWnd(FutTradeAccount tradeAccount)
        {
            InitializeComponent();
            this.Title = string.Format("账号【{0}】历史持仓查询", tradeAccount.AccountNick);
            MainPanel.Init(tradeAccount.AccountId);
        }
    }
}
