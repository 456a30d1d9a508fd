/*
 * Renders a colored point cloud into one bitmap with up to three side views, stacked from top to
 * bottom as right, top and left bands. Convert takes the cloud's bounding box and projects each
 * selected half of the cloud onto an integer grid. For each cell it keeps the vertex nearest that
 * view's outer face, then rescales the kept depths of each view to a [0,1] gradient. Optional
 * smoothing runs ApplyMaximumDepthFilter on each view's map. Every pixel is then filled from the
 * map, either through GrayColor or RainbowColor (via HsvToRgb) or with the stored vertex color.
 * The Depth field is reused: it holds a rounded distance until normalization overwrites it with
 * the gradient.
 */
using CymeRa.Math.Geometry;
using SkiaSharp;
using System.Drawing;
using System.Numerics;
using System.Runtime.Versioning;

namespace CymeRa.PointCloud2Image.Models;

public class Pc2ImageModel
{
    /// <summary>
    /// Neighborhood radius for the maximum filter; 1 means a 3x3 window.
    /// </summary>
    const int DepthGradientSmoother = 1;
    /// <summary>
    /// The settings reference is read on every Convert call, so later changes to the shared
    /// instance affect later conversions.
    /// </summary>
    Pc2ImageSettingsModel _settings = new Pc2ImageSettingsModel();

    public Pc2ImageModel(Pc2ImageSettingsModel settings)
    {
        _settings = settings;
    }

