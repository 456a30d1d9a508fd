/*
 * Measures round-wood stacks on a vehicle from a point cloud stored in a measurement folder.
 * ProcessData loads a PLY or LMC cloud, optionally filters outliers, normalizes the axes and thins
 * the cloud to a grid outline, then splits it along Z into stacks, using either a neuro markup XML
 * or the classic splitter. It then finds lower bases and rails, renders left and right projection
 * images, and CalculateVolume and ViewCalculation derive width, height, length and volume for each
 * stack. In View access mode, stacks and rails are read back from the saved XML report and only
 * length and volume are recomputed. Heavy work runs on a background task that advances a
 * step-counted progress overlay and pushes results to the projection, total-scheme and area-scheme
 * view models through the UI dispatcher; Save writes the result back as XML.
 */
#pragma warning disable 1591
using ForestEngine.Models;
using ForestEngine.Models.RoundWoodOnVehicle;
using ForestEngine.Shared.Models;
using ForestEngine.Shared.Models.RoundWoodOnVehicle;
using ForestEngine.Shared.Models.Settings.RoundWoodOnVehicle;
using ForestEngine.Shared.Services.RoundWoodOnVehicle;
using ForestEngine.Views;
using NLog;
using PCLToolsCSharp;
using static PCLToolsCSharp.PCLToolsData;
using CymeRa.Math;
using CymeRa.Math.Contours;
using CymeRa.Math.Geometry;
using CymeRa.PlyParser.Models;
using CymeRa.PointCloud2Image.Models;
using CymeRa.Services.Models;
using CymeRa.WpfTools;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;
using System.Windows;

namespace ForestEngine.ViewModels
{
    /// <summary>
    ///     Модель представления измерения пачки пиловочника
    /// </summary>
    public class RoundWoodOnVehicleViewModel : BaseViewModel
    {
        #region Private Конструкты

        private const bool ConvertVolume2Int = true;
        /// <summary>
        /// Fraction of a stack's own Z extent that CalculateVolume cuts from each end before
        /// slicing contours; with 0.25 and a stack 4000 long in Z, 1000 is dropped at each end and
        /// only the middle 2000 is measured.
        /// </summary>
        private const float StackEdgeTrimRatio = 0.25f;
        private CommandHandler _togglePanelCommand;
        private CommandHandler _expandProjectionsCommand;
        private CommandHandler _expandTotalSchemeCommand;
        private CommandHandler _expandAreaSchemeCommand;
        private bool _isImagePanelOpen;
        private string _measurementDir;
        private RoundWoodOnVehicleProjectionsViewModel _projectionsView;
        private RoundWoodOnVehicleTotalSchemeViewModel _totalSchemeView;
        private RoundWoodOnVehicleAreaSchemeViewModel _areaSchemeView;
        /// <summary>
        /// Current measurement result; pipeline steps add stacks and rails through this field,
        /// while the ProcessResult property exposes the same object and raises notifications and
        /// projection refreshes.
        /// </summary>
        private ResultModel _processResult;
        private int _numberOfStacks;
        private ProgressViewModel _progressBar;
        private bool _useNeuroMarkup;
        private double _overlayProgressValue;
        private RoundWoodOnVehicleSettingsModel _settings;
        /// <summary>
        /// The three cloud stages are kept side by side: raw points as read, points after optional
        /// outlier filtering, and the axis-normalized, grid-thinned outline used for splitting,
        /// volume and projection images.
        /// </summary>
        private List<ColoredVector3> _initialVertices;
        private List<ColoredVector3> _filteredVertices;
        private List<ColoredVector3> _normalizedVertices;
        /// <summary>
        /// Left and right projection images from Set2DView, kept so UpdateProjections can resend
        /// them whenever ProcessResult is replaced.
        /// </summary>
        private Pc2ImageOutputModel _pc2ImageLeftData;
        private Pc2ImageOutputModel _pc2ImageRightData;
        /// <summary>
        /// Measured plate contours per stack, keyed by the stack's position in
        /// ProcessResult.Stacks; a stack that received no points in CalculateVolume has no key.
        /// </summary>
        private Dictionary<int,List<MeasuredContour>> _measuredStackContours;
        /// <summary>
        /// Nominal lengths used to snap stack lengths; ProcessData first builds them from the
        /// settings template, and the classic splitter then replaces them with its own output.
        /// </summary>
        private List<NominalSizeModel> _nominalLengths;
        /// <summary>
        /// Depth shading for projection images; GetInitialPointCloud turns it off after a PLY load,
        /// which keeps per-point colors, and on after an LMC load, where every point is white.
        /// </summary>
        private bool _useDepthGradient;
        /// <summary>
        /// Localized step captions plus the index of the next caption; SetProgress shows the
        /// caption at the index and then advances it, so a run must make exactly as many
        /// SetProgress calls as CreateProgressSteps adds entries.
        /// </summary>
        private List<string> _progressSteps;
        private int _progressStepsIndex;
        /// <summary>
        /// Starts true so the loading overlay is up before the first Open completes.
        /// </summary>
        private bool _loading = true;
        private string _overlayProgressText = "Инициализация...";
        private bool _initialStartup = true;
        /// <summary>
        /// Localized action descriptions indexed by manual action type minus one; each holds the
        /// placeholder #1, which SaveManualActions replaces with the 1-based stack number.
        /// </summary>
        private string[] _manualActionNames =
        [
            $"{(string)Application.Current.TryFindResource("l_Stack")} #1, {(string)Application.Current.TryFindResource("l_ManualActionAddStack")}",
            $"{(string)Application.Current.TryFindResource("l_Stack")} #1, {(string)Application.Current.TryFindResource("l_ManualActionRemoveStack")}",
            $"{(string)Application.Current.TryFindResource("l_Stack")} #1, {(string)Application.Current.TryFindResource("l_ManualActionEditLength")}",
            $"{(string)Application.Current.TryFindResource("l_Stack")} #1, {(string)Application.Current.TryFindResource("l_ManualActionEditLowerBase")}"
        ];

        #endregion

        #region Public Конструкторы

        /// <summary>
        ///     Конструктор
        /// </summary>
        public RoundWoodOnVehicleViewModel()
        {
            // The null-forgiving operator assumes the application settings were loaded before this
            // view model is created.
            _settings = App.RoundWoodOnVehicleSettings!;
            ProjectionsView = new RoundWoodOnVehicleProjectionsViewModel();
            TotalSchemeView = new RoundWoodOnVehicleTotalSchemeViewModel();
            // The total scheme reports selection and open requests through these events; the
            // finalizer detaches the same two handlers.
            TotalSchemeView.OnStackSchemeSelected += OnStackSchemeSelected;
            TotalSchemeView.OnStackSchemeOpened += OnStackSchemeOpened;
            AreaSchemeView = new RoundWoodOnVehicleAreaSchemeViewModel();

            _processResult = new ResultModel();
            _initialVertices = [];
            _filteredVertices = [];
            _normalizedVertices = [];

            _pc2ImageLeftData = new Pc2ImageOutputModel();
            _pc2ImageRightData = new Pc2ImageOutputModel();
            _measuredStackContours = [];
            _nominalLengths = [];

            _useDepthGradient = true;
            _progressBar = new ProgressViewModel();
            _progressSteps = [];
            // The step list is chosen from App.Options.Access as it stands at construction, so the
            // progress captions follow that access mode for the lifetime of this instance.
            CreateProgressSteps();
        }

        ~RoundWoodOnVehicleViewModel()
        {
            // The property may have been set to null since construction, in which case nothing is
            // attached to detach.
            if (TotalSchemeView == null) 
                return;

            TotalSchemeView.OnStackSchemeSelected -= OnStackSchemeSelected;
            TotalSchemeView.OnStackSchemeOpened -= OnStackSchemeOpened;
        }

        #endregion

        #region Public Свойства

        /// <summary>
        ///     Команда показать/скрыть панель
        /// </summary>
        public CommandHandler TogglePanelCommand =>
            _togglePanelCommand ??= new CommandHandler(_ => { IsImagePanelOpen = !IsImagePanelOpen; },
                null);

        /// <summary>
        ///     Команда расширить изображения проекций
        /// </summary>
        public CommandHandler ExpandProjectionsCommand =>
            _expandProjectionsCommand ??= new CommandHandler(_ =>
            {
                if (ProjectionsView == null) return;

                // The dialog works on the live projections view model and receives a flag that
                // allows editing only in Edit access mode.
                RoundWoodOnVehicleExpandedProjectionsView view =
                    new RoundWoodOnVehicleExpandedProjectionsView(ProjectionsView,
                        App.Options?.Access == AccessMode.Edit);
                view.ShowDialog();
                // When the dialog leaves a ResultModel in its Tag, it becomes the new result; the
                // ProcessResult setter immediately resends the projection images paired with it.
                if (view.Tag is ResultModel dialogResult)
                {
                    ProcessResult = dialogResult;
                    Loading = true;
                    Task.Run(() =>
                    {
                        // Jumps the progress index to the volume-calculation entry: View mode has
                        // 8 steps, so UpdateCalculation's two calls show indices 6 and 7 (7*100/8
                        // = 87 percent, then 100); Edit mode has 9 steps, so they show 7 and 8.
                        _progressStepsIndex = App.Options?.Access == AccessMode.View
                            ? 6
                            : 7;
                        // Only volume and display are recomputed; stack ranges, lower bases and
                        // rails are taken as they stand in the returned result.
                        UpdateCalculation();
                    }).ContinueWith(_ => Loading = false);
                }
            }, null);

