/*
 * Collects the old and new password and sends a change request through LGDClient.Current. The
 * window closes right after sending, without waiting for any reply.
 */
namespace zaldenex.gdlocal {
    using VellaTro.gdsyn;
    using VellaTro.utility;
    using MahApps.Metro.Controls;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    
    
    /// <summary>
    /// LocalGdPasswordUpdate
    /// </summary>
    public partial class LocalGdPasswordUpdate : MahApps.Metro.Controls.MetroWindow {
        
        public LocalGdPasswordUpdate() {
            this.InitializeComponent();
        }
        
        private void Submit_Click(object sender, RoutedEventArgs e) {
            try {
                var oldPasswd = OldPasswd.Password.Trim();
                var newPasswd = NewPasswd.Password.Trim();
                // The comparison uses the trimmed values, so two inputs that differ only in
                // surrounding spaces count as the same.
                if ((oldPasswd == newPasswd)) {
                    Helper.showErrorMsg("新旧密码一致!", this);
                    return;
                }
                // Only the new password goes through IsValidPassword. The old one is sent as
                // entered, after trimming.
                if ((LGDClient.IsValidPassword(newPasswd) == false)) {
                    Helper.showErrorMsg("密码长度必须在6 ~ 16个字符之间!", this);
                    return;
                }
                LGDClient.Current.ReqUpdatePasswd(oldPasswd, newPasswd);
                this.Close();
            }
            catch (Exception ex) {
                Helper.showErrorMsg(ex.Message, null);
            }
        }
        
        private void Cancel_Click(object sender, RoutedEventArgs e) {
            this.Close();
        }
    }
}
