/*
 * The 保证金查询 window of one account (menu 账户 › 保证金查询): hosts the CMRatioQueryPanel and starts it
 * with the account id.
 */
using VellaTro.tdcore;
using MahApps.Metro.Controls;

namespace zaldenex.ui_account
{
    /// <summary>
    /// CMRatioQueryWnd.xaml 的交互逻辑
    /// </summary>
    public partial class CMRatioQueryWnd : MetroWindow
    {
        public CMRatioQueryWnd(FutTradeAccount tradeAccount)
        {
            InitializeComponent();
            this.Title = string.Format("账号【{0}】保证金及手续费查询", tradeAccount.AccountNick);
            MainPanel.Init(tradeAccount.AccountId);
        }
    }
}
