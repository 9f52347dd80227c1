/*
 * Receives callbacks from the native trading library on its own threads, copies each native struct
 * into a managed object there, and posts the rest of the work to the WPF dispatcher passed to
 * init. Every async handler goes through post, which takes a mutex around the dispatcher call.
 * Handlers for positions, position details, orders and trades first look up the instrument and
 * drop the update if it is unknown. All static handlers reach state through the single Current
 * instance, whose listener fields hand posted data to subscribers keyed by account id or strategy
 * id.
 */
using System;
using System.Threading;
using System.Windows.Threading;
using System.Runtime.InteropServices;
using VellaTro.dll;
using VellaTro.utility;
using VellaTro.tdcore.algo;
using System.Timers;

namespace VellaTro.tdcore
{
    public class SystemEvent
    {
        // No initialiser: the field stays null until init, and the WPF type is not loaded before.
        private System.Windows.Threading.Dispatcher m_dispatcher;
        //临时的自定义事件, BQOptWindow->BQStrategySelector->BQSaveStrategy
        public System.Action<string, string> addCustomlistener;
        public System.Action<string> delCustomlistener;

        // 登录认证返回
        public System.Action<System.IntPtr, string, int, string> loginAuth2Ntflistener = null;

        /// <summary>
        /// The dispatcher is stored before any callback is registered, so a callback fired as soon
        /// as it is registered already finds it in post. post reads only Current's dispatcher, so
        /// calling init on another instance leaves every post without a dispatcher.
        /// </summary>
        public void init(System.Windows.Threading.Dispatcher dispatcher)
        {
            m_dispatcher = dispatcher;

            AlvofenDll.regLoginAuth2CallBack(m_LoginAuth2CallBack);
            AlvofenDll.regAccountStatusCallBack(m_AccountStatusCallBack);
            AlvofenDll.regAccountAssetUpdate(m_UpdateAssetCallBack);
            AlvofenDll.regAccountPositionUpdate(m_UpdatePositionCallBack);
            AlvofenDll.regAccountPositionDetailUpdate(m_UpdatePositionDetailCallBack);
            AlvofenDll.regAccountOrderUpdate(m_UpdateOrderCallBack);
            AlvofenDll.regAccountTradeUpdate(m_UpdateTradeCallBack);
            AlvofenDll.regMarketDataCallBack(m_MarketDataCallBack);
            AlvofenDll.regCommissionRatioUpdate(m_CommissionRatioCallBack);
            AlvofenDll.regMarginRatioUpdate(m_MarginRatioCallBack);
            AlvofenDll.regAlgoStatusCallBack(m_AlgoStatusCallBack);
            AlvofenDll.regAlgoUnitStatusCallBack(m_AlgoUnitStatusCallBack);
            AlvofenDll.regAccOrderCancelTimesCB(m_OrderCancelTimesCallBack);
        }

        /// <summary>
        /// An OS mutex has thread affinity, so it must be released on the thread that took it,
        /// which the finally in post does on the same native callback thread.
        /// </summary>
        private readonly Mutex m_dispatcherMutex = new Mutex();
        //投递异步任务到消息队列
        private static void post(System.Action act) {
            try
            {
                Current.m_dispatcherMutex.WaitOne();
                Current.m_dispatcher.BeginInvoke(act);
            }
            catch (System.Exception)
            {
                return;
            }
            finally
            {
                Current.m_dispatcherMutex.ReleaseMutex();
            }
        }

        // 手续费率
        public static void asyncCommissionRatioCallBack(string accId, ref AlvofenDll.CommissionRatio item)
        {
            // A ref parameter cannot be captured by a lambda, so each handler copies its struct
            // into a managed object on the native thread before posting.
            var data = new UICommissionRatio(ref item);

            post(() => {
                if (Current.commissionlistener != null) {
                    Current.commissionlistener.execute(accId, data);
                }
            });
        }

        // 保证金率
        public static void asyncMarginRatioCallBack(string accId, ref AlvofenDll.MarginRatio item)
        {
            var data = new UIMarginRatio(ref item);

            post(() => {
                if (Current.marginlistener != null) {
                    Current.marginlistener.execute(accId, data);
                }
            });
        }

        // 智能算法状态
        public static void asyncAlgoStatusCallBack(string accId, int algoKind, long algoId, System.IntPtr p)
        {
            // The struct layout depends on the algorithm kind; a kind with no known type yields
            // null and the status is dropped without a log.
            Type type = AlgoManager.GetAlgoStatusType((AlgoType)algoKind);
            if(type != null)
            {
                // Marshalled at once on the native thread, so the posted lambda holds a managed
                // object rather than the raw pointer.
                var obj = Marshal.PtrToStructure(p, type);
                var data = new UIAlgoStatus(algoId, ref obj);

                post(() => {
                    if (Current.algoStatuslistener != null) {
                        Current.algoStatuslistener.execute(accId, data);
                    }
                });
            }
        }

