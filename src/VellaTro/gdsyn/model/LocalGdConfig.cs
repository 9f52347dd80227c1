/*
 * Describes one follow-trading link from a master account to a trade account, used both as a
 * stored record and as a bound view model. Only members tagged JsonProperty go into the stored
 * JSON; account objects, balance strings and the status callback live only at runtime. Init or
 * Update registers UpdateAsset with the asset listener for TradeAccountID, which then fills the
 * bindable balance strings, and Release unregisters it. IsEnabledExec and CalcVol decide whether
 * an instrument is followed and how many lots to send, using the whitelist in m_whiteList.
 */
using VellaTro.tdcore;
using VellaTro.utility;
using Newtonsoft.Json;
using System;
using System.Runtime.Serialization;

namespace VellaTro.gdsyn.model
{
    [JsonObject(MemberSerialization.OptIn)]
    public class LocalGdConfig : VerifyViewModelBase
    {
        [JsonProperty]
        public string MasterAccountID { get; set; }
        [JsonProperty]
        public int PriceType { get; set; }
        [JsonProperty]
        public int ClosePriceType { get; set; }
        [JsonProperty]
        public int OpenAddPriceTick { get; set; }
        [JsonProperty]
        public int CloseAddPriceTick { get; set; }
        [JsonProperty]
        public string TradeAccountID { get; set; }
        [JsonProperty]
        public int CloseFirstMode { get; set; }
        [JsonProperty]
        public double MarginRiskRate { get; set; }
        [JsonProperty]
        public double VolRate { get; set; }
        [JsonProperty]
        public int MinVol { get; set; }
        [JsonProperty]
        public int MaxVol { get; set; }
        /// <summary>
        /// Stores the whitelist as text: the getter serializes m_whiteList and the setter parses
        /// into it. The field initializer creates m_whiteList before the constructor runs, so it
        /// exists when deserialization or Update calls this setter.
        /// </summary>
        [JsonProperty]
        public string FilterList {
            get
            {
                return m_whiteList.ToString();
            }
            set
            {
                m_whiteList.FromString(value);
            }
        }

