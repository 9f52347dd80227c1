/*
 * Run states of a strategy-server instance (grid, condition algo) as the engine reports them in
 * the int Status: 1 running or paused, 2 terminated (see ConditionAlgo); settings that the engine
 * holds may change only while the instance does not run.
 */
namespace zaldenex.ui_algo
{
    public static class BQOrderState
    {
        /// <summary>
        /// 未运行 / 已停止
        /// </summary>
        public const int Stopped = 0;
        /// <summary>
        /// 已终止
        /// </summary>
        public const int Deleted = 2;
    }
}
