namespace CymeRa.PlyParser.Interfaces
{
    public interface IStreamWriter
    {
        bool Write(StreamWriter writer);
    }
}
