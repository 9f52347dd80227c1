/*
 * Builds the trading page for one account. The constructor looks up the shared account object by
 * id and registers a status listener. The first Loaded event wires the market, asset, submit,
 * position and order panels to that same object. Instrument picks from the market, position and
 * order panels are all routed into the submit control. Each status change is passed to
 * TradeEventHandler and then shown on the page as a border colour, an error line and popups. A
 * disconnect flag keeps a lost connection from popping up more than once.
 */
using System.Windows;
using System.Windows.Media;
using VellaTro.tdcore;
using VellaTro.utility;
using zaldenex.core;
using Button = System.Windows.Controls.Button;
using Color = System.Windows.Media.Color;
using Label = System.Windows.Controls.Label;
using Panel = System.Windows.Controls.Panel;
using ProgressBar = System.Windows.Controls.ProgressBar;
using zaldenex.ui_control;
using System.Windows.Controls;

namespace zaldenex
{
    /// <summary>
    /// AccountPage.xaml 的交互逻辑
    /// </summary>
    public partial class AccountPage : Page
    {
        /// <summary>
        /// Account object resolved once in the constructor and shared by every child panel on the
        /// page.
        /// </summary>
        FutTradeAccount m_accData;
        /// <summary>
        /// Loaded can fire again when the page is reattached to a visual tree, so this flag keeps
        /// the panels from being wired and subscribed twice.
        /// </summary>
        bool m_isInited;
        /// <summary>
        /// Set by the first CONNECTERR status and cleared only by LOGINED or another non-error
        /// state, so repeated disconnect notifications show one popup.
        /// </summary>
        bool m_isDisconnected;
        public AccountPage(string accId)
        {
            InitializeComponent();

            m_accData = SystemData.Current.findAccountData(accId);
            // The listener is added before the page loads, so updateStatus can run early;
            // setStatus only touches assetBorder and ErrorText, which exist once
            // InitializeComponent has run.
            m_accData.StatusListeners.Add(updateStatus);

            this.Loaded += AccountPage_Loaded;
        }

        private void AccountPage_Loaded(object sender, RoutedEventArgs e)
        {
            if (!m_isInited)
            {
                m_isInited = true;
                ExSplitter.Init(MainGrid, 0);

                // Instruments the account adds later go straight to the market panel. The loop
                // below adds the instruments already held in positions, skipping codes that
                // SystemData cannot resolve.
                m_accData.AddInstrumentEvent += MarketPanel.Add;
                MarketPanel.Init(m_accData, ConfigFile.GetAccountProductFilePath(m_accData.AccountId));
                foreach (var v in m_accData.PositionList)
                {
                    var inst = SystemData.Current.findInst(v.code);
                    if (inst != null)
                    {
                        MarketPanel.Add(inst);
                    }
                }
                MarketPanel.CodeSelectedEvent = (code) =>
                {
                    // Market and order selections pass the default volume of 1, while the position
                    // panel passes the row's own volume.
                    submitControl.selectInstrument(code, 1);
                };

                assetControl.initUI(m_accData);
                submitControl.initUI(m_accData);
                positionControl.LoadAccount(m_accData);
                // The position panel passes the row's side as the second argument, where the
                // market and order panels pass the constant 1.
                positionControl.CodeSelectedEvent = (code, side) =>
                {
                    submitControl.selectInstrument(code, side);
                };
                orderControl.initUI(m_accData);
                orderControl.CodeSelectedEvent = (code) =>
                {
                    submitControl.selectInstrument(code, 1);
                };
                // Applies the status already present at load time, so the page does not wait for a
                // listener call to show it.
                setStatus();
            }
        }


        private void updateStatus(FutTradeAccount accData)
        {
            // The status goes to the application-wide handler first, then this page redraws its
            // own indicators.
            TradeEventHandler.OnAccountStatus(accData.AccountId, accData.LoginStatus);
            setStatus();
        }

        private void setStatus()
        {
            // Every CONNECTERR call turns the border red, but only the first one builds the popup.
            // For example, two disconnect notices in a row give one popup and two repaints. The
            // message goes to the popup only, so ErrorText is cleared.
            if (m_accData.LoginStatus == AccountLogin.State.CONNECTERR)//连接断开
            {
                assetBorder.BorderBrush = Brushes.Red;
                if (m_isDisconnected) { return; }
                m_isDisconnected = true;
                string msg;
                if (m_accData.LoginErrID != 0)
                {
                    msg = $"账号【{m_accData.InvestorId}】从柜台断开：{m_accData.LoginErrMsg} ({m_accData.LoginErrID})";
                }
                else
                {
                    msg = $"账号【{m_accData.InvestorId}】从柜台断开.";
                }
                ErrorText.Text = "";
                msg.showErrorMsg(Window.GetWindow(this));

            }
            else if (m_accData.LoginStatus == AccountLogin.State.LOGINERR)//登录错误
            {
                // A login error shows a popup on every call and keeps the message in ErrorText. It
                // leaves m_isDisconnected unchanged, so disconnect, login error, disconnect in
                // that order produces only one disconnect popup.
                assetBorder.BorderBrush = Brushes.Red;
                string msg;
                if (m_accData.LoginErrID != 0)
                {
                    msg = $"账号【{m_accData.InvestorId}】登录错误，连续错误3次账号将被锁定，请改正密码后再登录，或者联系技术人员：{m_accData.LoginErrMsg} ({m_accData.LoginErrID})，!";
                }
                else
                {
                    msg = $"账号【{m_accData.InvestorId}】登录错误，连续错误3次账号将被锁定，请改正密码后再登录，或者联系技术人员!";
                }
                ErrorText.Text = msg;
                msg.showErrorMsg(Window.GetWindow(this));
            }
            else if (m_accData.LoginStatus == AccountLogin.State.LOGINED)
            {
                // LOGINED and every other state restore the normal border colour, clear the error
                // line and re-arm the disconnect popup.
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
