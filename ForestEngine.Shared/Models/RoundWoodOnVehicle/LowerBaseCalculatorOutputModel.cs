/*
 * Carries the result of a lower base calculation: a value, one histogram each for the min and max
 * sides, and the settings used. The constructor fills every reference, so none starts null.
 */
using ForestEngine.Shared.Models.Settings.RoundWoodOnVehicle;

namespace ForestEngine.Shared.Models.RoundWoodOnVehicle
{
    public class LowerBaseCalculatorOutputModel
    {
        public HistogramModel MinSideHistogram { get; set; }
        public HistogramModel MaxSideHistogram { get; set; }
        public float Value { get; set; }
        public LowerBaseCalculatorSettingsModel Settings { get; set; }

        public LowerBaseCalculatorOutputModel()
        {
            MinSideHistogram = new HistogramModel();
            MaxSideHistogram = new HistogramModel();
            Settings = new LowerBaseCalculatorSettingsModel();
        }
    }
}
