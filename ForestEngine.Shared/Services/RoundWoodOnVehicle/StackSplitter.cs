/*
 * Splits a round-wood point cloud into stack ranges along the Z axis and marks cabin ranges at
 * either end. Split first builds the bounding box and the nominal length bounds. GetPackSplitData
 * then keeps only points above a height cut, builds a Z histogram of the chosen type and smooths
 * it. SetPackRanges recursively cuts the histogram at its lowest bin until the pieces are short,
 * and AdjustCabin merges short ranges at each end into cabin ranges. The nominal bounds are shared
 * through fields, so CalculateNominalLengths must run before the splitting steps.
 */
using ForestEngine.Shared.Models;
using ForestEngine.Shared.Models.RoundWoodOnVehicle;
using ForestEngine.Shared.Models.Settings.RoundWoodOnVehicle;
using MathNet.Numerics;
using MathNet.Numerics.Statistics;
using CymeRa.Math;
using CymeRa.Math.Geometry;
using System.Numerics;

namespace ForestEngine.Shared.Services.RoundWoodOnVehicle;

/// <summary>
/// Settings are fixed for the object's lifetime; the nominal bounds are recomputed on every Split
/// call and shared between the private steps through fields.
/// </summary>
public class StackSplitter
{
   private readonly StackSplitterSettingsModel          _settings;
   private          List<NominalSizeModel>              _nominalLengths;
   /// <summary>
   /// _minNominal is the smallest MinValue over all nominal lengths; it sets both the recursion
   /// limit in SetPackRanges and the short-range cutoff in AdjustCabin.
   /// </summary>
   private          double                              _maxNominal;
   private          double                              _minNominal;
   private          string                              _lastErrorText = string.Empty;

   public StackSplitter(StackSplitterSettingsModel settings)
   {
      _settings       = settings;
      _nominalLengths = new List<NominalSizeModel>();
   }

   /// <summary>
   /// Returns true on every path; with no vertices the output holds only settings, ROI and nominal
   /// lengths, because the histogram collections are never assigned.
   /// </summary>
   public bool Split(List<Vector3> vertices, out StackSplitterOutputModel output)
   {
      output = new StackSplitterOutputModel();

      output.Settings = _settings;
      output.Roi      = SharedGeometry.GetBoundingBox(vertices);
      // Must run before GetPackSplitData, which reads _minNominal through SetPackRanges and
      // AdjustCabin.
      CalculateNominalLengths();
      output.NominalLengths = _nominalLengths;
      GetPackSplitData(vertices, output);

      return true;
   }

   private void CalculateNominalLengths()
   {
      _nominalLengths = SharedGeometry.GetNominalLengthsByTemplate(_settings.NominalLengths, _settings.NominalLengthDelta);

      // Max and Min throw on an empty sequence; when the template yields no lengths, the bounds
      // keep their previous values.
      if (_nominalLengths.Any())
      {
         _maxNominal = _nominalLengths.Max(n => n.MaxValue);
         _minNominal = _nominalLengths.Min(n => n.MinValue);
      }
   }

   private void GetPackSplitData(List<Vector3> vertices, StackSplitterOutputModel output)
   {
      if (!vertices.Any())
      {
         return;
      }

      var cutPointCloud = GetCutPointCloud(vertices, output.Roi);

      // создать гистограмму по концам вдоль стволов
      output.SplitHistogramGroups = new Dictionary<int, List<HistogramModel>>();
      output.StackRanges          = new List<StackRangeModel>();
      HistogramModel? histogram = null;

      // pointnumber
      if (_settings.SplitHistogramType == HistogramType.PointNumber || _settings.SplitHistogramType == HistogramType.MassSum)
      {
         histogram = SharedGeometry.GetPointNumberHistogram(cutPointCloud, Axis.Z);
      }
      else if (_settings.SplitHistogramType == HistogramType.ConvexPerimeter)
      {
         histogram = SharedGeometry.GetConvexPerimeterHistogram(cutPointCloud, Axis.Z);
      }
      else if (_settings.SplitHistogramType == HistogramType.PointDensity)
      {
         histogram = SharedGeometry.GetPointDensityHistogram(cutPointCloud, Axis.Z, Axis.Y);
      }

      // Any other histogram type leaves StackRanges and SplitHistogramGroups empty.
      if (histogram != null)
      {
         histogram = GetSmoothedHistogram(histogram, _settings.SplitSmoother);
         SetPackRanges(histogram, output);
         // AdjustCabin reads the StackRanges that SetPackRanges has just filled, so this order is
         // required.
         AdjustCabin(histogram, output);
      }
   }

