/*
 * Converts a HistogramType to and from its integer value, for example a list's selected index, by
 * plain casts in both directions.
 */
using System.Globalization;
using System.Windows.Data;
using ForestEngine.Shared.Models;

namespace ForestEngine.Settings.Converters
{
    public class HistogramTypeToIntConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => (int)(HistogramType)value;
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => (HistogramType)value;
    }
}
