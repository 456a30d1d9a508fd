/*
 * Binds one DisplayedProjectionsMode to several check-style controls, each naming a mode through
 * its converter parameter string; a parameter that does not parse stands for Left.
 */
using System.Globalization;
using System.Windows.Data;
using ForestEngine.Shared.Models;

namespace ForestEngine.Settings.Converters
{
    public class DisplayedProjectionsModeToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var mode = (DisplayedProjectionsMode)value;
            var parsedParameter = (int)DisplayedProjectionsMode.Left;
            if (int.TryParse((string)parameter, out var p))
            {
                parsedParameter = p;
            }
            // True only for the control whose parameter equals the current mode's numeric value.
            return parsedParameter == (int)mode;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var isChecked = (bool)value;
            int parsedParameter = (int)DisplayedProjectionsMode.Left;
            if (int.TryParse((string)parameter, out var p))
            {
                parsedParameter = p;
            }
            // Both is the fallback: an unchecked control, or a checked one naming neither Left nor
            // Right, yields Both.
            DisplayedProjectionsMode display = DisplayedProjectionsMode.Both;
            if (parsedParameter == (int)DisplayedProjectionsMode.Left & isChecked)
            {
                display = DisplayedProjectionsMode.Left;
            }
            else if(parsedParameter == (int)DisplayedProjectionsMode.Right & isChecked)
            {
                display = DisplayedProjectionsMode.Right;
            }
            return display;
        }
    }
}
