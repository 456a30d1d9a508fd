/*
 * Holds histogram samples as X-position and Y-value pairs together with the lowest and highest Y
 * seen, and can either rescale every Y into the 0 to 1 span or copy out the samples whose X falls
 * inside a range. Builders that fill Items are expected to keep Min and Max in step with the Y
 * values they add.
 */
using CymeRa.Math.Geometry;
using System.Collections.Generic;

namespace ForestEngine.Shared.Models;

public class HistogramModel
{
    public List<HistogramItemModel> Items { get; set; }

    public float Min { get; set; }

    public float Max { get; set; }

    public HistogramModel()
    {
        Items = new List<HistogramItemModel>();
        // Min starts at float.MaxValue and Max at float.MinValue so the first compared Y replaces
        // both; an empty histogram keeps Min above Max.
        Min = float.MaxValue;
        Max = float.MinValue;
    }

    /// <summary>
    /// Normalizes the item values from 0 to 1 using Min and Max.
    /// </summary>
    /// <returns></returns>
    public List<HistogramItemModel> Normalize()
    {
        List<HistogramItemModel> result = new List<HistogramItemModel>();
        if (Items == null)
        {
            return result;
        }

        foreach (var item in Items)
        {
            var itemPoint = item.Value;
            var index = item.Index;            
            // Uses the stored Min and Max as given: Y becomes (Y - Min) / (Max - Min), so Min 2,
            // Max 10 and Y 6 give 0.5; when Max is not above Min every Y becomes 0, and X and
            // Index are copied unchanged.
            result.Add(new HistogramItemModel()
            {
                Value = new(itemPoint.X, Max > Min ? (itemPoint.Y - Min) / (Max - Min) : 0),
                Index = index,
            });
        }

        return result;
    }

    /// <summary>
    /// Вырезка точек, попадающих в диапазон.
    /// </summary>
    /// <param name="range">The range.</param>
    /// <returns></returns>
    public HistogramModel CutByRange(RangeModel range)
    {
        var result = new HistogramModel();
        var index = 0;
        foreach (var item in Items)
        {
            if (range.InRange(item.Value.X))
            {
                // Kept samples are renumbered from 0 in the order they pass, so Index no longer
                // matches the source histogram.
                result.Items.Add(new HistogramItemModel()
                {
                    Value = item.Value,
                    Index = index++,
                });
                if (result.Max < item.Value.Y)
                {
                    result.Max = item.Value.Y;
                }
                if (result.Min > item.Value.Y)
                {
                    result.Min = item.Value.Y;
                }
            }
        }

        return result;
    }
}
