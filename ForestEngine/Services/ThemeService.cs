/*
 * Maps a ThemeType to a ControlzEx theme name and applies it to the running WPF application. Any
 * unlisted value falls back to Light.Amber.
 */
using System.Windows;

using ControlzEx.Theming;

using ForestEngine.Shared.Models;

namespace ForestEngine.Services;

public class ThemeService
{
	public void ApplyTheme(ThemeType themeType)
	{
		var themeName
			= themeType switch
	{
		ThemeType.Light => "Light.Amber",
		ThemeType.Dark => "Dark.Amber",
		_ => "Light.Amber"
	};
		ThemeManager.Current.ChangeTheme(
			Application.Current,
			themeName, false);
	}
}
