/*
 * Holds one fixed-step grid's settings: a mid price, and for each side (up and down) a width, a
 * step per level, a per-level close profit and a position limit. ParseFromJson fills all of them
 * from one JSON object. UpLevelCount and DownLevelCount derive the level count for each side from
 * width and step, so they only mean something once the widths and steps are set.
 */
using VellaTro.utility;
using Newtonsoft.Json.Linq;

namespace zaldenex.ui_algo.grid_object
{
    /// <summary>
    /// 定步长网格梯度层面参数
    /// </summary>
    public class FixedStepLevelParam
    {
        /// <summary>
        /// 中间值
        /// </summary>
        public double PriceMidValue { get; set; }
        /// <summary>
        /// 上方的网格宽度
        /// </summary>
        public double PriceWidthUP { get; set; }
        /// <summary>
        /// 下方的网格宽度
        /// </summary>
        public double PriceWidthDOWN { get; set; }
        //------------------------------------------------------
        /// <summary>
        /// 上方的网格每格距离（单位价格），最后用int强制转换计算网格层数
        /// </summary>
        public double PriceUnitUP { get; set; }
        /// <summary>
        /// 下方的网格每格距离（单位价格），最后用int强制转换计算网格层数
        /// </summary>
        public double PriceUnitDOWN { get; set; }
        //-----------------------------------------------------------
        /// <summary>
        /// 上方的，每个网格的单边盈利（用于平仓）
        /// </summary>
        public double CloseProfitUP { get; set; }
        /// <summary>
        /// 下方的，每个网格的单边盈利（用于平仓）
        /// </summary>
        public double CloseProfitDOWN { get; set; }
        /// <summary>
        /// 持仓限制主要用于单边上涨下跌行
        /// </summary>
        public int VolTimesUP { get; set; }
        /// <summary>
        /// 下方的持仓限制，主要是用于单边下跌场景下
        /// </summary>
        public int VolTimesDOWN { get; set; }
        /// <summary>
        /// 上方的网格层数
        /// </summary>
        public int UpLevelCount
        {
            get
            {
                // The negated test also returns 0 for a NaN width, since NaN > 0 is false, as well
                // as for zero or negative widths.
                if (!(PriceWidthUP > 0))
                    return 0;
                // The int cast truncates toward zero, so a partial last step is dropped: width 10
                // with step 3 gives 3.33, which becomes 3 levels.
                return (int)(PriceWidthUP / PriceUnitUP);
            }
        }
        /// <summary>
        /// 下方的网格层数
        /// </summary>
        public int DownLevelCount
        {
            get
            {
                if (!(PriceWidthDOWN > 0))
                    return 0;
                return (int)(PriceWidthDOWN / PriceUnitDOWN);
            }
        }
        /// <summary>
        /// 解析定步长网格层面参数
        /// </summary>
        /// <param name="jo"></param>
        public void ParseFromJson(JObject jo)
        {
            // Each key is read by its camelCase name. The up side and the down side are read as
            // separate groups, and each feeds its own level count.
            PriceMidValue = jo["priceMidValue"].Value<double>();
            //---------------------------------------
            PriceWidthUP = jo["priceWidthUP"].Value<double>();
            PriceUnitUP = jo["priceUnitUP"].Value<double>();
            CloseProfitUP = jo["closeProfitUP"].Value<double>();
            VolTimesUP = jo["volTimesUP"].Value<int>();
            //---------------------------------------
            PriceWidthDOWN = jo["priceWidthDOWN"].Value<double>();
            PriceUnitDOWN = jo["priceUnitDOWN"].Value<double>();
            CloseProfitDOWN = jo["closeProfitDOWN"].Value<double>();
            VolTimesDOWN = jo["volTimesDOWN"].Value<int>();
        }
    }
}
