using System.IO;
using Newtonsoft.Json;

namespace HTTPProtocol.Models.Config
{
    /// <summary>
    /// One object kept as a JSON file in a config folder.
    /// </summary>
    public class ConfigComponent<T>
    {
        private readonly string _path;

        public ConfigComponent(string root, string fileName)
        {
            _path = Path.Combine(root, fileName);
        }

        /// <summary>
        /// The object in the file, or the type's default while there is no file.
        /// </summary>
        public T Item()
        {
            return File.Exists(_path) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(_path)) : default;
        }
    }
}
