/*
 * Estimates one lower-base height from a point cloud. Calculate passes the bounding box of all
 * vertices to GetHistograms, which keeps points whose Y lies in the settings range, splits them
 * into a low-X and a high-X side, and cuts each side into slices of equal Z. GetHistogramBreakItem
 * then reduces each slice to one Y value. Calculate averages the slice values of each side and,
 * when both sides have data, averages the two side means. Nothing from one call is kept for the
 * next.
 */
using ForestEngine.Shared.Models;
using ForestEngine.Shared.Models.Settings.RoundWoodOnVehicle;
using System.Numerics;
using CymeRa.Math.Geometry;
using ForestEngine.Shared.Models.RoundWoodOnVehicle;

namespace ForestEngine.Shared.Services.RoundWoodOnVehicle;
public class LowerBaseCalculator
{
    #region Constructors

    /// <summary>
    /// The settings' MinRangeValue and MaxRangeValue bound the Y values used by every Calculate
    /// call.
    /// </summary>
    public LowerBaseCalculator(LowerBaseCalculatorSettingsModel settings)
    {
        _settings = settings;
    }

    #endregion Constructors

    #region Methods

    /// <summary>
    /// Always returns true, with the result in output.Value. If neither side produced a slice, no
    /// averaging happens and Value stays as the new output model holds it.
    /// </summary>
    public bool Calculate(List<Vector3> vertices, out LowerBaseCalculatorOutputModel output)
    {
        output = new LowerBaseCalculatorOutputModel();
        output.Settings = _settings;

        var totalBoundingBox = vertices.GetBoundingBox();
        GetHistograms(vertices, output, totalBoundingBox);
        if (output.MinSideHistogram.Items.Any() || output.MaxSideHistogram.Items.Any())
        {
            if (!output.MinSideHistogram.Items.Any())
            {
                output.Value = output.MaxSideHistogram.Items.Average(i => i.Value.Y);
                return true;
            }
            if (!output.MaxSideHistogram.Items.Any())
            {
                output.Value = output.MinSideHistogram.Items.Average(i => i.Value.Y);
                return true;
            }
            // Both sides have slices, so the result is the mean of the two side means. For
            // example, side means of 1.2 and 1.6 give 1.4, however many slices each side has.
            output.Value += output.MinSideHistogram.Items.Average(i => i.Value.Y);
            output.Value += output.MaxSideHistogram.Items.Average(i => i.Value.Y);
            output.Value /= 2;
        }

        return true;
    }
    private void GetHistograms(List<Vector3> vertices, LowerBaseCalculatorOutputModel output, Range3Model roi)
    {
        // Points whose Y is outside this range are dropped before any side or slice is built.
        var _range = new RangeModel
        {
            Min = _settings.MinRangeValue,
            Max = _settings.MaxRangeValue
        };

        // With the ratio at 0.5, both limits fall on the box's X center. For example, X from 2 to
        // 10 gives limits of 6. Points exactly at the center go to neither side.
        var _sideOffset = roi.Size.X * _sideOffsetRatio;
        float _minSideMax = roi.Min.X + _sideOffset; // elavator chain head side
        float _maxSideMin = roi.Max.X - _sideOffset; // unload cylinders side

        // Sorting by Z first keeps all points of one Z together, which the slice detection below
        // relies on.
        var _reOrderedPoints = vertices
            .OrderBy(p => p.Z).ThenBy(p => p.X).ThenBy(p => p.Y);

        var _minSidePoints = new List<Vector3>();
        var _maxSidePoints = new List<Vector3>();
        float _minSideMinHistogramValue = float.MaxValue;
        float _minSideMaxHistogramValue = float.MinValue;
        float _maxSideMinHistogramValue = float.MaxValue;
        float _maxSideMaxHistogramValue = float.MinValue;

        float _previousZ = 0;
        bool _isFirst = true;
        int _histogramIndex = 0;
        foreach (var point in _reOrderedPoints)
        {
            float _y = point.Y;
            if (!_range.InRange(_y))
            {
                continue;
            }

            float _x = point.X;
            float _z = point.Z;
            float _dz = _z - _previousZ;

            // The first kept point skips this branch because _previousZ still holds 0, not a real
            // Z. Slices need exactly equal Z values.
            if (_dz.CompareTo(0) <= 0 && !_isFirst)
            {
                // same Z value
                if (_x < _minSideMax)
                {
                    _minSidePoints.Add(point);
                }
                if (_x > _maxSideMin)
                {
                    _maxSidePoints.Add(point);
                }
                continue;
            }
            // Closes the slice that just ended. Each non-empty side gets one item, with the slice
            // Z as X and the break item's X from that side's Y histogram as Y. The side's running
            // min and max are also updated.
            if (!_isFirst)
            {
                // Z chanded
                if (_minSidePoints.Any())
                {
                    var _minSideHistogram = _minSidePoints.GetPointNumberHistogram(Axis.Y);
                    var _minBreakItem = GetHistogramBreakItem(_minSideHistogram);
                    output.MinSideHistogram.Items.Add(new HistogramItemModel
                    {
                        Index = _histogramIndex,
                        Value = new Vector2(_previousZ, _minBreakItem.X)
                    });
                    if (_minSideMinHistogramValue > _minBreakItem.X)
                    {
                        _minSideMinHistogramValue = _minBreakItem.X;
                    }
                    if (_minSideMaxHistogramValue < _minBreakItem.X)
                    {
                        _minSideMaxHistogramValue = _minBreakItem.X;
                    }
                }
                if (_maxSidePoints.Any())
                {
                    var _maxSideHistogram = _maxSidePoints.GetPointNumberHistogram(Axis.Y);
                    var _maxBreakItem = GetHistogramBreakItem(_maxSideHistogram);
                    output.MaxSideHistogram.Items.Add(new HistogramItemModel
                    {
                        Index = _histogramIndex,
                        Value = new Vector2(_previousZ, _maxBreakItem.X)
                    });
                    if (_maxSideMinHistogramValue > _maxBreakItem.X)
                    {
                        _maxSideMinHistogramValue = _maxBreakItem.X;
                    }
                    if (_maxSideMaxHistogramValue < _maxBreakItem.X)
                    {
                        _maxSideMaxHistogramValue = _maxBreakItem.X;
                    }
                }
                // Counts slices, not items, so both sides share indexes and a side with no points
                // in a slice leaves a gap.
                _histogramIndex++;

                // The point that changed Z is added to these new lists just below.
                _minSidePoints = new List<Vector3>();
                _maxSidePoints = new List<Vector3>();
            }
            _previousZ = _z;
            _isFirst = false;
            if (_x < _minSideMax)
            {
                _minSidePoints.Add(point);
            }
            if (_x > _maxSideMin)
            {
                _maxSidePoints.Add(point);
            }
        }
        // A slice is only closed when the next Z appears, so the last slice is closed here.
        if (_minSidePoints.Any())
        {
            var _lastMinSideHistogram = _minSidePoints.GetPointNumberHistogram(Axis.Y);
            var _lastMinBreakItem = GetHistogramBreakItem(_lastMinSideHistogram);
            output.MinSideHistogram.Items.Add(new HistogramItemModel
            {
                Index = _histogramIndex,
                Value = new Vector2(_previousZ, _lastMinBreakItem.X)
            });
            if (_minSideMinHistogramValue > _lastMinBreakItem.X)
            {
                _minSideMinHistogramValue = _lastMinBreakItem.X;
            }
            if (_minSideMaxHistogramValue < _lastMinBreakItem.X)
            {
                _minSideMaxHistogramValue = _lastMinBreakItem.X;
            }
        }
        if (_maxSidePoints.Any())
        {
            var _lastMaxSideHistogram = _maxSidePoints.GetPointNumberHistogram(Axis.Y);
            var _lastMaxBreakItem = GetHistogramBreakItem(_lastMaxSideHistogram);
            output.MaxSideHistogram.Items.Add(new HistogramItemModel
            {
                Index = _histogramIndex,
                Value = new Vector2(_previousZ, _lastMaxBreakItem.X)
            });
            if (_maxSideMinHistogramValue > _lastMaxBreakItem.X)
            {
                _maxSideMinHistogramValue = _lastMaxBreakItem.X;
            }
            if (_maxSideMaxHistogramValue < _lastMaxBreakItem.X)
            {
                _maxSideMaxHistogramValue = _lastMaxBreakItem.X;
            }
        }

        // A side with no slices keeps float.MaxValue as Min and float.MinValue as Max.
        output.MinSideHistogram.Min = _minSideMinHistogramValue;
        output.MinSideHistogram.Max = _minSideMaxHistogramValue;
        output.MaxSideHistogram.Min = _maxSideMinHistogramValue;
        output.MaxSideHistogram.Max = _maxSideMaxHistogramValue;
    }

