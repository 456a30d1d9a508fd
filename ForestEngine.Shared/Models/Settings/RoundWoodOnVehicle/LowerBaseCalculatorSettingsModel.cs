/*
 * Keeps the two integer bounds of the lower base calculator range, 120 and 180 by default, and
 * raises PropertyChanged on each set. Clone copies both bounds into a new instance.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ForestEngine.Shared.Models.Settings.RoundWoodOnVehicle
{
    public class LowerBaseCalculatorSettingsModel : INotifyPropertyChanged, ICloneable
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

        /// <summary>
        /// Neither setter compares the bounds, so MinRangeValue can be set above MaxRangeValue and
        /// is stored as given. Any ordering check must happen in the code that reads these values.
        /// </summary>
        public int MinRangeValue
        {
            get { return _minRangeValue; }
            set
            {
                _minRangeValue = value;
                OnPropertyChanged();
            }
        }

        public int MaxRangeValue
        {
            get { return _maxRangeValue; }
            set
            {
                _maxRangeValue = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region ICloneable

        public object Clone()
        {
            return new LowerBaseCalculatorSettingsModel()
            {
                MinRangeValue = this.MinRangeValue,
                MaxRangeValue = this.MaxRangeValue
            };
        }

        #endregion

        #region Private Data

        private int _minRangeValue = 120;
        private int _maxRangeValue = 180;

        #endregion
    }
}
