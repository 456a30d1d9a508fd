/*
 * Finds, on each side of a point cloud split at the middle X of its bounding box, the Z ranges
 * where the outermost points in a horizontal band form a straight edge, and returns one box for
 * each such range. Recognize takes the bounding box and passes it to GetRailsHistogram, which
 * filters the band points and has GetSideRailHistogram score each 0.1-wide Z bin by its mean X
 * times the R² of a line fitted to that side's outer edge. GetRailBounds then turns the scores
 * into Z ranges through GetRailRanges, takes each range's points from GetVerticeSegment, fits the
 * edge line per Z layer and lets UpdateRailBound grow the box along that line. The layer logic in
 * both GetSideRailHistogram and GetRailBounds needs its points sorted by Z, so that each layer
 * arrives as one contiguous run.
 */
using ForestEngine.Shared.Models;
using ForestEngine.Shared.Models.RoundWoodOnVehicle;
using ForestEngine.Shared.Models.Settings.RoundWoodOnVehicle;
using MathNet.Numerics;
using CymeRa.Math;
using CymeRa.Math.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;

namespace ForestEngine.Shared.Services.RoundWoodOnVehicle
{
    /// <summary>
    /// Each Recognize call builds a new output object and reads nothing from the instance but the
    /// settings.
    /// </summary>
    public class RailRecognizer
    {
        #region Fields
        /// <summary>
        /// Supplies the band half-width, the band height ratio and the histogram threshold, and is
        /// assigned to each output's Settings.
        /// </summary>
        private readonly RailRecognizerSettingsModel _settings = null;
        private string _lastErrorText = string.Empty;
        #endregion

