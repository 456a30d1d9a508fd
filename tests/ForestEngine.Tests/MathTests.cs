/*
 * Checks the CymeRa.Math helpers: Akima interpolation against a sampled sine, linear gap filling,
 * the Graham scan hull, and a region calibration round trip through an XML file. It also covers
 * angular contour normalisation and reading a text contour file. Each test builds its input inline
 * and asserts exact results or results within a stated tolerance.
 */
using System.Numerics;
using System.Xml.Serialization;
using CymeRa.Math;
using CymeRa.Math.Contours;
using CymeRa.Math.Geometry;
using CymeRa.Math.Interpolation;

namespace ForestEngine.Tests;

public class MathTests
{
    [Fact]
    public void AkimaFillsPointsOnTheCurve()
    {
        var points = Enumerable.Range(0, 21).Select(i => new Point2D<double>(i * 0.5, System.Math.Sin(i * 0.5)));
        // Twenty-one samples at spacing 0.5 cover x 0 to 10. Interpolating at step 0.25 must give
        // 41 points, both ends included, each within 0.01 of sin x.
        var result = new AkimaInterpolator().Interpolate(points, 0.25).ToList();
        Assert.Equal(Enumerable.Range(0, 41).Select(i => i * 0.25), result.Select(p => p.X));
        Assert.All(result, p => Assert.Equal(System.Math.Sin(p.X), p.Y, 0.01));
    }

    [Fact]
    public void GapFillerInterpolatesShortGapsAndStepsLongOnes()
    {
        var points = new[] { new Point2D<double>(0, 0), new Point2D<double>(13, 13), new Point2D<double>(3, 3) };
        // The points are given out of x order, but the output must come sorted at unit steps from
        // 0 to 13. The gap from 0 to 3 is 3 wide, within the limit of 5, so it is filled linearly
        // as 0, 1, 2, 3. The gap from 3 to 13 is 10 wide, so it holds 3 up to x 8 and jumps to 13
        // at x 9.
        var result = new LinearGapFiller(5).Interpolate(points).ToList();
        Assert.Equal(Enumerable.Range(0, 14).Select(x => (double)x), result.Select(p => p.X));
        Assert.Equal(new double[] { 0, 1, 2, 3, 3, 3, 3, 3, 3, 13, 13, 13, 13, 13 }, result.Select(p => p.Y));

        // X off the step grid and below zero: every step between the points is filled
        var offGrid = new LinearGapFiller(5).Interpolate([new Point2D<double>(-2.5, 0), new Point2D<double>(1.5, 4)]).ToList();
        // The filled steps are the whole numbers -2, -1, 0 and 1 between the ends, plus both
        // original ends. Y rises with slope 1, so x -2 gets 0.5.
        Assert.Equal(new[] { -2.5, -2, -1, 0, 1, 1.5 }, offGrid.Select(p => p.X));
        Assert.Equal(new[] { 0, 0.5, 1.5, 2.5, 3.5, 4 }, offGrid.Select(p => p.Y));
    }

    [Fact]
    public void ConvexHullSkipsPointsOnItsEdgesAndEndsFromAnyStart()
    {
        // On three collinear points, the middle point (1, 1) is dropped and only the two end
        // points remain.
        Assert.Equal(new Vector2[] { new(0, 1), new(2, 1) }, GrahamScan.ComputeConvexHull([new(1, 1), new(2, 1), new(0, 1)]));
        List<Vector2> square = [new(0, 1), new(0, 0), new(0, 2), new(2, 0), new(2, 2), new(1, 1), new(1, 0)];
        // The square has edge midpoints (0, 1) and (1, 0) and a centre point (1, 1). Only the four
        // corners are expected, starting at (0, 0) and going through (0, 2), (2, 2) and (2, 0).
        Assert.Equal(new Vector2[] { new(0, 0), new(0, 2), new(2, 2), new(2, 0) }, GrahamScan.ComputeConvexHull(square));
        // When a start point is passed, the expected hull begins at that point, even though (1, 1)
        // lies inside the square.
        Assert.Equal(new Vector2[] { new(1, 1), new(2, 2), new(2, 0), new(0, 0), new(0, 2) }, GrahamScan.ComputeConvexHull(square, new Vector2(1, 1)));
    }