        /// <summary>
        ///     Команда расширить схема раскроя
        /// </summary>
        public CommandHandler ExpandTotalSchemeCommand =>
            _expandTotalSchemeCommand ??= new CommandHandler(_ =>
            {
                if (TotalSchemeView == null) return;

                // Modal; the dialog works directly on the shared total-scheme view model, so
                // nothing is read back afterwards.
                RoundWoodOnVehicleExpandedTotalSchemeView view =
                    new RoundWoodOnVehicleExpandedTotalSchemeView(TotalSchemeView);
                view.ShowDialog();
            }, null);

        /// <summary>
        ///     Команда расширить областное сечение
        /// </summary>
        public CommandHandler ExpandAreaSchemeCommand =>
            _expandAreaSchemeCommand ??= new CommandHandler(_ =>
            {
                if (AreaSchemeView == null) return;

                // Modal; the dialog works directly on the shared area-scheme view model, so
                // nothing is read back afterwards.
                RoundWoodOnVehicleExpandedAreaSchemeView view =
                    new RoundWoodOnVehicleExpandedAreaSchemeView(AreaSchemeView);
                view.ShowDialog();
            }, null);

        /// <summary>
        ///     Список имен файлов с изображениями для отображения
        /// </summary>
        public string[] OverlayImages { get; } =
        [
            "pack://application:,,,/Resources/Overlays/overlay1.jpeg",
            "pack://application:,,,/Resources/Overlays/overlay2.jpeg",
            "pack://application:,,,/Resources/Overlays/overlay3.jpeg",
            "pack://application:,,,/Resources/Overlays/overlay4.jpeg"
        ];

        /// <summary>
        ///     Интервал смены слайдов
        /// </summary>
        public TimeSpan OverlayImageChangeInterval { get; } = TimeSpan.FromSeconds(3);

        /// <summary>
        ///     Флаг открыта ли панель с изображениями проекций
        /// </summary>
        public bool IsImagePanelOpen
        {
            get => _isImagePanelOpen;
            set
            {
                _isImagePanelOpen = value;
                OnPropertyChanged(nameof(IsImagePanelOpen));
            }
        }
        
        /// <summary>
        ///     Путь к измеряемой директории
        /// </summary>
        public string MeasurementDir
        {
            get => _measurementDir;
            set
            {
                _measurementDir = value;
                OnPropertyChanged(nameof(MeasurementDir));
            }
        }

        /// <summary>
        ///     Модель представления проекций облака точек
        /// </summary>
        public RoundWoodOnVehicleProjectionsViewModel? ProjectionsView
        {
            get => _projectionsView;
            set
            {
                _projectionsView = value;
                OnPropertyChanged(nameof(ProjectionsView));
            }
        }

        /// <summary>
        ///     Модель представления итоговой схемы
        /// </summary>
        public RoundWoodOnVehicleTotalSchemeViewModel? TotalSchemeView
        {
            get => _totalSchemeView;
            set
            {
                _totalSchemeView = value;
                OnPropertyChanged(nameof(TotalSchemeView));
            }
        }

        /// <summary>
        ///     Модель представления областного сечения
        /// </summary>
        public RoundWoodOnVehicleAreaSchemeViewModel? AreaSchemeView
        {
            get => _areaSchemeView;
            set
            {
                _areaSchemeView = value;
                OnPropertyChanged(nameof(AreaSchemeView));
            }
        }

        /// <summary>
        ///     Результат обработки данных
        /// </summary>
        public ResultModel? ProcessResult
        {
            get => _processResult;
            set
            {
                _processResult = value;
                OnPropertyChanged(nameof(ProcessResult));
                // Each assignment resends the current projection images together with the new
                // result, so the projections view always pairs images with the result in force.
                UpdateProjections();
            }
        }

        /// <summary>
        ///     Количество стэков
        /// </summary>
        public int NumberOfStacks
        {
            get => _numberOfStacks;
            set
            {
                _numberOfStacks = value;
                OnPropertyChanged(nameof(NumberOfStacks));
            }
        }

        /// <summary>
        ///     Flag Идет ли загрузка данных?
        /// </summary>
        public bool Loading
        {
            get => _loading;
            set
            {
                _loading = value;
                OnPropertyChanged(nameof(Loading));
            }
        }

        /// <summary>
        ///     Модель представления статуса прогресса обработки данных
        /// </summary>
        public ProgressViewModel? ProgressBar
        {
            get => _progressBar;
            set
            {
                _progressBar = value;
                OnPropertyChanged(nameof(ProgressBar));
            }
        }

        /// <summary>
        ///     Flag Используется ли файл разметки нейросетью?
        /// </summary>
        public bool UseNeuroMarkup
        {
            get => _useNeuroMarkup;
            set
            {
                _useNeuroMarkup = value;
                OnPropertyChanged(nameof(UseNeuroMarkup));
            }
        }

        /// <summary>
        ///     Значение прогресса обработки (0..100)
        /// </summary>
        public double OverlayProgressValue
        {
            get => _overlayProgressValue;
            set
            {
                _overlayProgressValue = value;
                OnPropertyChanged(nameof(OverlayProgressValue));
            }
        }

        /// <summary>
        ///     Текст прогресса обработки
        /// </summary>
        public string OverlayProgressText
        {
            get => _overlayProgressText;
            set
            {
                _overlayProgressText = value;
                OnPropertyChanged(nameof(OverlayProgressText));
            }
        }

        /// <summary>
        ///     Flag Первичная загрузка данных?
        /// </summary>
        public bool InitialStartup
        {
            get => _initialStartup;
            set
            {
                _initialStartup = value;
                OnPropertyChanged(nameof(InitialStartup));
            }
        }
        
        #endregion

        #region Public Методы

        /// <summary>
        ///     Открыть сохраненную сессию
        /// </summary>
        public void Open(string dir)
        {
            // A null, empty or missing folder is ignored without touching Loading or
            // InitialStartup.
            if (string.IsNullOrEmpty(dir) || !Directory.Exists(dir)) return;

            MeasurementDir = dir;
            Loading = true;
            // Processing runs on the thread pool; the UI-bound updates inside it go through the
            // dispatcher in SetProgress, UpdateProjections and ViewCalculation.
            Task.Run(() =>
            {
                try
                {
                    ProcessData(dir);
                }
                catch (Exception e)
                {
                    // Only the exception message is logged; whatever part of the result was filled
                    // before the failure stays in place.
                    _logger.Error($"ProcessData error: {e.Message}");
                }
            }).ContinueWith(_ =>
            {
                // The continuation runs whether ProcessData finished or threw, so the overlay
                // always closes and the initial-startup flag is cleared.
                InitialStartup = false;
                Loading = false;
            });
        }

