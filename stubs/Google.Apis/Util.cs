// Stand-in for the old Google API client core: the string values of enum members (the scopes).
using System;

namespace Google.Apis.Util
{
    [AttributeUsage(AttributeTargets.Field)]
    public class StringValueAttribute : Attribute
    {
        public StringValueAttribute(string text)
        {
            Text = text;
        }

        public string Text { get; private set; }
    }

    public static class Utilities
    {
        /// <summary>
        /// The text of the member's StringValue attribute.
        /// </summary>
        public static string GetStringValue(this Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            var attribute = (StringValueAttribute)Attribute.GetCustomAttribute(field, typeof (StringValueAttribute));
            return attribute.Text;
        }
    }
}
