/*
 * Counter families the trading account tab tells apart: a foreign-market (外盘) account, added
 * through FAccountAddWnd on the ZFT counter, gets the TradeAccountPanelWP page.
 */
using VellaTro.dll;

namespace zaldenex.tradesys
{
    public enum ECounterType
    {
        /// <summary>
        /// 外盘柜台
        /// </summary>
        WP = (int)AlvofenDll.COUNTER_TYPE.ZFT,
    }
}