        // 智能算法子任务状态
        public static void asyncAlgoUnitStatusCallBack(string accId, ref AlvofenDll.AlgoUnitStatus item)
        {
            var data = new UIAlgoUnitStatus(ref item);

            post(() => {
                if (Current.algoUnitStatuslistener != null) {
                    Current.algoUnitStatuslistener.execute(accId, data);
                }
            });
        }

        //登录认证返回
        public static void asyncLoginAuth2CallBack(System.IntPtr test, string accId, int expire, string serialID)
        {
            // This notification goes to a plain Action that may be null, so the check runs inside
            // the lambda, on the dispatcher.
            post(() => {
                if( Current.loginAuth2Ntflistener != null)
                Current.loginAuth2Ntflistener(test, accId, expire, serialID);
            });
        }

        //账户连接状态
        public static void asyncAccountStatusCallBack(string accId, int status, int errID, string errMsg)
        {
            post(() => {
                FutTradeAccount userData = SystemData.Current.findAccountData(accId);
                // Applied only when the status changes: two notifications with status 2 apply the
                // first and ignore the second even if its errID or errMsg differ. An unknown accId
                // is ignored.
                if (userData != null && status != userData.LoginStatus)
                {
                    userData.LoginStatus = status;
                    userData.LoginErrID = errID;
                    userData.LoginErrMsg = errMsg;
                    userData.OnStatusUpdate();
                }
            });
        }
        private AlvofenDll.LoginAuth2CallBack m_LoginAuth2CallBack = asyncLoginAuth2CallBack;
        private AlvofenDll.AccountStatusCallBack m_AccountStatusCallBack = asyncAccountStatusCallBack;

        //资金更新异步回调
        public static void asyncUpdateAsset(string accId, ref AlvofenDll.AssetData item)
        {
            var orgData = new OrgAssetData(ref item);
            post(() => {
                FutTradeAccount userData = SystemData.Current.findAccountData(accId);
                if (userData != null)
                {
                    // The account's own asset is updated first, and its AssetData, not orgData, is
                    // what listeners receive.
                    userData.UpdateAsset(ref orgData.data);
                    Current.accountAssetListener.execute(accId, userData.AssetData);
                }
            });
        }

        //持仓异步回调
        public static void asyncUpdatePosition(string accId, ref AlvofenDll.PositionData item)
        {
            // Looked up on the native thread; an unknown code is logged and the update is dropped,
            // not queued.
            UIInstrumentData instData = SystemData.Current.findInst(item.code);
            if (instData == null)
            {
                VellaTro.utility.Logger.WriteLog("drop update position, not found {0}", item.code);
                return;
            }

            var orgData = new OrgPositionData(ref item, instData);
            // A StrategyId of 5 goes to strategyPositionListener under key 5; 0 or any negative
            // value goes to accountPositionListener under accId.
            if (orgData.StrategyId > 0)
            {
                post(() => { 
                    Current.strategyPositionListener.execute(orgData.StrategyId, orgData); 
                });
            }
            else {
                post(() => { 
                    Current.accountPositionListener.execute(accId, orgData); 
                });
            }
        }

        //持仓明细异步回调
        public static void asyncUpdatePositionDetail(string accId, ref AlvofenDll.PositionDetailData item)
        {
            UIInstrumentData instData = SystemData.Current.findInst(item.code);
            if (instData == null)
            {
                VellaTro.utility.Logger.WriteLog("drop update position detail, not found {0}", item.code);
                return;
            }
            var orgData = new OrgPositionDetailData(ref item, instData);
            post(() => {
                Current.accountPositionDetailListener.execute(accId, orgData);
            });
            
        }

        //报单异步回调
        public static void asyncUpdateOrder(string accId, ref AlvofenDll.OrderData item, byte isFromQry)
        {
            UIInstrumentData instData = SystemData.Current.findInst(item.code);
            if (instData == null)
            {
                VellaTro.utility.Logger.WriteLog("drop update order, not found {0}", item.code);
                return;
            }
            // isFromQry is true only for byte value 1; 0 and any other value, such as 2, become
            // false.
            var orgData = new OrgOrderData(ref item, isFromQry == 1, instData);
            post(() => {
                Current.accountOrderListener.execute(accId, orgData);
            });
        }

