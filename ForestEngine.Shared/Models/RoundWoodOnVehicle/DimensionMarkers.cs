/*
 * Groups three RangeMarker ranges for length, height and width. The constructor gives each one the
 * default 0 to 100 range. Clone copies each range, so the copy shares no marker objects with the
 * source.
 */
using System;
using System.Xml.Serialization;

namespace ForestEngine.Shared.Models.RoundWoodOnVehicle;

public class DimensionMarkers : ICloneable
{
    public RangeMarker Length { get; set; }

    public RangeMarker Height { get; set; }

    public RangeMarker Width { get; set; }

    public DimensionMarkers()
    {
        Length = new RangeMarker();
        Height = new RangeMarker();
        Width = new RangeMarker();
    }

    public object Clone()
    {
        return new DimensionMarkers
        {
            Length = (RangeMarker)Length.Clone(),
            Height = (RangeMarker)Height.Clone(),
            Width = (RangeMarker)Width.Clone()
        };
    }
}
