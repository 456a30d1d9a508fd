/*
 * Geometry helpers for vertex clouds: bounding boxes, nominal length classes parsed from a
 * comma-separated template and matched against measured lengths, Z-range filtering, a lower base
 * level estimate, and three histograms along a chosen axis. GetLowerBaseLevelByRange groups stack
 * vertices into rows of equal Z and scores each row with GetLowerBaseBestPosition. The histogram
 * methods share one binning scheme: sort along the axis, open a bin at the first vertex, close it
 * when a vertex lies more than stepThreshold past the bin start, and close the last bin after the
 * loop. No state is kept between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using ForestEngine.Shared.Models.RoundWoodOnVehicle;
using CymeRa.Math;
using CymeRa.Math.Geometry;

namespace ForestEngine.Shared.Models
{
    public static class SharedGeometry
    {
        /// <summary>
        /// Makes one pass and keeps a running minimum and maximum per axis, so (1,5) and (3,2) give
        /// Min (1,2) and Max (3,5). The sequence is enumerated once by Any and again by the loop,
        /// so a lazily computed source is evaluated twice.
        /// </summary>
        public static Range2Model GetBoundingBox(this IEnumerable<Vector2> vertices)
        {
            var bound = new Range2Model();
            if (vertices.Any() is false)
            {
                return bound;
            }
            // Seeding each maximum with the lowest float and each minimum with the highest lets
            // the first vertex overwrite all four.
            var maxX = float.MinValue;
            var maxY = float.MinValue;
            var minX = float.MaxValue;
            var minY = float.MaxValue;

            foreach (var item in vertices)
            {
                var x = item.X;
                if (maxX < x) maxX = x;
                if (minX > x) minX = x;
                var y = item.Y;
                if (maxY < y) maxY = y;
                if (minY > y) minY = y;
            }
            bound.Min = new Vector2(minX, minY);
            bound.Max = new Vector2(maxX, maxY);
            return bound;
        }
        /// <summary>
        /// Same single pass as the 2D overload with Z added; empty input returns the Range3Model as
        /// its constructor leaves it.
        /// </summary>
        public static Range3Model GetBoundingBox(this IEnumerable<Vector3> vertices)
        {
            var bound = new Range3Model();
            if (vertices.Any() is false)
            {
                return bound;
            }
            var maxX = float.MinValue;
            var maxY = float.MinValue;
            var maxZ = float.MinValue;
            var minX = float.MaxValue;
            var minY = float.MaxValue;
            var minZ = float.MaxValue;

            foreach (var item in vertices)
            {
                var x = item.X;
                if (maxX < x) maxX = x;
                if (minX > x) minX = x;
                var y = item.Y;
                if (maxY < y) maxY = y;
                if (minY > y) minY = y;
                var z = item.Z;
                if (maxZ < z) maxZ = z;
                if (minZ > z) minZ = z;
            }
            bound.Min = new Vector3(minX, minY, minZ);
            bound.Max = new Vector3(maxX, maxY, maxZ);
            return bound;
        }
        /// <summary>
        /// Projects each colored vertex to its position and reuses the Vector3 overload.
        /// </summary>
        public static Range3Model GetBoundingBox(this IEnumerable<ColoredVector3> vertices)
        {
            var bound = new Range3Model();
            if (vertices.Any() is false)
            {
                return bound;
            }
            return GetBoundingBox(vertices.Select(v => v.Vector));
        }
        /// <summary>
        /// Builds length classes from a template such as "4,6,3". Entries that fail float.TryParse
        /// under the current culture are dropped, the rest are sorted, and each class spans the
        /// midpoints to its neighbours, with nominalLengthDelta on the open side of the smallest
        /// and largest. With delta 1 that example gives 3 [2, 3.5], 4 [3.5, 5] and 6 [5, 7].
        /// Neighbouring classes share a boundary value; a repeated entry gets a zero-width side at
        /// that value. An empty or unparsable template gives an empty list.
        /// </summary>
        public static List<NominalSizeModel> GetNominalLengthsByTemplate(string template, int nominalLengthDelta)
        {
            var returnLengths = new List<NominalSizeModel>();
            var templateParameters = template.Split(",", StringSplitOptions.RemoveEmptyEntries);
            var parameters = new List<float>();
            foreach (var item in templateParameters)
            {
                if (float.TryParse(item, out var valueParameter))
                    parameters.Add(valueParameter);
            }

            // Sorting is needed because the midpoint bounds treat values[i - 1] and values[i + 1]
            // as the next smaller and next larger lengths.
            var values = parameters.OrderBy(x => x).ToArray();
            var n = values.Length;
            for (var i = 0; i < n; i++)
            {
                var nominal = values[i];
                var min = nominal - nominalLengthDelta;
                if (i > 0)
                {
                    min = nominal - (nominal - values[i - 1]) / 2;
                }
                var max = nominal + nominalLengthDelta;
                if (i < n - 1)
                {
                    max = nominal + (values[i + 1] - nominal) / 2;
                }
                returnLengths.Add(new NominalSizeModel()
                {
                    NominalValue = nominal,
                    MaxValue = max,
                    MinValue = min
                });
            }
            return returnLengths;
        }
        /// <summary>
        /// Returns the nominal value of the first class, in enumeration order, whose inclusive
        /// [MinValue, MaxValue] contains the stack length. A size on a shared boundary goes to the
        /// earlier class: with the template example, 3.5 maps to 3 and 4.7 to 4. When nothing
        /// matches, the largest nominal is returned, so 8 maps to 6. An empty nominalLengths makes
        /// Max throw InvalidOperationException.
        /// </summary>
        public static float GetNominalLengthByRange(RangeModel stackRange, IEnumerable<NominalSizeModel> nominalLengths)
        {
            var nominalBySize = 0f;
            foreach (var item in nominalLengths)
            {
                if (stackRange.Size >= item.MinValue && stackRange.Size <= item.MaxValue)
                {
                    nominalBySize = item.NominalValue;
                    break;
                }
            }
            // Zero is the not-found marker, so a matching class whose nominal value is 0 also
            // falls through to the largest nominal.
            if (nominalBySize.CompareTo(0f) == 0)
            {
                nominalBySize = nominalLengths.Max(v => v.NominalValue);
            }
            return nominalBySize;
        }
        /// <summary>
        /// Picks the nominal with the smallest absolute difference to rawLength. The strict
        /// comparison keeps the first one on ties, so with nominals 3, 4 and 6 a raw 5 gives 4. An
        /// empty sequence returns 0.
        /// </summary>
        public static float GetNearestNominalLength(float rawLength, IEnumerable<NominalSizeModel> nominalLengths)
        {
            var result = 0f;
            var minDiff = float.MaxValue;

            foreach (var nominal in nominalLengths)
            {
                var diff = float.Abs(nominal.NominalValue - rawLength);
                if (diff < minDiff)
                {
                    result = nominal.NominalValue;
                    minDiff = diff;
                }
            }

            return result;
        }
        /// <summary>
        /// Keeps, in input order, the vertices whose Z value range.InRange accepts; X and Y are not
        /// tested.
        /// </summary>
        public static List<Vector3> GetVerticeSegmentByRange(IEnumerable<Vector3> vertices, RangeModel range)
        {
            var segmentVertices = new List<Vector3>();
            foreach (var item in vertices)
            {
                if (range.InRange(item.Z))
                {
                    segmentVertices.Add(item);
                }
            }
            return segmentVertices;
        }

        /// <summary>
        /// Reduces each rail to its Range bounds and delegates to the bounds overload.
        /// </summary>
        public static float GetLowerBaseLevelByRange(RangeModel range, IEnumerable<RailModel> rails, IEnumerable<Vector3> stackVertices)
        {
            var railsBounds = new List<Range3Model>();
            foreach (var item in rails)
            {
                railsBounds.Add(item.Range);
            }
            return GetLowerBaseLevelByRange(range, railsBounds, stackVertices);
        }

        /// <summary>
        /// The rail floor is the median Min.Y of the rails that overlap the range in Z. Stack
        /// vertices in the middle third of the range, with Y inside [floor, floor + railsDelta],
        /// are split into rows of equal Z, and GetLowerBaseBestPosition scores each row. The result
        /// is the median of the positive scores, but never less than the rail floor.
        /// </summary>
        public static float GetLowerBaseLevelByRange(RangeModel range, IEnumerable<Range3Model> railBounds, IEnumerable<Vector3> stackVertices)
        {
            var railsDelta = 0;
            var railLower = new List<float>();
            foreach (var item in railBounds)
            {
                // A rail is skipped only when it lies wholly above or wholly below the range in Z;
                // touching or partial overlap counts.
                if (item.Min.Z > range.Max || (item.Max.Z < range.Min))
                {
                    continue;
                }
                railLower.Add(item.Min.Y);
            }
            // If GetMedian yields null, the rail floor falls back to 0.
            var LowerRail = (float?)railLower.GetMedian() ?? 0;
            var MinLower = LowerRail;
            var MaxLower = LowerRail + railsDelta;
            // Only the middle third of the range in Z is sampled; a range from 0 to 9 gives 3 to
            // 6.
            var targetZRange = new RangeModel()
            {
                Min = range.Min + range.Size / 3,
                Max = range.Max - range.Size / 3,
            };
            var bestLowerPositions = new List<float>();
            // Ordering by Z makes vertices with equal Z consecutive, which the row grouping below
            // depends on.
            var orderedVertices = stackVertices.OrderBy(v => v.Z);
            var contourVertices = new List<Vector2>();
            var tmpEdgeRow = 0f;
            var firstEdgeFlag = true;
            foreach (var item in orderedVertices)
            {
                var itemY = item.Y;
                if (itemY < MinLower || itemY > MaxLower)
                {
                    continue;
                }

                var itemZ = item.Z;
                if (targetZRange.InRange(itemZ) is false)
                {
                    continue;
                }
                // An increase in Z closes the current row. Because tmpEdgeRow takes the exact Z,
                // each distinct Z value forms its own row. firstEdgeFlag lets the first accepted
                // vertex open a row without flushing an empty one.
                if (itemZ > tmpEdgeRow || firstEdgeFlag)
                {
                    if (firstEdgeFlag is false)
                    {
                        if (contourVertices.Any())
                        {
                            var lowerBase = GetLowerBaseBestPosition(contourVertices);
                            bestLowerPositions.Add(lowerBase);
                        }
                        contourVertices = new List<Vector2>();
                    }
                    firstEdgeFlag = false;
                    tmpEdgeRow = itemZ;
                }
                contourVertices.Add(new Vector2(item.X, item.Y));
            }
            // The loop flushes a row only when the next row starts, so the last row is scored
            // here.
            if (contourVertices.Any())
            {
                var lowerBase = GetLowerBaseBestPosition(contourVertices);
                bestLowerPositions.Add(lowerBase);
            }
            // Scores of 0 or less, including the 0 returned for rows with no gap, are excluded
            // before the median; float.Max then lifts the result to at least the rail floor.
            return float.Max((float?)bestLowerPositions.Where(p => p > 0).GetMedian() ?? 0, LowerRail);
        }
        /// <summary>
        /// Buckets the row's vertices by Y truncated toward zero, so 0.5 and -0.5 share bucket 0.
        /// It then walks each integer from the highest occupied bucket down to the lowest and
        /// collects the empty ones; for occupied buckets 10, 9 and 6 these are 8 and 7. The median
        /// of the empty bucket numbers is returned, or 0 if there are none. The list must be
        /// non-empty, since keys.First() throws on an empty dictionary; both call sites check Any
        /// first.
        /// </summary>
        private static float GetLowerBaseBestPosition(List<Vector2> contourVertices)
        {
            var freeSpace = 0f;
            var rowValues = new Dictionary<int, List<float>>();

            var minX = float.MaxValue;
            var maxX = float.MinValue;
            var minY = float.MaxValue;
            var maxY = float.MinValue;
            foreach (var vertex in contourVertices)
            {
                var valueX = vertex.X;
                var valueY = vertex.Y;
                var row = (int)valueY;
                if (rowValues.TryGetValue(row, out var rowContour) is false)
                {
                    rowContour = new List<float>();
                    rowValues.Add(row, rowContour);
                }
                rowContour.Add(valueX);
                minX = float.Min(minX, valueX);
                maxX = float.Max(maxX, valueX);
                minY = float.Min(minY, valueY);
                maxY = float.Max(maxY, valueY);
            }



            var keys = rowValues.Keys.OrderByDescending(k => k).ToList();
            var from = keys.First();
            var to = keys.Last();
            var freeSpaces = new List<float>();
            for (var i = from; i >= to; --i)
            {
                if (rowValues.ContainsKey(i) is false)
                {
                    freeSpaces.Add(i);
                }
            }
            if (freeSpaces.Any())
            {
                freeSpace = (float?)freeSpaces.GetMedian() ?? 0;
            }
            return freeSpace;


        }

        /// <summary>
        /// Returns the coordinate named by axis; any value other than Y or Z yields X.
        /// </summary>
        public static float GetVertexAxisValue(Vector3 vertex, Axis axis)
        {
            var value = vertex.X;
            if (axis == Axis.Y)
            {
                value = vertex.Y;
            }
            else if (axis == Axis.Z)
            {
                value = vertex.Z;
            }
            return value;
        }


        /// <summary>
        /// Counts vertices per bin along histogramAxis. Vertices are sorted into a new list by that
        /// axis, with the other two as tie-breakers. For any other axis value the input list is
        /// used unsorted and every position reads 0. Each item's X is the bin start plus half a
        /// step and its Y is the count. Gaps produce no empty items. Min and Max hold the smallest
        /// and largest counts.
        /// </summary>
        public static HistogramModel GetPointNumberHistogram(this List<Vector3> vertices, Axis histogramAxis, float stepThreshold = 0)
        {
            var histogram = new HistogramModel();
            var v = vertices;
            if (histogramAxis == Axis.X)
            {
                v = vertices.OrderBy(v => v.X).ThenBy(v => v.Z).ThenBy(v => v.Y).ToList();
            }
            else if (histogramAxis == Axis.Y)
            {
                v = vertices.OrderBy(v => v.Y).ThenBy(v => v.Z).ThenBy(v => v.X).ToList();
            }
            else if (histogramAxis == Axis.Z)
            {
                v = vertices.OrderBy(v => v.Z).ThenBy(v => v.X).ThenBy(v => v.Y).ToList();
            }
            var tmpCount = 0;
            var tmpValue = 0f;
            bool tmpFlag = true;
            var histogramMax = float.MinValue;
            var histogramMin = float.MaxValue;
            var itemIndex = 0;
            foreach (var vertex in v)
            {
                var valueX = vertex.X;
                var valueY = vertex.Y;
                var valueZ = vertex.Z;

                var tmpValuePosition = 0f;
                if (histogramAxis == Axis.X)
                {
                    tmpValuePosition = valueX;
                }
                else if (histogramAxis == Axis.Y)
                {
                    tmpValuePosition = valueY;
                }
                else if (histogramAxis == Axis.Z)
                {
                    tmpValuePosition = valueZ;
                }
                var diff = tmpValuePosition - tmpValue;
                // A bin stays open while a vertex lies at most stepThreshold past the bin start,
                // so it covers [start, start + step]. With step 2 and positions 0.5, 1.2, 3.1, 3.9
                // and 7, bin 0 gets 2 points (center 1), bin 2 gets 2 (center 3) and bin 6 gets 1
                // (center 7). With step 0, each distinct position is its own bin.
                if (diff.CompareTo(stepThreshold) > 0 || tmpFlag)
                {
                    if (tmpFlag is false)
                    {
                        var centerTmpValue = tmpValue + stepThreshold / 2;
                        histogram.Items.Add(new HistogramItemModel()
                        {
                            Value = new Vector2(centerTmpValue, tmpCount),
                            Index = itemIndex++
                        });
                        if (histogramMax < tmpCount)
                        {
                            histogramMax = tmpCount;
                        }
                        if (histogramMin > tmpCount)
                        {
                            histogramMin = tmpCount;
                        }
                    }
                    tmpCount = 0;
                    tmpValue = tmpValuePosition;
                    if (stepThreshold.CompareTo(0) > 0)
                    {
                        // A positive step snaps the bin start down to a multiple of the step, so
                        // bins sit on a fixed grid and do not start at the first vertex seen.
                        tmpValue = (int)Math.Floor(tmpValuePosition / stepThreshold) * stepThreshold;
                    }
                    tmpFlag = false;
                }

                ++tmpCount;
            }
            // The last bin is never closed inside the loop, so it is emitted here. With no
            // vertices this still adds one item with count 0, and Min and Max become 0.
            var centerValue = tmpValue + stepThreshold / 2;
            histogram.Items.Add(new HistogramItemModel()
            {
                Value = new Vector2(centerValue, tmpCount),
                Index = itemIndex++
            });
            if (histogramMax < tmpCount)
            {
                histogramMax = tmpCount;
            }
            if (histogramMin > tmpCount)
            {
                histogramMin = tmpCount;
            }
            histogram.Max = histogramMax;
            histogram.Min = histogramMin;
            return histogram;
        }
        /// <summary>
        /// Uses the same sort and binning as the point-count histogram, but each bin keeps a 2D
        /// cross-section of the other two coordinates: (Z, Y) for X, (Z, X) for Y and (X, Y) for Z.
        /// Each item's Y is the section's point count divided by its convex hull perimeter. Its X
        /// is the bin start, not the bin center.
        /// </summary>
        public static HistogramModel GetConvexPerimeterHistogram(List<Vector3> vertices, Axis histogramAxis, float stepThreshold = 0)
        {
            var histogram = new HistogramModel();
            var v = vertices;
            if (histogramAxis == Axis.X)
            {
                v = vertices.OrderBy(v => v.X).ThenBy(v => v.Z).ThenBy(v => v.Y).ToList();
            }
            else if (histogramAxis == Axis.Y)
            {
                v = vertices.OrderBy(v => v.Y).ThenBy(v => v.Z).ThenBy(v => v.X).ToList();
            }
            else if (histogramAxis == Axis.Z)
            {
                v = vertices.OrderBy(v => v.Z).ThenBy(v => v.X).ThenBy(v => v.Y).ToList();
            }

            var stackSection = new List<Vector2>();

            var tmpValue = 0f;
            bool tmpFlag = true;
            var histogramMax = float.MinValue;
            var histogramMin = float.MaxValue;
            var itemIndex = 0;
            foreach (var vertex in v)
            {
                var valueX = vertex.X;
                var valueY = vertex.Y;
                var valueZ = vertex.Z;

                var tmpValuePosition = 0f;
                var sectionX = 0f;
                var sectionY = 0f;
                if (histogramAxis == Axis.X)
                {
                    tmpValuePosition = valueX;
                    sectionX = valueZ;
                    sectionY = valueY;
                }
                else if (histogramAxis == Axis.Y)
                {
                    tmpValuePosition = valueY;
                    sectionX = valueZ;
                    sectionY = valueX;
                }
                else if (histogramAxis == Axis.Z)
                {
                    tmpValuePosition = valueZ;
                    sectionX = valueX;
                    sectionY = valueY;
                }
                var diff = tmpValuePosition - tmpValue;
                if (diff.CompareTo(stepThreshold) > 0 || tmpFlag)
                {
                    if (tmpFlag is false)
                    {
                        var hullPoints = GrahamScan.ComputeConvexHull(stackSection);
                        var hullSize = hullPoints.Count;
                        var perimeter = 0f;
                        // Sums distances between consecutive hull points in the order GrahamScan
                        // returns them. The closing edge from last to first is added only when
                        // there are more than two points, so a two-point hull counts its segment
                        // once.
                        for (int i = 0; i < hullSize - 1; ++i)
                        {
                            var A = hullPoints[i];
                            var B = hullPoints[i + 1];
                            perimeter += Vector2.Distance(A, B);
                        }
                        if (hullSize > 2)
                        {
                            var A = hullPoints.First();
                            var B = hullPoints.Last();
                            perimeter += Vector2.Distance(A, B);
                        }
                        // A zero perimeter, as for a single point or coincident points, leaves the
                        // value at 0 instead of dividing. Otherwise the value is points per unit
                        // of perimeter: 8 points whose hull is a unit square give 8 / 4 = 2.
                        if (perimeter > 0)
                        {
                            perimeter = stackSection.Count / perimeter;
                        }
                        histogram.Items.Add(new HistogramItemModel()
                        {
                            Value = new Vector2(tmpValue, perimeter),
                            Index = itemIndex++
                        });
                        if (histogramMax < perimeter)
                        {
                            histogramMax = perimeter;
                        }
                        if (histogramMin > perimeter)
                        {
                            histogramMin = perimeter;
                        }
                    }
                    stackSection = new List<Vector2>();
                    tmpValue = tmpValuePosition;
                    if (stepThreshold.CompareTo(0) > 0)
                    {
                        tmpValue = (int)Math.Floor(tmpValuePosition / stepThreshold) * stepThreshold;
                    }
                    tmpFlag = false;
                }
                stackSection.Add(new Vector2(sectionX, sectionY));
            }
            // The final section is scored here with the same perimeter steps, because the loop
            // scores a section only when the next bin starts.
            var hullPointsLast = GrahamScan.ComputeConvexHull(stackSection);
            var hullSizeLast = hullPointsLast.Count;
            var perimeterLast = 0f;
            for (int i = 0; i < hullSizeLast - 1; ++i)
            {
                var A = hullPointsLast[i];
                var B = hullPointsLast[i + 1];
                perimeterLast += Vector2.Distance(A, B);
            }
            if (hullSizeLast > 2)
            {
                var A = hullPointsLast.First();
                var B = hullPointsLast.Last();
                perimeterLast += Vector2.Distance(A, B);
            }
            if (perimeterLast > 0)
            {
                perimeterLast = stackSection.Count / perimeterLast;
            }
            histogram.Items.Add(new HistogramItemModel()
            {
                Value = new Vector2(tmpValue, perimeterLast),
                Index = itemIndex++
            });
            if (histogramMax < perimeterLast)
            {
                histogramMax = perimeterLast;
            }
            if (histogramMin > perimeterLast)
            {
                histogramMin = perimeterLast;
            }
            histogram.Max = histogramMax;
            histogram.Min = histogramMin;
            return histogram;
        }
        /// <summary>
        /// Counts vertices per bin along histogramAxis, then divides each count by the overall
        /// extent along widthAxis plus twice that bin's extent along heightAxis. widthAxis is
        /// chosen from the histogram and height axes; for example, Z with height Y gives width X.
        /// Despite their names, stackMinX and stackMaxX track widthAxis over all vertices, while
        /// tmpStackMinZ and tmpStackMaxZ track heightAxis within the current bin.
        /// </summary>
        public static HistogramModel GetPointDensityHistogram(List<Vector3> vertices, Axis histogramAxis, Axis heightAxis, float stepThreshold = 0f)
        {
            var histogram = new HistogramModel();
            var v = vertices;
            var widthAxis = Axis.X;
            if (histogramAxis == Axis.X)//XY
            {
                v = vertices.OrderBy(v => v.X).ThenBy(v => v.Z).ThenBy(v => v.Y).ToList();
                if (heightAxis == Axis.Y)
                {
                    widthAxis = Axis.Z;
                }
                else
                {
                    widthAxis = Axis.Y;
                }
            }
            else if (histogramAxis == Axis.Y)//YZ
            {
                v = vertices.OrderBy(v => v.Y).ThenBy(v => v.Z).ThenBy(v => v.X).ToList();
                if (heightAxis == Axis.X)
                {
                    widthAxis = Axis.Z;
                }
                else
                {
                    widthAxis = Axis.X;
                }
            }
            else if (histogramAxis == Axis.Z)//XZ
            {
                v = vertices.OrderBy(v => v.Z).ThenBy(v => v.X).ThenBy(v => v.Y).ToList();
                if (heightAxis == Axis.Y)
                {
                    widthAxis = Axis.X;
                }
                else
                {
                    widthAxis = Axis.Y;
                }
            }

            var tmpCount = 0;
            var tmpValue = 0f;
            bool tmpFlag = true;
            var histogramMax = float.MinValue;
            var histogramMin = float.MaxValue;
            var itemIndex = 0;

            var sectionHeights = new List<float>();

            var stackMaxX = float.MinValue;
            var stackMinX = float.MaxValue;
            var tmpStackMinZ = float.MaxValue;
            var tmpStackMaxZ = float.MinValue;
            foreach (var vertex in v)
            {
                var value = GetVertexAxisValue(vertex, histogramAxis);
                var valueX = GetVertexAxisValue(vertex, widthAxis);
                var valueZ = GetVertexAxisValue(vertex, heightAxis);

                var diff = value - tmpValue;
                if (diff.CompareTo(stepThreshold) > 0 || tmpFlag)
                {
                    if (tmpFlag is false)
                    {
                        var centerTmpValue = tmpValue + stepThreshold / 2;
                        histogram.Items.Add(new HistogramItemModel()
                        {
                            Value = new Vector2(centerTmpValue, tmpCount),
                            Index = itemIndex++
                        });
                        // Section heights are appended together with items, so sectionHeights[i]
                        // belongs to histogram.Items[i] in the normalising loop.
                        sectionHeights.Add(tmpStackMaxZ - tmpStackMinZ);
                    }
                    tmpCount = 0;
                    tmpStackMinZ = float.MaxValue;
                    tmpStackMaxZ = float.MinValue;
                    tmpValue = value;
                    if (stepThreshold.CompareTo(0) > 0)
                    {
                        tmpValue = (int)Math.Floor(value / stepThreshold) * stepThreshold;
                    }
                    tmpFlag = false;
                }

                ++tmpCount;
                stackMinX = float.Min(stackMinX, valueX);
                stackMaxX = float.Max(stackMaxX, valueX);
                tmpStackMinZ = float.Min(tmpStackMinZ, valueZ);
                tmpStackMaxZ = float.Max(tmpStackMaxZ, valueZ);
            }
            var centerValue = tmpValue + stepThreshold / 2;
            histogram.Items.Add(new HistogramItemModel()
            {
                Value = new Vector2(centerValue, tmpCount),
                Index = itemIndex++
            });
            sectionHeights.Add(tmpStackMaxZ - tmpStackMinZ);

            var wx = (stackMaxX - stackMinX);

            // Normalises each count: 30 points with width 2 and section height 4 give 30 / (2 + 2
            // * 4) = 3. When width and section height are both 0, the float division gives
            // infinity for a positive count. Min and Max come from these normalised values, not
            // the raw counts.
            for (var i = 0; i < itemIndex; ++i)
            {
                var xx = histogram.Items[i].Value.X;
                var yy = histogram.Items[i].Value.Y / (wx + 2 * sectionHeights[i]);
                histogram.Items[i].Value = new Vector2(xx, yy);
                if (histogramMax < yy)
                {
                    histogramMax = yy;
                }
                if (histogramMin > yy)
                {
                    histogramMin = yy;
                }
            }

            histogram.Max = histogramMax;
            histogram.Min = histogramMin;
            return histogram;
        }
    }
}
