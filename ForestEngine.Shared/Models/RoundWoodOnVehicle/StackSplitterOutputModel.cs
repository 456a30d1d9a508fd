/*
 * Holds the stack splitter output: histogram groups keyed by an integer, stack ranges each flagged
 * as cabin or not, a 3D region of interest, nominal lengths and a settings object. The constructor
 * gives each property an empty instance, so none starts null.
 */
using CymeRa.Math.Geometry;
using System.Collections.Generic;
using ForestEngine.Shared.Models.Settings.RoundWoodOnVehicle;

namespace ForestEngine.Shared.Models.RoundWoodOnVehicle
{
    public class StackSplitterOutputModel
    {
        public Dictionary<int, List<HistogramModel>> SplitHistogramGroups { get; set; }

        public List<StackRangeModel> StackRanges { get; set; }

        public Range3Model Roi { get; set; }

        public List<NominalSizeModel> NominalLengths { get; set; }

        public Settings.SplitterSettingsModel Settings { get; set; }

        public StackSplitterOutputModel()
        {
            this.SplitHistogramGroups = new Dictionary<int, List<HistogramModel>>();
            this.StackRanges = new List<StackRangeModel>();
            this.Roi = new Range3Model();
            this.NominalLengths = new List<NominalSizeModel>();
            this.Settings = new Settings.SplitterSettingsModel();
        }
    }
}
