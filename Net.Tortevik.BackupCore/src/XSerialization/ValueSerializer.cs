/*
 * Produces the XML text for a simple value. Null stays null, and a DateTime uses a fixed sortable
 * pattern with no time zone or fractions. Primitives other than char are lower-cased, so true
 * becomes "true", and every other value uses ToString.
 */
using System;

namespace Net.Tortevik.BackupCore.XSerialization
{
    public static class ValueSerializer
    {
        public static string SerializeValue(object value)
        {
            if (value == null)
                return null;
            string stringValue;
            Type objectType = value.GetType();
            if (value is DateTime)
            {
                stringValue = ((DateTime) value).ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss");
            }
            else if (objectType.IsPrimitive && !(value is char))
            {
                stringValue = value.ToString().ToLower();
            }
            else
            {
                stringValue = value.ToString();
            }
            return stringValue;
        }
    }
}
