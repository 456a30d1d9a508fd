/*
 * Selects the measurement mode, with round wood as zero, the default value.
 */
namespace ForestEngine.Shared.Models
{
    public enum MeasurementMode
    {
        RoundWoodOnVehicle,
        ChipsWoodOnVehicle,
    }
}
