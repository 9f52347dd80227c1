/*
 * Runs timed, per-account position closes once a day and keeps the tasks in the risk config file
 * "rc_auto_close". The static Current instance owns the task list. Start arms the timers of
 * enabled tasks, and Add, EnabledStatus and Remove edit the list, save it, and arm or dispose a
 * task's timer. When a CloseTarget's one-shot timer fires, Execute picks the account's positions
 * by CloseType. CreateCloseOrder then works out the unfrozen volume scaled by CloseRate, and
 * CreateAlgo registers and starts an algo order for it. The task then re-arms itself for the next
 * day.
 */
using VellaTro.dll;
using VellaTro.tdcore;
using VellaTro.tdcore.algo;
using VellaTro.tdcore.algo.model;
using VellaTro.utility;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Timers;
using System.Windows;

namespace zaldenex.ui_risk.close_risk
{
    public class AutoCloseManger
    {
        /// <summary>
        /// Built when the type is first used, so the task list is read from the config file at that
        /// moment.
        /// </summary>
        public static AutoCloseManger Current = new AutoCloseManger();
        /// <summary>
        /// The numeric values are the ones Execute compares against the int CloseType: 0, 1 and 2.
        /// </summary>
        public enum AutoCloseType
        {
            CLOSE_ALL = 0,
            CLOSE_PRODUCT = 1,
            CLOSE_INSTRUMENT = 2
        }

        /// <summary>
        /// CloseType follows AutoCloseType. For CLOSE_PRODUCT, Target is a product id matched
        /// against each position's instrument. For CLOSE_INSTRUMENT, Target is matched against the
        /// position code. For CLOSE_ALL, Target is not read.
        /// </summary>
        public class CloseTarget
        {
            [JsonProperty] public string AccountID { get; set; }
            [JsonProperty] public int CloseType { get; set; }
            /// <summary>
            /// Read as "H:M:S" by Start, which needs three integer parts; any other form makes
            /// int.Parse throw or the index run past the array.
            /// </summary>
            [JsonProperty] public string CloseTime { get; set; }
            /// <summary>
            /// A fraction of the free volume to close, and the product is truncated toward zero: 7
            /// free lots at 0.5 gives 3.5, then 3.
            /// </summary>
            [JsonProperty] public double CloseRate { get; set; }
            [JsonProperty] public string Target { get; set; }
            private bool m_enabled;
            [JsonProperty]
            public bool Enabled
            {
                get => m_enabled;
                set => m_enabled = value;
            }
            [JsonProperty] public int OrderPriceType { get; set; }
            [JsonProperty] public double OrderPriceValue { get; set; }
            [JsonProperty] public int OrderMaxVol { get; set; }
            [JsonProperty] public int OrderTimeout { get; set; }
            [JsonProperty] public int RetryTimes { get; set; }

            /// <summary>
            /// Defaults for a new task; each value is copied unchanged into every algo order the
            /// task creates.
            /// </summary>
            public CloseTarget()
            {
                OrderPriceType = 2;
                OrderPriceValue = 0;
                OrderMaxVol = 10;
                OrderTimeout = 5000;
                RetryTimes = 3;
            }

            /// <summary>
            /// One-shot timer for the next close; each Start creates a new one.
            /// </summary>
            private System.Timers.Timer m_timer;
            /// <summary>
            /// The delay is the target's milliseconds into the day minus now's. For "14:55:00" the
            /// target is 53,700,000; at 15:00:00.000 now is 54,000,000, giving -300,000, and adding
            /// 86,400,000 yields 86,100,000 (23h55m). A result of exactly zero is also pushed a day
            /// ahead, which keeps the interval positive as System.Timers.Timer requires.
            /// </summary>
            public void Start()
            {
                string[] ss = CloseTime.Split(':');
                long milliseconds = (int.Parse(ss[0]) * 3600 + int.Parse(ss[1]) * 60 + int.Parse(ss[2])) * 1000;
                DateTime now = DateTime.Now;
                long now_milliseconds = (now.Hour * 3600 + now.Minute * 60 + now.Second) * 1000 + now.Millisecond;
                long opTime = milliseconds - now_milliseconds;
                if (opTime <= 0)
                {
                    opTime = opTime + 1000 * 60 * 60 * 24;
                }
                m_timer = new System.Timers.Timer(opTime);
                m_timer.Elapsed += OnTimer;
                // With AutoReset off the timer fires once; OnTimer calls Start again to schedule
                // the next day.
                m_timer.AutoReset = false;
                m_timer.Enabled = true;
            }
            /// <summary>
            /// Disposing keeps the timer from firing again. Calling Stop before any Start does
            /// nothing, and m_timer stays set afterward.
            /// </summary>
            public void Stop()
            {
                if (m_timer != null)
                    m_timer.Dispose();
            }
            private void OnTimer(Object source, ElapsedEventArgs e)
            {
                // Execution runs on the UI thread, since the timer fires on a pool thread. A
                // failed close is shown and the task still re-arms for the next day. A task
                // switched off or removed meanwhile neither closes nor re-arms.
                Helper.ExecInMain(() =>
                {
                    try
                    {
                        if (!Enabled) return;
                        Execute();
                    }
                    catch (Exception ex)
                    {
                        Helper.showErrorMsg(string.Format("账号【{0}】定时平仓失败: {1}", AccountID, ex.Message));
                    }
                    Start();
                });
            }

