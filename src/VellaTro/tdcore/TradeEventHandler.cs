/*
 * Maps account logon statuses, order statuses and signal events to sound files and hands each
 * file's path to SoundPlayer.Current.Player. Each SoundType value indexes m_soundPaths, and
 * GetSoundPath joins the application base directory, a sound subfolder and that file name.
 */
using System;
using VellaTro.utility;
using VellaTro.gdsyn.model;
using static VellaTro.dll.AlvofenDll;

namespace  VellaTro.tdcore
{
    public class TradeEventHandler
    {
        /// <summary>
        /// Members must stay in the same order as m_soundPaths because the numeric value is the
        /// array index; a new member with no name at the same position throws
        /// IndexOutOfRangeException.
        /// </summary>
        enum SoundType
        {
            ACT_DISCONNECTED = 0,
            ACT_CONNECTED,
            ACT_LOGIN_FAIL,
            ACT_SUBMIT_ORDER,
            ACT_ORDER_FAIL,
            ACT_CANCEL_ORDER,
            ACT_PART_TRADE,
            ACT_ALL_TRADE,
            ACT_RECV_GD,
            ACT_GD_FAIL,
            ACT_CHAT_MESSAGE,
        }

        static string[] m_soundPaths = new string[] {
            "disconnected", "connected", "login_fail", "submit_order", "order_fail", "cancel_order",
            "part_trade", "all_trade", "recv_gd", "gd_fail", "chat_message"
        };

        static int m_lastPlayTime = 0;

        private static string GetSoundPath(SoundType st)
        {
            // For ACT_CONNECTED this gives ApplicationBase followed by sound\connected; no file
            // extension is added.
            return string.Format("{0}sound\\{1}"
                , AppDomain.CurrentDomain.SetupInformation.ApplicationBase
                , m_soundPaths[(int)st]);
        }

        public static void OnAccountStatus(string accId, int status)
        {
            // Any status other than these three plays nothing.
            switch (status)
            {
                case (int)BQTD_LogonStatus.LOGON_STATUS_NONE:
                    OnDisconnected(accId);
                    break;
                case (int)BQTD_LogonStatus.LOGON_STATUS_TRADE:
                    OnConnected(accId);
                    break;
                case (int)BQTD_LogonStatus.LOGON_STATUS_FAIL:
                    OnLoginFail(accId);
                    break;
                default:
                    break;
            }
        }

        private static void OnConnected(string accId)
        {
            SoundPlayer.Current.Player(GetSoundPath(SoundType.ACT_CONNECTED));

        }

        private static void OnDisconnected(string accId)
        { 
            SoundPlayer.Current.Player(GetSoundPath(SoundType.ACT_DISCONNECTED));

        }

        private static void OnLoginFail(string accId)
        {
            SoundPlayer.Current.Player(GetSoundPath(SoundType.ACT_LOGIN_FAIL));
        }

        public static void OnOrderEvent(OrgOrderData order)
        {
            // Insert success and withdraw insert share the submit sound, and the three failure
            // statuses share order_fail; any other status is silent.
            switch ((BQFtdcOrderStatusType)order._data.status)
            {
                case BQFtdcOrderStatusType.OST_INSERT_SUCCESS:
                    SoundPlayer.Current.Player(GetSoundPath(SoundType.ACT_SUBMIT_ORDER));
                    break;
                case BQFtdcOrderStatusType.OST_WITHDRAW_INSERT:
                    SoundPlayer.Current.Player(GetSoundPath(SoundType.ACT_SUBMIT_ORDER));
                    break;
                case BQFtdcOrderStatusType.OST_INSERT_FAIL:
                case BQFtdcOrderStatusType.OST_WITHDRAW_FAIL:
                case BQFtdcOrderStatusType.OST_ALGO_FAIL:
                    SoundPlayer.Current.Player(GetSoundPath(SoundType.ACT_ORDER_FAIL));
                    break;
                case BQFtdcOrderStatusType.OST_CANCEL:
                    SoundPlayer.Current.Player(GetSoundPath(SoundType.ACT_CANCEL_ORDER));
                    break;
                case BQFtdcOrderStatusType.OST_PART_TRADED:
                    SoundPlayer.Current.Player(GetSoundPath(SoundType.ACT_PART_TRADE));
                    break;
                case BQFtdcOrderStatusType.OST_ALL_TRADED:
                    SoundPlayer.Current.Player(GetSoundPath(SoundType.ACT_ALL_TRADE));
                    break;
                default:
                    break;
            }
        }

        public static void OnRecvGDSignal(SignalOrder signalOrder)
        {
            SoundPlayer.Current.Player(GetSoundPath(SoundType.ACT_RECV_GD));
        }

        public static void OnGDFailed(SignalOrder signalOrder)
        {
            SoundPlayer.Current.Player(GetSoundPath(SoundType.ACT_GD_FAIL));
        }

        /// <summary>
        /// Allows a play only when more than two seconds have passed: with m_lastPlayTime 100, a
        /// call at 102 returns false, while one at 103 returns true and stores 103. As
        /// m_lastPlayTime starts at 0, the first call returns true once the current second exceeds
        /// 2.
        /// </summary>
        private static bool isEnableSound(SoundType type)
        {
            int cs = Helper.getCurrentSec();
            if ((cs - m_lastPlayTime) > 2)
            {
                m_lastPlayTime = cs;
                return true;
            }
            return false;           
        }
    }
}
