/*
 * Maps sensor points to calibrated coordinates using data loaded from an XML file. The steps are
 * normalization by U0, V0, AU and AV, a polynomial distortion model, the projective matrix of the
 * region containing the source point, and a final correction matrix. InversedTransform runs these
 * steps backwards: it solves the distortion iteratively and tries each region until the recovered
 * point falls inside it. The classes below are XML-serializable holders for these parameters, each
 * with a one-line ToString summary.
 */
namespace CymeRa.Math
{
  using CymeRa.Math.Geometry;
  using System;
  using System.IO;
  using System.Xml.Serialization;

  public class RegionCalibration : ICalibration
  {
    private RegionCalibrationData _calibration;

    public RegionCalibration()
    {
      _calibration = new RegionCalibrationData();
    }
    /// <summary>
    /// Returns false and keeps the current calibration when the file is missing, unreadable or
    /// fails to deserialize, since every exception here is swallowed.
    /// </summary>
    public bool LoadFromFile(string FileName)
    {
      RegionCalibrationData calibrationData = null;
      if (File.Exists(FileName))
      {
        try
        {
          XmlSerializer Serializer = new XmlSerializer(typeof(RegionCalibrationData));
          using (FileStream fs = new FileStream(FileName, FileMode.Open, FileAccess.Read))
          {
            calibrationData = Serializer.Deserialize(fs) as RegionCalibrationData;
          }
        }
        catch { }
      }

      bool result = false;
      if (calibrationData != null)
      {
        _calibration = calibrationData;
        result = true;
      }
      return result;
    }

    /// <summary>
    /// Raw sensor points have Y halved before transforming, e.g. (100, 300) becomes (100.0, 150.0),
    /// and region bounds are then tested against the halved value.
    /// </summary>
    public Point2D<double> Transform(Point2D<ushort> point)
    {
      return this.Transform(new Point2D<double>(point.X, point.Y / 2D));
    }

    public Point2D<double> Transform(Point2D<double> point)
    {
      if (_calibration == null)
        return point;

      // Subtracts U0 and V0 and divides by AU and AV, so the distortion polynomial works on
      // normalized values.
      Point2D<double> pt = new Point2D<double>((point.X - _calibration.Internal.U0) / _calibration.Internal.AU, 
                                               (point.Y - _calibration.Internal.V0) / _calibration.Internal.AV);
      double x = pt.X;
      double y = pt.Y;
      double xy = x * y;
      double xx = x * x;
      double yy = y * y;
      double rr = xx + yy;
      double rrrr = rr * rr;
      double xy2 = xy + xy;
      // The radial terms scale the point by C2*r² + C4*r⁴, and K1 and K2 add cross terms. For
      // example, with only C2 = 0.1, (1, 0) has r² 1 and moves to (1.1, 0).
      pt = new Point2D<double>(x + x * (_calibration.Distortion.C2 * rr + _calibration.Distortion.C4 * rrrr) + _calibration.Distortion.K1 * xy2 + _calibration.Distortion.K2 * (rr + xx + xx),
                               y + y * (_calibration.Distortion.C2 * rr + _calibration.Distortion.C4 * rrrr) + _calibration.Distortion.K2 * xy2 + _calibration.Distortion.K1 * (rr + yy + yy));

      pt = new Point2D<double>(pt.X * _calibration.Internal.AU + _calibration.Internal.U0, 
                               pt.Y * _calibration.Internal.AV + _calibration.Internal.V0);

      Matrix m = new Matrix();
      // The first region whose bounds, edges included, hold the original input point supplies the
      // projective matrix; later overlapping regions are not consulted.
      foreach (var roi in _calibration.FOV)
      {
        if (point.X >= roi.Left && point.X <= roi.Left + roi.Width &&
            point.Y >= roi.Top && point.Y <= roi.Top + roi.Height)
        {
          m = roi.ProjectiveMatrix;
          break;
        }
      }
      // Homogeneous divide: the third row gives the scale that both coordinates are divided by.
      x = pt.X * m[2, 0] + pt.Y * m[2, 1] + m[2, 2];
      Point2D<double> ptRes = new Point2D<double>();
      ptRes.X = (pt.X * m[0, 0] + pt.Y * m[0, 1] + m[0, 2]) / x;
      ptRes.Y = (pt.X * m[1, 0] + pt.Y * m[1, 1] + m[1, 2]) / x;

      // The correction matrix is applied after the region matrix, using the same divide.
      m = _calibration.CorrectionMatrix;
      x = ptRes.X * m[2, 0] + ptRes.Y * m[2, 1] + m[2, 2];
      return new Point2D<double>((ptRes.X * m[0, 0] + ptRes.Y * m[0, 1] + m[0, 2]) / x, (ptRes.X * m[1, 0] + ptRes.Y * m[1, 1] + m[1, 2]) / x);
    }

