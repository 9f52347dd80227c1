namespace zaldenex.ui_algo.gird_panel
{
    public enum DirectMode
    {
        NULL_MODE,
        ONT_WAY_MODE,
        ALL_WAY_MODE
    }
}
