/*
 * Contract for types that fill themselves from a binary reader and report success.
 */
namespace CymeRa.PlyParser.Interfaces
{
    public interface IBinarizedReadable
    {
        bool Read(BinaryReader reader);
    }
}
