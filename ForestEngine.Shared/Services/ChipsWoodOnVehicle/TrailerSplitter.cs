/*
 * Cuts a point cloud into consecutive ranges along Z. Split first takes the bounding box, then
 * GetPackSplitData keeps only the points above a height cut, builds a histogram along Z of the
 * measure the settings choose, and smooths it with an exponential moving average. SetPackRanges
 * then splits the smoothed histogram at its lowest bin and recurses into any side that is still
 * long enough. Each call to Split builds a fresh output model, which collects the bounding box,
 * the final ranges and the histograms that were split, grouped by recursion depth. The settings
 * object is the only state the steps share.
 */
using ForestEngine.Shared.Models;
using ForestEngine.Shared.Models.RoundWoodOnVehicle;
using ForestEngine.Shared.Models.Settings.ChipsWoodOnVehicle;
using CymeRa.Math.Geometry;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;

namespace ForestEngine.Shared.Services.ChipsWoodOnVehicle;

public class TrailerSplitter
{
    /// <summary>
    /// Read by every step: SplitHeightRatio for the height cut, SplitHistogramType to choose the
    /// builder, SplitSmoother for the moving average and MinTrailerLength for recursion; Split also
    /// places it on the output.
    /// </summary>
    private readonly TrailerSplitterSettingsModel _settings;
    private string _lastErrorText = string.Empty;

    public TrailerSplitter(TrailerSplitterSettingsModel settings)
    {
        _settings = settings;
    }

    /// <summary>
    /// Splits the trailer point cloud into pack ranges.
    /// </summary>
    /// <param name="vertices">The vertices.</param>
    /// <param name="output">The output model.</param>
    /// <returns>True if split is successful, otherwise false.</returns>
    public bool Split(List<Vector3> vertices, out TrailerSplitterOutputModel output)
    {
        // A new output per call, so nothing carries over from an earlier split.
        output = new TrailerSplitterOutputModel();
        output.Settings = _settings;
        // Roi
        output.Roi = SharedGeometry.GetBoundingBox(vertices);
        // GetPackSplitData
        GetPackSplitData(vertices, output);

        // No path in this method reports failure; an empty cloud still returns true, with only Roi
        // and Settings set.
        return true;
    }

    /// <summary>
    /// Gets the pack split data.
    /// </summary>
    /// <param name="vertices">The vertices.</param>
    /// <param name="output">The output.</param>
    private void GetPackSplitData(List<Vector3> vertices, TrailerSplitterOutputModel output)
    {
        // Returning here leaves Ranges and SplitHistogramGroups as the output model's constructor
        // left them.
        if (!vertices.Any())
        {
            return;
        }

        // Relies on output.Roi, which Split sets before calling this method.
        var cutPointCloud = GetCutPointCloud(vertices, output.Roi);
        // Fresh collections that SetPackRanges appends to throughout its recursion.
        output.SplitHistogramGroups = new Dictionary<int, List<HistogramModel>>();
        output.Ranges = new List<RangeModel>();

        HistogramModel? splitHistogram = null;
        // PointNumber and MassSum both count points per bin, and every branch bins along Z.
        if (_settings.SplitHistogramType == HistogramType.PointNumber || _settings.SplitHistogramType == HistogramType.MassSum)
        {
            splitHistogram = GetPointNumberHistogram(cutPointCloud, Axis.Z);
        }
        else if (_settings.SplitHistogramType == HistogramType.ConvexPerimeter)
        {
            splitHistogram = GetConvexPerimeterHistogram(cutPointCloud, Axis.Z);
        }
        else if (_settings.SplitHistogramType == HistogramType.PointDensity)
        {
            // Y serves as the height axis, so each bin's height span is measured in Y.
            splitHistogram = GetPointDensityHistogram(cutPointCloud, Axis.Z, Axis.Y);
        }

        // Any other histogram type leaves this null, so Ranges stays empty and no group is
        // recorded.
        if (splitHistogram != null)
        {
            // Smoothing comes before splitting, so the split looks for its minimum on the smoothed
            // curve rather than on the raw counts.
            splitHistogram = GetSmoothedHistogram(splitHistogram, _settings.SplitSmoother);
            SetPackRanges(splitHistogram, output);
        }
    }

