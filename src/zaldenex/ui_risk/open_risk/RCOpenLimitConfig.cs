/*
 * Keeps the opening-limit rules, loaded from the RiskConfigFile named rc_open_limit. Each rule
 * goes to the native engine through AlvofenDll.setOpenLimitRiskTrigger as an account plus numeric
 * start and end times. Adding and toggling update the list and file only when the engine returns
 * 1. Removal tells the engine with mode 2, then drops and saves the record. Start re-sends every
 * enabled saved rule with mode 0.
 */
using VellaTro.dll;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace zaldenex.ui_risk.open_risk
{
    class RCOpenLimitConfig
    {
        public static RCOpenLimitConfig Current = new RCOpenLimitConfig();

        public class ConditionConfig
        {
            public string AccountID { get; set; }
            public string StartTime { get; set; }
            public string EndTime { get; set; }
            public bool Enabled { get; set; }

            /// <summary>
            /// The times are stored as text and turned into an integer by dropping the colons:
            /// "09:30" becomes 930 and "14:55:00" becomes 145500. An empty value gives 0, and
            /// non-digit text makes int.Parse throw.
            /// </summary>
            public int StartTimeValue { get { return string.IsNullOrEmpty(StartTime) ? 0 : int.Parse(StartTime.Replace(":", "")); } }
            public int EndTimeValue { get { return string.IsNullOrEmpty(EndTime) ? 0 : int.Parse(EndTime.Replace(":", "")); } }
        }

        private RiskConfigFile _configFile;
        private ObservableCollection<ConditionConfig> _dataList;
        public ObservableCollection<ConditionConfig> Records { get { return _dataList; } }

        public RCOpenLimitConfig()
        {
            _configFile = new RiskConfigFile("rc_open_limit");
            _dataList = _configFile.GetConfig<ConditionConfig>();
        }

        public void Start()
        {
            foreach (ConditionConfig config in _dataList)
            {
                if (config.Enabled)
                {
                    AlvofenDll.setOpenLimitRiskTrigger(0, config.AccountID, config.StartTimeValue, config.EndTimeValue);
                }
            }
        }

        public bool HasRecord(string accId, string startTime, string endTime)
        {
            foreach (ConditionConfig config in _dataList)
            {
                // This is a plain string comparison, so "9:30" and "09:30" count as different
                // rules.
                if (config.AccountID == accId && config.StartTime == startTime && config.EndTime == endTime)
                {
                    return true;
                }
            }
            return false;
        }

        public bool AddRecords(ConditionConfig record)
        {
            if (AlvofenDll.setOpenLimitRiskTrigger(0, record.AccountID, record.StartTimeValue, record.EndTimeValue) == 1)
            {
                // Inserted at index 0 so the newest rule comes first, as in the loss rules.
                _dataList.Insert(0, record);
                _configFile.SaveConfig(_dataList);

                return true;
            }
            return false;
        }

        public void RemoveRecords(ConditionConfig record)
        {
            AlvofenDll.setOpenLimitRiskTrigger(2, record.AccountID, 0, 0);

            if (_dataList.Remove(record))
            {
                _configFile.SaveConfig(_dataList);
            }
        }

        public bool EnabledStatus(ConditionConfig record)
        {
            // The flag is flipped first so the mode follows the new state: 0 when enabling and 1
            // when disabling.
            record.Enabled = !record.Enabled;
            if (AlvofenDll.setOpenLimitRiskTrigger(record.Enabled ? 0 : 1, record.AccountID, record.StartTimeValue, record.EndTimeValue) == 1)
            {
                // When the engine does not return 1, the flag is flipped back and nothing is
                // saved.
                _configFile.SaveConfig(_dataList);
                return true;
            }
            record.Enabled = !record.Enabled;
            return false;
        }
    }
}
