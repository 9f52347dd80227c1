namespace VellaTro.dll
{
    public enum AlgoExecStatus
    {
        /// <summary>
        /// 初始化
        /// </summary>
        IN_READY,
        /// <summary>
        /// 运行中
        /// </summary>
        IN_RUNNING,
        /// <summary>
        /// 盈利平仓中
        /// </summary>
        IN_OPEN_WITH_PROFIT,
        /// <summary>
        /// 亏损平仓中
        /// </summary>
        IN_OPEN_WITH_LOSS,
        /// <summary>
        /// 止盈平仓中
        /// </summary>
        IN_STOP_PROFIT,
        /// <summary>
        /// 止损平仓中
        /// </summary>
        IN_STOP_LOSS,
        /// <summary>
        /// 已撤单
        /// </summary>
        IN_CANCEL,
        /// <summary>
        /// 已暂停
        /// </summary>
        IN_PAUSE,
        /// <summary>
        /// 平仓完成
        /// </summary>
        IN_COMPLETED,
        /// <summary>
        /// 平仓失败
        /// </summary>
        IN_FAILED,
    }

    /// <summary>
    /// Status code the engine reports for a client algo, as the models read it (UIAlgoEX,
    /// UIMUA3Algo: 2 完成, 3 停止, 4 暂停); AlgoBase.ToDisplayStatus maps it for the list.
    /// </summary>
    enum AlgoStatus
    {
        ALGO_READY,
        /// <summary>
        /// 就绪: created, not yet started (the status an editor gives a new algo)
        /// </summary>
        ALGO_INIT = ALGO_READY,
        ALGO_RUNNING,
        ALGO_END,
        ALGO_CANCEL,
        ALGO_PAUSE
    }

    public enum AlgoType
    {
        /// <summary>
        /// 委托类策略
        /// </summary>
        ALGO_ORDER = 1,
        /// <summary>
        /// 组合类策略
        /// </summary>
        ALGO_DLEG,
        /// <summary>
        /// 趋势类策略
        /// </summary>
        ALGO_TREND,
        /// <summary>
        /// 均值类策略
        /// </summary>
        ALGO_REVERSION,
        /// <summary>
        /// 移动类策略
        /// </summary>
        ALGO_MOVE,
        /// <summary>
        /// 单品种双向策略
        /// </summary>
        ALGO_UA1,
        /// <summary>
        /// 组合品种双向交易策略
        /// </summary>
        ALGO_UA3,
        /// <summary>
        /// 组合条件运行策略
        /// </summary>
        ALGO_SHIKAR,
        /// <summary>
        /// 多代码加权价差策略
        /// </summary>
        ALGO_FLEX
    }

    public enum CounterType
    {
        /// <summary>
        /// CTPOrder通道
        /// </summary>
        COUNTER_CTP,
        /// <summary>
        /// 快牛通道
        /// </summary>
        COUNTER_KN,
        /// <summary>
        /// 瑞航通道
        /// </summary>
        COUNTER_RH,
        /// <summary>
        /// 极星通道
        /// </summary>
        COUNTER_XGJ,
        /// <summary>
        /// 牛股简通道
        /// </summary>
        COUNTER_NGJ,
        /// <summary>
        /// 极星杰超
        /// </summary>
        COUNTER_ESTAP,
        COUNTER_OPENCTP,
    }

    public enum OrderOffset
    {
        /// <summary>
        /// 开仓
        /// </summary>
        OPEN,
        /// <summary>
        /// 平仓
        /// </summary>
        CLOSE,
        /// <summary>
        /// 平今
        /// </summary>
        CLOSE_TODAY,
    }

    public enum OrderPriceType
    {
        /// <summary>
        /// 限价委托
        /// </summary>
        LIMIT_PRICE,
        /// <summary>
        /// 对方报价
        /// </summary>
        DUI_PRICE,
        /// <summary>
        /// 任意价
        /// </summary>
        ANY_PRICE,
        /// <summary>
        /// 最新价
        /// </summary>
        LAST_PRICE,
        /// <summary>
        /// 自我委托
        /// </summary>
        OUR_PIRCE,
    }

    public enum OrderStatus
    {
        /// <summary>
        /// 未知状态
        /// </summary>
        ORDER_UNKOWN_STATUS,
        /// <summary>
        /// 拒绝，CTP本地检查拒绝
        /// </summary>
        ORDER_INSERT_ERR_CTP,
        /// <summary>
        /// 拒绝，交易所检查拒绝
        /// </summary>
        ORDER_INSERT_ERR_EXCH,
        /// <summary>
        /// 拒绝，券商拒绝
        /// </summary>
        ORDER_INSERT_ERR_REJECT,
        /// <summary>
        /// 已经提交
        /// </summary>
        ORDER_INSERT_SUBMIT,
        /// <summary>
        /// 已经接受，CTP本地交易所已经接受
        /// </summary>
        ORDER_INSERT_ACCEPT,
        /// <summary>
        /// 撤单成功
        /// </summary>
        ORDER_CANCEL_SUCESS,
        /// <summary>
        /// 部分成交
        /// </summary>
        ORDER_TRADE_PART,
        /// <summary>
        /// 完全成交
        /// </summary>
        ORDER_TRADE_ALL,
        // 跟单(gdsyn)使用的名称，与上面的状态相同
        ORDER_STATUS_SUCCEED = ORDER_INSERT_SUBMIT,
        ORDER_STATUS_QUEUEING = ORDER_INSERT_ACCEPT,
        ORDER_STATUS_CANCELED = ORDER_CANCEL_SUCESS,
        ORDER_STATUS_PARTED = ORDER_TRADE_PART,
        ORDER_STATUS_PENDING = ORDER_TRADE_ALL,
    }

    public enum ProductClass
    {
        Futures = 1,
        Options = 2,
        Combination = 3,
        Spot = 4,
        EFP = 5,
        SpotOption = 6,
    }

}
