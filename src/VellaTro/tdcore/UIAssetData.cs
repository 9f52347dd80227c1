/*
 * Funds of an account in one currency (UIAssetData), refreshed from the engine's AssetData, and
 * the copy of a pushed AssetData that crosses to the UI thread (OrgAssetData). The account's
 * login status is kept here too (FutTradeAccount.LoginStatus).
 */
using System.ComponentModel;
using VellaTro.dll;

namespace VellaTro.tdcore
{
    /// <summary>
    /// Wraps a pushed AssetData in a class, so the report can be handed to another thread as one
    /// object reference.
    /// </summary>
    public class OrgAssetData
    {
        public AlvofenDll.AssetData data;

        public OrgAssetData(ref AlvofenDll.AssetData data)
        {
            this.data = data;
        }
    }

    public class UIAssetData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private int m_status;

        public UIAssetData(string accId)
        {
            AccountId = accId;
        }

        /// <summary>
        /// Copies every fund figure from the engine record, with positionProfit going to
        /// OpenProfit, then raises a single notification for all of them. AccountId, AccNick and
        /// Status are not touched here.
        /// </summary>
        public void Update(ref AlvofenDll.AssetData asset)
        {
            Currency = asset.currency;
            PreBalance = asset.preBalance;
            Balance = asset.balance;
            Avail = asset.avail;
            Margin = asset.margin;
            FrozenMargin = asset.frozenMargin;
            Commission = asset.commission;
            FrozenCommission = asset.frozenCommission;
            CloseProfit = asset.closeProfit;
            OpenProfit = asset.positionProfit;
            Deposit = asset.deposit;
            Withdraw = asset.withdraw;
            WithdrawQuota = asset.withdrawQuota;
            Notify();
        }

        /// <summary>
        /// An empty property name tells bindings that every property may have changed, so the whole
        /// row refreshes at once. With no subscriber, nothing happens.
        /// </summary>
        private void Notify()
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(string.Empty));
        }

        public string AccountId { get; private set; }
        /// <summary>
        /// Setting AccNick raises no notification, so a bound control shows the new nick only after
        /// the next Update or Status change.
        /// </summary>
        public string AccNick { get; set; }

        /// <summary>
        /// 登录状态（BQTD_LogonStatus 的编号）
        /// </summary>
        public int Status
        {
            get { return m_status; }
            // Notifies even when the value is unchanged.
            set { m_status = value; Notify(); }
        }

        public string Currency { get; private set; }
        public double PreBalance { get; private set; }
        public double Balance { get; private set; }
        public double Avail { get; private set; }
        public double Margin { get; private set; }
        public double FrozenMargin { get; private set; }
        public double Commission { get; private set; }
        public double FrozenCommission { get; private set; }
        public double CloseProfit { get; private set; }
        /// <summary>
        /// 持仓盈亏
        /// </summary>
        public double OpenProfit { get; private set; }
        public double Deposit { get; private set; }
        public double Withdraw { get; private set; }
        public double WithdrawQuota { get; private set; }

        /// <summary>
        /// 风险度：保证金占用 / 权益
        /// </summary>
        public double getRiskRatio()
        {
            // For example, margin 30000 and balance 100000 give 0.3. A balance of zero or below
            // gives 0 instead of dividing.
            return Balance > 0 ? Margin / Balance : 0;
        }

        /// <summary>
        /// 资金使用率：保证金占用与冻结保证金 / 权益
        /// </summary>
        public double getUseRatio()
        {
            // Same base as getRiskRatio plus frozen margin. For example, (30000 + 10000) / 100000
            // gives 0.4. A balance of zero or below gives 0.
            return Balance > 0 ? (Margin + FrozenMargin) / Balance : 0;
        }
    }
}
