/*
 * A start and end position pair that serialises itself as two attributes, Start and End. It uses
 * invariant culture, so the decimal separator is always a period whatever the machine locale.
 */
using System;
using System.Globalization;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace ForestEngine.Shared.Models.RoundWoodOnVehicle;

public class RangeMarker : ICloneable, IXmlSerializable
{
    public Marker Start;
    public Marker End;

    public RangeMarker() : this(0, 100)
    {
    }

    public RangeMarker(double start, double end)
    {
        Start = new Marker(start);
        End = new Marker(end);
    }

    public object Clone()
    {
        return new RangeMarker(Start.X, End.X);
    }


    public XmlSchema? GetSchema()
    {
        return null;
    }

    public void ReadXml(System.Xml.XmlReader reader)
    {
        var val = reader.GetAttribute(nameof(Start)) ?? string.Empty;
        // A missing attribute becomes an empty string, and double.Parse then throws
        // FormatException.
        Start.X = double.Parse(val, CultureInfo.InvariantCulture);
        val = reader.GetAttribute(nameof(End)) ?? string.Empty;
        End.X = double.Parse(val, CultureInfo.InvariantCulture);
        // Skip advances past the whole element, including any content, so the next read starts
        // after it.
        reader.Skip();
    }

    public void WriteXml(System.Xml.XmlWriter writer)
    {
        writer.WriteAttributeString(nameof(Start), Start.X.ToString(CultureInfo.InvariantCulture));
        writer.WriteAttributeString(nameof(End), End.X.ToString(CultureInfo.InvariantCulture));
    }
}
