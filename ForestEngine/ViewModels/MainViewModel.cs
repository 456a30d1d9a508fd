/*
 * Main window view model that chooses a measurement mode, opens a measurement folder and offers
 * report, help, about and save actions. The constructor takes settings from App, creates the
 * round-wood and chips-wood child view models, and picks the mode from settings, or from
 * command-line options when they exist, which may also supply the folder. Opening a folder, either
 * through the dialog or on window load after a command-line launch, stores the path and calls
 * Process, which hands it to the child for the current mode. The report, help and save actions act
 * only in round-wood mode.
 */
namespace ForestEngine.ViewModels;
using NLog;
using Ookii.Dialogs.Wpf;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using Shared.Models;
using Shared.Models.Settings;
using CymeRa.Core.Attributes;
using CymeRa.WpfTools;
using Views;

public class MainViewModel : BaseViewModel
{
    #region Private Data Members

    private static Logger _logger = LogManager.GetCurrentClassLogger();

    #region Commands
    private CommandHandler _windowLoadedEvent;
    private CommandHandler _windowClose;
    private CommandHandler _windowClosingEvent;
    private CommandHandler _openMeasurementCommand;
    private CommandHandler _reportCommand;
    private CommandHandler _helpCommand;
    private CommandHandler _aboutCommand;
    private CommandHandler _saveCommand;
    #endregion Commands

    private SettingsModel _settings;
    private RoundWoodOnVehicleViewModel _roundWoodOnVehicleView;
    private ChipsWoodOnVehicleViewModel _chipsWoodOnVehicleView;
    private string _measurementDir;
    /// <summary>
    /// Nullable: when it is null, Process matches no case and the == tests in the report, help and
    /// save commands are false.
    /// </summary>
    private MeasurementMode? _measurementMode;
    #endregion Private Data Members

    #region Public

    #region Commands

    /// <summary>
    /// Occurs when WindowLoadedEvent is executed.
    /// </summary>
    public CommandHandler WindowLoadedEvent
    {
        get
        {
            return _windowLoadedEvent ?? (_windowLoadedEvent = new CommandHandler(p =>
            {
                // Only a command-line launch processes on load; the mode and folder were already
                // taken from the options in the constructor, and Process returns early if no
                // folder was given.
                if (App.CommandLineLaunch)
                {
                    Process();
                }
            }));
        }
    }

    public CommandHandler WindowClose
    {
        get
        {
            return _windowClose ?? (_windowClose = new CommandHandler(p =>
            {
                if (p == null)
                {
                    return;
                }
                // A non-null parameter that is not a Window makes this cast throw
                // InvalidCastException.
                var window = (Window)p;
                window?.Close();
            }));
        }
    }

    /// <summary>
    /// Occurs when WindowClosingEvent is executed.
    /// </summary>
    public CommandHandler WindowClosingEvent
    {
        get
        {
            return _windowClosingEvent ?? (_windowClosingEvent = new CommandHandler(p =>
            {
            }));
        }
    }

    /// <summary>
    /// Occurs when OpenMeasurementCommand is executed.
    /// </summary>
    public CommandHandler OpenMeasurementCommand
    {
        get
        {
            return _openMeasurementCommand ?? (_openMeasurementCommand = new CommandHandler(p =>
            {
                var fbDlg = new VistaFolderBrowserDialog();
                // ShowDialog returns a nullable bool; only true updates the folder and processes
                // it, so cancelling keeps the previous folder.
                if (fbDlg.ShowDialog() == true)
                {
                    _measurementDir = fbDlg.SelectedPath;
                    Process();
                }
            }));
        }
    }

    /// <summary>
    /// Occurs when ReportCommand is executed.
    /// </summary>
    public CommandHandler ReportCommand
    {
        get
        {
            return _reportCommand ?? (_reportCommand = new CommandHandler(p =>
            {
                if (_measurementMode == MeasurementMode.RoundWoodOnVehicle)
                {
                    OpenRoundWoodOnVehicleReport();
                }
            }));
        }
    }

    /// <summary>
    /// Occurs when HelpCommand is executed.
    /// </summary>
    public CommandHandler HelpCommand
    {
        get
        {
            return _helpCommand ?? (_helpCommand = new CommandHandler(p =>
            {
                if (_measurementMode == MeasurementMode.RoundWoodOnVehicle)
                {
                    OpenRoundWoodOnVehicleHelp();
                }
            }));
        }
    }

    /// <summary>
    /// Occurs when AboutCommand is executed.
    /// </summary>
    public CommandHandler AboutCommand
    {
        get
        {
            return _aboutCommand ?? (_aboutCommand = new CommandHandler(p =>
            {
                OpenAbout();
            }));
        }
    }

