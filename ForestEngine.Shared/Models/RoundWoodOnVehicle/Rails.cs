/*
 * A list of RailModel items with item-by-item Clone and custom XML handling. nameof(Rails) yields
 * the collection name Rails, and each item is named Rail. ReadXml appends loaded rails to the
 * current contents, and WriteXml hands each rail to the helper in turn.
 */
using System;
using System.Collections.Generic;
using System.Xml.Schema;
using System.Xml.Serialization;
using CymeRa.Services;
using CymeRa.Services.Models;

namespace ForestEngine.Shared.Models.RoundWoodOnVehicle;

public class Rails : List<RailModel>, ICloneable, IXmlSerializable
{
    public object Clone()
    {
        var rails = new Rails();

        foreach (var rail in this)
        {
            rails.Add((RailModel)rail.Clone());
        }

        return rails;
    }

    public XmlSchema? GetSchema()
    {
        return null;
    }

    public void ReadXml(System.Xml.XmlReader reader)
    {
        AddRange(XmlHelperModel<RailModel>.LoadFromXml(reader, nameof(Rails), "Rail"));
    }

    public void WriteXml(System.Xml.XmlWriter writer)
    {
        foreach (var rail in this)
        {
            XmlHelperModel<RailModel>.SaveToXml(writer, rail, nameof(Rails), "Rail");
        }
    }
}
