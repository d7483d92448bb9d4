/*
 * Extension methods that read optional fields from a Json.NET JObject, giving a default or null
 * instead of throwing when a field is absent, empty or in the wrong form. The Box record classes
 * and ResponseChecker build their parsing on them.
 */
using System;
using Net.Tortevik.Destination.Boxcom.Resources;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;

namespace Net.Tortevik.Destination.Boxcom.Business
{
    public static class JsonExt
    {
        public static T GetPropertyValue<T>(this JObject data, String propertyName, T defValue)
        {
            JToken token = data.GetValue(propertyName);
            // Only a missing property yields defValue; a present one, even a JSON null, goes
            // through Value<T>.
            T result = token != null ? token.Value<T>() : defValue;
            return result;
        }

        public static DateTime? GetDateTimeValue(this JObject data, String propertyName)
        {
            JToken token = data.GetValue(propertyName);
            // A date that Json.NET has already read is taken as it is, keeping its kind.
            if (token != null && token.Type == JTokenType.Date)
                return token.Value<DateTime>();
            // Strings are parsed with DateTime.TryParse under the current culture, and text it
            // rejects gives null.
            String date = token != null ? token.Value<String>() : String.Empty;
            if (String.IsNullOrEmpty(date))
                return null;

            DateTime result;
            if (!DateTime.TryParse(date, out result))
                return null;

            return result;
        }

        public static int? GetIntValue(this JObject data, String propertyName)
        {
            JToken token = data.GetValue(propertyName);
            // The number is read as text and then parsed, so 42 and "42" both give 42, while 4.5
            // or a value past Int32.MaxValue gives null.
            String value = token != null ? token.Value<String>() : String.Empty;
            if (String.IsNullOrEmpty(value))
                return null;

            int result;
            if (!Int32.TryParse(value, out result))
                return null;

            return result;
        }

        public static long? GetLongValue(this JObject data, String propertyName)
        {
            JToken token = data.GetValue(propertyName);
            String value = token != null ? token.Value<String>() : String.Empty;
            if (String.IsNullOrEmpty(value))
                return null;

            long result;
            if (!Int64.TryParse(value, out result))
                return null;

            return result;
        }
    }
}
