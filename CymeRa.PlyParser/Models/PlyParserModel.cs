/*
 * Binds a file path to load and save operations. Parse opens the file read-only and fills a new
 * PlyDataModel, and Save recreates the file and writes a model; each copies the model's error text
 * on failure.
 */
using CymeRa.PlyParser.Interfaces;

namespace CymeRa.PlyParser.Models
{
    public class PlyParserModel : IErrorOutput
    {
        private readonly string _path;
        private string _lastErrorText = string.Empty;

        public PlyParserModel(string path)
        {
            _path = path;
        }

        public bool Parse(out PlyDataModel? ply)
        {
            var result = true;
            // Exceptions from File.Open, such as one for a missing file, are not caught and reach
            // the caller.
            using var fs = File.Open(_path, FileMode.Open, FileAccess.Read);
        
            ply = new PlyDataModel();
            if (!ply.Read(fs))
            {
                _lastErrorText = ply.GetError();
                result = false;
            }
        
            return result;
        }

        public bool Save(PlyDataModel ply)
        {
            var result = true;
            using var fs = File.Open(_path, FileMode.Create, FileAccess.Write);
            if (!ply.Write(fs))
            {
                _lastErrorText = ply.GetError();
                result = false;
            }
            return result;
        }

        public string GetError() => _lastErrorText ?? "";
    }
}
