// Stand-in for ALGLIB (not served by any registry): only the members ForestEngine calls.
// filterema is an exponential moving average in place; the Akima spline hands on to MathNet.Numerics.
using MathNet.Numerics.Interpolation;

public static class alglib
{
    public class spline1dinterpolant
    {
        internal IInterpolation Interpolation = null!;
    }

    public static void filterema(ref double[] x, double alpha)
    {
        for (var i = 1; i < x.Length; i++)
            x[i] = alpha * x[i] + (1 - alpha) * x[i - 1];
    }

    public static void spline1dbuildakima(double[] x, double[] y, out spline1dinterpolant c)
    {
        c = new spline1dinterpolant { Interpolation = CubicSpline.InterpolateAkima(x, y) };
    }

    public static double spline1dcalc(spline1dinterpolant c, double x)
    {
        return c.Interpolation.Interpolate(x);
    }
}
