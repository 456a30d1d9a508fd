using System;
using System.Linq;
using System.Windows.Markup;

namespace CymeRa.WpfTools.Converters
{
    /// <summary>
    /// Enum to selectables source class
    /// </summary>
    public class EnumToItemsSource : MarkupExtension
    {
        private readonly Type _type;

        /// <summary>
        /// Constructor for EnumToItemsSource class
        /// </summary>
        /// <param name="type">enum type</param>
        public EnumToItemsSource(Type type)
        {
            _type = type;
        }

        /// <summary>
        /// Converts enum type to items source
        /// </summary>
        /// <param name="serviceProvider">service provider</param>
        /// <returns>items source</returns>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Each item exposes Value (the enum member) and DisplayName (its name), for use as
            // SelectedValuePath and DisplayMemberPath. A non-enum type throws.
            return Enum.GetValues(_type)
                .Cast<object>()
                .Select(e => new { Value = e, DisplayName = e.ToString() });
        }
    }
}