    /// <summary>
    /// output is assigned first, so callers always get an object. When the list is empty or no view
    /// flag is set, it returns with Image null. Otherwise it owns the new bitmap, and Dispose on it
    /// releases the bitmap.
    /// </summary>
    public void Convert(List<ColoredVector3> vertices, out Pc2ImageOutputModel output)
    {
        output = new Pc2ImageOutputModel();
        if (!vertices.Any()) return;

        var sourceRoi = GetBoundingBox(vertices); // vertex roi in world space
        // Grid indices are rounded world offsets, so one world unit becomes one pixel, and image
        // columns count Z cells.
        int hSize = (int)System.Math.Ceiling(sourceRoi.Size.Z); // init z size
        // -1 marks an unselected view; it becomes 0 rows after the later increment.
        int lrSize = -1; // left/right view height
        if (_settings.SelectedLayoutFlags.HasFlag(SelectedLayout.Left) || _settings.SelectedLayoutFlags.HasFlag(SelectedLayout.Right))
            lrSize = (int)System.Math.Ceiling(sourceRoi.Size.Y);
        // Stays -1 when Top is not selected.
        int tSize = -1; // top view height
        if (_settings.SelectedLayoutFlags.HasFlag(SelectedLayout.Top))
            tSize = (int)System.Math.Ceiling(sourceRoi.Size.X);

        // Every key is the text "GridX:GridY" of its stored model. ApplyMaximumDepthFilter
        // rebuilds neighbor keys from those two fields, so the two must keep matching.
        Dictionary<string, Pc2ImageDepthModel> leftDepths = []; // key = roi_gridY + ":" + roi_depth
        Dictionary<string, Color> leftDepthColors = [];
        Dictionary<string, Pc2ImageDepthModel> rightDepths = []; // key = roi_gridY + ":" + roi_depth
        Dictionary<string, Color> rightDepthColors = [];
        Dictionary<string, Pc2ImageDepthModel> topDepths = []; // key = roi_gridX + ":" + roi_depth
        Dictionary<string, Color> topDepthColors = [];

        int minDepth, maxDepth;
        SKBitmap bmp;

        if(_settings.SelectedLayoutFlags.HasFlag(SelectedLayout.Left) || _settings.SelectedLayoutFlags.HasFlag(SelectedLayout.Right))
        {
            // Sorting by X first means that walking forward reaches each cell's smallest-X vertex
            // first. Walking backward reaches its largest-X vertex first.
            var verticesByX = vertices
                .OrderBy(p => p.X)
                .ThenBy(p => p.Y)
                .ThenBy(p => p.Z)
                .ToList(); // increasing y, increasing z -> depth ascending order

            minDepth = int.MaxValue;
            maxDepth = int.MinValue;
            int rMinDepth = int.MaxValue;
            int rMaxDepth = int.MinValue;
            float midX = sourceRoi.Min.X + sourceRoi.Size.X / 2;
            int vertexCount = verticesByX.Count;
            // One pass serves both views: the left view reads index i and the right view reads the
            // mirrored index.
            for (int i = 0; i < vertexCount; i++) // iterate orderedPoints increasing y, increasing z -> depth ascending order
            {
                // process left view
                if (_settings.SelectedLayoutFlags.HasFlag(SelectedLayout.Left))
                {
                    var v = verticesByX[i];
                    // Distance from the Min.X face. Math.Round rounds halves to even, so for
                    // example Min.X -5 and X -2.5 give 2.5, which becomes depth 2.
                    int depth = (int)System.Math.Round(v.X - sourceRoi.Min.X);
                    int gridX = (int)System.Math.Round(v.Y - sourceRoi.Min.Y);
                    int gridY = (int)System.Math.Round(v.Z - sourceRoi.Min.Z);

                    // Vertices exactly at midX belong to neither the left nor the right view.
                    if (v.X < midX) // use left part of image, vertex at the left lower part and new depth
                    {
                        var key = $"{gridY}:{gridX}";
                        // Only the first vertex per cell is stored, which in ascending X order is
                        // the one nearest the left face.
                        if (!leftDepths.ContainsKey(key))
                        {
                            // GridX receives the Z cell and GridY the Y cell, in the same order as
                            // the key.
                            leftDepths.Add(key, new Pc2ImageDepthModel() { GridX = gridY, GridY = gridX, Depth = depth });
                            if (depth < minDepth) minDepth = depth;
                            if (depth > maxDepth) maxDepth = depth;
                            leftDepthColors.Add(key, v.Color);
                        }
                        // Extents only grow, so every stored cell fits inside the image.
                        if (gridY > hSize) hSize = gridY;
                        if (gridX > lrSize) lrSize = gridX;
                    }
                }

                // process right view
                if (_settings.SelectedLayoutFlags.HasFlag(SelectedLayout.Right))
                {
                    // Walking from the end visits vertices in descending X, so the first one
                    // stored per cell is nearest Max.X, where depth is 0.
                    var v = verticesByX[vertexCount - 1 - i];
                    int depth = (int)System.Math.Round(sourceRoi.Max.X - v.X);
                    int gridX = (int)System.Math.Round(v.Y - sourceRoi.Min.Y);
                    int gridY = (int)System.Math.Round(v.Z - sourceRoi.Min.Z);

                    // Only the upper X half feeds the right view.
                    if (v.X > midX) // use right part of image, vertex at the right lower part and new depth
                    {
                        var key = $"{gridY}:{gridX}";
                        if (!rightDepths.ContainsKey(key))
                        {
                            rightDepths.Add(key, new Pc2ImageDepthModel() { GridX = gridY, GridY = gridX, Depth = depth });
                            // The right view has its own range, so its normalization is
                            // independent of the left view's.
                            if (depth < rMinDepth) rMinDepth = depth;
                            if (depth > rMaxDepth) rMaxDepth = depth;
                            rightDepthColors.Add(key, v.Color);
                        }
                        if (gridY > hSize) hSize = gridY;
                        if (gridX > lrSize) lrSize = gridX;
                    }
                }
            }

            // Keys are copied to a list because the values are rewritten while looping.
            foreach (var key in leftDepths.Keys.ToList())
            {
                // Stays 1, the nearest shade, when every cell has the same depth.
                float depthGradient = 1f;
                if (maxDepth > minDepth)
                {
                    // Near cells map to 1 and far cells to 0. Linear example: min 2, max 10, depth
                    // 6 gives 1 - 4/8 = 0.5. Logarithmic example: min 0, max 7, depth 4 gives log
                    // 4 / log 8 ≈ 0.67, which keeps more contrast among near cells.
                    if (_settings.DepthGradientType == DepthGradientType.Linear)
                        depthGradient = 1f - (leftDepths[key].Depth - minDepth) * 1f / (maxDepth - minDepth); // gray inverted [0f,1f] 
                    else if (_settings.DepthGradientType == DepthGradientType.Logarithmic)
                        depthGradient = (float)(System.Math.Log(maxDepth - leftDepths[key].Depth + 1f) / System.Math.Log(maxDepth - minDepth + 1)); // gray inverted [0f,1f] log
                }
                // From here on, Depth holds the gradient, not a distance.
                leftDepths[key].Depth = depthGradient;
            }

            // Same normalization as the left view, using the right view's own min and max.
            foreach (var key in rightDepths.Keys)
            {
                float depthGradient = 1f;
                if (rMaxDepth > rMinDepth)
                {
                    if (_settings.DepthGradientType == DepthGradientType.Linear)
                        depthGradient = 1f - (rightDepths[key].Depth - rMinDepth) * 1f / (rMaxDepth - rMinDepth); // gray inverted [0f,1f]
                    else if (_settings.DepthGradientType == DepthGradientType.Logarithmic)
                        depthGradient = (float)(System.Math.Log(rMaxDepth - rightDepths[key].Depth + 1f) / System.Math.Log(rMaxDepth - rMinDepth + 1)); // gray inverted [0f,1f] log
                }
                rightDepths[key].Depth = depthGradient;
            }
        }

        if (_settings.SelectedLayoutFlags.HasFlag(SelectedLayout.Top))
        {
            // Sorting by Y first and walking backward reaches each cell's largest-Y vertex first.
            var verticesByY = vertices
                .OrderBy(p => p.Y)
                .ThenBy(p => p.X)
                .ThenBy(p => p.Z)
                .ToList(); // increasing x, increasing z -> depth ascending order

            // Reusing minDepth and maxDepth is safe here because the left view's normalization has
            // already finished.
            minDepth = int.MaxValue;
            maxDepth = int.MinValue;
            float midY = sourceRoi.Min.Y + sourceRoi.Size.Y / 2;
            int vertexCount = verticesByY.Count;
            for (int i = 0; i < vertexCount; i++) // iterate orderedPoints increasing x, increasing z -> depth ascending order
            {
                // process top view
                var v = verticesByY[vertexCount - 1 - i];
                // Columns of the top band are Z cells and rows are X cells, so its key is Z:X.
                int gridX = (int)System.Math.Round(v.X - sourceRoi.Min.X);
                int depth = (int)System.Math.Round(sourceRoi.Max.Y - v.Y);
                int gridY = (int)System.Math.Round(v.Z - sourceRoi.Min.Z);

                // Only the upper Y half feeds the top view.
                if (v.Y > midY) // use top part of image, vertex at the left upper corner and new depth
                {
                    var key = $"{gridY}:{gridX}";
                    if (!topDepths.ContainsKey(key))
                    {
                        topDepths.Add(key, new Pc2ImageDepthModel() { GridX = gridY, GridY = gridX, Depth = depth });
                        if (depth < minDepth) minDepth = depth;
                        if (depth > maxDepth) maxDepth = depth;
                        topDepthColors.Add(key, v.Color);
                    }
                }
                // Unlike the left and right views, the extents grow for every vertex, not only
                // those in the upper half.
                if (gridY > hSize) hSize = gridY;
                if (gridX > tSize) tSize = gridX;
            }

            // Same normalization as the other views, using the top view's range.
            foreach (var key in topDepths.Keys)
            {
                float depthGradient = 1f;
                if (maxDepth > minDepth)
                {
                    if (_settings.DepthGradientType == DepthGradientType.Linear)
                        depthGradient = 1f - (topDepths[key].Depth - minDepth) * 1f / (maxDepth - minDepth); // gray inverted [0f,1f]
                    else if (_settings.DepthGradientType == DepthGradientType.Logarithmic)
                        depthGradient = (float)(System.Math.Log(maxDepth - topDepths[key].Depth + 1f) / System.Math.Log(maxDepth - minDepth + 1)); // gray inverted [0f,1f] log
                }
                topDepths[key].Depth = depthGradient;
            }
        }

        // process depth gardient smoothing
        if (_settings.SmoothDepthGradient)
        {
            // Empty maps are skipped because the filter's Max call throws on an empty sequence.
            // The color maps are left as they are, so cells added by the filter have no vertex
            // color.
            if (leftDepths.Any())
                leftDepths = ApplyMaximumDepthFilter(leftDepths, DepthGradientSmoother);
            if (rightDepths.Any())
                rightDepths = ApplyMaximumDepthFilter(rightDepths, DepthGradientSmoother);
            if (topDepths.Any())
                topDepths = ApplyMaximumDepthFilter(topDepths, DepthGradientSmoother);
        }
        
        // lrSize and tSize are both still -1 only when no view flag is set, so no image is made.
        if (hSize < 0 || (lrSize < 0 && tSize < 0)) return;

        // Converts a largest index into a count; for example, a largest Z cell of 4 gives a width
        // of 5. An unselected band becomes 0 rows.
        hSize++; lrSize++; tSize++; // adjust index count to size count

        // init new image
        int vCount = 1; // left and right views are overlapped
        if (_settings.SelectedLayoutFlags.HasFlag(SelectedLayout.Left) && _settings.SelectedLayoutFlags.HasFlag(SelectedLayout.Right))
            vCount = 2; // left and right views are separated
        // Example: with all three views, lrSize 11 and tSize 21, the height is 2×11 + 21 = 43.
        // Without Top, tSize adds 0.
        int vSize = vCount * lrSize + tSize;

        // The bitmap's width is the Z cells and its height is the stacked bands.
        bmp = new SKBitmap(hSize, vSize, SKColorType.Bgra8888, SKAlphaType.Premul);
        // The bitmap is handed to output, which then owns it.
        output.Image = bmp;

        // copy pixels
        unsafe // row alineation with aspect ratio of 4
        {
            // Each band advances initY by its own height, so every written row stays below vSize
            // and every column below hSize.
            byte* pixelPtr = (byte*)bmp.GetPixels();
            // Rows may be padded past hSize*4 bytes, so addressing steps by RowBytes.
            int rowBytes = bmp.RowBytes;
            // initY is the first row of the band being drawn.
            int initY = 0;

            // right view
            if (_settings.SelectedLayoutFlags.HasFlag(SelectedLayout.Right))
            {
                // The loop walks every pixel of the band, so cells with no entry get the
                // background color.
                for (int x = 0; x < hSize; x++)
                    for (int y = 0; y < lrSize; y++)
                    {
                        Color c = _settings.BackgroundColor;

                        // Row y reads cell lrSize-1-y, which puts higher cells on upper rows. With
                        // lrSize 10, row 0 reads cell 9.
                        var key = $"{x}:{lrSize - 1 - y}";
                        if (rightDepths.ContainsKey(key))
                        {
                            if (_settings.UseDepthGradient)
                            {
                                // The value was normalized to [0,1], where 1 is nearest.
                                var depthNorm = rightDepths[key].Depth; // [0f,1f]

                                // Map depth value to color
                                SKColor rColor = SKColors.White;

                                if (_settings.DepthGradientStyle == DepthGradientStyle.Spectral)
                                {
                                    rColor = RainbowColor(depthNorm);
                                }
                                else
                                {
                                    rColor = GrayColor(depthNorm);
                                }

                                // Gradient colors are always fully opaque.
                                c = Color.FromArgb(255, rColor.Red, rColor.Green, rColor.Blue);
                            }
                            else
                            {
                                // Cells added by smoothing have no color entry, so they keep the
                                // background.
                                if (rightDepthColors.TryGetValue(key, out var vertexColor)) c = vertexColor;
                            }
                        }

                        // With RightV set, the two flips cancel: cell k is written to row k of the
                        // band.
                        int yInv = _settings.InversedLayoutFlags.HasFlag(InversedLayout.RightV) ? lrSize - 1 - y : y;

                        // Example: initY 0, yInv 2, rowBytes 40 and x 3 give an offset of 2×40 +
                        // 3×4 = 92.
                        int offset = (initY + yInv) * rowBytes + x * 4; // 4 bytes in BGRA8888
                        pixelPtr[offset] = c.B;     // Blue
                        pixelPtr[offset + 1] = c.G; // Green
                        pixelPtr[offset + 2] = c.R; // Red
                        pixelPtr[offset + 3] = c.A; // Alpha
                    }
                // The next band starts directly below this one.
                initY += lrSize;
            }

            // top view
            if (_settings.SelectedLayoutFlags.HasFlag(SelectedLayout.Top))
            {
                for (int x = 0; x < hSize; x++)
                    for (int y = 0; y < tSize; y++)
                    {
                        Color c = _settings.BackgroundColor;

                        // Same flip as the right band, using tSize.
                        var key = $"{x}:{tSize - 1 - y}";
                        if (topDepths.ContainsKey(key))
                        {
                            if (_settings.UseDepthGradient)
                            {
                                var depthNorm = topDepths[key].Depth; // [0f,1f]

                                // Map depth value to color
                                SKColor rColor = SKColors.White;

                                if (_settings.DepthGradientStyle == DepthGradientStyle.Spectral)
                                {
                                    rColor = RainbowColor(depthNorm);
                                }
                                else
                                {
                                    rColor = GrayColor(depthNorm);
                                }

                                c = Color.FromArgb(255, rColor.Red, rColor.Green, rColor.Blue);
                            }
                            else
                            {
                                if (topDepthColors.TryGetValue(key, out var vertexColor)) c = vertexColor;
                            }
                        }

                        // TopV reverses the rows of the top band only.
                        int yInv = _settings.InversedLayoutFlags.HasFlag(InversedLayout.TopV) ? tSize - 1 - y : y;

                        int offset = (initY + yInv) * rowBytes + x * 4; // 4 bytes in BGRA8888
                        pixelPtr[offset] = c.B;     // Blue
                        pixelPtr[offset + 1] = c.G; // Green
                        pixelPtr[offset + 2] = c.R; // Red
                        pixelPtr[offset + 3] = c.A; // Alpha
                    }
                // The left band, if present, starts below the top band.
                initY += tSize;
            }

            // left view
            if (_settings.SelectedLayoutFlags.HasFlag(SelectedLayout.Left))
            {
                for (int x = 0; x < hSize; x++)
                    for (int y = 0; y < lrSize; y++)
                    {
                        Color c = _settings.BackgroundColor;

                        // Same flip as the right band; the left band is last, so initY is not
                        // advanced after it.
                        var key = $"{x}:{lrSize - 1 - y}";
                        if (leftDepths.ContainsKey(key))
                        {
                            if (_settings.UseDepthGradient) // use depth coloring
                            {
                                var depthNorm = leftDepths[key].Depth; // [0f,1f]

                                // Map depth value to color
                                SKColor rColor = SKColors.White;

                                if (_settings.DepthGradientStyle == DepthGradientStyle.Spectral)
                                {
                                    rColor = RainbowColor(depthNorm);
                                }
                                else
                                {
                                    rColor = GrayColor(depthNorm);
                                }

                                c = Color.FromArgb(255, rColor.Red, rColor.Green, rColor.Blue);
                            }
                            else // use vertex color
                            {
                                if (leftDepthColors.TryGetValue(key, out var vertexColor)) c = vertexColor;
                            }
                        }

                        // LeftV reverses the rows of the left band only.
                        int yInv = _settings.InversedLayoutFlags.HasFlag(InversedLayout.LeftV) ? lrSize - 1 - y : y;

                        int offset = (initY + yInv) * rowBytes + x * 4; // 4 bytes in BGRA8888
                        pixelPtr[offset] = c.B;     // Blue
                        pixelPtr[offset + 1] = c.G; // Green
                        pixelPtr[offset + 2] = c.R; // Red
                        pixelPtr[offset + 3] = c.A; // Alpha
                    }
            }

            // These fields are set only when an image is produced. The two heights are the band
            // row counts (0 for an absent band), which let callers find the band boundaries.
            output.SourceRoi = sourceRoi;
            output.LeftRightViewHeight = lrSize;
            output.TopViewHeight = tSize;
            output.Settings = _settings;
        } // end unsafe
    }

