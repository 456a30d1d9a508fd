/*
 * Renders the three synthetic log stacks from RoundWoodTests as a left side view and checks the
 * image size and one pixel colour. It then renders a small stepped face with depth shading
 * switched on, to check the colour of the face's last column.
 */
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
        // The width spans z from the first stack's start at 230 to the last stack's end at 1489
        // inclusive, which is 1260 pixels. The height spans y from the bed beams at 125 to the
        // stack tops at 300, which is 176 pixels.
        Assert.Equal(1489 - 230 + 1, output.Image.Width);
        Assert.Equal(300 - 125 + 1, output.Image.Height);
        // Row 300 - 150 counts down from the top at y 300 to the bed at y 150, and column 0 is the
        // first stack's first layer, so this pixel must keep the points' red.
        Assert.Equal(SkiaSharp.SKColors.Red, output.Image.GetPixel(0, 300 - 150));

        // the depth shading keeps the last column's own depth: its edge stands 4 cm in front of the face behind it
        var edge = Enumerable.Range(0, 11).SelectMany(z => Enumerable.Range(0, 11).Select(y => new Vector3(z == 10 ? 0 : 4, y, z)))
            .Append(new Vector3(20, 0, 0)).Select(v => new ColoredVector3 { Vector = v, Color = Color.Red }).ToList();
        // The test cloud is an 11 by 11 grid at depth x 4 for z 0 to 9 and x 0 at z 10, plus one
        // point at x 20 that widens the depth range.
        new Pc2ImageModel(new Pc2ImageSettingsModel { SelectedLayoutFlags = SelectedLayout.Left, InversedLayoutFlags = InversedLayout.None, SmoothDepthGradient = true, UseDepthGradient = true })
            .Convert(edge, out var shaded);
        // Column 10 is the z 10 column, whose points lie at x 0 rather than 4. With shading on, it
        // must come out white.
        Assert.Equal(SkiaSharp.SKColors.White, shaded.Image!.GetPixel(10, 5));
    }
}