            /// <summary>
            /// Positions are matched by exact string equality. A CloseType outside 0 to 2 closes
            /// nothing.
            /// </summary>
            private void Execute()
            {
                var account = SystemData.Current.findAccountData(AccountID);
                if (this.CloseType == 0)
                {
                    foreach (var item in account.PositionList)
                    {
                        CreateCloseOrder(item);
                    }
                }
                else if (this.CloseType == 1)
                {
                    foreach (var item in account.PositionList)
                    {
                        if (item.Instrument.productID == Target)
                        {
                            CreateCloseOrder(item);
                        }
                    }
                }
                else if (this.CloseType == 2)
                {
                    foreach (var item in account.PositionList)
                    {
                        if (item.code == Target)
                        {
                            CreateCloseOrder(item);
                        }
                    }
                }
            }

            /// <summary>
            /// Only volume not already frozen is closed, and the order side is a buy when isLong is
            /// 0. When isSHHF is true for the exchange, historical and today volumes go out as
            /// separate orders with offset 1 and 2. For example, a historical volume of 10 with 4
            /// frozen at rate 0.5 gives (10 - 4) * 0.5 = 3. Otherwise the whole Vol is closed with
            /// offset 1.
            /// </summary>
            private void CreateCloseOrder(UIPositionData position)
            {
                if (AlvofenDll.isSHHF(position.exchId))
                {
                    if (position.getHisVol() > position.FrozenVol)
                    {
                        int closeNum = position.getHisVol() - position.FrozenVol;
                        closeNum = (int)(closeNum * CloseRate);
                        CreateAlgo(position.code, position.isLong == 0, 1, closeNum);
                    }
                    if (position.getTodayVol() > position.FrozenTodayVol)
                    {
                        int closeNum = position.getTodayVol() - position.FrozenTodayVol;
                        closeNum = (int)(closeNum * CloseRate);
                        CreateAlgo(position.code, position.isLong == 0, 2, closeNum);
                    }
                }
                else
                {
                    if (position.Vol > position.FrozenVol)
                    {
                        int closeNum = position.Vol - position.FrozenVol;
                        closeNum = (int)(closeNum * CloseRate);
                        CreateAlgo(position.code, position.isLong == 0, 1, closeNum);
                    }
                }
            }

            /// <summary>
            /// A volume truncated to zero sends nothing; for example, 1 free lot at rate 0.5
            /// becomes 0. The algo is registered with the account's AlgoManager before startBAlgo
            /// is called with its ID.
            /// </summary>
            private void CreateAlgo(string targetCode, bool isBuy, int offset, int vol)
            {
                if (vol == 0) return;
                FlexOrderAlgoData algoOption = new FlexOrderAlgoData();
                algoOption.AccId = AccountID;
                algoOption.Code = targetCode;
                algoOption.IsBuy = isBuy;
                algoOption.OffsetFlag = offset;
                algoOption.Vol = vol;
                algoOption.OrderPriceType = OrderPriceType;
                algoOption.OrderPriceValue = OrderPriceValue;
                algoOption.OrderMaxVol = OrderMaxVol;
                algoOption.OrderTimeout = OrderTimeout;
                algoOption.RetryTimes = RetryTimes;
                AlgoManager.Get(AccountID).CreateAlgo(algoOption);
                AlvofenDll.startBAlgo(algoOption.GetID());//开始算法
            }
        }

        /// <summary>
        /// Returns the same collection instance the manager edits, so a bound view sees inserts and
        /// removals.
        /// </summary>
        public ObservableCollection<CloseTarget> TaskList
        {
            get
            {
                return m_taskList;
            }
        }

        /// <summary>
        /// Field initializers run before the constructor body, so the config file exists when the
        /// constructor calls GetConfig and replaces the empty list.
        /// </summary>
        private RiskConfigFile _configFile = new RiskConfigFile("rc_auto_close");
        private ObservableCollection<CloseTarget> m_taskList = new ObservableCollection<CloseTarget>();

        public AutoCloseManger()
        {
            m_taskList = _configFile.GetConfig<CloseTarget>();
        }

        public void Start()
        {
            foreach (var item in m_taskList)
            {
                if (item.Enabled) item.Start();
            }
        }

        /// <summary>
        /// A task with the same account, type and target counts as a duplicate and is silently
        /// ignored, even if its CloseTime differs. New tasks go first in the list and are saved
        /// before their timer is armed.
        /// </summary>
        public void Add(CloseTarget target)
        {
            foreach (var item in m_taskList)
            {
                if (item.AccountID == target.AccountID && item.CloseType == target.CloseType && item.Target == target.Target)
                {
                    return;//已存在
                }
            }
            m_taskList.Insert(0,target);
            _configFile.SaveConfig(m_taskList);
            if (target.Enabled) target.Start();//开始定时
        }

        /// <summary>
        /// Switches a task on or off: its timer is armed or disposed and the switch is saved.
        /// </summary>
        public void EnabledStatus(CloseTarget target)
        {
            target.Enabled = !target.Enabled;
            if (target.Enabled) target.Start(); else target.Stop();
            _configFile.SaveConfig(m_taskList);
        }

        public void Remove(CloseTarget target)
        {
            // Clearing Enabled first means a timer callback already queued neither closes
            // positions nor re-arms.
            target.Enabled = false;
            target.Stop();
            m_taskList.Remove(target);
            _configFile.SaveConfig(m_taskList);
        }
    }
}
