/*
 * A dense matrix of doubles stored as rows by columns, with SizeX columns and SizeY rows, readable
 * by row and column or by a row-major flat index. It converts to and from flat arrays and writes
 * itself to XML as one element per row, with one attribute per column. A new matrix is
 * zero-filled, including the default 3x3 one.
 */
namespace CymeRa.Math
{
  using CymeRa.Math.Geometry;
  using System;
  using System.Collections.Generic;
  using System.Globalization;
  using System.Text;
  using System.Xml;
  using System.Xml.Schema;
  using System.Xml.Serialization;

  public class Matrix : IXmlSerializable
  {
    private double[,] m;

    [XmlIgnore]
    public int Size => SizeX * SizeY;
    public int SizeX { get; set; }
    public int SizeY { get; set; }

    [XmlIgnore]
    public bool IsSquare => SizeX == SizeY;

    public Matrix() : this(3)
    {
    }
    public Matrix(int size) : this(size, size)
    {
    }
    public Matrix(int sizeX, int sizeY) 
    {
      m = new double[sizeY, sizeX];
      SizeX = sizeX;
      SizeY = sizeY;
    }

    public double this[int row, int column]
    {
      get
      {
        return m[row, column];
      }
      set
      {
        m[row, column] = value;
      }
    }

    /// <summary>
    /// The flat index is row-major: in a matrix 3 columns wide, index 5 is row 1, column 2.
    /// </summary>
    public double this[int index]
    {
      get
      {
        int row = index / SizeX;
        int column = index - row * SizeX;
        return m[row, column];
      }
      set
      {
        int row = index / SizeX;
        int column = index - row * SizeX;
        m[row, column] = value;
      }
    }

    /// <summary>
    /// The array becomes the storage directly, so a write through either the matrix or the array is
    /// seen by both.
    /// </summary>
    public Matrix(double[,] matrix)
    {
      this.m = matrix;
      SizeY = matrix.GetLength(0);
      SizeX = matrix.GetLength(1);
    }
    public Matrix(double[] matrix, int size) : this(matrix, size, size)
    { 
    }
    public Matrix(double[] matrix, int sizeX, int sizeY) : this(sizeX, sizeY)
    {
      Create(matrix);
    }

    /// <summary>
    /// Reads the flat array row-major, so it must hold at least SizeX*SizeY values.
    /// </summary>
    private void Create(double[] matrix)
    {
      for (int y = 0; y <= SizeY - 1; y++)
      {
        for (int x = 0; x <= SizeX - 1; x++)
        {
          m[y, x] = matrix[y * SizeX + x];
        }
      }
    }

    /// <summary>
    /// Puts ones where the row equals the column, so a non-square matrix gets a partial diagonal.
    /// </summary>
    public void SetIdentity()
    { 
      for (int y = 0; y <= SizeY - 1; y++)
      {
        for (int x = 0; x <= SizeX - 1; x++)
        {
          m[y, x] = x == y ? 1 : 0;
        }
      }
    }

    public double[] ToArray()
    {
      var result = new double[Size];
      for (int y = 0; y <= SizeY - 1; y++)
      {
        for (int x = 0; x <= SizeX - 1; x++)
        {
          result[y * SizeX + x] = m[y, x];
        }
      }
      return result;
    }

    public override string ToString()
    {
      System.Text.StringBuilder sb = new StringBuilder();
      foreach (double d in ToArray())
      {
        sb.AppendFormat("{0} ", System.Math.Round(d, 5));
      }
      return sb.ToString();
    }

    public XmlSchema GetSchema()
    {
      return null;
    }

    /// <summary>
    /// Treats every node read before one named like the wrapper element as a row, and each row's
    /// attribute count sets SizeX, so the last row fixes the width. Values are parsed by position
    /// using the invariant culture. The final Read moves past the wrapper's end tag.
    /// </summary>
    public void ReadXml(XmlReader reader)
    {
      var list = new List<double>();
      var name = reader.Name;
      SizeY = 0;
      while (reader.Read() && reader.Name != name)
      {
        SizeX = reader.AttributeCount;
        for (int x = 0; x < reader.AttributeCount; x++)
        {
          list.Add(double.Parse(reader.GetAttribute(x), CultureInfo.InvariantCulture));
        }
        SizeY++;
      }
      reader.Read();
      m = new double[SizeY, SizeX];
      Create(list.ToArray());
    }

    /// <summary>
    /// Writes rows as elements Y0, Y1 and so on, with attributes X0, X1 and so on, in the
    /// positional order ReadXml reads them back.
    /// </summary>
    public void WriteXml(XmlWriter writer)
    {
      for (int y = 0; y < SizeY; y++)
      {
        writer.WriteStartElement(string.Format("Y{0}", y));
        for (int x = 0; x < SizeX; x++)
        {
          writer.WriteAttributeString(string.Format("X{0}", x), m[y, x].ToString(CultureInfo.InvariantCulture));
        }
        writer.WriteEndElement();
      }
    }
  }
}
