/*
 * Builds a synthetic chip-truck cloud in centimetres and checks that TrailerSplitter, using a
 * point-count histogram, reports exactly two z ranges. The first range is the truck body and the
 * second is the trailer, and the boundary between them must fall inside the drawbar gap.
 */
using System.Numerics;
using ForestEngine.Shared.Models;
using ForestEngine.Shared.Models.Settings.ChipsWoodOnVehicle;
using ForestEngine.Shared.Services.ChipsWoodOnVehicle;

namespace ForestEngine.Tests;

public class ChipsWoodTests
{
    [Fact]
    public void TrailerSplitterSeparatesTheTruckBodyFromTheTrailer()
    {
        // Chip boxes in cm: the truck's z 0..899 and the trailer's z 1000..2199, the drawbar between them.
        var cloud = new List<Vector3>();
        for (var z = 0; z < 2200; z++)
        {
            // Each box layer has 85 points: a roof row of 25 at y 300 and two side walls of 30
            // each. Each drawbar layer from z 900 to 999 has only a centre column of 19, so the
            // count per layer drops sharply across the gap.
            if (z < 900 || z >= 1000)
            {
                for (var x = -120; x <= 120; x += 10) cloud.Add(new Vector3(x, 300, z));
                for (var y = 0; y < 300; y += 10)
                {
                    cloud.Add(new Vector3(-120, y, z));
                    cloud.Add(new Vector3(120, y, z));
                }
            }
            else
                for (var y = 110; y < 300; y += 10) cloud.Add(new Vector3(0, y, z));
        }
        var splitter = new TrailerSplitter(new TrailerSplitterSettingsModel { SplitHistogramType = HistogramType.PointNumber });

        splitter.Split(cloud, out var output);

        Assert.Equal(2, output.Ranges.Count);
        // The split may land anywhere in the drawbar gap, so both range ends are checked against
        // the gap's bounds and not against a single value.
        Assert.InRange(output.Ranges[0].Max, 899, 999);
        Assert.InRange(output.Ranges[1].Min, 900, 1000);
        Assert.Equal(2199, output.Ranges[1].Max);
    }
}
