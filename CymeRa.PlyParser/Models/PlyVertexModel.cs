/*
 * Reads and writes one vertex as a fixed 28-byte little-endian record: position floats, then blue,
 * green, red and alpha bytes, then normal floats. The header's property list is never consulted,
 * so only files whose vertex properties match this order and these types are read correctly.
 */
using CymeRa.PlyParser.Interfaces;

namespace CymeRa.PlyParser.Models
{
    public class PlyVertexModel : IBinarizedReadable, IBinarizedWriteable, IErrorOutput
    {
        private string? _lastErrorText;
        
        // Координаты вершины
        public float X { get; set; }
        public float Y { get; set; }
        public float Z { get; set; }
        
        // Цвет вершины
        public byte Blue { get; set; }
        public byte Green { get; set; }
        public byte Red { get; set; }
        public byte Alpha { get; set; }
        
        // Нормали вершины
        public float Nx { get; set; }
        public float Ny { get; set; }
        public float Nz { get; set; }

        /// <summary>
        /// A failure partway leaves the fields read so far updated; a stream that ends after 12
        /// bytes keeps the new X, Y and Z.
        /// </summary>
        public bool Read(BinaryReader reader)
        {
            try
            {
                X = reader.ReadSingle();
                Y = reader.ReadSingle();
                Z = reader.ReadSingle();
                Blue = reader.ReadByte();
                Green = reader.ReadByte();
                Red = reader.ReadByte();
                Alpha = reader.ReadByte();
                Nx = reader.ReadSingle();
                Ny = reader.ReadSingle();
                Nz = reader.ReadSingle();
                return true;
            }
            catch (Exception e)
            {
                _lastErrorText = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Fields are written in the order Read expects, so changing one order without the other
        /// breaks round trips.
        /// </summary>
        public bool Write(BinaryWriter writer)
        {
            try
            {
                writer.Write(X);
                writer.Write(Y);
                writer.Write(Z);
                writer.Write(Blue);
                writer.Write(Green);
                writer.Write(Red);
                writer.Write(Alpha);
                writer.Write(Nx);
                writer.Write(Ny);
                writer.Write(Nz);
                return true;
            }
            catch (Exception e)
            {
                _lastErrorText = e.Message;
                return false;
            }
        }
        
        public string GetError() => _lastErrorText ?? "";
    }
}