    /// <summary>
    /// Gets the cut section of the point cloud.
    /// </summary>
    /// <param name="vertices">The vertices.</param>
    /// <param name="roi">The roi.</param>
    /// <returns></returns>
    private List<Vector3> GetCutPointCloud(List<Vector3> vertices, Range3Model roi)
    {
        var result = new List<Vector3>();
        if (!vertices.Any())
        {
            return result;
        }

        // The cut sits at a fraction of the box height above its floor: Min.Y 0, Size.Y 4 and
        // SplitHeightRatio 0.25 put it at 1.
        var cutHeight = roi.Min.Y + roi.Size.Y * _settings.SplitHeightRatio;
        foreach (var vertex in vertices)
        {
            // The test is strict, so points lying exactly at the cut height are dropped along with
            // those below it.
            if (vertex.Y <= cutHeight)
            {
                continue;
            }

            result.Add(vertex);
        }

        return result;
    }

    /// <summary>
    /// Gets the point number histogram.
    /// </summary>
    /// <param name="vertices">The vertices.</param>
    /// <param name="histogramAxis">The histogram axis.</param>
    /// <param name="stepThreshold">The step threshold.</param>
    /// <returns></returns>
    private HistogramModel GetPointNumberHistogram(List<Vector3> vertices
        , Axis histogramAxis
        , float stepThreshold = 0)
    {
        var result = new HistogramModel();

        // Binning assumes ascending order along the histogram axis, because a bin only closes when
        // a later value moves past it; the ThenBy keys fix the order of ties but do not change any
        // count.
        var sortedVertices = vertices;
        if (histogramAxis == Axis.X)
        {
            sortedVertices = vertices
                .OrderBy(v => v.X)
                .ThenBy(v => v.Z)
                .ThenBy(v => v.Y)
                .ToList();
        }
        else if (histogramAxis == Axis.Y)
        {
            sortedVertices = vertices
                .OrderBy(v => v.Y)
                .ThenBy(v => v.Z)
                .ThenBy(v => v.X)
                .ToList();
        }
        else if (histogramAxis == Axis.Z)
        {
            sortedVertices = vertices
                .OrderBy(v => v.Z)
                .ThenBy(v => v.X)
                .ThenBy(v => v.Y)
                .ToList();
        }

        var currentVerticesCount = 0;
        var step = 0f;
        var stepStart = true;
        // Start at the extremes so the first bin count replaces both.
        float maxVertices = float.MinValue;
        float minVertices = float.MaxValue;
        var index = 0;
        foreach (var vertex in sortedVertices)
        {
            var (stepX, stepY, stepZ) = (vertex.X, vertex.Y, vertex.Z);

            var stepLocal = 0f;
            if (histogramAxis == Axis.X)
            {
                stepLocal = stepX;
            }
            else if (histogramAxis == Axis.Y)
            {
                stepLocal = stepY;
            }
            else if (histogramAxis == Axis.Z)
            {
                stepLocal = stepZ;
            }
            var dif = stepLocal - step;
            // All callers here pass a stepThreshold of 0, so any strictly larger coordinate opens
            // a new bin and each distinct value gets its own bin: Z values 1, 1, 2 give the bins
            // (1, 2) and (2, 1).
            var next = dif.CompareTo(stepThreshold) > 0 || stepStart;
            if (next)
            {
                // The first vertex only opens a bin; there is nothing to emit before it.
                if (!stepStart)
                {
                    // X is the bin start plus half the threshold, which is the bin centre for a
                    // positive threshold and the exact coordinate for 0; Index counts emitted bins
                    // from 0.
                    var model = new HistogramItemModel()
                    {
                        Value = new(step + stepThreshold / 2, currentVerticesCount),
                        Index = index++
                    };
                    result.Items.Add(model);
                    if (maxVertices < currentVerticesCount)
                    {
                        maxVertices = currentVerticesCount;
                    }
                    if (minVertices > currentVerticesCount)
                    {
                        minVertices = currentVerticesCount;
                    }
                }

                currentVerticesCount = 0;
                step = stepLocal;
                if (stepThreshold.CompareTo(default(float)) > 0)
                {
                    // Snaps the bin start down to a multiple of the threshold: with threshold 0.5,
                    // value 1.3 starts at 1.0, values up to 1.5 join that bin, and its item is
                    // placed at 1.25.
                    step = (int)System.Math.Floor(stepLocal / stepThreshold) * stepThreshold;
                }
                stepStart = false;
            }

            currentVerticesCount++;
        }

        // The final bin never meets a larger value inside the loop, so it is emitted here; an
        // empty input still yields one item at 0 + threshold/2 with count 0.
        var lastModel = new HistogramItemModel()
        {
            Value = new(step + stepThreshold / 2, currentVerticesCount),
            Index = index++
        };
        result.Items.Add(lastModel);
        if (maxVertices < currentVerticesCount)
        {
            maxVertices = currentVerticesCount;
        }
        if (minVertices > currentVerticesCount)
        {
            minVertices = currentVerticesCount;
        }
        // Min and Max come from the emitted counts themselves, which lets SetPackRanges find the
        // minimum by exact equality.
        result.Max = maxVertices;
        result.Min = minVertices;

        return result;
    }

