/*
 * A generic 2D point with an intensity byte and a color that raises PropertyChanged, with the
 * property name, on every setter call, including those the constructors make. Equality and hashing
 * use X, Y and Intensity, and the hash is taken from their formatted string, so Color plays no
 * part in either.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;

namespace CymeRa.Math.Geometry
{
  public class Point2D<T> : INotifyPropertyChanged, IEquatable<Point2D<T>> where T : struct
  {
    private T _x;
    private T _y;
    private byte _intensity;
    private Color _color = Color.Transparent;

    public event PropertyChangedEventHandler PropertyChanged;
    public void OnPropertyChanged([CallerMemberName] string name = "")
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }

    public T X
    {
      get { return _x; }
      set
      {
        _x = value;
        OnPropertyChanged("X");
      }
    }
    public T Y
    {
      get { return _y; }
      set
      {
        _y = value;
        OnPropertyChanged("Y");
      }
    }
    public byte Intensity
    {
      get { return _intensity; }
      set
      {
        _intensity = value;
        OnPropertyChanged("Intensity");
      }
    }
    public Color Color
    {
      get { return _color; }
      set
      {
        _color = value;
        OnPropertyChanged("Color");
      }
    }

    public Point2D() : this(default, default)
    {
    }
    /// <summary>
    /// Points built from coordinates alone get full intensity 255, and the parameterless
    /// constructor reaches the same value through this one.
    /// </summary>
    public Point2D(T x, T y) : this(x, y, 255)
    {
      this.X = x;
      this.Y = y;
    }

    public Point2D(T x, T y, byte intensity)
    {
      this.X = x;
      this.Y = y;
      Intensity = intensity;
    }

    /// <summary>
    /// Sets an opaque color from the channel bytes, while Intensity keeps its default of 0.
    /// </summary>
    public Point2D(T x, T y, T z, byte r, byte g, byte b)
    {
      this.X = x;
      this.Y = y;
      Color = Color.FromArgb(255, r, g, b);
    }

    public override bool Equals(object obj)
    {
      return Equals(obj as Point2D<T>);
    }

    public bool Equals(Point2D<T> other)
    {
      var result = false;
      if (other != null)
      {
        result = (other.X.Equals(this.X) && other.Y.Equals(this.Y) && other.Intensity == this.Intensity);
      }

      return result;
    }

    public override int GetHashCode()
    {
      return $"{X}, {Y}, {Intensity}".GetHashCode();
    }

    public override string ToString()
    {
      return $"(X:{X}, Y:{Y})";
    }
  }
}
