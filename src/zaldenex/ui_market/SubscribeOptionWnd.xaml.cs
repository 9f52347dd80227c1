/*
 * Edits the market-subscription mode stored in the app config as a bit mask, with one checkbox per
 * bit. On load the boxes reflect the stored mask. On submit the mask is rebuilt from the boxes,
 * saved, and passed to AlvofenDll.startMarket before the window closes.
 */
using MahApps.Metro.Controls;
using System.Windows;
using System.Windows.Controls;
using VellaTro.utility;
using VellaTro.dll;
using VellaTro.tdcore;
using zaldenex.core;

namespace zaldenex.ui_market
{
    /// <summary>
    /// SubscribeOptionWnd.xaml 的交互逻辑
    /// </summary>
    public partial class SubscribeOptionWnd : MetroWindow
    {
        public SubscribeOptionWnd()
        {
            InitializeComponent();
            this.Loaded += SubscribeOptionWnd_Loaded;
        }

        private void SubscribeOptionWnd_Loaded(object sender, RoutedEventArgs e)
        {
            // When AppCfg is null the checkboxes keep their defaults.
            if( ConfigFile.AppCfg != null )
            {
                this.SubscribeFutureCheck.IsChecked = (ConfigFile.AppCfg.subscribeMode & 0x0001) != 0;
                this.SubscribeComboCheck.IsChecked = (ConfigFile.AppCfg.subscribeMode & 0x0002) != 0;
                this.SubscribeOptionCheck.IsChecked = (ConfigFile.AppCfg.subscribeMode & 0x0004) != 0;
            }
        }

        private void BtnSubmit_Click(object sender, RoutedEventArgs e)
        {
            // `??` binds tighter than `?:`, so an unchecked or indeterminate (null) box
            // contributes 0. For example, future and option checked gives 1 + 4 = 5.
            ConfigFile.AppCfg.subscribeMode = (this.SubscribeFutureCheck.IsChecked ?? false ? 1 : 0) +
                                              (this.SubscribeComboCheck.IsChecked ?? false ? 2 : 0) +
                                              (this.SubscribeOptionCheck.IsChecked ?? false ? 4 : 0);

            // The save runs before startMarket inside the same delegate, so the stored mode
            // matches the one the market is started with.
            Helper.ExecTaskWithCatch(() =>
            {
                ConfigFile.SaveAppConfig();
                AlvofenDll.startMarket(ConfigFile.AppCfg.subscribeMode);
            });
            this.Close();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
