/*
 * One grid cell of a projected view, holding its depth and later its gradient value.
 */
namespace CymeRa.PointCloud2Image.Models;

public class Pc2ImageDepthModel
{
    public int GridX { get; set; }
    public int GridY { get; set; }
    public float Depth { get; set; }
}