    public Point2D<double> InversedTransform(Point2D<double> point)
    {
      if (_calibration == null)
        return point;

      // Transform applies the correction matrix last and the ROI's projective matrix before it, choosing the ROI by the source point:
      // undo them in reverse order and keep the ROI whose source point falls inside it
      Point2D<double> corrected = Project(Adjugate(_calibration.CorrectionMatrix), point);
      // With no regions, the point is returned as it stands once the correction is undone.
      Point2D<double> allowedPoint = corrected;
      foreach (var roi in _calibration.FOV)
      {
        Point2D<double> pt = Project(Adjugate(roi.ProjectiveMatrix), corrected);
        allowedPoint = new Point2D<double>((pt.X - _calibration.Internal.U0) / _calibration.Internal.AU,
                                                 (pt.Y - _calibration.Internal.V0) / _calibration.Internal.AV);

        double x0 = allowedPoint.X;
        double y0 = allowedPoint.Y;
        double x = x0;
        double y = y0;
        double xy, xx, yy, rr, rrrr, xy2;
        // Inverts the distortion by fixed-point iteration. The forward model is x0 = x + d(x), so
        // x starts at x0 and is repeatedly set to x0 - d(x), a fixed 32 times with no convergence
        // test.
        for (int i = 32; i > 0; i--)
        {
          xy = x * y;
          xx = x * x;
          yy = y * y;
          rr = xx + yy;
          rrrr = rr * rr;
          xy2 = xy + xy;
          x = x0 - x * (_calibration.Distortion.C2 * rr + _calibration.Distortion.C4 * rrrr) - _calibration.Distortion.K1 * xy2 - _calibration.Distortion.K2 * (rr + xx + xx);
          y = y0 - y * (_calibration.Distortion.C2 * rr + _calibration.Distortion.C4 * rrrr) - _calibration.Distortion.K2 * xy2 - _calibration.Distortion.K1 * (rr + yy + yy);
        }

        allowedPoint = new Point2D<double>(x * _calibration.Internal.AU + _calibration.Internal.U0, y * _calibration.Internal.AV + _calibration.Internal.V0);

        if (allowedPoint.X >= roi.Left && allowedPoint.X <= roi.Left + roi.Width &&
            allowedPoint.Y >= roi.Top && allowedPoint.Y <= roi.Top + roi.Height)
        {
          break;
        }
      }
      return allowedPoint;
    }

    /// <summary>
    /// Applies a 3x3 matrix to the point in homogeneous coordinates and divides by the third
    /// component.
    /// </summary>
    private static Point2D<double> Project(Matrix m, Point2D<double> point)
    {
      double z = point.X * m[2, 0] + point.Y * m[2, 1] + m[2, 2];
      return new Point2D<double>((point.X * m[0, 0] + point.Y * m[0, 1] + m[0, 2]) / z, (point.X * m[1, 0] + point.Y * m[1, 1] + m[1, 2]) / z);
    }

    // the inverse of a 3x3 matrix up to its scale, which a projective transform divides out
    private static Matrix Adjugate(Matrix m)
    {
      // Stores transposed cofactors, and the cyclic indices carry the cofactor signs of a 3x3
      // matrix; e.g. entry [0,0] is m[1,1]*m[2,2] - m[1,2]*m[2,1].
      Matrix result = new Matrix();
      for (int i = 0; i < 3; i++)
        for (int j = 0; j < 3; j++)
          result[j, i] = m[(i + 1) % 3, (j + 1) % 3] * m[(i + 2) % 3, (j + 2) % 3] - m[(i + 1) % 3, (j + 2) % 3] * m[(i + 2) % 3, (j + 1) % 3];
      return result;
    }

    public Point2D<ushort>[] Transform(Point2D<double>[] points)
    {
      Point2D<ushort>[] result = new Point2D<ushort>[points.Length];
      for (int i = 0; i < points.Length; i++)
      {
        Point2D<double> pt = Transform(points[i]);
        // Coordinates are cast to ushort, which drops the fractional part.
        result[i] = new Point2D<ushort>((ushort)pt.X, (ushort)pt.Y);
      }
      return result;
    }

