/*
 * Main window of a desktop trading client. At construction it starts two dispatcher timers, builds
 * the per-exchange and per-account menus, and loads the custom, combined and active market lists
 * and the algorithm tables. In auto mode it also logs in to the LGDClient server by itself and
 * schedules a forced close at the end of the auto-start window. Menu handlers open child windows;
 * the modal ones owned by this window often attach Child_StateChange, which copies minimize and
 * restore onto this window. Account changes go through AlvofenDll first, and only on success
 * update SystemData, the account page list and the menus that InitMenu rebuilds. LGDClient
 * callbacks set the title and status bar and set m_isLogined, which gates the menus that need a
 * login.
 */
using VellaTro.cmpt;
using VellaTro.configure;
using VellaTro.dll;
using VellaTro.gdsyn;
using VellaTro.gdsyn.model;
using VellaTro.tdcore;
using VellaTro.tdcore.algo;
using VellaTro.utility;
using VellaTro.module.gdsyn;
using VellaTro.module.gdsyn.model;
using MahApps.Metro.Controls;
using System;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using zaldenex.crystal.report;
using zaldenex.crystal.window;
using zaldenex.core;
using zaldenex.gdlocal;
using zaldenex.tradecpsys;
using zaldenex.tradesys;
using zaldenex.ui_account;
using zaldenex.ui_algo;
using zaldenex.ui_algo.condition;
using zaldenex.ui_algo.grid_a;
using zaldenex.ui_algo.simple;
using zaldenex.ui_config;
using zaldenex.ui_market;
using zaldenex.ui_risk;

namespace zaldenex
{
    /// <summary>
    /// TradeCPMain.xaml 的交互逻辑
    /// </summary>
    public partial class TradeCPMain : MetroWindow
    {
        /// <summary>
        /// Set only by ForceClose; it makes OnClosing skip the exit confirmation, as the auto-start
        /// deadline timer needs.
        /// </summary>
        private bool m_isForceClose = false;
        /// <summary>
        /// Keep-awake timer that calls SetThreadExecutionState once a minute; it is stopped in
        /// OnClosing before the exit work starts.
        /// </summary>
        private DispatcherTimer m_timer;
        /// <summary>
        /// Autosave timer for user algorithms, every 30 seconds. OnClosing stops it so no save tick
        /// runs while the exit dialog pumps messages and AppCore.OnExit is working.
        /// </summary>
        private DispatcherTimer m_algoTimer;
        /// <summary>
        /// Set to true only by OnLoginResult when errId is 0, and never reset in this class, not
        /// even by OnKickout. The GD config, buy and algorithm menus and tabs 1 and 2 check it.
        /// </summary>
        private bool m_isLogined = false;

        //保持系统或显示器处于唤醒状态
        [DllImport("kernel32.dll")]
        static extern uint SetThreadExecutionState(uint esFlags);
        /// <summary>
        /// Win32 execution-state flags. Passed together with ES_CONTINUOUS, they keep the system
        /// and the display awake until the next call that changes the state.
        /// </summary>
        const uint ES_SYSTEM_REQUIRED = 0x00000001;
        const uint ES_DISPLAY_REQUIRED = 0x00000002;
        const uint ES_CONTINUOUS = 0x80000000;
        

        /// <summary>
        /// InitMenu2 and InitMenu read SystemData's exchange map and account list, so that data
        /// must already be loaded when the window is built. Menus built here are static until
        /// InitMenu runs again.
        /// </summary>
        public TradeCPMain()
        {
            this.InitializeComponent();
            InitTimer();
            InitMenu2();
            InitMenu();
            // Both listeners are hooked before LoadCustomMarket, so add and remove events raised
            // after this point reach CustomMarket.
            SystemEvent.Current.addCustomlistener += CustomMarket.AddCustom;
            SystemEvent.Current.delCustomlistener += CustomMarket.RemoveCustom;
            CustomMarket.LoadCustomMarket();

            //组合产品
            ZFCombMarket.Load();

            //自动启动读取配置
            FutActiveMarket.LoadActiveMarket(true);
            if (AppCore.IsAutoMode)
            {
                // LoadAutoTask starts with a one-second sleep, so it goes through Helper.ExecTask
                // to keep that wait out of the constructor.
                Helper.ExecTask(() => { LoadAutoTask(); });
                // Started by the guard: close when the auto-start window ends; the guard starts
                // the program again in the next window.
                var end = AutoStartSetting.Current.GetEndTime(DateTime.Now);
                // GetEndTime may return null, and then no close is scheduled. Otherwise the
                // interval is end minus now: an end of 15:30 at 15:00 gives 30 minutes. This
                // DispatcherTimer constructor starts the timer at once. The handler stops it, so
                // it fires once, and ForceClose then closes the window.
                if (end.HasValue)
                    new DispatcherTimer(end.Value - DateTime.Now, DispatcherPriority.Normal, (s, e) => { ((DispatcherTimer)s).Stop(); ForceClose(); }, Dispatcher);
            }

            //确认界面是否显示
            this.Loaded += TradeCPMain_Loaded;

            //算法界面
            AlgoTable.Init();
            //算法参数模板
            AlgoTemplete.Current.LoadALL();
        }

