/*
 * Keeps the in-memory list of follow-trading links that the UI binds to and copies each change
 * into LocalGdConfigTable. Load fills the list from the database. UpdateConfig, AddConfig and
 * RemoveConfig change both the list and the stored rows, and configs are matched by Id.
 */
using VellaTro.tdcore;
using VellaTro.utility;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace VellaTro.gdsyn.model
{
    public class LocalGdConfigMananger
    {
        public static LocalGdConfigMananger Current = new LocalGdConfigMananger();
        private ObservableCollection<LocalGdConfig> m_configList = new ObservableCollection<LocalGdConfig>();

        public ObservableCollection<LocalGdConfig> ConfigList { get { return m_configList; } }

        public void Load()
        {
            LocalGdConfigTable.Query((config) =>
            {
                // Loaded configs always start disabled, whatever flag was stored.
                config.IsEnabled = false;

                config.MasterTradeAccount = SystemData.Current.findAccountData(config.MasterAccountID);
                config.TradeAccount = SystemData.Current.findAccountData(config.TradeAccountID);

                // Rows whose accounts are unknown, or whose trade account fails the authorization
                // check, are left out of the list but stay in the database.
                if (config.MasterTradeAccount == null || config.TradeAccount == null) return;
                if (!LGDClient.Current.IsAuthAccount(config.TradeAccountID)) return;

                config.Init();

                m_configList.Add(config);
            });
        }

        public LocalGdConfig FindConfig(string cfgId)
        {
            foreach(var cfg in m_configList)
            {
                if(cfg.Id.Equals(cfgId))
                {
                    return cfg;
                }
            }
            return null;
        }

        /// <summary>
        /// When no config has that Id, returns null and writes nothing; otherwise updates the
        /// existing instance in place and saves it.
        /// </summary>
        public LocalGdConfig UpdateConfig(LocalGdConfig newCfg)
        {
            var config = FindConfig(newCfg.Id);
            if (config != null)
            {
                config.Update(newCfg);
                LocalGdConfigTable.Insert(config);
            }
            return config;
        }

        public void AddConfig(LocalGdConfig newCfg)
        {
            newCfg.Init();
            m_configList.Add(newCfg);
            LocalGdConfigTable.Insert(newCfg);
        }

        /// <summary>
        /// Follows links that start from slaveID as master; if any chain leads back to masterID,
        /// binding master to slave would close a loop. Example: with B→C and C→A stored,
        /// IsLoopBind(A, B) matches B→C, recurses with C, matches C→A and returns true.
        /// </summary>
        public bool IsLoopBind(string masterID, string slaveID)
        {
            foreach (var cfg in m_configList)
            {
                if (slaveID.Equals(cfg.MasterAccountID))
                {
                    if (masterID.Equals(cfg.TradeAccountID))
                    {
                        return true;
                    }
                    else if (IsLoopBind(masterID, cfg.TradeAccountID))
                    {
                        return true;
                    }
                }
               
            }
            return false;
        }

        /// <summary>
        /// Releases the config and deletes its row before searching the list by Id. Returns true
        /// only when a matching item was removed; any exception is shown as a message and false is
        /// returned.
        /// </summary>
        public bool RemoveConfig(LocalGdConfig config)
        {
            try
            {
                config.Release();
                LocalGdConfigTable.Delete(config);
                for (int i = 0; i < m_configList.Count; i++)
                {
                    if (config.Id.Equals(m_configList[i].Id))
                    {
                        m_configList.Remove(m_configList[i]);
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                Helper.showMsg(e.Message);
            }

            return false;
        }
    }

}