        /// <summary>
        ///     Сохранить сессию
        /// </summary>
        public void Save(string dir)
        {
            // Nothing is written when the folder does not exist.
            if (!Directory.Exists(dir)) return;

            // The source cloud and the manual action list are copied to the manual-edit folder
            // before the report is written.
            if (ProcessResult.ManualActions.Any()) SaveManualActions(dir);

            MeterData meterData = new MeterData();
            meterData.MeterInfo.Login = App.Options?.Login ?? "";
            meterData.MeterInfo.ManualActions = ProcessResult.ManualActions;
            int packNumber = 0;
            // Packs are numbered from 1 in ProcessResult.Stacks order; LoadMeasureReport reads
            // them back in list order, so stack order survives a save and reload.
            foreach (StackModel stackData in ProcessResult.Stacks)
            {
                // Each pack holds a single measure with ID 101, which both SelectedMeasureID and
                // LastID point to. The height marker spans LowerBaseLevel to LowerBaseLevel +
                // Height, for example 500 to 2500 for a base of 500 and a height of 2000. The
                // length marker is the stack's Z range, whose ends LoadMeasureReport reads back
                // from Start.X and End.X.
                meterData.Packs.Add(new Pack
                {
                    PackNum = ++packNumber,
                    SelectedMeasureID = 101,
                    LastID = 101,
                    TreeRawType = stackData.Measure.WoodSort ?? String.Empty,
                    TreeType = stackData.Measure.WoodSpecies ?? String.Empty,
                    Measures =
                    [
                        new Measure
                        {
                            // Volumes are stored multiplied by 1000000, and LoadMeasureReport
                            // divides FullboxVolume by the same factor; a Volume of 28.8 is
                            // written as 28800000.
                            Id = 101,
                            Width = stackData.Measure.Width,
                            Height = stackData.Measure.Height,
                            Length = stackData.Measure.Length,
                            Area = 0,
                            FullboxVolume = stackData.Measure.Volume * 1000000,
                            DenseVolume = stackData.Measure.DenseVolume * 1000000,
                            Kpd = stackData.Measure.Kpd
                        }
                    ],
                    MetricMarkers = new DimensionMarkers
                    {
                        Width = new RangeMarker(0d, 0d),
                        Height = new RangeMarker(stackData.LowerBaseLevel, stackData.LowerBaseLevel + stackData.Measure.Height),
                        Length = new RangeMarker(stackData.Range.Min, stackData.Range.Max)
                    },
                    LowerBaseLevel = stackData.LowerBaseLevel,
                    HasLoader = stackData.Measure.HasLoader
                });
            }

            // Rails are written unchanged so that View mode can restore them and exclude the same
            // Z ranges when volume is recomputed.
            foreach (RailModel rail in ProcessResult.Rails) meterData.Rails.Add(rail);

            // The file name defaults to data.xml unless OutputFileName is set; LoadMeasureReport
            // resolves the name the same way, so both always point at the same file.
            string pathToSave = Path.Combine(dir, "data.xml");
            if (App.Options != null && !string.IsNullOrEmpty(App.Options.OutputFileName))
                pathToSave = Path.Combine(dir, App.Options.OutputFileName);
            XmlHelperModel<MeterData>.SaveToFile(pathToSave, meterData);
        }

        /// <summary>
        ///     Старт обработки облака точек в консольном режиме
        /// </summary>
        public void StartConsole(string dir)
        {
            // Runs synchronously on the calling thread and writes the report into the folder that
            // was processed.
            ProcessData(dir);
            Save(dir);
        }
        #endregion

        #region Private Методы
        
        // Создает список этапов прогресса обработки
        private void CreateProgressSteps()
        {
            // The first three steps are shared by both modes; the remaining ones must match, one
            // for one, the SetProgress calls in ProcessData's branch for the mode.
            _progressSteps =
            [
                (string)Application.Current.TryFindResource("p_Loading3D"),
                (string)Application.Current.TryFindResource("p_Filtering"),
                (string)Application.Current.TryFindResource("p_Normalization")
            ];
            // View mode has 3 shared plus 5 steps, 8 in all, with indices 0 to 7; Edit mode has 3
            // shared plus 6 steps, 9 in all, with indices 0 to 8.
            if (App.Options?.Access == AccessMode.View)
                _progressSteps.AddRange([
                    (string)Application.Current.TryFindResource("p_MeasureDataLoading"),
                    (string)Application.Current.TryFindResource("p_MeasureVisualization"),
                    (string)Application.Current.TryFindResource("p_ResultOutput"),
                    (string)Application.Current.TryFindResource("p_VolumeCalculation"),
                    (string)Application.Current.TryFindResource("p_ResultOutput")
                ]);
            else
                _progressSteps.AddRange([
                    (string)Application.Current.TryFindResource("p_StackSplitting"),
                    (string)Application.Current.TryFindResource("p_LowerBaseCalculation"),
                    (string)Application.Current.TryFindResource("p_RailRecognition"),
                    (string)Application.Current.TryFindResource("p_MeasureVisualization"),
                    (string)Application.Current.TryFindResource("p_VolumeCalculation"),
                    (string)Application.Current.TryFindResource("p_ResultOutput")
                ]);
        }
        
        // Устанавливает текущее значение прогресса обработки
        private void SetProgress()
        {
            // The percentage is computed in integer arithmetic before conversion to double; at
            // index 2 of 9 steps it is 3*100/9 = 33.
            int totalSteps = _progressSteps.Count;

            // Dispatcher.Invoke blocks the worker until the UI thread has applied both properties.
            Application.Current.Dispatcher.Invoke(() =>
            {
                OverlayProgressValue = ((_progressStepsIndex + 1) * 100 / totalSteps);
                OverlayProgressText = _progressSteps[_progressStepsIndex];
            });

            _progressStepsIndex++;
        }
        
        // Обрабатывает данные измерения
        private void ProcessData(string dir)
        {
            // All per-run state is reset, so reopening a folder never mixes with the stacks,
            // clouds or contours of an earlier run.
            _progressStepsIndex = 0;
            UseNeuroMarkup = false;
            _processResult = new ResultModel();
            _initialVertices = [];
            _filteredVertices = [];
            _normalizedVertices = [];
            _pc2ImageLeftData = new Pc2ImageOutputModel();
            _pc2ImageRightData = new Pc2ImageOutputModel();
            _measuredStackContours = [];

            string markupPath = Path.Combine(dir, _settings.DataSettings.NeuroMarkupFileName);
            // Neuro markup is used only when a markup file name is configured and that file exists
            // in the measurement folder.
            UseNeuroMarkup = !string.IsNullOrEmpty(_settings.DataSettings.NeuroMarkupFileName) && File.Exists(markupPath);

            // Импорт облака точек для отображения
            GetInitialPointCloud(dir);

            // Фильтрация облака точек
            GetFilteredPointCloud(_initialVertices);

            // Нормализация облака точек
            GetNormalizedPointCloud(_filteredVertices);

            // Template nominal lengths apply in both modes; in the classic path GetStacksByClassic
            // overwrites them with the splitter's list.
            _nominalLengths = SharedGeometry.GetNominalLengthsByTemplate(_settings.StackSptitterSettings.NominalLengths, _settings.StackSptitterSettings.NominalLengthDelta);
            // Assigning through the property raises notification and resends the projection
            // images; _processResult now refers to this object, which the steps below fill.
            ProcessResult = new ResultModel();

            // View mode rebuilds stacks and rails from the saved report instead of segmenting the
            // cloud. It then renders images and recomputes only length and volume, because
            // CalculateVolume keeps the saved width and height in this mode.
            if (App.Options?.Access == AccessMode.View)
            {
                SetProgress();
                LoadMeasureReport(dir);
                SetProgress();
                Set2DView(_normalizedVertices);
                SetProgress();
                UpdateCalculation();
                return;
            }

            SetProgress();

            // Сегментирование
            List<Range3Model> stackBounds = [];
            List<StackRangeModel> stackRanges = [];
            List<LowerBaseCalculatorOutputModel> lowerBaseResults = [];
            // Colors are dropped; segmentation, lower-base calculation and rail recognition work
            // on positions only.
            List<Vector3> vertices = _normalizedVertices.Select(v => v.Vector).ToList();

            if (UseNeuroMarkup)
            {
                stackBounds = GetStacksByNeuroMarkup(markupPath);
                // облако нормализовано от рамки отфильтрованного облака, ось Z может быть обращена
                Range3Model boundingBox = SharedGeometry.GetBoundingBox(_filteredVertices);
                // Markup boxes are in filtered-cloud coordinates, so their Z limits are shifted to
                // the normalized origin the same way ApplyAxisNormalization shifts points. With a
                // filtered box Z 100..900 and a markup box Z 300..500, the stack range becomes
                // 200..400, or 400..600 when InvertAxisZ mirrors Z as Max minus value.
                bool invertAxisZ = _settings.PreProcessingSettings.InvertAxisZ;
                SetProgress();

                foreach (var stackBound in stackBounds)
                {
                    stackRanges.Add(new StackRangeModel
                    {
                        Min = invertAxisZ ? boundingBox.Max.Z - stackBound.Max.Z : stackBound.Min.Z - boundingBox.Min.Z,
                        Max = invertAxisZ ? boundingBox.Max.Z - stackBound.Min.Z : stackBound.Max.Z - boundingBox.Min.Z
                    });

                    // The lower base is the markup box's bottom Y relative to the filtered cloud's
                    // minimum Y, which matches the normalized Y origin.
                    lowerBaseResults.Add(new LowerBaseCalculatorOutputModel
                    {
                        Value = stackBound.Min.Y - boundingBox.Min.Y
                    });
                }
            }
            else
            {
                stackRanges = GetStacksByClassic(vertices);
                SetProgress();

                // The calculator is configured with the min and max range values from settings and
                // is run once on the cloud segment inside each non-cabin range.
                LowerBaseCalculator lowerBaseCalculator = new LowerBaseCalculator(
                    new LowerBaseCalculatorSettingsModel
                    {
                        MinRangeValue = _settings.LowerBaseCalculatorSettings.MinRangeValue,
                        MaxRangeValue = _settings.LowerBaseCalculatorSettings.MaxRangeValue
                    });

                LowerBaseCalculatorOutputModel resultModel = default!;
                foreach (StackRangeModel stackRange in stackRanges)
                {
                    // Cabin ranges are skipped here and again when stacks are built below, which
                    // keeps lowerBaseResults aligned with ProcessResult.Stacks by position in the
                    // classic path.
                    if (stackRange.IsCabin)
                        continue;

                    List<Vector3> segment = SharedGeometry.GetVerticeSegmentByRange(vertices, stackRange);
                    lowerBaseCalculator.Calculate(segment, out resultModel);
                    lowerBaseResults.Add(resultModel);
                }
            }

            SetProgress();

            int stackCounter = 0;
            Dictionary<int, List<Vector3>> stackVertices = new Dictionary<int, List<Vector3>>();
            List<RailRecognizerOutputModel> railsBounds = [];
            // One recognizer is reused for every stack; for each stack segment, its output lists
            // rail boxes on the min side and on the max side.
            RailRecognizer railRecognizer = new RailRecognizer(_settings.RailRecognizerSettings);

            // стэки пачки
            foreach (StackRangeModel stackRange in stackRanges)
            {
                if (stackRange.IsCabin)
                    continue;

                StackModel stackData = new StackModel
                {
                    Range = stackRange,
                    Measure = new StackMeasureModel()
                };

                _processResult.Stacks.Add(stackData);

                List<Vector3> stackSegment = SharedGeometry.GetVerticeSegmentByRange(vertices, stackRange);
                stackVertices.Add(stackCounter++, stackSegment);

                railRecognizer.Recognize(stackSegment, out RailRecognizerOutputModel recognizeResultModel);
                railsBounds.Add(recognizeResultModel);
            }

            // рельсы пачки
            foreach (RailRecognizerOutputModel railsBound in railsBounds)
            {
                // Min-side rails are tagged -1 and max-side rails 1; CalculateVolume uses only
                // each rail's Z extent, not the tag.
                foreach (Range3Model bound in railsBound.MinSideBounds) 
                    _processResult.Rails.Add(new RailModel
                    {
                        Range = bound,
                        Tag = -1
                    });

                foreach (Range3Model bound in railsBound.MaxSideBounds) 
                    _processResult.Rails.Add(new RailModel
                    {
                        Range = bound,
                        Tag = 1
                    });
            }

            // Нижний уровень стэков
            int counter = 0;
            // The n-th stack takes the n-th lower-base result, which relies on both lists having
            // been built in the same order.
            foreach (StackModel stack in _processResult.Stacks)
            {
                stack.LowerBaseLevel = lowerBaseResults[counter].Value;
                counter++;
            }

            SetProgress();

            // Отображение 2D схемы
            Set2DView(_normalizedVertices);

            // Расчет объема
            UpdateCalculation();
        }

