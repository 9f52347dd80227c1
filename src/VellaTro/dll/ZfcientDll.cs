/*
 * Binds to the native client library for connecting, logging in and exchanging numbered messages.
 * It also defines the message, error and report codes and the bit tests used on status integers.
 * InitClient must run first: it registers the receive and connection-status callbacks with the
 * library and then connects. Requests go out through SendRequest, which hands the library a
 * message id plus a buffer's address and length. Replies and notifications come back through the
 * registered receive callback using the same MessageID numbering.
 */
using VellaTro.utility;
using WPFDevelopers.Minimal.Controls;
using Newtonsoft.Json;
using System;
using System.Runtime.InteropServices;
using System.Windows;

namespace VellaTro.dll
{
    public class ZfcientDll
    {
        /// <summary>
        /// The DllImport attributes below spell the library name out literally, so renaming it
        /// means changing each of them as well as this constant.
        /// </summary>
        public const string DLL_NAME = "zfclientlib.dll";

        /// <summary>
        /// These static references keep the registered delegates reachable; without them the
        /// garbage collector could free a delegate that native code still calls.
        /// </summary>
        private static RecvDataCallBack m_RecvDataCallBack = null;
        private static ConnectStatusCallBack m_ConnectStatusCallBack = null;

        [DllImport("zfclientlib.dll")]
        public static extern bool initClient(string ip, int port, int useBS, string origin);
        [DllImport("zfclientlib.dll")]
        public static extern void relaseClient();

        /// <summary>
        /// The layout must match the native struct exactly: an int, then an inline ANSI buffer of
        /// 128 chars, which leaves at most 127 characters of message text before the terminator.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct ErrorResult
        {
            public int errId;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string errMsg;
        }

        [DllImport("zfclientlib.dll")]
        public static extern ref ErrorResult getLastErrorInfo();

        [DllImport("zfclientlib.dll")]
        public static extern int login(long uId, string passwd, int clientId, string clientVer);

        [DllImport("zfclientlib.dll")]
        public static extern long getRequestId();

        [DllImport("zfclientlib.dll")]
        public static extern int sendMessage(int msgId, int msgLen, IntPtr msg);

        [DllImport("zfclientlib.dll")]
        public static extern void regRecvDataCallBack(RecvDataCallBack callback);

        [DllImport("zfclientlib.dll")]
        public static extern void regConnectStatusCallBack(ConnectStatusCallBack callback);

        // messageID
        public enum MessageID
        {
            /// <summary>
            /// These values are passed as int to sendMessage and arrive as msgId in the receive
            /// callback, so each one must keep the number the library uses.
            /// </summary>
            MSG_REGISTRY_USER = 0x01,
            MSG_UPDATE_USER = 0x02,
            MSG_UPDATE_PASSWD = 0x03,
            MSG_LOGIN = 0x04,
            MSG_LOGIN_KICKOUT_NTF = 0x05,

            MSG_GET_SELF_DATA = 0x06,

            MSG_GET_FRIEND_LIST = 0x07,
            MSG_ADD_FRIEND = 0x08,
            MSG_ADD_FRIEND_NTF = 0x09,

            MSG_ADD_FRIEND_CHECK = 0x0A,
            MSG_ADD_FRIEND_CHECK_NTF = 0x0B,
            MSG_DEL_FRIEND = 0x0C,
            MSG_DEL_FRIEND_NTF = 0x0D,

            MSG_GET_ROOM_LIST = 0x0E,
            MSG_GET_ROOM_INFO = 0x0F,
            MSG_CREATE_ROOM = 0x10,

            MSG_UPDATE_ROOM = 0x11,
            MSG_UPDATE_ROOM_NTF = 0x12,

            MSG_UPDATE_ROOM_AFFICHE = 0x13,
            MSG_UPDATE_ROOM_AFFICHE_NTF = 0x14,

            MSG_JOIN_ROOM = 0x15,
            MSG_JOIN_ROOM_NTF = 0x16,

            MSG_JOIN_ROOM_CHECK = 0x17,
            MSG_JOIN_ROOM_CHECK_NTF = 0x18,
            MSG_JOIN_ROOM_MEMBER_NTF = 0x19,

            MSG_EXIT_ROOM = 0x1A,
            MSG_EXIT_ROOM_NTF = 0x1B,

            MSG_ROOM_KICKOUT_MEMBER = 0x1C,
            MSG_ROOM_KICKOUT_MEMBER_NTF = 0x1D,

            MSG_ROOM_BAN_SPEAK = 0x1E,
            MSG_ROOM_BAN_SPEAK_NTF = 0x1F,
            MSG_ROOM_ENABLE_SPEAK = 0x20,
            MSG_ROOM_ENABLE_SPEAK_NTF = 0x21,

            MSG_FRIEND_CHAT = 0x22,
            MSG_FRIEND_CHAT_NTF = 0x23,
            MSG_FRIEND_CHAT_QRY = 0x24,
            MSG_FRIEND_CHAT_DEL = 0x25,
            MSG_FRIEND_CHAT_DEL_NTF = 0x26,

