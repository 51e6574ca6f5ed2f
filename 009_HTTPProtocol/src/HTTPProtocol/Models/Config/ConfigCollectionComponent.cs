/*
 * Keeps a list of T in one JSON file under root, and creates the folder when the object is built.
 * Items reads and parses the whole file on every call. InsertItem appends by reading the list,
 * adding the item and rewriting the whole file indented. Both take the same per-instance lock, so
 * two threads sharing one instance cannot lose each other's inserts.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace HTTPProtocol.Models.Config
{
    /// <summary>
    /// A list of items kept as one JSON file in a folder.
    /// </summary>
    public class ConfigCollectionComponent<T>
    {
        private readonly string _path;
        private readonly object _lock = new object();

        public ConfigCollectionComponent(string root, string fileName)
        {
            Directory.CreateDirectory(root);
            _path = Path.Combine(root, fileName);
        }

        public IEnumerable<T> Items()
        {
            lock (_lock)
            {
                // A missing file or the JSON literal null reads as an empty list.
                if (!File.Exists(_path))
                    return new List<T>();
                return JsonConvert.DeserializeObject<List<T>>(File.ReadAllText(_path)) ?? new List<T>();
            }
        }

        public void InsertItem(T item)
        {
            lock (_lock)
            {
                // Items takes the same lock again; C# locks are reentrant, so this does not
                // deadlock.
                var items = Items().ToList();
                items.Add(item);
                File.WriteAllText(_path, JsonConvert.SerializeObject(items, Formatting.Indented));
            }
        }
    }
}
