using System.Collections.Generic;
using System.Linq;
using System.Numerics;

namespace CymeRa.Math.Geometry
{
    /// <summary>
    /// Reference to three vertices defining a 3D triangle
    /// </summary>
    public class Face
    {
        /// <summary>
        /// Index to the first vertex in the triangle definition
        /// </summary>
        public int VertexIndex1 { get; set; }
        /// <summary>
        /// Index to the second vertex in the triangle definition
        /// </summary>
        public int VertexIndex2 { get; set; }
        /// <summary>
        /// Index to the third vertex in the triangle definition
        /// </summary>
        public int VertexIndex3 { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public Face()
        {
            // GetSurfaceFromContours writes one-based indexes, so under that numbering a zero
            // index names no vertex.
            VertexIndex1 = 0;
            VertexIndex2 = 0;
            VertexIndex3 = 0;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public Face(int vertexIndex1, int vertexIndex2, int vertexIndex3)
        {
            VertexIndex1 = vertexIndex1;
            VertexIndex2 = vertexIndex2;
            VertexIndex3 = vertexIndex3;
        }
    }

    /// <summary>
    /// Collection of faces and vertices
    /// </summary>
    public class Surface
    {
        /// <summary>
        /// Collection of 3D vertices
        /// </summary>
        public List<Point3D<double>> Vertices { get; set; }
        /// <summary>
        /// Collection of triangles
        /// </summary>
        public List<Face> Faces { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public Surface()
        {
            Vertices = [];
            Faces = [];
        }

        /// <summary>
        /// The Surface object generated from a collection of contours.  Used mainly for viewing
        /// </summary>
        /// <param name="contours">collection of contour point data</param>
        /// <param name="maxTriangulatedDistance">Radius around which connecting triangles are calculated</param>
        /// <returns></returns>
        public static Surface GetSurfaceFromContours(List<List<Point3D<double>>> contours, double maxTriangulatedDistance)
        {
            // Null or empty contours yield an empty surface.
            Surface surface = new();
            if (contours is not { Count: > 0 })
            {
                return surface;
            }

            surface.Vertices = [];
            surface.Faces = [];
            // vertexDeltaIndex is the position in Vertices of contour i's first point, and
            // priorDeltaIndex is that of contour i - 1. With contours of 4, 5 and 3 points they
            // are 4 and 0 at i = 1, then 9 and 4 at i = 2.
            var priorDeltaIndex = 0;
            var vertexDeltaIndex = 0;
            for (int j = contours.Count, i = 0; i < j; i++)
            {
                var currentVertices = contours[i];

                //--- add the vertices from theis contour into the main vertex list
                foreach (var currentVertex in currentVertices)
                {
                    // The point objects are added as they are, so the surface and the contours
                    // share them.
                    surface.Vertices.Add(currentVertex);
                }

                //--- get the triangle definitions between this contour and the prioir contour
                if (i > 0)
                {
                    // Faces join only neighbouring contours, so list order decides which contours
                    // are connected.
                    var priorVertices = contours[i - 1];
                    vertexDeltaIndex += priorVertices.Count;

                    GetInterContourFaces(priorVertices, priorDeltaIndex, currentVertices, vertexDeltaIndex, maxTriangulatedDistance, surface.Faces);

                    priorDeltaIndex = vertexDeltaIndex;
                }
            }

            return surface;
        }

        /// <summary>
        /// Interpolete points at set intervals
        /// </summary>
        /// <param name="contours"></param>
        /// <param name="AngleInterval"></param>
        /// <returns></returns>
        private static Dictionary<string, List<Point3D<double>>> GetGridPoints(List<List<Point3D<double>>> contours, double AngleInterval)
        {
            // Buckets points by rounded height and angle. The key is the height in tenths and the
            // angle in tenths of a degree, each zero-padded to six digits: Z 12.5 at 45 degrees
            // gives "000125_000450". Points from different contours at the same rounded height
            // share buckets. Angles follow the same rule as in AngularContourNormalizer.
            Dictionary<string, List<Point3D<double>>> GridPoints = [];
            for (int i = 0; i < contours.Count; i++)
            {
                List<Point3D<double>> contour = contours[i];
                double maxX = double.MinValue;
                double maxY = double.MinValue;

                double minX = double.MaxValue;
                double minY = double.MaxValue;

                var fp = contour.FirstOrDefault();
                if (fp != null)
                {
                    var h = System.Math.Round(fp.Z, 1);
                    foreach (var cPt in contour)
                    {
                        var x = cPt.X;
                        var y = cPt.Y;

                        if (maxX < x)
                        {
                            maxX = x;
                        }

                        if (minX > x)
                        {
                            minX = x;
                        }

                        if (maxY < y)
                        {
                            maxY = y;
                        }

                        if (minY > y)
                        {
                            minY = y;
                        }
                    }

                    var cPtCenter = new Point2D<double>((maxX + minX) / 2, (maxY + minY) / 2);
                    var ptRef = new Vector2(0, -1);
                    var ptRef_norm = ptRef.Length();

                    foreach (var cPt in contour)
                    {
                        var cPt_Vector = new Vector2((float)(cPt.X - cPtCenter.X), (float)(cPt.Y - cPtCenter.Y));
                        var cPt_norm = cPt_Vector.Length();
                        var indexAngleRadians = System.Math.Acos((Vector2.Dot(ptRef, cPt_Vector) / ((ptRef_norm) * (cPt_norm))));
                        var indexAngle = (int)(System.Math.Round(System.Math.Round(180 * indexAngleRadians / System.Math.PI / AngleInterval) * AngleInterval, 1) * 10);

                        if (cPt.X < cPtCenter.X)
                        {
                            indexAngle = 3600 - indexAngle;
                        }

                        var fh = (int)(h * 10);

                        var index = $"{fh:000000}_{indexAngle:000000}";
                        // The bucketed copy carries the rounded height and no intensity.
                        var cP = new Point3D<double>(cPt.X, cPt.Y, h);
                        if (GridPoints.ContainsKey(index))
                        {
                            GridPoints[index].Add(cP);
                        }
                        else
                        {
                            GridPoints.Add(index, [cP]);
                        }
                    }
                }
            }

            return GridPoints;
        }

        /// <summary>
        /// Find the centroid of a collection of 3D points
        /// </summary>
        private static Point3D<double> GetAveragePoint(List<Point3D<double>> points, double gridSize)
        {
            // Returns null for null or empty input; otherwise returns the mean of each axis.
            Point3D<double> averagedPoint = null;
            if (points is not { Count: > 0 })
            {
                return averagedPoint;
            }

            List<double> x = new();
            List<double> y = new();
            List<double> z = new();
            foreach (var point in points)
            {
                x.Add(point.X);
                y.Add(point.Y);
                z.Add(point.Z);
            }

            var avgX = x.Average();
            var avgY = y.Average();
            var avgZ = z.Average();

            averagedPoint = new Point3D<double>(avgX, avgY, avgZ);
            return averagedPoint;
        }

        /// <summary>
        /// Find the triangles to connnect verticies between two contours
        /// </summary>
        /// <param name="priorVertices">prior contours's vertices</param>
        /// <param name="priorDeltaIndex">vertex index of the first point in the prior contour</param>
        /// <param name="currentVertices">current contour's vertices</param>
        /// <param name="currentDeltaIndex">vertex index of the first point in the current contour</param>
        /// <param name="maxTriangulatedDistance">Radius around which connecting triangles are calculated</param>
        /// <param name="faces">Collection the connecting triangles are added to</param>
        private static void GetInterContourFaces(List<Point3D<double>> priorVertices,
            int priorDeltaIndex,
            List<Point3D<double>> currentVertices,
            int currentDeltaIndex,
            double maxTriangulatedDistance,
            List<Face> faces)
        {
            // When either contour is empty, no faces are added.
            if (priorVertices is not { Count: > 0 } || currentVertices is not { Count: > 0 })
            {
                return;
            }

            var priorVerticesCount = priorVertices.Count;
            var currentVerticesCount = currentVertices.Count;

            //--- get all lateral to the current point and look for a triangle
            for (var i = 0; i < priorVerticesCount; i++)
            {
                // For each prior vertex, the first segment j to j + 1 of the current contour that
                // stays within range forms one face, and the search stops there. Each vertex
                // therefore starts at most one face per pass. Segments never wrap from the last
                // point back to the first.
                var vertex1 = priorVertices[i];
                for (var j = 0; j < currentVerticesCount - 1; j++)
                {
                    var vertex2 = currentVertices[j];
                    var vertex3 = currentVertices[j + 1];
                    var trianglePoints = new List<Point3D<double>> { vertex1, vertex3, vertex2 };

                    if (IsAllowedTriangle(trianglePoints, 0, 1, 2, maxTriangulatedDistance))
                    {
                        // Indexes are one-based: with priorDeltaIndex 4 and i = 0, the face refers
                        // to Vertices[4] as 5.
                        faces.Add(new Face { VertexIndex1 = priorDeltaIndex + i + 1, VertexIndex2 = currentDeltaIndex + j + 1 + 1, VertexIndex3 = currentDeltaIndex + j + 1 });
                        break;
                    }
                }
            }

            //--- get all lateral to the prior point and look for a triangle
            for (var i = 0; i < currentVerticesCount; i++)
            {
                // The second pass mirrors the first with the contours swapped. A face thus has
                // either one prior and two current vertices or the reverse, and the two passes
                // never emit the same triangle.
                var vertex1 = currentVertices[i];
                for (var j = 0; j < priorVerticesCount - 1; j++)
                {
                    var vertex2 = priorVertices[j];
                    var vertex3 = priorVertices[j + 1];
                    var trianglePoints = new List<Point3D<double>> { vertex1, vertex2, vertex3 };

                    if (IsAllowedTriangle(trianglePoints, 0, 1, 2, maxTriangulatedDistance))
                    {
                        // Prior vertices appear in the order j, j + 1 here, while the first pass
                        // lists current vertices as j + 1, j; both passes put the lone vertex
                        // first.
                        faces.Add(new Face { VertexIndex1 = currentDeltaIndex + i + 1, VertexIndex2 = priorDeltaIndex + j + 1, VertexIndex3 = priorDeltaIndex + j + 1 + 1 });
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Checks to see if a triangle is allowed within a specified distance.
        /// </summary>
        /// <param name="points"></param>
        /// <param name="index1"></param>
        /// <param name="index2"></param>
        /// <param name="index3"></param>
        /// <param name="maxTriangulatedDistance"></param>
        /// <returns></returns>
        private static bool IsAllowedTriangle(List<Point3D<double>> points,
            int index1,
            int index2,
            int index3,
            double maxTriangulatedDistance)
        {
            // Every edge must be no longer than maxTriangulatedDistance, with the bound included.
            // Squared lengths are compared to skip square roots, so a distance of 2 allows squared
            // edges up to 4. A negative distance acts like its absolute value once squared.
            var p1 = points[index1];
            var p2 = points[index2];
            var p3 = points[index3];
            var maxTriangulatedDistanceSquared = maxTriangulatedDistance * maxTriangulatedDistance;
            var d12 = (p1.X - p2.X) * (p1.X - p2.X) + (p1.Y - p2.Y) * (p1.Y - p2.Y) + (p1.Z - p2.Z) * (p1.Z - p2.Z);
            // The check returns on the first edge that is too long, so later edges are not
            // computed.
            if (d12 > maxTriangulatedDistanceSquared)
            {
                return false;
            }

            var d13 = (p1.X - p3.X) * (p1.X - p3.X) + (p1.Y - p3.Y) * (p1.Y - p3.Y) + (p1.Z - p3.Z) * (p1.Z - p3.Z);
            if (d13 > maxTriangulatedDistanceSquared)
            {
                return false;
            }

            var d23 = (p2.X - p3.X) * (p2.X - p3.X) + (p2.Y - p3.Y) * (p2.Y - p3.Y) + (p2.Z - p3.Z) * (p2.Z - p3.Z);
            return d23 <= maxTriangulatedDistanceSquared;
        }
    }
}
