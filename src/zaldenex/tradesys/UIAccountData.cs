/*
 * The login states of a trading account as the per-account trading page tests them against
 * FutTradeAccount.LoginStatus. The values are the engine's logon codes (AlvofenDll.BQTD_LogonStatus).
 */
using VellaTro.dll;

namespace zaldenex.tradesys
{
    public static class UIAccountData
    {
        /// <summary>
        /// 与柜台断开
        /// </summary>
        public const int ACCSTATUS_DISCONNECTMD = (int)AlvofenDll.BQTD_LogonStatus.LOGON_STATUS_NONE;
        /// <summary>
        /// 登录错误（连续错误3次账号将被锁定）
        /// </summary>
        public const int ACCSTATUS_LOGIN_ERR3TIMES = (int)AlvofenDll.BQTD_LogonStatus.LOGON_STATUS_FAIL;
        /// <summary>
        /// 登录完成（结算单已确认），可交易
        /// </summary>
        public const int ACCSTATUS_SETTLEMENTCONFIRMED = (int)AlvofenDll.BQTD_LogonStatus.LOGON_STATUS_TRADE;
    }
}
