/*
 * Holds rail recognizer settings. This declaration adds three doubles, a detection height ratio, a
 * detection area width and a threshold; each is rounded on set and announced through
 * PropertyChanged. Clone builds a new instance by assigning each property it lists, so a property
 * left out of that list keeps its default in the copy.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ForestEngine.Shared.Models.Settings.RoundWoodOnVehicle
{
    public partial class RailRecognizerSettingsModel : INotifyPropertyChanged, ICloneable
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

        public double RailsDetectionHeightRatio
        {
            get { return _railsDetectionHeightRatio; }
            set
            {
                // Rounds to two digits, so 0.618 becomes 0.62. The threshold also keeps two
                // digits, while the area width keeps one, so 50.26 becomes 50.3.
                _railsDetectionHeightRatio = Math.Round(value, 2);
                OnPropertyChanged();
            }
        }

        public double RailsDetectionAreaWidth
        {
            get { return _railsDetectionAreaWidth; }
            set
            {
                _railsDetectionAreaWidth = Math.Round(value, 1);
                OnPropertyChanged();
            }
        }

        public double RailThreshold
        {
            get { return _railThreshold; }
            set
            {
                _railThreshold = Math.Round(value, 2);
                OnPropertyChanged();
            }
        }

        #endregion

        #region ICloneable implimentation

        /// <summary>
        /// Values pass through the setters again, so rounding is reapplied but does not change
        /// numbers that are already rounded. The new object has no subscribers yet, so the events
        /// it raises reach no one.
        /// </summary>
        public object Clone()
        {
            return new RailRecognizerSettingsModel()
            {
                RailsDetectionHeightRatio = this.RailsDetectionHeightRatio,
                RailsDetectionAreaWidth = this.RailsDetectionAreaWidth,
                RailThreshold = this.RailThreshold,
                SaveMinOffsetHistogram = this.SaveMinOffsetHistogram,
                SaveMaxOffsetHistogram = this.SaveMaxOffsetHistogram,
                SaveOutput = this.SaveOutput,
                MaxSideOffsetThreshold = this.MaxSideOffsetThreshold,
                MinSideOffsetThreshold = this.MinSideOffsetThreshold,
                BinSize = this.BinSize,
                ConvexContourPerimeterThreshold = this.ConvexContourPerimeterThreshold,
                PointDensityThreshold = this.PointDensityThreshold,
                BoundMinGapSize = this.BoundMinGapSize,
                HistogramType = this.HistogramType
            };
        }
        #endregion

        #region Private Data

        private double _railsDetectionHeightRatio = 0.6;
        private double _railsDetectionAreaWidth = 50;
        private double _railThreshold = 0.5;

        #endregion
    }
}