            MSG_ROOM_CHAT = 0x27,
            MSG_ROOM_CHAT_NTF = 0x28,
            MSG_ROOM_CHAT_QRY = 0x29,
            MSG_ROOM_CHAT_DEL = 0x2A,
            MSG_ROOM_CHAT_DEL_NTF = 0x2B,

            MSG_ROOM_CHAT_ENTER_NTF = 0x2C,
            MSG_ROOM_CHAT_EXIT_NTF = 0x2D,

            MSG_ROOM_MEMBER_ONLINE_SET = 0x2E,
            MSG_TRADE_REPORT_PUBLISH = 0x2F,

            MSG_NEW_REPORT_NTF = 0x30,

            MSG_DEL_REPORT = 0x31,
            MSG_DEL_REPORT_NTF = 0x32,
            MSG_VISIT_REPORT = 0x33,

            MSG_QRY_REPORT_LIST = 0x34,

            MSG_POSITION_SHARE = 0x35,
            MSG_POSITION_SHARE_NTF = 0x36,

            MSG_POSITION_SHARE_DEL = 0x37,
            MSG_POSITION_SHARE_DEL_NTF = 0x38,
            MSG_POSITION_SHARE_UPDATE = 0x39,
            MSG_POSITION_SHARE_UPDATE_NTF = 0x3A,
            MSG_POSITION_SHARE_QRY = 0x3B,

            MSG_POSITION_SHARE_MONEY_UPDATE = 0x3C,
            MSG_POSITION_SHARE_MONEY_UPDATE_NTF = 0x3D,

            MSG_GDRECORD_QRY = 0x3E,
            MSG_GDRECORD_QRY_RES = 0x3F,
            MSG_GDRECORD_QRY_OF_SERVER = 0x40,
            MSG_GDRECORD_NTF = 0x41,

            MSG_SIGNAL_REPORT = 0x42,
            MSG_SIGNAL_REPORT_UPDATE = 0x43,

            MSG_SIGNAL_ORDER_REPORT = 0x44,
            MSG_SIGNAL_ORDER_REPORT_UPDATE = 0x45,

            MSG_QRY_SIGNAL_ORDER_REPORT = 0x46,

            MSG_ENTER_ROOM = 0x47,

            MSG_MOBILE_LOGIN_NTF = 0x48,
            MSG_MOBILE_LOGOUT_NTF = 0x49,

            MSG_SYSTEM_MESSAGE_NTF = 0x4A,
            MSG_ROOM_MESSAGE_NTF = 0x4B,


            MSG_GET_SERVICE_ADDRESS = 0x4C,
            MSG_SP_STRATEGY_SIGNAL = 0x4D,
            MSG_SP_STRATEGY_DEL = 0x4E,

            MSG_SP_STRATEGY_DEL_FROM_ROOM = 0x4F,

            MSG_SIGNAL_ORDER_REPORT_V2 = 0x50,
            MSG_SIGNAL_ORDER_REPORT_UPDATE_V2 = 0x51,

            MSG_STRATEGY_ORDER_REPORT = 0x52,
            MSG_STRATEGY_ORDER_REPORT_UPDATE = 0x53,

            MSG_TRADE_REPORT_FILE_PUBLISH = 0x54,
            MSG_MEMBER_UPDATE_NTF = 0x55,

            MSG_PRIVATE_REPORT_FILE_PUBLISH = 0x56,

            MSG_MEMBER_EXTRA_PROPERTY = 0x57,
            MSG_MEMBER_EXTRA_PROPERTY_UPDATE = 0x58,
            MSG_MEMBER_EXTRA_PROPERTY_UPDATE_NTF = 0x59,

            MSG_SEND_TRADE_SIGNAL = 0x5A,
            MSG_SEND_TRADE_SIGNAL_NTF = 0x5B,
            ADMIN_ADD_FRIEND_NTF = 0x5C,

            MSG_UPDATE_FRIEND = 0x5D,
        }
        // errorID
        public enum ErrorID
        {
            /// <summary>
            /// Error codes are plain ints; ErrorInfo keeps ErrNo as int, so comparing against these
            /// needs a cast.
            /// </summary>
            ERR_VERSION_INVALID = 100,
            ERR_LOGIN_USER_NOT_EXIST = 101,
            ERR_LOGIN_PASSWD_ERROR = 102,

            ERR_EXIST_FRIEND_ERROR = 103,

            ERR_APPLY_NOT_EXIST = 104,

            ERR_NOT_EXIST_ROOM = 105,
            ERR_ROOM_IS_FULL = 106,
            ERR_ROOM_EXIST_MEMBER = 107,
            ERR_USER_CHAT_BANNED = 108,

            ERR_FRIEND_NOT_EXIST_ERROR = 109,

            ERR_CANCEL_CHAT_TIMEOUT = 110,

