/*
 * Drives the risk-rule config classes, the scheduled-close manager, the market-data server config
 * and ReportBuilder through add, reload, start, switch and remove. A fresh instance built after
 * each change reads back what was saved; the risk-log lines that the static callback collects show
 * what reached the engine. Scheduled-close timers are read from a private field by reflection. The
 * report tests either write cached settlement files for ReportBuilder to read or remove today's
 * file so it must be fetched from the engine and cached.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using VellaTro.dll;
using VellaTro.tdcore;
using VellaTro.tdcore.algo;
using VellaTro.tdcore.algo.model;
using VellaTro.tdcore.report;
using VellaTro.utility;
using Xunit;
using zaldenex.core;
using zaldenex.ui_risk.close_risk;
using zaldenex.ui_risk.lose_risk;
using zaldenex.ui_risk.open_risk;

namespace zaldenex.Tests
{
    /// <summary>
    /// Risk rules, the scheduled close, the market-data server settings and the trading report's
    /// settlement cache, on the stand-in engine. The config classes are
    /// made anew for each step (their constructors read the files the program keeps in the app
    /// folder), and every file a test changes is put back in Dispose.
    /// The engine's risk-log callback is registered here with a recording delegate: the program's
    /// RiskLogRecords.WriteRiskLog posts to the UI thread (WPF).
    /// </summary>
    [Collection("engine")]
    public class RiskTests : IDisposable
    {
        /// <summary>
        /// One line per engine log call, as "type|account|message". It is locked on every write and
        /// read, and is never cleared, so tests tell their lines apart by account id.
        /// </summary>
        private static readonly List<string> s_riskLog = new List<string>();
        /// <summary>
        /// Held in a static field so the delegate given to the engine stays alive for the whole
        /// run.
        /// </summary>
        private static readonly AlvofenDll.RiskLogCallBack s_riskLogCallBack = (time, type, accId, msg) =>
        {
            lock (s_riskLog) s_riskLog.Add(type + "|" + accId + "|" + msg);
        };

        /// <summary>
        /// Path to its content before the test. A null value means the file did not exist, so
        /// Dispose deletes it instead of writing it back.
        /// </summary>
        private readonly Dictionary<string, string> _savedFiles = new Dictionary<string, string>();
        private readonly string _riskDir = AppDomain.CurrentDomain.BaseDirectory + "risk";
        /// <summary>
        /// Checked before the first GetRiskConfigPath call below, which makes the folder.
        /// </summary>
        private readonly bool _riskDirExisted;

        public RiskTests()
        {
            StrategyEngine.Init();
            AlvofenDll.regRiskLogCallBack(s_riskLogCallBack);
            _riskDirExisted = Directory.Exists(_riskDir);
            foreach (var name in new[] { "rc_abs_lose", "rc_day_lose", "rc_sum_lose", "rc_open_limit", "rc_auto_close" })
            {
                // Each rule type's file and the market-data file are kept before any test changes
                // them.
                Keep(ConfigFile.GetRiskConfigPath(name));
            }
            Keep(ConfigFile.GetMDSFilePath());
        }

        private void Keep(string path)
        {
            _savedFiles[path] = File.Exists(path) ? File.ReadAllText(path) : null;
        }

        public void Dispose()
        {
            foreach (var file in _savedFiles)
            {
                // Restored in the order they were kept, whether or not the test changed them.
                if (file.Value == null) File.Delete(file.Key);
                else File.WriteAllText(file.Key, file.Value);
            }
            // ConfigFile.GetRiskConfigPath creates the folder
            if (!_riskDirExisted && !Directory.EnumerateFileSystemEntries(_riskDir).Any()) Directory.Delete(_riskDir);
        }

        /// <summary>The engine's log lines of one rule type and account; the values the rule came with
        /// (after "：") only when asked for.</summary>
        private static string[] RiskLog(int type, string accId, bool withValues = false)
        {
            lock (s_riskLog)
            {
                // Only the message part is returned. Without withValues it is cut at the first
                // full-width colon, so "绝对亏损风控已设置：亏损线 …" becomes "绝对亏损风控已设置".
                return s_riskLog.Where(l => l.StartsWith(type + "|" + accId + "|")).Select(l => l.Split('|')[2])
                    .Select(m => withValues ? m : m.Split('：')[0]).ToArray();
            }
        }

        // ---------------------------------------------------------------- risk rules

        [Fact]
        public void LossRulesAreSentSavedAndResentAtStart()
        {
            // 绝对亏损: each value reaches the engine in its own place, from each of the three calls
            const string abs = "risktest.abs";
            // Each numeric field has a distinct value, so the logged values text shows each one
            // landed in its own place.
            var rule = new RCAbsLoseConfig.LoseRiskConfig
            {
                AccountID = abs, LoseValue = 900000, ProfitValue = 1200000, Enabled = true,
                PriceType = 2, PriceValue = 3, RetryTimes = 4, OrderTimeout = 1500
            };
            // AddRecords saves the rule and sends it: the first "已设置" line.
            Assert.True(new RCAbsLoseConfig().AddRecords(rule));
            var reloaded = new RCAbsLoseConfig();
            // The reloaded record serializes exactly like the one added, so every field was saved.
            Assert.Equal(JsonTools.Obj2Json(rule), JsonTools.Obj2Json(reloaded.Records.Single(r => r.AccountID == abs)));
            reloaded.Start();
            // EnabledStatus switches the enabled rule off and sends that as "已停用", still with its
            // values.
            reloaded.EnabledStatus(reloaded.Records.Single(r => r.AccountID == abs));
            const string values = "：亏损线 900000，盈利线 1200000，价格类型 2，加减 3 个价位，报单超时 1500 毫秒，重试 4 次";
            // Type 0 is the absolute-loss rule. The three lines come from AddRecords, Start and
            // EnabledStatus, in that order.
            Assert.Equal(new[] { "绝对亏损风控已设置" + values, "绝对亏损风控已设置" + values, "绝对亏损风控已停用" + values },
                RiskLog(0, abs, true));

            // 日亏损
            const string day = "risktest.day";
            Assert.True(new RCDayLoseConfig().AddRecords(new RCDayLoseConfig.LoseRiskConfig { AccountID = day, LoseValue = 12.5, Enabled = true }));
            var dayRules = new RCDayLoseConfig();
            Assert.Equal(12.5, dayRules.Records.Single(r => r.AccountID == day).LoseValue);
            Assert.True(dayRules.HasRecord(day));
            dayRules.Start();
            // Type 1: one line from AddRecords and one from Start.
            Assert.Equal(new[] { "日亏损风控已设置", "日亏损风控已设置" }, RiskLog(1, day));

            // 累计亏损
            const string sum = "risktest.sum";
            Assert.True(new RCSumLoseConfig().AddRecords(new RCSumLoseConfig.LoseRiskConfig { AccountID = sum, InitValue = 500000, LoseValue = 20, Enabled = true }));
            var saved = new RCSumLoseConfig().Records.Single(r => r.AccountID == sum);
            Assert.Equal((500000.0, 20.0), (saved.InitValue, saved.LoseValue));
            new RCSumLoseConfig().Start();
            // Type 2: the saved init value and loss percentage read back, then one line each from
            // AddRecords and Start.
            Assert.Equal(new[] { "累计亏损风控已设置", "累计亏损风控已设置" }, RiskLog(2, sum));
        }

        [Fact]
        public void OpenLimitRuleIsSentAsHHmmSavedAndResentAtStart()
        {
            const string acc = "risktest.open";
            Assert.True(new RCOpenLimitConfig().AddRecords(new RCOpenLimitConfig.ConditionConfig { AccountID = acc, StartTime = "14:45", EndTime = "15:00", Enabled = true }));

            var reloaded = new RCOpenLimitConfig();
            var saved = reloaded.Records.Single(r => r.AccountID == acc);
            // "14:45" and "15:00" are stored as the HHmm numbers 1445 and 1500.
            Assert.Equal(1445, saved.StartTimeValue);
            Assert.Equal(1500, saved.EndTimeValue);
            Assert.True(reloaded.HasRecord(acc, "14:45", "15:00"));
            // HasRecord compares both times, so a different end time is a different rule.
            Assert.False(reloaded.HasRecord(acc, "14:45", "14:59"));
            reloaded.Start();
            // Type 3: one line from AddRecords and one from Start.
            Assert.Equal(new[] { "开仓时段限制风控已设置", "开仓时段限制风控已设置" }, RiskLog(3, acc));
        }

        [Fact]
        public void SwitchedOffRuleIsSentAsStoppedKeptOffAndNotResentThenDeleted()
        {
            const string acc = "risktest.switch";
            var config = new RCDayLoseConfig();
            var rule = new RCDayLoseConfig.LoseRiskConfig { AccountID = acc, LoseValue = 5, Enabled = true };
            Assert.True(config.AddRecords(rule));
            // The rule was added enabled, so this call switches it off and reports success.
            Assert.True(config.EnabledStatus(rule));

            var reloaded = new RCDayLoseConfig();
            Assert.False(reloaded.Records.Single(r => r.AccountID == acc).Enabled);
            reloaded.Start();
            reloaded.RemoveRecords(reloaded.Records.Single(r => r.AccountID == acc));

            // Start sent nothing for the rule that is off: after "已设置" from AddRecords come only
            // "已停用" from the switch and "已删除" from the removal.
            Assert.Equal(new[] { "日亏损风控已设置", "日亏损风控已停用", "日亏损风控已删除" }, RiskLog(1, acc));
            Assert.False(new RCDayLoseConfig().HasRecord(acc));
        }

        // ---------------------------------------------------------------- scheduled close

        private static System.Timers.Timer TimerOf(AutoCloseManger.CloseTarget target)
        {
            // The timer is private, so reflection reads it; it is null until the task is armed.
            return (System.Timers.Timer)typeof(AutoCloseManger.CloseTarget)
                .GetField("m_timer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
        }

        private static AutoCloseManger.CloseTarget CloseAt(string acc, DateTime time, int type, string target)
        {
            // Only the time of day is kept, as HH:mm:ss. The tests use the whole position
            // (CloseRate 1), order price type 1 and a 3000 ms order timeout.
            return new AutoCloseManger.CloseTarget
            {
                AccountID = acc, CloseType = type, Target = target, CloseTime = time.ToString("HH:mm:ss"),
                CloseRate = 1, Enabled = true, OrderPriceType = 1, OrderTimeout = 3000
            };
        }

        [Fact]
        public void ScheduledCloseIsSavedAndArmedForItsNextDailyTime()
        {
            DateTime now = DateTime.Now;
            var manager = new AutoCloseManger();
            var inAnHour = CloseAt("risktest.close", now.AddHours(1), (int)AutoCloseManger.AutoCloseType.CLOSE_INSTRUMENT, "rb2605");
            var anHourAgo = CloseAt("risktest.close", now.AddHours(-1), (int)AutoCloseManger.AutoCloseType.CLOSE_PRODUCT, "m");
            try
            {
                manager.Add(inAnHour);
                manager.Add(anHourAgo);
                // the same account, type and target again: ignored
                manager.Add(CloseAt("risktest.close", now.AddHours(2), (int)AutoCloseManger.AutoCloseType.CLOSE_PRODUCT, "m"));

                // A time one hour ahead fires in about 3600000 ms; a 2000 ms margin absorbs the
                // delay between taking now and arming.
                Assert.Equal(3600000, TimerOf(inAnHour).Interval, 2000.0);
                // A time one hour past has gone today, so it is armed for tomorrow: 24 − 1 = 23
                // hours.
                Assert.Equal(23 * 3600000, TimerOf(anHourAgo).Interval, 2000.0);
                var saved = new AutoCloseManger().TaskList.Where(t => t.AccountID == "risktest.close").ToList();
                // Only two tasks were saved for the account, because the third add matched an
                // existing one; the test expects the one-hour-ago task first.
                Assert.Equal(new[] { JsonTools.Obj2Json(anHourAgo), JsonTools.Obj2Json(inAnHour) }, saved.Select(t => JsonTools.Obj2Json(t)));
            }
            finally
            {
                // Removing both leaves no task of this account in the saved list, even if an
                // assertion failed.
                manager.Remove(inAnHour);
                manager.Remove(anHourAgo);
            }
        }

        [Fact]
        public void ScheduledCloseSwitchIsSavedAndAnOffTaskIsNotArmed()
        {
            var manager = new AutoCloseManger();
            var task = CloseAt("risktest.switch", DateTime.Now.AddHours(1), (int)AutoCloseManger.AutoCloseType.CLOSE_ALL, null);
            try
            {
                manager.Add(task);
                manager.EnabledStatus(task);
                // The task was added enabled, so EnabledStatus switches it off and stops its
                // timer.
                Assert.False(TimerOf(task).Enabled);

                var reloaded = new AutoCloseManger();
                var off = reloaded.TaskList.Single(t => t.AccountID == "risktest.switch");
                Assert.False(off.Enabled);
                // Start skips tasks that are off, so their timer is never made.
                reloaded.Start();
                Assert.Null(TimerOf(off));

                reloaded.EnabledStatus(off);
                // Switching the task back on arms it and saves the change.
                Assert.True(TimerOf(off).Enabled);
                Assert.True(new AutoCloseManger().TaskList.Single(t => t.AccountID == "risktest.switch").Enabled);
                reloaded.Remove(off);
            }
            finally
            {
                manager.Remove(task);
            }
        }

        // ---------------------------------------------------------------- market-data servers

        [Fact]
        public void MdsConfigEditsTheFirstBrokerAndKeepsTheOthers()
        {
            // Two brokers: the first has two lines, and the second has its own broker id.
            File.WriteAllText(ConfigFile.GetMDSFilePath(),
                "[{\"brokerName\":\"本机行情\",\"lines\":[{\"name\":\"本机\",\"address\":[\"tcp://127.0.0.1:41213\"]},{\"name\":\"备用\",\"address\":[\"tcp://127.0.0.1:41214\"]}]}," +
                "{\"brokerName\":\"二号\",\"lines\":[{\"name\":\"主\",\"address\":[\"tcp://127.0.0.1:51213\"]}],\"brokerID\":\"7\"}]");

            var config = MDSConfig.Create();
            // Create reads the first broker's first line.
            Assert.Equal(new[] { "tcp://127.0.0.1:41213" }, config.address);
            config.brokerID = "9999";
            config.userID = "u1";
            config.password = "p1";
            config.address = new List<string> { "tcp://127.0.0.1:41215", "tcp://127.0.0.1:41216" };
            // Save writes the edits into that same place only.
            config.Save();

            var brokers = ConfigFile.GetMarketAddress();
            Assert.Equal(new[] { "本机行情", "二号" }, brokers.Select(b => b.brokerName));
            Assert.Equal(new[] { "tcp://127.0.0.1:41215", "tcp://127.0.0.1:41216" }, brokers[0].lines[0].address);
            // The first broker's second line and the whole second broker are kept as they were.
            Assert.Equal(new[] { "tcp://127.0.0.1:41214" }, brokers[0].lines[1].address);
            Assert.Equal("7", brokers[1].brokerID);
            Assert.Equal(new[] { "tcp://127.0.0.1:51213" }, brokers[1].lines[0].address);
            var again = MDSConfig.Create();
            // A new Create reads the saved broker id, user and password back.
            Assert.Equal(("9999", "u1", "p1"), (again.brokerID, again.userID, again.password));
        }

        // ---------------------------------------------------------------- trading report

        [Fact]
        public void ReportReadsCachedWeekdaysAndSkipsTheWeekendAndEmptyStatements()
        {
            const string acc = "risktest.report";
            // GetAccountSettleDir ends with a path separator, so a date appended to it names a
            // file inside it.
            string dir = ConfigFile.GetAccountSettleDir(acc);
            // Cached files are named yyyyMMdd. March 2 holds text that is not a statement; March 3
            // and 6 hold statements; March 4 and 5 are the weekend.
            var files = new Dictionary<string, string>
            {
                ["20230302"] = "没有结算单",
                ["20230303"] = ReportTests.CtpStatement("20230303", 10000, 10500, 200, 0, 7.02),
                ["20230306"] = ReportTests.CtpStatement("20230306", 10500, 10200, -300, 0, 7.02)
            };
            foreach (var f in files) ConfigFile.WriteFileByBin(dir + f.Key, f.Value);
            var builder = new ReportBuilder();
            try
            {
                // Saturday and Sunday have no file: a query for them would ask the engine, which
                // knows no such account.
                var report = builder.Create(acc, 0, new DateTime(2023, 3, 2), new DateTime(2023, 3, 6));

                // March 2 yields no day, and the weekend is skipped, so only the two statements
                // count.
                Assert.Equal(new[] { 20230303, 20230306 }, report.DayCapitalList.Select(d => d.Day));
                // Begin comes from March 3's 10000 brought forward, and End from March 6's 10200
                // carried forward.
                Assert.Equal(10000, report.BeginCapital);
                Assert.Equal(10200, report.EndCapital);
            }
            finally
            {
                builder.Release();
                foreach (var f in files) File.Delete(dir + f.Key);
                // TrimEnd drops the trailing separator; the folder is empty once its three files
                // are gone.
                Directory.Delete(dir.TrimEnd('\\'));
            }
        }

        [Fact]
        public void ReportFetchesAnUncachedDayFromTheEngineWithItsBalancesAndTrades()
        {
            var acc = StrategyEngine.OpenAccount("report" + Environment.ProcessId);
            var rb = StrategyEngine.Inst("rb2605");
            // both fill at once on the stand-in (last 3120): 2 bought at 3200, 1 of them sold at 3100
            MarketPriceTrader.SubmitOrder(acc, rb, 3200, true, 2, MarketPriceTradeType.OPEN);
            MarketPriceTrader.SubmitOrder(acc, rb, 3100, false, 1, MarketPriceTradeType.CLOSE_TODAY);
            string dir = ConfigFile.GetAccountSettleDir(acc.AccountId);
            string file = dir + DateTime.Today.ToString("yyyyMMdd");
            // With today's file removed, the builder must fetch the day from the engine.
            File.Delete(file);
            var builder = new ReportBuilder();
            try
            {
                var report = builder.Create(acc.AccountId, 0, DateTime.Today, DateTime.Today);

                // The fetched statement is written into the cache as today's file.
                Assert.True(File.Exists(file));
                Assert.Equal(int.Parse(DateTime.Today.ToString("yyyyMMdd")), report.DayCapitalList.Single().Day);
                Assert.Equal(1000000, report.BeginCapital);
                // closed -1000, the open lot -800 at the last price, commission 6.4 + 3.1
                Assert.Equal(998190.5, report.EndCapital, 6);
                Assert.Equal(9.5, report.Commission, 6);
                Assert.Equal(new[] { (true, true, 2, 0.0), (false, false, 1, -1000.0) },
                    report.TradeDetailList.Select(t => (t.IsBuy, t.IsOpen, t.Lots, t.RealizedPL)));
                var pos = report.Positions.Single();
                // One bought lot remains open, at its fill price of 3200.
                Assert.Equal(("rb2605", 1, 3200.0), (pos.Instrument, pos.BuyPos, pos.BuyPrice));
            }
            finally
            {
                builder.Release();
                File.Delete(file);
                // Called after the file is deleted, when the folder is empty.
                Directory.Delete(dir.TrimEnd('\\'));
            }
        }
    }
}
