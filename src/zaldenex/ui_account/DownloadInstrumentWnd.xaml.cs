/*
 * Downloads the instrument code table for a chosen account, then builds its main-contract list,
 * both through the native library. Button_Click locks the account list and button, starts the
 * spinner, and runs both steps in order on a background task, reporting progress through
 * SetProgressMessage. Each outcome inside that task ends in DownloadEnd, which unlocks the
 * controls on the UI thread. A failed download skips the second step.
 */
using VellaTro.dll;
using VellaTro.utility;
using MahApps.Metro.Controls;
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;

namespace zaldenex.ui_account
{
    /// <summary>
    /// DownloadInstrumentWnd.xaml 的交互逻辑
    /// </summary>
    public partial class DownloadInstrumentWnd : MetroWindow
    {
        public DownloadInstrumentWnd()
        {
            InitializeComponent();
            this.AccountList.Init();
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            // The first account is preselected so the button works without a choice; with no
            // accounts nothing is selected, and a click shows an error.
            if (this.AccountList.Items.Count > 0)
            {
                this.AccountList.SelectedIndex = 0;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (this.AccountList.SelectedAccount == null)
            {
                Helper.showErrorMsg("请指定账号进行下载!");
                return;
            }
            // The id is read here on the UI thread, so the background task uses a plain string
            // rather than the control.
            string accId = this.AccountList.SelectedAccount.AccountId;
            this.AccountList.IsEnabled = false;
            this.DownloadButton.IsEnabled = false;
            this.ProgressMessage.Content = "";
            this.ProgressCtrl.IsActive = true;
            Helper.ExecTaskWithCatch(()=>
            {
                SetProgressMessage("开始下载码表...");
                IntPtr infoPtr = AlvofenDll.downloadCodes(accId);
                // A null pointer counts as success. Only a returned ErrorInfo with a nonzero errId
                // stops the process, so errId 0 still goes on to the next step.
                if (infoPtr.ToInt64() != 0)
                {
                    var info = (AlvofenDll.ErrorInfo)Marshal.PtrToStructure(infoPtr, typeof(AlvofenDll.ErrorInfo));
                    if (info.errId != 0)
                    {
                        SetProgressMessage("下载码表失败：" + info.errMsg, true);
                        Helper.showErrorMsg("程序刚启动时需要初始化时间，请重新点击“下载”按钮进行下载!");
                        DownloadEnd();
                        return;
                    }
                }
                SetProgressMessage("下载码表完成，开始创建主力合约...");
                infoPtr = AlvofenDll.createMainList(accId);
                if (infoPtr.ToInt64() != 0)
                {
                    var info = (AlvofenDll.ErrorInfo)Marshal.PtrToStructure(infoPtr, typeof(AlvofenDll.ErrorInfo));
                    if (info.errId != 0)
                    {
                        SetProgressMessage("创建主力合约失败：" + info.errMsg, true);
                        DownloadEnd();
                        return;
                    }
                }
                SetProgressMessage("下载码表完成，主力合约创建完成，重启软件后生效.");
                DownloadEnd();
            });
        }

        private void DownloadEnd()
        {
            // Marshalled to the UI thread because it is called from inside the background task.
            Helper.ExecInMain(this, () =>
            {
                this.ProgressCtrl.IsActive = false;
                this.AccountList.IsEnabled = true;
                this.DownloadButton.IsEnabled = true;
            });
        }

        private void SetProgressMessage(string msg, bool isError = false)
        {
            Helper.ExecInMain(this, () =>
            {
                this.ProgressMessage.Content = msg;
                // Errors show in dark red and other messages in white; this can be called from the
                // background task because the update runs on the UI thread.
                this.ProgressMessage.Foreground = isError ? Brushes.DarkRed : Brushes.White;
            });
        }
    }
}
