/*
 * One recorded manual edit: the stack it targets and the kind of edit, both written as XML
 * attributes. StackIndex -1 with ActionType None marks an empty action, and Clone copies both
 * values.
 */
using System;
using System.Xml.Serialization;

namespace ForestEngine.Shared.Models.RoundWoodOnVehicle;

public class ManualAction : ICloneable
{
    [XmlAttribute]
    public int StackIndex { get; set; }

    [XmlAttribute]
    public ManualActionType ActionType { get; set; }

    public ManualAction()
    {
        StackIndex = -1;
        ActionType = ManualActionType.None;
    }

    public object Clone()
    {
        return new ManualAction
        {
            StackIndex = StackIndex,
            ActionType = ActionType
        };
    }
}
