/*
 * Converts a MeasurementMode to and from its integer value, for example a list's selected index,
 * by plain casts with no range check.
 */
using System.Globalization;
using System.Windows.Data;
using ForestEngine.Shared.Models;

namespace ForestEngine.Settings.Converters
{
    public class MeasurementModeToIndexConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => (int)(MeasurementMode)value;
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => (MeasurementMode)value;
    }
}
