/*
 * Holds per-order guard settings and a display converter. The settings use Newtonsoft.Json in
 * opt-in mode, so only members tagged JsonProperty are written, and IsValid is computed rather
 * than stored. FollowPriceTypeConverter is a one-way WPF binding converter that turns a
 * price-following mode into its label.
 */
using Newtonsoft.Json;
using System;
using System.Windows.Data;

namespace VellaTro.gdsyn.model
{
    [JsonObject(MemberSerialization.OptIn)]
    public class GDGuardModel
    {
        /// <summary>
        /// The first member is 0 and the rest take 1 to 4 in order; these numbers matter because
        /// the converter casts the bound value through int.
        /// </summary>
        public enum FollowPriceType
        {
            UNKOWN = 0,   // 不追单
            LIMIT_PRICE,  // 跟限价
            LAST_PRICE,   // 跟最新价
            DUI_PRICE,    // 对价
            ANY_PRICE     // 随意价格
        }
        [JsonProperty]
        public int CancelByTimeout { get; set; }
        [JsonProperty]
        public int CancelByPriceTick { get; set; }
        [JsonProperty]
        public int OrderModeCancelTimeout { get; set; }
        [JsonProperty]
        public int RetryTimes { get; set; }
        [JsonProperty]
        public int OrderTimeout { get; set; }
        [JsonProperty]
        public FollowPriceType OrderPriceType { get; set; }
        [JsonProperty]
        public int AddPriceTick { get; set; }
        /// <summary>
        /// True when any cancel rule is active: a positive timeout, a positive tick distance, or an
        /// order-mode timeout of zero or more. With the constructor defaults (0, 0, -1) it is
        /// false, and setting OrderModeCancelTimeout to 0 alone makes it true.
        /// </summary>
        public bool IsValid
        {
            get
            {
                return this.CancelByTimeout > 0 || this.CancelByPriceTick > 0 || this.OrderModeCancelTimeout >= 0;
            }
        }

        public GDGuardModel()
        {
            // -1 switches the order-mode timeout off, because IsValid already counts 0 as active.
            OrderModeCancelTimeout = -1;
        }

        /// <summary>
        /// Copies every serialized field from src into this instance, so existing references to
        /// this object see the new values; src must not be null.
        /// </summary>
        public void CopyFrom(GDGuardModel src)
        {
            this.CancelByTimeout = src.CancelByTimeout;
            this.CancelByPriceTick = src.CancelByPriceTick;
            this.OrderModeCancelTimeout = src.OrderModeCancelTimeout;
            this.RetryTimes = src.RetryTimes;
            this.OrderTimeout = src.OrderTimeout;
            this.OrderPriceType = src.OrderPriceType;
            this.AddPriceTick = src.AddPriceTick;
        }
    }

    public class FollowPriceTypeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value is unboxed to int before the enum cast, so a bound int property and a
            // bound enum property map the same way.
            var val = (GDGuardModel.FollowPriceType) (int)value;
            switch(val)
            {
                case GDGuardModel.FollowPriceType.LIMIT_PRICE: return "限价";
                case GDGuardModel.FollowPriceType.LAST_PRICE: return "最新价";
                case GDGuardModel.FollowPriceType.DUI_PRICE: return "对价";
                case GDGuardModel.FollowPriceType.ANY_PRICE: return "市价";
                // Any number outside 1 to 4, including UNKOWN (0), gets this label.
                default: return "不追单";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
