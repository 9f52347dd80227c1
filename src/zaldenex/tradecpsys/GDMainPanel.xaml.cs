/*
 * Shows the rules that pair a master trade account with a trade account, in a grid bound to
 * LocalGdConfigMananger's list, next to a table of signals and their orders. The constructor
 * starts LocalGdSystem, registers account-status listeners, hooks the live signal and order
 * callbacks, replays the signals already being traced, and enables every rule when auto-start was
 * saved. Editing and copying go through GDSettingWnd, which calls back UpdateConfigTable to check
 * authorization and store the rule. Starting or stopping a rule sets IsEnabled and then passes the
 * rule to LocalGdSystem.UpdateConfigStatus. Each change ends with Items.Refresh so the grid
 * redraws.
 */
using VellaTro.gdsyn;
using VellaTro.gdsyn.model;
using VellaTro.module.gdsyn.model;
using VellaTro.tdcore;
using VellaTro.utility;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using zaldenex.core;

namespace zaldenex.tradecpsys
{
    public partial class GDMainPanel : UserControl
    {
        public GDMainPanel()
        {
            InitializeComponent();

            //初始化本地Gd系统
            LocalGdSystem.Current.Init();

            InitAccountStatus();
            SlaveConfigDataGrid.ItemsSource = LocalGdConfigMananger.Current.ConfigList;

            //信号回调
            LocalGdSystem.Current.SignalAction += SignalTable.OnSignal;
            LocalGdSystem.Current.SignalOrderAction += SignalTable.OnOrder;

            //显示信号订单追踪
            foreach (var unit in LocalGdSystem.Current.GDUnitList)
            {
                // Replays signals and orders recorded before this panel existed; each tracer's
                // signal is fed to the table before its orders.
                foreach (var tracer in unit.SignalTraceDict.Values)
                {
                    SignalTable.OnSignal(tracer.TradeSignal);

                    foreach (var order in tracer.OrderList)
                    {
                        SignalTable.OnOrder(order);
                    }
                }
            }

            // A null AppCfg leaves the checkbox at its markup default. With auto-start on, only
            // disabled rules are switched on and passed to UpdateConfigStatus, and rules already
            // running are left alone.
            if (ConfigFile.AppCfg != null)
            {
                DefaultStartALL.IsChecked = ConfigFile.AppCfg.enabledAutoStartRule;
                if (ConfigFile.AppCfg.enabledAutoStartRule == true)
                {
                    foreach (var unit in LocalGdConfigMananger.Current.ConfigList)
                    {
                        if (unit.IsEnabled == false)
                        {
                            unit.IsEnabled = true;
                            LocalGdSystem.Current.UpdateConfigStatus(unit);
                        }
                    }
                    SlaveConfigDataGrid.Items.Refresh();
                }
            }
        }

        /// <summary>
        /// Each rule listens on both of its accounts, so a status change on either side refreshes
        /// the grid.
        /// </summary>
        void InitAccountStatus()
        {
            foreach (var cfgData in LocalGdConfigMananger.Current.ConfigList)
            {
                cfgData.MasterTradeAccount.StatusListeners.Add(OnAccountStatus);
                cfgData.TradeAccount.StatusListeners.Add(OnAccountStatus);
            }
        }

        /// <summary>
        /// Refreshes only when the account is the master or trade account of at least one rule,
        /// stopping at the first match. CommitEdit comes first because WPF's Items.Refresh throws
        /// while a row is still in an edit transaction.
        /// </summary>
        void OnAccountStatus(VellaTro.tdcore.FutTradeAccount accData)
        {
            //刷新账户对应的规则显示
            bool isFound = false;
            foreach (LocalGdConfig cfgData in LocalGdConfigMananger.Current.ConfigList)
            {
                if (cfgData.TradeAccountID == accData.AccountId || cfgData.MasterAccountID==accData.AccountId)
                {
                    isFound = true;
                    break;
                }
            }
            if (isFound)
            {
                SlaveConfigDataGrid.CommitEdit();
                SlaveConfigDataGrid.Items.Refresh();
            }
        }

