namespace CymeRa.PlyParser.Interfaces
{
    public interface IStreamReader
    {
        bool Read(StreamReader reader);
    }
}