    /// <summary>
    /// Takes the first item with the lowest Value.Y, then searches from there to the end for the
    /// largest Value.X step between neighbours, and returns the item right after that step. For
    /// example, X values 0.1, 0.2, 0.3, 0.6, 0.7 with the lowest Y at index 1 give steps 0.1, 0.3,
    /// 0.1, so the item with X 0.6 is returned. If the lowest item is last, it is returned; an
    /// empty histogram gives Vector2.Zero.
    /// </summary>
    private Vector2 GetHistogramBreakItem(HistogramModel histogram)
    {
        Vector2 _result = Vector2.Zero;
        if (!histogram.Items.Any())
        {
            return _result;
        }
        float _minY = float.MaxValue;
        int _minIndex = -1;

        int _index = 0;
        foreach (var _histItem in histogram.Items)
        {
            if (_minY > _histItem.Value.Y)
            {
                _minY = _histItem.Value.Y;
                _minIndex = _index;
            }
            _index++;
        }

        float _maxDist = float.MinValue;
        int _breakIndex = _minIndex;
        int _itemCount = histogram.Items.Count;
        for (int i = _minIndex + 1; i < _itemCount; i++)
        {
            var _prevItem = histogram.Items[i - 1];
            float _dX = Math.Abs(histogram.Items[i].Value.X - _prevItem.Value.X);
            // The strict comparison keeps the first of several equal steps.
            if (_maxDist < _dX)
            {
                _maxDist = _dX;
                _breakIndex = i;
            }
        }
        _result = histogram.Items[_breakIndex].Value;
        return _result;
    }

    #endregion Methods

    #region Fields

    private readonly LowerBaseCalculatorSettingsModel _settings;
    private string _lastErrorText = string.Empty;

    /// <summary>
    /// A ratio below 0.5 would leave a middle band of X that belongs to neither side.
    /// </summary>
    private readonly float _sideOffsetRatio = 0.5f;

    #endregion Fields
}
