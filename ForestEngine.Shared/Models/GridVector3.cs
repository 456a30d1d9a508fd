/*
 * Holds a Vector3 point and a squared distance value; Origin starts as the zero vector.
 */
using System.Numerics;

namespace ForestEngine.Shared.Models;

public class GridVector3
{
    public Vector3 Origin { get; set; }

    // для поиска самой далёкой точки
    public double SquaredDistanceFromGridCenter { get; set; }

    public GridVector3()
    {
        Origin = new Vector3();
    }
}
