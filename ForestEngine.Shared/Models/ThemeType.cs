/*
 * Light or dark theme, each with a Description attribute for display.
 */
using System.ComponentModel;

namespace ForestEngine.Shared.Models
{
    public enum ThemeType
    {
        [Description("Light")]
        Light,

        [Description("Dark")]
        Dark
    }
}
