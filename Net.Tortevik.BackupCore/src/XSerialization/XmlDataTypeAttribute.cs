/*
 * Lets the reader create and parse a property as a given type instead of its declared type; a
 * property can carry only one.
 */
using System;

namespace Net.Tortevik.BackupCore.XSerialization
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class XmlDataTypeAttribute : Attribute
    {
        public XmlDataTypeAttribute(Type dataType)
        {
            DataType = dataType;
        }

        public Type DataType { get; private set; }
    }
}