   private List<Vector3> GetCutPointCloud(List<Vector3> vertices, Range3Model roi)
   {
      var  result    = new List<Vector3>();

      if (!vertices.Any())
      {
         return result;
      }

      // The cut is a fraction of the ROI height above its floor; for example, Min.Y 0.5, Size.Y 3
      // and SplitHeightRatio 0.6 give 2.3, and only points strictly above 2.3 are kept.
      var roiHeight   = roi.Min.Y + (roi.Size.Y * _settings.SplitHeightRatio);

      foreach (var vertex in vertices)
      {
         if (vertex.Y > roiHeight)
         {
            result.Add(vertex);
         }
      }

      return result;
   }                                        

   /// <summary>
   /// Smooths bin heights with an ALGLIB exponential moving average, with smoother acting as the
   /// span: alpha is 2/(1+smoother), so 5 gives alpha 1/3, and 1 returns the input as it is.
   /// </summary>
   private HistogramModel GetSmoothedHistogram(HistogramModel histogram, int smoother)
   {
      if (smoother == 1)
      {
         return histogram;
      }

      var result = new HistogramModel();
      var mathHistogramValues = histogram.Items.Select(v => (double)v.Value.Y).ToArray();

      // filterema overwrites the array in place with the smoothed values.
      alglib.filterema(ref mathHistogramValues, (double)2 / (1 + smoother));

      if (mathHistogramValues != null && mathHistogramValues.Any())
      {
         var i = 0;

         // Bin X positions are kept, Index is renumbered from zero, and Max and Min are rebuilt
         // from the smoothed Y values.
         foreach (var v in histogram.Items)
         {
            if (i < mathHistogramValues.Length)
            {
               var y = (float)mathHistogramValues[i];

               result.Items.Add(new()
               {
                  Value    = new Vector2() { X = v.Value.X, Y = y },
                  Index    = i
               });

               if (result.Max < y )
               {
                  result.Max = y;
               }

               if (result.Min > y)
               {
                  result.Min = y;
               }
            }

            i++; 
         }
      }

      return result;
   }

   /// <summary>
   /// Cuts at the first bin whose Y equals the histogram minimum and leaves that bin out. This
   /// gives a start part from the first X up to the bin before it, and an end part from the bin
   /// after it to the last X. Parts of size 1 or less are discarded. iteration counts the split
   /// depth.
   /// </summary>
   private void SetPackRanges(HistogramModel histogram, StackSplitterOutputModel output, int iteration = 0)
   {
      if (histogram.Items == null)
      {
         return;
      }

      var min      = histogram.Min;
      var items    = histogram.Items;
      var minValue = items.First().Value.X;
      var maxValue = items.Last().Value.X;
      var minPack  = 1;
      var count    = items.Count;

      for (var i = 0; i < count; i++)
      {
         if (items[i].Value.Y == min)
         {
            var sr = new StackRangeModel()
            {
               Min = minValue,
               Max = minValue
            };

            var er = new StackRangeModel()
            {
               Min = maxValue,
               Max = maxValue
            };

            // spliting point
            if (i > 0)
            {
               sr.Max = items[i - 1].Value.X;
            }

            if (i < (count - 1))
            {
               er.Min = items[i + 1].Value.X;
            }

            // A histogram is recorded in its depth group only when the cut leaves two usable
            // parts, that is, when a real split happened.
            if (sr.Size > minPack && er.Size > minPack)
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

            if (sr.Size > minPack)
            {
               // With _minNominal 3, a part of size 7 gives floor 2 and is split again, while a
               // part of size 5 gives 1 and becomes one stack range.
               if ((int)(Math.Floor(sr.Size / _minNominal)) > 1)
               {
                  var newHistogram = GetHistogramSegment(histogram, sr);
                  var newIteration = iteration;

                  // Depth rises only if the other side also survived; a one-sided cut separates
                  // nothing and keeps the same depth.
                  if (er.Size > minPack)
                  {
                     newIteration = iteration + 1;
                  }

                  SetPackRanges(newHistogram, output, newIteration);
               } 
               else
               {
                  output.StackRanges.Add(sr);
               }
            }

            if (er.Size > minPack)
            {
               if ((int)(Math.Floor(er.Size / _minNominal)) > 1)
               {
                  var newHistogram = GetHistogramSegment(histogram, er);
                  var newIteration = iteration;

                  if (sr.Size > minPack)
                  {
                     newIteration = iteration + 1;
                  }

                  SetPackRanges(newHistogram, output, newIteration);
               }
               else
               {
                  output.StackRanges.Add(er);
               }
            }

            // no more splitting
            if (!output.SplitHistogramGroups.Any())
            {
               output.SplitHistogramGroups.Add(iteration, new List<HistogramModel>() { histogram });

               return;
            }

            // Only the first minimum bin is used; the recursive calls handle the parts.
            break;
         }
      }
   }