        // Парсит входные данные и получает первоначальное облако точек
        private void GetInitialPointCloud(string dir)
        {
            SetProgress();

            // The first *.ply in the folder is taken; when several match, which one that is
            // depends on the order Directory.GetFiles returns.
            string plyPath = Directory.GetFiles(dir, "*.ply").FirstOrDefault()!;
            if (!string.IsNullOrEmpty(plyPath) && File.Exists(plyPath))
            {
                ParsePlyData(plyPath);
                _useDepthGradient = false;
                return;
            }
    
            // LMC is the fallback. With neither file the vertex list stays empty, and the
            // filtering, normalization and projection stages all return early on an empty list.
            string lmcPath = Directory.GetFiles(dir, "*.lmc").FirstOrDefault()!;
            if (String.IsNullOrEmpty(lmcPath) || !File.Exists(lmcPath))
                return;

            ParseLmcData(lmcPath);
            _useDepthGradient = true;
        }

        // Парсит PLY файл и получает облако точек
        private void ParsePlyData(string path)
        {
            PlyParserModel plyParser = new PlyParserModel(path);
            // On a failed parse, the vertex list is left as it was, which after ProcessData's
            // reset means empty.
            bool isSuccess = plyParser.Parse(out PlyDataModel plyData);
            if (!isSuccess) return;

            foreach (PlyVertexModel vertex in plyData.Vertices)
            {
                _initialVertices.Add(new ColoredVector3
                {
                    Vector = new Vector3(vertex.X, vertex.Y, vertex.Z),
                    Color = Color.FromArgb(vertex.Alpha, vertex.Red, vertex.Green, vertex.Blue)
                });
            }
        }
        
        // Парсит LMC файл и получает облако точек
        private void ParseLmcData(string path)
        {
            // The storage is created with fixed constructor arguments and filled from the file;
            // each stored contour is then flattened into individual points.
            ContourStorage contourStorage = new ContourStorage(1, 0, "");
            contourStorage.ReadContoursFromFile(path);

            // The list is reset here as well, so an LMC load never appends to earlier points.
            _initialVertices = [];
            if (contourStorage.Data == null) 
                return;
            
            // Coordinates are narrowed from double to float, and every point gets white because no
            // color is read from this format.
            foreach (List<Point3D<double>> contours in contourStorage.Data)
                foreach (Point3D<double> contourPoints in contours)
                    _initialVertices.Add(new ColoredVector3
                    {
                        Vector = new Vector3((float)contourPoints.X, (float)contourPoints.Y, (float)contourPoints.Z),
                        Color = Color.White
                    });
        }
        
        // Парсит входные данные и получает стэки классическим способом 
        private List<StackRangeModel> GetStacksByClassic(List<Vector3> vertices)
        {
            List<StackRangeModel> stacks = [];
            // Splitter settings are copied field by field from the application settings rather
            // than passing the settings object itself.
            StackSplitterSettingsModel stackSplitterSettings = new StackSplitterSettingsModel();
            stackSplitterSettings.SplitHistogramType = _settings.StackSptitterSettings.SplitHistogramType;
            stackSplitterSettings.SplitHeightRatio = _settings.StackSptitterSettings.SplitHeightRatio;
            stackSplitterSettings.SplitSmoother = _settings.StackSptitterSettings.SplitSmoother;
            stackSplitterSettings.NominalLengths = _settings.StackSptitterSettings.NominalLengths;
            stackSplitterSettings.NominalLengthDelta = _settings.StackSptitterSettings.NominalLengthDelta;
            
            // StackSplitter
            StackSplitter stackSplitter = new StackSplitter(stackSplitterSettings);
            stackSplitter.Split(vertices, out StackSplitterOutputModel stacksData);
            // The splitter's nominal lengths replace the template list built in ProcessData, so
            // CalculateVolume later snaps lengths to these.
            _nominalLengths = stacksData.NominalLengths;

            if (stacksData != null)
                stacks = stacksData.StackRanges;

            return stacks;
        }

        // Парсит входные данные и получает стэки с помощью размеченных данных нейросети
        private List<Range3Model> GetStacksByNeuroMarkup(string path)
        {
            List<Range3Model> stackBounds = [];
            // A missing file or a failed XML load yields an empty stack list.
            if (!File.Exists(path)) return stackBounds;
            
            StacksModel? dataMarkups = XmlHelperModel<StacksModel>.LoadFromFile(path);
            if (dataMarkups == null) return stackBounds;

            return dataMarkups.Stacks;
        }

        // Рассчитывает объем и визуализирует результат
        private void UpdateCalculation()
        {
            // Рассчет объема
            SetProgress();
            
            // Uses the normalized outline cloud, the same points that drove segmentation and the
            // projection images.
            CalculateVolume(_normalizedVertices);

            SetProgress();
            
            // Визуализация рассчитанных значений
            ViewCalculation();
        }

        // Парсит измеренные данные HHU 
        private void LoadMeasureReport(string dir)
        {
            string pathToData = Path.Combine(dir, "data.xml");
            if (App.Options != null && !string.IsNullOrEmpty(App.Options.OutputFileName))
                pathToData = Path.Combine(dir, App.Options.OutputFileName);
            if (!File.Exists(pathToData)) return;

            MeterData? meterDataReport = XmlHelperModel<MeterData>.LoadFromFile(pathToData);
            if (meterDataReport == null) return;

            foreach (Pack pack in meterDataReport.Packs)
            {
                // A pack without measures falls back to a freshly constructed Measure, so its
                // sizes come from that object's defaults.
                Measure measure = new Measure();
                if (pack.Measures.Any()) measure = pack.Measures[0];

                // Nominal length is snapped from the saved length; Range is rebuilt from the
                // length marker's X values, which Save wrote from the stack's Z range, and the
                // volume is divided back by 1000000.
                _processResult.Stacks.Add(new StackModel
                {
                    NominalLength = SharedGeometry.GetNearestNominalLength((float)measure.Length, _nominalLengths),
                    LowerBaseLevel = (float)pack.LowerBaseLevel,
                    Range = new RangeModel
                    {
                        Min = (float)pack.MetricMarkers.Length.Start.X,
                        Max = (float)pack.MetricMarkers.Length.End.X
                    },
                    Measure = new StackMeasureModel
                    {
                        WoodSort = pack.TreeRawType,
                        WoodSpecies = pack.TreeType,
                        Width = measure.Width,
                        Height = measure.Height,
                        Length = measure.Length,
                        Kpd = measure.Kpd,
                        Volume = measure.FullboxVolume / 1000000,
                        HasLoader = pack.HasLoader
                    }
                });
            }

            foreach (RailModel railModel in meterDataReport.Rails) 
                _processResult.Rails.Add(railModel);
        }

