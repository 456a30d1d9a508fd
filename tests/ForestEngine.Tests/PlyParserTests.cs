/*
 * Writes small binary little-endian PLY files into a temporary directory and checks PlyParserModel
 * against them. The tests cover parsing vertices, saving a byte-identical copy, reading a header
 * with comment lines and Windows line ends, and the error text returned for broken files.
 */
using System.Text;
using CymeRa.PlyParser.Models;

namespace ForestEngine.Tests;

public class PlyParserTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new instance for each test, so each test gets its own directory, and Dispose
    /// deletes it with all its files.
    /// </summary>
    private readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    /// <summary>
    /// Each vertex record is 28 bytes: three floats for position, four bytes of colour in blue,
    /// green, red, alpha order, and three floats for the normal. This is the layout that Write
    /// emits.
    /// </summary>
    private const string Header = "format binary_little_endian 1.0\nelement vertex 2\nproperty float x\nproperty float y\nproperty float z\n" +
        "property uchar blue\nproperty uchar green\nproperty uchar red\nproperty uchar alpha\nproperty float nx\nproperty float ny\nproperty float nz\nend_header\n";

    // signature and header as text, then `records` vertex records
    private string Write(string head, int records)
    {
        var path = Path.Combine(_dir, Guid.NewGuid() + ".ply");
        using var w = new BinaryWriter(File.Create(path));
        w.Write(Encoding.ASCII.GetBytes(head));
        for (var i = 1; i <= records; i++)
        {
            // Record i holds x 1.5i, y 2i and z 3i, colours i, i+1 and i+2 with alpha 255, and the
            // normal (0, 0, 1). Record 1 is therefore (1.5, 2, 3) with colours 1, 2, 3.
            w.Write(i * 1.5f); w.Write(i * 2f); w.Write(i * 3f);
            w.Write(new[] { (byte)i, (byte)(i + 1), (byte)(i + 2), (byte)255 });
            w.Write(0f); w.Write(0f); w.Write(1f);
        }
        return path;
    }

    [Fact]
    public void ParsesVerticesAndSavesTheSameFile()
    {
        var path = Write("ply\n" + Header, 2);
        Assert.True(new PlyParserModel(path).Parse(out var ply));
        Assert.Equal(new[] { (1.5f, 2f, 3f, (byte)1, (byte)2, (byte)3, 1f), (3f, 4f, 6f, (byte)2, (byte)3, (byte)4, 1f) },
            ply!.Vertices.Select(v => (v.X, v.Y, v.Z, v.Blue, v.Green, v.Red, v.Nz)));

        var copy = Path.Combine(_dir, "copy.ply");
        Assert.True(new PlyParserModel(copy).Save(ply));
        // Saving the parsed model must reproduce the original file byte for byte, header included.
        Assert.Equal(File.ReadAllBytes(path), File.ReadAllBytes(copy));
        Assert.True(new PlyParserModel(copy).Parse(out var again));
        Assert.Equal(ply.Vertices.Select(v => (v.X, v.Y, v.Z, v.Red)), again!.Vertices.Select(v => (v.X, v.Y, v.Z, v.Red)));
    }

    [Fact]
    public void ReadsAHeaderWithCommentsAndWindowsLineEnds()
    {
        // Replace turns every line end into CRLF, including those of the comment and obj_info
        // lines that come before the standard header.
        var head = ("ply\ncomment made by the scanner\nobj_info truck 0001\n" + Header).Replace("\n", "\r\n");
        Assert.True(new PlyParserModel(Write(head, 2)).Parse(out var ply));
        Assert.Equal(new[] { (1.5f, 2f, 3f, 1f), (3f, 4f, 6f, 1f) }, ply!.Vertices.Select(v => (v.X, v.Y, v.Z, v.Nz)));
    }

    /// <summary>
    /// The cases are: a wrong signature, an unknown header line, a header that promises two
    /// vertices when only one record is written, and an ascii body. The error strings must match
    /// the parser's own text exactly, including the Russian messages.
    /// </summary>
    [Theory]
    [InlineData("plx\n" + Header, 2, "Wrong signature error")]
    [InlineData("ply\nfoo\n" + Header, 2, "Неизвестная строка заголовка: foo")]
    [InlineData("ply\n" + Header, 1, "Failed to read vertex 1")]
    [InlineData("ply\nformat ascii 1.0\nelement vertex 1\nproperty float x\nend_header\n1.5\n", 0, "Неподдерживаемый формат PLY: ascii")]
    public void RefusesBrokenFile(string head, int records, string error)
    {
        var parser = new PlyParserModel(Write(head, records));
        Assert.False(parser.Parse(out _));
        Assert.Equal(error, parser.GetError());
    }
}
