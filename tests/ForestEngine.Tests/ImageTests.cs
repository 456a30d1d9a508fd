using System.Drawing;
using System.Numerics;
using CymeRa.Math.Geometry;
using CymeRa.PointCloud2Image.Models;

namespace ForestEngine.Tests;

public class ImageTests
{
    [Fact]
    public void Pc2ImageModelDrawsTheSmoothedSideViewOfTheCloudAtItsSize()
    {
        var cloud = new List<ColoredVector3>();
        foreach (var (min, max) in RoundWoodTests.Stacks)
        {
            var stack = new List<Vector3>();
            RoundWoodTests.AddStack(stack, min, max);
            cloud.AddRange(stack.Select(v => new ColoredVector3 { Vector = v, Color = Color.Red }));
        }
        var model = new Pc2ImageModel(new Pc2ImageSettingsModel { SelectedLayoutFlags = SelectedLayout.Left, InversedLayoutFlags = InversedLayout.None, SmoothDepthGradient = true }); // as the program draws a PLY cloud

        model.Convert(cloud, out var output);

        Assert.NotNull(output.Image);
        Assert.Equal(1489 - 230 + 1, output.Image.Width);
        Assert.Equal(300 - 125 + 1, output.Image.Height);
        Assert.Equal(SkiaSharp.SKColors.Red, output.Image.GetPixel(0, 300 - 150));
    }
}
