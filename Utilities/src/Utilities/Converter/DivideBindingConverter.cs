/*
 * Binding converter that divides the bound value by the converter parameter, so 300 with parameter
 * "2" gives 150.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Utilities.Converter
{
    public class DivideBindingConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double? result = null;
            // Both are parsed with the thread's current culture rather than the converter's
            // culture argument, and null or unparsable input yields null.
            if (value != null && parameter != null && double.TryParse(value.ToString(), out var dividend) &&
                double.TryParse(parameter.ToString(), out var divider))
            {
                result = dividend / divider;
            }

            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
