/*
 * Declares an interpolator mapping 2D input points to output points at a given step.
 */
namespace CymeRa.Math.Interpolation
{
  using CymeRa.Math.Geometry;
  using System.Collections.Generic;

  public interface IInterpolator
  {
    IEnumerable<Point2D<double>> Interpolate(IEnumerable<Point2D<double>> inputPoints, double step = 1.0D);
  }
}