        // Сохраняет файл завимодействия пользователя с программой
        private void SaveManualActions(string dir)
        {
            // Without a configured target folder, nothing is copied or written.
            if (string.IsNullOrEmpty(_settings.DataSettings.ManuallyEditedDirName)) return;

            // The cloud source is chosen as in GetInitialPointCloud: the first PLY file, otherwise
            // the first LMC file, otherwise nothing is saved.
            string plyPath = Directory.GetFiles(dir, "*.ply").FirstOrDefault()!;
            if (string.IsNullOrEmpty(plyPath) || !File.Exists(plyPath))
            {
                plyPath = Directory.GetFiles(dir, "*.lmc").FirstOrDefault()!;
                if (String.IsNullOrEmpty(plyPath) || !File.Exists(plyPath))
                    return;
            }

            string measureDirName = Path.GetFileName(dir);
            // The target is a subfolder of the configured folder named after the measurement
            // folder itself; for a measurement folder named M17, the copy goes into a subfolder
            // M17.
            string measureDirPath = Path.Combine(_settings.DataSettings.ManuallyEditedDirName, measureDirName);
            if (!Directory.Exists(measureDirPath)) Directory.CreateDirectory(measureDirPath);

            string fileName = Path.GetFileName(plyPath);
            string filePath = Path.Combine(measureDirPath, fileName);
            // The copy overwrites any file left by an earlier save.
            File.Copy(plyPath, filePath, true);

            if (!ProcessResult.ManualActions.Any()) return;

            List<string> manualActions = [];
            foreach (ManualAction manualAction in ProcessResult.ManualActions)
            {
                if (manualAction.ActionType == ManualActionType.None) continue;
                // The numeric action type minus one indexes the name table, so type value 1 maps
                // to the first name; a StackIndex of 0 turns #1 into 1.
                int index = (int)manualAction.ActionType - 1;
                manualActions.Add(_manualActionNames[index].Replace("#1", (manualAction.StackIndex + 1).ToString()));
            }

            if (!manualActions.Any()) return;

            // ReadMe.txt is rewritten on every save with the current action list, one line per
            // action.
            string filePathManual = Path.Combine(measureDirPath, "ReadMe.txt");
            File.WriteAllLines(filePathManual, manualActions);
        }
        
        // Устанавливает значения для 3-х проекций отфильтрованного облака точек
        private void GetFilteredPointCloud(List<ColoredVector3> sourcePoints)
        {
            SetProgress();

            if (!sourcePoints.Any()) return;
            
            // Filtering starts from a copy, so _initialVertices itself is never altered by the
            // filter.
            _filteredVertices = new List<ColoredVector3>(sourcePoints);

            // фильтрация облака pcl
            if (_settings.PreProcessingSettings.EnableStatisticalOutlier)
            {
                List<ColoredVector3> tempPoints = new List<ColoredVector3>(_filteredVertices);
                _filteredVertices = ApplyStatisticalOutlierFiltering(tempPoints);
            }
        }
        
        /// <summary>
        ///     Применить фильтрацию к облаку точек
        /// </summary>
        private List<ColoredVector3> ApplyStatisticalOutlierFiltering(List<ColoredVector3> inputPoints)
        {
            List<ColoredVector3> output = [];
            if (inputPoints == null || !inputPoints.Any()) return output;

            // The neighbour count and deviation threshold are handed to the PCL library first; if
            // that fails, no filtering runs and the input is returned.
            bool isInfoSet = PCLFiltering.SetStatisticalOutlierFilteringInfo(new statisticaloutlier_filtering_info
            {
                neighbours_number = _settings.PreProcessingSettings.StatisticalOutlierNumberOfNeighbours,
                deviation_threshold = _settings.PreProcessingSettings.StatisticalOutlierDeviation
            });

            if (isInfoSet)
            {
                List<point_info> pclInputPoints = [];
                ConvertContoursToPcl(inputPoints, ref pclInputPoints);
                List<point_info> pclOutputPoints = [];
                bool success = PCLFiltering.StatisticalOutlierFiltering(pclInputPoints, ref pclOutputPoints);
                // Output is converted only when filtering succeeds; an empty output, a failed
                // filter or failed setup all fall back to the unfiltered input below.
                if (success) ConvertPclToContours(pclOutputPoints, ref output);
            }

            // фильтр не отработал: облако остаётся без фильтрации
            return output.Any() ? output : inputPoints;
        }

        /// <summary>
        ///     Конвертирует точки в формат PCL
        /// </summary>
        private void ConvertContoursToPcl(List<ColoredVector3> input, ref List<point_info> output)
        {
            // The ref parameter is reassigned to a new list, so the caller's variable ends up
            // pointing to this list rather than having its old list filled.
            output = [];
            foreach (ColoredVector3 item in input)
                output.Add(new point_info
                {
                    x = item.X,
                    y = item.Y,
                    z = item.Z,
                    a = item.Color.A,
                    r = item.Color.R,
                    g = item.Color.G,
                    b = item.Color.B
                });
        }

        /// <summary>
        ///     Конвертирует точки в формат 3D визуализатора
        /// </summary>
        private void ConvertPclToContours(List<point_info> input, ref List<ColoredVector3> output)
        {
            output = [];
            foreach (point_info item in input)
            {
                // Filtered coordinates are rounded to one decimal; for example, 123.46 becomes
                // 123.5, so filtered points lie on a 0.1 lattice.
                float x = (float)Math.Round(item.x, 1);
                float y = (float)Math.Round(item.y, 1);
                float z = (float)Math.Round(item.z, 1);
                ColoredVector3 vertex = new ColoredVector3
                {
                    Vector = new Vector3(x, y, z),
                    Color = Color.FromArgb(item.a, item.r, item.g, item.b)
                };
                output.Add(vertex);
            }
        }
        
        // Устанавливает значения для 3-х проекций очищенного облака точек
        private void GetNormalizedPointCloud(List<ColoredVector3> vertices)
        {
            SetProgress();

            // Empty input leaves _normalizedVertices as ProcessData reset it.
            if (!vertices.Any()) return;
            
            // Нормализация по осям
            List<ColoredVector3> preProcessedVertices = ApplyAxisNormalization(vertices);
            
            // Нормализация по сетке
            _normalizedVertices = ApplyGridNormalization(preProcessedVertices);
        }
        
        // Нормализация облака точек по осям
        private List<ColoredVector3> ApplyAxisNormalization(List<ColoredVector3> vertices)
        {
            List<ColoredVector3> verticesTemp = [];
            Range3Model boundingBox = SharedGeometry.GetBoundingBox(vertices);
            foreach (ColoredVector3 vertex in vertices)
            {
                // X is centered on the cloud's middle, while Y and Z start at 0. With X from 1000
                // to 3500 (size 2500), a point at 1000 maps to -1250 and one at 3500 maps to 1250.
                float x = vertex.X - boundingBox.Min.X - boundingBox.Size.X / 2;
                float y = (vertex.Y - boundingBox.Min.Y);
                float z = (vertex.Z - boundingBox.Min.Z);
                // With InvertAxisZ, Z is mirrored inside the box, so the former far end becomes 0
                // and the former near end becomes the box depth.
                if (_settings.PreProcessingSettings.InvertAxisZ) z = boundingBox.Size.Z - z;
                verticesTemp.Add(new ColoredVector3
                {
                    Vector = new Vector3(x, y, z),
                    Color = vertex.Color
                });
            }

            return verticesTemp;
        }