        /// <summary>
        /// Shows the investor confirmation window without blocking, owned by this window, once the
        /// window has loaded. It shows only when the resource flag and the ConfirmParam setting are
        /// both on.
        /// </summary>
        private void TradeCPMain_Loaded(object sender, RoutedEventArgs e)
        {
            // The INVESTOR_CONFIRM resource must exist and hold a bool, because FindResource
            // throws for a missing key and the unboxing cast fails for any other type.
            if ((bool)Application.Current.FindResource("INVESTOR_CONFIRM") && ConfirmParam.Current.IsEnabled(ConfirmType.INVESTOR_CONFIRM))
            {
                Window wnd = new InvestorConfirmWnd();
                wnd.Owner = this;
                wnd.Show();
            }
        }

        /// <summary>
        /// Auto-mode login path, run as a task from the constructor. It waits one second, then does
        /// the rest through Helper.ExecInMain.
        /// </summary>
        private void LoadAutoTask()
        {
            Thread.Sleep(1000);
            Helper.ExecInMain(() =>
            {
                // These are the same four callbacks that OpenLoginWnd sets, so the title and
                // status updates work the same after an automatic login.
                LGDClient.Current.OnConnectedStatus = OnConnectStatus;
                LGDClient.Current.OnLoginResult = OnLoginResult;
                LGDClient.Current.OnPasswordUpdateResult = OnPasswordUpdateResult;
                LGDClient.Current.OnKickout = OnKickout;
                // When Load returns false there is no login, but the loop below still enables
                // every local config. When Load succeeds but the saved ID or password is empty,
                // the early return skips that loop as well.
                if (LGDClient.Current.Load())
                {
                    if (string.IsNullOrEmpty(LGDClient.Current.UserID) || string.IsNullOrEmpty(LGDClient.Current.UserPasswd))
                    {
                        Logger.WriteLog("无法登录服务器，请保存登录账号!!!");
                        return;
                    }
                    // The result comes back later through OnLoginResult. m_isLogined changes only
                    // there, not here.
                    LGDClient.Current.Login(LGDClient.Current.UserID, LGDClient.Current.UserPasswd);
                }
                // Turns on every entry in LocalGdConfigMananger.ConfigList, whatever the outcome
                // of the login call.
                foreach (var item in LocalGdConfigMananger.Current.ConfigList)
                {
                    item.IsEnabled = true;
                }
            });
        }

        /// <summary>
        /// Closes the window without asking the user. In auto mode OnClosing never asks anyway;
        /// outside it this flag bypasses the Yes/No prompt.
        /// </summary>
        public void ForceClose()
        {
            this.m_isForceClose = true;
            this.Close();
        }

        protected override void OnContentRendered(EventArgs e)
        {
            // With no trading account yet, the account creation form opens as soon as the window
            // is first rendered.
            if (SystemData.Current.getAccountList().Count == 0)
            {
                ShowCreateAccountWnd();
            }
        }
        
