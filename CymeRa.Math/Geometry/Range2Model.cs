using System;
using System.Numerics;

namespace CymeRa.Math.Geometry
{
    /// <summary>
    /// Describes a 2 point range of float values
    /// </summary>
    public class Range2Model : ICloneable
    {
        /// <summary>
        /// Minimum values for the X and Y axes
        /// </summary>
        public Vector2 Min { get; set; }
        /// <summary>
        /// Maximum values for the X and Y axes
        /// </summary>
        public Vector2 Max { get; set; }
        /// <summary>
        /// Calculated distance(s) for the X and Y axes minus sign is removed.
        /// </summary>
        public Vector2 Size => new(System.Math.Max(Max.X - Min.X, 0f), System.Math.Max(Max.Y - Min.Y, 0f));
        /// <summary>
        /// True when the X and Y axes are both equal to 0
        /// </summary>
        public bool IsZero => Size.X == 0f && Size.Y == 0f;

        /// <summary>
        /// Constructor
        /// </summary>
        public Range2Model()
        {
            // A new range is empty, with Min above Max on both axes. InRange is then false for
            // every value, and Size clamps to zero, so IsZero is true. IsZero is also true for a
            // single point, so it does not tell the two apart.
            Min = new Vector2(float.MaxValue, float.MaxValue);
            Max = new Vector2(float.MinValue, float.MinValue);
        }

        /// <summary>
        /// Determines whether a number is between the two modeled values
        /// </summary>
        public bool InRange(Vector2 value)
        {
            // Both bounds are inclusive; a NaN coordinate never lies in range.
            return Min.X <= value.X && value.X <= Max.X && Min.Y <= value.Y && value.Y <= Max.Y;
        }

        /// <summary>
        /// Model-based cloning
        /// </summary>
        public object Clone()
        {
            // Vector2 is a struct, so the clone shares no state with the original.
            return new Range2Model
            {
                Min = Min,
                Max = Max
            };
        }
    }
}
