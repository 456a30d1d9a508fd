/*
 * Holds four configurable names, three with file extensions and one without. Each has a default
 * and raises PropertyChanged when set. Nothing checks the values: null, empty or path-like strings
 * are stored as given. Clone copies the four string references, which is enough because strings
 * are immutable, so a later set on either object does not affect the other.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ForestEngine.Shared.Models.Settings.RoundWoodOnVehicle
{
    public class RoundWoodOnVehicleDataSettingsModel : INotifyPropertyChanged, ICloneable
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

        public string NeuroMarkupFileName
        {
            get { return _neuroMarkupFileName; }
            set
            {
                _neuroMarkupFileName = value;
                OnPropertyChanged();
            }
        }

        public string LicensePlateFileName
        {
            get { return _licensePlateFileName; }
            set
            {
                _licensePlateFileName = value;
                OnPropertyChanged();
            }
        }

        public string TrailerPlateFileName
        {
            get { return _trailerPlateFileName; }
            set
            {
                _trailerPlateFileName = value;
                OnPropertyChanged();
            }
        }

        public string ManuallyEditedDirName
        {
            get { return _manuallyEditedDirName; }
            set
            {
                _manuallyEditedDirName = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region ICloneable

        public object Clone()
        {
            return new RoundWoodOnVehicleDataSettingsModel()
            {
                NeuroMarkupFileName = this.NeuroMarkupFileName,
                LicensePlateFileName = this.LicensePlateFileName,
                TrailerPlateFileName = this.TrailerPlateFileName,
                ManuallyEditedDirName = this.ManuallyEditedDirName,
            };
        }
        #endregion

        #region Private Data

        /// <summary>
        /// The defaults are bare names with no directory part.
        /// </summary>
        private string _neuroMarkupFileName = "combinedRTL_markup.xml";
        private string _licensePlateFileName = "number.txt";
        private string _trailerPlateFileName = "numbertrailer.txt";
        private string _manuallyEditedDirName = "ManuallyEdited";

        #endregion

    }
}
