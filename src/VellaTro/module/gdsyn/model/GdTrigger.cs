/*
 * Watches a master trading account's assets and, once its loss crosses a rate or absolute
 * threshold, sends a cash alert and then drives a native position sync from the master to a target
 * account. GdTrigger moves through ExecStep 1 to 3 and persists itself with LocalGdTriggerTable
 * each time it advances past watching, so Start can resume a saved trigger. Native sync results
 * arrive on the static OnSynCB, which finds the trigger in GDTriggerManager by the key
 * "masterAccId-targetAccId", so only triggers whose Id has that form are reached. Failed syncs and
 * position mismatches retry through one single-shot 20-second timer.
 */
using System;
using System.Collections.Generic;
using System.Timers;

using Newtonsoft.Json;
using VellaTro.utility;
using VellaTro.dll;
using static VellaTro.dll.AlvofenDll;
using VellaTro.gdsyn;
using VellaTro.tdcore;
using VellaTro.gdsyn.model;

namespace VellaTro.module.gdsyn.model
{
    [JsonObject(MemberSerialization.OptIn)]
    public class GdTrigger
    {
        LocalGdConfig _gdConfig = null;
        System.Timers.Timer _timer = null;

        [JsonProperty]
        public String Id { set; get; }

        [JsonProperty]
        public bool IsEnabled { set; get; }

        [JsonProperty]
        public double LossThresholdRate { set; get; }

        [JsonProperty]
        public double LossThresholdValue { set; get; }

        [JsonProperty]
        public bool IsOnlyReport { set; get; }

        [JsonProperty]
        public int ExecStep { set; get; }

        /// <summary>
        /// True when the trigger is switched off or has finished syncing. A trigger waiting at step
        /// 1 or 2 is not passing.
        /// </summary>
        public bool IsPassing
        {
            get
            {
                return IsEnabled == false || ExecStep == 3;
            }
        }

        public void Start(LocalGdConfig gdConfig)
        {
            _gdConfig = gdConfig;
            // ExecStep values: 0 idle, 1 watching assets, 2 matched and syncing, 3 done. Start
            // resumes at the saved step, so a persisted step-2 trigger that is not report-only
            // syncs again right away.
            if (ExecStep == 0 || ExecStep == 1)
            {
                ExecStep = 1;
                // Removing the handler before adding it means a repeated Start does not subscribe
                // twice.
                _gdConfig.MasterTradeAccount.AssetUpdateNotify -= OnAssetUpdate;
                _gdConfig.MasterTradeAccount.AssetUpdateNotify += OnAssetUpdate;
            }
            else if (ExecStep == 2 && IsOnlyReport == false)
            {
                SyncStep();
            }
        }

        public void Stop()
        {
            // Only a watching trigger is reset to idle. Steps 2 and 3 are kept, so a later Start
            // resumes them. Clearing _gdConfig makes any pending SyncStep or OnSynCompleted return
            // without acting.
            if (_gdConfig != null && ExecStep == 1)
            {
                ExecStep = 0;
                _gdConfig.MasterTradeAccount.AssetUpdateNotify -= OnAssetUpdate;
            }
            
            if (_timer != null)
            {
                _timer.Stop();
            }
            _gdConfig = null;
        }

        void OnMatch(FutTradeAccount tradeAccount)
        {
            // This guard stops a second asset update from alerting and syncing again once the
            // trigger has matched. Step 2 is persisted before the alert and the sync, so after a
            // restart the trigger resumes syncing rather than watching.
            if (ExecStep == 2) return;

            if (_gdConfig != null)
            {
                _gdConfig.MasterTradeAccount.AssetUpdateNotify -= OnAssetUpdate;
            }

            ExecStep = 2;
            LocalGdTriggerTable.Insert(this);
            ExtensionService.Current.SendAccountCashAlert(tradeAccount.AccountId, tradeAccount.AccountNick,
                tradeAccount.AssetData.Balance, LossThresholdValue, LossThresholdRate);

            if (IsOnlyReport == false)
            {
                SyncStep();
            }
        }

        void OnSynCompleted()
        {
            if (_gdConfig == null)
                return;
            var param = new SyncAccountParam()
            {
                targetAccId = _gdConfig.TradeAccountID,
                masterAccId = _gdConfig.MasterAccountID,
                isReversed = _gdConfig.IsReversed ? 1 : 0,
                rate = _gdConfig.VolRate
            };

            // Any positive comparison result schedules another sync in 20 seconds. Zero or below
            // marks the trigger done at step 3 and persists it.
            if (AlvofenDll.cmpAccountPosition(ref param, _gdConfig.WhiteList.ToProductClassString(), _gdConfig.WhiteList.ToProductString()) > 0)
            {
                StartTimeTask();
                return;
            }

            ExecStep = 3;
            LocalGdTriggerTable.Insert(this);
        }

