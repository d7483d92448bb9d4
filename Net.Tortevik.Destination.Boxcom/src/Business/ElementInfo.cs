/*
 * Base for parsed remote items, holding type, id and name. They are read from JSON with
 * empty-string defaults when a field is absent, or set directly by the three-argument constructor.
 */
using System;
using Newtonsoft.Json.Linq;

namespace Net.Tortevik.Destination.Boxcom.Business
{
    public class ElementInfo
    {
        public ElementInfo(string data): this(JObject.Parse(data)){}

        public ElementInfo(JObject data)
        {
            Type = data.GetPropertyValue("type", string.Empty);
            Id = data.GetPropertyValue("id", string.Empty);
            Name = data.GetPropertyValue("name", string.Empty);
        }

        public ElementInfo(string type, string id, string name)
        {
            Type = type;
            Id = id;
            Name = name;
        }

        public string Type { get; private set; }

        public string Id { get; private set; }

        public string Name { get; private set; }
    }
}
