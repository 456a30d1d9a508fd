using System;
using System.Windows.Data;

namespace CymeRa.WpfTools.Converters
{
    /// <summary>
    /// Converter class used to increment binding value on converter stage
    /// </summary>
    public class IntIncrementConverter : IValueConverter
    {
        /// <summary>
        /// Does conversion (by increment binding value with parameter - which must convert to int)
        /// </summary>
        /// <param name="value">value to convert</param>
        /// <param name="targetType">converted type</param>
        /// <param name="parameter">optional parameter used for conval to int</param>
        /// <param name="culture">culture</param>
        /// <returns>converted value</returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The cast throws InvalidCastException unless the bound value is a boxed int, and null
            // counts as not an int.
            var intValue = (int)value;
            // A null or non-numeric parameter leaves the value unchanged, and a parameter that is
            // not a string makes the cast throw. For example, value 0 with parameter "1" gives 1.
            if (int.TryParse((string)parameter, out var increment))
            {
                intValue += increment;
            }
            return intValue;
        }

        /// <summary>
        /// Reverts conversion 
        /// </summary>
        /// <param name="value">value to revert</param>
        /// <param name="targetType">converted type</param>
        /// <param name="parameter">optional parameter (which must convert to integer)</param>
        /// <param name="culture">culture</param>
        /// <returns>reverted value</returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // This subtracts the same parameter, so a round trip returns the original value. For
            // example, 1 with "1" goes back to 0.
            var intValue = (int)value;
            if (int.TryParse((string)parameter, out var increment))
            {
                intValue -= increment;
            }
            return intValue;
        }
    }
}
