/*
 * Writes an object graph as XML, mirroring the reader. The root element is named after T and
 * carries the xsi, xsd and tortevik namespace declarations plus an optional version attribute.
 * Each object is then written in three passes over its public properties: XmlAttribute properties
 * become attributes, XmlElement properties become child elements, and XmlArray properties become a
 * wrapper element with one child per item. Simple values are written as text and other objects
 * recursively. Attribute properties marked XmlEncryption are written as protector ciphertext, and
 * null values and null items are skipped.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using System.Xml.Serialization;
using Net.Tortevik.BackupCore.Legacy;

namespace Net.Tortevik.BackupCore.XSerialization
{
    internal class XDataWriter
    {
        internal XDataWriter(XdSerializer serializer)
        {
            Serializer = serializer;
        }

        internal XdSerializer Serializer { get; private set; }

        internal void WriteXml<T>(XmlWriter writer, T obj)
        {
            writer.WriteStartDocument();

            // The element name comes from the static type T, not from the runtime type of obj.
            writer.WriteStartElement(typeof (T).Name);
            // A null object yields an empty root element with no namespace declarations and no
            // version.
            if (obj != null)
            {
                writer.WriteAttributeString("xmlns", XdSerializer.XsiNamespace, null, XdSerializer.XsiSpace);
                writer.WriteAttributeString("xmlns", XdSerializer.XsdNamespace, null, XdSerializer.XsdSpace);
                writer.WriteAttributeString("xmlns", XdSerializer.TortevikNamespace, null, XdSerializer.TortevikSpace);
                IDocumentTransformer documentTransformer = Serializer.DocumentTransformer;
                if (documentTransformer != null)
                {
                    // The version is written with invariant digits under the transformer's prefix;
                    // the reader finds it by RootAttributeNamespaceValue, so that URI has to be
                    // the one bound to this prefix.
                    writer.WriteAttributeString(documentTransformer.RootAttributeNamespace,
                                                documentTransformer.VersionAttributeName, null,
                                                documentTransformer.CurrentVersion.ToString(
                                                    CultureInfo.InvariantCulture));
                }

                WriteObject(writer, obj);
            }

            writer.WriteEndElement();

            writer.WriteEndDocument();
        }

        /// <summary>
        /// The order is required: XmlWriter cannot add attributes to an element once its content
        /// has started, so attributes come before child elements.
        /// </summary>
        private void WriteObject<T>(XmlWriter writer, T obj)
        {
            WriteAttributes(writer, obj);
            WriteElements(writer, obj);
            WriteArrays(writer, obj);
        }

        private void WriteAttributes<T>(XmlWriter writer, T obj)
        {
            Type objectType = obj.GetType();
            var properties = objectType.GetProperties();
            foreach (var propertyInfo in properties)
            {
                var attributes = propertyInfo.GetCustomAttributes(typeof (XmlAttributeAttribute), true);
                if (attributes.Length > 0)
                {
                    var xmlAttribute = attributes[0] as XmlAttributeAttribute;
                    if (xmlAttribute != null)
                    {
                        object value = propertyInfo.GetValue(obj, null);
                        // Null properties are left out, and the reader then leaves those
                        // properties at their defaults.
                        if (value != null)
                        {
                            writer.WriteStartAttribute(xmlAttribute.AttributeName);
                            string stringValue = ValueSerializer.SerializeValue(value);

                            var encryptionAttributes = propertyInfo.GetCustomAttributes(typeof (XmlEncryptionAttribute),
                                                                                        true);
                            if (encryptionAttributes.Length > 0)
                            {
                                var encryption = encryptionAttributes[0] as XmlEncryptionAttribute;
                                if (encryption != null)
                                {
                                    // Setting Value encrypts the text, and Xmlvalue then yields
                                    // the prefixed ciphertext; empty text stays empty with no
                                    // prefix.
                                    PropertyProtector protector = Serializer.GetPropertyProtector(encryption.Name);
                                    protector.Value = stringValue;
                                    stringValue = protector.Xmlvalue;
                                }
                            }

                            writer.WriteValue(stringValue);
                            writer.WriteEndAttribute();
                        }
                    }
                }
            }
        }

        private void WriteElements<T>(XmlWriter writer, T obj)
        {
            Type objectType = obj.GetType();
            var properties = objectType.GetProperties();
            foreach (var propertyInfo in properties)
            {
                var attributes = propertyInfo.GetCustomAttributes(typeof (XmlElementAttribute), true);
                if (attributes.Length > 0)
                {
                    var xmlAttribute = attributes[0] as XmlElementAttribute;
                    if (xmlAttribute != null)
                    {
                        object value = propertyInfo.GetValue(obj, null);
                        if (value != null)
                        {
                            writer.WriteStartElement(xmlAttribute.ElementName);

                            Type type = value.GetType();
                            // Any value type, structs such as DateTime included, is written as
                            // text; only reference types other than string are written
                            // recursively.
                            if (value is string || type.IsPrimitive || type.IsEnum || type.IsValueType)
                            {
                                string stringValue = ValueSerializer.SerializeValue(value);
                                writer.WriteValue(stringValue);
                            }
                            else if (!type.IsValueType) //our object
                            {
                                // A nested object gets its own attribute, element and array passes
                                // inside this element.
                                WriteObject(writer, value);
                            }

                            writer.WriteEndElement();
                        }
                    }
                }
            }
        }

        private void WriteArrays<T>(XmlWriter writer, T obj)
        {
            Type objectType = obj.GetType();
            var properties = objectType.GetProperties();
            foreach (var propertyInfo in properties)
            {
                var attributes = propertyInfo.GetCustomAttributes(typeof (XmlArrayAttribute), true);
                if (attributes.Length > 0)
                {
                    var xmlAttribute = attributes[0] as XmlArrayAttribute;
                    if (xmlAttribute != null)
                    {
                        // A null collection writes nothing, while an empty one writes just the
                        // wrapper element.
                        var value = propertyInfo.GetValue(obj, null) as IEnumerable;
                        if (value != null)
                        {
                            writer.WriteStartElement(xmlAttribute.ElementName);

                            object[] attributesItems = propertyInfo.GetCustomAttributes(typeof (XmlArrayItemAttribute),
                                                                                        true);
                            // Without an XmlArrayItem attribute, the wrapper is written with no
                            // children.
                            if (attributesItems.Length > 0)
                            {
                                var xmlAttributeItems = attributesItems[0] as XmlArrayItemAttribute;
                                if (xmlAttributeItems != null)
                                {
                                    XdSerializer serializer = Serializer;

                                    foreach (object o in value)
                                    {
                                        if (o == null) continue;
                                        writer.WriteStartElement(xmlAttributeItems.ElementName);
                                        // The item element is open and still empty here, so a
                                        // handler can still write attributes onto it through the
                                        // event's writer.
                                        serializer.RaiseWriteArrayItemObj(o);

                                        Type type = o.GetType();
                                        if (o is string || type.IsPrimitive || type.IsEnum || type.IsValueType)
                                        {
                                            writer.WriteValue(ValueSerializer.SerializeValue(o));
                                        }
                                        else
                                        {
                                            WriteObject(writer, o);
                                        }

                                        writer.WriteEndElement();
                                    }
                                }
                            }

                            writer.WriteEndElement();
                        }
                    }
                }
            }
        }
    }
}
