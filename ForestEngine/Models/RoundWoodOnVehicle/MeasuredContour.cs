/*
 * Holds one measured contour: its vertex points, a scalar position, and rectangles for its width
 * and height sections. The constructor starts all three lists empty rather than null.
 */
using System.Drawing;
using System.Numerics;

namespace ForestEngine.Models.RoundWoodOnVehicle;

public class MeasuredContour
{
    public List<Vector2> Vertices { get; set; }
    public float Position { get; set; }
    public List<RectangleF> WidthSections { get; set; }
    public List<RectangleF> HeightSections { get; set; }

    public MeasuredContour()
    {
        Vertices = [];
        WidthSections = [];
        HeightSections = [];
    }
}
