// Stand-in for ControlzEx's ThemeManager (not served by any registry): only ChangeTheme, as the apps call it.
// A theme name is "Light.Amber" or "Dark.Amber"; it sets the application's light or dark theme brushes that the windows use.
using System.Windows;
using System.Windows.Media;

namespace ControlzEx.Theming
{
    public class ThemeManager
    {
        public static ThemeManager Current { get; } = new ThemeManager();

        public void ChangeTheme(Application app, string themeName, bool highContrast = false)
        {
            var dark = themeName.StartsWith("Dark.");
            app.Resources["MahApps.Brushes.ThemeBackground"] = new SolidColorBrush(dark ? Color.FromRgb(0x25, 0x25, 0x25) : Colors.White);
            app.Resources["MahApps.Brushes.ThemeForeground"] = new SolidColorBrush(dark ? Colors.White : Colors.Black);
        }
    }
}