    /// <summary>
    /// An empty input gives a default Range3Model.
    /// </summary>
    private Range3Model GetBoundingBox(IEnumerable<Vector3> vertices)
    {
        Range3Model boundingBox = new Range3Model();
        if (!vertices.Any())
            return boundingBox;

        // The sentinels are replaced by the first vertex, since any real coordinate beats them.
        float maxX = float.MinValue, maxY = float.MinValue, maxZ = float.MinValue;
        float minX = float.MaxValue, minY = float.MaxValue, minZ = float.MaxValue;

        foreach (Vector3 vertex in vertices)
        {
            float x = vertex.X;
            if (maxX < x) maxX = x;
            if (minX > x) minX = x;

            float y = vertex.Y;
            if (maxY < y) maxY = y;
            if (minY > y) minY = y;

            float z = vertex.Z;
            if (maxZ < z) maxZ = z;
            if (minZ > z) minZ = z;
        }

        boundingBox.Min = new Vector3(minX, minY, minZ);
        boundingBox.Max = new Vector3(maxX, maxY, maxZ);

        return boundingBox;
    }

    /// <summary>
    /// Delegates to the Vector3 overload using each vertex's position.
    /// </summary>
    private Range3Model GetBoundingBox(IEnumerable<ColoredVector3> vertices)
    {
        Range3Model boundingBox = new Range3Model();
        if (!vertices.Any())
            return boundingBox;

        return GetBoundingBox(vertices.Select(v => v.Vector));
    }

