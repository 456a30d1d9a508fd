using System;
using System.Windows;
using System.Windows.Data;

namespace CymeRa.WpfTools.Converters
{
    /// <summary>
    /// Converter class used to invert visibility
    /// </summary>
    public class BooleanToVisibilityInverseConverter : IValueConverter
    {
        /// <summary>
        /// Does conversion
        /// </summary>
        /// <param name="value">value to convert</param>
        /// <param name="targetType">converted type (visibility)</param>
        /// <param name="parameter">optional parameter used for conversion</param>
        /// <param name="culture">culture</param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Visible only for false. A null or non-bool value throws on the cast.
            return (bool)value ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Reverts conversion 
        /// </summary>
        /// <param name="value">value to revert</param>
        /// <param name="targetType">converted type</param>
        /// <param name="parameter">optional parameter</param>
        /// <param name="culture">culture</param>
        /// <returns>reverted value</returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only Collapsed maps back to true; Hidden and Visible both map to false.
            return (Visibility)value == Visibility.Collapsed;
        }
    }
}
