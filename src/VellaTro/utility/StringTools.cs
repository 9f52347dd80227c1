/*
 * Conversions between the text of input boxes and numbers: tolerant parsing (bad or empty text
 * gives 0) and plain number and cash formatting.
 */
using System;
using System.Globalization;

namespace VellaTro.utility
{
    public static class StringTools
    {
        /// <summary>
        /// Without trailing zeros, e.g. 3500.50 gives "3500.5"; an absent price (DBL_MAX) gives "".
        /// </summary>
        public static string ToString(double value)
        {
            if (double.IsNaN(value) || double.IsInfinity(value) || value == double.MaxValue || value == double.MinValue)
            {
                return "";
            }
            return value.ToString("0.##########", CultureInfo.InvariantCulture);
        }

        public static string ToString(int value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A count: a non-negative whole number, else 0 (so "-3", "2.5" and "" all give 0).
        /// </summary>
        public static int ToInt(string text)
        {
            int ret;
            if (!string.IsNullOrWhiteSpace(text)
                && int.TryParse(text.Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out ret))
            {
                return ret;
            }
            return 0;
        }

        /// <summary>
        /// A signed value: any whole number, with sign; decimal text is cut to its whole part
        /// ("-2.7" gives -2); anything else gives 0.
        /// </summary>
        public static int ToInt2(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return 0;
            }
            int ret;
            if (int.TryParse(text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out ret))
            {
                return ret;
            }
            double d;
            if (double.TryParse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out d)
                && d >= int.MinValue && d <= int.MaxValue)
            {
                return (int)d;
            }
            return 0;
        }

        public static double ToDouble(string text)
        {
            double ret;
            if (!string.IsNullOrWhiteSpace(text)
                && double.TryParse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out ret))
            {
                return ret;
            }
            return 0;
        }

        /// <summary>
        /// Cash with thousands separators and two decimals, e.g. 12345.6 gives "12,345.60".
        /// </summary>
        public static string DoubleToCash(double value)
        {
            return Helper.NOR_VALUE(value).ToString("N2", CultureInfo.InvariantCulture);
        }
    }
}
