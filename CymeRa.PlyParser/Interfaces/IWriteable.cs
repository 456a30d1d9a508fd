/*
 * Contract for types that write themselves to a text stream writer.
 */
namespace CymeRa.PlyParser.Interfaces
{
    public interface IWriteable
    {
        bool Write(StreamWriter writer);
    }
}
