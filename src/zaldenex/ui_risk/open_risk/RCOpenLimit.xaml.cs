/*
 * Page for the no-opening-before-close rule, where each rule ties an account to a start and end
 * time. Saves go through the shared RCOpenLimitConfig.Current, whose Records collection is bound
 * to the grid. Adding, toggling and removing work as on the loss page, but the rule's data is the
 * time window.
 */
using VellaTro.cmpt;
using VellaTro.tdcore;
using VellaTro.utility;
using Newtonsoft.Json;
using System;
using System.Windows;
using System.Windows.Controls;


namespace zaldenex.ui_risk.open_risk
{
    /// <summary>
    /// RCOpenLimit.xaml 的交互逻辑
    /// </summary>
    public partial class RCOpenLimit : Page
    {
        public RCOpenLimit()
        {
            InitializeComponent();

            AccountList.Init();

            ConfigDataGrid.ItemsSource = RCOpenLimitConfig.Current.Records;
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only the start time is required. An empty end time is allowed and is sent as 0
                // by the config class.
                if (string.IsNullOrEmpty(StartTime.Text))
                {
                    Helper.showErrorMsg("请选择起始时间!", Window.GetWindow(this));
                    StartTime.Focus();
                    return;
                }

                FutTradeAccount account = AccountList.SelectedAccount;
                // An account may hold several rules as long as the start or end text differs. Only
                // an exact match on all three values is refused.
                if (RCOpenLimitConfig.Current.HasRecord(account.AccountId, StartTime.Text, EndTime.Text))
                {
                    Helper.showErrorMsg(string.Format("账号【{0}】已配置，请检查已有配置项!", account.AccountId), Window.GetWindow(this));
                    return;
                }

                RCOpenLimitConfig.ConditionConfig config = new RCOpenLimitConfig.ConditionConfig()
                {
                    AccountID = account.AccountId,
                    StartTime = StartTime.Text,
                    EndTime = EndTime.Text,
                    Enabled = true
                };
                // The times are parsed to numbers inside AddRecords, so text that int.Parse
                // rejects throws and is caught below.
                if (!RCOpenLimitConfig.Current.AddRecords(config))
                {
                    Helper.showErrorMsg("添加失败，请联系技术支持!", Window.GetWindow(this));
                }
            }
            catch (Exception ex)
            {
                Helper.showErrorMsg("参数输入错误，请重新填写!", Window.GetWindow(this));
            }
        }

        private void EnabledAction_Click(object sender, RoutedEventArgs e)
        {
            if (this.ConfigDataGrid.SelectedItem == null)
            {
                return;
            }
            RCOpenLimitConfig.ConditionConfig config = this.ConfigDataGrid.Items[this.ConfigDataGrid.SelectedIndex] as RCOpenLimitConfig.ConditionConfig;
            if (RCOpenLimitConfig.Current.EnabledStatus(config))
            {
                // ConditionConfig does not notify changes, so the grid is refreshed to show the
                // flipped Enabled flag.
                this.ConfigDataGrid.CommitEdit();
                this.ConfigDataGrid.Items.Refresh();
            }
            else
            {            
                Helper.showErrorMsg("控制失败，请联系技术支持!", Window.GetWindow(this));
            }
        }

        private void Remove_Click(object sender, RoutedEventArgs e)
        {
            if (this.ConfigDataGrid.SelectedItem == null)
            {
                return;
            }
            RCOpenLimitConfig.ConditionConfig config = this.ConfigDataGrid.Items[this.ConfigDataGrid.SelectedIndex] as RCOpenLimitConfig.ConditionConfig;
            // No result is returned. The row leaves the grid when the bound collection changes.
            RCOpenLimitConfig.Current.RemoveRecords(config);
        }
    }
}
