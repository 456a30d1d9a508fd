/*
 * One histogram sample whose Value pairs a position and a value; Index starts at -1.
 */
using System.Numerics;

namespace ForestEngine.Shared.Models;

public class HistogramItemModel
{
    public Vector2 Value { get; set; }

    public int Index { get; set; }

    public HistogramItemModel()
    {
        Value = new Vector2();
        Index = -1;
    }
}
