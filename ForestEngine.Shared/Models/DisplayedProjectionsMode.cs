/*
 * Chooses left, right or both projections, each carrying a Description attribute for display.
 */
using System.ComponentModel;

namespace ForestEngine.Shared.Models
{
    public enum DisplayedProjectionsMode
    {
        [Description("Left")]
        Left,

        [Description("Right")]
        Right,

        [Description("Both")]
        Both
    }
}
