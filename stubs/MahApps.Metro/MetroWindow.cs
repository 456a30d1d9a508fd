// Stand-in for MahApps.Metro (not served by any registry): only the MetroWindow that the apps derive their windows from.
// It is a plain WPF window that takes its colours from the theme brushes ThemeManager sets.
using System.Windows;

namespace MahApps.Metro.Controls
{
    /// <summary>
    /// Plain WPF window here, unlike MahApps' MetroWindow, which draws its own title bar.
    /// </summary>
    public class MetroWindow : Window
    {
        public MetroWindow()
        {
            SetResourceReference(BackgroundProperty, "MahApps.Brushes.ThemeBackground");
            SetResourceReference(ForegroundProperty, "MahApps.Brushes.ThemeForeground");
        }
    }
}
