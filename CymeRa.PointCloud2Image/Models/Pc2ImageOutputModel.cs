/*
 * Holds a rendered image together with the bounding box, band heights and settings used to make
 * it. Dispose releases only the bitmap. Clone makes a copy whose bitmap, box and settings are
 * separate objects.
 */
using SkiaSharp;
using CymeRa.Math.Geometry;

namespace CymeRa.PointCloud2Image.Models;

public class Pc2ImageOutputModel : IDisposable, ICloneable
{
    public SKBitmap? Image { get; set; }
    public Range3Model? SourceRoi { get; set; }
    public int LeftRightViewHeight { get; set; }
    public int TopViewHeight { get; set; }
    public Pc2ImageSettingsModel? Settings { get; set; }

    public void Dispose()
    {
        Image?.Dispose();
    }

    /// <summary>
    /// The copy owns its own bitmap, so both the original and the copy need disposing.
    /// </summary>
    public object Clone()
    {
        SKBitmap? newImage = null;
        if (Image != null)
            newImage = Image.Copy();

        Pc2ImageSettingsModel? newSettings = null;
        if (Settings != null)
            newSettings = (Pc2ImageSettingsModel)Settings.Clone();

        Range3Model? newSourceRoi = null;
        if (SourceRoi != null)
            newSourceRoi = (Range3Model)SourceRoi.Clone();

        return new Pc2ImageOutputModel()
        {
            Image = newImage,
            SourceRoi = newSourceRoi,
            LeftRightViewHeight = LeftRightViewHeight,
            TopViewHeight = TopViewHeight,
            Settings = newSettings
        };
    }
}
