/*
 * Display form of a grid's direction (GridInstDirectionConverter): sell levels above the mid only,
 * buy levels below it only, or both. The values match EM_DIRECTION (LONG, SHORT, DOUBLE), so
 * GridInstA.Direction converts straight to it.
 */
namespace zaldenex.ui_algo.grid_a
{
    public enum GridInstDirection
    {
        OnlySell = 1,
        OnlyBuy = 2,
        TwoWay = 3,
    }
}
