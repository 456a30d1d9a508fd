/*
 * One header element: its name, record count and declared properties, filled by PlyHeaderModel.
 */
namespace CymeRa.PlyParser.Models
{
    public class PlyElementModel
    {
        public string Name { get; set; } = string.Empty;
        public int Count { get; set; }
        public List<PlyPropertyModel> Properties { get; } = new List<PlyPropertyModel>();
    }
}
