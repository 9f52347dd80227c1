/*
 * Shows a progress window while the application initializes on a background thread, then either
 * opens the main trading window or reports failure and kills the process. A second background task
 * acts as a two-minute watchdog. The isLoginSuccess flag makes the watchdog's OnError call do
 * nothing once initialization has succeeded. When AppCore.StartMarket fails, the user picks a
 * market address in MarketSelectWnd before the main window opens.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using VellaTro.utility;
using VellaTro.dll;
using zaldenex.core;

namespace zaldenex
{
    /// <summary>
    /// LoginProgressWnd.xaml 的交互逻辑
    /// </summary>
    public partial class LoginProgressWnd : Window
    {
        /// <summary>
        /// Points at the open instance from construction until OnClosing, and is null otherwise.
        /// </summary>
        public static LoginProgressWnd Current = null;

        Boolean isLoginSuccess = false;
        public LoginProgressWnd()
        {
            Current = this;

            InitializeComponent();

            this.Loaded += LoginProgressWnd_Loaded;  
        }


        protected override void OnClosing(CancelEventArgs e)
        {
            Current = null;
            base.OnClosing(e);
        }


        void LoginProgressWnd_Loaded(object sender, RoutedEventArgs e)
        {
            ProgressCtrl.IsActive = true;

            //以下代码由于执行DLL时会造成界面阻塞，所以放在后台线程处理
            Helper.ExecTask(delegate()
            {
                try
                {
                    //登陆柜台之前的准备工作
                    if (AppCore.Init())
                    {                                                
                        //通知界面
                        Logger.WriteLog ("start step 8");
                        // Set on the worker thread before the one-second pause, so a later OnError
                        // call from the watchdog returns at once.
                        isLoginSuccess = true;
                        Thread.Sleep(1000);
                        Helper.ExecInMain(delegate()
                        {
                            OnSuccess();
                        }
                        );
                    }
                    else
                    {
                        Logger.WriteLog("fail to loading!!!");
                        Helper.ExecInMain(delegate()
                        {
                            OnError();
                        }
                        );
                    }
                }
                catch (Exception ex)
                {
                    Logger.WriteLog("load fail ({0})", ex.Message);
                    // This path also calls OnError, so the window does not wait for the two-minute
                    // timeout.
                    Helper.showErrorMsg("程序初始化失败: "+ex.Message);
                    Helper.ExecInMain(delegate()
                    {
                        OnError();
                    }
                    );
                }
            }
            );

            // Watchdog: after 120000 ms (two minutes) it calls OnError, which acts only if
            // initialization has not succeeded by then.
            Helper.ExecTask(delegate()
            {
                Thread.Sleep(120000);
                Helper.ExecInMain(delegate()
                {
                    OnError();
                }
                );
            }
            );
        }

      
        private void OnError()
        {
            // Stops the watchdog from reporting failure after a successful start.
            if (isLoginSuccess)
                return;

            ProgressCtrl.IsActive = false;

            MessageBox.Show("程序启动失败,请联系技术支持!", "错误", MessageBoxButton.OK, MessageBoxImage.Error);
            Close();
            Process.GetProcessById(Process.GetCurrentProcess().Id).Kill();//强行杀进程，防止后台线程阻塞无法全部退出
        }

        private void OnSuccess()
        {
            ProgressCtrl.IsActive = false;

            // 选择行情地址
            Logger.WriteLog ("start market");
            if (!AppCore.StartMarket())
            {
                Window subWnd = new MarketSelectWnd();
                subWnd.Owner = this;
                // Cancel in MarketSelectWnd sets the result to false, which closes this window
                // without opening the main window.
                if (!(bool)subWnd.ShowDialog())
                {
                    Logger.WriteLog("exit from select market");
                    Close();
                    return;
                }
            }

            Logger.WriteLog("start ok.");

            //关闭loadingwindow，打开MainWindow
            TradeCPMain main = new TradeCPMain();
            main.Show();
            Close();
        }
    }
}
