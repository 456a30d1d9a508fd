/*
 * Holds a report made of a list of stacks and a list of rails. Each stack carries its width,
 * height, length, volume, lower base level and a range.
 */
using CymeRa.Math.Geometry;
using System.Collections.Generic;

namespace ForestEngine.Shared.Models.RoundWoodOnVehicle
{
    public class ConsoleReportModel
    {
        public List<ConsoleReportStackModel> Stacks { get; set; }
        public List<RailModel> Rails { get; set; }

        public ConsoleReportModel()
        {
            Stacks = new List<ConsoleReportStackModel>();
            Rails = new List<RailModel>();
        }
    }

    public class ConsoleReportStackModel
    {
        public float Width { get; set; }
        public float Height { get; set; }
        public float Length { get; set; }
        public float Volume { get; set; }
        public float LowerBaseLevel { get; set; }
        public RangeModel Range { get; set; }

        /// <summary>
        /// The range is created here rather than left null, so readers can use Range without a null
        /// check; the float values start at 0.
        /// </summary>
        public ConsoleReportStackModel()
        {
            Range = new RangeModel();
        }
    }
}
