/*
 * WPF value converter that negates a boolean, the same way in both directions.
 */
using System.Globalization;
using System.Windows.Data;

namespace ForestEngine.Views.Services;

/// <summary>
/// Инвертирует логическое значение.
/// </summary>
public class InverseBooleanConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // The value must be a bool; null or any other type makes the cast throw.
        return !(bool)value;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return !(bool)value;
    }
}
