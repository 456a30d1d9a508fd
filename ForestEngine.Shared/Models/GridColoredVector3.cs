/*
 * Holds a colored point and a squared distance value; Origin starts as a new ColoredVector3.
 */
using CymeRa.Math.Geometry;

namespace ForestEngine.Shared.Models;

public class GridColoredVector3
{
    public ColoredVector3 Origin { get; set; }

    // для поиска самой далёкой точки
    public double SquaredDistanceFromGridCenter { get; set; }

    public GridColoredVector3()
    {
        Origin = new ColoredVector3();
    }
}
