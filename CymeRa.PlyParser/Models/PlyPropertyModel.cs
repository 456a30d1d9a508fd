/*
 * One declared property; list properties also carry the types of their count and items.
 */
namespace CymeRa.PlyParser.Models
{
    public class PlyPropertyModel
    {
        public string Name { get; set; } = string.Empty;
        public string Type { get; set; } = string.Empty;
        public string? CountType { get; set; }
        public string? ItemType { get; set; }

        // Свойство для определения списочных свойств
        public bool IsList => CountType != null;
    }
}
