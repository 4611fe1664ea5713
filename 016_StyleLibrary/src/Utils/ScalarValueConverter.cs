/*
 * Binding converter that parses the value as a double in the binding's culture and multiplies it
 * by the parsed parameter; ConvertBack divides instead. For example, 4 with parameter "2.5" gives
 * 10, and 10 converts back to 4. With no parameter, the value passes through as a double.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace StyleLibrary.Utils
{
    public class ScalarValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double v = Double.Parse(value.ToString() ?? "", culture);
            if (parameter != null)
                v *= Double.Parse(parameter.ToString() ?? "", culture);
            return v;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double v = Double.Parse(value.ToString() ?? "", culture);
            if (parameter != null)
                v /= Double.Parse(parameter.ToString() ?? "", culture);
            return v;
        }
    }
}
