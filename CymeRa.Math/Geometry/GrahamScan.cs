using System.Collections.Generic;
using System.Linq;
using System.Numerics;

namespace CymeRa.Math.Geometry
{
  public class GrahamScan
  {
    public static List<Vector2> ComputeConvexHull(List<Vector2> vertices, Vector2? startVertex = null)
    {
      if (vertices.Count < 3)
        return vertices;

      var result = new List<Vector2>();

      var currentVertex = new Vector2();
      if (startVertex != null)
        currentVertex = startVertex.Value;
      else
        currentVertex = vertices.Where(p => p.X == vertices.Min(min => min.X)).First();
      Vector2 nextVertex;
      do
      {

        result.Add(currentVertex);
        nextVertex = vertices[0];
        for (int i = 1; i < vertices.Count; i++)
        {
          if (currentVertex == nextVertex || Orientation(currentVertex, nextVertex, vertices[i]) < 0)
            nextVertex = vertices[i];
        }
        currentVertex = nextVertex;
      } while (nextVertex != result[0]);

      return result;
    }

    private static int Orientation(Vector2 v1, Vector2 v2, Vector2 v3)
    {
      // Use cross product to find orientation
      float result = (v2.X - v1.X) * (v3.Y - v1.Y) - (v3.X - v1.X) * (v2.Y - v1.Y);

      if (result > 0)
        return -1; // Counterclockwise
      else if (result < 0)
        return 1; // Clockwise
      else
        return 0; // Collinear
    }
  }
}
