/*
 * Combines an asset view and a position table, and LoadAccount passes the same account to both,
 * the asset view first.
 */
using VellaTro.tdcore;
using VellaTro.utility;
using System.Windows.Controls;

namespace zaldenex.ui_control
{
    /// <summary>
    /// SimpleAccountPanel.xaml 的交互逻辑
    /// </summary>
    public partial class SimpleAccountPanel : UserControl
    {
        public SimpleAccountPanel()
        {
            InitializeComponent();
        }

        public void LoadAccount(FutTradeAccount acc)
        {
            assetControl.initUI(acc);
            positionControl.LoadAccount(acc);
        }
    }
}
