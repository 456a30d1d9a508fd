using System.Numerics;
using CymeRa.Math.Geometry;
using ForestEngine.Shared.Models;
using ForestEngine.Shared.Models.RoundWoodOnVehicle;
using ForestEngine.Shared.Models.Settings.RoundWoodOnVehicle;
using ForestEngine.Shared.Services.RoundWoodOnVehicle;
using PCLToolsCSharp;
using static PCLToolsCSharp.PCLToolsData;

namespace ForestEngine.Tests;

// Synthetic truck clouds in cm, as the program has them after normalisation:
// X across the truck (centred), Y up from the lowest point, Z along the truck.
public class RoundWoodTests
{
    /// <summary>
    /// Three 400 cm stacks with 30 cm gaps between them, at z 630..659 and 1060..1089.
    /// </summary>
    internal static readonly (int Min, int Max)[] Stacks = [(230, 629), (660, 1059), (1090, 1489)];

    // Side faces of a stack of logs at x = ±120 from its bed (y 150) up to 300, its ragged top at y 300.
    internal static void AddStack(List<Vector3> cloud, int zMin, int zMax, float step = 1)
    {
        for (var z = (float)zMin; z <= zMax; z += step)
        {
            // The x step is 10 - z % 5, between 6 and 10, so the top's point density changes from
            // one cm of z to the next.
            for (var x = -120; x <= 120; x += 10 - (int)z % 5) cloud.Add(new Vector3(x, 300, z));
            for (var y = 150; y < 300; y += 5)
            {
                cloud.Add(new Vector3(-120, y, z));
                cloud.Add(new Vector3(120, y, z));
            }
            // The beams at y 125 lie below the bed at y 150 and are the stack's lowest points.
            cloud.Add(new Vector3(-120, 125, z)); // side beams of the bed
            cloud.Add(new Vector3(120, 125, z));
        }
    }

    // Cabin (z 0..199) and three stacks of 4 m, stakes in the 30 cm gaps between them, the frame at y 100.
    internal static List<Vector3> Truck()
    {
        var cloud = new List<Vector3>();
        for (var z = 0; z < 1490; z++)
        {
            // The frame at y 100 runs under the cabin, the stacks and the gaps alike.
            for (var x = -120; x <= 120; x += 20) cloud.Add(new Vector3(x, 100, z));
            if (z < 200)
            {
                for (var x = -120; x <= 120; x += 10) cloud.Add(new Vector3(x, 280, z));
                for (var y = 110; y < 280; y += 5)
                {
                    cloud.Add(new Vector3(-120, y, z));
                    cloud.Add(new Vector3(120, y, z));
                }
            }
            else if (!Stacks.Any(s => s.Min <= z && z <= s.Max))
            {
                // Stakes stand at x ±125, just outside the stack faces at ±120, up to y 300
                // inclusive.
                for (var y = 110; y <= 300; y += 10)
                {
                    cloud.Add(new Vector3(-125, y, z));
                    cloud.Add(new Vector3(125, y, z));
                }
            }
        }
        foreach (var (min, max) in Stacks) AddStack(cloud, min, max);
        return cloud;
    }

    [Theory]
    [InlineData(HistogramType.PointNumber)]
    [InlineData(HistogramType.MassSum)] // the type the program starts with
    public void StackSplitterFindsTheThreeStacksBehindTheCabin(HistogramType histogramType)
    {
        var splitter = new StackSplitter(new StackSplitterSettingsModel { SplitHistogramType = histogramType });

        splitter.Split(Truck(), out var output);

        // The cabin range comes first.
        Assert.True(output.StackRanges[0].IsCabin);
        var stacks = output.StackRanges.Where(r => !r.IsCabin).ToList();
        Assert.Equal(3, stacks.Count);
        for (var i = 0; i < 3; i++)
        {
            // A found stack may start up to one gap width (30 cm) early or 1 cm late, and end
            // likewise.
            Assert.InRange(stacks[i].Min, Stacks[i].Min - 30, Stacks[i].Min + 1);
            Assert.InRange(stacks[i].Max, Stacks[i].Max - 1, Stacks[i].Max + 30);
        }
    }

    [Fact]
    public void StackSplitterOnAnEmptyCloudFindsNothing()
    {
        var splitter = new StackSplitter(new StackSplitterSettingsModel());

        // An empty cloud is not an error.
        Assert.True(splitter.Split([], out var output));
        Assert.Empty(output.StackRanges);
    }

