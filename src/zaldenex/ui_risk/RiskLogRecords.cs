/*
 * Receives risk log entries from the native library through a registered callback. It keeps them
 * in an observable list for display and appends each one to risk_event.log in the app directory.
 * Start must be called before any entries arrive. OpenLog opens the file in Notepad when it
 * exists.
 */
using System.IO;
using System.Collections.ObjectModel;
using System.Diagnostics;
using VellaTro.dll;
using VellaTro.utility;
using zaldenex.core;

namespace zaldenex.ui_risk
{
    class RiskLogRecords
    {
        public static RiskLogRecords Current = new RiskLogRecords();
        private string _filePath;
        public ObservableCollection<LogRecord> Records
        {
            get
            {
                return this._recordList;
            }
        }
        public RiskLogRecords()
        {
            _filePath = ConfigFile.GetAppDirPath("risk_event.log");
        }
        private ObservableCollection<LogRecord> _recordList = new ObservableCollection<LogRecord>();
        /// <summary>
        /// The delegate is held in a field so it stays referenced while native code keeps calling
        /// it. If the garbage collector reclaimed the delegate, the native callback would fail.
        /// </summary>
        private AlvofenDll.RiskLogCallBack m_RiskLogCallBack = new AlvofenDll.RiskLogCallBack(RiskLogRecords.WriteRiskLog);

        public void Start()
        {
            AlvofenDll.regRiskLogCallBack(this.m_RiskLogCallBack);
        }
        public void OpenLog()
        {
            if (File.Exists(_filePath))
            {
                Process.Start("notepad.exe", _filePath);
            }
        }
        /// <summary>
        /// Static because the native side calls it without an instance; it routes through Current.
        /// The list update is marshalled to the UI thread, while the file append runs right away on
        /// the calling thread.
        /// </summary>
        private static void WriteRiskLog(string createTime, int riskType, string accId, string message)
        {
            LogRecord log = new LogRecord()
            {
                RiskType = riskType,
                LogTime = createTime,
                AccId = accId,
                Message = message
            };
            Helper.ExecInMain(() =>
            {
                Current._recordList.Add(log);
            });
            Current.Save(log);
        }

        private void Save(LogRecord msg) {
            // Each entry is time, risk type, account and message, separated by commas. The line
            // break is written before the entry, not after it.
            File.AppendAllText(_filePath, $"\r\n{msg.LogTime},{msg.RiskType},{msg.AccId},{msg.Message}");
        }

        public class LogRecord
        {
            public int RiskType
            {
                get;
                set;
            }

            public string LogTime
            {
                get;
                set;
            }

            public string AccId
            {
                get;
                set;
            }

            public string Message
            {
                get;
                set;
            }
        }
    }
}
