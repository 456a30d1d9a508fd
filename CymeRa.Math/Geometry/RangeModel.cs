using System;

namespace CymeRa.Math.Geometry
{
    /// <summary>
    /// Describes a 2 point range of float values
    /// </summary>
    public class RangeModel : ICloneable
    {
        /// <summary>
        /// The minimum value
        /// </summary>
        public float Min { get; set;}
        /// <summary>
        /// The maximum value
        /// </summary>
        public float Max { get; set; }
        /// <summary>
        /// The calculated distance, minus sign is removed.
        /// </summary>
        public float Size => System.Math.Max(Max - Min, 0);
        /// <summary>
        /// True when the size is equal to 0
        /// </summary>
        public bool IsZero => Size == 0f;

        /// <summary>
        /// Constructor
        /// </summary>
        public RangeModel()
        {
            // Starts inverted so Size is 0 and InRange is false for every value until both ends
            // are set.
            Min = float.MaxValue;
            Max = float.MinValue;
        }

        /// <summary>
        /// Determines whether a number is between the two modeled values
        /// </summary>
        public bool InRange(float value)
        {
            // Both ends are inclusive; with Min 2 and Max 5, both 2 and 5 are in range.
            return Min <= value && value <= Max;
        }

        /// <summary>
        /// Model-based cloning
        /// </summary>
        public object Clone()
        {
            // Floats are copied by value, so the clone is independent of this instance.
            return new RangeModel { Max = Max, Min = Min };
        }
    }
}
