/*
 * Pairs a Vector3 with a color, white unless set, and exposes the coordinates read-only.
 */
using System.Drawing;
using System.Numerics;

namespace CymeRa.Math.Geometry
{
  public class ColoredVector3
  {
    public Vector3 Vector { get; set; }
    public float X => Vector.X;
    public float Y => Vector.Y; 
    public float Z => Vector.Z;
    public Color Color { get; set; } = Color.White;
  }
}
