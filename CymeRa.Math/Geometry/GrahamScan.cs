using System.Collections.Generic;
using System.Linq;
using System.Numerics;

namespace CymeRa.Math.Geometry
{
  public class GrahamScan
  {
    /// <summary>
    /// Each step picks the vertex with no other vertex counterclockwise of the current edge, so in
    /// a Y-up frame the hull comes out clockwise. Vertices already visited are matched by value.
    /// </summary>
    public static List<Vector2> ComputeConvexHull(List<Vector2> vertices, Vector2? startVertex = null)
    {
      // Fewer than three vertices return the input list itself.
      if (vertices.Count < 3)
        return vertices;

      var result = new List<Vector2>();

      var currentVertex = new Vector2();
      if (startVertex != null)
        currentVertex = startVertex.Value;
      else
        currentVertex = vertices.OrderBy(p => p.X).ThenBy(p => p.Y).First(); // левый нижний угол лежит на оболочке и при равных X
      Vector2 nextVertex;
      do
      {

        result.Add(currentVertex);
        // The candidate starts at the first vertex; if that equals the current vertex, it is
        // replaced by the next one examined.
        nextVertex = vertices[0];
        for (int i = 1; i < vertices.Count; i++)
        {
          int orientation = Orientation(currentVertex, nextVertex, vertices[i]);
          // из точек на одной прямой берём дальнюю: следующий угол, а не точку на ребре
          if (currentVertex == nextVertex || orientation < 0 ||
              orientation == 0 && Vector2.DistanceSquared(currentVertex, vertices[i]) > Vector2.DistanceSquared(currentVertex, nextVertex))
            nextVertex = vertices[i];
        }
        currentVertex = nextVertex;
      } while (!result.Contains(nextVertex)); // начало не на оболочке: обход замыкается без него

      return result;
    }

    private static int Orientation(Vector2 v1, Vector2 v2, Vector2 v3)
    {
      // Use cross product to find orientation
      float result = (v2.X - v1.X) * (v3.Y - v1.Y) - (v3.X - v1.X) * (v2.Y - v1.Y);

      // The sign is inverted: a positive cross product maps to -1.
      if (result > 0)
        return -1; // Counterclockwise
      else if (result < 0)
        return 1; // Clockwise
      else
        return 0; // Collinear
    }
  }
}
