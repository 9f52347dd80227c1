/*
 * Six open and close choices for chasing price, two of them automatic.
 */
namespace zaldenex.core
{
    /// <summary>
    /// 追价交易模式
    /// </summary>
    public enum MarketPriceTradeType
    {
        AUTO_CLOSE_YESTODAY_FIRST, AUTO_CLOSE_TODAY_FIRST, OPEN, CLOSE, CLOSE_YESTODAY, CLOSE_TODAY       
    }


}