        #region Constructors
        /// <summary>
        /// settings must be non-null before Recognize runs, because every detection step reads it.
        /// </summary>
        public RailRecognizer(RailRecognizerSettingsModel settings)
        {
            _settings = settings;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Always returns true. The results are the two side histograms and the two lists of boxes
        /// placed in output. The bounding box of all vertices serves as the region for the middle-X
        /// split and for the band height.
        /// </summary>
        public bool Recognize(List<Vector3> vertices, out RailRecognizerOutputModel output)
        {
            output = new RailRecognizerOutputModel();
            output.Settings = _settings;
            Range3Model boundingBox = vertices.GetBoundingBox();

            GetRailsHistogram(vertices, output, boundingBox);
            return true;
        }


        private void GetRailsHistogram(List<Vector3> vertices, RailRecognizerOutputModel output, Range3Model roi)
        {
            output.MinSideBounds = new List<Range3Model>();
            output.MaxSideBounds = new List<Range3Model>();
            // A band width of 40 gives a half-width of 20. With ROI Y running from 0 to 200 and a
            // height ratio of 0.25, the band centre is 50, so only points with Y from 30 to 70
            // pass the filter below.
            double width = _settings.RailsDetectionAreaWidth / 2d;
            float middleX = roi.Min.X + (roi.Size.X / 2);
            double middleY = roi.Min.Y + (roi.Size.Y * _settings.RailsDetectionHeightRatio);

            List<Vector3> inputPointsMin = new List<Vector3>();
            List<Vector3> inputPointsMax = new List<Vector3>();
            // Sorting by Z first keeps points of equal Z in one run, which GetSideRailHistogram
            // needs to detect layer changes. X and Y only fix the order inside a layer.
            foreach (Vector3 v in vertices.OrderBy(p => p.Z).ThenBy(p => p.X).ThenBy(p => p.Y))
            {
                float x = v.X;
                float y = v.Y;

                if (Math.Abs(middleY - y) > width)
                {
                    continue;
                }

                // A point whose X equals middleX goes into neither list.
                if (x < middleX)
                {
                    inputPointsMin.Add(v);
                }

                if (x > middleX)
                {
                    inputPointsMax.Add(v);
                }
            }
            // The side histograms are built only from band points. GetRailBounds gets the full
            // vertex list and applies the side and band filters itself.
            HistogramModel minSideHistogram = GetSideRailHistogram(inputPointsMin, true);
            output.MinSideHistogram = minSideHistogram;

            HistogramModel maxSideHistogram = GetSideRailHistogram(inputPointsMax, false);
            output.MaxSideHistogram = maxSideHistogram;

            //MinSideBounds найдены по гистограммам
            List<Range3Model> minRailBounds = GetRailBounds(vertices, minSideHistogram, roi, true);
            if (minRailBounds.Any())
            {
                output.MinSideBounds.AddRange(minRailBounds);
            }

            List<Range3Model> maxRailBounds = GetRailBounds(vertices, maxSideHistogram, roi, false);
            if (maxRailBounds != null && maxRailBounds.Any())
            {
                output.MaxSideBounds.AddRange(maxRailBounds);
            }
        }

        /// <summary> Строит гистограмму левого или правого боков насыпи древесины. </summary>
        private HistogramModel GetSideRailHistogram(List<Vector3> inputPoints, bool leftSide)
        {
            //Гистограмма высоты столбца, построенного из самой верхней точки, от самого низкого X = левый бок, от самого высокого Х-правый бок
            HistogramModel histogram = new HistogramModel();
            // Holds the R² of the outer-edge fit for each layer, keyed like the histogram bins: Z
            // rounded to one decimal and multiplied by ten, so Z 12.34 becomes key 123. Layers
            // that round to the same key overwrite each other, and the last one is kept.
            Dictionary<int, float> rSquareds = new Dictionary<int, float>();
            // Holds the outermost point of the current layer for each Y rounded to an integer. It
            // is reset whenever a new layer starts.
            Dictionary<int, Vector2> sidePoints = new Dictionary<int, Vector2>();
            float maxZ = 0;
            bool first = true;
            // точка за последним слоем: на ней подгоняется и сам последний слой
            foreach (Vector3 v in inputPoints.Append(new Vector3(0, 0, float.MaxValue)))
            {
                float x = v.X;
                float y = v.Y;
                float z = v.Z;
                int iy = (int)Math.Round(y);
                //Предполагаем, что внутри Histogram, а после построения все точки и секунды определены
                if (z.CompareTo(maxZ) > 0 | first)
                {
                    // A layer is flushed when Z rises above the current layer's Z. Because the
                    // input is sorted by Z, points with an equal Z stay in the same layer, and the
                    // first point only opens a layer without flushing.
                    if (!first)
                    {
                        List<Vector2> boundPoints = sidePoints.Values.ToList();
                        List<double> ys = new List<double>();
                        List<double> xs = new List<double>();
                        foreach (Vector2 v2 in boundPoints)
                        {
                            ys.Add(v2.Y);
                            xs.Add(v2.X);
                        }
                        float rSquared = 0;
                        // With one edge point or none there is no line to fit, so R² stays 0 and
                        // that layer's bar becomes 0.
                        if (ys.Count > 1)
                        {
                            //https://numerics.mathdotnet.com/Regression
                            (double intercept, double slope) = Fit.Line(ys.ToArray(), xs.ToArray());
                            // Fit.Line takes Y as input and X as output, so the edge is modelled
                            // as X = intercept + slope·Y. An R² near 1 means the outer points line
                            // up along a straight edge.
                            rSquared = (float)GoodnessOfFit.RSquared(ys.Select(x => slope * x + intercept), xs);
                            // A NaN R² is scored as 0, so such a layer adds nothing to the
                            // histogram.
                            if (float.IsNaN(rSquared))
                            {
                                rSquared = 0;
                            }
                        }
                        // Uses the Z of the layer being closed, not the Z of the point that opened
                        // the next layer.
                        int key = (int)(Math.Round(maxZ, 1) * 10);
                        rSquareds[key] = rSquared;
                        sidePoints = new Dictionary<int, Vector2>();
                    }
                    first = false;
                    maxZ = z;
                }

                if (sidePoints.ContainsKey(iy))
                {
                    //Сего слоя точек мы уже видели. Давайте посмотрим, нет ли в нём точки, которая глубже, то есть левее или правее
                    float oldX = sidePoints[iy].X;
                    if ((x < oldX && leftSide) || (x > oldX && !leftSide))
                    {
                        sidePoints[iy] = new Vector2(x, y);
                    }
                }
                else
                {
                    sidePoints.Add(iy, new Vector2(x, y));
                }
            }
            //Данные о левом или правом боке насыпи готовы, теперь строим гистограмму
            Dictionary<int, List<Vector2>> pointsByZ = new Dictionary<int, List<Vector2>>();
            // Each bin averages the Z and X of every band point on this side, not just the edge
            // points.
            foreach (Vector3 v in inputPoints)
            {
                float x = v.X;
                float z = v.Z;
                int intZ = (int)(Math.Round(z, 1) * 10);
                if (pointsByZ.ContainsKey(intZ))
                {
                    // Vector2 holds Z in its X component and the point's X in its Y component.
                    // Every later read of Value.X and Value.Y follows this layout.
                    pointsByZ[intZ].Add(new Vector2(z, x));
                }
                else
                {
                    pointsByZ.Add(intZ, new List<Vector2>() { new Vector2(z, x) });
                }
            }
            List<int> Zs = pointsByZ.Keys.ToList();
            int index = 0;
            foreach (int key in Zs)
            {
                List<Vector2> points = pointsByZ[key];
                float aveZ = points.Average(v => v.X);
                float aveX = points.Average(v => v.Y);

                float rSquared = 0;
                if (rSquareds.ContainsKey(key))
                {
                    rSquared = rSquareds[key];
                }
                // Weights the bar by the bin's R². A mean X of 50 with R² 0.9 gives a bar of 45,
                // and a bin with no stored R² gets a bar of 0.
                aveX *= rSquared;

                histogram.Items.Add(new HistogramItemModel() { Value = new Vector2(aveZ, aveX), Index = index++ });
                if (histogram.Max < aveX)
                {
                    histogram.Max = aveX;
                }
                if (histogram.Min > aveX)
                {
                    histogram.Min = aveX;
                }
            }

            int itemsCount = histogram.Items.Count;
            if (leftSide)
            {
                //Инвертируем значения, потому что мы будем искать самый высокий столбец
                for (int i = 0; i < itemsCount; i++)
                {
                    // Maps each bar v to Max + Min − v, so with Min 10 and Max 60 a bar of 20
                    // becomes 50. The range stays 10 to 60, so Max and Min need no update.
                    histogram.Items[i].Value = new Vector2(histogram.Items[i].Value.X, histogram.Max - (histogram.Items[i].Value.Y - histogram.Min));
                }
            }
            // Bars below the median are raised to it, so bars 5, 30 and 40 become 30, 30 and 40,
            // and Min ends up equal to the median. Max and Min are recomputed from scratch, and
            // GetRailRanges places its threshold between them. Without a median the bars are left
            // as they are.
            double? median = Filters.GetMedian(histogram.Items.Select(v => v.Value.Y));
            if (median.HasValue)
            {
                //Делаем гистограмму сплошной
                histogram.Max = float.MinValue;
                histogram.Min = float.MaxValue;
                for (int i = 0; i < itemsCount; i++)
                {
                    if (histogram.Items[i].Value.Y < median)
                    {
                        histogram.Items[i].Value = new Vector2(histogram.Items[i].Value.X, (float)median);
                    }
                    if (histogram.Max < histogram.Items[i].Value.Y)
                    {
                        histogram.Max = histogram.Items[i].Value.Y;
                    }
                    if (histogram.Min > histogram.Items[i].Value.Y)
                    {
                        histogram.Min = histogram.Items[i].Value.Y;
                    }
                }
            }
            return histogram;
        }

        /// <summary>
        /// Builds one box per Z range found in the histogram for the given side. A zero-size ROI
        /// gives an empty list.
        /// </summary>
        private List<Range3Model> GetRailBounds(List<Vector3> vertices, HistogramModel histogram, Range3Model roi, bool leftSide)
        {
            List<Range3Model> result = new List<Range3Model>();
            if (roi.IsZero)
            {
                return result;
            }
            double width = _settings.RailsDetectionAreaWidth / 2d;
            float middleX = roi.Min.X + (roi.Size.X / 2);
            double middleY = roi.Min.Y + (roi.Size.Y * _settings.RailsDetectionHeightRatio);
            List<RangeModel> railRanges = GetRailRanges(histogram);
            foreach (RangeModel range in railRanges)
            {
                Range3Model railBound = new Range3Model();
                // Fixes the box's top Y to the ROI's Max.Y before any layer is processed.
                // UpdateRailBound writes Max.Y back unchanged, so this value survives.
                railBound.Max = new Vector3(railBound.Max.X, roi.Max.Y, railBound.Max.Z);
                // Takes every vertex whose Z lies in the range, at any Y, and sorts by Z so that
                // layers are contiguous.
                List<Vector3> sortedSegment = GetVerticeSegment(vertices, range).OrderBy(v => v.Z).ThenBy(v => v.X).ThenBy(v => v.Y).ToList();
                Dictionary<int, Vector2> sidePoints = new Dictionary<int, Vector2>();
                // Collects every point of the current layer on this side, at any Y.
                // UpdateRailBound grows the box from these points along the fitted line.
                List<Vector3> railSegment = new List<Vector3>();

                float maxZ = 0;
                bool first = true;
                foreach (Vector3 v in sortedSegment)
                {
                    float x = v.X;
                    // Points on the other side of middleX are skipped, and so is a point exactly
                    // at middleX.
                    if ((x >= middleX && leftSide) || (x <= middleX && !leftSide))
                    {
                        continue;
                    }
                    float y = v.Y;
                    int iy = (int)Math.Round(y);
                    float z = v.Z;
                    //Предполагаем, что внутри Histogram
                    if (z.CompareTo(maxZ) > 0 | first)
                    {
                        if (!first)
                        {
                            List<Vector2> boundPoints = sidePoints.Values.ToList();
                            // A layer with fewer than two edge points is dropped without touching
                            // the box.
                            if (boundPoints.Count > 1)
                            {
                                List<double> ys = new List<double>();
                                List<double> xs = new List<double>();
                                foreach (Vector2 v2 in boundPoints)
                                {
                                    ys.Add(v2.Y);
                                    xs.Add(v2.X);
                                }
                                (double intercept, double slope) = Fit.Line(ys.ToArray(), xs.ToArray());
                                UpdateRailBound(railSegment, railBound, roi, intercept, slope, leftSide);
                            }

                            sidePoints = new Dictionary<int, Vector2>();
                            railSegment = new List<Vector3>();
                        }
                        first = false;
                        maxZ = z;
                    }

                    // Only the edge-point search is limited to the band. The point still goes into
                    // railSegment below, whatever its Y.
                    if (Math.Abs(y - middleY) <= width)
                    {
                        //Боковые точки считаем только в зоне поиска рельсов
                        if (sidePoints.ContainsKey(iy))
                        {
                            //Сего слоя точек мы уже видели. Давайте посмотрим, нет ли в нём точки, которая глубже, то есть левее или правее
                            float oldX = sidePoints[iy].X;
                            if ((x < oldX && leftSide) || (x > oldX && !leftSide))
                            {
                                sidePoints[iy] = new Vector2(x, y);
                            }
                        }
                        else
                        {
                            sidePoints.Add(iy, new Vector2(x, y));
                        }
                    }
                    railSegment.Add(v);
                }
                //Последний добавим 
                if (sidePoints.Any())
                {
                    // There is no sentinel point here, so the final layer is flushed after the
                    // loop, under the same two-point rule.
                    if (sidePoints.Count > 1)
                    {
                        List<Vector2> boundPoints = sidePoints.Values.ToList();
                        List<double> ys = new List<double>();
                        List<double> xs = new List<double>();
                        foreach (Vector2 v2 in boundPoints)
                        {
                            ys.Add(v2.Y);
                            xs.Add(v2.X);
                        }
                        (double intercept, double slope) = Fit.Line(ys.ToArray(), xs.ToArray());
                        UpdateRailBound(railSegment, railBound, roi, intercept, slope, leftSide);
                    }
                }

                // Only the outer X edge found by UpdateRailBound is kept, and the box is stretched
                // to the ROI border. A left box with Min.X 35 in a ROI starting at 0 becomes X 0
                // to 55. A right box with Max.X 180 in a ROI ending at 200 becomes X 160 to 200.
                if (leftSide)
                {
                    railBound.Max = new Vector3(railBound.Min.X + 20, railBound.Max.Y, railBound.Max.Z);
                    railBound.Min = new Vector3(roi.Min.X, railBound.Min.Y, railBound.Min.Z);
                }
                else
                {
                    railBound.Min = new Vector3(railBound.Max.X - 20, railBound.Min.Y, railBound.Min.Z);
                    railBound.Max = new Vector3(roi.Max.X, railBound.Max.Y, railBound.Max.Z);
                }
                result.Add(railBound);
            }
            return result;
        }

        /// <summary>
        /// Keeps the input order and selects points only by RangeModel.InRange on their Z.
        /// </summary>
        private List<Vector3> GetVerticeSegment(List<Vector3> vertices, RangeModel range)
        {
            List<Vector3> result = new List<Vector3>();
            foreach (Vector3 v in vertices)
            {
                if (range.InRange(v.Z))
                {
                    result.Add(v);
                }
            }
            return result;
        }

        /// <summary>
        /// Splits the bars into runs of consecutive bars at or above theta and returns each run's
        /// first and last bar Z as a range. A null histogram or a null item list gives an empty
        /// result.
        /// </summary>
        private List<RangeModel> GetRailRanges(HistogramModel histogram)
        {
            List<RangeModel> result = new List<RangeModel>();
            if (histogram == null || histogram.Items == null)
            {
                return result;
            }

            var items = histogram.Items;

            int rangeStart = -1;
            double startZ = 0;
            int rangeEnd = -1;
            double endZ = 0;
            // intersectionLength and minBarsCount are both 0. So the first bar below theta closes
            // a run, and any run whose end Z is not below its start Z qualifies, a single bar
            // included.
            int intersectionLength = 0;
            int minBarsCount = 0;
            // theta sits between Min and Max at the threshold fraction. With Min 30, Max 40 and a
            // threshold of 0.5, theta is 35.
            double theta = histogram.Min + ((histogram.Max - histogram.Min) * _settings.RailThreshold);
            int itemsCount = items.Count;

            for (int i = 0; i < itemsCount; i++)
            {
                HistogramItemModel item = items[i];
                float z = item.Value.X;
                if (item.Value.Y >= theta)
                {
                    if (rangeStart < 0)
                    {
                        rangeStart = i;
                        startZ = z;
                    }
                    rangeEnd = i;
                    endZ = z;
                }
                else if (rangeEnd >= 0)
                {
                    // rangeEnd is always an earlier index here, so the difference is at least 1
                    // and the condition holds on the first low bar.
                    if ((i - rangeEnd) > intersectionLength)
                    {
                        //Если есть ЗАМЕТНЫЙ перерыв - нужна дополнительная проверка 
                        if ((endZ - startZ) >= minBarsCount)
                        {
                            //Достаточно широкий диапазон
                            RangeModel railSegment = new RangeModel()
                            {
                                Min = (float)startZ,
                                Max = (float)endZ
                            };
                            result.Add(railSegment);
                        }
                        // Resetting both indices lets the next bar at or above theta start a new
                        // run. The stale startZ and endZ are overwritten then.
                        rangeStart = -1;
                        rangeEnd = -1;
                    }
                }

                // Emits a run that is still open at the last bar. A run closed by the last bar
                // already has rangeStart at -1, so it is not added twice.
                if (i == itemsCount - 1 && rangeStart >= 0 && (endZ - startZ) >= minBarsCount)
                {
                    //Достаточно широкий диапазон
                    RangeModel railSegment = new RangeModel()
                    {
                        Min = (float)startZ,
                        Max = (float)endZ
                    };
                    result.Add(railSegment);
                }
            }
            return result;
        }

        /// <summary>
        /// Grows railBound from its current values with the layer points that continue the fitted
        /// edge line, so calls over successive layers accumulate into one box. A zero-size ROI
        /// leaves the box unchanged.
        /// </summary>
        private void UpdateRailBound(List<Vector3> railSegment, Range3Model railBound, Range3Model roi, double intercept, double slope, bool leftSide)
        {
            if (roi.IsZero)
            {
                return;
            }
            // A point 20 or more away from the line ends the growth in that direction.
            int lineLimit = 20;
            double middleY = roi.Min.Y + (roi.Size.Y * _settings.RailsDetectionHeightRatio);
            // With a band centre of 50 and a band width of 40, top is 30 and bottom is 70. top is
            // the smaller Y.
            double top = middleY - _settings.RailsDetectionAreaWidth / 2d;
            double bottom = middleY + _settings.RailsDetectionAreaWidth / 2d;
            //https://ru.wikipedia.org/wiki/%D0%A0%D0%B0%D1%81%D1%81%D1%82%D0%BE%D1%8F%D0%BD%D0%B8%D0%B5_%D0%BE%D1%82_%D1%82%D0%BE%D1%87%D0%BA%D0%B8_%D0%B4%D0%BE_%D0%BF%D1%80%D1%8F%D0%BC%D0%BE%D0%B9_%D0%BD%D0%B0_%D0%BF%D0%BB%D0%BE%D1%81%D0%BA%D0%BE%D1%81%D1%82%D0%B8 
            double a = slope;
            // Rewrites X = slope·Y + intercept as slope·Y − X + intercept = 0, so the distance of
            // a point (Y, X) is |slope·Y − X + intercept| / sqrt(slope² + 1). With slope 0 and
            // intercept 100, a point at X 130 lies 30 away.
            int b = -1;
            double c = intercept;
            double den = Math.Sqrt(a * a + b * b);

            float minX = railBound.Min.X;
            float minY = railBound.Min.Y;
            float minZ = railBound.Min.Z;

            float maxX = railBound.Max.X;
            float maxY = railBound.Max.Y;
            float maxZ = railBound.Max.Z;

            // Sorting by Y lets the first pass walk from top toward larger Y and the second walk
            // from just below top toward smaller Y.
            Vector3[] sortedRailSegment = railSegment.OrderBy(v => v.Y).ThenBy(v => v.X).ThenBy(v => v.Z).ToArray();
            int sortedRailSegmentLength = sortedRailSegment.Length;
            for (int i = 0; i < sortedRailSegmentLength; i++)
            {
                Vector3 v = sortedRailSegment[i];
                // Points inside the band are taken without a distance check. Only points beyond
                // bottom must stay near the line.
                if (v.Y < top)
                {
                    continue;
                }
                bool good = true;
                if (v.Y > bottom)
                {
                    double distance = Math.Abs(a * v.Y + b * v.X + c) / den;
                    good = distance < lineLimit;
                }
                if (!good)
                {
                    // One point off the line ends the pass, so points past a gap are ignored even
                    // if they line up again.
                    break;
                }
                if (minY > v.Y)
                {
                    minY = v.Y;
                }
                if (minZ > v.Z)
                {
                    minZ = v.Z;
                }
                if (maxZ < v.Z)
                {
                    maxZ = v.Z;
                }

                // Only the outer X edge moves: the smallest X on the left side and the largest on
                // the right. GetRailBounds replaces the inner X afterwards.
                if (leftSide && v.X < minX)
                {
                    minX = v.X;
                }
                if (!leftSide && v.X > maxX)
                {
                    maxX = v.X;
                }
            }
            // The second pass covers only points with Y below top, nearest to the band first, and
            // stops at the first point that is 20 or more from the line.
            for (int i = sortedRailSegmentLength - 1; i >= 0; i--)
            {
                Vector3 v = sortedRailSegment[i];
                if (v.Y >= top)
                {
                    continue;
                }
                double distance = Math.Abs(a * v.Y + b * v.X + c) / den;
                if (!(distance < lineLimit))
                {
                    break;
                }
                if (minY > v.Y)
                {
                    minY = v.Y;
                }
                if (minZ > v.Z)
                {
                    minZ = v.Z;
                }
                if (maxZ < v.Z)
                {
                    maxZ = v.Z;
                }

                if (leftSide && v.X < minX)
                {
                    minX = v.X;
                }
                if (!leftSide && v.X > maxX)
                {
                    maxX = v.X;
                }
            }
            // maxY is written back unchanged, so the box's top Y stays as GetRailBounds set it.
            railBound.Min = new Vector3(minX, minY, minZ);
            railBound.Max = new Vector3(maxX, maxY, maxZ);
        }
        #endregion
    }
}