        private bool _isEnabled = false;
        [JsonProperty]
        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                bool oldVal = _isEnabled;
                Set(ref _isEnabled, value);
                // OnChangeStatus fires only when the value really changes, after Set has stored
                // it; assigning the same value again raises nothing.
                if (oldVal != value && OnChangeStatus != null)
                {
                    OnChangeStatus(this, value);
                }
            }
        }

        [JsonProperty]
        public bool IsReversed { get; set; }
        [JsonProperty]
        public int OpenSignalSourceValue { get; set; }
        [JsonProperty]
        public int CloseSignalSourceValue { get; set; }

        [JsonProperty]
        public GDGuardModel OpenGuardModel { get; set; }
        [JsonProperty]
        public GDGuardModel CloseGuardModel { get; set; }

        /// <summary>
        /// Not tagged JsonProperty, so opt-in serialization never writes it; Release sets it to
        /// null.
        /// </summary>
        [IgnoreDataMember]
        public Action<LocalGdConfig, bool> OnChangeStatus;
        /// <summary>
        /// Joins the master and trade IDs with '-', e.g. A1 and B2 give "A1-B2"; the manager finds
        /// configs by this value.
        /// </summary>
        [IgnoreDataMember]
        public string Id
        {
            get
            {
                return this.MasterAccountID + '-' + this.TradeAccountID;
            }
        }

        [IgnoreDataMember]
        public int MasterAccountStatus
        {
            // Reads through MasterTradeAccount, which is assigned after loading rather than taken
            // from JSON, so it must be set before this is read.
            get { return this.MasterTradeAccount.LoginStatus; }
        }
        [IgnoreDataMember]
        public FutTradeAccount MasterTradeAccount { get; set; }
        [IgnoreDataMember]
        public int TradeAccountStatus
        {
            get { return this.TradeAccount.LoginStatus; }
        }
        [IgnoreDataMember]
        public FutTradeAccount TradeAccount { get; set; }

        [IgnoreDataMember]
        public string ProductClassString { get { return m_whiteList.ToProductClassString(); } }
        [IgnoreDataMember]
        public string ProductString { get { return m_whiteList.ToProductString(); } }

        /// <summary>
        /// The balance display strings below are filled by UpdateAsset and carry no JsonProperty
        /// tag, so they are never stored.
        /// </summary>
        private string _accBalance;
        public string AccBalance
        {
            get => _accBalance;
            set => Set(ref _accBalance, value);
        }
        private string _availCash;
        public string AvailCash
        {
            get => _availCash;
            set => Set(ref _availCash, value);
        }
        private string _lbMargin;
        public string Margin
        {
            get => _lbMargin;
            set => Set(ref _lbMargin, value);
        }
        private string _openProfit;
        public string OpenProfit
        {
            get => _openProfit;
            set => Set(ref _openProfit, value);
        }
        private string _riskRatio;
        public string RiskRatio
        {
            get => _riskRatio;
            set => Set(ref _riskRatio, value);
        }
        [IgnoreDataMember]
        public TradeWhileList WhiteList { get { return m_whiteList; } }

        public bool IsEnabledExec(UIInstrumentData target)
        {
            // All four must hold: the link is enabled, MinVol and VolRate are positive, and the
            // instrument passes the whitelist.
            return IsEnabled && this.MinVol > 0 && this.VolRate > 0 && InWhiteList(target);
        }

        private bool InWhiteList(UIInstrumentData target)
        {
            // An empty whitelist accepts every instrument.
            return this.m_whiteList.IsEmpty() || this.m_whiteList.IsMatch(target);
        }

        /// <summary>
        /// Scales vol by VolRate and truncates toward zero, then caps at MaxVol and after that
        /// raises to MinVol, so MinVol wins when MaxVol &lt; MinVol. Example: vol 3 and VolRate 1.5
        /// give (int)4.5 = 4; vol 1 and VolRate 0.3 give 0, which is raised to MinVol 1.
        /// Instruments outside a non-empty whitelist get 0.
        /// </summary>
        public int CalcVol(UIInstrumentData target, int vol)
        {
            if (InWhiteList(target))
            {
                int nVol = (int)(vol * this.VolRate);

                if (nVol > this.MaxVol) nVol = this.MaxVol;
                if (nVol < this.MinVol) nVol = this.MinVol;

                return nVol;
            }
    
            return 0;
        }

        public LocalGdConfig()
        {
            // Close orders start with price type 2, while PriceType starts at 0.
            ClosePriceType = 2;
        }

        public void Init()
        {
            RegAssetListener();
        }

        /// <summary>
        /// Copies every setting from config into this live instance so existing bindings stay
        /// attached. The listener is re-registered only when the trade account changes: the same ID
        /// keeps its registration, and a different non-empty old ID is removed before the new one
        /// is registered after the copy. This instance's TradeAccountID is read before anything is
        /// copied, so it must not be null.
        /// </summary>
        public void Update(LocalGdConfig config)
        {
            bool isNew = true;
            if (this.TradeAccountID.Equals(config.TradeAccountID))
            {
                isNew = false;
            }
            else if (!String.IsNullOrEmpty(this.TradeAccountID) && !this.TradeAccountID.Equals(config.TradeAccountID))
            {
                UnRegAssetListener();
            }

            this.MasterAccountID = config.MasterAccountID;
            this.MasterTradeAccount = config.MasterTradeAccount;
            this.MarginRiskRate = config.MarginRiskRate;
            this.PriceType = config.PriceType;
            this.ClosePriceType = config.ClosePriceType;
            this.OpenAddPriceTick = config.OpenAddPriceTick;
            this.CloseAddPriceTick = config.CloseAddPriceTick;
            this.TradeAccountID = config.TradeAccountID;
            this.TradeAccount = config.TradeAccount;
            this.CloseFirstMode = config.CloseFirstMode;
            this.MarginRiskRate = config.MarginRiskRate;
            this.VolRate = config.VolRate;
            this.MinVol = config.MinVol;
            this.MaxVol = config.MaxVol;
            this.FilterList = config.FilterList;
            this.IsReversed = config.IsReversed;
            this.OpenSignalSourceValue = config.OpenSignalSourceValue;
            this.CloseSignalSourceValue = config.CloseSignalSourceValue;
            this.OpenGuardModel = config.OpenGuardModel;
            this.CloseGuardModel = config.CloseGuardModel;

            if (isNew)
            {
                RegAssetListener();
            }
        }

        public int GetPriceType(bool isOpen)
        {
            // Opening orders use PriceType and closing orders use ClosePriceType.
            return isOpen ? this.PriceType : this.ClosePriceType;
        }

        public void Release()
        {
            // Disabling first means OnChangeStatus still fires with false if the link was enabled,
            // before the listener and the callback are dropped.
            IsEnabled = false;
            UnRegAssetListener();
            OnChangeStatus = null;
        }

        private void RegAssetListener()
        {
            // Empty IDs are skipped, so a config without a trade account never receives asset
            // updates.
            if(!String.IsNullOrEmpty(this.TradeAccountID))
                SystemEvent.Current.accountAssetListener.registry(this.TradeAccountID, UpdateAsset);
        }

        private void UnRegAssetListener()
        {
            if (!String.IsNullOrEmpty(this.TradeAccountID))
                SystemEvent.Current.accountAssetListener.remove(this.TradeAccountID, UpdateAsset);
        }

        /// <summary>
        /// Called by the asset listener with the account id and the latest asset data; each figure
        /// is formatted to text before it is assigned.
        /// </summary>
        private void UpdateAsset(string id, UIAssetData data)
        {
            AccBalance = VellaTro.utility.Helper.toPriceStr(data.Balance);
            AvailCash = VellaTro.utility.Helper.toPriceStr(data.Avail);
            Margin = VellaTro.utility.Helper.toPriceStr(data.Margin);
            OpenProfit = VellaTro.utility.Helper.toPriceStr(data.OpenProfit);
            RiskRatio = VellaTro.utility.Helper.toPercentStr(data.getRiskRatio());
        }

        private TradeWhileList m_whiteList = new TradeWhileList();
    }
}
