/*
 * Binding converter that tells whether a bound number is greater than the number given as the
 * converter parameter, and yields a bool for one-way bindings.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Utilities.Converter
{
    public class GreaterThanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A missing value or parameter gives null rather than false, so the binding gets no
            // result.
            if (value == null || parameter == null)
            {
                return null;
            }

            var parameterString = parameter.ToString();

            double? inputAsDouble = null;

            // Each built-in numeric type is widened to double directly. Decimal needs an explicit
            // cast, and a char counts by its code, so 'A' compares as 65.
            switch (value)
            {
                case double doubleValue:
                    inputAsDouble = doubleValue;
                    break;
                case int intValue:
                    inputAsDouble = intValue;
                    break;
                case decimal decimalValue:
                    inputAsDouble = (double)decimalValue;
                    break;
                case float floatValue:
                    inputAsDouble = floatValue;
                    break;
                case long longValue:
                    inputAsDouble = longValue;
                    break;
                case byte byteValue:
                    inputAsDouble = byteValue;
                    break;
                case char charValue:
                    inputAsDouble = charValue;
                    break;
                case sbyte sbyteValue:
                    inputAsDouble = sbyteValue;
                    break;
                case short shortValue:
                    inputAsDouble = shortValue;
                    break;
                case ulong ulongValue:
                    inputAsDouble = ulongValue;
                    break;
                case ushort ushortValue:
                    inputAsDouble = ushortValue;
                    break;
                default:
                    {
                        // Anything else, such as a string, is parsed with the binding's culture,
                        // so "1,5" under a German culture reads as 1.5. Unparsable input leaves
                        // the value null.
                        if (double.TryParse(value.ToString(), NumberStyles.Number, culture, out var conversionBuffer))
                        {
                            inputAsDouble = conversionBuffer;
                        }

                        break;
                    }
            }

            // The parameter is always parsed with the invariant culture. With parameter "2.5",
            // value 3 returns true and value 2 returns false.
            if (inputAsDouble != null && double.TryParse(parameterString, NumberStyles.Number, CultureInfo.InvariantCulture, out var parameterDouble))
            {
                var doubleValue = (double)inputAsDouble;
                return doubleValue > parameterDouble;
            }

            // An unparsable value or parameter yields false.
            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
