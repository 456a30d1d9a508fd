/*
 * Reads and writes one polygon as a count byte followed by that many little-endian 32-bit vertex
 * indices, and keeps any exception's message for GetError.
 */
using CymeRa.PlyParser.Interfaces;

namespace CymeRa.PlyParser.Models
{
    public class PlyFaceModel : IBinarizedReadable, IBinarizedWriteable, IErrorOutput
    {
        private string _lastErrorText = string.Empty;
        public List<int> Indices { get; set; } = new List<int>();

        public bool Read(BinaryReader reader)
        {
            try
            {
                // This allows up to 255 indices, and a failure partway leaves Indices partly
                // filled.
                var indicesCount = reader.ReadByte();
                Indices.Clear();

                for (var i = 0; i < indicesCount; i++)
                {
                    Indices.Add(reader.ReadInt32());
                }

                return true;
            }
            catch (Exception ex)
            {
                _lastErrorText = ex.Message;
                return false;
            }
        }

        public bool Write(BinaryWriter writer)
        {
            try
            {
                // The count is cast to byte, so it wraps: 300 indices write a count of 44, yet all
                // 300 indices still follow.
                writer.Write((byte)Indices.Count);

                foreach (var index in Indices)
                {
                    writer.Write(index);
                }

                return true;
            }
            catch (Exception ex)
            {
                _lastErrorText = ex.Message;
                return false;
            }
        }

        public string GetError() => _lastErrorText ?? "";
    }
}
