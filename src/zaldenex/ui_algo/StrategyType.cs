/*
 * Strategy type codes: dual-track 100 and 101, condition 102, grid 200.
 */
namespace zaldenex.ui_algo
{
    public enum StrategyType
    {
        DUALTRACK_SINGLE_TYPE = 100,
        DUALTRACK_COMB_TYPE = 101,
        COND_ALGO_TYPE = 102,
        GRID_INST_A_FIXED = 200,
    }
}
