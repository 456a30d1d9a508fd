/*
 * Collects trailer splitter output: lists of histograms grouped under integer keys, a list of
 * ranges, a three-dimensional region of interest and the settings. The constructor allocates each
 * member, so callers can add entries straight away.
 */
using ForestEngine.Shared.Models.Settings.ChipsWoodOnVehicle;
using CymeRa.Math.Geometry;
using System.Collections.Generic;

namespace ForestEngine.Shared.Models.RoundWoodOnVehicle
{
    public class TrailerSplitterOutputModel
    {
        public Dictionary<int, List<HistogramModel>> SplitHistogramGroups { get; set; }
        public List<RangeModel> Ranges { get; set; }
        public Range3Model Roi { get; set; }
        public TrailerSplitterSettingsModel Settings { get; set; }

        public TrailerSplitterOutputModel()
        {
            SplitHistogramGroups = new Dictionary<int, List<HistogramModel>>();
            Ranges = new List<RangeModel>();
            Roi = new Range3Model();
            Settings = new TrailerSplitterSettingsModel();            
        }
    }
}
