/*
 * Dialog that edits the five notification switches kept in the shared NotifyServiceSetting.Current
 * object. It loads the current flags when it opens and writes them all back, then saves, when the
 * user confirms. The title says whether notification service is active, based on whether the
 * NtfRight quota is above zero.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using VellaTro.gdsyn;
using MahApps.Metro.Controls;

namespace zaldenex.tradecpsys
{
    /// <summary>
    /// NtfServiceSettingWnd.xaml 的交互逻辑
    /// </summary>
    public partial class NtfServiceSettingWnd : MetroWindow
    {
        public NtfServiceSettingWnd()
        {
            InitializeComponent();
            // Checkboxes mirror the stored flags one to one. The same mapping is used in
            // Setting_Click.
            this.AppStatusEnabled.IsChecked = NotifyServiceSetting.Current.AppStatusNotify;
            this.AccountStatusEnabled.IsChecked = NotifyServiceSetting.Current.AccountStatusNotify;
            this.SignalStatusEnabled.IsChecked = NotifyServiceSetting.Current.SignalStatusNotify;
            this.OrderStatusEnabled.IsChecked = NotifyServiceSetting.Current.OrderStatusNotify;
            this.TradeStatusEnabled.IsChecked = NotifyServiceSetting.Current.TradeStatusNotify;
            // A quota of zero or below only changes the title, which tells the user to contact
            // support; the checkboxes stay editable.
            if(ExtensionService.Current.NtfRight.Quota>0)
            {
                this.Title = "通知服务设置";
            }
            else
            {
                this.Title = "通知服务设置 - 未开通，开通请联系技术支持";
            }
        }

        private void Setting_Click(object sender, RoutedEventArgs e)
        {
            // Null checkbox states are stored as false.
            NotifyServiceSetting.Current.AppStatusNotify = this.AppStatusEnabled.IsChecked.GetValueOrDefault();
            NotifyServiceSetting.Current.AccountStatusNotify = this.AccountStatusEnabled.IsChecked.GetValueOrDefault();
            NotifyServiceSetting.Current.SignalStatusNotify = this.SignalStatusEnabled.IsChecked.GetValueOrDefault();
            NotifyServiceSetting.Current.OrderStatusNotify = this.OrderStatusEnabled.IsChecked.GetValueOrDefault();
            NotifyServiceSetting.Current.TradeStatusNotify = this.TradeStatusEnabled.IsChecked.GetValueOrDefault();
            // Persists the changes only after all five flags are assigned; Cancel closes without
            // saving.
            NotifyServiceSetting.Current.Save();
            this.Close();
        }
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