        //成交异步回调
        public static void asyncAddTrade(string accId, ref AlvofenDll.TradeData item, byte isFromQry)
        {
            UIInstrumentData instData = SystemData.Current.findInst(item.code);
            if (instData == null)
            {
                VellaTro.utility.Logger.WriteLog("drop update trade, not found {0}", item.code);
                return;
            }
            var uiData = new UITradeData(ref item, isFromQry == 1, instData);
            post(() => {
                Current.accountTradeListener.execute(accId, uiData);
            });
        }

        //行情异步回调
        public static void asyncMarketDataCallBack(ref AlvofenDll.CThostFtdcDepthMarketDataField data)
        {
            // The ref overload runs on the native thread; when it returns null nothing is posted,
            // otherwise the returned object goes to the other UpdateMarket overload on the
            // dispatcher.
            OrgMarketData md = SystemData.Current.FutureMarketPool.UpdateMarket(ref data);
            if (md != null)
            {
                post(() => { 
                    SystemData.Current.FutureMarketPool.UpdateMarket(md);
                });
            }
        }

        // 撤单次数通知
        public static void asyncOrderCancelTimesCB(string accId, string code, int cancelTimes)
        {
            post(()=> {
                FutTradeAccount accInfo= SystemData.Current.findAccountData(accId);
                if(accInfo != null) {
                    accInfo.OnCancelTimesEvent(code, cancelTimes);
                } 
            });
        }
        
        /// <summary>
        /// Kept as fields so the delegates stay referenced while the native library holds their
        /// function pointers; they are initialised when Current is constructed, before init
        /// registers them.
        /// </summary>
        private AlvofenDll.UpdateAssetCallBack m_UpdateAssetCallBack = asyncUpdateAsset;
        private AlvofenDll.UpdatePositionCallBack m_UpdatePositionCallBack = asyncUpdatePosition;
        private AlvofenDll.UpdatePositionDetailCallBack m_UpdatePositionDetailCallBack = asyncUpdatePositionDetail;
        private AlvofenDll.UpdateOrderCallBack m_UpdateOrderCallBack = asyncUpdateOrder;
        private AlvofenDll.UpdateTradeCallBack m_UpdateTradeCallBack = asyncAddTrade;
        private AlvofenDll.MarketDataCallBack m_MarketDataCallBack = asyncMarketDataCallBack;
        private AlvofenDll.UpdateCommissionRatioCallBack m_CommissionRatioCallBack = asyncCommissionRatioCallBack;
        private AlvofenDll.UpdateMarginRatioCallBack m_MarginRatioCallBack = asyncMarginRatioCallBack;
        private AlvofenDll.AlgoStatusCallBack m_AlgoStatusCallBack = asyncAlgoStatusCallBack;
        private AlvofenDll.AlgoUnitStatusCallBack m_AlgoUnitStatusCallBack = asyncAlgoUnitStatusCallBack;
        private AlvofenDll.OrderCancelTimesCallBack m_OrderCancelTimesCallBack= asyncOrderCancelTimesCB;

        /// <summary>
        /// Listeners keyed by account id, except the two strategy listeners keyed by long strategy
        /// id. The handlers call execute only from posted lambdas, so subscribers run on the
        /// dispatcher thread.
        /// </summary>
        public DictionaryListener<string, UIAssetData> accountAssetListener = new DictionaryListener<string, UIAssetData>();
        public DictionaryListener<long, UIAssetData> strategyAssetListener = new DictionaryListener<long, UIAssetData>();

        public DictionaryListener<string, OrgPositionData> accountPositionListener = new DictionaryListener<string, OrgPositionData>();

        public DictionaryListener<string, OrgPositionDetailData> accountPositionDetailListener = new DictionaryListener<string, OrgPositionDetailData>();

        public DictionaryListener<long, OrgPositionData> strategyPositionListener = new DictionaryListener<long, OrgPositionData>();

        public DictionaryListener<string, OrgOrderData> accountOrderListener = new DictionaryListener<string, OrgOrderData>();

        public DictionaryListener<string, UITradeData> accountTradeListener = new DictionaryListener<string, UITradeData>();

        public DictionaryListener<string, UICommissionRatio> commissionlistener = new DictionaryListener<string, UICommissionRatio>();

        public DictionaryListener<string, UIMarginRatio> marginlistener = new DictionaryListener<string, UIMarginRatio>();

        public DictionaryListener<string, UIAlgoStatus> algoStatuslistener = new DictionaryListener<string, UIAlgoStatus>();

        public DictionaryListener<string, UIAlgoUnitStatus> algoUnitStatuslistener = new DictionaryListener<string, UIAlgoUnitStatus>();

        /// <summary>
        /// Constructed by the static initializer, which also runs the delegate field initialisers
        /// above.
        /// </summary>
        public static SystemEvent Current = new SystemEvent();

    }
}
