/*
 * A one-way binding converter that turns a numeric price change into a brush through
 * UIHelper.GetZDBrush.
 */
using System;
using System.Globalization;
using System.Windows.Data;
namespace VellaTro.utility {
    public class ZDColorConverter : IValueConverter {
        public object Convert(object value, Type typeTarget, object param, CultureInfo culture) {
            // The value must be a boxed double. A null or a boxed int throws on this cast.
            return UIHelper.GetZDBrush((double) value);
        }

        public object ConvertBack(object value, Type typeTarget, object param, CultureInfo culture) {
            return "";
        }
    }
}
