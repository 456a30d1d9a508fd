/*
 * Starts the WPF application. The constructor sets up NLog console and file logging and registers
 * code-page encodings. OnStartup then checks SharedSafety.HaspValidate, hooks assembly probing in
 * the pcl folder, loads settings.xml and the wood lists, and parses any command-line arguments.
 * Loaded settings live in static properties that other code reads, and the chosen language and
 * theme are applied while settings load. When arguments are given and Access is Auto, a round-wood
 * measurement runs without the UI through StartConsole, and the application then shuts down.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows;
using CommandLine;
using ForestEngine.Models;
using ForestEngine.Services;
using ForestEngine.Shared.Models;
using ForestEngine.Shared.Models.RoundWoodOnVehicle;
using ForestEngine.Shared.Models.Settings;
using ForestEngine.Shared.Models.Settings.ChipsWoodOnVehicle;
using ForestEngine.Shared.Models.Settings.RoundWoodOnVehicle;
using NLog;
using CymeRa.Services.Models;

namespace ForestEngine;

/// <summary>
/// Interaction logic for App.xaml
/// </summary>
public partial class App : Application
{
    private static Logger _logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Selectable UI cultures. Settings.SelectedLanguageIndex indexes into this list, so with the
    /// constructor's order 0 is en-US and 1 is ru-RU.
    /// </summary>
    private static List<CultureInfo> _languages = new List<CultureInfo>();

    public static SettingsModel Settings { get; private set; } = new SettingsModel();

    /// <summary>
    /// When Settings or its section is null, every read returns a new default object, so changes
    /// made to that fallback are not kept. The chips property below works the same way.
    /// </summary>
    public static RoundWoodOnVehicleSettingsModel RoundWoodOnVehicleSettings =>
        Settings?.RoundWoodOnVehicleSettings ?? new RoundWoodOnVehicleSettingsModel();

    public static ChipsWoodOnVehicleSettingsModel ChipsWoodOnVehicleSettings =>
        Settings?.ChipsWoodOnVehicleSettings ?? new ChipsWoodOnVehicleSettingsModel();

    public static List<CultureInfo> Languages => _languages;

    /// <summary>
    /// Set as soon as startup receives any arguments, even if they then fail to parse.
    /// </summary>
    public static bool CommandLineLaunch { get; private set; } = false;

    /// <summary>
    /// Holds defaults from OnStartup and is replaced by the parsed arguments. It becomes null when
    /// parsing fails.
    /// </summary>
    public static Options? Options { get; private set; }

    /// <summary>
    /// Stays null unless the matching file under Lists exists. Otherwise it holds one entry per
    /// line, blank lines included.
    /// </summary>
    public static string[]? WoodSorts { get; private set; }

    public static string[]? WoodSpecies { get; private set; }

    public static CultureInfo Language
    {
        get => Thread.CurrentThread.CurrentUICulture;
        set
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            // CultureInfo has no == overload, so this compares references. Setting the same
            // instance again is skipped, while an equal but separate instance still reloads the
            // dictionary.
            if (value == Thread.CurrentThread.CurrentUICulture)
            {
                return;
            }

            Thread.CurrentThread.CurrentUICulture = value;
            var dictionary = new ResourceDictionary();
            // Only en-US gets its own file, Resources/lang.en-US.xaml. Every other culture, such
            // as ru-RU, uses Resources/lang.xaml.
            if (value.Name == "en-US")
            {
                dictionary.Source = new Uri($"Resources/lang.{value.Name}.xaml", UriKind.Relative);
            }
            else
            {
                dictionary.Source = new Uri("Resources/lang.xaml", UriKind.Relative);
            }

            // The new dictionary goes in at the old one's index. This keeps the merge order the
            // same, and with it which dictionary wins on duplicate keys.
            var oldDictionary = Current.Resources.MergedDictionaries
                .Where(d => d.Source != null && d.Source.OriginalString.StartsWith("Resources/lang."))
                .First();

            if (oldDictionary != null)
            {
                int ind = Current.Resources.MergedDictionaries.IndexOf(oldDictionary);
                Current.Resources.MergedDictionaries.Remove(oldDictionary);
                Current.Resources.MergedDictionaries.Insert(ind, dictionary);
            }
            else
            {
                Current.Resources.MergedDictionaries.Add(dictionary);
            }
        }
    }

    public static ThemeType ThemeType { get; private set; }

    private const string RoundWoodOnVehicleModeArgument = "RoundWoodOnVehicle";

    private const string ChipsWoodOnVehicleModeArgument = "ChipsWoodOnVehicle";

    public App()
    {
        // The list is static but this is an instance constructor, so clearing first keeps the list
        // from gaining duplicate entries.
        _languages.Clear();
        _languages.Add(new CultureInfo("en-US"));
        _languages.Add(new CultureInfo("ru-RU"));

        // Both targets take Info and above. The file target writes one file per day under Logs in
        // the application folder.
        LogManager.Setup().LoadConfiguration(builder =>
        {
            builder.ForLogger().FilterMinLevel(LogLevel.Info).WriteToColoredConsole(
                layout: "${date:format=yy-MM-dd HH\\:mm\\:ss}|${message}");
            builder.ForLogger().FilterMinLevel(LogLevel.Info).WriteToFile(
                fileName: "${basedir}/Logs/${shortdate}.txt",
                layout: "${date:format=yy-MM-dd HH\\:mm\\:ss}|${processname}|${level}|${message}");
        });

        // Makes legacy code-page encodings available, which .NET Core does not provide by default.
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
    }

    protected override void OnStartup(StartupEventArgs e)
    {
        // On failure the message is shown and startup ends before any settings, lists or options
        // are loaded.
        if (!SharedSafety.HaspValidate(out string? message))
        {
            MessageBox.Show(message, "Launch error.");
            Current.Shutdown();
            return;
        }

        Options = new Options();

        // Registered before anything else loads, so from then on any assembly that fails normal
        // binding is looked for in the pcl folder. OnExit removes the handler.
        AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;

        LoadSettings();
        LoadLists();

        if (e.Args.Any())
        {
            CommandLineLaunch = true;

            // WithParsed replaces the default Options. Any parse error sets Options to null, which
            // the next check turns into a logged error and a shutdown.
            Parser.Default.ParseArguments<Options>(e.Args)
                                .WithParsed<Options>(o => { Options = o; })
                                .WithNotParsed(errors => { Options = null; });

            if (Options == null)
            {
                _logger.Error("Wrong arguments.");
                Current.Shutdown();
                return;
            }
            else if (Options.Access == AccessMode.Auto)
            {
                // Auto access runs the measurement synchronously on the startup thread and then
                // requests shutdown.
                StartConsole();
                Current.Shutdown();
            }
        }

        base.OnStartup(e);
    }

    protected override void OnExit(ExitEventArgs e)
    {
        AppDomain.CurrentDomain.AssemblyResolve -= CurrentDomain_AssemblyResolve;

        base.OnExit(e);
    }

    private static void LoadSettings()
    {
        _logger.Info("Loading settings...");

        SettingsServiceModel<SettingsModel> settingsService = new SettingsServiceModel<SettingsModel>(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "settings.xml"));
        SettingsModel settings = new SettingsModel();
        // Load fills settings by ref. If it yields null, the defaults already in Settings stay in
        // place.
        settingsService.Load(ref settings);
        
        if (settings != null)
        {
			// SplitHistogramType is forced to MassSum, whatever the file holds.
			settings.RoundWoodOnVehicleSettings.StackSptitterSettings.SplitHistogramType = HistogramType.MassSum;

			Settings = settings;

            // Example: index 1 selects ru-RU and loads Resources/lang.xaml. An index at or beyond
            // the list size leaves the language unchanged.
            if (Languages != null && Languages.Count > Settings.SelectedLanguageIndex)
            {
                Language = Languages[Settings.SelectedLanguageIndex];
            }

            // The index is cast straight to ThemeType, so it must match that enum's values. A
            // negative index skips theming.
            if (Settings.SelectedThemeTypeIndex >= 0)
            {
                ThemeService? theme = new ThemeService();
                ThemeType = (ThemeType)Settings.SelectedThemeTypeIndex;
                theme.ApplyTheme(ThemeType);
            }
        }

        _logger.Info("Settings have been loaded.");
    }

    private void StartConsole()
    {
        // A measurement folder is required. Without one nothing runs here, and OnStartup still
        // shuts down.
        if (Options == null || string.IsNullOrEmpty(Options.MeasurementDir))
        {
            return;
        }

        // Only RoundWoodOnVehicle mode has a path without the UI. Any other mode does nothing
        // here.
        if (Options.MeasurementMode == MeasurementMode.RoundWoodOnVehicle)
        {
            var vm = new ViewModels.RoundWoodOnVehicleViewModel();
            vm.StartConsole(Options.MeasurementDir);
        }
    }

    private Assembly? CurrentDomain_AssemblyResolve(object? sender, ResolveEventArgs args)
    {
        Assembly? asembly = null;
        string dllFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "pcl");
        AssemblyName assemblyName = new AssemblyName(args.Name);
        string filename = Path.Combine(dllFolder, assemblyName.Name ?? "");
        if (!filename.EndsWith(".dll"))
        {
            filename += ".dll";
        }

        if (File.Exists(filename))
        {
            asembly = Assembly.LoadFile(filename);
        }

        return asembly;
    }

    private static void LoadLists()
    {
        LoadWoodSortsList();
        LoadWoodSpeciessList();
    }

    private static void LoadWoodSortsList()
    {
        var listFilepath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Lists\\WoodSorts.txt");
        // A missing file leaves WoodSorts null rather than empty.
        if (!File.Exists(listFilepath))
        {
            return;
        }

        WoodSorts = File.ReadAllLines(listFilepath);
    }

    private static void LoadWoodSpeciessList()
    {
        var listFilepath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Lists\\WoodSpecies.txt");
        // A missing file leaves WoodSpecies null rather than empty.
        if (!File.Exists(listFilepath))
        {
            return;
        }

        WoodSpecies = File.ReadAllLines(listFilepath);
    }
}
