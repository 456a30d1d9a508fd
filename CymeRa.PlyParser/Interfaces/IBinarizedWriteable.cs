/*
 * Contract for types that write themselves to a binary writer and report success.
 */
namespace CymeRa.PlyParser.Interfaces
{
    public interface IBinarizedWriteable
    {
        bool Write(BinaryWriter writer);
    }
}
