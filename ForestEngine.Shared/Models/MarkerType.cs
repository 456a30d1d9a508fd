/*
 * Marker kinds are stack separator or lower base, with None as zero.
 */
namespace ForestEngine.Shared.Models
{
    public enum MarkerType
    {
        None,
        StackSeparator,
        LowerBase
    }
}
