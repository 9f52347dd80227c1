/*
 * One resting order on a price-ladder row: its order id and the volume still unfilled.
 */
namespace zaldenex.core
{
    public class PriceOrderValue
    {
        /// <summary>
        /// 委托编号
        /// </summary>
        public long OrdId { get; set; }

        /// <summary>
        /// 未成交量
        /// </summary>
        public int Vol { get; set; }
    }
}