    /// <summary>
    /// Gets the point convex perimeter histogram.
    /// </summary>
    /// <param name="vertices">The vertices.</param>
    /// <param name="histogramAxis">The histogram axis.</param>
    /// <param name="stepThreshold">The step threshold.</param>
    /// <returns></returns>
    private HistogramModel GetConvexPerimeterHistogram(List<Vector3> vertices
        , Axis histogramAxis
        , float stepThreshold = 0)
    {
        var result = new HistogramModel();
        var sortedVertices = vertices;
        if (histogramAxis == Axis.X)
        {
            sortedVertices = vertices
                .OrderBy(v => v.X)
                .ThenBy(v => v.Z)
                .ThenBy(v => v.Y)
                .ToList();
        }
        else if (histogramAxis == Axis.Y)
        {
            sortedVertices = vertices
                .OrderBy(v => v.Y)
                .ThenBy(v => v.Z)
                .ThenBy(v => v.X)
                .ToList();
        }
        else if (histogramAxis == Axis.Z)
        {
            sortedVertices = vertices
                .OrderBy(v => v.Z)
                .ThenBy(v => v.X)
                .ThenBy(v => v.Y)
                .ToList();
        }

        // Collects the current bin's points projected onto X and Y.
        var currentVertices = new List<Vector2>();
        var step = 0f;
        var stepStart = true;
        float maxVertices = float.MinValue;
        float minVertices = float.MaxValue;
        var index = 0;
        foreach (var vertex in sortedVertices)
        {
            var (stepX, stepY, stepZ) = (vertex.X, vertex.Y, vertex.Z);

            var stepLocal = 0f;
            if (histogramAxis == Axis.X)
            {
                stepLocal = stepX;
            }
            else if (histogramAxis == Axis.Y)
            {
                stepLocal = stepY;
            }
            else if (histogramAxis == Axis.Z)
            {
                stepLocal = stepZ;
            }
            var dif = stepLocal - step;
            var next = dif.CompareTo(stepThreshold) > 0 || stepStart;
            if (next)
            {
                if (!stepStart)
                {
                    // Takes the convex hull of the bin's projected points.
                    var convexHull = GrahamScan.ComputeConvexHull(currentVertices);
                    var numVertices = convexHull.Count;
                    var convexPerimeter = 0f;
                    // Sums the edges between consecutive hull points.
                    for (int i = 0; i < numVertices - 1; i++)
                    {
                        var vertex1 = convexHull[i];
                        var vertex2 = convexHull[i + 1];
                        convexPerimeter += Vector2.Distance(vertex1, vertex2);                        
                    }
                    // The closing edge is added only for more than two hull points, so a two-point
                    // hull counts its segment once.
                    if (numVertices > 2)
                    {
                        var first = convexHull.First();
                        var last = convexHull.Last();
                        convexPerimeter += Vector2.Distance(first, last);
                    }
                    if (convexPerimeter > 0)
                    {
                        // The stored value is points per unit of hull perimeter: four points on
                        // the corners of a unit square give 4 / 4 = 1. When the perimeter is 0,
                        // because there is one point or all points coincide, the value stays 0.
                        convexPerimeter = currentVertices.Count / convexPerimeter;
                    }

                    // Unlike the other builders, X here is the bin start itself, with no
                    // half-threshold offset.
                    var model = new HistogramItemModel()
                    {
                        Value = new(step, convexPerimeter),
                        Index = index++
                    };
                    result.Items.Add(model);
                    if (maxVertices < convexPerimeter)
                    {
                        maxVertices = convexPerimeter;
                    }
                    if (minVertices > convexPerimeter)
                    {
                        minVertices = convexPerimeter;
                    }
                }

                // A new list for each bin, so no points leak from the bin just closed.
                currentVertices = new ();
                step = stepLocal;
                if (stepThreshold.CompareTo(default(float)) > 0)
                {
                    step = (int)System.Math.Floor(stepLocal / stepThreshold) * stepThreshold;
                }
                stepStart = false;
            }

            // Projects onto X and Y whatever the histogram axis; for the Z axis used here, that is
            // the bin's cross-section.
            currentVertices.Add(new (vertex.X, vertex.Y));
        }

        // The last bin goes through the same hull and perimeter steps after the loop.
        var convexHullLast = GrahamScan.ComputeConvexHull(currentVertices);
        var numVerticesLast = convexHullLast.Count;
        var convexPerimeterLast = 0f;
        for (int i = 0; i < numVerticesLast - 1; i++)
        {
            var vertex1 = convexHullLast[i];
            var vertex2 = convexHullLast[i + 1];
            convexPerimeterLast += Vector2.Distance(vertex1, vertex2);
        }
        if (numVerticesLast > 2)
        {
            var first = convexHullLast.First();
            var last = convexHullLast.Last();
            convexPerimeterLast += Vector2.Distance(first, last);
        }
        if (convexPerimeterLast > 0)
        {
            convexPerimeterLast = currentVertices.Count / convexPerimeterLast;
        }
        var lastModel = new HistogramItemModel()
        {
            Value = new(step, convexPerimeterLast),
            Index = index++
        };
        result.Items.Add(lastModel);
        if (maxVertices < convexPerimeterLast)
        {
            maxVertices = convexPerimeterLast;
        }
        if (minVertices > convexPerimeterLast)
        {
            minVertices = convexPerimeterLast;
        }
        result.Max = maxVertices;
        result.Min = minVertices;

        return result;
    }
    /// <summary>
    /// Gets the point density histogram.
    /// </summary>
    /// <param name="vertices">The vertices.</param>
    /// <param name="histogramAxis">The histogram axis.</param>
    /// <param name="heightAxis">The height axis.</param>
    /// <param name="stepThreshold">The step threshold.</param>
    /// <returns></returns>
    private HistogramModel GetPointDensityHistogram(List<Vector3> vertices
        , Axis histogramAxis
        , Axis heightAxis
        , float stepThreshold = 0)
    {
        var result = new HistogramModel();
        var sortedVertices = vertices;
        var secondAxis = Axis.X;
        if (histogramAxis == Axis.X)
        {
            sortedVertices = vertices
                .OrderBy(v => v.X)
                .ThenBy(v => v.Z)
                .ThenBy(v => v.Y)
                .ToList();
            if (heightAxis == Axis.Y)
            {
                secondAxis = Axis.Z;
            }
            else
            {
                secondAxis &= Axis.Y;
            }
        }
        else if (histogramAxis == Axis.Y)
        {
            sortedVertices = vertices
                .OrderBy(v => v.Y)
                .ThenBy(v => v.Z)
                .ThenBy(v => v.X)
                .ToList();
            if (heightAxis == Axis.X)
            {
                secondAxis = Axis.Z;
            }
            else
            {
                secondAxis &= Axis.X;
            }
        }
        else if (histogramAxis == Axis.Z)
        {
            sortedVertices = vertices
                .OrderBy(v => v.Z)
                .ThenBy(v => v.X)
                .ThenBy(v => v.Y)
                .ToList();
            // For the Z axis with Y as height, which is how GetPackSplitData calls this, the width
            // axis is X.
            if (heightAxis == Axis.Y)
            {
                secondAxis = Axis.X;
            }
            else
            {
                secondAxis &= Axis.Y;
            }
        }

        var currentVerticesCount = 0;
        var step = 0f;
        var stepStart = true;
        float maxVertices = float.MinValue;
        float minVertices = float.MaxValue;
        var index = 0;
        // Gets one height span per emitted item, in the same order, so heightList[i] belongs to
        // Items[i].
        var heightList = new List<float>();
        // Width bounds are never reset, so they cover the whole cloud; the height bounds are reset
        // for each bin.
        float secondMin = float.MaxValue;
        float secondMax = float.MinValue;
        float heightMax = float.MinValue;
        float heightMin = float.MaxValue;
        foreach (var vertex in sortedVertices)
        {
            var stepLocal = SharedGeometry.GetVertexAxisValue(vertex, histogramAxis);
            var secondValue = SharedGeometry.GetVertexAxisValue(vertex, secondAxis);
            var heightValue = SharedGeometry.GetVertexAxisValue(vertex, heightAxis);

            var dif = stepLocal - step;
            var next = dif.CompareTo(stepThreshold) > 0 || stepStart;
            if (next)
            {
                if (!stepStart)
                {
                    // Stores the raw count for now; the division happens after the loop, once the
                    // full width is known.
                    var model = new HistogramItemModel()
                    {
                        Value = new(step + stepThreshold / 2, currentVerticesCount),
                        Index = index++
                    };
                    result.Items.Add(model);
                    // Records the height span of the bin just closed, before the bounds reset for
                    // the next one.
                    heightList.Add(heightMax - heightMin);
                }

                currentVerticesCount = 0;
                heightMin = float.MaxValue;
                heightMax = float.MinValue;
                step = stepLocal;
                if (stepThreshold.CompareTo(default(float)) > 0)
                {
                    step = (int)System.Math.Floor(stepLocal / stepThreshold) * stepThreshold;
                }
                stepStart = false;
            }

            currentVerticesCount++;
            secondMin = System.Math.Min(secondMin, secondValue);
            secondMax = System.Math.Max(secondMax, secondValue);
            heightMin = System.Math.Min(heightMin, heightValue);
            heightMax = System.Math.Max(heightMax, heightValue);
        }

        var lastModel = new HistogramItemModel()
        {
            Value = new(step + stepThreshold / 2, currentVerticesCount),
            Index = index++
        };
        result.Items.Add(lastModel);
        heightList.Add(heightMax - heightMin);

        // The width is final only after every point has been seen, which is why the division needs
        // this second pass.
        var secondRange = secondMax - secondMin;
        var listCount = result.Items.Count;
        for (int i = 0; i < listCount; i++)
        {
            var value = result.Items[i].Value.X;
            // Divides the count by the width plus twice the bin height: count 30, width 2 and
            // height 1.5 give 30 / 5 = 6.
            var valY = result.Items[i].Value.Y / (secondRange + 2 * heightList[i]);
            result.Items[i].Value = new(value, valY);
            if (maxVertices < valY)
            {
                maxVertices = valY;
            }
            if (minVertices > valY)
            {
                minVertices = valY;
            }
        }
        result.Max = maxVertices;
        result.Min = minVertices;

        return result;
    }