    // Grayscale gradient: t in [0,1]
    private SKColor GrayColor(float t)
    {
        // Clamp t to [0, 1]
        t = System.Math.Clamp(t, 0f, 1f);
        // Map to grayscale from black (far) to white (near)
        return new SKColor(
            (byte)(t * 255),
            (byte)(t * 255),
            (byte)(t * 255)
        );
    }

    // Rainbow gradient: t in [0,1]
    private SKColor RainbowColor(float t)
    {
        // Clamp t to [0, 1]
        t = System.Math.Clamp(t, 0f, 1f);
        // Near points (t=1) get hue 0 and far points (t=0) get 270. For example, t=0.5 gives hue
        // 135.
        float hue = (1f - t) * 270; // Hue from 270 to 0 degrees (violet to red)

        // Convert HSV to RGB
        return HsvToRgb(hue, 1f, 1f);
    }

    private (int r, int g, int b) RgbTuple(SKColor c)
    {
        return (c.Red, c.Green, c.Blue);
    }

    /// <summary>
    /// Expects a hue in [0,360). Any hue from 300 up falls into the last branch.
    /// </summary>
    private SKColor HsvToRgb(float h, float s, float v)
    {
        float c = v * s;
        // x is the secondary channel within a 60° sector. For h 135 with s and v of 1, 135/60 % 2
        // is 0.25, so x = 1 - 0.75 = 0.25.
        float x = c * (1 - System.Math.Abs(h / 60 % 2 - 1));
        float m = v - c;
        double r = 0, g = 0, b = 0;
        // Each 60° sector assigns c and x to two of the three channels; the third stays 0.
        if (h < 60)
        {
            r = c;
            g = x;
        }
        else if (h < 120)
        {
            r = x;
            g = c;
        }
        else if (h < 180)
        {
            g = c;
            b = x;
        }
        else if (h < 240)
        {
            g = x;
            b = c;
        }
        else if (h < 300)
        {
            r = x;
            b = c;
        }
        else
        {
            r = c;
            b = x;
        }
        // m lifts all channels for lower saturation, and casting to byte truncates. For h 135 the
        // result is (0, 255, 63).
        return new SKColor((byte)((r + m) * 255), (byte)((g + m) * 255), (byte)((b + m) * 255));
    }

