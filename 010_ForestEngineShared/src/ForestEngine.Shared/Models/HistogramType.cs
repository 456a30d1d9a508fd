using System.ComponentModel;

namespace ForestEngine.Shared.Models
{
    public enum HistogramType
    {
        [Description("Point Count")]
        PointCount,

        [Description("Convex Perimeter")]
        ConvexPerimeter,

        [Description("Point Density")]
        PointDensity
    }
}
