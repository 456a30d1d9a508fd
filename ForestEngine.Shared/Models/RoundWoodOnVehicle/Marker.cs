/*
 * Holds one marker position as a mutable public field X.
 */
namespace ForestEngine.Shared.Models.RoundWoodOnVehicle;

public class Marker(double x)
{
    public double X = x;
}
