using System.Collections.Generic;
using System.Globalization;
using System.IO;
using CymeRa.Math.Geometry;

namespace CymeRa.Math.Contours
{
    /// <summary>
    /// Contours of a measurement read from an LMC file, in its plain text form:
    /// one point a line as "x y z", a blank line between contours
    /// </summary>
    public class ContourStorage
    {
        /// <summary>
        /// The contours read, each a list of points
        /// </summary>
        public List<List<Point3D<double>>> Data { get; private set; } = new List<List<Point3D<double>>>();

        /// <summary>
        /// Constructor: the format version (the program opens version 1.0) and a description,
        /// which the plain text form does not hold
        /// </summary>
        public ContourStorage(int majorVersion, int minorVersion, string description)
        {
        }

        /// <summary>
        /// Reads the contours of the file
        /// </summary>
        /// <param name="path">LMC file path</param>
        public void ReadContoursFromFile(string path)
        {
            // Each read replaces Data, dropping the contours from any earlier read.
            Data = new List<List<Point3D<double>>>();
            var contour = new List<Point3D<double>>();
            foreach (var line in File.ReadLines(path))
            {
                // A null separator splits on whitespace, and dropping empty entries lets runs of
                // spaces or tabs act as one.
                var values = line.Split((char[]?)null, System.StringSplitOptions.RemoveEmptyEntries);
                // Values past the third are ignored; any line with fewer than three values, blank
                // or not, ends the current contour.
                if (values.Length >= 3)
                {
                    // Invariant culture keeps a dot as the decimal separator whatever the machine
                    // locale. A bad number throws and leaves only the contours finished before it.
                    // Intensity is not read.
                    contour.Add(new Point3D<double>(double.Parse(values[0], CultureInfo.InvariantCulture),
                        double.Parse(values[1], CultureInfo.InvariantCulture), double.Parse(values[2], CultureInfo.InvariantCulture)));
                    continue;
                }
                // Consecutive separator lines add no empty contours.
                if (contour.Count > 0)
                    Data.Add(contour);
                contour = new List<Point3D<double>>();
            }
            // The last contour needs no trailing blank line.
            if (contour.Count > 0)
                Data.Add(contour);
        }
    }
}
