/*
 * Lists six confirmation kinds, such as order submit and position close.
 */
namespace VellaTro.configure
{
    public enum ConfirmType
    {
        ORDER_SUBMIT,
        POSITION_CLOSE,
        ALGO_CLOSE_ALL,
        ALGO_CLOSE_PROFIT,
        INVESTOR_CONFIRM,
        SOUND_CONFIRM
    }
}
