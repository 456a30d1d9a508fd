namespace ForestEngine.Shared.Models
{
    /// <summary>
    /// Axis enumeration
    /// </summary>
    public enum Axis
    {
        /// <summary>
        /// Declaration order fixes the underlying values: X is 0, Y is 1, Z is 2.
        /// </summary>
        X,
        Y,
        Z,
    }
}
