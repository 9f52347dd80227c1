/*
 * Shows one trading account's market, asset, order-entry, position, order and algo views, and
 * reflects the account's login status on the panel. Init stores the account and registers
 * updateStatus as a status listener. The Loaded handler then wires the child controls once, so
 * Init must run before the panel loads or nothing gets wired. Selections in the market, position
 * and order views all feed submitControl.selectInstrument, defaulting to open except where the
 * position view supplies its own direction. Each status change is forwarded to TradeEventHandler
 * and redrawn by setStatus.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using zaldenex.core;
using zaldenex.ui_control;
using VellaTro.tdcore;
using VellaTro.utility;

namespace zaldenex.tradesys
{
    /// <summary>
    /// TradeAccountPanel.xaml 的交互逻辑
    /// </summary>
    public partial class TradeAccountPanel : UserControl
    {
        private FutTradeAccount m_accData;
        private bool m_isInited;
        /// <summary>
        /// Set when the account enters the market-data-disconnected state, so ErrorText is cleared
        /// only on that transition; any non-error status resets it.
        /// </summary>
        private bool m_isDisconnected;

        public TradeAccountPanel()
        {
            InitializeComponent();

            this.Loaded += AccountPage_Loaded;
        }

        public void Init(FutTradeAccount accData)
        {
            m_accData = accData;
            m_accData.StatusListeners.Add(updateStatus);
        }

        void AccountPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again whenever the control re-enters the visual tree, so m_isInited
            // stops the wiring and event subscriptions from being repeated.
            if (!m_isInited && m_accData != null)
            {
                m_isInited = true;

                ExSplitter.Init(MainGrid, 0);

                m_accData.AddInstrumentEvent += MarketPanel.Add;
                MarketPanel.Init(m_accData, ConfigFile.GetAccountProductFilePath(m_accData.AccountId));
                // Instruments of existing positions are added so that held contracts are listed;
                // codes that findInst cannot resolve are skipped.
                foreach (UIPositionData pos in m_accData.PositionList)
                {
                    UIInstrumentData inst = SystemData.Current.findInst(pos.code);
                    if (inst != null)
                    {
                        MarketPanel.Add(inst);
                    }
                }
                MarketPanel.CodeSelectedEvent = (code) =>
                {
                    submitControl.selectInstrument(code, UIDirection.TODIRECTION_OPEN);
                };

                assetControl.initUI(m_accData);
                submitControl.initUI(m_accData);
                positionControl.LoadAccount(m_accData);
                positionControl.CodeSelectedEvent = (code,v) =>
                {
                    submitControl.selectInstrument(code, v);
                };
                orderControl.initUI(m_accData);
                orderControl.CodeSelectedEvent = (code) =>
                {
                    submitControl.selectInstrument(code, UIDirection.TODIRECTION_OPEN);
                };
                algoControl.Init(m_accData);

                setStatus();
            }
        }

        void updateStatus(FutTradeAccount accData)
        {
            TradeEventHandler.OnAccountStatus(accData.AccountId, accData.LoginStatus);
            setStatus();
        }

        private void setStatus()
        {
            if (m_accData.LoginStatus == UIAccountData.ACCSTATUS_DISCONNECTMD)
            {
                assetBorder.BorderBrush = Brushes.Red;
                if (!m_isDisconnected)
                {
                    m_isDisconnected = true;
                    ErrorText.Text = "";
                }
            }
            else if (m_accData.LoginStatus == UIAccountData.ACCSTATUS_LOGIN_ERR3TIMES)
            {
                assetBorder.BorderBrush = Brushes.Red;
                string errMsg;
                // With a non-zero LoginErrID the message also includes LoginErrMsg and the ID;
                // otherwise it names only the InvestorId.
                if (m_accData.LoginErrID != 0)
                {
                    errMsg = string.Format("账号【{0}】登录错误，连续错误3次账号将被锁定，请改正密码后再登录，或者联系技术人员：{1} ({2})，!", m_accData.InvestorId, m_accData.LoginErrMsg, m_accData.LoginErrID);
                }
                else
                {
                    errMsg = string.Format("账号【{0}】登录错误，连续错误3次账号将被锁定，请改正密码后再登录，或者联系技术人员!", m_accData.InvestorId);
                }
                ErrorText.Text = errMsg;
                // Runs on every status update that reports this state, so repeated reports show
                // the dialog again.
                Helper.showErrorMsg(errMsg, Window.GetWindow(this));
            }
            else if (m_accData.LoginStatus == UIAccountData.ACCSTATUS_SETTLEMENTCONFIRMED)
            {
                // Settlement-confirmed and every other status get the same blue border (RGB 65,
                // 177, 225), reset the disconnect flag and clear the error text.
                assetBorder.BorderBrush = new SolidColorBrush(Color.FromRgb(65, 177, 225));
                m_isDisconnected = false;
                ErrorText.Text = "";
            }
            else
            {
                assetBorder.BorderBrush = new SolidColorBrush(Color.FromRgb(65, 177, 225));
                m_isDisconnected = false;
                ErrorText.Text = "";
            }
        }
    }
}
