/*
 * Gathers every settings group for round wood on a vehicle into one object: pre-processing, stack
 * splitting, rail recognition, lower base calculation, data names, measures and styles. The
 * constructor creates each group with its defaults, so a new instance works without further setup.
 * Each group property raises PropertyChanged only when the whole group object is replaced. Edits
 * inside a group fire on that group alone, because this class never subscribes to its children.
 * Clone makes a deep copy by cloning each group in turn.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ForestEngine.Shared.Models.Settings.RoundWoodOnVehicle
{
    public class RoundWoodOnVehicleSettingsModel : INotifyPropertyChanged, ICloneable
    {
        #region Public events

        public event PropertyChangedEventHandler? PropertyChanged;

        #endregion

        #region Constructors

        /// <summary>
        /// All seven groups are allocated here, so none is null after construction. If null is
        /// later assigned to a group, Clone throws NullReferenceException when it calls that
        /// group's Clone.
        /// </summary>
        public RoundWoodOnVehicleSettingsModel()
        {
            _preProcessingSettings = new PreProcessingSettingsModel();
            _stackSptitterSettings = new StackSplitterSettingsModel();
            _railRecognizerSettings = new RailRecognizerSettingsModel();
            _lowerBaseCalculatorSettings = new LowerBaseCalculatorSettingsModel();
            _dataSettings = new RoundWoodOnVehicleDataSettingsModel();
            _measuresSettings = new RoundWoodOnVehicleMeasuresSettingsModel();
            _stylesSettings = new RoundWoodOnVehicleStyleSettingsModel();
        }

        #endregion

        #region Methods

        public void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        #endregion

        #region Properties

        public PreProcessingSettingsModel PreProcessingSettings
        {
            get { return _preProcessingSettings; }
            set
            {
                _preProcessingSettings = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The property is spelled StackSptitterSettings; renaming it also changes the name that
        /// CallerMemberName passes to PropertyChanged.
        /// </summary>
        public StackSplitterSettingsModel StackSptitterSettings
        {
            get { return _stackSptitterSettings; }
            set
            {
                _stackSptitterSettings = value;
                OnPropertyChanged();
            }
        }

        public RailRecognizerSettingsModel RailRecognizerSettings
        {
            get { return _railRecognizerSettings; }
            set
            {
                _railRecognizerSettings = value;
                OnPropertyChanged();
            }
        }

        public LowerBaseCalculatorSettingsModel LowerBaseCalculatorSettings
        {
            get { return _lowerBaseCalculatorSettings; }
            set
            {
                _lowerBaseCalculatorSettings = value;
                OnPropertyChanged();
            }
        }

        public RoundWoodOnVehicleDataSettingsModel DataSettings
        {
            get { return _dataSettings; }
            set
            {
                _dataSettings = value;
                OnPropertyChanged();
            }
        }

        public RoundWoodOnVehicleMeasuresSettingsModel MeasuresSettings
        {
            get { return _measuresSettings; }
            set
            {
                _measuresSettings = value;
                OnPropertyChanged();
            }
        }

        public RoundWoodOnVehicleStyleSettingsModel StylesSettings
        {
            get { return _stylesSettings; }
            set
            {
                _stylesSettings = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region ICloneable

        /// <summary>
        /// Each child Clone returns object and is cast back to its own type. StackSptitterSettings
        /// gets a StackSplitterSettingsModel because that class overrides the virtual Clone. The
        /// seven default groups built by the constructor are replaced at once by this initializer.
        /// </summary>
        public object Clone()
        {
            return new RoundWoodOnVehicleSettingsModel()
            {
                PreProcessingSettings = (PreProcessingSettingsModel)PreProcessingSettings.Clone(),
                StackSptitterSettings = (StackSplitterSettingsModel)StackSptitterSettings.Clone(),
                RailRecognizerSettings = (RailRecognizerSettingsModel)RailRecognizerSettings.Clone(),
                LowerBaseCalculatorSettings = (LowerBaseCalculatorSettingsModel)LowerBaseCalculatorSettings.Clone(),
                DataSettings = (RoundWoodOnVehicleDataSettingsModel)DataSettings.Clone(),
                MeasuresSettings = (RoundWoodOnVehicleMeasuresSettingsModel)MeasuresSettings.Clone(),
                StylesSettings = (RoundWoodOnVehicleStyleSettingsModel)StylesSettings.Clone()
            };
        }

        #endregion

        #region Private Data

        private PreProcessingSettingsModel _preProcessingSettings;
        private StackSplitterSettingsModel _stackSptitterSettings;
        private RailRecognizerSettingsModel _railRecognizerSettings;
        private LowerBaseCalculatorSettingsModel _lowerBaseCalculatorSettings;
        private RoundWoodOnVehicleDataSettingsModel _dataSettings;
        private RoundWoodOnVehicleMeasuresSettingsModel _measuresSettings;
        private RoundWoodOnVehicleStyleSettingsModel _stylesSettings;

        #endregion
    }
}
