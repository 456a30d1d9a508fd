/*
 * Holds a whole PLY model and moves it between a file stream and memory. Read checks the signature
 * line and has PlyHeaderModel parse the text header, then reads binary vertex and face records in
 * the order the header lists its elements; Write does the same in reverse. The header text goes
 * through a buffered StreamReader, so Read re-scans the raw bytes to find where the binary body
 * starts before it switches to a BinaryReader on the same stream. All readers and writers leave
 * the stream open, and failures are caught and kept for GetError instead of being thrown.
 */
using CymeRa.PlyParser.Interfaces;
using System.Text;

namespace CymeRa.PlyParser.Models
{
    public class PlyDataModel : IErrorOutput, IFileStream, ICloneable
    {
        /// <summary>
        /// Read and Write set this on failure; a later successful call leaves the earlier message
        /// in place.
        /// </summary>
        private string _lastErrorText = string.Empty;
        public string Signature { get; set; } = "ply";
        public PlyHeaderModel Header { get; set; } = new PlyHeaderModel();
        /// <summary>
        /// Read appends to this list without clearing it, so reading into a model that was already
        /// used keeps the earlier vertices.
        /// </summary>
        public List<PlyVertexModel> Vertices { get; } = new List<PlyVertexModel>();
        public List<PlyFaceModel> Faces { get; } = new List<PlyFaceModel>();

