/*
 * The trade direction a selection on the trading page asks the order entry to prepare, handed to
 * SubmitPanel.selectInstrument together with the instrument code.
 */
namespace zaldenex
{
    public enum UIDirection
    {
        /// <summary>
        /// 开仓：选中合约后以默认手数准备开仓
        /// </summary>
        TODIRECTION_OPEN,
    }
}