    /// <summary>
    /// Gets the smoothed histogram.
    /// </summary>
    /// <param name="histogram">The histogram.</param>
    /// <param name="smoother">The smoother.</param>
    /// <returns></returns>
    private HistogramModel GetSmoothedHistogram(HistogramModel histogram, int smoother)
    {
        // Smoother 1 would give an alpha of 2 / 2 = 1, which leaves the values unchanged, so the
        // same instance is returned instead.
        if (smoother == 1)
        {
            return histogram;
        }
        var result = new HistogramModel();
        double[]? values = histogram.Items.Select(v => (double)v.Value.Y).ToArray();
        // Applies an exponential moving average in place with alpha 2 / (1 + smoother), so
        // smoother 9 gives 0.2. Each output is alpha times the input plus (1 - alpha) times the
        // previous output, and the first value is kept: inputs 10 and 0 with smoother 3 (alpha
        // 0.5) become 10 and 5.
        alglib.filterema(ref values, 2.0 / (1 + smoother));
        if (values != null && values.Any())
        {
            var index = 0;
            // X positions are kept and Index is reset to the item's position; Min and Max are
            // recomputed from the smoothed values.
            foreach (var item in histogram.Items)
            {
                if (index < values.Length)
                {
                    var val = (float)values[index];
                    result.Items.Add(new HistogramItemModel()
                    {
                        Value = new Vector2() { X = item.Value.X, Y = val },
                        Index = index
                    });
                    if (result.Max < val)
                    {
                        result.Max = val;
                    }
                    if (result.Min > val)
                    {
                        result.Min = val;
                    }
                }
                index++;
            }
        }

        return result;
    }

