/*
 * XML-serializable container whose Stacks list is written as StackRange elements under the
 * StackData type name.
 */
using System.Xml.Serialization;

using CymeRa.Math.Geometry;

namespace ForestEngine.Models;

[XmlType(TypeName = "StackData")]
public class StacksModel
{
    [XmlArrayItem(ElementName = "StackRange")]
    public List<Range3Model> Stacks { get; set; }

    public StacksModel()
    {
        Stacks = [];
    }
}
