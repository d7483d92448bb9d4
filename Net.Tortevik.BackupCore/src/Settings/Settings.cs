using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Net.Tortevik.BackupCore.Settings
{
    /// <summary>
    /// The program's own settings (the licence key among them), kept as named strings in one XML file.
    /// </summary>
    public class Settings
    {
        private readonly Dictionary<string, string> _values;

        public Settings(string fileName)
        {
            FileName = fileName;
            _values = File.Exists(fileName)
                          ? XDocument.Load(fileName).Root.Elements("Setting")
                                     .ToDictionary(x => (string) x.Attribute("Name"), x => x.Value)
                          : new Dictionary<string, string>();
        }

        public string FileName { get; private set; }

        public string GetString(string key, string defaultValue)
        {
            string value;
            return _values.TryGetValue(key, out value) ? value : defaultValue;
        }

        /// <summary>
        /// Keeps the value under the key; a null value removes the key.
        /// </summary>
        public void SetString(string key, string value)
        {
            if (value == null)
                _values.Remove(key);
            else
                _values[key] = value;
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(FileName)));
            new XElement("Settings", _values.Select(x => new XElement("Setting", new XAttribute("Name", x.Key), x.Value)))
                .Save(FileName);
        }
    }
}