    /// <summary>
    /// Splits the histogram into pack ranges at its minimum.
    /// </summary>
    /// <param name="histogram">The histogram.</param>
    /// <param name="output">The output.</param>
    /// <param name="iteration">The iteration.</param>
    /// <returns></returns>
    private void SetPackRanges(HistogramModel histogram
        , TrailerSplitterOutputModel output
        , int iteration = 0)
    {
        if (histogram.Items == null)
        {
            return;
        }

        // The split level is the lowest Y; exact equality works because Min was taken from these
        // same Y values.
        var splitLevelStep = histogram.Min;
        var items = histogram.Items;
        // Builders emit bins in ascending X, so the first and last items bound the histogram's
        // extent.
        var histogramMin = items.First().Value.X;
        var histogramMax = items.Last().Value.X;
        // A side counts only when its Size is greater than 1.
        var minRangeSize = 1;
        var count = items.Count;
        // Only the first bin equal to the minimum is used, because both exits below break out of
        // the loop.
        for (int j = 0; j < count; j++)
        {
            if (items[j].Value.Y == splitLevelStep)
            {
                // Each side starts degenerate at its end of the histogram and stays that way when
                // the minimum is the first or last bin.
                var rangeSmall = new RangeModel()
                {
                    Min = histogramMin,
                    Max = histogramMin,
                };
                var rangeBig = new RangeModel()
                {
                    Min = histogramMax,
                    Max = histogramMax,
                };
                // The left side ends at the bin before the minimum and the right side starts at
                // the bin after it, so the minimum bin belongs to neither.
                if (j > 0)
                {
                    rangeSmall.Max = items[j - 1].Value.X;
                }
                if (j < count - 1)
                {
                    rangeBig.Min = items[j + 1].Value.X;
                }
                // This histogram is recorded under its depth only when the minimum splits it into
                // two usable sides.
                if (rangeSmall.Size > minRangeSize && rangeBig.Size > minRangeSize)
                {
                    if (output.SplitHistogramGroups.ContainsKey(iteration))
                    {
                        output.SplitHistogramGroups[iteration].Add(histogram);
                    }
                    else
                    {
                        output.SplitHistogramGroups.Add(iteration, new List<HistogramModel>() { histogram });
                    }                    
                }
                if (rangeSmall.Size > minRangeSize)
                {
                    // A side is split again only if it holds at least twice MinTrailerLength: with
                    // MinTrailerLength 5, a size of 9.9 gives floor 1.98 = 1 and becomes a final
                    // range, while 10 gives 2 and is split again.
                    if (System.Math.Floor(rangeSmall.Size / _settings.MinTrailerLength) > 1)
                    {
                        var histogramPart = GetHistogramSegment(histogram, rangeSmall);
                        // Depth grows only when both sides are usable, so trimming one side alone
                        // keeps the same group key.
                        var newIteration = iteration;
                        if (rangeBig.Size > minRangeSize)
                        {
                            newIteration = iteration + 1;
                        }
                        SetPackRanges(histogramPart, output, newIteration);
                    }
                    else
                    {
                        output.Ranges.Add(rangeSmall);
                    }
                }
                if (rangeBig.Size > minRangeSize)
                {
                    if (System.Math.Floor(rangeBig.Size / _settings.MinTrailerLength) > 1)
                    {
                        var histogramPart = GetHistogramSegment(histogram, rangeBig);
                        var newIteration = iteration;
                        if (rangeSmall.Size > minRangeSize)
                        {
                            newIteration = iteration + 1;
                        }
                        SetPackRanges(histogramPart, output, newIteration);
                    }
                    else
                    {
                        output.Ranges.Add(rangeBig);
                    }
                }
                // Checks the whole dictionary, not only this depth, so any group recorded here or
                // in a deeper call skips the fallback below.
                if (output.SplitHistogramGroups.Any())
                {
                    break;
                }

                // Reached only when no two-sided split happened anywhere so far, so this histogram
                // is recorded as the group for its depth.
                output.SplitHistogramGroups.Add(iteration, new List<HistogramModel>() { histogram });

                break;
            }
        }
    }

    /// <summary>
    /// Gets the histogram segment.
    /// </summary>
    /// <param name="histogram">The histogram.</param>
    /// <param name="range">The range.</param>
    /// <returns></returns>
    private HistogramModel GetHistogramSegment(HistogramModel histogram, RangeModel range)
    {
        // Keeps the same item instances, with their original X and Index, and recomputes Min and
        // Max over the kept items only, so the next SetPackRanges call finds the minimum inside
        // this side.
        var result = new HistogramModel();
        foreach (var item in histogram.Items)
        {
            var value = item.Value;
            if (range.InRange(value.X))
            {
                result.Items.Add(item);
                if (result.Max < value.Y)
                {
                    result.Max = value.Y;
                }
                if (result.Min > value.Y)
                {
                    result.Min = value.Y;
                }
            }
        }

        return result;
    }
}