    [Fact]
    public void CalibrationLoadsAndTransformsBothWays()
    {
        var data = new RegionCalibrationData { Internal = { U0 = 100, V0 = 50, AU = 200, AV = 200 }, Distortion = { C2 = 0.1 } };
        data.FOV.Add(new ROI { Width = 1000, Height = 1000 });
        var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
        using (var fs = File.Create(path))
            new XmlSerializer(typeof(RegionCalibrationData)).Serialize(fs, data);
        var calibration = new RegionCalibration();
        try
        {
            Assert.True(calibration.LoadFromFile(path));
        }
        finally
        {
            File.Delete(path);
        }

        var distorted = calibration.Transform(new Point2D<double>(300, 250));
        // The expected 340 agrees with scaling the offset from U0 by 1 + C2·r², where the offsets
        // are normalised by AU and AV. The point (300, 250) normalises to (1, 1), so r² is 2 and
        // the factor is 1.2, giving 100 + 200 × 1.2 = 340.
        Assert.Equal(340, distorted.X, 1e-9);
        Assert.Equal(290, distorted.Y, 1e-9);
        var back = calibration.InversedTransform(distorted);
        Assert.Equal(300, back.X, 1e-3);
        Assert.Equal(250, back.Y, 1e-3);
        // The file was deleted in the finally block, so a second load from the same path must
        // report failure.
        Assert.False(calibration.LoadFromFile(path));

        // a projective and a correction matrix that are not identity are undone too
        data.FOV[0].ProjectiveMatrix = new Matrix(new double[,] { { 2, 0.1, 5 }, { 0, 1.5, -3 }, { 0.0001, 0, 1 } });
        // The correction matrix is a rotation with cosine 0.8 and sine 0.6, plus a shift of 10 and
        // 20.
        data.CorrectionMatrix = new Matrix(new double[,] { { 0.8, -0.6, 10 }, { 0.6, 0.8, 20 }, { 0, 0, 1 } });
        using (var fs = File.Create(path))
            new XmlSerializer(typeof(RegionCalibrationData)).Serialize(fs, data);
        // The same calibration object loads again, so the new matrices must replace the values
        // from the first load.
        Assert.True(calibration.LoadFromFile(path));
        File.Delete(path);
        back = calibration.InversedTransform(calibration.Transform(new Point2D<double>(300, 250)));
        Assert.Equal(300, back.X, 1e-3);
        Assert.Equal(250, back.Y, 1e-3);
    }

    [Fact]
    public void NormalizerKeepsFarthestPointPerAngleStep()
    {
        // points every 20 degrees clockwise from straight up, on radius 10 and 5
        var contour = new[] { 10.0, 5.0 }.SelectMany(r => Enumerable.Range(0, 18).Select(i =>
            new Point3D<double>(r * System.Math.Sin(i * System.Math.PI / 9), -r * System.Math.Cos(i * System.Math.PI / 9), 1.26))).ToList();
        // The input has 36 points, 18 on each radius at 20 degree steps. Bins of 30 degrees give
        // 12 results, and the farthest point in each bin is on radius 10.
        var result = Assert.Single(new AngularContourNormalizer(30).Normalize([contour]));

        Assert.Equal(12, result.Count);
        Assert.All(result, p => Assert.Equal(10, System.Math.Sqrt(p.X * p.X + p.Y * p.Y), 1e-6));
        // A Z of 1.26 is expected back as 1.3.
        Assert.All(result, p => Assert.Equal(1.3, p.Z));
        // The angle is measured with the same convention as the input, so the results must come in
        // ascending angle order.
        var angles = result.Select(p => (System.Math.Atan2(p.X, -p.Y) * 180 / System.Math.PI + 360) % 360).ToList();
        Assert.Equal(angles.Order(), angles);
    }

    [Fact]
    public void ContourStorageReadsTheContoursOfAnLmcFile()
    {
        var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".lmc");
        // Each line holds one point as x, y and z separated by spaces. The blank line ends the
        // first contour, so two contours are expected.
        File.WriteAllText(path, "0 1 2\n3.5 4 5\n\n6 7 -8.25\n");
        var storage = new ContourStorage(1, 0, "");
        try
        {
            storage.ReadContoursFromFile(path);
        }
        finally
        {
            File.Delete(path);
        }

        Assert.Equal(new[] { new[] { (0d, 1d, 2d), (3.5, 4d, 5d) }, new[] { (6d, 7d, -8.25) } },
            storage.Data.Select(c => c.Select(p => (p.X, p.Y, p.Z)).ToArray()));
    }
}
