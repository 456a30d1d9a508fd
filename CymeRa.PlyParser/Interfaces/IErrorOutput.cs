/*
 * Contract for types that expose the text of their last failure.
 */
namespace CymeRa.PlyParser.Interfaces
{
    public interface IErrorOutput
    {
        string GetError();
    }
}
