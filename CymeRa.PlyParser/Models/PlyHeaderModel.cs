/*
 * Parses and writes the text part of a PLY header between the signature line and end_header. Read
 * takes lines from a reader already past the signature and dispatches on each line's first word:
 * format sets Format and Version, element starts a new PlyElementModel, property attaches to the
 * latest element, and comment and obj_info are skipped. Write emits the same structure without the
 * signature, which its caller writes first.
 */
using CymeRa.PlyParser.Interfaces;

namespace CymeRa.PlyParser.Models
{
    public class PlyHeaderModel : IErrorOutput, IReadable
    {
        public string Format { get; set; } = string.Empty;
        public string Version { get; set; } = string.Empty;
        public List<PlyElementModel> Elements { get; } = new List<PlyElementModel>();
        private string? _lastErrorText;

        public bool Read(StreamReader reader)
        {
            try
            {
                // Only Elements is reset; Format and Version keep earlier values until a format
                // line replaces them.
                Elements.Clear();
                string? line;
                // Lines are matched by prefix, and Split() breaks on whitespace, so a line with a
                // missing field throws IndexOutOfRangeException, which becomes the error text.
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.StartsWith("format"))
                    {
                        var parts = line.Split();

                        Format = parts[1];
                        Version = parts[2];
                    }
                    else if (line.StartsWith("element"))
                    {
                        var parts = line.Split();

                        var element = new PlyElementModel { Name = parts[1], Count = int.Parse(parts[2]) };

                        Elements.Add(element);
                    }
                    else if (line.StartsWith("property"))
                    {
                        var parts = line.Split();
                        // A property line before any element makes Elements[^1] throw, and the
                        // read ends with that error.
                        var element = Elements[^1];

                        // The line property list uchar int vertex_indices gives CountType uchar,
                        // ItemType int and Name vertex_indices.
                        if (parts[1] == "list")
                        {
                            element.Properties.Add(new PlyPropertyModel
                            {
                                Name = parts[4],
                                Type = "list",
                                CountType = parts[2],
                                ItemType = parts[3]
                            });
                        }
                        else
                        {
                            element.Properties.Add(
                                new PlyPropertyModel { Name = parts[2], Type = parts[1] });
                        }
                    }
                    else if (line.StartsWith("comment") || line.StartsWith("obj_info"))
                    {
                        // These lines are dropped, so Write does not reproduce them.
                        continue;
                    }
                    else if (line == "end_header")
                    {
                        return true;
                    }
                    else
                    {
                        // Any other line, including a blank one, fails the read.
                        _lastErrorText = "Неизвестная строка заголовка: " + line;
                        return false;
                    }
                }

                _lastErrorText = "Не найден end_header";
                return false;
            }
            catch (Exception ex)
            {
                _lastErrorText = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Sets the caller's writer to \n line endings and flushes it, so the text is on the stream
        /// before binary data follows.
        /// </summary>
        public bool Write(StreamWriter writer)
        {
            try
            {
                writer.NewLine = "\n";
                writer.WriteLine("format " + Format + " " + Version);
                foreach (var element in Elements)
                {
                    writer.WriteLine($"element {element.Name} {element.Count}");
                    foreach (var prop in element.Properties)
                    {
                        if (prop.Type == "list")
                        {
                            writer.WriteLine($"property list {prop.CountType} {prop.ItemType} {prop.Name}");
                        }
                        else
                        {
                            writer.WriteLine("property " + prop.Type + " " + prop.Name);
                        }
                    }
                }

                writer.WriteLine("end_header");
                writer.Flush();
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