        /// <summary>
        /// Opens the same editor as ChangeSetting_Click; any exception raised while opening it is
        /// shown as its stack trace.
        /// </summary>
        private void SlaveConfigDataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (SlaveConfigDataGrid.SelectedItem == null)
            {
                return;
            }

            try
            {
                var cfg = (LocalGdConfig)SlaveConfigDataGrid.SelectedItem;
                // The first argument is true here and in ChangeSetting_Click, and false in
                // CopySetting_Click.
                Window wnd = new GDSettingWnd(true, cfg, UpdateConfigTable);
                wnd.Owner = Window.GetWindow(this);
                wnd.ShowDialog();
            }
            catch (Exception ex)
            {
                Helper.showErrorMsg(ex.StackTrace, null);
                return;
            }

        }

        /// <summary>
        /// Passed to GDSettingWnd as its save callback and returns false in two cases: LGDClient
        /// has not authorized the trade account (the message asks the user to contact support), or
        /// UpdateLocalGdConfig, given LGDClient's RuleCount, rejects the rule. Listeners are
        /// registered and the grid refreshed only after both checks pass.
        /// </summary>
        public bool UpdateConfigTable(LocalGdConfig cfg)
        {
            if (LGDClient.Current.IsAuthAccount(cfg.TradeAccountID) == false)
            {
                Helper.showErrorMsg("规则更新失败，请联系技术支持人员授权！", Window.GetWindow(this));
                return false;
            }

            //更新设置表
            if (LocalGdSystem.Current.UpdateLocalGdConfig(cfg, LGDClient.Current.RuleCount) == false)
            {
                return false;
            }

            // Listeners are added on every successful save; the set ignores a repeat, so editing the
            // same rule again does not register the handler a second time.
            cfg.MasterTradeAccount.StatusListeners.Add(OnAccountStatus);
            cfg.TradeAccount.StatusListeners.Add(OnAccountStatus);
            SlaveConfigDataGrid.CommitEdit();
            SlaveConfigDataGrid.Items.Refresh();
            return true;
        }

        private void ChangeSetting_Click(object sender, RoutedEventArgs e)
        {
            LocalGdConfig cfg = SlaveConfigDataGrid.SelectedItem as LocalGdConfig;
            if (cfg == null)
            {
                return;
            }
            Window wnd = new GDSettingWnd(true, cfg, UpdateConfigTable);
            wnd.Owner = Window.GetWindow(this);
            wnd.ShowDialog();
        }

        private void CopySetting_Click(object sender, RoutedEventArgs e)
        {
            LocalGdConfig cfg = SlaveConfigDataGrid.SelectedItem as LocalGdConfig;
            if (cfg == null)
            {
                return;
            }
            Window wnd = new GDSettingWnd(false, cfg, UpdateConfigTable);
            wnd.Owner = Window.GetWindow(this);
            wnd.ShowDialog();
        }

        private void TriggerSetting_Click(object sender, RoutedEventArgs e)
        {
            LocalGdConfig cfg = SlaveConfigDataGrid.SelectedItem as LocalGdConfig;
            if (cfg == null)
            {
                return;
            }
            Window wnd = new GDTriggerWnd(cfg);
            // The title shows the master and trade account nicknames of the selected rule.
            wnd.Title = string.Format("【{0} - {1}】启动条件设置", cfg.MasterTradeAccount.AccountNick, cfg.TradeAccount.AccountNick);
            wnd.ShowDialog();
        }

        private void TriggerDelete_Click(object sender, RoutedEventArgs e)
        {
            LocalGdConfig cfg = SlaveConfigDataGrid.SelectedItem as LocalGdConfig;
            if (cfg == null)
            {
                return;
            }

            if (Helper.ConfirmDialog("确定要删除此启动条件吗？", "删除启动条件提示",Window.GetWindow(this)))
            {
                // The trigger is removed by rule Id, and a running unit for that rule, if there is
                // one, has its trigger cleared too.
                GDTriggerManager.Current.Remove(cfg.Id);

                LocalGdUnit unit = LocalGdSystem.Current.FindGdUnit(cfg.Id);
                if (unit != null)
                {
                    unit.SetTrigger(null);
                }
            }
        }

