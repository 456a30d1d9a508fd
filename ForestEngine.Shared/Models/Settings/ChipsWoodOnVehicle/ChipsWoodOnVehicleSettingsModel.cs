/*
 * Groups the settings for chips wood on a vehicle, which is currently a single pre-processing
 * settings object created in the constructor. Replacing that object raises PropertyChanged for
 * PreProcessingSettings. Edits inside it raise events only on the child, because this class never
 * subscribes to it.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ForestEngine.Shared.Models.Settings.ChipsWoodOnVehicle
{
    public class ChipsWoodOnVehicleSettingsModel : INotifyPropertyChanged
    {
        #region Public events

        public event PropertyChangedEventHandler? PropertyChanged;

        #endregion

        #region Constructors

        public ChipsWoodOnVehicleSettingsModel()
        {
            _preProcessingSettings = new PreProcessingSettingsModel();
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

        #endregion

        #region ICloneable impplementation

        /// <summary>
        /// Makes a deep copy, so editing the copy leaves the original's child untouched; a null
        /// child would throw here. The type list names only INotifyPropertyChanged, so Clone is
        /// called on the class type itself, as SettingsModel.Clone does.
        /// </summary>
        public object Clone()
        {
            return new ChipsWoodOnVehicleSettingsModel()
            {
                PreProcessingSettings = (PreProcessingSettingsModel)PreProcessingSettings.Clone()
            };
        }
        #endregion

        #region Private Data

        private PreProcessingSettingsModel _preProcessingSettings;

        #endregion
    }
}
