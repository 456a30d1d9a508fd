using System.Globalization;
using System.Windows.Data;
using ForestEngine.Shared.Models;

namespace ForestEngine.Settings.Converters
{
    public class DisplayedProjectionsModeToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var param = (DisplayedProjectionsMode)value;
            var parsedParameter = (int)DisplayedProjectionsMode.Left;
            if (int.TryParse((string)parameter, out var p))
            {
                parsedParameter = p;
            }
            return parsedParameter == (int)param;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var param = (bool)value;
            int parsedParameter = 0;
            if (int.TryParse((string)parameter, out var p))
            {
                parsedParameter = p;
            }
            DisplayedProjectionsMode display = DisplayedProjectionsMode.Both;
            if (parsedParameter == 0 & param)
            {
                display = DisplayedProjectionsMode.Left;
            }
            else if(parsedParameter == 1 & param)
            {
                display = DisplayedProjectionsMode.Right;
            }
            return display;
        }
    }
}
