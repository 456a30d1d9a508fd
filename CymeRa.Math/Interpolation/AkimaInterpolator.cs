/*
 * Resamples points with an alglib Akima spline, evaluated from the smallest to the largest X at
 * the given step. The last X is included only when repeated additions of step land on it exactly.
 * Fewer than two points come back as a copied list.
 */
namespace CymeRa.Math.Interpolation
{
  using CymeRa.Math.Geometry;
  using System.Collections.Generic;
  using System.Linq;

  public class AkimaInterpolator : IInterpolator
  {
    public IEnumerable<Point2D<double>> Interpolate(IEnumerable<Point2D<double>> inputPoints, double step = 1.0D)
    {
      var result = new List<Point2D<double>>();
      if (inputPoints.Count() > 1)
      {
        var x = inputPoints.Select(p => p.X).ToArray();
        var y = inputPoints.Select(p => p.Y).ToArray();
        var xMin = x.Min();
        var xMax = x.Max();
        alglib.spline1dinterpolant p;
        alglib.spline1dbuildakima(x, y, out p);
        for (var xValue = xMin; xValue <= xMax; xValue += step)
          result.Add(new Point2D<double>(xValue, alglib.spline1dcalc(p, xValue)));
      }
      else
        result = new List<Point2D<double>>(inputPoints);
      return result;
    }
  }
}
