/*
 * Contract for types that read themselves from an open file stream.
 */
namespace CymeRa.PlyParser.Interfaces
{
    public interface IFileStream
    {
        bool Read(FileStream fileStream);
    }
}
