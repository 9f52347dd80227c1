/*
 * Displays one futures account's asset figures and status. initUI binds the panel to an account
 * and moves its registrations from any previous account to the new one. Status changes rebind the
 * status area through OnAccountStatus. Asset events from SystemEvent, keyed by account id, repaint
 * the figures through Update. Update reads the market values from the bound account, so it expects
 * initUI to have run first.
 */
using VellaTro.tdcore;
using VellaTro.utility;
using System.Windows.Controls;

namespace zaldenex
{
    /// <summary>
    /// AccountAssetPanel.xaml 的交互逻辑
    /// </summary>
    public partial class AccountAssetPanel : UserControl
    {
        /// <summary>
        /// Account currently shown. initUI replaces it and moves both listener registrations with
        /// it, and Update reads it for the option and market values.
        /// </summary>
        private FutTradeAccount m_accountData;
        public AccountAssetPanel()
        {
            InitializeComponent();
        }

        public void initUI(FutTradeAccount accData)
        {
            // Detach from the previous account first so that its status and asset events no longer
            // repaint this panel after the switch.
            if (m_accountData != null) {
                m_accountData.StatusListeners.Remove(OnAccountStatus);
                SystemEvent.Current.accountAssetListener.remove(m_accountData.AccountId, Update);
            }
            m_accountData = accData;
            // Removing before adding keeps a single registration when initUI is called again with
            // the same account.
            m_accountData.StatusListeners.Remove(OnAccountStatus);
            m_accountData.StatusListeners.Add(OnAccountStatus);

            this.AccountState.DataContext = m_accountData;
            // Paint the current figures immediately instead of waiting for the next asset event.
            Update(accData.AccountId, m_accountData.AssetData);
            SystemEvent.Current.accountAssetListener.remove(accData.AccountId, Update);
            SystemEvent.Current.accountAssetListener.registry(accData.AccountId, Update);
        }

        private void OnAccountStatus(FutTradeAccount accData)
        {
            // Clearing and then re-setting DataContext makes the bindings re-read the account even
            // when the same instance is passed back, because assigning an unchanged DataContext
            // raises no change.
            this.AccountState.DataContext = null;
            this.AccountState.DataContext = accData;
        }

        /// <summary>
        /// Asset listener callback. The id argument is not used; the values come from data and from
        /// m_accountData.
        /// </summary>
        private void Update(string id, UIAssetData data)
        {
            UpdateTime.Content       = System.DateTime.Now.ToString("HH:mm:ss");
            accBalance.Content       = Helper.toPriceStr(data.Balance);
            accPreBalance.Content    = Helper.toPriceStr(data.PreBalance);
            lbCommission.Content     = Helper.toPriceStr(data.Commission);
            lbMargin.Content         = Helper.toPriceStr(data.Margin);
            closeProfit.Foreground   = UIHelper.GetZDBrush(data.CloseProfit);
            closeProfit.Content      = Helper.toPriceStr(data.CloseProfit);
            frozenMargin.Content     = Helper.toPriceStr(data.FrozenMargin);
            frozenCommission.Content = Helper.toPriceStr(data.FrozenCommission);
            openProfit.Foreground    = UIHelper.GetZDBrush(data.OpenProfit);
            openProfit.Content       = Helper.toPriceStr(data.OpenProfit);
            availCash.Content        = Helper.toPriceStr(data.Avail);
            riskRatio.Content        = Helper.toPercentStr(data.getRiskRatio());
            if (m_accountData != null) {
                optionRight.Content  = Helper.toPriceStr(m_accountData.GetOptionMV());
            }
            // CalcMarketValue runs before the three market value reads so that they see freshly
            // calculated values.
            m_accountData.CalcMarketValue();
            LongMarketValue.Content  = Helper.toPriceStr(m_accountData.LongMarketValue);
            ShortMarketValue.Content = Helper.toPriceStr(m_accountData.ShortMarketValue);
            SumMarketValue.Content   = Helper.toPriceStr(m_accountData.SumMarketValue);
        }
    }
}