            ERR_NOT_IN_ROOM = 111,

            ERR_NOT_EXIT_ROOM_WITH_OWNER = 112,

            ERR_NO_RIGHT = 113,

            ERR_NOT_BANSPEAK_FOR_SELF = 114,

            ERR_USER_FORBID_ADD_FRIEND = 115,

            ERR_NO_EXIST_REPORT = 116,

            ERR_NO_EXIST_RESOURCE = 117,

            ERR_ACCOUNT_EXPIRE = 118,
        }
        // 文档类型
        public enum ReportDocType
        {
            /// <summary>
            /// The values are sparse (1, 3, 10), so they cannot be treated as indexes or walked by
            /// counting.
            /// </summary>
            REPORT_SYSTEM = 1,
            REPORT_DOC_FILE = 3,
            REPORT_DOC_PDF = 10, //PDF报告
        }

        public class ErrorInfo
        {
            public int ErrNo;
            public string ErrMsg;
            /// <summary>
            /// Reads an int and then a string, in that order; the fields must come off the buffer
            /// in the same order the payload lays them out.
            /// </summary>
            public ErrorInfo(RecvMsgBuffer msg)
            {
                this.ErrNo = msg.ReadInt();
                this.ErrMsg = msg.ReadString();
            }
            public bool IsError
            {
                get
                {
                    // Only zero means success; any other code, including a negative one, counts as
                    // an error.
                    return this.ErrNo != 0;
                }
            }
        }

        /// <summary>
        /// Both callbacks use Cdecl, which must match how the native library calls them, or the
        /// stack is left unbalanced after each call.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void ConnectStatusCallBack(int status);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void RecvDataCallBack(int msgId, int msgLen, IntPtr msg);

        public static bool InitClient(string ip, int port, ConnectStatusCallBack connectCallBack, RecvDataCallBack callBack)
        {
            // Both callbacks are registered before initClient is called, so status or data
            // reported while connecting already has a handler.
            m_RecvDataCallBack = callBack;
            regRecvDataCallBack(m_RecvDataCallBack);

            m_ConnectStatusCallBack = connectCallBack;
            regConnectStatusCallBack(m_ConnectStatusCallBack);
            // A missing BSEnabled resource falls back to 0 for useBS; ORG_ID is read with no
            // fallback given.
            return initClient(ip, port, Helper.GetResource<int>("BSEnabled", 0), Helper.GetResource<string>("ORG_ID"));
        }

        // 发送消息
        public static void SendRequest(MessageID msgId, SendMsgBuffer msg)
        {
            try
            {
                // Any non-zero return from sendMessage is treated as a failed send; the message is
                // not retried and the error is only shown to the user.
                if (sendMessage((int)msgId, msg.DataSize, msg.Addr) != 0)
                {
                    Helper.showErrorMsg("发送数据失败，请检查网络状态!");
                    return;
                }
            }
            catch (Exception e)
            {
                // Exceptions, such as a DllNotFoundException when the library cannot be loaded,
                // are shown with the numeric id; for example, MSG_ROOM_CHAT appears as "ID: 39".
                Helper.showErrorMsg(string.Format("ID: {0}, exception: {1}", (int)msgId, e.Message));
            }
        }

        // 是否领航室
        public static bool IsPrivilegeRoomMode(int status)
        {
            // Tests bit value 2: a status of 6 (binary 110) returns true, and 5 (binary 101)
            // returns false.
            return (status & 2) == 2;
        }

        // 是否发报告
        public static bool HasSendReportRight(int status)
        {
            // Tests bit value 4: a status of 5 returns true, and 3 returns false.
            return (status & 4) == 4;
        }

        // 是否拒绝进入房间
        public static bool IsRefuseEnterRoom(int status)
        {
            // Tests bit value 8 and ignores all other bits, so 9 and 8 both return true.
            return (status & 8) == 8;
        }

        // 是否访客
        public static bool IsRoomGuest(int status)
        {
            // Tests bit value 0x10 (16): a status of 0x18 returns true here and also from
            // IsRefuseEnterRoom.
            return (status & 0x10) == 0x10;
        }

        // 是否虚户
        public static bool IsVirUser(int status)
        {
            // Uses the same mask 2 as IsPrivilegeRoomMode, so any value with that bit set passes
            // both tests.
            return (status & 2) == 2;
        }

        // 是否禁言
        public static bool IsForbidSpeak(int status)
        {
            // Tests the lowest bit, so any odd status counts as forbidden to speak.
            return (status & 1) == 1;
        }

        // 设置禁言状态
        public static int SetForbidSpeak(int status)
        {
            // Setting the lowest bit is idempotent: 4 becomes 5, and 5 stays 5.
            return status | 1;
        }

        // 允许发言
        public static int EnableSpeak(int status)
        {
            // Clears only the lowest bit and keeps every other flag: 7 becomes 6, and 6 stays 6.
            return status & ~1;
        }
    }
}