        // Нормализация облака точек по сетке
        private List<ColoredVector3> ApplyGridNormalization(List<ColoredVector3> vertices)
        {
            List<ColoredVector3> result = [];
            double gridSize = _settings.PreProcessingSettings.GridNormalizationSize;
            // A grid size of exactly 0 disables thinning and returns a copy of the axis-normalized
            // points.
            if (gridSize.CompareTo(0) == 0)
            {
                result = [..vertices];
                return result;
            }
            
            // группировка облака по сетке 
            Dictionary<Vector3, GridColoredVector3> preNormalizedCloudDictionary = new Dictionary<Vector3, GridColoredVector3>(new Vector3Comparer());
            foreach (ColoredVector3 vertex in vertices)
            {
                double x = vertex.X;
                double y = vertex.Y;
                double z = vertex.Z;
                // Each coordinate is floored to its cell. With size 10, the point (23, 47, 5)
                // falls in the cell starting at (20, 40, 0), whose center is (25, 45, 5); its
                // squared distance to the center is 4 + 4 + 0 = 8.
                double cellMin_mm_x = gridSize * (int)Math.Floor(x / gridSize);
                double cellMin_mm_y = gridSize * (int)Math.Floor(y / gridSize);
                double cellMin_mm_z = gridSize * (int)Math.Floor(z / gridSize);
                Vector3 gridCenter = new Vector3((float)(cellMin_mm_x + gridSize / 2), (float)(cellMin_mm_y + gridSize / 2), (float)(cellMin_mm_z + gridSize / 2));
                double squaredDistance = (vertex.X - gridCenter.X) * (vertex.X - gridCenter.X) + (vertex.Y - gridCenter.Y) * (vertex.Y - gridCenter.Y) + (vertex.Z - gridCenter.Z) * (vertex.Z - gridCenter.Z);
                GridColoredVector3 gridVertex = new GridColoredVector3
                {
                    Origin = vertex,
                    SquaredDistanceFromGridCenter = squaredDistance
                };
                // Only the point nearest the cell center survives; on a tie the point seen first
                // is kept, because the comparison is strict.
                if (preNormalizedCloudDictionary.ContainsKey(gridCenter))
                {
                    GridColoredVector3 storedVertex = preNormalizedCloudDictionary[gridCenter];
                    if (squaredDistance < storedVertex.SquaredDistanceFromGridCenter)
                        preNormalizedCloudDictionary[gridCenter] = gridVertex;
                    continue;
                }

                preNormalizedCloudDictionary.Add(gridCenter, gridVertex);
            }
    
            // нормализация облака по сетке путем относительного удаления точек от центра тяжести точек
            List<Vector3> gridCenters = preNormalizedCloudDictionary.Keys.ToList().OrderBy(v => v.Z).ThenBy(v => v.X).ThenBy(v => v.Y).ToList();
            List<Vector3> plateVertices = [];
            float plateCurrent = 0;
            bool isFirst = true;
            foreach (Vector3 vertex in gridCenters)
            {
                float plate = vertex.Z;
                // A larger Z starts a new plate after the finished plate is reduced to its
                // outline; since the keys are sorted, Z never decreases, and isFirst admits the
                // first center whatever its value.
                if (plate > plateCurrent || isFirst)
                {
                    if (!isFirst)
                    {
                        List<Vector3> outlineContour = GetOutlineVertices(plateVertices);
                        // Output points are cell centers, not the original points, and each takes
                        // the color of the point kept for its cell; the lookup always hits,
                        // because GetOutlineVertices returns a subset of its input.
                        foreach (Vector3 outlineVertex in outlineContour)
                            result.Add(new ColoredVector3
                            {
                                Vector = outlineVertex,
                                Color = preNormalizedCloudDictionary[outlineVertex].Origin.Color
                            });

                        plateVertices = [];
                    }
                    
                    isFirst = false;
                    plateCurrent = plate;
                }
                plateVertices.Add(vertex);
            }
                
            // The last plate is never followed by a larger Z, so it is flushed here after the
            // loop.
            if (plateVertices.Any())
            {
                List<Vector3> outlineContour = GetOutlineVertices(plateVertices);
                foreach (Vector3 outlineVertex in outlineContour)
                    result.Add(new ColoredVector3
                    {
                        Vector = outlineVertex,
                        Color = preNormalizedCloudDictionary[outlineVertex].Origin.Color
                    });
            }
            
            return result;
        }

        // Фильтрует очищенное облако точек, оставляя только точки образующие контур
        private List<Vector3> GetOutlineVertices(List<Vector3> sourceVertices)
        {
            Vector3Comparer comparer = new Vector3Comparer();
            List<Vector3> vertices = sourceVertices.OrderBy(v => v.Z).ThenBy(v => v.X).ThenBy(v => v.Y).ToList();
            Dictionary<int, Vector3> minVertices = new Dictionary<int, Vector3>();
            Dictionary<int, Vector3> maxVertices = new Dictionary<int, Vector3>();
            Dictionary<int, Vector3> maxYVertices = new Dictionary<int, Vector3>();
            foreach (Vector3 vertex in vertices)
            {
                float x = vertex.X;
                // Row and column keys are coordinates times 10, truncated toward zero, so points
                // that differ only beyond the first decimal share a key.
                int hashX = (int)(x * 10);
                float y = vertex.Y;
                int hashY = (int)(y * 10);
                // For each Y row, the leftmost and rightmost points are kept; for each X column,
                // the topmost point is kept.
                if (minVertices.ContainsKey(hashY))
                {
                    Vector3 minVertex = minVertices[hashY];
                    if (x < minVertex.X)
                        minVertices[hashY] = vertex;
                }
                else minVertices.Add(hashY, vertex);

                if (maxVertices.ContainsKey(hashY))
                {
                    Vector3 maxVertex = maxVertices[hashY];
                    if (x > maxVertex.X)
                        maxVertices[hashY] = vertex;
                }
                else maxVertices.Add(hashY, vertex);

                if (maxYVertices.ContainsKey(hashX))
                {
                    Vector3 maxYVertex = maxYVertices[hashX];
                    if (y > maxYVertex.Y)
                        maxYVertices[hashX] = vertex;
                }
                else maxYVertices.Add(hashX, vertex);
            }

            // The outline covers the left, right and top edges but no bottom edge. For points
            // (0,0), (10,0), (20,0) and (10,10) in one plate, the rows give (0,0), (20,0) and
            // (10,10), the columns add nothing new, and the inner bottom point (10,0) is dropped.
            List<Vector3> vertices4Outline = [];
            vertices4Outline.AddRange(minVertices.Values.ToList());
            vertices4Outline.AddRange(maxVertices.Values.ToList());
            vertices4Outline.AddRange(maxYVertices.Values.ToList());
            
            // Distinct with the comparer removes points that were picked both as a row end and as
            // a column top.
            return vertices4Outline.Distinct(comparer).ToList();
        }

        // Отображает 2Д области схематичного изображения проекций
        private void Set2DView(List<ColoredVector3> vertices)
        {
            if (!vertices.Any()) return;

            // The left and right projections differ only in SelectedLayout; both use a black
            // background and, when depth shading is on, a smoothed linear grayscale depth
            // gradient.
            Pc2ImageModel leftCloud2Image = new Pc2ImageModel(new Pc2ImageSettingsModel
            {
                SelectedLayoutFlags = SelectedLayout.Left,
                InversedLayoutFlags = InversedLayout.None,
                UseDepthGradient = _useDepthGradient,
                BackgroundColor = Color.Black,
                DepthGradientType = DepthGradientType.Linear,
                DepthGradientStyle = DepthGradientStyle.Grayscale,
                SmoothDepthGradient = true,
            });
            leftCloud2Image.Convert(vertices, out Pc2ImageOutputModel leftPc2ImageData);
            _pc2ImageLeftData = leftPc2ImageData;

            Pc2ImageModel rightCloud2Image = new Pc2ImageModel(new Pc2ImageSettingsModel
            {
                SelectedLayoutFlags = SelectedLayout.Right,
                InversedLayoutFlags = InversedLayout.None,
                UseDepthGradient = _useDepthGradient,
                BackgroundColor = Color.Black,
                DepthGradientType = DepthGradientType.Linear,
                DepthGradientStyle = DepthGradientStyle.Grayscale,
                SmoothDepthGradient = true,
            });
            rightCloud2Image.Convert(vertices, out Pc2ImageOutputModel rightPc2ImageData);
            _pc2ImageRightData = rightPc2ImageData;

            UpdateProjections();
        }

        // Обновляет изображения проекций
        private void UpdateProjections()
        {
            // Does nothing until the projections view and both image outputs exist; the dispatcher
            // call lets this run from the worker thread and from the ProcessResult setter.
            if (ProjectionsView == null || _pc2ImageLeftData == null || _pc2ImageRightData == null) return;
            
            Application.Current.Dispatcher.Invoke(() =>
            {
                ProjectionsView.SetImage(_pc2ImageLeftData, _pc2ImageRightData, ProcessResult, false);
            });
        }

