/*
 * Saves CommunicationFactorySettings to XML and loads it back by reflecting over public settable
 * properties. A nested serializer writes each object as an element named after its type.
 * Primitives, strings, enums and TimeSpans become child elements carrying a value attribute, and
 * any other type is wrapped in an element named after the property and then recursed into. Reading
 * matches child element names to property names, so element order does not matter, and unknown
 * elements are skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.IO;

namespace Obvilix.CoreCommon
{
    public class CommunicationSettingsSerializer
    {
        public CommunicationFactorySettings Load(Stream input)
        {
            var readerSetting = new XmlReaderSettings();
            readerSetting.IgnoreWhitespace = true;
            readerSetting.IgnoreComments = true;

            // Disposing the reader at the end of the block does not dispose the input stream,
            // which the caller passes in and still owns.
            using (var xmlReader = XmlReader.Create(input))
            {
                var serializer = new PropertyXmlSerializer(typeof (CommunicationFactorySettings));
                return (CommunicationFactorySettings) serializer.Restore(xmlReader);
            }
        }

        public void Save(Stream output, CommunicationFactorySettings settings)
        {
            var writerSettings = new XmlWriterSettings();
            writerSettings.Indent = true;
            writerSettings.IndentChars = "   ";

            // Disposing the writer flushes the finished document into the stream before Save
            // returns.
            using (var xmlWriter = XmlWriter.Create(output, writerSettings))
            {
                xmlWriter.WriteStartDocument();

                var serializer = new PropertyXmlSerializer(settings.GetType());
                serializer.Save(xmlWriter, settings);

                xmlWriter.WriteEndDocument();
            }
        }

        /// <summary>
        /// Produces shapes such as a root CommunicationFactorySettings element containing a
        /// MaxConcurrentCalls element with value="1", and a ReaderQuotas element that wraps an
        /// XmlQuotas element holding its own value elements.
        /// </summary>
        private class PropertyXmlSerializer
        {
            private Type Target { get; set; }

            public PropertyXmlSerializer(Type type)
            {
                Target = type;
            }

            /// <summary>
            /// Creates the target with its parameterless constructor, so any property missing from
            /// the XML keeps its constructor default.
            /// </summary>
            public object Restore(XmlReader reader)
            {
                var owner = Activator.CreateInstance(Target);

                // An empty element with no attributes has no children to read.
                if (reader.IsEmptyElement && reader.AttributeCount == 0)
                    return owner;

                // On the first read the root element itself is reached; no property has that name,
                // so it is skipped.
                while (reader.Read())
                {
                    // Stops at this type's own closing element, which leaves the reader just after
                    // the nested object it has restored.
                    if (reader.NodeType == XmlNodeType.EndElement && reader.Name == Target.Name)
                        break;

                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        // A value element such as MaxConcurrentCalls with value="1" is empty but
                        // has an attribute, so it is still read; an empty element without
                        // attributes is skipped and the default stays.
                        bool isEmptyElement = reader.IsEmptyElement && reader.AttributeCount == 0;
                        PropertyInfo property = Target.GetProperty(reader.Name);
                        if (property != null && !isEmptyElement) ReadProperty(reader, property, owner);
                    }
                }
                return owner;
            }

            private void ReadProperty(XmlReader reader, PropertyInfo property, object owner)
            {
                object value;

                Type propType = property.PropertyType;

                // If a value element has no value attribute, GetAttribute returns null and the
                // ToString call below throws a NullReferenceException.
                if (propType.IsPrimitive || propType == typeof(string) || propType.IsEnum)
                {
                    value = ReadElementWithAttributeValue(reader);
                    value = GetPropertyValue(property.PropertyType, value.ToString());
                    property.SetValue(owner, value, null);
                    return;
                }

                if (propType.Equals(typeof(TimeSpan)) || propType.IsSubclassOf(typeof(TimeSpan)))
                {
                    value = ReadElementWithAttributeValue(reader);
                    // Pairs with SaveProperty, which writes the TimeSpan's ToString form, for
                    // example 00:05:00 for five minutes.
                    value = TimeSpan.Parse(value.ToString());
                    property.SetValue(owner, value, null);
                    return;
                }

                // Steps from the property wrapper element onto the type-named element inside it,
                // where the nested Restore starts.
                reader.Read();

                var serializer = new PropertyXmlSerializer(propType);
                // The nested restore uses the declared property type, while saving uses the
                // runtime type of the value.
                value = serializer.Restore(reader);

                property.SetValue(owner, value, null);
            }

            /// <summary>
            /// Numbers are parsed with the current culture, as they were formatted on save.
            /// </summary>
            private object GetPropertyValue(Type type, string value)
            {
                // Any text other than a case-insensitive "true" becomes false, without an error.
                if (type == typeof(bool)) return value.Equals("true", StringComparison.CurrentCultureIgnoreCase);
                if (type == typeof(byte)) return byte.Parse(value);
                if (type == typeof(char)) return char.Parse(value);
                if (type == typeof(decimal)) return decimal.Parse(value);
                if (type == typeof(double)) return double.Parse(value);
                if (type == typeof(float)) return float.Parse(value);
                if (type == typeof(int)) return int.Parse(value);
                if (type == typeof(long)) return long.Parse(value);
                if (type == typeof(sbyte)) return sbyte.Parse(value);
                if (type == typeof(short)) return short.Parse(value);
                if (type == typeof(string)) return value;
                if (type == typeof(uint)) return uint.Parse(value);
                if (type == typeof(ulong)) return ulong.Parse(value);
                if (type == typeof(ushort)) return ushort.Parse(value);
                if (type.IsEnum) return Enum.Parse(type, value);

                // Primitives not listed above, such as IntPtr, give null.
                return null;
            }

            private object ReadElementWithAttributeValue(XmlReader reader)
            {
                return reader.GetAttribute("value");
            }

            public void Save(XmlWriter writer, object instance)
            {
                writer.WriteStartElement(Target.Name);

                // Only writable properties are saved, which matches what Restore can set.
                PropertyInfo[] properties = Target.GetProperties();
                IEnumerable<PropertyInfo> settableProperties = properties.Where(p => p.CanWrite);

                foreach (PropertyInfo property in settableProperties)
                    SaveProperty(writer, property, instance);

                writer.WriteEndElement();
            }

            private void SaveProperty(XmlWriter writer, PropertyInfo property, object owner)
            {
                object value = property.GetValue(owner, null);

                // Null values are not written, so a reload keeps the constructor default for them.
                if (value == null)
                    return;

                // The runtime type of the value picks the branch and the nested serializer.
                Type propType = value.GetType();

                if (value is TimeSpan)
                {
                    WriteElementWithAttributeValue(writer, property.Name, value.ToString());
                }
                else if (value.GetType().IsPrimitive || propType == typeof(string) || propType.IsEnum)
                {
                    WriteElementWithAttributeValue(writer, property.Name, value);
                }
                else
                {
                    // Complex values are written twice over: an element named after the property,
                    // with the type-named element from the nested Save inside it.
                    writer.WriteStartElement(property.Name);

                    var serializer = new PropertyXmlSerializer(propType);
                    serializer.Save(writer, value);

                    writer.WriteEndElement();
                }
            }

            private void WriteElementWithAttributeValue(XmlWriter writer, string elementName, object attributeValue)
            {
                writer.WriteStartElement(elementName);
                writer.WriteAttributeString("value", attributeValue.ToString());
                writer.WriteEndElement();
            }
        }
    }
}
