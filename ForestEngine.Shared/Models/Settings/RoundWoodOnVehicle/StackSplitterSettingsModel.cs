/*
 * Adds nominal length options to the shared splitter settings: comma-separated text listing the
 * lengths, a delta and a switch to use them. The list is kept as a single string, so turning it
 * into numbers happens wherever it is read.
 */
namespace ForestEngine.Shared.Models.Settings.RoundWoodOnVehicle
{
    public class StackSplitterSettingsModel : SplitterSettingsModel
    {
        #region ICloneable implimentation

        /// <summary>
        /// Copies the three inherited values and the three nominal length values. The string
        /// reference is shared, which is harmless because strings are immutable.
        /// </summary>
        public override object Clone()
        {
            return new StackSplitterSettingsModel()
            {
                SplitHistogramType = this.SplitHistogramType,
                SplitHeightRatio = this.SplitHeightRatio,
                SplitSmoother = this.SplitSmoother,
                NominalLengths = this.NominalLengths,
                NominalLengthDelta = this.NominalLengthDelta,
                UseNominalLengths = this.UseNominalLengths
            };
        }
        #endregion

        #region Properties

        public string NominalLengths
        {
            get { return _nominalLengths; }
            set
            {
                _nominalLengths = value;
                OnPropertyChanged();
            }
        }

        public int NominalLengthDelta
        {
            get { return _nominalLengthDelta; }
            set
            {
                _nominalLengthDelta = value;
                OnPropertyChanged();
            }
        }

        public bool UseNominalLengths
        {
            get { return _useNominalLengths; }
            set
            {
                _useNominalLengths = value;
                OnPropertyChanged();
            }
        }
       
        #endregion

        #region Private Data

        private string _nominalLengths = "400,550,600";
        private int _nominalLengthDelta = 50;
        private bool _useNominalLengths = true;

        #endregion
    }

}
