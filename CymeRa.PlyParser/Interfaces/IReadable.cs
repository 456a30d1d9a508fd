/*
 * Contract for types that read themselves from a text stream reader.
 */
namespace CymeRa.PlyParser.Interfaces
{
    public interface IReadable
    {
        bool Read(StreamReader reader);
    }
}
