/*
 * A list of Pack items with deep Clone and custom XML handling. ReadXml adds the loaded packs
 * after any existing ones. WriteXml hands each pack to the helper with collection name Packs and
 * item name Pack, matching the names ReadXml expects.
 */
using System;
using System.Collections.Generic;
using System.Xml.Schema;
using System.Xml.Serialization;
using CymeRa.Services;

namespace ForestEngine.Shared.Models.RoundWoodOnVehicle;

public class Packs(): List<Pack>, ICloneable, IXmlSerializable
{
    public object Clone()
    {
        var packs = new Packs();

        foreach (var pack in this)
        {
            packs.Add((Pack)pack.Clone());
        }

        return packs;
    }

    public XmlSchema? GetSchema()
    {
        return null;
    }

    public void ReadXml(System.Xml.XmlReader reader)
    {
        AddRange(CymeRa.Services.Models.XmlHelperModel<Pack>.LoadFromXml(reader, "Packs", "Pack"));
    }

    public void WriteXml(System.Xml.XmlWriter writer)
    {
        foreach (var pack in this)
        {
            CymeRa.Services.Models.XmlHelperModel<Pack>.SaveToXml(writer, pack, "Packs", "Pack");
        }
    }
}
