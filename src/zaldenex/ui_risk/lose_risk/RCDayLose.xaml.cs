/*
 * Page and store for per-account daily loss-ratio limits, kept in "rc_day_lose" and pushed to
 * AlvofenDll.setDayLoseRiskTrigger. The grid is bound to RCDayLoseConfig.Current.Records, so
 * inserts and removals show at once. Toggled records need an explicit refresh. The store passes
 * action 0 when adding or enabling, 1 when disabling and 2 when removing. It treats a return of 1
 * as success, saving only then for add and toggle.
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
    /// RCDayLose.xaml 的交互逻辑
    /// </summary>
    public partial class RCDayLose : Page
    {
        public RCDayLose()
        {
            InitializeComponent();
            AccountList.Init();
            ConfigDataGrid.ItemsSource = RCDayLoseConfig.Current.Records;
        }

        /// <summary>
        /// The ratio must lie in (0, 100]: 100 passes and 0 fails. A parse error or any other
        /// exception, including a null selected account, ends in the generic input-error message.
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
                var account = this.AccountList.SelectedAccount;
                // Each account may have only one record.
                if (RCDayLoseConfig.Current.HasRecord(account.AccountId))
                {
                    Helper.showErrorMsg(string.Format("账号【{0}】已配置，请检查已有配置项!", account.AccountId), Window.GetWindow(this));
                    return;
                }
                // Created enabled because AddRecords arms the trigger with action 0.
                var record = new RCDayLoseConfig.LoseRiskConfig { AccountID = account.AccountId, LoseValue = lose_value, Enabled = true };
                if (!RCDayLoseConfig.Current.AddRecords(record))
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
            var record = ConfigDataGrid.Items[ConfigDataGrid.SelectedIndex] as RCDayLoseConfig.LoseRiskConfig;
            if (RCDayLoseConfig.Current.EnabledStatus(record))
            {
                // The grid is committed first because ItemCollection.Refresh throws during an
                // edit. A refresh is needed because LoseRiskConfig raises no change notifications.
                ConfigDataGrid.CommitEdit();
                ConfigDataGrid.Items.Refresh();
                return;
            }
            Helper.showErrorMsg("控制失败，请联系技术支持!", Window.GetWindow(this));
        }

        private void Remove_Click(object sender, RoutedEventArgs e)
        {
            if (ConfigDataGrid.SelectedItem == null) return;
            var record = ConfigDataGrid.Items[ConfigDataGrid.SelectedIndex] as RCDayLoseConfig.LoseRiskConfig;
            // No error is shown on this path.
            RCDayLoseConfig.Current.RemoveRecords(record);
        }
    }

    class RCDayLoseConfig
    {
        public static RCDayLoseConfig Current = new RCDayLoseConfig();
        private RiskConfigFile _configFile;
        private ObservableCollection<LoseRiskConfig> _dataList;
        public ObservableCollection<LoseRiskConfig> Records { get { return _dataList; } }

        public RCDayLoseConfig()
        {
            _configFile = new RiskConfigFile("rc_day_lose");
            _dataList = _configFile.GetConfig<LoseRiskConfig>();
        }

        /// <summary>
        /// Re-arms the trigger for enabled records only.
        /// </summary>
        public void Start()
        {
            foreach (var item in _dataList)
            {
                if (item.Enabled) AlvofenDll.setDayLoseRiskTrigger(0, item.AccountID, item.LoseValue);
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
            // The DLL is called first; on any result other than 1 the list and file stay
            // unchanged.
            int retVal = AlvofenDll.setDayLoseRiskTrigger(0, record.AccountID, record.LoseValue);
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
            // The DLL result is ignored, and the file is saved only if the record was in the list.
            AlvofenDll.setDayLoseRiskTrigger(2, record.AccountID, record.LoseValue);
            if (_dataList.Remove(record)) { _configFile.SaveConfig(_dataList); }
        }

        /// <summary>
        /// The flag is flipped before the call so the new state picks the action. It is flipped
        /// back on failure, so the record keeps its old state.
        /// </summary>
        public bool EnabledStatus(LoseRiskConfig record)
        {
            record.Enabled = !record.Enabled;
            int retVal = AlvofenDll.setDayLoseRiskTrigger(record.Enabled ? 0 : 1, record.AccountID, record.LoseValue);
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
            /// A percentage from the page, in (0, 100].
            /// </summary>
            public double LoseValue { get; set; }
            public bool Enabled { get; set; }
        }
    }
}
