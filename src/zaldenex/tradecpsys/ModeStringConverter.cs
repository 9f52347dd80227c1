/*
 * One-way converter: casts the bound value to int and returns GDCloseFirstModeTool's string for
 * it; ConvertBack throws, so bindings using it cannot write back.
 */
using VellaTro.gdsyn;
using VellaTro.gdsyn.model;
using System;
using System.Windows.Data;

namespace zaldenex.tradecpsys
{
    public class ModeStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return GDCloseFirstModeTool.GetModeString((int)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
