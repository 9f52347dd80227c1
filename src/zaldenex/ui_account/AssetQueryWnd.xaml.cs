/*
 * The 资金查询 window of one account (menu 账户 › 资金查询): hosts the AssetQueryPanel and starts it
 * with the account id.
 */
using VellaTro.tdcore;
using MahApps.Metro.Controls;

namespace zaldenex.ui_account
{
    /// <summary>
    /// AssetQueryWnd.xaml 的交互逻辑
    /// </summary>
    public partial class AssetQueryWnd : MetroWindow
    {
        public AssetQueryWnd(FutTradeAccount tradeAccount)
        {
            InitializeComponent();
            this.Title = string.Format("账号【{0}】历史资金查询", tradeAccount.AccountNick);
            MainPanel.Init(tradeAccount.AccountId);
        }
    }
}
