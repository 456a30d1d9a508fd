/*
 * A RangeModel with an extra flag marking the range as a cabin.
 */
using CymeRa.Math.Geometry;

namespace ForestEngine.Shared.Models.RoundWoodOnVehicle
{
    public class StackRangeModel : RangeModel
    {
        public bool IsCabin { get; set; }
    }
}
