/*
 * Holds one measurement option, the number of sections, which defaults to 5 and raises
 * PropertyChanged when set. Clone returns a new instance with the same count.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ForestEngine.Shared.Models.Settings.RoundWoodOnVehicle
{
    public class RoundWoodOnVehicleMeasuresSettingsModel : INotifyPropertyChanged, ICloneable
    {
        #region Public events

        public event PropertyChangedEventHandler? PropertyChanged;

        #endregion

        #region Methods

        public void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        #endregion

        #region Properties

        public int NumberOfSections
        {
            get { return _numberOfSections; }
            // There is no range check, so zero or negative counts are stored; any reader that
            // needs a positive count must check it itself.
            set
            {
                _numberOfSections = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region ICloneable implimentation
        public object Clone()
        {
            return new RoundWoodOnVehicleMeasuresSettingsModel()
            {
                NumberOfSections = this.NumberOfSections
            };
        }
        #endregion

        #region Private Data

        private int _numberOfSections = 5;

        #endregion
    }
}
