/*
 * Lists position-sync configurations and lets the user create, start and stop them. The
 * constructor prepares the table and routes row double-clicks to SetCompareShow. Once loaded, the
 * panel shows the first configuration from SyncPositionConfigManager.Current side by side. The
 * Execute and Stop buttons act either on the rows checked in the table or on every configuration
 * the manager holds. SetCompareShow fills both titles and loads the master and sync accounts into
 * their controls.
 */
using VellaTro.module.gdsyn.model;
using VellaTro.utility;
using zaldenex.ui_control;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using zaldenex.crystal.cmpt;
using VellaTro.dll;
using zaldenex.core;

namespace zaldenex.tradecpsys
{
    public partial class SyncPositionPanel : UserControl
    {
        public SyncPositionPanel()
        {
            InitializeComponent();
            // The first comparison is filled on Loaded rather than in the constructor.
            this.Loaded += SyncPositionPanel_Loaded;
            SynAccountTablePanel.Init();
            // The double-click callback receives the row's configuration as sender, which
            // SetCompareShow then casts.
            SynAccountTablePanel.MouseDoubleClickRow = SynAccountTableData_MouseDoubleClick;
        }

        private void SyncPositionPanel_Loaded(object sender, RoutedEventArgs e)
        {
            // With no configurations, the comparison area stays as the XAML left it.
            if (SyncPositionConfigManager.Current.ConfigList.Count > 0)
            {
                SetCompareShow(SyncPositionConfigManager.Current.ConfigList[0]);
            }
        }

        private void AddSetting_Click(object sender, RoutedEventArgs e)
        {
            SyncSettingWnd syncSettingWnd = new SyncSettingWnd();
            // ShowDialog blocks until the window closes; saving is done inside the window through
            // the manager.
            syncSettingWnd.ShowDialog();
        }

        private void ExecSync_Click(object sender, RoutedEventArgs e)
        {
            // Works on checked rows, not selected rows; with nothing checked, nothing runs.
            List<object> objs = UIHelper.GetDataGridCheckedItems(SynAccountTablePanel.SynAccountTableData);
            if(objs.Count == 0)
            {
                return;
            }
            foreach(var obj in objs)
            {
                SyncPositionConfig config = obj as SyncPositionConfig;
                config.Execute();
            }
        }

        private void ExecALLSync_Click(object sender, RoutedEventArgs e)
        {
            // Runs every configuration, whether or not its row is checked.
            foreach (SyncPositionConfig config in SyncPositionConfigManager.Current.ConfigList)
            {
                config.Execute();
            }
        }

        private void StopSync_Click(object sender, RoutedEventArgs e)
        {
            List<object> objs = UIHelper.GetDataGridCheckedItems(SynAccountTablePanel.SynAccountTableData);
            if (objs.Count == 0)
            {
                return;
            }
            foreach (var obj in objs)
            {
                SyncPositionConfig config = obj as SyncPositionConfig;
                config.Stop();
            }
        }

        private void StopALLSync_Click(object sender, RoutedEventArgs e)
        {
            foreach (SyncPositionConfig config in SyncPositionConfigManager.Current.ConfigList)
            {
                config.Stop();
            }
        }

        private void SynAccountTableData_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // If sender is not a SyncPositionConfig, the cast gives null and SetCompareShow does
            // nothing.
            SetCompareShow(sender as SyncPositionConfig);
        }

        private void SetCompareShow(SyncPositionConfig config)
        {
            if(config != null)
            {
                masterAccountTitle.Content = string.Format("主账号【{0}】", config.MasterAccount.AccountNick);
                // The ratio reads "1 : SyncRate"; for example, a SyncRate of 2 shows "1 : 2".
                syncAccountTitle.Content = string.Format("同步账号【{0}】同步仓位比例（1 : {1}）", config.SyncAccount.AccountNick,config.SyncRate);
                mainAccountControl.LoadAccount(config.MasterAccount);
                syncAccountControl.LoadAccount(config.SyncAccount);
            }
        }
    }
}
