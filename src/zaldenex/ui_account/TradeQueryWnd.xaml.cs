/*
 * Opens a historical trade query for one account, titling the window with its nickname and
 * initialising the panel with its account id.
 */
using VellaTro.tdcore;
using MahApps.Metro.Controls;

namespace zaldenex.ui_account
{
    /// <summary>
    /// TradeQueryWnd.xaml 的交互逻辑
    /// </summary>
    public partial class TradeQueryWnd : MetroWindow
    {
        public TradeQueryWnd(FutTradeAccount tradeAccount)
        {
            InitializeComponent();
            this.Title = string.Format("账号【{0}】历史成交查询", tradeAccount.AccountNick);
            MainPanel.Init(tradeAccount.AccountId);
        }
    }
}
