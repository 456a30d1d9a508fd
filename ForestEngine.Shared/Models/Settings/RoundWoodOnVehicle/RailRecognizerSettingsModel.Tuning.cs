/*
 * Adds tuning values to the partial RailRecognizerSettingsModel, with the constructor supplying
 * the numeric defaults. The three Save flags start false, and HistogramType is kept as a plain int
 * starting at 0.
 */
namespace ForestEngine.Shared.Models.Settings.RoundWoodOnVehicle
{
    public partial class RailRecognizerSettingsModel
    {
        public bool SaveMinOffsetHistogram { get; set; }
        public bool SaveMaxOffsetHistogram { get; set; }
        public bool SaveOutput { get; set; }
        public int MaxSideOffsetThreshold { get; set; }
        public int MinSideOffsetThreshold { get; set; }
        public int BinSize { get; set; }
        public int ConvexContourPerimeterThreshold { get; set; }
        public int PointDensityThreshold { get; set; }
        public int BoundMinGapSize { get; set; }
        public int HistogramType { get; set; }
        public string Name
        {
            // Read-only and fixed, so with no setter and no backing field, Name always returns an
            // empty string.
            get => string.Empty;
        }

        public RailRecognizerSettingsModel()
        {
            this.MaxSideOffsetThreshold = 200;
            this.MinSideOffsetThreshold = 20;
            this.BinSize = 16;
            this.ConvexContourPerimeterThreshold = 2000;
            this.PointDensityThreshold = 2500;
            this.BoundMinGapSize = 2000;
            this.HistogramType = 0;
        }
    }
}
