/*
 * Calibration contract: loaded from a file, it maps 2D points between ushort and double
 * coordinates, back again, in arrays, or to 3D with a position.
 */
namespace CymeRa.Math
{
  using CymeRa.Math.Geometry;

  public interface ICalibration
  {
    bool LoadFromFile(string FileName);
    Point2D<double> Transform(Point2D<ushort> point);
    Point2D<double> Transform(Point2D<double> point);
    Point2D<double> InversedTransform(Point2D<double> point);
    Point2D<ushort>[] Transform(Point2D<double>[] points);
    Point3D<double>[] Transform(double position, Point2D<ushort>[] points);
    Point2D<double>[] Transform(Point2D<ushort>[] points);
  }
}