        void OnAssetUpdate(FutTradeAccount tradeAccount)
        {
            if (IsEnabled == false) return;
            // Rate check example: with PreBalance 100000, Balance 80000 and no deposits or
            // withdrawals, the rate is 1 - 80000/100000 = 0.2, which matches a LossThresholdRate
            // of 0.15. A threshold at or below 1e-7 turns this check off.
            if (LossThresholdRate > 1e-7)
            {
                var loss = (tradeAccount.AssetData.Balance - tradeAccount.AssetData.Deposit + tradeAccount.AssetData.Withdraw);
                var rate = 1 - loss / tradeAccount.AssetData.PreBalance;
                if (rate >= LossThresholdRate)
                {
                    OnMatch(tradeAccount);
                    return;
                }
            }

            // The value check runs only when the rate check did not match. It fires when the
            // balance falls to or below LossThresholdValue.
            if (LossThresholdValue > 1e-7 && tradeAccount.AssetData.Balance <= LossThresholdValue)
            {
                OnMatch(tradeAccount);
            } 
        }

        void SyncStep()
        {
            if (_gdConfig == null)
                return;
            var param = new SyncAccountParam()
            {
                targetAccId = _gdConfig.TradeAccountID,
                masterAccId = _gdConfig.MasterAccountID,
                isReversed = _gdConfig.IsReversed ? 1 : 0,
                rate = _gdConfig.VolRate,
                execPriceType = 2,
                execPriceAddTick = 0,
                orderMaxVol = 0,
                cancelByTimeout = 5000,
                cancelByPriceTick = 0,
                traceRetryTimes = 0,
                traceOrderTimeout = 0,
                tracePriceType = 2,
                traceAddPriceTick = 0
            };

            // A false return from the native call schedules a retry. Otherwise the outcome arrives
            // later through OnSynCB.
            if (!AlvofenDll.synAccountPosition(ref param, _gdConfig.WhiteList.ToProductClassString(),
                     _gdConfig.WhiteList.ToProductString(), _onSynCB))
            {
                StartTimeTask();
            }
        }

        public void StartTimeTask()
        {
            // The timer is created once and reused. With AutoReset false, each Start fires only
            // once. Elapsed runs on a thread-pool thread, so SyncStep is passed to the main
            // thread.
            if (_timer == null)
            {
                _timer = new Timer();
                _timer.AutoReset = false;
                _timer.Elapsed += (object sender, ElapsedEventArgs e) =>
                {
                    Helper.ExecInMain(() => SyncStep());
                };
            }
            _timer.Interval = 20000;
            _timer.Start();
        }

        static void OnSynCB(ref SyncAccountParam param, int status)
        {
            var masterID = param.masterAccId;
            var accountID = param.targetAccId;
            var id = masterID + "-" + accountID;

            // Status 2 leads to a position comparison and status 3 to a retry in 20 seconds; any
            // other status is ignored. The ids are copied to locals first because a ref parameter
            // cannot be used inside the lambda.
            Helper.ExecInMain(() =>
            {
                if (status == 2)
                {
                    var gd = GDTriggerManager.Current.Find(id);
                    if (gd != null)
                    {
                        gd.OnSynCompleted();
                    }
                }
                else if (status == 3)
                {
                    var gd = GDTriggerManager.Current.Find(id);
                    if (gd != null)
                    {
                        gd.StartTimeTask();
                    }
                }
            });
        }

        /// <summary>
        /// Held in a field so the delegate passed to synAccountPosition stays referenced for as
        /// long as the trigger lives.
        /// </summary>
        SynAccountPositionCallBack _onSynCB = new SynAccountPositionCallBack(OnSynCB);
    }

    /// <summary>
    /// In-memory index of triggers by Id, kept in step with LocalGdTriggerTable.
    /// </summary>
    public class GDTriggerManager
    {
        public static GDTriggerManager Current = new GDTriggerManager();

        Dictionary<string, GdTrigger>  m_configDict = new Dictionary<string, GdTrigger>();
        public void Load()
        {
            // Entries are added or overwritten but never cleared, so loading again merges with
            // what is already held. A repeated Id keeps the last row.
            LocalGdTriggerTable.Query((cfg) =>
            {
                m_configDict[cfg.Id] = cfg;
            });
        }

        public void Update(GdTrigger cfg, bool isNew)
        {
            if (isNew)
            {
                m_configDict[cfg.Id] = cfg;
                LocalGdTriggerTable.Insert(cfg);
            }
            else
            {
                LocalGdTriggerTable.Insert(cfg);
            }
        }

        public void Remove(string key)
        {
            m_configDict.Remove(key);
            LocalGdTriggerTable.Delete(key);
        }

        /// <summary>
        /// Returns null for an unknown key, which lets OnSynCB drop results for triggers that have
        /// been removed.
        /// </summary>
        public GdTrigger Find(string key)
        {
            GdTrigger cfg;
            if (!m_configDict.TryGetValue(key , out cfg))
            {
                return null;
            }
            return cfg;
        }
    }
}