        // вычисления объема измерения
        private void CalculateVolume(List<ColoredVector3> vertices)
        {
            if (ProcessResult == null)
                return;

            List<RangeModel> railRanges = [];

            // Each rail contributes only its Z extent, so any point whose Z falls inside one is
            // excluded from every stack, whatever its X or Y.
            foreach (RailModel rail in new List<RailModel>(_processResult.Rails))
            {
                railRanges.Add(new RangeModel
                {
                    Min = rail.Range.Min.Z,
                    Max = rail.Range.Max.Z
                });
            }

            // Nominal length is re-snapped from each stack's current Z range, so edited ranges are
            // reflected before ViewCalculation uses the length.
            foreach (var stack in ProcessResult.Stacks)
            {
                stack.NominalLength = SharedGeometry.GetNominalLengthByRange(stack.Range, _nominalLengths);
            }

            Dictionary<int, List<Vector3>> verticesPerStack = [];

            // Each point goes to the first stack, in list order, whose Z range contains it and
            // whose lower base the point is not below; points under the base or outside every
            // stack are dropped.
            foreach (ColoredVector3 vertex in vertices)
            {
                bool inStack = false;
                int stackIndex = 0;
                foreach (StackModel stack in ProcessResult.Stacks)
                {
                    if (stack.Range.InRange(vertex.Z) && vertex.Y >= stack.LowerBaseLevel)
                    {
                        inStack = true;
                        break;
                    }

                    stackIndex++;
                }

                if (!inStack)
                    continue;

                bool removedByRailDistance = false;
                foreach (RangeModel range in railRanges)
                {
                    if (range.InRange(vertex.Z))
                    {
                        removedByRailDistance = true;
                        break;
                    }
                }

                if (removedByRailDistance)
                    continue;

                if (verticesPerStack.ContainsKey(stackIndex))
                    verticesPerStack[stackIndex].Add(vertex.Vector);
                else
                    verticesPerStack.Add(stackIndex, [vertex.Vector]);
            }

            _measuredStackContours = [];

            List<MeasuredContour> measuredContours;
            foreach (int index in verticesPerStack.Keys.ToList())
            {
                measuredContours = new List<MeasuredContour>();
                List<float> widths = [];
                List<float> heights = [];
                List<Vector3> stackVertices = verticesPerStack[index];
                float lowerBaseValue = ProcessResult.Stacks[index].LowerBaseLevel;

                Range3Model stackBoundingBox = SharedGeometry.GetBoundingBox(stackVertices);
                // The trim is taken from this stack's actual point extent in Z, not from its
                // nominal or split range.
                float deltaForTrim = stackBoundingBox.Size.Z * StackEdgeTrimRatio;
                RangeModel trimmedStackRange = new RangeModel
                {
                    Min = stackBoundingBox.Min.Z + deltaForTrim,
                    Max = stackBoundingBox.Max.Z - deltaForTrim
                };

                // Sorting by Z puts each plate's points next to each other, as in
                // ApplyGridNormalization.
                List<Vector3> orderedVertices = stackVertices.OrderBy(v => v.Z).ThenBy(v => v.X).ThenBy(v => v.Y).ToList();
                float plateCurrent = 0;
                bool isFirst = true;
                List<Vector2> contourVertices = [];
                float stackWidthTotal = 0;
                float stackHeightTotal = 0;

                foreach (Vector3 vertex in orderedVertices)
                {
                    float plate = vertex.Z;
                    // Points in the trimmed ends are skipped before plate grouping, so no contour
                    // is built there.
                    if (!trimmedStackRange.InRange(plate))
                        continue;
                    // A new Z closes the collected plate. Its X/Y points become one contour,
                    // measured into horizontal width bands and vertical height columns whose sizes
                    // also feed the per-stack lists and totals.
                    if (plate > plateCurrent || isFirst)
                    {
                        if (!isFirst)
                        {
                            Range2Model contourBoundingBox = SharedGeometry.GetBoundingBox(contourVertices);
                            MeasuredContour measuredContour = new MeasuredContour
                            {
                                Vertices = contourVertices,
                                Position = plateCurrent
                            };

                            var widthSections = GetWidthSectionRanges(contourVertices, contourBoundingBox);
                            if (widthSections.Any())
                            {
                                foreach (var widthSection in widthSections)
                                {
                                    widths.Add(widthSection.Width);
                                    stackWidthTotal += widthSection.Width;
                                }

                                measuredContour.WidthSections = widthSections;
                            }

                            var heightSections = GetHeightSectionRanges(contourVertices, contourBoundingBox, lowerBaseValue);
                            if (heightSections.Any())
                            {
                                foreach (var heightSection in heightSections)
                                {
                                    heights.Add(heightSection.Height);
                                    stackHeightTotal += heightSection.Height;
                                }

                                measuredContour.HeightSections = heightSections;
                            }

                            measuredContours.Add(measuredContour);
                            contourVertices = [];
                        }

                        isFirst = false;
                        plateCurrent = plate;
                    }

                    // Only X and Y are kept per point; the plate's Z is stored once, as the
                    // contour Position.
                    contourVertices.Add(new Vector2(vertex.X, vertex.Y));
                }

                // The final plate is closed after the loop in the same way.
                if (contourVertices.Any())
                {
                    Range2Model contourBoundingBox = SharedGeometry.GetBoundingBox(contourVertices);
                    MeasuredContour measuredContour = new MeasuredContour
                    {
                        Vertices = contourVertices,
                        Position = plateCurrent
                    };
                    measuredContours.Add(measuredContour);

                    var widthSections = GetWidthSectionRanges(contourVertices, contourBoundingBox);
                    if (widthSections.Any())
                    {
                        foreach (var widthSection in widthSections)
                        {
                            widths.Add(widthSection.Width);
                            stackWidthTotal += widthSection.Width;
                        }

                        measuredContour.WidthSections = widthSections;
                    }

                    var heightSections = GetHeightSectionRanges(contourVertices, contourBoundingBox, lowerBaseValue);
                    if (heightSections.Any())
                    {
                        foreach (var heightSection in heightSections)
                        {
                            heights.Add(heightSection.Height);
                            stackHeightTotal += heightSection.Height;
                        }

                        measuredContour.HeightSections = heightSections;
                    }
                }

                // фильтр для ширины
                const float range = 2;
                // Sections farther than two population standard deviations from the mean of all
                // this stack's sections are removed. With mean 2450 and deviation 20 the cut-off
                // is 40, so a 2500 section (off by 50) goes and a 2430 one (off by 20) stays.
                int contourCount = measuredContours.Count;
                int allMeasurementWidths = widths.Count;
                if (allMeasurementWidths > 0)
                {
                    float avgStackWidth = stackWidthTotal / allMeasurementWidths;
                    double sd = Math.Sqrt(widths.Sum(s => (s - avgStackWidth) * (s - avgStackWidth)) / allMeasurementWidths);
                    List<float> avgStackWidths = [];
                    // Each contour's section list is replaced by its survivors, so the area scheme
                    // shows only kept sections; a contour with any survivors adds its average to
                    // the list used for the stack width.
                    for (int i = 0; i < contourCount; i++)
                    {
                        MeasuredContour measureItem = measuredContours[i];
                        float localStackWidth = 0;
                        int stackWidthCounter = 0;
                        List<RectangleF> widthSectionFiltered = [];
                        foreach (RectangleF widthSection in measureItem.WidthSections)
                        {
                            float deviation = Math.Abs(widthSection.Width - avgStackWidth);
                            if (!(deviation > sd * range))
                            {
                                localStackWidth += widthSection.Width;
                                stackWidthCounter++;
                                widthSectionFiltered.Add(widthSection);
                            }
                        }

                        if (stackWidthCounter > 0)
                        {
                            avgStackWidths.Add(localStackWidth / stackWidthCounter);
                        }

                        measureItem.WidthSections = widthSectionFiltered;
                    }

                    if (avgStackWidths.Any())
                    {
                        if (App.Options?.Access != AccessMode.View)
                        {
                            // Width is the rounded median of the per-contour averages; in View
                            // mode the saved width is kept.
                            ProcessResult.Stacks[index].Measure.Width = Math.Round(avgStackWidths.GetMedian() ?? 0);
                        }
                    }
                }

                // фильтр для высоты
                int allMeasurementHeights = heights.Count;
                // Height uses the same two-deviation filter, applied over all height sections of
                // the stack.
                if (allMeasurementHeights > 0)
                {
                    float avgStackHeight = stackHeightTotal / allMeasurementHeights;
                    double sd = Math.Sqrt(heights.Sum(s => (s - avgStackHeight) * (s - avgStackHeight)) / allMeasurementHeights);
                    List<float> avgStackHeights = [];
                    for (int i = 0; i < contourCount; i++)
                    {
                        MeasuredContour measureItem = measuredContours[i];
                        float localStackHeight = 0;
                        int stackHeightCounter = 0;
                        List<RectangleF> heightSectionFiltered = [];
                        foreach (RectangleF heightSection in measureItem.HeightSections)
                        {
                            float deviation = Math.Abs(heightSection.Height - avgStackHeight);
                            if (!(deviation > sd * range))
                            {
                                localStackHeight += heightSection.Height;
                                stackHeightCounter++;
                                heightSectionFiltered.Add(heightSection);
                            }
                        }

                        if (stackHeightCounter > 0)
                        {
                            avgStackHeights.Add(localStackHeight / stackHeightCounter);
                        }

                        measureItem.HeightSections = heightSectionFiltered;
                    }

                    if (avgStackHeights.Any())
                    {
                        if (App.Options?.Access != AccessMode.View)
                        {
                            // Height is the rounded mean, not the median, of the per-contour
                            // averages, and again it is set only outside View mode.
                            ProcessResult.Stacks[index].Measure.Height = Math.Round(avgStackHeights.Average());
                        }
                    }
                }
                
                // Contours are stored under the stack's position, where OnStackSchemeSelected
                // looks them up.
                _measuredStackContours.Add(index, measuredContours);
            }
        }

