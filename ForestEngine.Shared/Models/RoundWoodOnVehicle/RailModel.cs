/*
 * Holds a rail's 3D range and an integer tag, and both setters raise PropertyChanged under the
 * property's own name through CallerMemberName. The constructor writes the range field directly,
 * so no event fires during construction. Clone copies the range through its own Clone and copies
 * the tag.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using CymeRa.Math.Geometry;

namespace ForestEngine.Shared.Models.RoundWoodOnVehicle;

public class RailModel : INotifyPropertyChanged, ICloneable
{
    #region INotifyPropertyChanged Members

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// The name defaults to the calling member, so setters call this with no argument.
    /// </summary>
    public void OnPropertyChanged([CallerMemberName] string name = "")
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }

    #endregion INotifyPropertyChanged Members

    private Range3Model _range;

    public Range3Model Range
    {
        get => _range;
        set
        {
            _range = value;
            OnPropertyChanged();
        }
    }

    private int _tag;
    public int Tag
    {
        get => _tag;
        set
        {
            _tag = value;
            OnPropertyChanged();
        }
    }

    public RailModel()
    {
        _range = new Range3Model();
    }

    public object Clone()
    {
        return new RailModel
        {
            Range = (Range3Model)Range.Clone(),
            Tag = Tag
        };
    }
}
