/*
 * Maps a ThemeType to one of two amber theme names and applies it to the whole application through
 * the ControlzEx theme manager.
 */
using ForestEngine.Shared.Models;
using ControlzEx.Theming;
using System.Windows;

namespace ForestEngine.Settings.Services
{
    public class ThemeService
    {
        public void ApplyTheme(ThemeType themeType)
        {
            string themeName;
            switch (themeType)
            {
                case ThemeType.Light:
                    themeName = "Light.Amber";
                    break;
                case ThemeType.Dark:
                    themeName = "Dark.Amber";
                    break;
                // Values other than Light and Dark, such as an out-of-range stored index, fall
                // back to the light theme.
                default:
                    themeName = "Light.Amber";
                    break;
            }
            // Смените тему приложения
            ThemeManager.Current.ChangeTheme(Application.Current, themeName);
        }
    }
}
