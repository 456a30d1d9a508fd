using System.Collections.Generic;
using CymeRa.Math.Geometry;

namespace CymeRa.Math.Contours
{
    /// <summary>
    /// Base class for all contour normalizers (currently just angular)
    /// </summary>
    public abstract class ContourNormalizer
    {
        /// <summary>
        /// Normalization value for the extraction
        /// </summary>
        protected double _normalizationValue;

        /// <summary>
        /// Extracts contour points that meet the normalization values
        /// </summary>
        /// <param name="contours"></param>
        /// <returns></returns>
        public abstract List<List<Point3D<double>>> Normalize(
            List<List<Point3D<double>>> contours);

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="normalizationValue">Normalization value</param>
        public ContourNormalizer(double normalizationValue)
        {
            // Stored for subclasses to read; its meaning depends on the subclass that implements
            // Normalize.
            _normalizationValue = normalizationValue;
        }
    }
}
