/*
 * Direction of a marker, with None as the zero value.
 */
namespace ForestEngine.Shared.Models
{
    public enum MarkerDirection
    {
        None,
        Left,
        Right
    }
}
