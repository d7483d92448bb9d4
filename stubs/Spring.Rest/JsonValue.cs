// Replacement for Spring.Rest's JSON value (Spring.Json): reads the JSON answers of the Dropbox
// replacement, through Newtonsoft.Json.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Spring.Json
{
    public class JsonValue
    {
        private readonly JToken _token;

        private JsonValue(JToken token)
        {
            _token = token;
        }

        public static JsonValue Parse(string json)
        {
            return new JsonValue(JToken.Parse(json));
        }

        public bool ContainsName(string name)
        {
            var obj = _token as JObject;
            return obj != null && obj[name] != null && obj[name].Type != JTokenType.Null;
        }

        public T GetValue<T>(string name)
        {
            return ContainsName(name) ? _token[name].ToObject<T>() : default(T);
        }

        /// <summary>The items of this array, or of the array under the name.</summary>
        public IList<JsonValue> GetValues(string name = null)
        {
            var array = (name == null ? _token : _token[name]) as JArray;
            return array == null ? new List<JsonValue>() : array.Select(x => new JsonValue(x)).ToList();
        }
    }
}
