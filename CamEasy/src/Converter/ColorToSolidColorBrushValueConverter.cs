/*
 * Wandelt eine Farbe in einen Pinsel dieser Farbe (Berichtskopf-Farbe) und zurück.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace CamEasy.Converter
{
    /// <summary>
    /// Converts between Color and SolidColorBrush in both directions. Any other input, including
    /// null, yields null instead of throwing.
    /// </summary>
    public class ColorToSolidColorBrushValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is Color color)
            {
                return new SolidColorBrush(color);
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is SolidColorBrush brush)
            {
                // Only the brush's Color is returned, so any Opacity set on the brush itself is
                // dropped.
                return brush.Color;
            }
            return null;
        }
    }
}
