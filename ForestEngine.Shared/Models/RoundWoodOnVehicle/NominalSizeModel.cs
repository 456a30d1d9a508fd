/*
 * A nominal size with a range. MaxValue starts at float.MinValue and MinValue at float.MaxValue,
 * so any real value exceeds the first and falls below the second.
 */
namespace ForestEngine.Shared.Models.RoundWoodOnVehicle
{
    public class NominalSizeModel
    {
        public float NominalValue { get; set; }
        public float MaxValue { get; set; }
        public float MinValue { get; set; }

        public NominalSizeModel()
        {
            this.MaxValue = float.MinValue;
            this.MinValue = float.MaxValue;
        }
    }
}
