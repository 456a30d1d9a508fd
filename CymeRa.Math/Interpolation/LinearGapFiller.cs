/*
 * Fills the gaps between X-sorted points with samples on a grid of multiples of step and keeps
 * every original point. Gaps with fewer steps than the constructor's threshold are filled by
 * linear interpolation. Longer gaps, or any gap when the threshold is zero or less, get a step
 * fill. Filled samples take the right-hand point's intensity.
 */
namespace CymeRa.Math.Interpolation
{
  using CymeRa.Math.Geometry;
  using System.Collections.Generic;
  using System.Linq;

  public class LinearGapFiller : IInterpolator
  {
    private int _minNoFilledNumberOfSteps;

    public IEnumerable<Point2D<double>> Interpolate(IEnumerable<Point2D<double>> inputPoints, double step = 1)
    {
      var result = new List<Point2D<double>>();
      if (inputPoints.Count() > 1)
      {
        var sortedPoints = new List<Point2D<double>>(inputPoints.OrderBy(p => p.X));
        var initialPoint = sortedPoints.FirstOrDefault();
        if (initialPoint != null)
        {
          result = new List<Point2D<double>>() { new Point2D<double>(initialPoint.X, initialPoint.Y, initialPoint.Intensity) };
          var count = sortedPoints.Count;
          for (var i = 1; i < count; i++)
          {
            var p0 = sortedPoints[i - 1];
            var p1 = sortedPoints[i];
            int numberOfMissedSteps = (int)((p1.X - p0.X) / step);
            // These are the grid points strictly between the pair. For example, step 1 with p0.X
            // 2.5 and p1.X 6.2 gives x0 3, x1 6 and 3 missed steps; with p1.X 6.0, x1 is 5, so the
            // endpoint is not repeated.
            var x0 = System.Math.Floor(p0.X / step) * step + step;
            var x1 = System.Math.Ceiling(p1.X / step) * step - step;
            if (numberOfMissedSteps < _minNoFilledNumberOfSteps && _minNoFilledNumberOfSteps > 0)
            {
              for (var x = x0; x <= x1; x += step)
              {
                var y = p0.Y + (x - p0.X) * (p1.Y - p0.Y) / (p1.X - p0.X);
                result.Add(new Point2D<double>(x, y, p1.Intensity));
              }
            }
            else
            {
              // Samples up to the gap's midpoint take p0.Y and later ones take p1.Y; in the
              // example above, 3 and 4 keep p0.Y while 5 and 6 take p1.Y.
              var halfX = (x0 + x1) / 2;
              for (var x = x0; x <= x1; x += step)
              {
                var y = p0.Y;
                if (x > halfX)
                  y = p1.Y;
                result.Add(new Point2D<double>(x, y, p1.Intensity));
              }
            }
            result.Add(new Point2D<double>(p1.X, p1.Y, p1.Intensity));
          }
        }
      }
      else
        result = new List<Point2D<double>>(inputPoints);
      return result;
    }

    public LinearGapFiller(int minNoFilledNumberOfSteps)
    {
      _minNoFilledNumberOfSteps = minNoFilledNumberOfSteps;
    }
  }
}