    /// <summary>
    /// Occurs when SaveCommand is executed.
    /// </summary>
    public CommandHandler SaveCommand
    {
        get
        {
            return _saveCommand ?? (_saveCommand = new CommandHandler(p =>
            {
                if (_measurementMode == MeasurementMode.RoundWoodOnVehicle)
                {
                    // Saving needs a folder, so nothing is written until one has been opened or
                    // given on the command line.
                    if (RoundWoodOnVehicleView != null
                        && !string.IsNullOrEmpty(_measurementDir))
                    {
                        RoundWoodOnVehicleView.Save(_measurementDir);
                    }
                }
                // The window closes after the save attempt whatever the mode, so the save finishes
                // first; with a null parameter nothing is closed.
                if (p == null)
                {
                    return;
                }
                var window = (Window)p;
                window?.Close();
            }));
        }
    }
    #endregion Commands
    #region Properties

    public SettingsModel Settings
    {
        get { return _settings; }
        set
        {
            _settings = value; OnPropertyChanged("Settings");
        }
    }

    [Store]
    public RoundWoodOnVehicleViewModel RoundWoodOnVehicleView
    {
        get { return _roundWoodOnVehicleView; }
        set
        {
            _roundWoodOnVehicleView = value; OnPropertyChanged("RoundWoodOnVehicleView");
        }
    }

    [Store]
    public ChipsWoodOnVehicleViewModel ChipsWoodOnVehicleView
    {
        get { return _chipsWoodOnVehicleView; }
        set
        {
            _chipsWoodOnVehicleView = value; OnPropertyChanged("ChipsWoodOnVehicleView");
        }
    }
    #endregion Properties
    #endregion Public

    #region Constructors

    public MainViewModel()
    {
        // Settings is set through the property and must be non-null, because the mode is read from
        // it below.
        Settings = App.Settings;
        RoundWoodOnVehicleView = new RoundWoodOnVehicleViewModel();
        ChipsWoodOnVehicleView = new ChipsWoodOnVehicleViewModel();

        _measurementMode = Settings.MeasurementMode;
        // Options override the stored mode and supply the folder together; a command-line launch
        // with null Options keeps the settings mode and sets no folder.
        if (App.CommandLineLaunch && App.Options != null)
        {
            _measurementMode = App.Options.MeasurementMode;
            _measurementDir = App.Options.MeasurementDir;
        }
    }

    ~MainViewModel()
    {
    }
    #endregion Constructors

    #region Methods

    #region Private

    private void Process()
    {
        if (string.IsNullOrEmpty(_measurementDir))
        {
            return;
        }
        // Only round-wood mode opens anything here.
        switch (_measurementMode)
        {
            case MeasurementMode.RoundWoodOnVehicle:
                if (RoundWoodOnVehicleView != null)
                {
                    RoundWoodOnVehicleView.Open(_measurementDir);
                }
                break;
            case MeasurementMode.ChipsWoodOnVehicle:
                break;
        }
    }

