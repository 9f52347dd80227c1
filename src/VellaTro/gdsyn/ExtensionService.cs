/*
 * Turns app, account, signal, order, fill and cash-threshold happenings into notification events
 * sent to the server. Each public Send method queues its work through Helper.ExecTask, checks a
 * flag on NotifyServiceSetting.Current when the task runs, and builds a key/value dictionary. The
 * static SendEvent serializes that dictionary to JSON, logs it and forwards it through
 * LGDClient.Current.SendEventReport. LGDClient fills NtfRight when the server answers a rights
 * query, and that same answer triggers the app-start event.
 */
using System;
using System.Collections.Generic;
using VellaTro.tdcore;
using VellaTro.utility;
using VellaTro.gdsyn.model;

namespace VellaTro.gdsyn
{
    public class ExtensionService
    {
        /// <summary>
        /// Holds the notification right reported by the server; LGDClient writes all six fields
        /// from an LGD_RIGHTS_RES message in declaration order.
        /// </summary>
        public class NotifyRight
        {
            public int ID { get; set; }
            public String Name { get; set; }
            public String Desc { get; set; }
            public String ReportURL { get; set; }
            public int Quota { get; set; }
            public int Used { get; set; }
        }

        /// <summary>
        /// These numeric values go on the wire as the event type, so changing one changes what the
        /// server receives for that kind of event.
        /// </summary>
        private enum NotifyMessageType
        {
            APP = 1,
            ACCOUNT = 2,
            ORDER = 3,
            TRADE = 4,
            SIGNAL = 5,
            ALERT = 6,
        }

        public NotifyRight NtfRight = new NotifyRight();

        /// <summary>
        /// Shared instance used by LGDClient and other callers; NtfRight lives on it.
        /// </summary>
        public static ExtensionService Current = new ExtensionService();

        private static readonly Object _writeLock = new Object();

        /// <summary>
        /// An empty dictionary is neither logged nor sent. Otherwise the JSON text goes out
        /// unchanged as the event payload, so the dictionary keys are the field names the server
        /// sees.
        /// </summary>
        public static void SendEvent(int msgType, Dictionary<String, Object> datas)
        {
            if (datas.Count == 0)
            {
                return;
            }
            String jsonStr = JsonTools.Obj2Json(datas, false);
            Logger.WriteLog("[NTF] {0} : {1}", msgType, jsonStr);
            LGDClient.Current.SendEventReport(msgType, jsonStr);
        }

        /// <summary>
        /// Status is sent as 1 for start and 0 for stop. The setting flag is read inside the task,
        /// so it is checked when the task runs, not when this method is called.
        /// </summary>
        public void SendAppStatus(bool isStart, String appName = "BQ交易系统")
        {
            Helper.ExecTask(() =>
            {
                if (NotifyServiceSetting.Current.AppStatusNotify)
                {
                    SendEvent((int)NotifyMessageType.APP, new Dictionary<string, object>
                    {
                        {"name", appName },
                        {"status", isStart? 1 : 0 }
                    });
                }
            });
        }

        public void SendTradeAccountStatus(FutTradeAccount futTradeAccount)
        {
            Helper.ExecTask(() =>
            {
                if (NotifyServiceSetting.Current.AccountStatusNotify)
                {
                    SendEvent((int)NotifyMessageType.ACCOUNT, new Dictionary<string, object>
                    {
                        {"name", futTradeAccount.AccountNick },
                        {"status", futTradeAccount.LoginStatus}
                    });
                }
            });
        }

        /// <summary>
        /// Every field is read from signalData._data when the task runs, not when this method is
        /// called; direct and offset are sent as the integer values of their enums.
        /// </summary>
        public void SendSignalStatus(String accNick, OrgOrderData signalData)
        {
            Helper.ExecTask(() =>
            {
                if (NotifyServiceSetting.Current.SignalStatusNotify)
                {
                    Dictionary<String, Object> datas = new Dictionary<string, object>
                    {
                        {"nick", accNick },
                        {"direct", (int)signalData._data.isBuy },
                        {"offset", (int)signalData._data.offset},
                        {"code", signalData._data.code },
                        {"price", signalData._data.price },
                        {"vol", signalData._data.originalVol },
                        {"status", signalData._data.status }
                    };

                    ExtensionService.SendEvent((int)NotifyMessageType.SIGNAL, datas);
                }
            });

        }

        /// <summary>
        /// IsBuy is turned into 1 or 0, and the payload carries the traded volume next to the
        /// ordered volume.
        /// </summary>
        public void SendOrderStatus(SignalOrder signalOrder)
        {
            Helper.ExecTask(() =>
            {
                if (NotifyServiceSetting.Current.OrderStatusNotify)
                {
                    Dictionary<String, Object> datas = new Dictionary<string, object>
                    {
                        {"nick", signalOrder.Nick }, 
                        {"direct", signalOrder.IsBuy ? 1 : 0 },
                        {"offset", signalOrder.Offset},
                        {"code", signalOrder.InstrumentCode },
                        {"price", signalOrder.OrderPrice },
                        {"vol", signalOrder.Volume },
                        {"traded", signalOrder.TradedVol},
                        {"status", signalOrder.Status }
                    };

                    ExtensionService.SendEvent((int)NotifyMessageType.ORDER, datas);
                }
            });
        }

        /// <summary>
        /// Unlike order events, this payload carries no status field.
        /// </summary>
        public void SendTradeNotify(String nick, UITradeData tradeData)
        {
            Helper.ExecTask(() =>
            {
                if (NotifyServiceSetting.Current.TradeStatusNotify)
                {
                    Dictionary<String, Object> datas = new Dictionary<string, object>
                    {
                        {"nick", nick }, 
                        {"direct", tradeData.isBuy },
                        {"offset", tradeData.offset},
                        {"code", tradeData.code },
                        {"price", tradeData.price },
                        {"vol", tradeData.vol },
                    };
                    ExtensionService.SendEvent((int)NotifyMessageType.TRADE, datas);
                }
            });
        }

        //账户资金阀值预警
        public void SendAccountCashAlert(String accId, String accNick, double currCash, double threshold, double thresholdRate)
        {
            // Sends the account id and nick with the current balance, the threshold and its rate
            // as passed in; this alert is gated by the AppStatusNotify setting.
            Helper.ExecTask(() =>
            {
                if (NotifyServiceSetting.Current.AppStatusNotify)
                {
                    SendEvent((int)NotifyMessageType.ALERT, new Dictionary<string, object>
                    {
                        {"id", accId },
                        {"nick", accNick},
                        {"balance", currCash },
                        {"threshold", threshold},
                        {"thresholdRate", thresholdRate}
                    });
                }
            });
        }
    }
}