        // Вычисление точек ширин для пачки
        private List<RectangleF> GetWidthSectionRanges(List<Vector2> contourVertices, Range2Model contourBoundingBox)
        {
            List<RectangleF> sections = [];
            if (contourVertices == null || contourBoundingBox == null) return sections;

            int numberOfSections = _settings.MeasuresSettings.NumberOfSections;
            // The contour's Y extent plus 1 is split into NumberOfSections equal bands; with a Y
            // span of 999 and 10 sections, each band is 100 tall, and the extra unit lets the top
            // band reach past the highest point.
            float step = (contourBoundingBox.Size.Y + 1) / numberOfSections;
            // Sorting by Y lets a single pass hand each point to its band in order, with index
            // carried over from one band to the next.
            List<Vector2> orderedVertices = contourVertices.OrderBy(v => v.Y).ThenBy(v => v.X).ToList();
            int index = 0;
            int count = orderedVertices.Count;

            float minOrigin = contourBoundingBox.Min.Y;
            for (int studyIndex = 0; studyIndex < numberOfSections; studyIndex++)
            {
                float studyValue = minOrigin + studyIndex * step;
                // The rectangle's Y is the band's top edge and its height is the band height; X
                // and Width come from the band's points, and a band without points keeps X 0 and
                // Width 0, which still counts in the stack's statistics.
                RectangleF section = new RectangleF { Y = studyValue + step, Height = step };
                float studyMin = float.MaxValue;
                float studyMax = float.MinValue;
                while (index < count)
                {
                    Vector2 vertex = orderedVertices[index];
                    index++;
                    float value = vertex.X;
                    float height = vertex.Y;
                    // точка следующего сечения в это сечение не входит
                    if ((height - studyValue).CompareTo(step) > 0)
                    {
                        // The point is put back so the next band starts with it; a point exactly
                        // one step above the band start still belongs to this band, so Y 100 stays
                        // in band 0 when the step is 100.
                        index--;
                        break;
                    }

                    if (value > studyMax) studyMax = value;
                    if (value < studyMin) studyMin = value;
                    section.X = studyMin;
                    section.Width = (studyMax - studyMin);
                }

                sections.Add(section);
            }

            return sections;
        }

        // Вычисление точек высот для пачки
        private List<RectangleF> GetHeightSectionRanges(List<Vector2> contourVertices, Range2Model contourBoundingBox, float lowerBaseValue)
        {
            List<RectangleF> sections = [];
            if (contourVertices == null || contourBoundingBox == null) return sections;

            int numberOfSections = _settings.MeasuresSettings.NumberOfSections;
            // The same banding runs along X: each column's rectangle starts at the column's X and
            // is one step wide, and its height runs from the lower base up to the column's highest
            // point.
            float step = (contourBoundingBox.Size.X + 1) / numberOfSections;
            List<Vector2> orderedVertices = contourVertices.OrderBy(v => v.X).ThenBy(v => v.Y).ToList();
            int index = 0;
            int count = orderedVertices.Count;

            float minOrigin = contourBoundingBox.Min.X;
            for (int studyIndex = 0; studyIndex < numberOfSections; studyIndex++)
            {
                float studyValue = minOrigin + studyIndex * step;
                RectangleF section = new RectangleF { X = studyValue, Width = step };
                float studyMax = float.MinValue;
                while (index < count)
                {
                    Vector2 vertex = orderedVertices[index];
                    index++;
                    float value = vertex.X;
                    float height = vertex.Y;
                    // точка следующего сечения в это сечение не входит
                    if ((value - studyValue).CompareTo(step) > 0)
                    {
                        index--;
                        break;
                    }

                    if (height > studyMax) studyMax = height;
                    section.Y = studyMax;
                    // A column whose highest point has Y 2500 over a lower base of 500 gives a
                    // height of 2000; a column without points keeps height 0.
                    section.Height = (studyMax - lowerBaseValue);
                }

                sections.Add(section);
            }

            return sections;
        }

        // Вычисляет и отображает основные данные измерения
        private void ViewCalculation()
        {
            NumberOfStacks = ProcessResult.Stacks.Count;
            foreach (StackModel stackData in ProcessResult.Stacks)
            {
                // Length is the nominal length when UseNominalLengths is set, otherwise the size
                // of the stack's Z range.
                stackData.Measure.Length = _settings.StackSptitterSettings.UseNominalLengths ? stackData.NominalLength : stackData.Range.Size;
                // Volume is width times height times length divided by 1000000: 2400 × 2000 × 6000
                // gives 28800.
                stackData.Measure.Volume = stackData.Measure.Width * stackData.Measure.Height * stackData.Measure.Length / 1000000;
                // An empty sort or species defaults to the first configured entry; values already
                // set, including saved or edited ones, are kept.
                if (App.WoodSorts != null && App.WoodSorts.Any() && string.IsNullOrEmpty(stackData.Measure.WoodSort)) stackData.Measure.WoodSort = App.WoodSorts[0];
                if (App.WoodSpecies != null && App.WoodSpecies.Any() && string.IsNullOrEmpty(stackData.Measure.WoodSpecies)) stackData.Measure.WoodSpecies = App.WoodSpecies[0];
            }

            if (TotalSchemeView != null)
                Application.Current.Dispatcher.Invoke(() =>
                {
                    TotalSchemeView.SetStackData(ProcessResult.Stacks);
                });

            // The first stack is selected so that the area scheme shows its contours straight
            // away.
            if (ProcessResult.Stacks.Any()) OnStackSchemeSelected(ProcessResult.Stacks[0]);
        }
        
        // Отображает раскрой на выбранный стэк
        private void OnStackSchemeSelected(StackModel stackData)
        {
            // The position found with IndexOf is the key into _measuredStackContours and into the
            // scheme list.
            int index = ProcessResult.Stacks.IndexOf(stackData);
            if (index < 0) return;
            if (AreaSchemeView != null)
                AreaSchemeView.SetData(_measuredStackContours.GetValueOrDefault(index, []), stackData);

            // Only the scheme entry at the same position is marked active; entries without stack
            // data are left unchanged.
            if (TotalSchemeView is { StackSchemes: not null } && TotalSchemeView.StackSchemes.Any())
            {
                int counter = 0;
                foreach (StackSchemeModel stackScheme in TotalSchemeView.StackSchemes)
                {
                    if (stackScheme.StackMeasurementReportView is { StackData: not null })
                        stackScheme.StackMeasurementReportView.Active = counter == index;
                    counter++;
                }
            }
        }

        // Открывает редактирование измерения выбранного стэка
        private void OnStackSchemeOpened(StackModel stackData)
        {
            int index = ProcessResult.Stacks.IndexOf(stackData);
            // Editing opens only in Edit access mode and only for stacks still present in the
            // result.
            if (index < 0 || App.Options?.Access != AccessMode.Edit) return;

            RoundWoodOnVehicleStackMeasurementEditView view = 
                new RoundWoodOnVehicleStackMeasurementEditView(stackData, index);
            if (view.DataContext is not RoundWoodOnVehicleStackMeasurementEditViewModel vm)
                return;
            
            // The handler stays attached only while the modal dialog is open, so apply-to-all
            // requests reach the stacks only during that edit.
            vm.OnDenseSourceForAll += OnDenseSourceForAll;
            view.ShowDialog();
            vm.OnDenseSourceForAll -= OnDenseSourceForAll;
            // A StackModel in Tag replaces the stack at the same position, and the scheme is
            // refreshed; the measured contours for that position are not recomputed.
            if (view.Tag is StackModel result && TotalSchemeView != null)
            {
                ProcessResult.Stacks[index] = result;
                TotalSchemeView.SetStackData(ProcessResult.Stacks);
            }
        }

        // Ктонстстанта принадлежности древесины для всех пачек
        private void OnDenseSourceForAll(string woodSort, string woodSpecies, double coefficient)
        {
            if (TotalSchemeView == null) return;

            // Sort, species and coefficient are overwritten on every stack, including the one
            // being edited, and then the scheme is redrawn.
            foreach (StackModel stack in ProcessResult.Stacks)
            {
                stack.Measure.WoodSort = woodSort;
                stack.Measure.WoodSpecies = woodSpecies;
                stack.Measure.Kpd = coefficient;
            }

            TotalSchemeView.SetStackData(ProcessResult.Stacks);
        }
        #endregion
        
        #region Private Logger

        private static Logger _logger = LogManager.GetCurrentClassLogger();

        #endregion
    }
}