        #region 启动停止管理(按钮Style响应函数)
        /// <summary>
        /// The flag is flipped before UpdateConfigStatus is called, so that call receives the rule
        /// in its new state.
        /// </summary>
        private void SlaveEnabled_Click(object sender, RoutedEventArgs e)
        {
            if (SlaveConfigDataGrid.SelectedIndex == -1)
            {
                return;
            }
            LocalGdConfig cfg = SlaveConfigDataGrid.Items[SlaveConfigDataGrid.SelectedIndex] as LocalGdConfig;
            cfg.IsEnabled = !cfg.IsEnabled;

            //更新运行状态
            LocalGdSystem.Current.UpdateConfigStatus(cfg);
            SlaveConfigDataGrid.Items.Refresh();
        }

        private void SlaveDelete_Click(object sender, RoutedEventArgs e)
        {
            if (SlaveConfigDataGrid.SelectedIndex == -1)
            {
                return;
            }
            LocalGdConfig cfg = SlaveConfigDataGrid.Items[SlaveConfigDataGrid.SelectedIndex] as LocalGdConfig;
            // A running rule cannot be deleted; the message tells the user to stop it first.
            if (cfg.IsEnabled)
            {
                Helper.showErrorMsg("请先停止再删除!", Window.GetWindow(this));
                return;
            }

            if (Helper.ConfirmDialog("确认删除这条跟单规则?", "删除确认",Window.GetWindow(this)) == false)
            {
                return;
            }

            // Listeners are taken off both accounts before the rule is removed from LocalGdSystem.
            cfg.MasterTradeAccount.StatusListeners.Remove(OnAccountStatus);
            cfg.TradeAccount.StatusListeners.Remove(OnAccountStatus);
            LocalGdSystem.Current.RemoveLocalGdConfig(cfg);
            SlaveConfigDataGrid.Items.Refresh();
        }
        #endregion

        #region 控制区

        private void ExportSignalOrder_Click(object sender, RoutedEventArgs e)
        {
            SignalTable.Export();
        }


        /// <summary>
        /// Any DataGrid wired to this handler never keeps a selection; deferring UnselectAll to
        /// Render priority lets the current selection change finish first.
        /// </summary>
        private void DataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, new Action(() =>
            {
                (sender as DataGrid).UnselectAll();
            }));
        }

        /// <summary>
        /// Unlike auto-start in the constructor, every rule is enabled and passed to
        /// UpdateConfigStatus, including rules already running.
        /// </summary>
        private void StartALL_Click(object sender, RoutedEventArgs e)
        {
            foreach (var cfgData in LocalGdConfigMananger.Current.ConfigList)
            {
                cfgData.IsEnabled = true;
                LocalGdSystem.Current.UpdateConfigStatus(cfgData);
            }
            SlaveConfigDataGrid.Items.Refresh();
        }

        private void StopALL_Click(object sender, RoutedEventArgs e)
        {
            foreach (var cfgData in LocalGdConfigMananger.Current.ConfigList)
            {
                cfgData.IsEnabled = false;
                LocalGdSystem.Current.UpdateConfigStatus(cfgData);
            }
            SlaveConfigDataGrid.Items.Refresh();
        }
        /// <summary>
        /// Creates AppConfig when none is loaded and saves the flag at once; the constructor reads
        /// it only when a panel is built.
        /// </summary>
        private void DefaultStartALL_Click(object sender, RoutedEventArgs e)
        {
            if (ConfigFile.AppCfg == null)
                ConfigFile.AppCfg=new AppConfig();

            ConfigFile.AppCfg.enabledAutoStartRule = DefaultStartALL.IsChecked == true;
            ConfigFile.SaveAppConfig();
        }
        #endregion
    }
}
