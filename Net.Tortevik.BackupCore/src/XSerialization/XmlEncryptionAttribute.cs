/*
 * Marks a property whose XML text is stored encrypted; Name selects the shared PropertyProtector
 * and also appears in its error messages.
 */
using System;

namespace Net.Tortevik.BackupCore.XSerialization
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class XmlEncryptionAttribute : Attribute
    {
        public XmlEncryptionAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}
