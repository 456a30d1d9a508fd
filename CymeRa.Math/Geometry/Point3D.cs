using System.Drawing;

namespace CymeRa.Math.Geometry
{
    /// <summary>
    /// Describes a 3D ordinal location.
    /// Inherits from Point2D to make the intensity value as easy to implement as possible.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class Point3D<T> : Point2D<T>
        where T : struct
    {
        private T _z;

        /// <summary>
        /// Ordinal for some dimension.
        /// Raises the OnPropertyChange event when its value is changed.
        /// </summary>
        public T Z
        {
            get => _z;
            set
            {
                _z = value;
                // Raised after the field is stored, so listeners read the new value.
                OnPropertyChanged(nameof(Z));
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public Point3D() : this(default(T), default(T), default(T))
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public Point3D(T x, T y, T z) : this(x, y, z, 255)
        {
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public Point3D(T x, T y, T z, byte intensity)
        {
            X = x;
            Y = y;
            Z = z;
            Intensity = intensity;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public Point3D(T x, T y, T z, byte r, byte g, byte b)
        {
            X = x;
            Y = y;
            Z = z;
            // Alpha is fixed at 255, so the color is always fully opaque.
            Color = Color.FromArgb(255, r, g, b);
        }

        /// <summary>
        /// Compares two objects
        /// </summary>
        public override bool Equals(object obj)
        {
            // A null or a non-Point3D argument becomes null here and compares unequal.
            return Equals(obj as Point3D<T>);
        }

        /// <summary>
        /// Compares two objects
        /// </summary>
        public bool Equals(Point3D<T> other)
        {
            // Color is not compared, so two points differing only in color are equal.
            return other != null && other.X.Equals(X) && other.Y.Equals(Y) && other.Z.Equals(Z) && other.Intensity == Intensity;
        }

        /// <summary>
        /// Compares two objects
        /// </summary>
        public override int GetHashCode()
        {
            // Built from the same fields Equals compares, so equal points give equal hashes.
            return $"{X}, {Y}, {Z}, {Intensity}".GetHashCode();
        }

        /// <summary>
        /// String representation of the Point
        /// </summary>
        public override string ToString()
        {
            return $"(X:{X}, Y:{Y}, Z:{Z})";
        }
    }
}
