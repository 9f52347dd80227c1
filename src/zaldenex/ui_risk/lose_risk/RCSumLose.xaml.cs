/*
 * Page and store for per-account cumulative loss limits measured against a starting cash amount,
 * kept in "rc_sum_lose". Each change goes through AlvofenDll.setSumLoseRiskTrigger. The store
 * passes action 0 to add or enable, 1 to disable and 2 to remove, along with InitValue and
 * LoseValue. A return of 1 is success, and only then are add and toggle saved. The grid binds
 * RCSumLoseConfig.Current.Records directly, so list changes appear without further calls.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using VellaTro.dll;
using VellaTro.tdcore;
using VellaTro.utility;
namespace zaldenex.ui_risk.lose_risk
{
    /// <summary>
    /// RCSumLose.xaml 的交互逻辑
    /// </summary>
    public partial class RCSumLose : Page
    {
        public RCSumLose()
        {
            InitializeComponent();
            AccountList.Init();
            ConfigDataGrid.ItemsSource = RCSumLoseConfig.Current.Records;
        }

        /// <summary>
        /// The loss ratio must be in (0, 100] and the starting cash at least 0, so 0 cash is
        /// accepted. A parse failure or any other exception, such as no account being selected,
        /// shows the generic input-error message.
        /// </summary>
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                double lose_value = double.Parse(LoseLimitText.Text.Trim());
                if (lose_value <= 0 || lose_value > 100)
                {
                    Helper.showErrorMsg("亏损比例只能在(0 ~ 100)之间，请重新填写!", Window.GetWindow(this));
                    this.LoseLimitText.Focus();
                    return;
                }
                double begin_cash = double.Parse(BeginCashText.Text.Trim());
                if (begin_cash < 0)
                {
                    Helper.showErrorMsg("初始资金填写错误，请重新填写!", Window.GetWindow(this));
                    this.BeginCashText.Focus();
                    return;
                }
                var account = this.AccountList.SelectedAccount;
                // Each account may have only one record.
                if (RCSumLoseConfig.Current.HasRecord(account.AccountId))
                {
                    Helper.showErrorMsg(string.Format("账号【{0}】已配置，请检查已有配置项!", account.AccountId), Window.GetWindow(this));
                    return;
                }
                // Marked enabled because AddRecords arms the trigger with action 0.
                var record = new RCSumLoseConfig.LoseRiskConfig { AccountID = account.AccountId,InitValue = begin_cash, LoseValue = lose_value, Enabled = true };
                if (!RCSumLoseConfig.Current.AddRecords(record))
                {
                    Helper.showErrorMsg("添加失败，请联系技术支持!", Window.GetWindow(this));
                }
            }
            catch (Exception)
            {
                Helper.showErrorMsg("参数输入错误，请重新填写!", Window.GetWindow(this));
            }
        }

        private void EnabledAction_Click(object sender, RoutedEventArgs e)
        {
            if (ConfigDataGrid.SelectedItem == null) return;
            var record = ConfigDataGrid.Items[ConfigDataGrid.SelectedIndex] as RCSumLoseConfig.LoseRiskConfig;
            if (RCSumLoseConfig.Current.EnabledStatus(record))
            {
                // CommitEdit must come before Refresh, which throws while an edit is open. The
                // refresh is needed because record changes raise no notifications.
                ConfigDataGrid.CommitEdit();
                ConfigDataGrid.Items.Refresh();
                return;
            }
            Helper.showErrorMsg("控制失败，请联系技术支持!", Window.GetWindow(this));
        }

        private void Remove_Click(object sender, RoutedEventArgs e)
        {
            if (ConfigDataGrid.SelectedItem == null) return;
            var record = ConfigDataGrid.Items[ConfigDataGrid.SelectedIndex] as RCSumLoseConfig.LoseRiskConfig;
            // Nothing is reported to the user here, whatever the DLL returns.
            RCSumLoseConfig.Current.RemoveRecords(record);
        }
    }

    class RCSumLoseConfig
    {
        public static RCSumLoseConfig Current = new RCSumLoseConfig();
        private RiskConfigFile _configFile;
        private ObservableCollection<LoseRiskConfig> _dataList;
        public ObservableCollection<LoseRiskConfig> Records { get { return _dataList; } }

        public RCSumLoseConfig()
        {
            _configFile = new RiskConfigFile("rc_sum_lose");
            _dataList = _configFile.GetConfig<LoseRiskConfig>();
        }

        /// <summary>
        /// Only enabled records are sent, each with action 0.
        /// </summary>
        public void Start()
        {
            foreach (var item in _dataList)
            {
                if (item.Enabled) AlvofenDll.setSumLoseRiskTrigger(0, item.AccountID, item.InitValue, item.LoseValue);
            }
        }

        public bool HasRecord(string accId)
        {
            foreach (var item in _dataList)
            {
                if (item.AccountID == accId) return true;
            }
            return false;
        }

        public bool AddRecords(LoseRiskConfig record)
        {
            // Nothing is stored unless the DLL returns 1.
            int retVal = AlvofenDll.setSumLoseRiskTrigger(0, record.AccountID, record.InitValue, record.LoseValue);
            if (retVal == 1)
            {
                _dataList.Insert(0, record);
                _configFile.SaveConfig(_dataList);
                return true;
            }
            return false;
        }

        public void RemoveRecords(LoseRiskConfig record)
        {
            // Removal goes ahead whatever the DLL returns, and the file is rewritten only if the
            // record was found.
            AlvofenDll.setSumLoseRiskTrigger(2, record.AccountID, record.InitValue, record.LoseValue);
            if (_dataList.Remove(record)) { _configFile.SaveConfig(_dataList); }
        }

        /// <summary>
        /// The flag is set to its new state before the call so the action code follows it. It is
        /// reverted when the DLL does not return 1, leaving the record unchanged.
        /// </summary>
        public bool EnabledStatus(LoseRiskConfig record)
        {
            record.Enabled = !record.Enabled;
            int retVal = AlvofenDll.setSumLoseRiskTrigger(record.Enabled ? 0 : 1, record.AccountID, record.InitValue, record.LoseValue);
            if (retVal == 1)
            {
                _configFile.SaveConfig(_dataList);
                return true;
            }
            record.Enabled = !record.Enabled;
            return false;
        }

        public class LoseRiskConfig
        {
            public string AccountID { get; set; }
            /// <summary>
            /// The starting cash the loss is measured from, at least 0 when entered on the page.
            /// </summary>
            public double InitValue { get; set; }
            /// <summary>
            /// A percentage, in (0, 100] when entered on the page.
            /// </summary>
            public double LoseValue { get; set; }
            public bool Enabled { get; set; }
        }
    }
}
