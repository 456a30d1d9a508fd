/*
 * Keeps the program-wide settings object and UI language for this WPF settings tool. Settings are
 * read from a file next to the executable at startup and written back on exit. Startup runs the
 * SharedSafety check first and shuts down on failure before anything is loaded; otherwise
 * LoadSettings replaces Settings and applies its language and theme. The Language setter swaps the
 * merged string dictionary, so resources looked up afterwards come from the new file.
 * _settingsLoaded links the two ends: OnExit saves only after startup got past the check.
 */
using NLog;
using CymeRa.Services.Models;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using ForestEngine.Shared.Models;
using ForestEngine.Shared.Models.Settings;

namespace ForestEngine.Settings
{
    public partial class App: Application
    {
        private static Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Starts as defaults and is replaced only by a non-null loaded instance or by the save
        /// command of MainViewModel.
        /// </summary>
        public static SettingsModel Settings { get; set; } = new();
        private static bool _settingsLoaded;

        private static List<CultureInfo> _languages = new();
        public static List<CultureInfo> Languages => _languages;

        public static CultureInfo Language
        {
            // Reads the culture of the calling thread only, so it matches what the setter stored
            // only when both run on the same thread.
            get => Thread.CurrentThread.CurrentUICulture;
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");

                // CultureInfo does not overload ==, so this compares references: only the very
                // object already current returns early, and an equal but distinct instance still
                // reloads the dictionary.
                if (value == Thread.CurrentThread.CurrentUICulture)
                    return;

                Thread.CurrentThread.CurrentUICulture = value;
                var dict = new ResourceDictionary();
                // Only en-US maps to its own file, lang.en-US.xaml; every other culture, ru-RU
                // included, gets the base lang.xaml.
                if (value.Name == "en-US")
                {
                    dict.Source = new Uri($"Resources/lang.{value.Name}.xaml", UriKind.Relative);
                }
                else
                {
                    dict.Source = new Uri("Resources/lang.xaml", UriKind.Relative);
                }

                //тут дислпейнем наш старый словарь и прицепим новый
                var oldDict = Application.Current.Resources.MergedDictionaries.Where(d => d.Source != null && d.Source.OriginalString.StartsWith("Resources/lang.")).FirstOrDefault();
                // Both file names start with "Resources/lang.", so the search finds whichever
                // language dictionary is currently merged.
                if (oldDict != null)
                {
                    // Reinserting at the old position keeps its precedence, since a later merged
                    // dictionary wins for duplicate keys; appending could change which values win.
                    int ind = Application.Current.Resources.MergedDictionaries.IndexOf(oldDict);
                    Application.Current.Resources.MergedDictionaries.Remove(oldDict);
                    Application.Current.Resources.MergedDictionaries.Insert(ind, dict);
                }
                else
                {
                    Application.Current.Resources.MergedDictionaries.Add(dict);
                }
            }
        }

        public App()
        {
            // Загрузка языковых пакетов.
            _languages.Clear();
            // SelectedLanguageIndex in the settings is a position in this list, so index 0 means
            // en-US and 1 means ru-RU.
            _languages.Add(new CultureInfo("en-US"));
            _languages.Add(new CultureInfo("ru-RU"));

            // Конфигурирование и запуск логгера:
            LogManager.Setup().LoadConfiguration(builder =>
                                                 {
                                                     builder.ForLogger().FilterMinLevel(LogLevel.Info)
                                                            .WriteToColoredConsole(
                                                             layout: "${date:format=yy-MM-dd HH\\:mm\\:ss}|${message}");
                                                     builder.ForLogger().FilterMinLevel(LogLevel.Info)
                                                            .WriteToFile("${basedir}/Logs/${shortdate}.txt",
                                                                         "${date:format=yy-MM-dd HH\\:mm\\:ss}|${processname}|${level}|${message}");
                                                 });
        }

        // Overrides
        protected override void OnStartup(StartupEventArgs e)
        {
            // Runs before LoadSettings, so a failed check leaves settings unread and
            // _settingsLoaded false, which stops OnExit from saving.
            if (!Shared.Models.SharedSafety.HaspValidate(out var message))
            {
                MessageBox.Show(message, "Launch error.");
                Application.Current.Shutdown();
                return;
            }

            LoadSettings();
            // Also set when the loader yields no model; in that case the default Settings is what
            // gets saved on exit.
            _settingsLoaded = true;
            base.OnStartup(e);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            SaveSettings();

            base.OnExit(e);
        }

        // Методы для работы с настройками программы:
        private static void LoadSettings()
        {
            _logger.Info("Loading settings...");

            var settingsServiceModel =
                new SettingsServiceModel<SettingsModel>(
                    Path.Combine(AppDomain.CurrentDomain.BaseDirectory, SharedConstants.SettingsFileName));
            var settingsModel = new SettingsModel();
            // Passed by ref so the loader can replace the instance; the null check below keeps the
            // current Settings if it ends up null.
            settingsServiceModel.Load(ref settingsModel);

            if (settingsModel != null)
            {
                Settings = settingsModel;

                // Загрузка языковой версии.
                if (Languages != null &&
                    Languages.Count > Settings.SelectedLanguageIndex)
                {
                    // Applied only when the stored index is below the list count; for example,
                    // index 1 selects ru-RU and loads lang.xaml.
                    Language = Languages[Settings.SelectedLanguageIndex];
                }

                if (Settings.SelectedThemeTypeIndex >= 0)
                {
                    var themeService = new Services.ThemeService();
                    themeService.ApplyTheme((ThemeType)Settings.SelectedThemeTypeIndex);
                }
            }

            _logger.Info("Settings have been loaded.");
        }

        private void SaveSettings()
        {
            if (Settings == null || !_settingsLoaded)
                return;

            _logger.Info("Storing settings...");
            if (!new SettingsServiceModel<SettingsModel>(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, SharedConstants.SettingsFileName))
                .Save(Settings))
            {
                _logger.Error("Settings have not been stored.");
                return;
            }

            _logger.Info("Settings have been stored.");
        }
    }
}