   /// <summary>
   /// Copies the items whose X falls inside range and recomputes Min and Max from their Y values
   /// alone, so SetPackRanges finds the minimum within the segment.
   /// </summary>
   private HistogramModel GetHistogramSegment(HistogramModel histogram, RangeModel range)
   {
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

   /// <summary>
   /// Returns the X span of the bins that ApplyStatisticalFilter keeps, judged by their Y values;
   /// the returned indices point into items.
   /// </summary>
   private RangeModel GetFilteredStackRange(HistogramModel histogram)
   {
      var result = new RangeModel();

      if (histogram.Items.Any())
      {
         var items           = histogram.Items;
         var yValues         = items.Select(i => i.Value.Y);
         var filteredIndices = yValues.ApplyStatisticalFilter(1f, true);

         foreach (var index in filteredIndices)
         {
            var item = items[(int)index];

            if (result.Max < item.Value.X)
            {
               result.Max = item.Value.X;
            }

            if (result.Min > item.Value.X)
            {
               result.Min = item.Value.X;
            }
         }
      }

      return result;
   }

   /// <summary>
   /// Walks the stack ranges sorted by Min from each end and merges consecutive ranges whose
   /// filtered length is below _minNominal into one IsCabin range per end. The remaining ranges are
   /// kept only if their own size reaches _minNominal.
   /// </summary>
   private void AdjustCabin(HistogramModel histogram, StackSplitterOutputModel output)
   {
      var stackRanges = new List<StackRangeModel>();
      var sortedRanges = output.StackRanges.OrderBy(r => r.Min).ToList();
      var rangeCount = sortedRanges.Count;
      var bottomRange = new RangeModel();
      var bottomIndices = new List<int>();

      for (var r = 0; r < rangeCount; r++)
      {
         var stackRange = sortedRanges[r];
         var newHistogram = GetHistogramSegment(histogram, stackRange);
         var filteredRange = GetFilteredStackRange(newHistogram);

         // The first range that is long enough after filtering ends the bottom cabin; later ranges
         // are not checked even if short.
         if (filteredRange.Size >= _minNominal)
         {
            break;
         }

         bottomRange.Min = Math.Min(bottomRange.Min, stackRange.Min);
         bottomRange.Max = Math.Max(bottomRange.Max, stackRange.Max);

         bottomIndices.Add(r);
      }

      if (bottomIndices.Any()) 
      {
         stackRanges.Add(new StackRangeModel()
         {
            Min = bottomRange.Min,
            Max = bottomRange.Max,
            IsCabin = true
         });
      }

      var topRange   = new RangeModel();
      var topIndices = new List<int>();

      for (var r = rangeCount - 1; r >= 0; r--)
      {
         var stackRange = sortedRanges[r];
         var newHistogram = GetHistogramSegment(histogram, stackRange);
         var filteredRange = GetFilteredStackRange(newHistogram);

         // Ranges already flagged IsCabin are absorbed into the top cabin even when they are long.
         if (filteredRange.Size >= _minNominal && !stackRange.IsCabin)
         {
            break;
         }

         topRange.Min = Math.Min(topRange.Min, stackRange.Min);
         topRange.Max = Math.Max(topRange.Max, stackRange.Max);

         topIndices.Add(r);
      }

      if (topIndices.Any())
      {
         stackRanges.Add(new StackRangeModel()
         {
            Min = topRange.Min,
            Max = topRange.Max,
            IsCabin = true
         });
      }

      for (var r = 0; r < rangeCount; r++)
      {
         var stackRange = sortedRanges[r];

         // Short ranges outside either cabin are dropped rather than merged; the unfiltered size
         // is compared here, not the filtered span.
         if (stackRange.Size < _minNominal)
         {
            continue;
         }

         if(bottomIndices.Contains(r) || topIndices.Contains(r)) 
         {
            continue;
         }

         stackRanges.Add(stackRange);
      }

      // Cabin ranges were appended before the ordinary ones, so sorting restores their order along
      // Z.
      output.StackRanges = stackRanges.OrderBy(r => r.Min).ToList();
   }
}
