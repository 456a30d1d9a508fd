using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ForestEngine.Views.Services;

/// <summary>
/// Показывает элемент, когда значение (режим измерения, индекс вкладки) совпадает с параметром.
/// </summary>
public class EqualityToVisibilityConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Compares string forms, so an enum value matches its name and int 2 matches "2"; null
        // equals null.
        return value?.ToString() == parameter?.ToString() ? Visibility.Visible : Visibility.Collapsed;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