    public Point3D<double>[] Transform(double position, Point2D<ushort>[] points)
    {
      Point3D<double>[] result = new Point3D<double>[points.Length];
      for (int i = 0; i < points.Length; i++)
      {
        Point2D<double> pt = Transform(points[i]);
        // position is passed as the third constructor argument, next to the transformed X and Y.
        result[i] = new Point3D<double>(pt.X, pt.Y, position);
      }
      return result;
    }

    public Point2D<double>[] Transform(Point2D<ushort>[] points)
    {
      Point2D<double>[] result = new Point2D<double>[points.Length];
      for (int i = 0; i < points.Length; i++)
      {
        result[i] = Transform(points[i]);
      }
      return result;
    }
  }

  [XmlRoot("RegionCalibrationData")]
  public class RegionCalibrationData
  {
    /// <summary>
    /// The defaults are unit AU and AV, zero offsets and distortion, an identity correction matrix
    /// and an empty FOV.
    /// </summary>
    public RegionCalibrationData()
    {
      Distortion = new Distortion();
      Internal = new Internal();
      FOV = new FOV();
      Internal.AU = 1.0;
      Internal.AV = 1.0;
      CorrectionMatrix = new Matrix(3);
      CorrectionMatrix[2, 2] = 1;
      CorrectionMatrix[0, 0] = 1;
      CorrectionMatrix[1, 1] = 1;
    }
    public Distortion Distortion { get; set; }
    public Internal Internal { get; set; }
    public FOV FOV { get; set; }
    public Matrix CorrectionMatrix { get; set; }
  }

  /// <summary>
  /// ExpandableObjectConverter lets a property grid expand the object, and XmlAttribute stores each
  /// coefficient as an attribute.
  /// </summary>
  [System.ComponentModel.TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
  public class Distortion
  {
    [XmlAttribute]
    public double C2 { get; set; }
    [XmlAttribute]
    public double C4 { get; set; }
    [XmlAttribute]
    public double K1 { get; set; }
    [XmlAttribute]
    public double K2 { get; set; }

    public override string ToString()
    {
      return $"C2={C2}, C4={C4}, K1={K1}, K2={K2}";
    }
  }

  [System.ComponentModel.TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
  public class Internal
  {
    [XmlAttribute]
    public double U0 { get; set; }
    [XmlAttribute]
    public double V0 { get; set; }
    [XmlAttribute]
    public double AU { get; set; }
    [XmlAttribute]
    public double AV { get; set; }

    public override string ToString()
    {
      return $"U0={U0}, V0={V0}, AU={AU}, AV={AV}";
    }
  }

  /// <summary>
  /// A list of regions that both transforms search in order.
  /// </summary>
  [System.ComponentModel.TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
  public class FOV : System.Collections.Generic.List<ROI>
  {
    [XmlAttribute]
    public int Rows { get; set; }
    [XmlAttribute]
    public int Cols { get; set; }

    public FOV() : base()
    {
      Rows = 0;
      Cols = 0;
    }
    public override string ToString()
    {
      return $"Rows={Rows}, Cols={Cols}";
    }
  }

  [System.ComponentModel.TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
  public class ROI
  {
    /// <summary>
    /// A default region is empty, sits at the origin and has an identity projective matrix.
    /// </summary>
    public ROI()
    {
      Width = 0;
      Height = 0;
      Left = 0;
      Top = 0;
      ProjectiveMatrix = new Matrix(3);
      ProjectiveMatrix[2, 2] = 1;
      ProjectiveMatrix[0, 0] = 1;
      ProjectiveMatrix[1, 1] = 1;
    }
    /// <summary>
    /// This constructor keeps the given matrix reference rather than copying it.
    /// </summary>
    public ROI(int width, int height, int left, int top, Matrix projectiveMatrix)
    {
      Width = width;
      Height = height;
      Left = left;
      Top = top;
      ProjectiveMatrix = projectiveMatrix;
    }
    [XmlAttribute(AttributeName = "W")]
    public int Width { get; set; }
    [XmlAttribute(AttributeName = "H")]
    public int Height { get; set; }
    [XmlAttribute(AttributeName = "L")]
    public int Left { get; set; }
    [XmlAttribute(AttributeName = "T")]
    public int Top { get; set; }
    public Matrix ProjectiveMatrix { get; set; }

    public override string ToString()
    {
      return $"W={Width}, H={Height}, L={Left}, T={Top}";
    }
  }
}
