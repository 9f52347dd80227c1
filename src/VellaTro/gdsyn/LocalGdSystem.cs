/*
 * Holds the runtime follow units, one per follow config, and the entry points for changing those
 * configs. Init loads local data and the config, sync and trigger managers, then builds a unit
 * with its trigger for each follow config. It then replays stored signals and orders into their
 * units, raising SignalAction and SignalOrderAction for each. UpdateLocalGdConfig and
 * RemoveLocalGdConfig keep the config manager, the unit list, triggers and the config table in
 * step.
 */
using VellaTro.gdsyn.model;
using VellaTro.module.gdsyn.model;
using VellaTro.tdcore;
using VellaTro.utility;
using System;
using System.Collections.Generic;

namespace VellaTro.gdsyn
{
    public class LocalGdSystem
    {
        /// <summary>
        /// Matched to configs by Id; FindGdUnit and RemoveGdUnit act on the first unit with a given
        /// id.
        /// </summary>
        List<LocalGdUnit> m_gdUnitList = new List<LocalGdUnit>();

        public Action<TradeSignal> SignalAction = null;
        public Action<SignalOrder> SignalOrderAction = null;

        public static LocalGdSystem Current = new LocalGdSystem();

        /// <summary>
        /// Order matters: units must be built before the two queries run, because each stored
        /// signal or order is routed by its unit id, and rows whose unit is missing are dropped.
        /// </summary>
        public void Init()
        {
            GdLocalData.Current.Init();

            LocalGdConfigMananger.Current.Load();
            SyncPositionConfigManager.Current.Load();
            GDTriggerManager.Current.Load();

            foreach (LocalGdConfig gdConfig in LocalGdConfigMananger.Current.ConfigList)
            {
                LocalGdUnit gdUnit = new LocalGdUnit(gdConfig);
                gdUnit.SetTrigger(GDTriggerManager.Current.Find(gdConfig.Id));
                m_gdUnitList.Add(gdUnit);
            }

            /* 加载signal */
            TradeSignalTable.Query((string signalId, TradeSignal tdSignal, string uId) =>
            {
                LocalGdUnit gdUnit = FindGdUnit(uId);
                if (gdUnit != null)
                {
                    FutTradeAccount account = SystemData.Current.findAccountData(tdSignal.SourceAccount);
                    if (account != null)
                    {
                        tdSignal.Nick = account.AccountNick;
                    }
                    gdUnit.LoadSignal(tdSignal);
                    OnSignalEvent(tdSignal);
                }
            });
            /* 加载orders */
            SignalOrderTable.Query((String orderId, SignalOrder signalOrder, String uId) =>
            {
                LocalGdUnit gdUnit = FindGdUnit(uId);
                if (gdUnit != null)
                {
                    // Orders loaded from storage are marked as not current before being handed to
                    // their unit.
                    signalOrder.IsNowOrder = false;
                    FutTradeAccount account = SystemData.Current.findAccountData(signalOrder.TradeAccount);
                    if (account != null)
                    {
                        signalOrder.Nick = account.AccountNick;
                    }
                    gdUnit.LoadSignalOrder(signalOrder);
                    OnSignalOrderEvent(signalOrder);
                }
            });
        }

        public LocalGdUnit FindGdUnit(String id)
        {
            foreach (LocalGdUnit gdUnit in m_gdUnitList)
            {
                if (gdUnit.Id == id)
                {
                    return gdUnit;
                }
            }
            return null;
        }

        public LocalGdUnit RemoveGdUnit(String id)
        {
            for (int i = 0; i < m_gdUnitList.Count; ++i)
            {
                LocalGdUnit gdUnit = m_gdUnitList[i];
                if (gdUnit.Id.Equals(id))
                {
                    m_gdUnitList.RemoveAt(i);
                    return gdUnit;
                }
            }
            return null;
        }

        public List<LocalGdUnit> GDUnitList => m_gdUnitList;

        public void OnSignalEvent(TradeSignal tdSignal)
        {
            if (SignalAction != null)
            {
                SignalAction(tdSignal);
            }
        }

        public void OnSignalOrderEvent(SignalOrder signalOrder)
        {
            if (SignalOrderAction != null)
            {
                SignalOrderAction(signalOrder);
            }
        }

        /// <summary>
        /// Rejects a config that follows its own account or would bind accounts in a loop.
        /// UpdateConfig returns the stored config for an existing id and null for a new one, and
        /// only a new config is checked against maxCount. E.g. with maxCount 3 and three configs,
        /// editing one succeeds while adding a fourth fails with an error message.
        /// </summary>
        public bool UpdateLocalGdConfig(LocalGdConfig config, int maxCount)
        {
            if (config.MasterAccountID == config.TradeAccountID)
            {
                Helper.showErrorMsg("跟单账号和主账号不能为同一账号!");
                return false;
            }
            if (LocalGdConfigMananger.Current.IsLoopBind(config.MasterAccountID, config.TradeAccountID))
            {
                Helper.showErrorMsg("主账号和跟单账号不能循环绑定!");
                return false;
            }

            LocalGdConfig exitsConfig = LocalGdConfigMananger.Current.UpdateConfig(config);
            if (exitsConfig == null)
            {
                if (LocalGdConfigMananger.Current.ConfigList.Count >= maxCount)
                {
                    Helper.showErrorMsg("超过使用授权限制，请联系技术支持!");
                    return false;
                }
                LocalGdConfigMananger.Current.AddConfig(config);
                m_gdUnitList.Add(new LocalGdUnit(config));
                exitsConfig = config;
            }
            // Both an edited config and a newly added one are written to the config table.
            UpdateConfigStatus(exitsConfig);
            return true;
        }

        /// <summary>
        /// Releases the unit, then drops its trigger and the config; an id with no unit still has
        /// its trigger and config removed.
        /// </summary>
        public void RemoveLocalGdConfig(LocalGdConfig config)
        {
            LocalGdUnit gdUnit = RemoveGdUnit(config.Id);
            if (gdUnit != null)
            {
                gdUnit.Release();
            }

            GDTriggerManager.Current.Remove(config.Id);

            LocalGdConfigMananger.Current.RemoveConfig(config);
        }

        public void UpdateConfigStatus(LocalGdConfig config)
        {
            LocalGdConfigTable.Insert(config);
        }
    }
}