    [Fact]
    public void StatisticalOutlierFilterRemovesAFarPoint()
    {
        // A 20 × 20 grid, 1 apart, in the plane z 0.
        var plane = Enumerable.Range(0, 400).Select(i => new point_info { x = i % 20, y = i / 20, z = 0 });
        var input = plane.Append(new point_info { x = 1000, y = 1000, z = 1000 }).ToList();
        var output = new List<point_info>();

        Assert.True(PCLFiltering.SetStatisticalOutlierFilteringInfo(new statisticaloutlier_filtering_info { neighbours_number = 8, deviation_threshold = 1 }));
        Assert.True(PCLFiltering.StatisticalOutlierFiltering(input, ref output));

        // The plane points come back in their input order.
        Assert.Equal(plane, output);

        // an empty cloud leaves no points of the call before in any output
        Assert.True(PCLFiltering.StatisticalOutlierFiltering([], ref output));
        Assert.Empty(output);
        // The list is prefilled so the test shows it is cleared.
        var normals = new List<point_feature_info> { new() };
        Assert.True(PCLFeatures.GetNormals([], ref normals));
        Assert.Empty(normals);
        // The dictionary is prefilled with the previous output so the test shows it is emptied.
        var regions = new Dictionary<uint, List<point_info>> { [0] = output };
        Assert.True(PCLSegmentation.RegionSegment([], ref regions));
        Assert.Empty(regions);
    }

    [Fact]
    public void LowerBaseCalculatorFindsTheBedOfAStack()
    {
        var stack = new List<Vector3>();
        AddStack(stack, 0, 399);
        for (var z = 400; z < 440; z++) // the load's edge: only one side in the range
            for (var y = 150; y < 180; y += 5) stack.Add(new Vector3(-120, y, z));

        new LowerBaseCalculator(new LowerBaseCalculatorSettingsModel()).Calculate(stack, out var output);

        // The bed is 150, the lowest y of the side faces. The beam points at y 125 do not pull it
        // down.
        Assert.Equal(150, output.Value, 0.5);
        // The -120 side has bars for every z 0..439, including the edge, while the +120 side has
        // them only for 0..399.
        Assert.Equal(Enumerable.Range(0, 440).Select(z => (float)z), output.MinSideHistogram.Items.Select(i => i.Value.X));
        Assert.Equal(Enumerable.Range(0, 400).Select(z => (float)z), output.MaxSideHistogram.Items.Select(i => i.Value.X));
        // one bar left after a cut normalizes to 0, not NaN
        Assert.Equal(0, Assert.Single(output.MinSideHistogram.CutByRange(new RangeModel { Min = 0, Max = 0 }).Normalize()).Value.Y);
    }

    [Fact]
    public void ConvexPerimeterHistogramSlicesAlongXAsAlongZ()
    {
        var cloud = new List<Vector3>();
        // Step 2 gives slices at z 0, 2, ..., 40.
        AddStack(cloud, 0, 40, 2);
        var alongZ = SharedGeometry.GetConvexPerimeterHistogram(cloud, Axis.Z);
        // X and Z are swapped, so slicing along X must give the same bars as along Z.
        var alongX = SharedGeometry.GetConvexPerimeterHistogram(cloud.Select(v => new Vector3(v.Z, v.Y, v.X)).ToList(), Axis.X);
        Assert.Equal(alongZ.Items.Select(i => i.Value), alongX.Items.Select(i => i.Value));
    }

    [Fact]
    public void RailRecognizerFindsTheStakesOnBothSides()
    {
        var stack = new List<Vector3>();
        for (var z = 0; z < 400; z++)
        {
            var stake = z % 200 < 10; // stakes at z 0..9 and 200..209, leaning outwards
            for (var x = -120; x <= 120; x += 10) stack.Add(new Vector3(x, 300, z));
            for (var y = 150; y < 300; y++)
            {
                // The stake leans 0.1 cm out per cm up, from 125 at y 150 to 139.9 at y 299. The
                // logs' ends stay within 117..123.
                var side = stake ? 125 + (y - 150) * 0.1f : 120 + 3 * MathF.Sin(y * 0.7f + z); // logs' ends: ragged
                // Offsets of 0, 0.01 and 0.02 must not split one layer into several.
                var zOffGrid = z + y % 3 * 0.01f; // the points of a scan line are not all at one z
                stack.Add(new Vector3(-side, y, zOffGrid));
                stack.Add(new Vector3(side, y, zOffGrid));
            }
        }

        new RailRecognizer(new RailRecognizerSettingsModel()).Recognize(stack, out var output);

        Assert.Equal(2, output.MinSideBounds.Count);
        Assert.Equal(2, output.MaxSideBounds.Count);
        // Every bound lies inside a stake's z 0..9 or 200..209.
        Assert.All(output.MinSideBounds.Concat(output.MaxSideBounds), b => Assert.True(b.Min.Z % 200 < 10 && b.Max.Z % 200 < 10));

        // a stake in the last layers of a cloud: its last layer is fitted too
        var endingOnAStake = stack.Where(v => v.Z < 210).Select(v => v with { Z = MathF.Floor(v.Z) }).ToList();
        new RailRecognizer(new RailRecognizerSettingsModel()).Recognize(endingOnAStake, out output);
        Assert.Equal(209, output.MinSideBounds[^1].Max.Z);
        Assert.Equal(209, output.MaxSideBounds[^1].Max.Z);
    }
}
