/*
 * Kinds of market-data subscription, the second argument of AlvofenDll.subscribe (callers also
 * pass the plain 1).
 */
namespace VellaTro.dll
{
    public static class CSubscribeType
    {
        /// <summary>
        /// 基本行情（最新价、买卖一档）
        /// </summary>
        public const int SUBSCRIBE_BASE = 1;
    }
}
