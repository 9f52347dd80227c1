/*
 * Lets a user sign in to the local server and keeps the window open until the sign-in succeeds.
 * The constructor refills the form from any saved account. The login button checks the input and
 * then hands the credentials to the shared LGDClient.Current instance. It subscribes two callbacks
 * that report the result. Each callback unsubscribes itself on its first call, so every click adds
 * a fresh pair. A successful result saves the account if asked, starts the grid timer and closes
 * the dialog with DialogResult true.
 */
namespace zaldenex.gdlocal {
    using VellaTro.gdsyn;
    using VellaTro.utility;
    using MahApps.Metro.Controls;
    using System;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Navigation;
    
    
    /// <summary>
    /// LocalGdLogin
    /// </summary>
    public partial class LocalGdLogin : MahApps.Metro.Controls.MetroWindow {
        
        public LocalGdLogin() {
            this.InitializeComponent();
            // Only when Load() reports success is the save flag restored. The ID and password are
            // copied back only if that flag is set, so an unsaved account leaves the fields empty.
            if (LGDClient.Current.Load()) {
                SaveAccountCheck.IsChecked = LGDClient.Current.IsSave;
                if (LGDClient.Current.IsSave) {
                    UserID.Text = LGDClient.Current.UserID;
                    UserPasswd.Password = LGDClient.Current.UserPasswd;
                }
            }
        }
        
        private void btLogin_Click(object sender, RoutedEventArgs e) {
            try {
                // Input is trimmed before both the length checks and the login call, so
                // surrounding spaces neither count nor get sent.
                var userid = UserID.Text.Trim();
                var password = UserPasswd.Password.Trim();
                // The accepted user ID length is 1 to 16 characters inclusive, and the password
                // length is 6 to 16.
                if (((userid.Length > 16) || (userid.Length < 1))) {
                    Helper.showErrorMsg("用户ID长度必须大于0小于16个字符!", this);
                    return;
                }
                if (((password.Length > 16) || (password.Length < 6))) {
                    Helper.showErrorMsg("密码长度必须（6 ~ 16）个字符!", this);
                    return;
                }
                this.TipText.Text = "认证中...";
                // Both buttons stay disabled until a callback re-enables them, which blocks a
                // second login while one is pending.
                this.btLogin.IsEnabled = false;
                this.btCancel.IsEnabled = false;
                LGDClient.Current.UserID = userid;
                LGDClient.Current.UserPasswd = password;
                LGDClient.Current.IsSave = SaveAccountCheck.IsChecked.GetValueOrDefault();
                // Handlers are attached before Login is called so that a result raised during the
                // call is not missed.
                LGDClient.Current.OnLoginResult += OnLoginResult;
                LGDClient.Current.OnConnectedStatus += OnConnectStatus;
                LGDClient.Current.Login(userid, password);
            }
            catch (Exception ex) {
                // The exception message box is shown with no owner window.
                Helper.showErrorMsg(ex.Message, null);
            }
        }
        
        private void btCancel_Click(object sender, RoutedEventArgs e) {
            this.Close();
        }
        
        private void OnLoginResult(int errId, string errMsg) {
            // The handler detaches itself first, so a later result cannot reach this window once
            // it has closed.
            LGDClient.Current.OnLoginResult -= OnLoginResult;
            this.btLogin.IsEnabled = true;
            this.btCancel.IsEnabled = true;
            if ((errId != 0)) {
                this.TipText.Text = errMsg;
                Helper.showErrorMsg(errMsg, this);
            }
            else {
                // Code 0 means success. Any other code keeps the window open and shows the
                // server's message both in the tip text and in a dialog.
                ui_algo.grid_a.GridInstAManager.Current.StartAutoTimer();
                if (LGDClient.Current.IsSave) {
                    LGDClient.Current.Save();
                }
                this.DialogResult = true;
                this.Close();
            }
        }
        
        private void OnConnectStatus(int status) {
            // The handler is removed on the first status, whatever its value. Status 0 keeps the
            // result handler attached to wait for authentication. Statuses 1 and 2 detach it and
            // re-enable the buttons. Any other value only removes this handler.
            LGDClient.Current.OnConnectedStatus -= OnConnectStatus;
            if ((status == 0)) {
                this.TipText.Text = "连接成功，认证...";
            }
            else if ((status == 1)) {
                LGDClient.Current.OnLoginResult -= OnLoginResult;
                this.btLogin.IsEnabled = true;
                this.btCancel.IsEnabled = true;
                this.TipText.Text = "连接失败，请检查网络重试...";
            }
            else if ((status == 2)) {
                LGDClient.Current.OnLoginResult -= OnLoginResult;
                this.btLogin.IsEnabled = true;
                this.btCancel.IsEnabled = true;
                this.TipText.Text = "断开连接，请检查网络重试...";
            }
        }
        
        private void PhoneRegistry_RequestNavigate(object sender, RoutedEventArgs e) {
            // An empty (null) NavigateUri falls back to a contact message instead of opening a process.
            if ((String.IsNullOrEmpty(PhoneRegistry.NavigateUri?.ToString().Trim()) == false))
            {
                System.Diagnostics.Process.Start(new ProcessStartInfo(PhoneRegistry.NavigateUri.ToString()) { UseShellExecute = true });
            }
            else
            {
                MessageBox.Show(this, "请联系客服获取账号！", "注册", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            // Marking the event handled stops it from being processed further.
            e.Handled = true;
        }
        
        private void ResetPassword_RequestNavigate(object sender, RoutedEventArgs e) {
            if ((String.IsNullOrEmpty(ResetPassword.NavigateUri?.ToString().Trim()) == false))
            {
                System.Diagnostics.Process.Start(new ProcessStartInfo(ResetPassword.NavigateUri.ToString()) { UseShellExecute = true });
            }
            else
            {
                MessageBox.Show(this, "请联系客服重置密码！", "重置密码", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            e.Handled = true;
        }
    }
}
