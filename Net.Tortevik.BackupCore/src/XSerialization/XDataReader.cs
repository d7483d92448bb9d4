/*
 * Builds an object graph from XML in one streaming pass, matching element and attribute names
 * against properties marked with the standard XmlElement, XmlAttribute and XmlArray attributes. A
 * list of ReaderObjectProxy entries works as a stack indexed by element depth. Each start element
 * creates or finds the object for that element, attributes and text are converted with
 * ValueDeserializer and assigned to properties, and end elements pop the stack. The root element's
 * version attribute is checked first, and any mismatch hands the whole document to the transformer
 * instead. Properties marked XmlEncryption go through the serializer's shared PropertyProtector,
 * so stored ciphertext is decrypted on read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using Net.Tortevik.BackupCore.Legacy;

namespace Net.Tortevik.BackupCore.XSerialization
{
    internal class XDataReader
    {
        internal XDataReader(XdSerializer serializer)
        {
            Serializer = serializer;
        }

        internal XdSerializer Serializer { get; private set; }

        internal T ReadValue<T>(XmlReader reader)
        {
            // Stays default(T) if the XML contains no elements.
            T root = default(T);
            // Entry k holds the object that receives the children of elements at depth k+1; entry
            // 0 is the root.
            var objectStack = new List<ReaderObjectProxy>();

            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:

                        // Depth 0 is the document element, so the version check and the creation
                        // of the root happen once per call.
                        if (reader.Depth == 0)
                        {
                            IDocumentTransformer documentTransformer = Serializer.DocumentTransformer;
                            if (documentTransformer != null)
                            {
                                // Looks up the version attribute by the transformer's namespace
                                // URI; missing or non-numeric text counts as version 0.
                                string versionString = reader.GetAttribute(documentTransformer.VersionAttributeName,
                                                                           documentTransformer.
                                                                               RootAttributeNamespaceValue);
                                int version;
                                if (!int.TryParse(versionString, out version))
                                    version = 0;

                                // Any mismatch, older or newer, returns the transformer's result
                                // without reading further. The document is re-read from
                                // reader.BaseURI, not from this reader.
                                if (version != documentTransformer.CurrentVersion)
                                {
                                    return root = documentTransformer.UpdateAndRead<T>(reader.BaseURI, version);
                                }
                            }

                            // T needs a public parameterless constructor.
                            root = Activator.CreateInstance<T>();
                            objectStack.Add(new ReaderObjectProxy { Data = root });
                        }

                        // For the root, a separate entry carrying the element name receives the
                        // attributes, while the stack keeps the entry added above.
                        ReaderObjectProxy parent = reader.Depth == 0
                                                       ? new ReaderObjectProxy
                                                             {
                                                                 Data = root,
                                                                 Name = reader.Name,
                                                                 Parent = null
                                                             }
                                                       : objectStack[reader.Depth - 1];

                        // For a child element, CreateObjectAsProperty returns null when no
                        // property or array item matches the name. A throwaway object then absorbs
                        // the element's attributes, so unknown elements are skipped without
                        // failing.
                        ReaderObjectProxy obj = reader.Depth == 0 ? parent : CreateObjectAsProperty(parent, reader) ??
                                                new ReaderObjectProxy {Data = new object(), Name = reader.Name, Parent = parent};

                        for (int i = 0; i < reader.AttributeCount; i++)
                        {
                            reader.MoveToAttribute(i);

                            // Skips the xmlns:xsi and xmlns:xsd declarations that the writer
                            // emits, whose local names equal those prefixes.
                            if (reader.LocalName == XdSerializer.XsiNamespace ||
                                reader.LocalName == XdSerializer.XsdNamespace) continue;

                            string name = reader.Name;
                            reader.ReadAttributeValue();
                            // Each attribute is matched by name against the object's mapped
                            // property names and converted to that property's type.
                            SetSimpleValue(obj.Data, name, reader.Value);
                        }
                        // Returns to the element so that Depth and IsEmptyElement below describe
                        // the element and not its last attribute.
                        reader.MoveToElement();

                        // An empty element produces no EndElement node, so pushing it would leave
                        // one entry on the stack that is never popped.
                        if (reader.Depth > 0 && !reader.IsEmptyElement)
                        {
                            if (reader.Depth == objectStack.Count + 1)
                            {
                                objectStack[objectStack.Count - 1] = obj;
                            }
                            else
                            {
                                objectStack.Add(obj);
                            }
                        }
                        break;

                    case XmlNodeType.EndElement:
                        // Pops the entry for the element that just closed; the root's closing tag
                        // empties the stack.
                        objectStack.RemoveAt(objectStack.Count - 1);
                        break;

                    case XmlNodeType.Text:
                        ReaderObjectProxy current = objectStack[objectStack.Count - 1];
                        // The text replaces the placeholder object on the top entry.
                        current.Data = reader.Value;
                        // Simple array items are converted to the collection's item type and
                        // appended; any other element has its text assigned to the property of the
                        // same name on its parent.
                        if (current.IsArrayItem)
                        {
                            var value = current.Parent.Data as IList;
                            if (value != null)
                            {
                                object item = ValueDeserializer.DeserializeValue(reader.Value, current.Parent.ItemsType);
                                value.Add(item);
                            }
                        }
                        else
                        {
                            SetSimpleValue(current.Parent.Data, current.Name, reader.Value);
                        }
                        break;

                    case XmlNodeType.Attribute:
                        break;
                }
            }

            return root;
        }

        /// <summary>
        /// Resolves a child element against its parent entry. A matching property gets a fresh
        /// instance assigned straight away, so later attributes and children fill it in place.
        /// Otherwise, if the parent is an XmlArray wrapper whose XmlArrayItem name matches, a new
        /// item is created. Returns null when neither matches.
        /// </summary>
        private ReaderObjectProxy CreateObjectAsProperty(ReaderObjectProxy rootObj, XmlReader reader)
        {
            ReaderObjectProxy obj = null;
            string name = reader.Name;
            PropertyInfo property = FindPropertyByName(rootObj.Data, name);

            if (property == null)
            {
                // An item's parent entry is the array wrapper, and the wrapper's own parent holds
                // the property attributes that declare the item name.
                if (IsElementArrayItem(rootObj, name))
                {
                    obj = new ReaderObjectProxy {IsArrayItem = true, Parent = rootObj, Name = name};
                    // A GetArrayItemType handler's answer takes precedence over the item type
                    // recorded on the wrapper entry.
                    Type type = Serializer.RaiseGetArrayItemType() ?? rootObj.ItemsType;
                    // Strings, enums and value types are not created here; their text arrives
                    // later as a Text node, and they are converted and appended then.
                    if (type != typeof (string) && !type.IsEnum && !type.IsValueType)
                    {
                        object child = Activator.CreateInstance(type);

                        var collection = rootObj.Data as IList;
                        if (collection != null)
                        {
                            // The item is added to the list before its children are read, so the
                            // list order follows document order.
                            collection.Add(child);
                        }

                        obj.Data = child;
                    }
                }
            }
            else
            {
                // A string property starts empty. Any other type is created from its XmlDataType
                // override or its declared type, so that type needs a public parameterless
                // constructor.
                object childObject = property.PropertyType == typeof (string)
                                         ? string.Empty
                                         : Activator.CreateInstance(GetPropertyType(property));

                // An encrypted property is first set to the protector's plain text for the empty
                // placeholder, which is an empty string; its real value arrives through
                // SetSimpleValue when its text is read.
                object[] encryptionAttributes = property.GetCustomAttributes(typeof (XmlEncryptionAttribute), true);
                if (encryptionAttributes.Length > 0)
                {
                    var encryption = encryptionAttributes[0] as XmlEncryptionAttribute;
                    if (encryption != null)
                    {
                        string stringValue = string.Empty;
                        if (childObject is string)
                            stringValue = childObject as string;
                        else
                            stringValue = childObject.ToString();

                        PropertyProtector protector = Serializer.GetPropertyProtector(encryption.Name);
                        protector.Xmlvalue = stringValue;
                        stringValue = protector.Value;

                        property.SetValue(rootObj.Data, stringValue, null);
                    }
                    else
                    {
                        property.SetValue(rootObj.Data, childObject, null);
                    }
                }
                else
                {
                    property.SetValue(rootObj.Data, childObject, null);
                }

                // For reference types, the entry holds the same instance that was assigned to the
                // property, so filling it in fills the parent's property.
                obj = new ReaderObjectProxy {Data = childObject, Name = name, Parent = rootObj};

                // Any enumerable value, a string included, records the item type from
                // XmlArrayItem, which falls back to string.
                if (childObject is IEnumerable)
                    obj.ItemsType = GetArrayItemType(rootObj.Data, name);
            }

            return obj;
        }

        /// <summary>
        /// True when elementName is the XmlArrayItem name on the property whose XmlArray name
        /// equals the wrapper element's name; only the first attribute of each kind is examined.
        /// </summary>
        private bool IsElementArrayItem(ReaderObjectProxy obj, string elementName)
        {
            if (obj.Parent == null) return false;

            var properties = obj.Parent.Data.GetType().GetProperties();

            foreach (PropertyInfo propertyInfo in properties)
            {
                var attributes = propertyInfo.GetCustomAttributes(typeof (XmlArrayAttribute), true);
                if (attributes.Length > 0)
                {
                    var xmlAttribute = attributes[0] as XmlArrayAttribute;
                    if (xmlAttribute != null && xmlAttribute.ElementName == obj.Name)
                    {
                        object[] attributesItems = propertyInfo.GetCustomAttributes(typeof (XmlArrayItemAttribute),
                                                                                    true);
                        if (attributesItems.Length > 0)
                        {
                            var xmlAttributeItems = attributesItems[0] as XmlArrayItemAttribute;
                            if (xmlAttributeItems != null && xmlAttributeItems.ElementName == elementName)
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the first property whose XmlElement, XmlAttribute or XmlArray name equals name,
        /// checked in that order for each property. Plain property names are not matched, and when
        /// names repeat, the property that GetProperties returns first wins.
        /// </summary>
        private PropertyInfo FindPropertyByName(object obj, string name)
        {
            Type objectType = obj.GetType();
            var properties = objectType.GetProperties();
            foreach (var propertyInfo in properties)
            {
                var attributes = propertyInfo.GetCustomAttributes(typeof (XmlElementAttribute), true);
                if (attributes.Length > 0)
                {
                    var xmlAttribute = attributes[0] as XmlElementAttribute;
                    if (xmlAttribute != null && xmlAttribute.ElementName == name)
                    {
                        return propertyInfo;
                    }
                }

                attributes = propertyInfo.GetCustomAttributes(typeof (XmlAttributeAttribute), true);
                if (attributes.Length > 0)
                {
                    var xmlAttribute = attributes[0] as XmlAttributeAttribute;
                    if (xmlAttribute != null && xmlAttribute.AttributeName == name)
                    {
                        return propertyInfo;
                    }
                }

                attributes = propertyInfo.GetCustomAttributes(typeof (XmlArrayAttribute), true);
                if (attributes.Length > 0)
                {
                    var xmlAttribute = attributes[0] as XmlArrayAttribute;
                    if (xmlAttribute != null && xmlAttribute.ElementName == name)
                    {
                        return propertyInfo;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// XmlDataType lets a property be created and parsed as a different type than the one it
        /// declares; without it the declared type is used.
        /// </summary>
        private Type GetPropertyType(PropertyInfo property)
        {
            object[] attributes = property.GetCustomAttributes(typeof (XmlDataTypeAttribute), true);
            if (attributes.Length > 0)
            {
                var attr = attributes[0] as XmlDataTypeAttribute;
                if (attr != null)
                {
                    if (attr.DataType != null)
                    {
                        return attr.DataType;
                    }
                }
            }

            return property.PropertyType;
        }

        /// <summary>
        /// Falls back to string when the property is missing or its XmlArrayItem has no Type, so
        /// untyped collections are read as strings.
        /// </summary>
        private Type GetArrayItemType(object obj, string collectionName)
        {
            PropertyInfo property = FindPropertyByName(obj, collectionName);
            if (property != null)
            {
                object[] attributes = property.GetCustomAttributes(typeof (XmlArrayItemAttribute), true);
                if (attributes.Length > 0)
                {
                    var attr = attributes[0] as XmlArrayItemAttribute;
                    if (attr != null)
                    {
                        if (attr.Type != null)
                        {
                            return attr.Type;
                        }
                    }
                }
            }
            return typeof (string);
        }

        /// <summary>
        /// Unknown names are ignored. The text is converted before the encryption check, so the raw
        /// text of an encrypted property must still be valid for the property's type.
        /// </summary>
        private void SetSimpleValue(object obj, string propertyName, string value)
        {
            PropertyInfo propertyInfo = FindPropertyByName(obj, propertyName);
            if (propertyInfo != null)
            {
                Type type = GetPropertyType(propertyInfo);
                object propValue = ValueDeserializer.DeserializeValue(value, type);

                object[] attributes = propertyInfo.GetCustomAttributes(typeof (XmlEncryptionAttribute), true);
                if (attributes.Length > 0)
                {
                    var encryption = attributes[0] as XmlEncryptionAttribute;
                    if (encryption != null)
                    {
                        // Encrypted properties take the protector's plain text; properties marked
                        // with the same encryption name share one protector instance.
                        PropertyProtector protector = Serializer.GetPropertyProtector(encryption.Name);
                        protector.Xmlvalue = value;
                        propertyInfo.SetValue(obj, protector.Value, null);
                    }
                    else
                    {
                        propertyInfo.SetValue(obj, propValue, null);
                    }
                }
                else
                {
                    propertyInfo.SetValue(obj, propValue, null);
                }
            }
        }
    }
}
