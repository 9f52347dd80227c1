/*
 * Wraps a native client library that connects, logs in and exchanges numbered binary messages with
 * a server, and keeps the resulting login and entitlement state. Login creates a native handle
 * with two callbacks, and OnConnectEvent sends the login request once the connection comes up.
 * Dispatch copies each incoming message and runs DoMessage on the main thread. DoMessage records
 * login results and rights, handles kick-out and password changes, and answers server status
 * queries and enable/disable commands. Load and Save keep login and server settings in a
 * Base64-encoded JSON file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using VellaTro.utility;
using VellaTro.gdsyn.model;
using zaldenex.core;
using System.IO;
using VellaTro.tdcore;
using Newtonsoft.Json.Linq;
using VellaTro.module.gdsyn.model;
using VellaTro.module.gdsyn;

namespace VellaTro.gdsyn
{
    class LGDClient
    {
        /* client.dll */
        public const String DLL_NAME = "zfclientlib.dll";

        /* method */
        [DllImport(DLL_NAME)]
        public static extern IntPtr createLGDClient(ConnectedEvent cb1, MessageEvent cb2);
        /// <summary>
        /// useBS and origin come from the BSEnabled and ORG_ID resources in Login, and the returned
        /// pointer is passed back to Login's caller.
        /// </summary>
        [DllImport(DLL_NAME)]
        public static extern IntPtr connectToLGDServer(IntPtr lgd, String ip,  int port, int useBS, String origin);
        [DllImport(DLL_NAME)]
        public static extern void loginLGDServer(IntPtr lgd, String userId,  String passwd, int clientId);
        [DllImport(DLL_NAME)]
        public static extern void releaseLGDClient(IntPtr lgd);
        /// <summary>
        /// SendRequest treats a non-zero return as a failed send; msgLen and msg describe a buffer
        /// built by SendMsgBuffer.
        /// </summary>
        [DllImport(DLL_NAME)]
        public static extern int sendLGDMessage(IntPtr lgd, int msgId, int msgLen, IntPtr msg);

        /* callback define */
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void ConnectedEvent(int eventId);
        /// <summary>
        /// Delivers msgLen bytes at buffer; Dispatch copies them into a managed array before
        /// queuing work, so the pointer is not read after the callback returns.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void MessageEvent(int msgId, int msgLen, IntPtr buffer);

        /* msg type */
        private enum LGDMessage
        {
            /// <summary>
            /// IDs run consecutively from 2001, so inserting an entry shifts every later ID sent
            /// and matched; e.g. LGD_RIGHTS_RES is 2008 and LGD_VIP_CMD_RES is 2014.
            /// </summary>
            LGD_LOGIN_REQ = 2001,
            LGD_LOGIN_RES = LGD_LOGIN_REQ + 1,
            LGD_KICKOUT_NTF = LGD_LOGIN_RES + 1,
            LGD_MESSAGE_NTF = LGD_KICKOUT_NTF + 1,

            LGD_PASSWORD_UPDATE_REQ = LGD_MESSAGE_NTF + 1,
            LGD_PASSWORD_UPDATE_RES = LGD_PASSWORD_UPDATE_REQ + 1,
            LGD_RIGHTS_REQ = LGD_PASSWORD_UPDATE_RES + 1,
            LGD_RIGHTS_RES = LGD_RIGHTS_REQ + 1,

            LGD_EVENT_REPORT = LGD_RIGHTS_RES + 1,
            LGD_EVENT_ALGO_TRADE = LGD_EVENT_REPORT + 1,

            LGD_VIP_QRY_REQ = LGD_EVENT_ALGO_TRADE + 1,
            LGD_VIP_QRY_RES = LGD_VIP_QRY_REQ + 1,
            LGD_VIP_CMD_REQ = LGD_VIP_QRY_RES + 1,
            LGD_VIP_CMD_RES = LGD_VIP_CMD_REQ + 1,
        }

        /// <summary>
        /// Kept in static fields so the delegates stay reachable, and are not garbage-collected,
        /// while native code holds the function pointers made from them.
        /// </summary>
        static ConnectedEvent m_ConnectedEvent = null;
        static MessageEvent m_MessageEvent = null;

        /// <summary>
        /// OnConnectedStatus is invoked on the main thread; OnLoginResult, OnPasswordUpdateResult
        /// and OnKickout are invoked from DoMessage, which also runs there.
        /// </summary>
        public Action<int> OnConnectedStatus = null;
        public Action<int, String> OnLoginResult = null;
        public Action<int, String> OnPasswordUpdateResult = null;
        public Action OnKickout = null;


        public String UserNick { get; set; }
        public String DeadlineDay { get; set; }
        /// <summary>
        /// Set from the login response and zeroed on kick-out; IsValid requires it to be above
        /// zero.
        /// </summary>
        public int LeaveDay { get; set; }
        public int RuleCount { get; set; }
        public String BuyUrl { get; set; }

        /// <summary>
        /// False after a kick-out or when LeaveDay is 0 or below; e.g. LeaveDay 5 with no kick-out
        /// gives true.
        /// </summary>
        public bool IsValid => (!m_isKickout && LeaveDay > 0);
        
        /// <summary>
        /// Native client handle, where IntPtr.Zero means none. Login creates it, ReleaseImp
        /// releases it, and every send reads it.
        /// </summary>
        private IntPtr m_imp;

        private String m_loginID, m_loginPasswd;
        /// <summary>
        /// m_isLogined means a login request was sent on the current handle, and m_isAuthed means
        /// the server accepted it; Login resets all three flags.
        /// </summary>
        private bool m_isLogined = false;
        private bool m_isAuthed = false;
        private bool m_isKickout = false;
        /// <summary>
        /// Seconds from Helper.getCurrentSec taken when the login request is sent; reported back in
        /// status-query replies.
        /// </summary>
        private long m_lastLoginTime = 0;
        /// <summary>
        /// Guards m_imp and the login flags between the native connect callback and callers of
        /// Login and ReleaseImp.
        /// </summary>
        private readonly object m_lock = new object();

        public bool IsLoginAuthed => (m_isAuthed && !m_isKickout);

        /// <summary>
        /// Accounts the server authorizes; filled from the login response and consulted by
        /// IsAuthAccount.
        /// </summary>
        HashSet<String> m_authAccountSet = new HashSet<string>();


        /// <summary>
        /// Saved credentials handled by Load and Save; Login uses its own arguments, kept in
        /// m_loginID and m_loginPasswd.
        /// </summary>
        public String UserID;
        public String UserPasswd;
        private String m_filePath = ConfigFile.GetLocalGDFilePath();

        /// <summary>
        /// Defaults used until Load reads a server entry from the file.
        /// </summary>
        public String ServerIp = "127.0.0.1";
        public int ServerPort = 20080;
        /// <summary>
        /// Controls whether Save writes the credentials and whether a successful password change is
        /// persisted.
        /// </summary>
        public bool IsSave = false;

        public static LGDClient Current = new LGDClient();

        /// <summary>
        /// Status 0 is a connection, 1 a failed connect and 2 a disconnect, as the log messages
        /// show. On a connection, login is sent only when a handle exists and either no login was
        /// sent yet or the last one was accepted and not kicked out. After a rejected login,
        /// m_isLogined stays true and m_isAuthed false, so no retry is sent.
        /// </summary>
        private void OnConnectEvent(int status)
        {
            if (OnConnectedStatus != null)
            {
                // The null check is repeated inside the queued action because the handler may be
                // cleared before the action runs on the main thread.
                Helper.ExecInMain(() =>
                {
                    if (OnConnectedStatus != null)
                    {
                        OnConnectedStatus(status);
                    }
                });
            }

            if (status == 0)
            {
                lock (m_lock)
                {
                    if (m_imp != IntPtr.Zero && (!m_isLogined || (m_isAuthed && !m_isKickout)))
                    {
                        m_isLogined = true;
                        m_lastLoginTime = Helper.getCurrentSec();
                        loginLGDServer(m_imp, m_loginID, m_loginPasswd, 0);
                    }
                }
            }
            else if (status == 1)
            {
                Logger.WriteLog("failed to connect server!");
            }
            else if (status == 2)
            {
                Logger.WriteLog("disconnect from server!");
            }
        }

        /// <summary>
        /// Runs on the native callback's thread. The bytes are copied into a managed array so the
        /// queued handler does not depend on the native buffer. Any exception DoMessage throws is
        /// caught and dropped, so a malformed message stops only its own handling.
        /// </summary>
        private void Dispatch(int msgId, int msgLen, IntPtr buffer)
        {
            Byte[] buffer1 = new byte[msgLen];
            Marshal.Copy(buffer, buffer1, 0, msgLen);

            RecvMsgBuffer msg = new RecvMsgBuffer(buffer1, msgId);
            Helper.ExecInMain(() =>
            {
                try
                {
                    DoMessage(msgId, msg);
                }
                catch (Exception ex)
                {
                    ;
                }
            });
            
        }

        /// <summary>
        /// Each branch reads fields in the exact order the server wrote them, so one read out of
        /// order shifts every later field of that message.
        /// </summary>
        private void DoMessage(int msgId, RecvMsgBuffer msg)
        {

            if (msgId == (int)LGDMessage.LGD_LOGIN_RES)
            {
                // Layout: user name, error id and GBK error text. On success it continues with
                // nick, deadline, days left, rule count, a 16-bit account count and that many
                // account ids, buy URL and a JSON string.
                String userName = msg.ReadString();
                int errorId = msg.ReadInt();
                String errorInfo = msg.ReadGBKString();

                if (errorId == 0)
                {
                    m_isAuthed = true;
                    m_isKickout = false;
                  
                    this.UserNick = msg.ReadString();
                    this.DeadlineDay = msg.ReadString();
                    this.LeaveDay = msg.ReadInt();
                    this.RuleCount = msg.ReadInt();

                    // Adds to the existing set without clearing it first.
                    int accountAuthCount = msg.ReadShort();
                    for (int i = 0; i < accountAuthCount; i++)
                    {
                        m_authAccountSet.Add(msg.ReadString());
                    }

                    BuyUrl = msg.ReadString();

                    // Each key is optional, and a missing one leaves the matching AlgoRights value
                    // as it was; e.g. JSON holding only balance 100 sets Balance to 100 and
                    // nothing else.
                    JObject json = JObject.Parse(msg.ReadString());
                    if (json.ContainsKey("balance"))
                    {
                        AlgoRights.Current.Balance = json["balance"].Value<double>();
                    }
                    if (json.ContainsKey("algos"))
                    {
                        foreach (int aId in json["algos"].Values<int>())
                        {
                            AlgoRights.Current.AddAlgoRight(aId);
                        }
                    }
                    if (json.ContainsKey("algo_enabled"))
                    {
                        // Only the value 1 enables algos; any other number disables them.
                        AlgoRights.Current.AlgoEnabled = json["algo_enabled"].Value<int>() == 1;
                    }
                    if (json.ContainsKey("expire_date"))
                    {
                        AlgoRights.Current.DeadlineDay = json["expire_date"].Value<string>();
                    }
                    if (json.ContainsKey("leave_days"))
                    {
                        AlgoRights.Current.LeaveDay = json["leave_days"].Value<int>();
                    }

                    // The rights reply fills ExtensionService NtfRight and then sends the
                    // app-start event, so that event follows each successful login.
                    ReqQueryRight();//权限查询

                    Logger.WriteLog("[LOGIN] login success.");
                }
                else
                {
                    Logger.WriteLog("[ERROR] login failed ({0}) : {1}!!!", errorId, errorInfo);
                    // The handle is released on a rejected login, so any further request needs a
                    // new Login.
                    ReleaseImp();
                }

                // Called for both success and failure, after the state above has been updated.
                if (OnLoginResult != null)
                {
                    OnLoginResult(errorId, errorInfo);
                }
            }
            else if (msgId == (int)LGDMessage.LGD_KICKOUT_NTF)
            {
                lock (m_lock)
                {
                    // Zeroing LeaveDay makes IsValid false, and m_isKickout makes IsLoginAuthed
                    // false and blocks the automatic re-login in OnConnectEvent.
                    m_isKickout = true;
                    LeaveDay = 0;
                    RuleCount = 0;

                    ReleaseImp();
                }

                if (OnKickout != null)
                {
                    OnKickout();
                }
                Logger.WriteLog("kicked out!!!");
            }
            else if (msgId == (int)LGDMessage.LGD_PASSWORD_UPDATE_RES)
            {
                // On success the new password replaces m_loginPasswd, so later reconnect logins
                // use it; it is written to the file only when IsSave is set.
                int errorId = msg.ReadInt();
                String errorInfo = msg.ReadString();
                String newPassword = msg.ReadString();

                if (errorId == 0)
                {
                    m_loginPasswd = newPassword;
                    if (IsSave)
                    {
                        UserPasswd = newPassword;
                        Save();
                    }
                }

                if (OnPasswordUpdateResult != null)
                {
                    OnPasswordUpdateResult(errorId, errorInfo);
                }
            }
            else if (msgId == (int)LGDMessage.LGD_MESSAGE_NTF)
            {
                /* do nothing */
            }
            else if (msgId == (int)LGDMessage.LGD_RIGHTS_RES)
            {
                // Read in NotifyRight's declaration order: id, name, description, report URL,
                // quota and used count.
                ExtensionService.Current.NtfRight.ID = msg.ReadInt();
                ExtensionService.Current.NtfRight.Name = msg.ReadString();
                ExtensionService.Current.NtfRight.Desc = msg.ReadString();
                ExtensionService.Current.NtfRight.ReportURL = msg.ReadString();
                ExtensionService.Current.NtfRight.Quota = msg.ReadInt();
                ExtensionService.Current.NtfRight.Used = msg.ReadInt();

                ExtensionService.Current.SendAppStatus(true);
            }
            else if (msgId == (int)LGDMessage.LGD_VIP_QRY_REQ)
            {
                int infoType = msg.ReadInt();
                // The reply starts with an int 0 and an empty string, then echoes infoType; only
                // infoType 0 adds a body, and any other type gets this header alone.
                SendMsgBuffer resMsgBuffer = new SendMsgBuffer(60416);
                resMsgBuffer.WriteInt(0);
                resMsgBuffer.WriteString("");
                resMsgBuffer.WriteInt(infoType);

                if (infoType == 0)
                {
                    // Body order is last login time, follow configs, position-sync configs, then
                    // accounts with their positions, each list preceded by its count.
                    resMsgBuffer.WriteLong(m_lastLoginTime);

                    resMsgBuffer.WriteInt(LocalGdConfigMananger.Current.ConfigList.Count);
                    foreach (LocalGdConfig gdConfig in LocalGdConfigMananger.Current.ConfigList)
                    {
                        resMsgBuffer.WriteString(gdConfig.Id);
                        resMsgBuffer.WriteByte((byte)(gdConfig.IsEnabled ? 1 : 0));
                        resMsgBuffer.WriteString(gdConfig.MasterTradeAccount.AccountNick);
                        resMsgBuffer.WriteString(gdConfig.TradeAccount.AccountNick);
                        resMsgBuffer.WriteByte((byte)(gdConfig.IsReversed ? 1 : 0));
                        resMsgBuffer.WriteDouble(gdConfig.VolRate);
                    }

                    //一键同步

                    resMsgBuffer.WriteInt(SyncPositionConfigManager.Current.ConfigList.Count);
                    foreach (var spConfig in SyncPositionConfigManager.Current.ConfigList)
                    {
                        resMsgBuffer.WriteString(spConfig.Id);
                        resMsgBuffer.WriteByte((byte)(spConfig.IsEnabled ? 1 : 0));
                        resMsgBuffer.WriteString(spConfig.MasterAccount.AccountNick);
                        resMsgBuffer.WriteString(spConfig.SyncAccount.AccountNick);
                        resMsgBuffer.WriteByte((byte)(spConfig.IsReverse ? 1 : 0));
                        resMsgBuffer.WriteDouble(spConfig.SyncRate);
                    }
                   

                    List<FutTradeAccount> accountList = SystemData.Current.getAccountList();
                    resMsgBuffer.WriteInt(accountList.Count);
                    // Each account carries id, nick, balance, margin, available funds, login
                    // status as one byte and a 16-bit position count, followed by that many
                    // positions.
                    foreach (FutTradeAccount account in accountList)
                    {
                        resMsgBuffer.WriteString(account.AccountId);
                        resMsgBuffer.WriteString(account.AccountNick);
                        resMsgBuffer.WriteDouble(account.AssetData.Balance);
                        resMsgBuffer.WriteDouble(account.AssetData.Margin);
                        resMsgBuffer.WriteDouble(account.AssetData.Avail);
                        resMsgBuffer.WriteByte((byte)account.LoginStatus);
                        resMsgBuffer.WriteShort((short)account.PositionList.Count);

                        foreach (UIPositionData posData in account.PositionList)
                        {
                            resMsgBuffer.WriteString(posData.code);
                            resMsgBuffer.WriteByte((byte)posData.isLong);
                            resMsgBuffer.WriteInt(posData.Vol);
                            resMsgBuffer.WriteDouble(posData.Margin);
                        }
                    }
                }

                SendRequest(LGDMessage.LGD_VIP_QRY_RES, resMsgBuffer);
            }
            else if (msgId == (int)LGDMessage.LGD_VIP_CMD_REQ)
            {
                // Command 0 disables and 1 enables the follow config with this id; 2 stops and 3
                // starts the position-sync config with this id. Only the first matching id is
                // touched, and an id that matches nothing changes nothing.
                int commandType = msg.ReadInt();
                String strId = msg.ReadString();

                //0禁用输出，1启用输出
                if (commandType == 0)
                {
                    foreach (LocalGdConfig gdConfig in LocalGdConfigMananger.Current.ConfigList)
                    {
                        if (gdConfig.Id == strId)
                        {
                            gdConfig.IsEnabled = false;
                            break;
                        }
                    }
                }
                else if (commandType == 1)
                {
                    foreach (LocalGdConfig gdConfig in LocalGdConfigMananger.Current.ConfigList)
                    {
                        if (gdConfig.Id == strId)
                        {
                            gdConfig.IsEnabled = true;
                            break;
                        }
                    }
                }
                else if (commandType == 2)
                {
                    // 停止一键同步输出
                    foreach (var cfg in SyncPositionConfigManager.Current.ConfigList)
                    {
                        if (cfg.Id == strId)
                        {
                            // Stopping a config that is already disabled, or starting one already
                            // enabled, is skipped, so a repeated command has no effect.
                            if (!cfg.IsEnabled)
                                break;
                            cfg.Stop();
                            break;
                        }
                    }
                }
                else if (commandType == 3)
                {
                    // 启动一键同步输出
                    foreach (var cfg in SyncPositionConfigManager.Current.ConfigList)
                    {
                        if (cfg.Id == strId)
                        {
                            if (cfg.IsEnabled)
                                break;
                            cfg.Start();
                            cfg.Execute();
                            break;
                        }
                    }
                }

                // The reply reports 0 with an empty message and echoes the command and id, whether
                // or not any config matched.
                SendMsgBuffer msgBuffer = new SendMsgBuffer(60416);
                msgBuffer.WriteInt(0);
                msgBuffer.WriteString("");
                msgBuffer.WriteInt(commandType);
                msgBuffer.WriteString(strId);
                SendRequest(LGDMessage.LGD_VIP_CMD_RES, msgBuffer);
            }
        }

        /// <summary>
        /// The handle is zeroed under the lock after release, so a second call finds IntPtr.Zero
        /// and does nothing.
        /// </summary>
        public void ReleaseImp()
        {
            lock (m_lock)
            {
                if (m_imp != IntPtr.Zero)
                {
                    releaseLGDClient(m_imp);
                    m_imp = IntPtr.Zero;
                }
            }
        }

        /// <summary>
        /// An empty set allows every account; e.g. before any login, or after the server sent an
        /// account count of 0, any account passes.
        /// </summary>
        public bool IsAuthAccount(String account)
        {
            return (m_authAccountSet.Count == 0 || m_authAccountSet.Contains(account));
        }

        /// <summary>
        /// Replaces any existing handle with a new one under the lock, resets the login flags, then
        /// connects. The login request itself is sent later from OnConnectEvent once the connection
        /// reports status 0.
        /// </summary>
        public IntPtr  Login(String userId, String passwd)
        {
            lock (m_lock)
            {
                m_loginID = userId;
                m_loginPasswd = passwd;

                if (m_imp != IntPtr.Zero)
                {
                    releaseLGDClient(m_imp);
                }
                m_isLogined = false;
                m_isAuthed = false;
                m_isKickout = false;

                if (m_imp == IntPtr.Zero)
                {
                    m_ConnectedEvent = new ConnectedEvent(OnConnectEvent);
                    m_MessageEvent = new MessageEvent(Dispatch);
                }

                m_imp = createLGDClient(m_ConnectedEvent, m_MessageEvent);
            }
            return connectToLGDServer(m_imp, ServerIp, ServerPort, Helper.GetResource<int>("BSEnabled", 0), Helper.GetResource<string>("ORG_ID"));
        }

        /// <summary>
        /// The result arrives as LGD_PASSWORD_UPDATE_RES and is reported through
        /// OnPasswordUpdateResult.
        /// </summary>
        public void ReqUpdatePasswd(String oldPasswd, String newPasswd)
        {
            SendMsgBuffer msgBuffer = new SendMsgBuffer(60416);
            msgBuffer.WriteString(oldPasswd);
            msgBuffer.WriteString(newPasswd);
            SendRequest(LGDMessage.LGD_PASSWORD_UPDATE_REQ, msgBuffer);
        }

        /// <summary>
        /// Sends an empty body; the reply fills ExtensionService.Current.NtfRight.
        /// </summary>
        public void ReqQueryRight()
        {
            SendMsgBuffer msgBuffer = new SendMsgBuffer(60416);
            SendRequest(LGDMessage.LGD_RIGHTS_REQ, msgBuffer);
        }


        /// <summary>
        /// Used by ExtensionService.SendEvent; the payload is the event type followed by the JSON
        /// text.
        /// </summary>
        public void SendEventReport(int eventType, String eventJson)
        {
            SendMsgBuffer msgBuffer = new SendMsgBuffer(60416);
            msgBuffer.WriteInt(eventType);
            msgBuffer.WriteString(eventJson);
            SendRequest(LGDMessage.LGD_EVENT_REPORT, msgBuffer);
        }

        /// <summary>
        /// Fields are written in parameter order, with isBuy as an int of 1 or 0.
        /// </summary>
        public void SendAlgoTradeReport(int stType, long stId, String tradeId, long tradeTime, int offset, bool isBuy, String code, double price, int vol, double amount)
        {
            SendMsgBuffer msgBuffer = new SendMsgBuffer(60416);
            msgBuffer.WriteInt(stType);
            msgBuffer.WriteLong(stId);
            msgBuffer.WriteString(tradeId);
            msgBuffer.WriteLong(tradeTime);
            msgBuffer.WriteInt(offset);
            msgBuffer.WriteInt(isBuy ? 1 : 0);
            msgBuffer.WriteString(code);
            msgBuffer.WriteDouble(price);
            msgBuffer.WriteInt(vol);
            msgBuffer.WriteDouble(amount);
            SendRequest(LGDMessage.LGD_EVENT_ALGO_TRADE, msgBuffer);
        }

        /// <summary>
        /// Checks length only, 6 to 16 characters inclusive; e.g. 5 characters fails and 16 passes.
        /// A null argument throws.
        /// </summary>
        public static bool IsValidPassword(String s)
        {
            return (s.Length >= 6 && s.Length <= 16);
        }

        /// <summary>
        /// A non-zero result from the native send is logged as a network failure; an exception is
        /// shown to the user with the message id instead of propagating.
        /// </summary>
        private void SendRequest(LGDMessage msgId, SendMsgBuffer msg)
        {
            try
            {

                if (sendLGDMessage(m_imp, (int)msgId, msg.DataSize, msg.Addr) != 0)
                {
                    Logger.WriteLog("发送消息[{0}]失败，请检查网络状态!", (int)msgId);
                }
            }
            catch (Exception ex)
            {
                Helper.showErrorMsg(String.Format("ID: {0}, exception: {1}", (int)msgId, ex.Message));
            }
        }

        /// <summary>
        /// Returns false only when the file is missing. If the file exists, true is returned even
        /// when decoding or parsing fails; the failure is logged, and fields set before it keep
        /// their new values.
        /// </summary>
        public bool Load()
        {
            if (!File.Exists(m_filePath))
            {
                return false;
            }

            try
            {
                using (FileStream fs = new FileStream(m_filePath, FileMode.Open, FileAccess.Read))
                using (StreamReader reader = new StreamReader(fs, Encoding.Default))
                {
                    fs.Seek(0, SeekOrigin.Begin);
                    // The file holds Base64 text of the JSON, decoded with Encoding.Default to
                    // match Save.
                    Byte[] jsonBuffer = Convert.FromBase64String(reader.ReadToEnd());
                    String jsonStr = Encoding.Default.GetString(jsonBuffer);

                    JObject json = JObject.Parse(jsonStr);

                    JToken value;
                    if (json.TryGetValue("login", out value))
                    {
                        UserID = value.Value<string>("id");
                        UserPasswd = value.Value<string>("passwd");
                    }

                    IsSave = json["save"].Value<bool>();

                    if (json.TryGetValue("server", out value))
                    {
                        ServerIp = value.Value<string>("ip");
                        ServerPort = value.Value<int>("port");
                    }
                }
            }
            catch
            {
                Logger.WriteLog("failed to read: {0}", m_filePath);
            }

            return true;
        }

        /// <summary>
        /// Writes the same Base64-encoded JSON that Load reads; credentials are included only when
        /// IsSave is true, and File.CreateText replaces any existing file.
        /// </summary>
        public void Save()
        {
            JObject json = new JObject();
            json["save"] = IsSave;
            if (IsSave)
            {
                JObject login = new JObject();
                login["id"] = UserID;
                login["passwd"] = UserPasswd;
                json["login"] = login;
            }
            JObject server = new JObject();
            server["ip"] = ServerIp;
            server["port"] = ServerPort;
            json["server"] = server;

            String jsonStr = json.ToString();
            jsonStr = Convert.ToBase64String(Encoding.Default.GetBytes(jsonStr));

            using (StreamWriter sw = File.CreateText(m_filePath))
            {
                sw.Write(jsonStr);
                sw.Flush();
                sw.Close();
            }
        }
    }
}
