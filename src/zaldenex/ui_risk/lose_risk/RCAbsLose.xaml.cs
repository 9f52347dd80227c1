/*
 * Page for the absolute-loss rule. The user picks an account, a loss limit, an optional profit
 * limit and how closing orders are priced, then saves one rule per account. Every change goes
 * through the shared RCAbsLoseConfig.Current, whose Records collection is bound to the grid, so
 * additions and removals appear without reloading. Toggling and removing act on the grid's
 * selected row. Double-clicking a row copies its values back into the input fields.
 */
using VellaTro.cmpt;
using VellaTro.dll;
using VellaTro.tdcore;
using VellaTro.utility;
using Newtonsoft.Json;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace zaldenex.ui_risk.lose_risk
{
    /// <summary>
    /// RCAbsLose.xaml 的交互逻辑
    /// </summary>
    public partial class RCAbsLose : Page
    {
        public RCAbsLose()
        {
            InitializeComponent();

            AccountList.Init();
            // The handler fills in the dependent fields each time the closing price type changes.
            ClosePriceTypeList.SelectionChanged = PriceTypeList_SelectionChanged;

            ConfigDataGrid.ItemsSource = RCAbsLoseConfig.Current.Records;
        }

        private void PriceTypeList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Returns while the tick text box field is still null, so a selection change raised
            // before it exists does nothing.
            if (AddPriceTickText == null)
            {
                return;
            }
            // ANY_PRICE blanks the tick, retry and timeout fields and locks the tick box. Any
            // other type unlocks it and preloads 3 retries and a 1000 ms timeout.
            if (ClosePriceTypeList.SelectedPriceType == OrderPriceType.ANY_PRICE)
            {
                AddPriceTickText.Text = "";
                AddPriceTickText.IsEnabled = false;

                this.RetryTimesText.Text = "";
                this.SubmitTimeout.Text = "";
            }
            else
            {
                AddPriceTickText.IsEnabled = true;

                this.RetryTimesText.Text = "3";
                this.SubmitTimeout.Text = "1000";
            }
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                double lossValue = Helper.toDouble(LoseLimitText.Text.Trim());
                double profitValue = Helper.toDouble(ProfitLimitText.Text.Trim());
                // At least one limit must be positive, and a positive profit must exceed the loss.
                // For example, loss 5000 with profit 0 passes. Loss 5000 with profit 4000 is
                // rejected by the next check. Both at 0 is rejected here.
                if (lossValue<=0.0 && profitValue<=0.0)
                {
                    Helper.showErrorMsg("止盈/止损参数输入错误，请重新填写!", Window.GetWindow(this));
                    LoseLimitText.Focus();
                    return;
                }
                if (profitValue>0.0 && profitValue<=lossValue)
                {
                    Helper.showErrorMsg("如设置止盈，止盈值必须大于止损值，请重新填写!", Window.GetWindow(this));
                    ProfitLimitText.Focus();
                    return;
                }

                FutTradeAccount account = AccountList.SelectedAccount;
                // Only one rule per account is allowed. To change a rule, remove it and add it
                // again; a double-click can refill the form first.
                if (RCAbsLoseConfig.Current.HasRecord(account.AccountId))
                {
                    Helper.showErrorMsg(string.Format("账号【{0}】已配置，请检查已有配置项!", account.AccountId), Window.GetWindow(this));
                    return;
                }
                RCAbsLoseConfig.LoseRiskConfig config = new RCAbsLoseConfig.LoseRiskConfig()
                {
                    AccountID = account.AccountId,
                    LoseValue = lossValue,
                    ProfitValue = profitValue,
                    Enabled = true,

                    PriceType = (int)ClosePriceTypeList.SelectedPriceType,
                    PriceValue = Helper.toInt(AddPriceTickText.Text),
                    OrderTimeout = Helper.toInt(SubmitTimeout.Text),
                    RetryTimes = Helper.toInt(RetryTimesText.Text),
                };
                // AddRecords adds the row only when the engine accepts the rule, so a failure
                // leaves the grid unchanged.
                if (!RCAbsLoseConfig.Current.AddRecords(config))
                {
                    Helper.showErrorMsg("添加失败，请联系技术支持!", Window.GetWindow(this));
                }
            }
            catch (Exception ex)
            {
                // Any exception raised in the try block ends here with the same generic input
                // message.
                Helper.showErrorMsg("参数输入错误，请重新填写!", Window.GetWindow(this));
            }
        }

        private void EnabledAction_Click(object sender, RoutedEventArgs e)
        {
            if (this.ConfigDataGrid.SelectedItem == null)
            {
                return;
            }
            RCAbsLoseConfig.LoseRiskConfig config = this.ConfigDataGrid.Items[this.ConfigDataGrid.SelectedIndex] as RCAbsLoseConfig.LoseRiskConfig;
            if (RCAbsLoseConfig.Current.EnabledStatus(config))
            {
                // LoseRiskConfig raises no change notifications, so the grid is refreshed by hand
                // to show the new Enabled value.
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
            RCAbsLoseConfig.LoseRiskConfig config = this.ConfigDataGrid.Items[this.ConfigDataGrid.SelectedIndex] as RCAbsLoseConfig.LoseRiskConfig;
            // Removal reports no result. The row leaves the grid through the bound
            // ObservableCollection.
            RCAbsLoseConfig.Current.RemoveRecords(config);
        }

        private void ConfigDataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // This only fills the form and saves nothing. Saving the same account again is refused
            // by the duplicate check.
            RCAbsLoseConfig.LoseRiskConfig config = this.ConfigDataGrid.SelectedItem as RCAbsLoseConfig.LoseRiskConfig;
            if (config != null)
            {
                AccountList.SelectedValue = SystemData.Current.findAccountData(config.AccountID);
                LoseLimitText.Text = config.LoseValue.ToString();
                ProfitLimitText.Text = config.ProfitValue.ToString();
                // PriceType is stored as an int and cast back to the enum here.
                ClosePriceTypeList.SelectedPriceType = (OrderPriceType)config.PriceType;
                AddPriceTickText.Text = config.PriceValue.ToString();
                SubmitTimeout.Text = config.OrderTimeout.ToString();
                RetryTimesText.Text = config.RetryTimes.ToString();
            }
        }
    }
}
