/*
 * Constants of the client algos: open/close flag of an algo order, the display status points the
 * editors test, and the commands for one unit of an algo position.
 */
namespace VellaTro.tdcore
{
    /// <summary>
    /// 开平标志, same codes as OrderOffset.
    /// </summary>
    public enum ZFOffsetFlag
    {
        ZF_OFS_OPEN = 0,
        ZF_OFS_CLOSE = 1,
        ZF_OFS_CLOSE_TODAY = 2,
    }

    /// <summary>
    /// Display status codes of AlgoBase.Status as the models set them: 0 before the engine starts
    /// the algo, 1 once triggered/running, 7 when the engine reports it completed.
    /// </summary>
    public enum ALGO_STATUS
    {
        INIT = 0,
        TRIGGERRED = 1,
        COMPLETED = 7,
    }

    /// <summary>
    /// Command sent with AlvofenDll.changeAlgoUnit for one position unit of an algo.
    /// </summary>
    public enum AlgoUnitComdType
    {
        /// <summary>
        /// 委托平仓
        /// </summary>
        PUT_ORDER = 0,
        /// <summary>
        /// 弃委托
        /// </summary>
        CHANGE_TO_INACTIVE = 1,
    }
}