    /// <summary>
    /// Открыть отчет по окончательному расчёту круглого леса на транспортном средстве
    /// </summary>
    private void OpenRoundWoodOnVehicleReport()
    {
        // Returns without writing a file unless a round-wood result with a stack list exists.
        if (RoundWoodOnVehicleView == null ||
            RoundWoodOnVehicleView.ProcessResult == null ||
            RoundWoodOnVehicleView.ProcessResult.Stacks == null)
        {
            return;
        }
        string html = "";
        string headerTemplatedFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ReportTemplates\\HeaderWoodTemplate.htmlt");
        // Without the header template, html stays empty, so the later replacements have nothing to
        // fill and Report.html is written empty.
        if (File.Exists(headerTemplatedFilePath))
        {
            html = File.ReadAllText(headerTemplatedFilePath);
        }

        // Данные
        var stacks = RoundWoodOnVehicleView.ProcessResult.Stacks;

        string dataHtml = "";
        double sumDenseVolume = 0;
        string dataTemplateFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ReportTemplates\\DataWoodTemplate.htmlt");
        if (File.Exists(dataTemplateFilePath))
        {
            dataHtml = File.ReadAllText(dataTemplateFilePath);
            List<string> dataRows = new List<string>();
            int index = 0;
            foreach (var stack in stacks)
            {
                // Each stack yields one row from the data template: #1 is the 1-based row number,
                // #2 is sort and species, #3 to #5 are width, height and length in the plain F
                // format, whose decimal count comes from the current culture, #6 is Kpd with two
                // decimals and #7 is dense volume with three. Replacements run in order, so text
                // inserted for one placeholder is scanned by the later ones.
                dataRows.Add(dataHtml
                     .Replace("#1", (index + 1).ToString())
                     .Replace("#2", stack.Measure.WoodSort + ", " + stack.Measure.WoodSpecies)
                     .Replace("#3", stack.Measure.Width.ToString("F"))
                     .Replace("#4", stack.Measure.Height.ToString("F"))
                     .Replace("#5", stack.Measure.Length.ToString("F"))
                     .Replace("#6", stack.Measure.Kpd.ToString("F2"))
                     .Replace("#7", stack.Measure.DenseVolume.ToString("F3")));
                // The total is summed only when the data template exists; without it the report
                // shows a zero total.
                sumDenseVolume += stack.Measure.DenseVolume;
                index++;
            }
            dataHtml = "";
            if (dataRows.Count > 0)
            {
                // Aggregate without a seed throws on an empty sequence, hence the count check;
                // rows are joined with newlines, so three stacks give three rows separated by two
                // newlines.
                dataHtml = dataRows.Aggregate((a, b) => a + "\n" + b);
            }
        }

        //Footer
        string footerHtml = "";
        string footerTemplateFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ReportTemplates\\FooterWoodTemplate.htmlt");
        if (File.Exists(footerTemplateFilePath))
        {
            footerHtml = File.ReadAllText(footerTemplateFilePath);
            // The footer template, with #1 removed, is placed twice, joined by a newline.
            List<string> footerParts = new List<string> {
                footerHtml.Replace("#1",""),
                footerHtml.Replace("#1","")
            };
            footerHtml = "";
            if (footerParts.Count > 0)
            {
                footerHtml = footerParts.Aggregate((a, b) => a + "\n" + b);
            }
        }

        // The current time is the fallback when the folder name does not parse as a date and time.
        DateTime measurementDate = DateTime.Now;
        string directory = RoundWoodOnVehicleView.MeasurementDir;
        string licensePlate = "";
        string trailerPlate = "";
        if (directory is not null)
        {
            // выбираем дату
            if (DateTime.TryParse(Path.GetFileName(directory).Replace("_", ":"), out DateTime parsedDate))
            {
                measurementDate = parsedDate;
            }
            // выбираем гос. номер машины
            string licenseFilePath = Path.Combine(directory,
                App.Settings.RoundWoodOnVehicleSettings.DataSettings.LicensePlateFileName);
            if (File.Exists(licenseFilePath))
            {
                // Plate files are read as code page 1251 (Windows Cyrillic), and only their first
                // line is used; a missing or empty file leaves the plate empty.
                var plateLines = File.ReadAllLines(licenseFilePath, System.Text.Encoding.GetEncoding(1251));
                if (plateLines.Any())
                {
                    licensePlate = plateLines[0];
                }
            }
            // выбираем гос. номер прицепа
            string trailerFilePath = Path.Combine(directory,
                App.Settings.RoundWoodOnVehicleSettings.DataSettings.TrailerPlateFileName);
            if (File.Exists(trailerFilePath))
            {
                var plateLines = File.ReadAllLines(trailerFilePath, System.Text.Encoding.GetEncoding(1251));
                if (plateLines.Any())
                {
                    trailerPlate = plateLines[0];
                }
            }
        }

        // Header placeholders: #1 is the title, #2 the date as dd.MM.yyyy HH:mm:ss, #3 the vehicle
        // plate, #4 the data rows, #5 the total volume with three decimals, #6 the footer and #7
        // the trailer plate. Inserted text is scanned by the later replacements, so a plate or row
        // containing #5 would have it replaced.
        string fullHtml = html
            .Replace("#1", $"Протокол замера лесовоза").Replace("#2", $"{measurementDate:dd.MM.yyyy HH:mm:ss}")
            .Replace("#3", licensePlate)
            .Replace("#4", dataHtml)
            .Replace("#5", $"{sumDenseVolume:F3}")
            .Replace("#6", footerHtml)
            .Replace("#7", trailerPlate);

        // Report.html in the application folder is overwritten on each call; a write failure
        // throws out of this method, since nothing here catches it.
        var htmlFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Report.html");
        File.WriteAllText(htmlFile, fullHtml);

        System.Diagnostics.Process process = new System.Diagnostics.Process();
        process.StartInfo = new ProcessStartInfo(htmlFile);
        // UseShellExecute lets the operating system open the file with its default program for
        // .html files.
        process.StartInfo.UseShellExecute = true;
        process.Start();
    }

    /// <summary>
    /// Открыть справку по замеру на транспортном средстве
    /// </summary>
    private void OpenRoundWoodOnVehicleHelp()
    {
        const string infolder = "RoundWoodOnVehicle";
        var htmlFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Help", infolder, "index.html");
        // Returns silently when the help page is absent; otherwise the page opens the same way as
        // the report.
        if (!File.Exists(htmlFile))
        {
            return;
        }
        System.Diagnostics.Process process = new System.Diagnostics.Process();
        process.StartInfo = new ProcessStartInfo(htmlFile);
        process.StartInfo.UseShellExecute = true;
        process.Start();
    }

    /// <summary>
    /// Показать панель О программе
    /// </summary>
    private void OpenAbout()
    {
        var aboutView = new AboutView();
        // ShowDialog blocks until the About window closes.
        var dialogResult = aboutView.ShowDialog();
        if (dialogResult is true)
        {
        }
    }
    #endregion Private
    #endregion Methods
}
