/*
 * Extends the shared splitter settings with a minimum trailer length that defaults to 1000 and
 * raises PropertyChanged on each set.
 */
namespace ForestEngine.Shared.Models.Settings.ChipsWoodOnVehicle
{
    public class TrailerSplitterSettingsModel : SplitterSettingsModel
    {
        public int MinTrailerLength
        {
            get { return _minTrailerLength; }
            set {
                _minTrailerLength = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Overrides the virtual base copy so the result stays a TrailerSplitterSettingsModel. The
        /// three inherited values are set in the initializer and the length is set after it.
        /// </summary>
        public override object Clone()
        {
            var model = new TrailerSplitterSettingsModel()
            {
                SplitHistogramType = this.SplitHistogramType,
                SplitHeightRatio = this.SplitHeightRatio,
                SplitSmoother = this.SplitSmoother
            };
            model.MinTrailerLength = MinTrailerLength;
            return model;
        }

        private int _minTrailerLength = 1000;
    }
}
