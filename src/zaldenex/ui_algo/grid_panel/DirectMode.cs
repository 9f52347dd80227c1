/*
 * Three modes, NULL_MODE, ONT_WAY_MODE and ALL_WAY_MODE, valued 0, 1, 2.
 */
namespace zaldenex.ui_algo.grid_panel
{
    public enum DirectMode
    {
        NULL_MODE,
        ONT_WAY_MODE,
        ALL_WAY_MODE
    }
}
