using System;
using System.Numerics;

namespace CymeRa.Math.Geometry
{
    /// <summary>
    /// Describes a 3 point range of float values
    /// </summary>
    public class Range3Model : ICloneable
    {
        /// <summary>
        /// Minimum values for the X, Y, and Z axes
        /// </summary>
        public Vector3 Min { get; set; }
        /// <summary>
        /// Maximum values for the X, Y, and Z axes
        /// </summary>
        public Vector3 Max { get; set; }
        /// <summary>
        /// Calculated distance(s) for the X, Y, and Z axes minus sign is removed.
        /// </summary>
        public Vector3 Size => new(System.Math.Max(Max.X - Min.X, 0f), System.Math.Max(Max.Y - Min.Y, 0f), System.Math.Max(Max.Z - Min.Z, 0f));
        /// <summary>
        /// True when the X, Y, and Z axes are all equal to 0
        /// </summary>
        public bool IsZero => Size.X == 0f && Size.Y == 0f && Size.Z == 0f;

        /// <summary>
        /// Constructor
        /// </summary>
        public Range3Model()
        {
            // Starts empty with Min above Max on every axis, so InRange is false for any value.
            // Size clamps to zero because MinValue - MaxValue overflows to negative infinity.
            // IsZero holds both for this state and for a single point.
            Min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            Max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
        }

        /// <summary>
        /// Determines whether a number is between the two modeled values
        /// </summary>
        public bool InRange(Vector3 value)
        {
            // All six bounds are inclusive, and NaN fails every comparison.
            return Min.X <= value.X && value.X <= Max.X && Min.Y <= value.Y && value.Y <= Max.Y && Min.Z <= value.Z && value.Z <= Max.Z;
        }

        /// <summary>
        /// Model-based cloning
        /// </summary>
        public object Clone()
        {
            // Vector3 is a value type, so the copy is independent of this instance.
            return new Range3Model
            {
                Min = Min,
                Max = Max
            };
        }
    }
}
