/*
 * A RangeModel that also carries one extra Y value.
 */
using CymeRa.Math.Geometry;

namespace ForestEngine.Shared.Models;

public class SectionRangeModel : RangeModel
{
    public float Y { get; set; }
}
