/*
 * Names the histogram measures, each tagged with a readable Description. The declaration order
 * fixes their integer values, starting at zero.
 */
using System.ComponentModel;

namespace ForestEngine.Shared.Models
{
    public enum HistogramType
    {
        [Description("Point Count")]
        PointNumber,

        [Description("Convex Perimeter")]
        ConvexPerimeter,

        [Description("Point Density")]
        PointDensity,

        [Description("Mass Sum")]
        MassSum,

        [Description("Bad Pieces")]
        BadPieces
    }
}
