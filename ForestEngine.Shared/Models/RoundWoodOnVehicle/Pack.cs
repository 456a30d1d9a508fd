/*
 * A persisted pack record that holds a list of Measure entries and a DimensionMarkers set,
 * alongside a few identifiers and flags. Scalars go to XML attributes, the measures go to a
 * Measures element with Measure items, and PackNum is never written. Clone builds a fresh pack and
 * copies the markers and each measure, so edits to the copy leave the source intact.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ForestEngine.Shared.Models.RoundWoodOnVehicle;

public class Pack : ICloneable
{
    /// <summary>
    /// Because this is marked XmlIgnore, a pack loaded from XML keeps the constructor value -1.
    /// </summary>
    [XmlIgnore]
    public int PackNum { get; set; }

    [XmlAttribute(AttributeName = "id")]
    public int SelectedMeasureID { get; set; }

    [XmlAttribute(AttributeName = "lastId")]
    public int LastID { get; set; }

    [XmlAttribute]
    public string TreeType { get; set; }

    [XmlAttribute]
    public string TreeRawType { get; set; }

    [XmlArray(ElementName = "Measures")]
    [XmlArrayItem(ElementName = "Measure")]
    public List<Measure> Measures { get; set; }

    [XmlElement]
    public DimensionMarkers MetricMarkers { get; set; }

    [XmlAttribute]
    public double LowerBaseLevel { get; set; }

    [XmlAttribute]
    public bool HasLoader { get; set; }

    public Pack()
    {
        PackNum = -1;
        // In both fields, -1 stands for no id until one is set.
        SelectedMeasureID = LastID = -1;

        TreeType = TreeRawType = string.Empty; // Just for prettier measurements.xml.
        Measures = new List<Measure>();

        MetricMarkers = new DimensionMarkers();
        LowerBaseLevel = 0;
        HasLoader = false;
    }

    public object Clone()
    {
        var pack = new Pack
        {
            PackNum = PackNum,
            SelectedMeasureID = SelectedMeasureID,
            LastID = LastID,
            TreeType = TreeType,
            TreeRawType = TreeRawType,
            MetricMarkers = (DimensionMarkers)MetricMarkers.Clone(),
            LowerBaseLevel = LowerBaseLevel,
            HasLoader = HasLoader
        };

        foreach (var measure in Measures)
        {
            pack.Measures.Add((Measure)measure.Clone());
        }

        return pack;
    }
}
