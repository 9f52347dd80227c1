/*
 * Holds one master-to-follower position copy rule, runs it through AlvofenDll, and keeps the set
 * of rules both in memory and in SyncPositionConfigTable. SyncPositionConfigManager loads rules,
 * adds or updates them by master and follower ID, and arms each rule's timer through InitTimeTask.
 * Either the timer or a manual call reaches Execute, which packs the rule into a SyncAccountParam
 * and starts the copy. Progress comes back through the static OnSynCB, which finds the rule by its
 * ID pair in the manager's list and sets Status on the main thread. SyncPositionConfigConverter
 * stores a rule as a JSON string, and SyncExecStatusConverter turns Status into display text.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Windows;
using VellaTro.gdsyn.model;
using VellaTro.gdsyn;
using VellaTro.utility;
using VellaTro.tdcore;
using VellaTro.dll;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xceed.Wpf.Toolkit;
using System.Globalization;
using System.Windows.Data;

namespace VellaTro.module.gdsyn.model
{   
    /// <summary>
    /// Serialization always goes through SyncPositionConfigConverter, so only the fields it writes
    /// survive a save; the account objects, Status, LastExecTime and the timer are rebuilt at run
    /// time.
    /// </summary>
    [JsonConverter(typeof(SyncPositionConfigConverter))]
    public class SyncPositionConfig : VerifyViewModelBase
    {
        /// <summary>
        /// These values track one run: Execute sets RUNNING, OnSynCB maps the callback's status
        /// codes onto all four, and Stop returns a running rule to READY.
        /// </summary>
        public enum ExecStatus
        {
            EXEC_READY = 0,
            EXEC_RUNNING,
            EXEC_FAIL,     
            EXEC_SUCCESS,
        }
        /// <summary>
        /// One delegate instance is kept in a static field and passed to every synAccountPosition
        /// call, so it stays reachable for the life of the process and every callback lands in the
        /// static OnSynCB.
        /// </summary>
        private static AlvofenDll.SynAccountPositionCallBack _synCB = OnSynCB;

        private bool _isEnabled;
        private bool _isChecked;
        private ExecStatus _status;
        private int _lastExecTime;

        /// <summary>
        /// CheckAndInit fills these from SystemData; they stay null until then, and the nick
        /// properties below read through them.
        /// </summary>
        public FutTradeAccount MasterAccount;
        public FutTradeAccount SyncAccount;
        /// <summary>
        /// A one-shot timer that InitTimeTask creates and ResetTimer sets back to null once
        /// periodic sync is off.
        /// </summary>
        private System.Timers.Timer _timer;

        /// <summary>
        /// The key joins both IDs, e.g. master "A1" and follower "B2" give "A1-B2".
        /// </summary>
        public string Id { get { return MasterAccountID + "-" + SyncAccountID; } }
        public string MasterAccountID { get; set; }
        public string SyncAccountID { get; set; }
        public bool IsReverse { get; set; }

        public int SyncPeriod { get; set; }
        public bool SyncPeriodEnabled { get; set; }
        public double SyncRate { get; set; }
        public int ExecPriceType { get; set; }
        public int ExecPriceAddTick { get; set; }
        public string ProdWhiteList { get; set; }
        public string SymWhiteList { get; set; }

        /// <summary>
        /// Holds the retry and order-tracking settings; the six read-only properties below forward
        /// to it, so it must be set before Execute or those getters run.
        /// </summary>
        public GDGuardModel TraceConfig { get; set; }

        public bool IsEnabled { get { return _isEnabled; } set { Set(ref _isEnabled, value); } } 
        /// <summary>
        /// The row check box of SynAccountTable; not stored.
        /// </summary>
        public bool IsChecked { get { return _isChecked; } set { Set(ref _isChecked, value); } }
        public string MasterAccountNick { get { return MasterAccount.AccountNick; } }
        public string SyncAccountNick { get { return SyncAccount.AccountNick; } }

        public int CancelByTimeout { get { return TraceConfig.CancelByTimeout; } }
        public int CancelByPriceTick { get { return TraceConfig.CancelByPriceTick; } }
        public int TraceRetryTimes { get { return TraceConfig.RetryTimes; } }
        public int TraceOrderTimeout { get { return TraceConfig.OrderTimeout; } }
        public GDGuardModel.FollowPriceType TracePriceType { get { return TraceConfig.OrderPriceType;} }
        public int TraceAddPriceTick { get { return TraceConfig.AddPriceTick; } }
        
        public ExecStatus Status { get { return _status; } set { Set(ref _status, value); } }

        public int LastExecTime { get { return _lastExecTime; } set { Set(ref _lastExecTime, value); } }

        /// <summary>
        /// Returns false, leaving the account fields untouched, when the follower ID fails
        /// LGDClient's IsAuthAccount check. Otherwise it looks up both accounts and returns true
        /// only if both were found. Load keeps only the rules that pass.
        /// </summary>
        public bool CheckAndInit()
        {
            if(!LGDClient.Current.IsAuthAccount(SyncAccountID))
            {

                return false;
            }
            MasterAccount = SystemData.Current.findAccountData(MasterAccountID);
            SyncAccount = SystemData.Current.findAccountData(SyncAccountID);
            if (MasterAccount == null || SyncAccount == null) return false;
            return true;
        }
       
        /// <summary>
        /// Copies every stored setting but not IsEnabled, Status or the account objects.
        /// TraceConfig is copied into the existing object, so it must not be null on this instance.
        /// </summary>
        public void CopyFrom(SyncPositionConfig src)
        {
            MasterAccountID = src.MasterAccountID;
            SyncAccountID = src.SyncAccountID;
            IsReverse = src.IsReverse;
            SyncPeriod = src.SyncPeriod;
            SyncPeriodEnabled = src.SyncPeriodEnabled;
            SyncRate = src.SyncRate;
            ExecPriceType = src.ExecPriceType;
            ExecPriceAddTick = src.ExecPriceAddTick;
            ProdWhiteList = src.ProdWhiteList;
            SymWhiteList = src.SymWhiteList;
            TraceConfig.CopyFrom(src.TraceConfig);
        }

        /// <summary>
        /// Returns false without calling out when a run is already in progress. Otherwise it
        /// returns whether synAccountPosition accepted the request; the final outcome arrives later
        /// through OnSynCB.
        /// </summary>
        public bool Execute()
        {
            if (Status==ExecStatus.EXEC_RUNNING) return false;
            AlvofenDll.SyncAccountParam param = new AlvofenDll.SyncAccountParam();
            param.targetAccId = SyncAccountID;
            param.masterAccId = MasterAccountID;
            param.isReversed = IsReverse ? 1 : 0;
            param.rate = SyncRate;
            param.execPriceType = ExecPriceType;
            param.execPriceAddTick = ExecPriceAddTick;
            // Zero is passed as the maximum order volume on every run.
            param.orderMaxVol = 0;

            param.cancelByTimeout = CancelByTimeout;
            param.cancelByPriceTick = CancelByPriceTick;
            param.traceRetryTimes = TraceRetryTimes;
            param.traceOrderTimeout = TraceOrderTimeout;

            // Maps the follow price type to the numeric code in the call: DUI_PRICE gives 1,
            // ANY_PRICE 2 and LAST_PRICE 3. Any other value leaves tracePriceType at its default.
            if (TracePriceType == GDGuardModel.FollowPriceType.ANY_PRICE)
            {
                param.tracePriceType = 2;
            }
            else if (TracePriceType == GDGuardModel.FollowPriceType.DUI_PRICE)
            {
                param.tracePriceType = 1;
            }
            else if (TracePriceType == GDGuardModel.FollowPriceType.LAST_PRICE)
            {
                param.tracePriceType = 3;
            }
            param.traceAddPriceTick = TraceAddPriceTick;

            // Status and LastExecTime are bound properties, so they are changed on the main thread
            // through Helper.ExecInMain rather than on the caller's thread, which may be the
            // timer's.
            Helper.ExecInMain(()=> 
            {
                Status = ExecStatus.EXEC_RUNNING;
                LastExecTime = Helper.getCurrentSec();
            });
            if (AlvofenDll.synAccountPosition(ref param,ProdWhiteList,SymWhiteList,_synCB))
                return true;
            // A refused request marks the rule as failed, after RUNNING was already queued above.
            Helper.ExecInMain(() => { Status = ExecStatus.EXEC_FAIL; });
            return false;
        }

        /// <summary>
        /// Serves every rule, so it first copies the two IDs out, because a ref parameter cannot be
        /// used inside the lambda. It then searches ConfigList for the rule with the same master
        /// and follower. Status 0 maps to READY, 1 to RUNNING, 2 to SUCCESS, and 3 or 4 to FAIL; an
        /// unknown pair or any other code changes nothing.
        /// </summary>
        static void OnSynCB(ref AlvofenDll.SyncAccountParam param, int status)
        {
            String masterId = param.masterAccId;
            String targetId = param.targetAccId;
            Helper.ExecInMain(() =>
            {
                SyncPositionConfig config = null;
                foreach (var c in SyncPositionConfigManager.Current.ConfigList)
                {
                    if (c.MasterAccountID.Equals(masterId) && c.SyncAccountID.Equals(targetId))
                    {
                        config = c;
                        break;
                    }
                }
                if (config == null)
                    return;
                if (status == 0)
                    config.Status = ExecStatus.EXEC_READY;
                else if (status == 1)
                    config.Status = ExecStatus.EXEC_RUNNING;
                else if (status == 2)
                    config.Status = ExecStatus.EXEC_SUCCESS;
                else if (status == 3)
                    config.Status = ExecStatus.EXEC_FAIL;
                else if (status == 4)
                    config.Status = ExecStatus.EXEC_FAIL;
            });

        }

        /// <summary>
        /// Saves IsEnabled as false only when it changes. If a run is in progress, it asks the
        /// library to stop the follower's sync and sets READY at once instead of waiting for a
        /// callback. The timer stays armed, but OnTimeEvent skips disabled rules.
        /// </summary>
        public void Stop()
        {
            if (IsEnabled)
            {
                IsEnabled = false;
                SyncPositionConfigTable.Insert(this);
            }

            if (Status == ExecStatus.EXEC_RUNNING)
            {
                AlvofenDll.stopSynAccountPosition(SyncAccountID);
                Status = ExecStatus.EXEC_READY;
            }
        }
        /// <summary>
        /// Only flips IsEnabled and saves it; the next timer tick or a manual Execute does the
        /// work.
        /// </summary>
        public void Start()
        {
            if (!IsEnabled)
            {
                IsEnabled = true;
                SyncPositionConfigTable.Insert(this);
            }
        }

        /// <summary>
        /// Creates the timer once, when periodic sync is on with a positive period, then arms it or
        /// tears it down through ResetTimer. Because AutoReset is off, the handler re-arms only
        /// after OnTimeEvent returns, so the next period counts from that point. Update calls this
        /// after each change, so a new period applies at the next arm.
        /// </summary>
        public void InitTimeTask()
        {
            if (SyncPeriodEnabled && SyncPeriod > 0)
            {
                if (_timer == null)
                {
                    _timer = new System.Timers.Timer();
                    _timer.AutoReset = false;
                    _timer.Elapsed += (sender, e) =>
                    {
                        OnTimeEvent();
                        ResetTimer();
                    };
                };
            }
            ResetTimer();
        }
        /// <summary>
        /// Runs on a timer thread. It starts a run only when the rule is enabled, both accounts are
        /// loaded with LoginStatus 2, and the follower has no running orders; Execute itself also
        /// skips a rule that is still RUNNING.
        /// </summary>
        private void OnTimeEvent()
        {
            if (IsEnabled //任务开启
                 && SyncAccount != null && MasterAccount != null
                 && SyncAccount.LoginStatus == 2
                 && MasterAccount.LoginStatus == 2
                 && SyncAccount.RunningOrderList.Count == 0)
            {
                Execute();
            }
        }
        /// <summary>
        /// SyncPeriod is in seconds, so 30 gives an Interval of 30000 ms. When periodic sync is
        /// off, the timer is stopped and dropped, so a later InitTimeTask builds a new one.
        /// </summary>
        private void ResetTimer()
        {
            if (_timer == null) return;
            if (SyncPeriodEnabled && SyncPeriod > 0)
            {
                _timer.Interval = SyncPeriod * 1000;
                _timer.Start();
            }
            else
            {
                _timer.Stop();
                _timer = null;
            }
        }
    }
      
    /// <summary>
    /// Writes a rule as one JSON string value that holds an object, and ReadJson expects that same
    /// string form, so the two methods must change together.
    /// </summary>
    public class SyncPositionConfigConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, Object value, JsonSerializer serializer)
        {
            JObject j = new JObject();
            var model = value as SyncPositionConfig;
            j.Add("MasterAccountID", model.MasterAccountID);
            j.Add("SyncAccountID", model.SyncAccountID);
            j.Add("IsReverse", model.IsReverse);
            j.Add("IsEnabled", model.IsEnabled);
            j.Add("SyncPeriod", model.SyncPeriod);
            j.Add("SyncPeriodEnabled", model.SyncPeriodEnabled);
            j.Add("SyncRate", model.SyncRate);
            j.Add("ExecPriceType", model.ExecPriceType);
            j.Add("ExecPriceAddTick", model.ExecPriceAddTick);
            // Empty whitelists are left out, and ReadJson then leaves those properties null.
            if (!String.IsNullOrEmpty(model.ProdWhiteList)) j.Add("ProdWhiteList", model.ProdWhiteList);
            if (!String.IsNullOrEmpty(model.SymWhiteList)) j.Add("SymWhiteList", model.SymWhiteList);
            // TraceConfig is nested as its own JSON text rather than as an object, and it is read
            // back with JsonTools.JsonToObject.
            j.Add("TraceConfig", JsonTools.Obj2Json(model.TraceConfig, false));
            writer.WriteValue(j.ToString());
        }
        public override object ReadJson(JsonReader reader, Type objectType, Object existingValue, JsonSerializer serializer)
        {
            // reader.Value must be the string that WriteJson wrote. The result is a new rule with
            // no account objects, which CheckAndInit fills later.
            JObject j = JObject.Parse(reader.Value as string);
            SyncPositionConfig model = new SyncPositionConfig();
            model.MasterAccountID = j.Value<string>("MasterAccountID");
            model.SyncAccountID = j.Value<string>("SyncAccountID");
            model.IsReverse = j.Value<bool>("IsReverse");
            // A missing IsEnabled reads as false, so a rule saved without it starts disabled.
            model.IsEnabled = j.ContainsKey("IsEnabled") ? j.Value<bool>("IsEnabled") : false;
            model.SyncPeriod = j.Value<int>("SyncPeriod");
            model.SyncPeriodEnabled = j.Value<bool>("SyncPeriodEnabled");
            model.SyncRate = j.Value<double>("SyncRate");
            model.ExecPriceType = j.Value<int>("ExecPriceType");
            model.ExecPriceAddTick = j.Value<int>("ExecPriceAddTick");
            if (j.ContainsKey("ProdWhiteList")) model.ProdWhiteList = j.Value<String>("ProdWhiteList");
            if (j.ContainsKey("SymWhiteList")) model.SymWhiteList = j.Value<String>("SymWhiteList");
            model.TraceConfig = JsonTools.JsonToObject<GDGuardModel>(j.Value<string>("TraceConfig"));
            return model;
        }
        public override bool CanConvert(Type objectType)
        {
            return typeof(SyncPositionConfig) == objectType;
        }
    }


    /// <summary>
    /// A one-way binding converter from ExecStatus to the status text shown in the list. Values
    /// outside the enum show the default text, and ConvertBack always throws.
    /// </summary>
    public class SyncExecStatusConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch((SyncPositionConfig.ExecStatus)value)
            {
                case SyncPositionConfig.ExecStatus.EXEC_READY :
                    return "就绪";
                case SyncPositionConfig.ExecStatus.EXEC_RUNNING:
                    return "同步中...";
                case SyncPositionConfig.ExecStatus.EXEC_FAIL:
                    return "同步失败";
                case SyncPositionConfig.ExecStatus.EXEC_SUCCESS:
                    return "同步完成";
                default:
                    return "未知";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
   
    /// <summary>
    /// Holds the rules for the whole process through the static Current. m_configList and
    /// m_configUIList are kept in step on every add and remove, and the observable one is what the
    /// UI and OnSynCB read.
    /// </summary>
    public class SyncPositionConfigManager
    {
        public static SyncPositionConfigManager Current = new SyncPositionConfigManager();

        public List<SyncPositionConfig> m_configList = new List<SyncPositionConfig>();
        public System.Collections.ObjectModel.ObservableCollection<SyncPositionConfig> m_configUIList = 
                        new System.Collections.ObjectModel.ObservableCollection<SyncPositionConfig>();

        public System.Collections.ObjectModel.ObservableCollection<SyncPositionConfig> ConfigList
        {
            get { return m_configUIList; }
        }

        /// <summary>
        /// Adds each stored rule to both lists only if CheckAndInit succeeds, so rules whose
        /// accounts can't be resolved are skipped. No timers are armed here.
        /// </summary>
        public void Load()
        {
            SyncPositionConfigTable.Query((config) =>
            {
                if (config.CheckAndInit())
                {
                    m_configList.Add(config);
                    m_configUIList.Add(config);
                }
            });
        }
        /// <summary>
        /// A rule with the same master and follower is updated in place, switched on or off as
        /// spModel.IsEnabled says (its Start/Stop), saved and re-timed, with no loop check. A new
        /// pair is refused with false when IsLoopBind hits; otherwise it is added to both lists,
        /// saved, and its timer is armed.
        /// </summary>
        public bool Update(SyncPositionConfig spModel)
        {
            foreach (var i in m_configList)
            {
                if (i.MasterAccountID.Equals(spModel.MasterAccountID)
                    && i.SyncAccountID.Equals(spModel.SyncAccountID))
                {
                    i.CopyFrom(spModel);
                    if (spModel.IsEnabled)
                        i.Start();
                    else
                        i.Stop();
                    SyncPositionConfigTable.Insert(i);
                    i.InitTimeTask();
                    return true;
                }
            }

            if (IsLoopBind(spModel.MasterAccountID, spModel.SyncAccountID))
            {
                return false;
            }
            m_configList.Add(spModel);
            m_configUIList.Add(spModel);
            SyncPositionConfigTable.Insert(spModel);
            spModel.InitTimeTask();
            return true;
        }

        /// <summary>
        /// Matches by master and follower ID, stops the match's periodic timer, removes it from
        /// both lists and deletes it from the table. Returning right after Remove matters, because
        /// continuing the foreach over a changed list would throw.
        /// </summary>
        public void Remove(SyncPositionConfig spModel)
        {
            foreach (var i in m_configList)
            {
                if (i.MasterAccountID.Equals(spModel.MasterAccountID)
                    && i.SyncAccountID.Equals(spModel.SyncAccountID))
                {
                    // With periodic sync off, InitTimeTask stops and drops the timer.
                    i.SyncPeriodEnabled = false;
                    i.InitTimeTask();
                    m_configList.Remove(i);
                    m_configUIList.Remove(i);
                    SyncPositionConfigTable.Delete(i);
                    return;
                }
            }
        }
      
        /// <summary>
        /// Returns true when syncID is already the follower or the master of any rule. With A→B
        /// stored, B→C, C→B and C→A are all refused, while A→C is allowed.
        /// </summary>
        public bool IsLoopBind(String masterID,String syncID)
        {
            foreach(var config in m_configList)
            {
                if (syncID.Equals(config.SyncAccountID) || syncID.Equals(config.MasterAccountID))
                    return true;
            }
            return false;
        }
      
    }
}