    /// <summary>
    /// Returns a new map covering the input cells plus a one-cell ring around them. Each value is
    /// the largest gradient in its window, so single-cell gaps get the nearest neighbor's shade.
    /// The input dictionary also gains zero-depth entries.
    /// </summary>
    private Dictionary<string, Pc2ImageDepthModel> ApplyMaximumDepthFilter(Dictionary<string, Pc2ImageDepthModel> depths, int smoother = 1)
    {
        Dictionary<string, Pc2ImageDepthModel> newDepths = new Dictionary<string, Pc2ImageDepthModel>();

        // The bounds come from the entries before padding and limit which neighbors count.
        int maxX = depths.Values.Max(v => v.GridX);
        int maxY = depths.Values.Max(v => v.GridY);

        // The first pass pads every missing neighbor with depth 0 so that the ring cells exist.
        foreach (var key in depths.Keys.ToList()) // new missing depth having 0 gradient, left right margin
        {
            var x = depths[key].GridX;
            var y = depths[key].GridY;

            for (int i = -smoother; i <= smoother; i++)
                for (int j = -smoother; j <= smoother; j++)
                {
                    int xi = x + i;
                    int yj = y + j;

                    var key2 = $"{xi}:{yj}";
                    if (!depths.ContainsKey(key2))
                        depths.Add(key2, new Pc2ImageDepthModel() { GridX = xi, GridY = yj, Depth = 0f });
                }
        }

        // The second pass iterates a snapshot, so the ring cells are filtered too. Entries added
        // during this pass do not appear in the result.
        foreach (var key in depths.Keys.ToList())
        {
            var x = depths[key].GridX;
            var y = depths[key].GridY;

            // Starting at 0 means the padded zeros never raise the maximum.
            var maxDepth = 0f;

            for (int i = -smoother; i <= smoother; i++)
                for (int j = -smoother; j <= smoother; j++)
                {
                    int xi = x + i;
                    int yj = y + j;
                    float dij = 0f;

                    var key2 = $"{xi}:{yj}";
                    // Entries missing here are added with depth 0 and, because of the snapshot,
                    // are not filtered.
                    if (depths.ContainsKey(key2))
                        dij = depths[key2].Depth;
                    else
                        depths.Add(key2, new Pc2ImageDepthModel() { GridX = xi, GridY = yj, Depth = dij });

                    // Neighbors outside the original grid extents are ignored.
                    if (xi >= 0 && xi <= maxX && yj >= 0 && yj <= maxY) // no surrounded pixels set to 0
                    {
                        if (dij > maxDepth)
                            maxDepth = dij;
                    }
                }

            // Example: a missing cell (4,4) beside (3,4) at 0.8 gets 0.8.
            newDepths[key] = new Pc2ImageDepthModel { GridX = x, GridY = y, Depth = maxDepth };
        }

        return newDepths;
    }
}
