/*
 * Login states of a trading account as the account pages test them against
 * FutTradeAccount.LoginStatus; the values are the engine's logon codes (BQTD_LogonStatus).
 */
using VellaTro.dll;

namespace zaldenex.core
{
    public static class AccountLogin
    {
        public static class State
        {
            /// <summary>
            /// 连接断开
            /// </summary>
            public const int CONNECTERR = (int)AlvofenDll.BQTD_LogonStatus.LOGON_STATUS_NONE;
            /// <summary>
            /// 登录错误
            /// </summary>
            public const int LOGINERR = (int)AlvofenDll.BQTD_LogonStatus.LOGON_STATUS_FAIL;
            /// <summary>
            /// 已登录，可交易
            /// </summary>
            public const int LOGINED = (int)AlvofenDll.BQTD_LogonStatus.LOGON_STATUS_TRADE;
        }
    }
}
