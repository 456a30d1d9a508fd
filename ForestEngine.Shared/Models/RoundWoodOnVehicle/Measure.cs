/*
 * A single measurement record whose values are all stored as XML attributes, with Id written under
 * the lowercase name id. The constructor sets Id to -1 and every number to NaN, so an unfilled
 * value stays NaN rather than zero. Clone copies every field.
 */
using System;
using System.Xml.Serialization;

namespace ForestEngine.Shared.Models.RoundWoodOnVehicle;

public class Measure : ICloneable
{
    [XmlAttribute(AttributeName = "id")]
    public int Id { get; set; }

    [XmlAttribute]
    public double Width { get; set; }

    [XmlAttribute]
    public double Height { get; set; }

    [XmlAttribute]
    public double Length { get; set; }

    [XmlAttribute]
    public double Area { get; set; }

    [XmlAttribute]
    public double FullboxVolume { get; set; }

    [XmlAttribute]
    public double Kpd { get; set; }

    [XmlAttribute]
    public double DenseVolume { get; set; }

    public Measure()
    {
        Id = -1;
        // NaN compares unequal even to itself, so test these values with double.IsNaN.
        Width = Height = Length = Area = Kpd = DenseVolume = FullboxVolume = Double.NaN;
    }
    public object Clone()
    {
        return new Measure
        {
            Id = Id,
            Width = Width,
            Height = Height,
            Length = Length,
            Area = Area,
            FullboxVolume = FullboxVolume,
            Kpd = Kpd,
            DenseVolume = DenseVolume
        };
    }
}
