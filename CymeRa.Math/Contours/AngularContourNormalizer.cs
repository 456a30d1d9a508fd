using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using CymeRa.Math.Geometry;

namespace CymeRa.Math.Contours
{
    /// <summary>
    /// Uses a rotational origin system to sort and extract contour points at a given normalization value (in degrees)
    /// </summary>
    public class AngularContourNormalizer : ContourNormalizer
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public AngularContourNormalizer(double normalizationValue) : base(normalizationValue) { }

        /// <summary>
        /// See Base class
        /// </summary>
        public override List<List<Point3D<double>>> Normalize(
            List<List<Point3D<double>>> contours)
        {
            // Empty contours add no entry, so the result can hold fewer lists than the input and
            // the indexes need not line up.
            List<List<Point3D<double>>> result = new();
            if (contours == null || !contours.Any())
                return result;

            // A value of zero would divide by zero in the angle step, so it falls back to one
            // degree.
            var normalizationValue = _normalizationValue;
            if (normalizationValue == 0)
                normalizationValue = 1;

            foreach (var contour in contours)
            {
                double maxX = double.MinValue;
                double maxY = double.MinValue;
                double minX = double.MaxValue;
                double minY = double.MaxValue;

                // Every output point takes this first point's Z rounded to one decimal, so the
                // whole contour is flattened to that height.
                var point = contour.FirstOrDefault();
                if (point != null)
                {
                    //--- build the center of the rotational origin system
                    var z = System.Math.Round(point.Z, 1);
                    foreach (var coord in contour)
                    {
                        var x = coord.X;
                        var y = coord.Y;

                        if (maxX < x)
                            maxX = x;

                        if (minX > x)
                            minX = x;

                        if (maxY < y)
                            maxY = y;

                        if (minY > y)
                            minY = y;
                    }

                    //--- the rotational origin system center
                    var origin = new Point2D<double>((maxX + minX) / 2, (maxY + minY) / 2);

                    //--- straight up is our reference axis
                    var reference = new Vector2(0, -1);
                    // The origin is the bounding box centre, not the mean of the points, so a
                    // dense cluster on one side does not pull it.
                    var referenceNorm = reference.Length();

                    // Keys are angles in tenths of a degree, and each bucket holds the points that
                    // round to that angle.
                    Dictionary<int, List<Point3D<double>>> indices = new();

                    foreach (var coord in contour)
                    {
                        // Acos yields 0 to 180 degrees; the angle is rounded to a multiple of the
                        // normalization value and kept in tenths. With 37.3 degrees and a value of
                        // 5: Round(7.46) = 7, 7 * 5 = 35, key 350; a point left of the origin gets
                        // 3600 - 350 = 3250.
                        var coordVector = new Vector2((float)(coord.X - origin.X), (float)(coord.Y - origin.Y));
                        var coordNorm = coordVector.Length();

                        //--- calculate the angle from the reference axis
                        var indexAngleRadians = System.Math.Acos(
                            Vector2.Dot(reference,
                            coordVector) /
                            (referenceNorm * coordNorm));

                        //--- calculate the degrees (and normalize them)
                        var indexAngle =
                            (int)(System.Math.Round(System.Math.Round((180 * indexAngleRadians) / System.Math.PI / normalizationValue) * normalizationValue, 1) * 10);

                        //--- if our points lie to the left of the rotational origin, it's more than 180 degrees
                        if (coord.X < origin.X)
                            indexAngle = 3600 - indexAngle;

                        // The copy keeps X, Y and intensity but replaces Z with the shared height.
                        var snugCoord= new Point3D<double>(coord.X, coord.Y, z, coord.Intensity);
                        if (indices.ContainsKey(indexAngle))
                            indices[indexAngle].Add(snugCoord);
                        else
                            indices.Add(indexAngle, new List<Point3D<double>> { snugCoord });
                    }

                    //--- extract our pruned data
                    List<Point3D<double>> sortedContour = new();
                    // Dictionary enumeration is not sorted, so the keys are ordered here to emit
                    // points by rising angle.
                    foreach (var index in indices.Keys
                        .OrderBy(k => k).ToList())
                    {
                        var listCoords = indices[index];
                        if (listCoords != null)
                        {
                            // This leaves at most one point per angle step in the output.
                            Point3D<double> targetPoint = GetDistantPoint(origin, listCoords);
                            if (targetPoint != null)
                                sortedContour.Add(targetPoint);
                        }
                    }

                    result.Add(sortedContour);
                }
            }

            return result;
        }

        //--- Extract the point farthest from the center for each angle step.
        //--- This will make the appearance of contorus to go from 'dense' to widely dispersed and
        //--- eliminate points too close to each other from equilateral normalization.
        private static Point3D<double> GetDistantPoint(
            Point2D<double> centerPoint,
            List<Point3D<double>> points)
        {
            // Returns null for a null or empty list. Squared lengths order the same way as
            // lengths, so no square root is needed; on a tie the earlier point stays because the
            // comparison is strict.
            Point3D<double> result = null;
            if (points == null || !points.Any())
                return result;

            // Starting below any squared length guarantees the first point is taken.
            var maxDistance = double.MinValue;

            foreach (var newPoint in points)
            {
                var newVector = new Vector2((float)(newPoint.X - centerPoint.X), (float)(newPoint.Y - centerPoint.Y));
                var newNorm = newVector.LengthSquared();
                if (newNorm > maxDistance)
                {
                    maxDistance = newNorm;
                    result = newPoint;
                }
            }

            return result;
        }
    }
}
