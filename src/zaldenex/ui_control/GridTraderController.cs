/*
 * WPF converters that turn small integer codes from bound data into backgrounds, visibility, font
 * size and font weight for a grid-trading panel. Each converter indexes a fixed static array with
 * the bound value cast to int, so the value must be a boxed int within that array's range. The
 * brush arrays take GridTradePanel's static brushes when each converter type initializes, and
 * later reassignments of those fields are not picked up. The ConvertBack methods return an empty
 * string or null instead of converting back.
 */
using VellaTro.tdcore;
using VellaTro.utility;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;

namespace zaldenex.ui_control
{
    public class BuySideColorConverter : IValueConverter
    {
        public object Convert(object value, Type typeTarget, object param, System.Globalization.CultureInfo culture)
        {
            // The codes 0, 1 and 2 select the mid, up and down buy-side backgrounds, and any other
            // value throws IndexOutOfRangeException.
            return _bgColorTable[(int)value];
        }
        public object ConvertBack(object value, Type typeTarget, object param, System.Globalization.CultureInfo culture)
        {
            return "";
        }
        private static SolidColorBrush[] _bgColorTable = {
            GridTradePanel.BuySideMidBg,
            GridTradePanel.BuySideUpBg,
            GridTradePanel.BuySideDownBg
        };
    }

    public class SellSideColorConverter : IValueConverter
    {
        public object Convert(object value, Type typeTarget, object param, System.Globalization.CultureInfo culture)
        {
            // This uses the same 0–2 code as the buy-side converter, but with the sell-side
            // brushes.
            return _bgColorTable[(int)value];
        }
        public object ConvertBack(object value, Type typeTarget, object param, System.Globalization.CultureInfo culture)
        {
            return "";
        }

        private static SolidColorBrush[] _bgColorTable = {
            GridTradePanel.SellSideMidBg,
            GridTradePanel.SellSideUpBg,
            GridTradePanel.SellSideDownBg
        };
    }

    public class OrderCancelVisiableConverter : IValueConverter
    {
        public object Convert(object value, Type typeTarget, object param, System.Globalization.CultureInfo culture)
        {
            // Only 0 hides the control, and any other int, negatives included, shows it. Hidden
            // keeps the control's layout space.
            return (int)value == 0 ? Visibility.Hidden : Visibility.Visible;
        }
        public object ConvertBack(object value, Type typeTarget, object param, System.Globalization.CultureInfo culture)
        {
            return "";
        }
    }

    public class OrderTableColorConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // values[0] selects the row and values[1] the column. For example, (1, 0) gives
            // PriceTableSellBg and (1, 2) gives PriceTableAsk1Bg. If either input is unset, the
            // result falls back to the plain table background.
            if (values[0] == DependencyProperty.UnsetValue || values[1] == DependencyProperty.UnsetValue)
                return _bgColorTable[0][0];
            return _bgColorTable[(int)values[0]][(int)values[1]];
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
        /// <summary>
        /// Each row has four entries, so values[1] must be between 0 and 3. Row 0 is plain
        /// everywhere, and in rows 1 and 2 only column 0 differs.
        /// </summary>
        private static SolidColorBrush[][] _bgColorTable = {
            new SolidColorBrush[] {
                GridTradePanel.PriceTableBg,
                GridTradePanel.PriceTableBg,
                GridTradePanel.PriceTableBg,
                GridTradePanel.PriceTableBg
            },
            new SolidColorBrush[] {
                GridTradePanel.PriceTableSellBg,
                GridTradePanel.PriceTableAsk1Bg,
                GridTradePanel.PriceTableAsk1Bg,
                GridTradePanel.PriceTableAsk1Bg
            },
            new SolidColorBrush[] {
                GridTradePanel.PriceTableBuyBg,
                GridTradePanel.PriceTableBid1Bg,
                GridTradePanel.PriceTableBid1Bg,
                GridTradePanel.PriceTableBid1Bg
            },
        };
    }

    public class AskBidFontSizeConverter : IValueConverter
    {
        public object Convert(object value, Type typeTarget, object param, System.Globalization.CultureInfo culture)
        {
            // Codes 0 and 1 give 12 and codes 2 and 3 give 15, so a value of 2 returns 15.
            return _fontSize[(int)value];
        }
        public object ConvertBack(object value, Type typeTarget, object param, System.Globalization.CultureInfo culture)
        {
            return "";
        }
        private static double[] _fontSize = { 12, 12, 15, 15 };
    }


    public class AskBidFontWeightConverter : IValueConverter
    {
        public object Convert(object value, Type typeTarget, object param, System.Globalization.CultureInfo culture)
        {
            // This uses the same 0–3 code as AskBidFontSizeConverter: codes 2 and 3, the larger
            // sizes, are also bold.
            return _fontWeights[(int)value];
        }
        public object ConvertBack(object value, Type typeTarget, object param, System.Globalization.CultureInfo culture)
        {
            return "";
        }

        private static FontWeight[] _fontWeights = { FontWeights.Normal,
                                                     FontWeights.Normal,
                                                     FontWeights.Bold,
                                                     FontWeights.Bold };
    }
}
