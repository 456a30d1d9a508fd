/*
 * Settings that choose which views are rendered, which bands are flipped, and how cells are
 * colored, along with the enums for those choices. Description attributes give display text for
 * the gradient options.
 */
using System.ComponentModel;
using System.Drawing;

namespace CymeRa.PointCloud2Image.Models;

public enum DepthGradientType : int
{
    [Description("Linear")]
    Linear = 0,
    [Description("Logarithmic")]
    Logarithmic
}

public enum DepthGradientStyle : int
{
    [Description("Grayscale")]
    Grayscale = 0,
    [Description("Spectral")]
    Spectral
}

/// <summary>
/// Bits combine; with no bit set the value is 0, and Convert then makes no image.
/// </summary>
[Flags]
public enum SelectedLayout
{
    Left = 0b001,
    Top = 0b010,
    Right = 0b100,
}

/// <summary>
/// Each bit reverses the row order of one band.
/// </summary>
[Flags]
public enum InversedLayout
{
    None = 0,
    LeftV = 0x01,
    TopV = 0x02,
    RightV = 0x04,
}

public class Pc2ImageSettingsModel : ICloneable
{
    public SelectedLayout SelectedLayoutFlags { get; set; }
    public InversedLayout InversedLayoutFlags { get; set; }
    public bool UseDepthGradient { get; set; }
    public DepthGradientType DepthGradientType { get; set; }
    public DepthGradientStyle DepthGradientStyle { get; set; }
    public bool SmoothDepthGradient { get; set; }
    public Color BackgroundColor { get; set; }

    /// <summary>
    /// By default all three views are drawn, the right band is flipped, and the background is
    /// black. Gradient coloring and smoothing stay off.
    /// </summary>
    public Pc2ImageSettingsModel()
    {
        SelectedLayoutFlags = SelectedLayout.Left | SelectedLayout.Top | SelectedLayout.Right;
        InversedLayoutFlags = InversedLayout.RightV;
        BackgroundColor = Color.Black;
        DepthGradientType = DepthGradientType.Linear;
        DepthGradientStyle = DepthGradientStyle.Grayscale;
    }

    /// <summary>
    /// Copies all seven properties into a separate instance.
    /// </summary>
    public object Clone()
    {
        return new Pc2ImageSettingsModel()
        {
            SelectedLayoutFlags = SelectedLayoutFlags,
            InversedLayoutFlags = InversedLayoutFlags,
            UseDepthGradient = UseDepthGradient,
            DepthGradientType = DepthGradientType,
            DepthGradientStyle = DepthGradientStyle,
            SmoothDepthGradient = SmoothDepthGradient,
            BackgroundColor = BackgroundColor
        };
    }
}
