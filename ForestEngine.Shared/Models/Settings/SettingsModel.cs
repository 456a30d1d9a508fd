/*
 * Serves as the root settings object, holding a language index, a theme index, a measurement mode,
 * and the two mode-specific groups for round wood and chips wood. The constructor builds both
 * groups with their defaults. The indexes start at 0 and the mode at its enum's zero value.
 * Setters raise PropertyChanged with the property's name; a change inside a nested group fires
 * only on that group. Clone gives a deep copy, so changes made to the copy do not reach the
 * original.
 */
using ForestEngine.Shared.Models.Settings.ChipsWoodOnVehicle;
using ForestEngine.Shared.Models.Settings.RoundWoodOnVehicle;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ForestEngine.Shared.Models.Settings
{
    public class SettingsModel : INotifyPropertyChanged, ICloneable
    {
        #region Public events

        public event PropertyChangedEventHandler? PropertyChanged;

        #endregion

        #region Constructors

        public SettingsModel()
        {
            _roundWoodOnVehicleSettings = new RoundWoodOnVehicleSettingsModel();
            _chipsWoodOnVehicleSettings = new ChipsWoodOnVehicleSettingsModel();
        }

        #endregion       

        #region Methods

        public void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        #endregion

        #region Properties

        /// <summary>
        /// Indexes are stored without checks, so a negative value or one beyond the available
        /// choices is kept as given.
        /// </summary>
        public int SelectedLanguageIndex
        {
            get { return _selectedLanguageIndex; }
            set
            {
                _selectedLanguageIndex = value;
                OnPropertyChanged();
            }
        }

        public MeasurementMode MeasurementMode
        {
            get { return _measurementMode; }
            set
            {
                _measurementMode = value;
                OnPropertyChanged();
            }
        }

        public RoundWoodOnVehicleSettingsModel RoundWoodOnVehicleSettings
        {
            get { return _roundWoodOnVehicleSettings; }
            set
            {
                _roundWoodOnVehicleSettings = value;
                OnPropertyChanged();
            }
        }

        public ChipsWoodOnVehicleSettingsModel ChipsWoodOnVehicleSettings
        {
            get { return _chipsWoodOnVehicleSettings; }
            set
            {
                _chipsWoodOnVehicleSettings = value;
                OnPropertyChanged();
            }
        }

        public int SelectedThemeTypeIndex
        {
            get { return _selectedThemeTypeIndex; }
            set {
                _selectedThemeTypeIndex = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region ICloneable impplementation

        /// <summary>
        /// Nested groups are cloned and scalar values are copied. The order in the initializer does
        /// not matter, because each setter only stores and notifies. A null group would throw when
        /// its Clone is called.
        /// </summary>
        public object Clone()
        {
            return new SettingsModel()
            {
                MeasurementMode = this.MeasurementMode,
                SelectedLanguageIndex = SelectedLanguageIndex,
                RoundWoodOnVehicleSettings = (RoundWoodOnVehicleSettingsModel)RoundWoodOnVehicleSettings.Clone(),
                ChipsWoodOnVehicleSettings = (ChipsWoodOnVehicleSettingsModel)ChipsWoodOnVehicleSettings.Clone(),
                SelectedThemeTypeIndex = SelectedThemeTypeIndex
            };
        }
        #endregion

        #region Private Data

        private int _selectedLanguageIndex;
        private MeasurementMode _measurementMode;
        private RoundWoodOnVehicleSettingsModel _roundWoodOnVehicleSettings;
        private ChipsWoodOnVehicleSettingsModel _chipsWoodOnVehicleSettings;
        private int _selectedThemeTypeIndex;

        #endregion
    }
}
