/*
 * Holds the absolute-loss rules. It loads them from the RiskConfigFile named rc_abs_lose into an
 * observable list and mirrors each change to the native engine through
 * AlvofenDll.setAbcLoseRiskTrigger0. The list is written back to the file after each accepted
 * change. A return value of 1 from the engine counts as success, and adding or toggling changes
 * memory and file only then. Start sends every enabled saved rule with mode 0 and ignores the
 * results.
 */
using VellaTro.dll;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace zaldenex.ui_risk.lose_risk
{
    class RCAbsLoseConfig
    {
        /// <summary>
        /// A single shared instance, created with the type, so every page works on the same list
        /// and file.
        /// </summary>
        public static RCAbsLoseConfig Current = new RCAbsLoseConfig();

        /// <summary>
        /// Holds one rule per account. The fields are plain auto-properties with no change
        /// notification.
        /// </summary>
        public class LoseRiskConfig
        {
            public string AccountID { get; set; }
            public double LoseValue { get; set; }
            public double ProfitValue { get; set; }
            public bool Enabled { get; set; }

            public int PriceType { get; set; }     
            public int PriceValue { get; set; }          // 加/减几个价位
            public int RetryTimes { get; set; }      // 最大重试次数
            public int OrderTimeout { get; set; }    // 报单超时时间（毫秒）
        }

        private RiskConfigFile _configFile;
        private ObservableCollection<LoseRiskConfig> _dataList;
        public ObservableCollection<LoseRiskConfig> Records { get { return _dataList; } }

        public RCAbsLoseConfig()
        {
            _configFile = new RiskConfigFile("rc_abs_lose");
            _dataList = _configFile.GetConfig<LoseRiskConfig>();
        }

        public void Start()
        {
            // Disabled rules are skipped, and nothing is saved here.
            foreach (LoseRiskConfig config in _dataList)
            {
                if (config.Enabled)
                {
                    AlvofenDll.setAbcLoseRiskTrigger0(0, config.AccountID, config.LoseValue, config.ProfitValue, 
                        config.PriceType, config.PriceValue, config.OrderTimeout, config.RetryTimes);
                }
            }
        }

        public bool HasRecord(string accId)
        {
            foreach (LoseRiskConfig config in _dataList)
            {
                if (config.AccountID == accId)
                {
                    return true;
                }
            }
            return false;
        }

        public bool AddRecords(LoseRiskConfig record)
        {
            if (AlvofenDll.setAbcLoseRiskTrigger0(0, record.AccountID, record.LoseValue, record.ProfitValue,
                record.PriceType, record.PriceValue, record.OrderTimeout, record.RetryTimes) == 1)
            {
                // Inserted at index 0 so the newest rule comes first in Records.
                _dataList.Insert(0, record);
                _configFile.SaveConfig(_dataList);

                return true;
            }
            return false;
        }

        public void RemoveRecords(LoseRiskConfig record)
        {
            // Mode 2 is sent before the local removal, and its result is not used. The file is
            // rewritten only if the record was in the list.
            AlvofenDll.setAbcLoseRiskTrigger0(2, record.AccountID, record.LoseValue, record.ProfitValue,
                record.PriceType, record.PriceValue, record.OrderTimeout, record.RetryTimes);

            if (_dataList.Remove(record))
            {
                _configFile.SaveConfig(_dataList);
            }
        }

        public bool EnabledStatus(LoseRiskConfig record)
        {
            // The flag is flipped before the call so mode 0 means enable and 1 means disable. On
            // failure the flip is undone and nothing is saved.
            record.Enabled = !record.Enabled;
            if (AlvofenDll.setAbcLoseRiskTrigger0(record.Enabled?0:1, record.AccountID, record.LoseValue, record.ProfitValue,
                record.PriceType, record.PriceValue, record.OrderTimeout, record.RetryTimes) == 1)
            {
                _configFile.SaveConfig(_dataList);
                return true;
            }
            record.Enabled = !record.Enabled;
            return false;
        }
    }
}
