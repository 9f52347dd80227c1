/*
 * Three market data kinds in order: quote, depth and kline.
 */
namespace VellaTro.gateway
{
    public enum MarketDataType
    {
        QUOTE,DEPTH,KLINE
    }
}
