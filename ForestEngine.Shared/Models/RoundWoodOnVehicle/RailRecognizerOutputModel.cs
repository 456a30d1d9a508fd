/*
 * Holds the rail recognition output: a histogram and a list of 3D bounds for each of the min and
 * max sides, plus a settings object. The constructor fills every property with an empty instance,
 * so none starts null.
 */
using CymeRa.Math.Geometry;
using System.Collections.Generic;

namespace ForestEngine.Shared.Models.RoundWoodOnVehicle
{
    public class RailRecognizerOutputModel
    {
        public HistogramModel MinSideHistogram { get; set; }
        public HistogramModel MaxSideHistogram { get; set; }

        public List<Range3Model> MinSideBounds { get; set; }
        public List<Range3Model> MaxSideBounds { get; set; }
        public Settings.RoundWoodOnVehicle.RailRecognizerSettingsModel Settings { get; set; }

        public RailRecognizerOutputModel() 
        {
            this.MinSideHistogram = new HistogramModel();
            this.MaxSideHistogram = new HistogramModel();

            this.MinSideBounds = new List<Range3Model>();
            this.MaxSideBounds = new List<Range3Model>();
            this.Settings = new Settings.RoundWoodOnVehicle.RailRecognizerSettingsModel();
        }
    }
}