        /// <summary>
        /// Shutdown sequence. Both timers are stopped before AppCore.OnExit in every path that
        /// continues to close. A No answer cancels the close and leaves the timers running.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // In auto mode nobody may be at the screen, so exit runs at once on this thread, with
            // no prompt and no progress dialog.
            if (AppCore.IsAutoMode)
            {
                this.m_timer.Stop();
                this.m_algoTimer.Stop();
                AppCore.OnExit();
                base.OnClosing(e);
                return;
            }
            if (!m_isForceClose && MessageBox.Show(this, (string)Application.Current.FindResource("PROGRAM_EXIT_TIP"), "确认", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
            {
                e.Cancel = true;
                return;
            }
            this.m_timer.Stop();
            this.m_algoTimer.Stop();
            // Modal progress window shown while AppCore.OnExit runs on a background task.
            ExitProgressWnd wnd = new ExitProgressWnd();
            wnd.Owner = this;
            // The finally block closes the progress window even if AppCore.OnExit throws. Without
            // it, ShowDialog below would never return and the window could not finish closing.
            Helper.ExecTask(() =>
            {
                try
                {
                    AppCore.OnExit();
                }
                finally
                {
                    Helper.ExecInMain(() =>
                    {
                        wnd.Close();
                    });
                }
            });

            // ShowDialog blocks here until the task closes the progress window, so base.OnClosing
            // runs only after AppCore.OnExit has finished.
            wnd.ShowDialog();
            base.OnClosing(e);
        }

        /// <summary>
        /// The program ends with the main window, with the windows it opened without an owner.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Attached to child windows through StateChanged. A minimized child minimizes this window
        /// and a restored child restores it; a maximized child changes nothing here.
        /// </summary>
        void Child_StateChange(object sender, EventArgs e)
        {
            if ((sender as System.Windows.Window).WindowState == System.Windows.WindowState.Minimized)
            {
                this.WindowState = System.Windows.WindowState.Minimized;
            }
            else if ((sender as System.Windows.Window).WindowState == System.Windows.WindowState.Normal)
            {
                this.WindowState = WindowState.Normal;
            }
        }


        private void InitTimer()
        {
            // Both timers are DispatcherTimers, so their ticks run on this window's dispatcher
            // thread and can call SetThreadExecutionState and AlgoManager directly.
            this.m_timer = new DispatcherTimer();
            //设定定时器开启时调用的方法
            this.m_timer.Tick += new EventHandler((object sender, EventArgs e) =>
            {
                //调用该方法则让屏幕一直亮着
                SetThreadExecutionState(ES_DISPLAY_REQUIRED | ES_SYSTEM_REQUIRED | ES_CONTINUOUS);
            });
            //定义定时器调用的时间间隔
            this.m_timer.Interval = new TimeSpan(0, 1, 0);
            //开启定时器定时调用指定方法
            this.m_timer.Start();

            this.m_algoTimer = new DispatcherTimer();
            //设定定时器开启时调用的方法
            this.m_algoTimer.Tick += new EventHandler((object sender, EventArgs e) =>
            {
                // Saves all user algorithms every 30 seconds, which limits unsaved changes to
                // about that long.
                AlgoManager.SaveAllUserAlgo();
            });
            //定义定时器调用的时间间隔
            this.m_algoTimer.Interval = new TimeSpan(0, 0, 30);
            //开启定时器定时调用指定方法
            this.m_algoTimer.Start();
        }

        private void MenuItem_AddAccount(object sender, RoutedEventArgs e)
        {
            ShowAddAccountWnd();
        }

        private void MenuItem_AddForeignAccount(object sender, RoutedEventArgs e)
        {
            ShowAddWPAccount();
        }

        /// <summary>
        /// Bound from markup; it opens the account group window modally, the same way
        /// MenuItem_ConfigAccountGroup does.
        /// </summary>
        private void ConfigAccountGroup(object sender, RoutedEventArgs e)
        {
            Window wnd = new AccountGroupConfigWnd();
            wnd.Owner = this;
            wnd.StateChanged += new EventHandler(Child_StateChange);
            wnd.ShowDialog();
        }
        private void MenuItem_ConfigAccountGroup(object sender, RoutedEventArgs e)
        {
            Window wnd = new AccountGroupConfigWnd();
            wnd.Owner = this;
            wnd.StateChanged += new EventHandler(Child_StateChange);
            wnd.ShowDialog();
        }

        private void ShowAddAccountWnd()
        {
            // The account is registered with AlvofenDll first. It is added to SystemData, the page
            // list and the menus only when that call succeeds. The callback result is returned to
            // the add window.
            Window wnd = new AccountAddWnd((accData) =>
            {
                // accData is passed by ref to addAccount and then to AddAccountData. The same
                // struct later supplies the id given to openAccount, so anything AlvofenDll writes
                // into it carries through.
                if (AlvofenDll.addAccount(ref accData))
                {
                    FutTradeAccount item = SystemData.Current.AddAccountData(ref accData);
                    // StrategyManager.Load hooked only the accounts known at start.
                    item.OnStrategyOrder += StrategyManager.Current.OnOrder;
                    item.OnStrategyTrade += StrategyManager.Current.OnTrade;
                    // openAccount runs on a task, and item.Init runs five seconds after
                    // openAccount returns, through Helper.ExecInMain. The page list and the menus
                    // are updated right away, so the account appears before Init has run.
                    Helper.ExecTask(() =>
                    {
                        AlvofenDll.openAccount(accData.id);
                        Thread.Sleep(5000);
                        Helper.ExecInMain(() =>
                        {
                            item.Init();
                        });
                    });
                    this.TradeAccountPageList.AddAccount(item);
                    InitMenu();
                    // The boolean goes back to AccountAddWnd: true after a successful add, false
                    // when AlvofenDll.addAccount rejects the data.
                    return true;
                }
                return false;
            });
            wnd.Owner = this;
            wnd.StateChanged += new EventHandler(Child_StateChange);
            wnd.ShowDialog();
        }

        /// <summary>
        /// Same add flow as ShowAddAccountWnd, but it uses the FAccountAddWnd form.
        /// ShowCreateAccountWnd picks it when the WP_VER_ENABLED resource is true.
        /// </summary>
        private void ShowAddWPAccount()
        {
            Window wnd = new zaldenex.ui_account.FAccountAddWnd((accData) =>
            {
                if (AlvofenDll.addAccount(ref accData))
                {
                    FutTradeAccount item = SystemData.Current.AddAccountData(ref accData);
                    // StrategyManager.Load hooked only the accounts known at start.
                    item.OnStrategyOrder += StrategyManager.Current.OnOrder;
                    item.OnStrategyTrade += StrategyManager.Current.OnTrade;
                    Helper.ExecTask(() =>
                    {
                        AlvofenDll.openAccount(accData.id);
                        Thread.Sleep(5000);
                        Helper.ExecInMain(() =>
                        {
                            item.Init();
                        });
                    });
                    this.TradeAccountPageList.AddAccount(item);
                    InitMenu();
                    return true;
                }
                return false;
            });
            wnd.Owner = this;
            wnd.StateChanged += new EventHandler(Child_StateChange);
            wnd.ShowDialog();
        }

        /// <summary>
        /// The login gate opens the login dialog only when no login has succeeded yet, and goes on
        /// only if that dialog returned true. The actual login result still arrives later through
        /// OnLoginResult.
        /// </summary>
        private void MenuItem_AddGDConfig(object sender, RoutedEventArgs e)
        {
            if (!m_isLogined && !OpenLoginWnd())
            {
                return;
            }
            // GDSettingWnd gets gdMainPanel.UpdateConfigTable as its callback, so the panel's
            // table can be refreshed from that window. No Owner is set here.
            Window wnd = new GDSettingWnd(this.gdMainPanel.UpdateConfigTable, true);
            wnd.StateChanged += new EventHandler(Child_StateChange);
            wnd.ShowDialog();
        }

        private void MenuItem_AddBlackList(object sender, RoutedEventArgs e)
        {
            Window wnd = new BlackListWnd();
            wnd.StateChanged += new EventHandler(Child_StateChange);
            wnd.ShowDialog();
        }

        private void MenuItem_Registry(object sender, RoutedEventArgs e)
        {
            RegistryCodeWnd wnd = new RegistryCodeWnd();
            wnd.Owner = this;
            // LoadFile is called before ShowDialog, while the window is not yet shown.
            wnd.LoadFile();
            wnd.ShowDialog();
        }

        private void MenuItem_UpdateGDPassword(object sender, RoutedEventArgs e)
        {
            Window wnd = new LocalGdPasswordUpdate();
            // GetWindow on a Window returns that same window, so the owner is this main window.
            wnd.Owner = GetWindow(this);
            wnd.StateChanged += new EventHandler(Child_StateChange);
            wnd.ShowDialog();
        }

        private void MenuItem_Buy(object sender, RoutedEventArgs e)
        {
            // Without a login, the click only opens the login dialog and returns. The purchase
            // page needs a second click after logging in.
            if (!m_isLogined)
            {
                OpenLoginWnd();
                return;
            }
            Helper.SetIE(Helper.IeVersion.标准ie9);
            System.Windows.Controls.WebBrowser wb = new System.Windows.Controls.WebBrowser();
            // The user ID is sent as a form-encoded POST body with the matching Content-Type
            // header. The "_blank" target sends the page to a new browser window, because the
            // WebBrowser control is never added to the visual tree.
            byte[] bs = System.Text.Encoding.UTF8.GetBytes("uid=" + LGDClient.Current.UserID);
            string h = "Content-Type: application/x-www-form-urlencoded";
            wb.Navigate(LGDClient.Current.BuyUrl, "_blank", bs, h);
        }


        /// <summary>
        /// Rebuilds every per-account submenu from SystemData's account list. It is called at
        /// construction, after an account is added and after one is deleted. The Clear calls stop
        /// entries from doubling on each rebuild.
        /// </summary>
        private void InitMenu()
        {
            MenuUpdateAccount.Items.Clear();
            MenuUpdateAccount.Items.Clear();
            MenuDeleteAccount.Items.Clear();
            MenuUpdateTradePasswd.Items.Clear();
            MenuUpdateCashPasswd.Items.Clear();
            MenuSettleQuery.Items.Clear();
            MenuMarginQuery.Items.Clear();
            MenuTradeReportQuery.Items.Clear();
            MenuPositionQuery.Items.Clear();
            MenuOrderQuery.Items.Clear();
            MenuTradeQuery.Items.Clear();
            MenuAssetQuery.Items.Clear();
            MenuCashTransfer.Items.Clear();
            MenuCFMMCQuery.Items.Clear();

            foreach (var item in SystemData.Current.getAccountList())
            {
                MenuItem menu = new MenuItem();
                menu.Header = item.AccountNick;
                // Each menu item carries its account in CommandParameter, and the handlers read it
                // back from the sender instead of capturing the loop variable.
                menu.CommandParameter = item;
                menu.Click += new RoutedEventHandler((sender, e) =>
                {
                    FutTradeAccount accData = ((MenuItem)sender).CommandParameter as FutTradeAccount;
                    try
                    {
                        // Any exception thrown while building or showing the edit window is
                        // reported as an error message and does not escape the click handler.
                        Window wnd = new AccountAddWnd(accData, (ad) =>
                        {
                            // Fields are copied onto the existing account object only after
                            // AlvofenDll accepts the update, so a rejected edit leaves the shown
                            // data unchanged.
                            if (AlvofenDll.updateAccount(ref ad))
                            {
                                accData.AccountNick = ad.nick;
                                accData.Password = ad.password;
                                accData.BrokerNo = ad.brokerNo;
                                accData.BrokerName = ad.brokerName;
                                accData.AccountType = ad.accountType;
                                accData.AccountTypeName = ad.accountTypeName;
                                accData.TradeAddress = ad.tradeAddress;
                                accData.Status = ad.status;
                                accData.AuthCode = ad.authCode;
                                accData.AppID = ad.appID;
                                accData.Character = ad.character;
                                this.TradeAccountPageList.UpdateAccount(accData);
                                return true;
                            }
                            return false;
                        });
                        wnd.Owner = this;
                        wnd.StateChanged += new EventHandler(Child_StateChange);
                        wnd.ShowDialog();
                    }
                    catch (Exception)
                    {
                        Helper.showErrorMsg("信息有误，无法更新.", this);
                    }
                });
                MenuUpdateAccount.Items.Add(menu);

                menu = new MenuItem();
                menu.Header = item.AccountNick;
                menu.CommandParameter = item;
                menu.Click += new RoutedEventHandler((sender, e) =>
                {
                    FutTradeAccount accData;
                    accData = ((MenuItem)sender).CommandParameter as FutTradeAccount;
                    // Nothing is removed unless the user answers Yes.
                    if (MessageBox.Show(this, string.Format("确认删除交易账号【{0}】？", accData.AccountNick), "删除确认", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        // The account is taken out of the UI first, then stopped and removed in
                        // AlvofenDll, then dropped from SystemData. The menus are rebuilt last so
                        // the deleted account disappears from them.
                        this.TradeAccountPageList.DelAccount(accData);
                        AlvofenDll.stopAccount(accData.AccountId);
                        AlvofenDll.removeAccount(accData.AccountId);
                        SystemData.Current.delAccountData(accData.AccountId);
                        this.InitMenu();
                    };
                });
                MenuDeleteAccount.Items.Add(menu);

                menu = new MenuItem();
                menu.Header = item.AccountNick;
                menu.CommandParameter = item;
                menu.Click += new RoutedEventHandler((sender, e) =>
                {
                    FutTradeAccount accData = ((MenuItem)sender).CommandParameter as FutTradeAccount;
                    PasswordWnd wnd = new PasswordWnd();
                    wnd.Title = string.Format("修改【{0}】交易密码", accData.AccountNick);
                    // The handler is attached to the dialog's own button, so the dialog stays
                    // open. IsValid must pass before any call, and ShowResult reports the outcome
                    // in the same window.
                    wnd.btUpdate.Click += new RoutedEventHandler((a, b) =>
                    {
                        if (wnd.IsValid())
                        {
                            Helper.SafeExec(() =>
                            {
                                // The new password is stored on the account only when the result
                                // pointer is non-zero and ConvertError reports errId 0. A failed
                                // change leaves the stored password as it was.
                                IntPtr res = AlvofenDll.updateCTPLoginPassword(accData.AccountId, wnd.OldPassword, wnd.NewPassword);
                                // The edit form fills its password from the account, so it takes the new one.
                                if (res != IntPtr.Zero && Helper.ConvertError(res).errId == 0)
                                    accData.Password = wnd.NewPassword;
                                wnd.ShowResult(res);
                            });
                        }
                    });
                    wnd.Owner = this;
                    wnd.StateChanged += new EventHandler(Child_StateChange);
                    wnd.ShowDialog();
                });
                MenuUpdateTradePasswd.Items.Add(menu);

                menu = new MenuItem();
                menu.Header = item.AccountNick;
                menu.CommandParameter = item;
                menu.Click += new RoutedEventHandler((sender, e) =>
                {
                    FutTradeAccount accData = ((MenuItem)sender).CommandParameter as FutTradeAccount;
                    PasswordWnd wnd = new PasswordWnd();
                    wnd.Title = string.Format("修改【{0}】资金密码", accData.AccountNick);
                    wnd.btUpdate.Click += new RoutedEventHandler((a, b) =>
                    {
                        if (wnd.IsValid())
                        {
                            Helper.SafeExec(() =>
                            {
                                // Unlike the trade password, the new money password is not stored
                                // on the account object; only the result is shown.
                                IntPtr res = AlvofenDll.updateCTPMoneyPassword(accData.AccountId, wnd.OldPassword, wnd.NewPassword);
                                wnd.ShowResult(res);
                            });
                        }
                    });
                    wnd.Owner = this;
                    wnd.StateChanged += new EventHandler(Child_StateChange);
                    wnd.ShowDialog();
                });
                MenuUpdateCashPasswd.Items.Add(menu);

                menu = new MenuItem();
                menu.Header = item.AccountNick;
                menu.CommandParameter = item;
                menu.Click += new RoutedEventHandler((sender, e) =>
                {
                    // Query windows like this one are shown modeless and without an owner, and a
                    // new one is made on each click, so several can be open at once.
                    CMRatioQueryWnd wnd = new CMRatioQueryWnd(((MenuItem)sender).CommandParameter as FutTradeAccount);
                    wnd.Show();
                });
                MenuMarginQuery.Items.Add(menu);

                menu = new MenuItem();
                menu.Header = item.AccountNick;
                menu.CommandParameter = item;
                menu.Click += new RoutedEventHandler((sender, e) =>
                {
                    zaldenex.ui_config.SettlementReportWnd wnd = new zaldenex.ui_config.SettlementReportWnd(((MenuItem)sender).CommandParameter as FutTradeAccount);
                    wnd.Show();
                });
                MenuSettleQuery.Items.Add(menu);

                menu = new MenuItem();
                menu.Header = item.AccountNick;
                menu.CommandParameter = item;
                menu.Click += new RoutedEventHandler((sender, e) =>
                {
                    TradeReportWnd wnd = new TradeReportWnd(((MenuItem)sender).CommandParameter as FutTradeAccount);
                    wnd.Show();
                });
                MenuTradeReportQuery.Items.Add(menu);

                menu = new MenuItem();
                menu.Header = item.AccountNick;
                menu.CommandParameter = item;
                menu.Click += new RoutedEventHandler((sender, e) =>
                {
                    AssetQueryWnd wnd = new AssetQueryWnd(((MenuItem)sender).CommandParameter as FutTradeAccount);
                    wnd.Show();
                });
                MenuAssetQuery.Items.Add(menu);

                menu = new MenuItem();
                menu.Header = item.AccountNick;
                menu.CommandParameter = item;
                menu.Click += new RoutedEventHandler((sender, e) =>
                {
                    PositionQueryWnd wnd = new PositionQueryWnd(((MenuItem)sender).CommandParameter as FutTradeAccount);
                    wnd.Show();
                });
                MenuPositionQuery.Items.Add(menu);

                menu = new MenuItem();
                menu.Header = item.AccountNick;
                menu.CommandParameter = item;
                menu.Click += new RoutedEventHandler((sender, e) =>
                {
                    OrderQueryWnd wnd = new OrderQueryWnd(((MenuItem)sender).CommandParameter as FutTradeAccount);
                    wnd.Show();
                });
                MenuOrderQuery.Items.Add(menu);

                menu = new MenuItem();
                menu.Header = item.AccountNick;
                menu.CommandParameter = item;
                menu.Click += new RoutedEventHandler((sender, e) =>
                {
                    TradeQueryWnd wnd = new TradeQueryWnd(((MenuItem)sender).CommandParameter as FutTradeAccount);
                    wnd.Show();
                });
                MenuTradeQuery.Items.Add(menu);

                // The cash transfer and CFMMC entries do not use CommandParameter. They capture
                // the account id in a local variable and pass it to their window's Open.
                var accId = item.AccountId;
                menu = new MenuItem() { Header = item.AccountNick };
                menu.Click += (sender, e) => new CashTransferWnd(accId).Open();
                MenuCashTransfer.Items.Add(menu);
                menu = new MenuItem() { Header = item.AccountNick };
                menu.Click += (sender, e) => new CFMMCQuery(accId).Open();
                MenuCFMMCQuery.Items.Add(menu);
            }
        }

        /// <summary>
        /// Runs on any left-button release inside the tab control, not only on a tab change, so the
        /// prompts can repeat. Tab 0 asks for an account when there is none; tabs 1 and 2 ask for a
        /// login.
        /// </summary>
        private void TabControl_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (this.FrameTabControl.SelectedIndex == 0)
            {
                if (SystemData.Current.getAccountList().Count == 0)
                {
                    ShowCreateAccountWnd();
                }
            }
            else if (this.FrameTabControl.SelectedIndex == 1 || this.FrameTabControl.SelectedIndex==2)
            {
                if (!m_isLogined)
                {
                    OpenLoginWnd();
                }
            }
        }

        /// <summary>
        /// Sets the LGDClient callbacks again before showing the login dialog, so they are in place
        /// even when LoadAutoTask never ran. Returns true only when the dialog's DialogResult is
        /// true; closing it any other way returns false.
        /// </summary>
        private bool OpenLoginWnd()
        {
            LGDClient.Current.OnConnectedStatus = OnConnectStatus;
            LGDClient.Current.OnLoginResult = OnLoginResult;
            LGDClient.Current.OnPasswordUpdateResult = OnPasswordUpdateResult;
            LGDClient.Current.OnKickout = OnKickout;
            Window wnd = new LocalGdLogin();
            wnd.Owner = this;
            wnd.StateChanged += new EventHandler(Child_StateChange);
            wnd.ShowDialog();
            return wnd.DialogResult == true;
        }

        private void MenuItem_RiskCfg(object sender, RoutedEventArgs e)
        {
            // A new RiskWnd is built only when WndManager.ShowWnd returns false for
            // RiskWnd.WND_ID.
            if (!WndManager.ShowWnd(RiskWnd.WND_ID))
            {
                RiskWnd wnd = new RiskWnd();
                wnd.Show();
            }
        }

        private void MenuItem_RiskLog(object sender, RoutedEventArgs e)
        {
            if (!WndManager.ShowWnd(RiskLogWnd.WND_ID))
            {
                RiskLogWnd wnd = new RiskLogWnd();
                wnd.Show();
            }
        }

        /// <summary>
        /// Each click creates a new modeless SmartOrderWnd without an owner.
        /// </summary>
        private void FastOrderMenu_Click(object sender, RoutedEventArgs e)
        {
            SmartOrderWnd wnd = new SmartOrderWnd();
            wnd.Show();
        }

        private void GridTradeMenu_Click(object sender, RoutedEventArgs e)
        {
            GridTradeWnd wnd = new GridTradeWnd();
            wnd.Show();
        }

        private void UpdateMDS(object sender, RoutedEventArgs e)
        {
            Window wnd = new MDSConfigWnd();
            wnd.Owner = this;
            wnd.StateChanged += new EventHandler(Child_StateChange);
            wnd.ShowDialog();
        }

        private void MenuItem_DownloadCodes(object sender, RoutedEventArgs e)
        {
            // Modeless but owned by this window, so it is not a modal block on the main window.
            new DownloadInstrumentWnd() { Owner = this }.Show();
        }

        private void ChangeMDS(object sender, RoutedEventArgs e)
        {
            Window wnd = new MarketSelectWnd();
            wnd.Owner = this;
            wnd.StateChanged += new EventHandler(Child_StateChange);
            wnd.ShowDialog();
        }
        private void ChangeSubscribeOption(object sender, RoutedEventArgs e)
        {
            Window wnd = new SubscribeOptionWnd();
            wnd.Owner = this;
            wnd.StateChanged += new EventHandler(Child_StateChange);
            wnd.ShowDialog();
        }

        private void UpdateConfirm(object sender, RoutedEventArgs e)
        {
            Window wnd = new ConfirmWnd();
            wnd.Owner = this;
            wnd.StateChanged += new EventHandler(Child_StateChange);
            wnd.ShowDialog();
        }

        private void Menu_AutoStart(object sender, RoutedEventArgs e)
        {
            Window wnd = new AutoStartSettingWnd();
            wnd.Owner = this;
            wnd.StateChanged += new EventHandler(Child_StateChange);
            wnd.ShowDialog();
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            Window wnd = new About();
            wnd.Owner = this;
            wnd.StateChanged += new EventHandler(Child_StateChange);
            wnd.ShowDialog();
        }

        private void RiskTip_Click(object sender, RoutedEventArgs e)
        {
            // This path checks only the resource flag, not ConfirmParam as TradeCPMain_Loaded
            // does. It shows the window modally and without an owner.
            if ((bool)Application.Current.FindResource("INVESTOR_CONFIRM"))
            {
                Window wnd = new InvestorConfirmWnd();
                wnd.StateChanged += new EventHandler(Child_StateChange);
                wnd.ShowDialog();
            }
        }

        #region 32岗位相关事件

        /// <summary>
        /// Base window title, read from the PROGRAM_NAME resource on every access. The status
        /// suffixes below are appended to it.
        /// </summary>
        private string GDTitle
        {
            get
            {
                return this.FindResource("PROGRAM_NAME").ToString();
            }
        }

        /// <summary>
        /// Two layouts, chosen by the GENDAN_DISPLAY resource. When it is Visible, the color
        /// follows LeaveDay: 0 or less is red with an expiry notice, 1 to 6 is yellow and shows the
        /// days left (LeaveDay 3 shows 3 days), and 7 or more is white. Otherwise only the VIP
        /// state from AlgoRights.AlgoEnabled and the balance are shown.
        /// </summary>
        private void SetGDStatusMessage()
        {
            if (Helper.GetResource<Visibility>("GENDAN_DISPLAY")==Visibility.Visible)
            {
                if (LGDClient.Current.LeaveDay <= 0)
                {
                    CenterBarArea.Text = string.Format("生效规则【{0}】条 - 到期日【{1}】；账户余额【{2}】 - 已到期，请联系技术人员!", LGDClient.Current.RuleCount, LGDClient.Current.DeadlineDay, AlgoRights.Current.Balance);
                    CenterBarArea.Foreground = Brushes.Red;
                }
                else if (LGDClient.Current.LeaveDay < 7)
                {
                    CenterBarArea.Text = string.Format("生效规则【{0}】条 - 到期日【{1}】 - 剩余【{2}】天；账户余额【{3}】", LGDClient.Current.RuleCount, LGDClient.Current.DeadlineDay, LGDClient.Current.LeaveDay, AlgoRights.Current.Balance);
                    CenterBarArea.Foreground = Brushes.Yellow;
                }
                else
                {
                    CenterBarArea.Text = string.Format("生效规则【{0}】条 - 到期日【{1}】；账户余额【{2}】", LGDClient.Current.RuleCount, LGDClient.Current.DeadlineDay, AlgoRights.Current.Balance);
                    CenterBarArea.Foreground = Brushes.White;
                }
            }
            else
            {
                if(AlgoRights.Current.AlgoEnabled)
                {
                    CenterBarArea.Text = string.Format("VIP权限生效，账户余额【{0}】", AlgoRights.Current.Balance);
                    CenterBarArea.Foreground = Brushes.White;
                }
                else
                {
                    CenterBarArea.Text = string.Format("VIP权限无效，账户余额【{0}】!!!", AlgoRights.Current.Balance);
                    CenterBarArea.Foreground = Brushes.Red;
                }
            }
        }

        /// <summary>
        /// Status 0 restores the plain title and status 2 adds the offline marker. Any other value
        /// leaves the title as it is.
        /// </summary>
        void OnConnectStatus(int status)
        {
            if (status == 0)
            {
                this.Title = GDTitle;
            }
            else if (status == 2)
            {
                this.Title = GDTitle + " 【离线】";
            }
        }

        /// <summary>
        /// A non-zero errId only marks the title and leaves m_isLogined as it was. Zero sets the
        /// flag, fills the status bar, calls InitTimeTask on every sync-position config and starts
        /// the grid auto timer. Each successful result makes those calls again.
        /// </summary>
        void OnLoginResult(int errId, string errMsg)
        {
            if (errId != 0)
            {
                this.Title = GDTitle + " 【账号异常，请退出软件重新登录】";
            }
            else
            {
                m_isLogined = true;
                this.Title = GDTitle;
                SetGDStatusMessage();

                foreach (var item in SyncPositionConfigManager.Current.ConfigList)
                {
                    item.InitTimeTask();
                }
                //自动开仓
                GridInstAManager.Current.StartAutoTimer();
            }
        }

        void OnKickout()
        {
            this.CenterBarArea.Foreground = Brushes.Red;
            // Appends to the existing status text rather than replacing it. m_isLogined stays
            // true, so gated menus still open without a new login.
            this.CenterBarArea.Text += " 【账号已从其它终端登录，VIP功能停止，请确保只有一台设备登录】";
            Helper.showErrorMsg("本次登录被踢出，账号已从其它终端登录，VIP功能停止，请确保只有一台设备登录！", Window.GetWindow(this));
        }

        /// <summary>
        /// Result of a server password change. errMsg is shown only on failure; success shows a
        /// fixed message.
        /// </summary>
        void OnPasswordUpdateResult(int errId, string errMsg)
        {
            if (errId != 0)
            {
                Helper.showErrorMsg(errMsg, Window.GetWindow(this));
            }
            else
            {
                Helper.showMsg("更新密码成功.", Window.GetWindow(this));
            }
        }

        private void Menu_NtfServiceSetting(object sender, RoutedEventArgs e)
        {
            Window wnd = new NtfServiceSettingWnd();
            wnd.Owner = this;
            wnd.StateChanged += new EventHandler(Child_StateChange);
            wnd.ShowDialog();
        }

        #endregion


        /// <summary>
        /// Builds five submenus with one entry per exchange in SystemData.ExchangeMap, where the
        /// key is the exchange id and the value its display name. It runs once, from the
        /// constructor.
        /// </summary>
        private void InitMenu2()
        {
            MenuFutureMarket.Items.Clear();
            MenuOptionMarket.Items.Clear();
            MenuFutureProduct.Items.Clear();
            MenuOptionProduct.Items.Clear();
            MenuComboProduct.Items.Clear();
            foreach (var item in SystemData.Current.ExchangeMap())
            {
                MenuItem menu;
                menu = new MenuItem();
                menu.Header = item.Value;
                menu.CommandParameter = item.Key;
                menu.Click += new RoutedEventHandler((sender, e) =>
                {
                    MenuItem target = sender as MenuItem;
                    int exchangeId = (int)target.CommandParameter;
                    // Window ids combine kind and exchange: exchange id 3 gives "Future3" here and
                    // "Option3" below. A new maximized MarketDataWnd is made only when
                    // WndManager.ShowWnd returns false for that id; showDlg's last argument is
                    // false here and true for options.
                    string strId = string.Format("Future{0}", exchangeId);
                    if (!WndManager.ShowWnd(strId))
                    {
                        MarketDataWnd wnd = new MarketDataWnd(strId);
                        wnd.WindowState = WindowState.Maximized;
                        wnd.showDlg(exchangeId, target.Header.ToString(), false);
                    }
                });
                MenuFutureMarket.Items.Add(menu);

                menu = new MenuItem();
                menu.Header = item.Value;
                menu.CommandParameter = item.Key;
                menu.Click += new RoutedEventHandler((sender, e) =>
                {
                    MenuItem target = sender as MenuItem;
                    int exchangeId = (int)target.CommandParameter;
                    string strId = string.Format("Option{0}", exchangeId);
                    if (!WndManager.ShowWnd(strId))
                    {
                        MarketDataWnd wnd = new MarketDataWnd(strId);
                        wnd.WindowState = WindowState.Maximized;
                        wnd.showDlg(exchangeId, target.Header.ToString(), true);
                    }
                });
                MenuOptionMarket.Items.Add(menu);

                menu = new MenuItem();
                menu.Header = item.Value;
                menu.CommandParameter = item.Key;
                menu.Click += new RoutedEventHandler((sender, e) =>
                {

                    MenuItem target = sender as MenuItem;
                    // The third argument is 1 here, 2 for MenuOptionProduct and 3 for
                    // MenuComboProduct. A new window is made on each click and maximized after
                    // Show.
                    Window wnd = new SecurityWnd((int)target.CommandParameter, target.Header.ToString(), 1);
                    wnd.Show();
                    wnd.WindowState = WindowState.Maximized;
                });
                MenuFutureProduct.Items.Add(menu);

                menu = new MenuItem();
                menu.Header = item.Value;
                menu.CommandParameter = item.Key;
                menu.Click += new RoutedEventHandler((sender, e) =>
                {
                    MenuItem target = sender as MenuItem;
                    Window wnd = new SecurityWnd((int)target.CommandParameter, target.Header.ToString(), 2);
                    wnd.Show();
                    wnd.WindowState = WindowState.Maximized;
                });
                MenuOptionProduct.Items.Add(menu);

                menu = new MenuItem();
                menu.Header = item.Value;
                menu.CommandParameter = item.Key;
                menu.Click += new RoutedEventHandler((sender, e) =>
                {
                    MenuItem target = sender as MenuItem;
                    Window wnd = new SecurityWnd((int)target.CommandParameter, target.Header.ToString(), 3);
                    wnd.Show();
                    wnd.WindowState = WindowState.Maximized;
                });
                MenuComboProduct.Items.Add(menu);
            }
        }


        private void MenuItem_InstrumentList(object sender, RoutedEventArgs e)
        {
            // The instrument window gets SystemData's trade instrument list at the moment of the
            // click.
            new InstrumentWnd(SystemData.Current.getTradeInstList()).Show();
        }

        // MainPage is the all-account asset view.
        private void MenuItem_AllAccountAsset(object sender, RoutedEventArgs e)
        {
            // A NavigationWindow is needed to host the Page. ShowsNavigationUI set to false hides
            // its back and forward bar.
            new System.Windows.Navigation.NavigationWindow { Title = "资金总览", Content = new MainPage(), ShowsNavigationUI = false }.Show();
        }

        private void ShowOptionTableData(object sender, RoutedEventArgs e)
        {
            OptionMarketDataWnd.ShowWnd();
        }

        /// <summary>
        /// The WP_VER_ENABLED resource picks which account form opens, both when there are no
        /// accounts and from the first tab.
        /// </summary>
        private void ShowCreateAccountWnd()
        {
            if (Helper.GetResource<bool>("WP_VER_ENABLED"))
            {
                ShowAddWPAccount();
            }
            else
            {
                ShowAddAccountWnd();
            }
        }        

        private void AlgoCondMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Same login gate as MenuItem_AddGDConfig. The setting window opens only when already
            // logged in or when the login dialog returns true.
            if (!m_isLogined && !OpenLoginWnd())
            {
                return;
            }
            Window wnd = new ConditionAlgoSetting();
            wnd.Owner = this;
            wnd.ShowDialog();
        }

        private void CondInstMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (!m_isLogined && !OpenLoginWnd())
            {
                return;
            }
            Window wnd = new CondInstSetting();
            wnd.Owner = this;
            wnd.ShowDialog();
        }

        private void GridAMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (!m_isLogined && !OpenLoginWnd())
            {
                return;
            }
            Window wnd = new GridInstSetting();
            wnd.Owner = this;
            wnd.ShowDialog();
        }
    }
}
