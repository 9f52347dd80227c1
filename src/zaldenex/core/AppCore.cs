/*
 * Start and exit of the program. Init (on the loading window's worker thread) loads the settings,
 * starts the native engine, wires its events to the UI thread, loads the reference data, loads
 * and logs in the saved accounts, and starts the parts that run in the background (black list,
 * risk rules, strategy service, notice of the start). StartMarket connects the market data with
 * the saved address.
 * OnExit saves and stops all of it again, once, from any thread.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using VellaTro.dll;
using VellaTro.gdsyn;
using VellaTro.module.gdsyn.model;
using VellaTro.tdcore;
using VellaTro.tdcore.algo;
using VellaTro.utility;
using zaldenex.ui_algo;
using zaldenex.ui_risk;

namespace zaldenex.core
{
    public static class AppCore
    {
        private static bool m_engineStarted = false;
        private static int m_exited = 0;

        /// <summary>
        /// Started by the guard program (one command-line argument): the main window then closes
        /// without asking and logs the copy-trading service in by itself.
        /// </summary>
        public static bool IsAutoMode { get; set; }

        public static void OnAutoMode(string arg)
        {
            Logger.WriteLog("auto mode ({0})", arg);
        }

        public static bool Init()
        {
            try
            {
                Logger.WriteLog("start step 1");
                ConfigFile.LoadAppConfig();

                Logger.WriteLog("start step 2");
                if (!AlvofenDll.initEngine())
                {
                    Logger.WriteLog("init engine fail");
                    return false;
                }
                m_engineStarted = true;

                Logger.WriteLog("start step 3");
                // 没有界面库（无界面的测试进程）时没有界面线程可投递，引擎事件不注册
                if (Type.GetType("System.Windows.Application, PresentationFramework") != null)
                {
                    InitSystemEvent();
                }

                Logger.WriteLog("start step 4");
                SystemData.Current.init();

                Logger.WriteLog("start step 5");
                SystemData.Current.LoadAccountData();
                // 保存的账户登录柜台（退出时 stopAccount）
                foreach (FutTradeAccount acc in SystemData.Current.getAccountList())
                {
                    AlvofenDll.openAccount(acc.AccountId);
                }

                Logger.WriteLog("start step 6");
                TradeBlackList.Current.LoadFromFile(ConfigFile.GetBlackListPath());
                if (TradeBlackList.Current.IsEnabled)
                {
                    TradeBlackList.Current.SetInstrumentBlackFlag(true);
                }

                Logger.WriteLog("start step 7");
                RiskList.Current.Start();
                StrategyManager.Current.Load();
                ExtensionService.Current.SendAppStatus(true);
                return true;
            }
            catch (Exception ex)
            {
                Logger.WriteLog("init fail ({0})\n{1}", ex.Message, ex.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Kept apart from Init so that the WPF types are loaded only when this runs.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void InitSystemEvent()
        {
            SystemEvent.Current.init(System.Windows.Application.Current.Dispatcher);
        }

        /// <summary>
        /// False when no market address was saved, so the user picks one (MarketSelectWnd).
        /// </summary>
        public static bool StartMarket()
        {
            var cfg = ConfigFile.AppCfg;
            if (cfg == null || cfg.market == null || !cfg.market.saved || string.IsNullOrEmpty(cfg.market.address))
            {
                return false;
            }
            Logger.WriteLog("market address {0}", cfg.market.address);
            AlvofenDll.setMarketAddress(cfg.market.address);
            AlvofenDll.startMarket(cfg.subscribeMode);
            return true;
        }

        public static void OnExit()
        {
            if (Interlocked.Exchange(ref m_exited, 1) == 1)
            {
                return;
            }
            Logger.WriteLog("exit step 1");
            try
            {
                ExtensionService.Current.SendAppStatus(false);
                AlgoManager.SaveAllUserAlgo();

                Logger.WriteLog("exit step 2");
                if (m_engineStarted)
                {
                    StrategyManager.Current.Stop();
                    foreach (FutTradeAccount acc in SystemData.Current.getAccountList())
                    {
                        AlvofenDll.stopAccount(acc.AccountId);
                    }
                }

                Logger.WriteLog("exit step 3");
                LGDClient.Current.ReleaseImp();
                SoundPlayer.Current.Stop();
            }
            catch (Exception ex)
            {
                Logger.WriteLog("exit fail ({0})", ex.Message);
            }
            finally
            {
                if (m_engineStarted)
                {
                    m_engineStarted = false;
                    AlvofenDll.releaseEngine();
                }
                Logger.WriteLog("exit ok.");
            }
        }
    }
}
