/*
 * Direction of a grid strategy as GridInstA.Direction stores it: only the levels above the mid
 * price (LONG), only those below it (SHORT), or both (DOUBLE).
 */
namespace zaldenex.ui_algo.grid_object
{
    public enum EM_DIRECTION
    {
        LONG = 1,
        SHORT = 2,
        DOUBLE = 3,
    }
}