        /// <summary>
        /// Returns false on the first failure. Only the element names vertex and face are accepted,
        /// and their records follow the fixed layouts of PlyVertexModel and PlyFaceModel, whatever
        /// properties the header declares.
        /// </summary>
        public bool Read(FileStream fileStream)
        {
            try
            {
                // Читаем заголовок
                using var reader = new StreamReader(fileStream, Encoding.ASCII, false, 1024, true);
                // The reader uses ASCII with no byte-order detection and leaves the stream open,
                // so disposing it does not close the caller's stream; this first line must equal
                // Signature exactly, which is "ply" by default.
                var signature = reader.ReadLine();

                if (signature != Signature)
                {
                    _lastErrorText = "Wrong signature error";
                    return false;
                }

                var headerModel = new PlyHeaderModel();
                if (!headerModel.Read(reader))
                {
                    _lastErrorText = headerModel.GetError();
                    return false;
                }
                Header = headerModel;
                // Only binary little-endian is accepted, and that matches BinaryReader, which
                // always reads little-endian.
                if (Header.Format != "binary_little_endian")
                {
                    _lastErrorText = "Неподдерживаемый формат PLY: " + Header.Format;
                    return false;
                }

                // Обеспечиваем корректную позицию после чтения заголовка
                var headerSize = CalculateHeaderSize(fileStream);
                // The StreamReader has read ahead by up to its 1024-byte buffer, so the stream
                // position is past the header; seeking to the byte after the end_header line puts
                // the binary reader on the first record.
                fileStream.Seek(headerSize, SeekOrigin.Begin);
                
                // Переходим к бинарным данным
                using var binReader = new BinaryReader(fileStream, Encoding.Default, true);

                // Читаем данные в соответствии с порядком элементов в заголовке
                foreach (var element in Header.Elements)
                {
                    // Elements are read in header order, and each Count sets how many records
                    // follow. The BinaryReader's encoding never comes into play because only
                    // numbers are read.
                    if (element.Name == "vertex")
                    {
                        // BoundedCapacity keeps a huge declared count from reserving more slots
                        // than the remaining bytes could fill.
                        Vertices.EnsureCapacity(BoundedCapacity(fileStream, element.Count, VertexRecordSize));
                        for (var i = 0; i < element.Count; i++)
                        {
                            var vertex = new PlyVertexModel();
                            if (!vertex.Read(binReader))
                            {
                                _lastErrorText = $"Failed to read vertex {i}";
                                return false;
                            }
                            Vertices.Add(vertex);
                        }
                    }
                    else if (element.Name == "face")
                    {
                        // A face takes at least its one count byte, so the bound uses one byte per
                        // record.
                        Faces.EnsureCapacity(BoundedCapacity(fileStream, element.Count, MinFaceRecordSize));
                        for (var i = 0; i < element.Count; i++)
                        {
                            var face = new PlyFaceModel();
                            if (!face.Read(binReader))
                            {
                                _lastErrorText = $"Failed to read face {i}";
                                return false;
                            }
                            Faces.Add(face);
                        }
                    }
                    else
                    {
                        // Any other element stops the read, because nothing here can read or skip
                        // its records.
                        _lastErrorText = "Неизвестный элемент PLY: " + element.Name;
                        return false;
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                // Exceptions raised here, and not inside the header or record readers, become the
                // error text; records added before the failure stay in the lists.
                _lastErrorText = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Writes the signature and text header with \n line endings, then the binary records for
        /// each element the header lists. Header counts are written as stored and are not checked
        /// against Vertices.Count or Faces.Count, so the caller must keep them equal for Read to
        /// parse the result.
        /// </summary>
        public bool Write(FileStream fileStream)
        {
            try
            {
                // 1) Пишем заголовок с NewLine = "\n"
                using var writer = new StreamWriter(fileStream, Encoding.ASCII, 1024, true) 
                { 
                    NewLine = "\n" 
                };
                
                writer.WriteLine(Signature);

                // When this check fails, the signature is already in the writer's buffer, and it
                // reaches the stream when the writer is disposed.
                if (Header == null)
                {
                    _lastErrorText = "Header is null";
                    return false;
                }

                if (!Header.Write(writer))
                {
                    _lastErrorText = "Failed to write header";
                    return false;
                }
                // The text must be flushed before binary bytes go straight to the stream, or the
                // header and the records would land out of order.
                writer.Flush();

                // 2) Пишем бинарные данные
                using var binWriter = new BinaryWriter(fileStream, Encoding.Default, true);

                // Пишем данные в соответствии с порядком элементов в заголовке
                foreach (var element in Header.Elements)
                {
                    // A vertex element writes the whole Vertices list, whatever its Count.
                    if (element.Name == "vertex")
                    {
                        foreach (var vertex in Vertices)
                        {
                            if (!vertex.Write(binWriter))
                            {
                                _lastErrorText = "Failed to write vertex";
                                return false;
                            }
                        }
                    }
                    else if (element.Name == "face")
                    {
                        foreach (var face in Faces)
                        {
                            if (!face.Write(binWriter))
                            {
                                _lastErrorText = "Failed to write face";
                                return false;
                            }
                        }
                    }
                    else
                    {
                        _lastErrorText = "Unknown PLY element: " + element.Name;
                        return false;
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                _lastErrorText = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Three floats, four colour bytes and three more floats make 12 + 4 + 12 = 28 bytes, which
        /// matches PlyVertexModel.
        /// </summary>
        private const int VertexRecordSize = 28;
        private const int MinFaceRecordSize = 1;

        /// <summary>
        /// Caps a pre-allocation at the number of whole records left in the stream. For example, a
        /// count of 1000000 with 2800 bytes remaining and 28-byte records gives 100. The result
        /// never exceeds count, so the cast to int cannot overflow.
        /// </summary>
        private static int BoundedCapacity(FileStream fileStream, int count, int recordSize)
        {
            var remaining = Math.Max(0L, fileStream.Length - fileStream.Position);
            return (int)Math.Min(count, remaining / recordSize);
        }

        // Размер заголовка в файле: до конца строки end_header, с её переводом строки (\n или \r\n)
        private static long CalculateHeaderSize(FileStream fileStream)
        {
            // Collects each line from byte 0 and compares it to end_header after trimming a
            // trailing \r, then returns the position after that line's \n. For example, it returns
            // 71 when end_header's \n sits at byte 70. With no such line, the loop runs to the end
            // and the stream length is returned.
            fileStream.Seek(0, SeekOrigin.Begin);
            var lineBuilder = new StringBuilder();
            int b;
            while ((b = fileStream.ReadByte()) != -1)
            {
                if (b != '\n')
                {
                    lineBuilder.Append((char)b);
                }
                else if (lineBuilder.ToString().TrimEnd('\r') == "end_header")
                {
                    break;
                }
                else
                {
                    lineBuilder.Clear();
                }
            }
            return fileStream.Position;
        }

        /// <summary>
        /// New lists are built, but the Header, vertex and face objects are shared, so a change
        /// through the copy also shows in the original; the error text is not copied.
        /// </summary>
        public object Clone()
        {
            var data = new PlyDataModel();
            
            data.Signature = Signature;
            data.Header = Header;
            
            foreach(var vertex in Vertices)
                data.Vertices.Add(vertex);
            foreach(var face in Faces)
                data.Faces.Add(face);
            
            return data;
        }

        public string GetError() => _lastErrorText ?? "";
    }
}
