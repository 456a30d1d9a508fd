/*
 * A list of ManualAction items that clones itself item by item and handles its own XML form.
 * Reading appends to whatever the list already holds, using the collection name ManualActions and
 * the item name ManualAction. Writing passes the same two names for each item, so both sides must
 * agree on them.
 */
using System;
using System.Collections.Generic;
using System.Xml.Schema;
using System.Xml.Serialization;
using CymeRa.Services;

namespace ForestEngine.Shared.Models.RoundWoodOnVehicle;

public class ManualActions(): List<ManualAction>, ICloneable, IXmlSerializable
{
    public object Clone()
    {
        var manualActions = new ManualActions();

        foreach (var manualAction in this)
        {
            manualActions.Add((ManualAction)manualAction.Clone());
        }

        return manualActions;
    }

    public XmlSchema? GetSchema()
    {
        return null;
    }

    public void ReadXml(System.Xml.XmlReader reader)
    {
        AddRange(CymeRa.Services.Models.XmlHelperModel<ManualAction>.LoadFromXml(reader, "ManualActions", "ManualAction"));
    }

    public void WriteXml(System.Xml.XmlWriter writer)
    {
        foreach (var manualAction in this)
        {
            CymeRa.Services.Models.XmlHelperModel<ManualAction>.SaveToXml(writer, manualAction, "ManualActions", "ManualAction");
        }
    }
}
