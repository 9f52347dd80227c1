/*
 * The user's confirmation and notice switches (order submit, close-all, algo close-all and
 * close-profit confirmations, the investor risk notice, sounds), kept in zcfg/confirm.json as a
 * JSON object of name -> true/false. A switch missing from the file (or no file) is on.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using VellaTro.utility;
using zaldenex.core;

namespace VellaTro.configure
{
    public class ConfirmParam
    {
        private static ConfirmParam s_current;
        private static readonly object s_lock = new object();

        private readonly Dictionary<string, bool> m_params = new Dictionary<string, bool>();

        public static ConfirmParam Current
        {
            get
            {
                lock (s_lock)
                {
                    if (s_current == null)
                    {
                        s_current = Load();
                    }
                    return s_current;
                }
            }
        }

        private static ConfirmParam Load()
        {
            var param = new ConfirmParam();
            try
            {
                string path = ConfigFile.GetConfirmFilePath();
                if (File.Exists(path))
                {
                    var saved = JsonConvert.DeserializeObject<Dictionary<string, bool>>(File.ReadAllText(path, Encoding.UTF8));
                    if (saved != null)
                    {
                        foreach (var kv in saved)
                        {
                            param.m_params[kv.Key] = kv.Value;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLog("read confirm config failed: {0}", ex.Message);
            }
            return param;
        }

        /// <summary>
        /// Whether the switch is on.
        /// </summary>
        public bool IsEnabled(ConfirmType type)
        {
            return GetParam(type);
        }

        public bool GetParam(ConfirmType type)
        {
            lock (m_params)
            {
                bool value;
                return m_params.TryGetValue(type.ToString(), out value) ? value : true;
            }
        }

        public void SetParam(ConfirmType type, bool value)
        {
            lock (m_params)
            {
                m_params[type.ToString()] = value;
            }
        }

        public void Save()
        {
            string json;
            lock (m_params)
            {
                json = JsonConvert.SerializeObject(m_params, Formatting.Indented);
            }
            try
            {
                File.WriteAllText(ConfigFile.GetConfirmFilePath(), json, Encoding.UTF8);
            }
            catch (Exception ex)
            {
                Helper.showErrorMsg("保存确认设置失败: " + ex.Message);
            }
        }

        /// <summary>
        /// With the switch on, asks the user and returns the answer (true = go on); with it off,
        /// returns true without asking.
        /// </summary>
        public bool Confirm(ConfirmType type)
        {
            if (!IsEnabled(type))
            {
                return true;
            }
            string msg;
            switch (type)
            {
                case ConfirmType.ORDER_SUBMIT: msg = "确认提交委托吗？"; break;
                case ConfirmType.POSITION_CLOSE: msg = "确认平仓吗？"; break;
                case ConfirmType.ALGO_CLOSE_ALL: msg = "确认全部平仓所选算法单吗？"; break;
                case ConfirmType.ALGO_CLOSE_PROFIT: msg = "确认盈利平仓所选算法单吗？"; break;
                default: msg = "确认执行此操作吗？"; break;
            }
            return Helper.ConfirmDialog(msg, "确认", null);
        }
    }
}
