namespace VellaTro.gdsyn
{
    public enum GDCloseFirstMode
    {
        NO_FIRST,
        CLOSE_YESTODAY_FIRST,
        CLOSE_FIRST
    }

    public enum SignalSourceType
    {
        /// <summary>
        /// 委托信号同步
        /// </summary>
        SIGNAL_OF_ORDER,
        /// <summary>
        /// 成交信号同步
        /// </summary>
        SIGNAL_OF_TRADE,
        /// <summary>
        /// 委托成交信号同步
        /// </summary>
        SIGNAL_OF_ORDER_TRADE
    }
}
