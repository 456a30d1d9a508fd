/*
 * Drives the main settings window on a clone of App.Settings, so edits stay local until
 * SaveCommand hands the clone to App, which writes it to disk on exit. Changes to the clone's own
 * properties are logged, and language and theme changes are applied at once. A language switch
 * swaps the resource dictionary and then makes both child view models rebuild their localized
 * menus. Both child view models are created here and point back at this instance through
 * DataContext.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using CymeRa.Core.Attributes;
using System.ComponentModel;
using System.Windows;
using NLog;
using CymeRa.WpfTools;
using ForestEngine.Settings.Services;
using ForestEngine.Shared.Models;
using ForestEngine.Shared.Models.Settings;

namespace ForestEngine.Settings.ViewModels
{
    public class MainViewModel : CymeRa.WpfTools.BaseViewModel
    {
        private static Logger _logger = LogManager.GetCurrentClassLogger();

        private CommandHandler _windowLoadedEvent;
        private CommandHandler _saveCommand;
        private CommandHandler _windowClosingEvent;

        private bool _isLoading = false;
        private SettingsModel _settings;
        private ObservableCollection<CultureInfo> _languages;
        private RoundWoodOnVehicleViewModel _roundWoodOnVehicleView;
        private ChipsWoodOnVehicleViewModel _chipsWoodOnVehicleView;
        private readonly ThemeService _themeService;

        public CommandHandler WindowLoadedEvent
        {
            get
            {
                // Commands are created lazily on first read and reused afterwards; the loaded and
                // closing handlers have empty bodies.
                return _windowLoadedEvent ?? (_windowLoadedEvent = new CommandHandler(p =>
                                                                                      {
                                                                                      }, null));
            }
        }

        public CommandHandler SaveCommand
        {
            get
            {
                return _saveCommand ?? (_saveCommand = new CommandHandler(p =>
                                                                          {
                                                                              // Writes nothing to disk itself; the file is written
                                                                              // only when App exits.
                                                                              if (Settings != null)
                                                                              {
                                                                                  // Сброс значения, применямое при запуске, чтобы его не сохранить
                                                                                  // в настройках приложения.
                                                                                  Settings.RoundWoodOnVehicleSettings
                                                                                          .StackSptitterSettings
                                                                                          .SplitHistogramType =
                                                                                      HistogramType.BadPieces;
                                                                                  // App.Settings now refers to this same object, so
                                                                                  // later edits in the window reach App.Settings
                                                                                  // without saving again.
                                                                                  App.Settings = Settings;
                                                                              }

                                                                          }, null));
            }
        }

        public CommandHandler WindowClosingEvent
        {
            get
            {
                return _windowClosingEvent ?? (_windowClosingEvent = new CommandHandler(p =>
                                                                                        {
                                                                                        }, null));
            }
        }

        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                _isLoading = value;
                OnPropertyChanged(nameof(IsLoading));
            }
        }

        public SettingsModel Settings
        {
            get => _settings;
            set
            {
                _settings = value;
                OnPropertyChanged(nameof(Settings));
            }
        }

        public ObservableCollection<CultureInfo> Languages
        {
            get => _languages;
            set
            {
                _languages = value;
                OnPropertyChanged(nameof(Languages));
            }
        }

        [Store]
        public RoundWoodOnVehicleViewModel RoundWoodOnVehicleView
        {
            get => _roundWoodOnVehicleView;
            set
            {
                _roundWoodOnVehicleView = value;
                OnPropertyChanged(nameof(RoundWoodOnVehicleView));
            }
        }

        [Store]
        public ChipsWoodOnVehicleViewModel ChipsWoodOnVehicleView
        {
            get => _chipsWoodOnVehicleView;
            set
            {
                _chipsWoodOnVehicleView = value;
                OnPropertyChanged(nameof(ChipsWoodOnVehicleView));
            }
        }

        public MainViewModel()
        {
            // Copied in App.Languages order, so SelectedLanguageIndex picks the same culture here
            // as in App.
            var languages = new ObservableCollection<CultureInfo>();
            foreach (var language in App.Languages)
            {
                languages.Add(language);
            }

            Languages = languages;

            // The children are built before Settings is assigned, and their constructors read menu
            // text from whatever dictionary is merged at that moment.
            _roundWoodOnVehicleView = new();
            _chipsWoodOnVehicleView = new();

            _roundWoodOnVehicleView.DataContext = this;
            _chipsWoodOnVehicleView.DataContext = this;

            // Clones whatever App.Settings holds at this point, so loaded values appear only if
            // LoadSettings ran first; the handler is attached to the clone, not to App.Settings.
            Settings = (SettingsModel)App.Settings.Clone();
            Settings.PropertyChanged += OnSettingsChanged;

            _themeService = new ThemeService();
        }

        /// <summary>
        /// Handles properties raised by the settings object itself; e.PropertyName must name a
        /// public property of its type for the logging lookup below to find it.
        /// </summary>
        private void OnSettingsChanged(object sender, PropertyChangedEventArgs e)
        {
            if (Settings == null || string.IsNullOrEmpty(e.PropertyName))
            {
                return;
            }

            // Reflection reads the new value by name only for the log line, for example "Property
            // 'SelectedThemeTypeIndex' has been changed to '1'."
            var newValue = Settings.GetType().GetProperty(e.PropertyName).GetValue(Settings, null);
            _logger.Info($"Property '{e.PropertyName}' has been changed to '{newValue}'.");
            // Uses the same count guard as App.LoadSettings, and reacts only to the language
            // property.
            if (Languages != null &&
                Languages.Count > Settings.SelectedLanguageIndex &&
                e.PropertyName == nameof(SettingsModel.SelectedLanguageIndex))
            {
                // Order matters: the dictionary must be swapped before the menus rebuild, or they
                // would read the previous language's strings.
                App.Language = Languages[Settings.SelectedLanguageIndex];
                RoundWoodOnVehicleView?.UpdateMenuItems();
                ChipsWoodOnVehicleView?.UpdateMenuItems();
            }

            // A negative index leaves the current theme in place; any other value goes through
            // ThemeService, which maps unknown values to light.
            if (e.PropertyName == nameof(SettingsModel.SelectedThemeTypeIndex) &&
                Settings.SelectedThemeTypeIndex >= 0)
            {
                _themeService.ApplyTheme((ThemeType)Settings.SelectedThemeTypeIndex);
            }
        }
    }
}
