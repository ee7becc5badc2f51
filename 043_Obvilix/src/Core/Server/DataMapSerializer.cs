using Obvilix.Console.SDK;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace Obvilix.Core.Server
{
    /// <summary>
    /// Helper that serializes a data map to XML and deserializes it back.
    /// </summary>
    public class DataMapSerializer
    {
        #region Aliases

        private static Dictionary<Type, string> _Aliases;

        /// <summary>
        /// Static initializer, mapping the primitive types to XML simple type aliases.
        /// </summary>
        static DataMapSerializer()
        {
            // Maps each supported runtime type to the "type" attribute written for it; ReadValue
            // must have a case for every alias here, or round-tripping that type throws.
            _Aliases = new Dictionary<Type, string>();

            _Aliases[typeof(byte)] = "byte";
            _Aliases[typeof(sbyte)] = "sbyte";
            _Aliases[typeof(short)] = "short";
            _Aliases[typeof(ushort)] = "ushort";
            _Aliases[typeof(int)] = "int";
            _Aliases[typeof(uint)] = "uint";
            _Aliases[typeof(long)] = "long";
            _Aliases[typeof(ulong)] = "ulong";
            _Aliases[typeof(char)] = "char";
            _Aliases[typeof(float)] = "float";
            _Aliases[typeof(double)] = "double";
            _Aliases[typeof(decimal)] = "decimal";
            _Aliases[typeof(bool)] = "bool";
            _Aliases[typeof(string)] = "string";
            _Aliases[typeof(Guid)] = "guid";
            _Aliases[typeof(TimeSpan)] = "timespan";
            _Aliases[typeof(DateTime)] = "datetime";
        }

        #endregion

        /// <summary>
        /// Data map to handle.
        /// </summary>
        public IActionDataMap Map { get; private set; }

        /// <summary>
        /// Initialize the serializer,
        /// </summary>
        public DataMapSerializer(IActionDataMap map)
        {
            Map = map;
        }

        /// <summary>
        /// Get the XML string for the datamap.
        /// </summary>
        public string ToXmlString()
        {
            // No indentation or declaration, so the result is a bare dataMap element that can be
            // stored as a string column or nested inside other XML.
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = false;
            settings.OmitXmlDeclaration = true;
            StringBuilder sb = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(sb, settings))
            {
                Write(writer);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Write the XML literal to the stream.
        /// </summary>
        public void Write(XmlWriter writer)
        {
            writer.WriteStartElement("dataMap");

            // Each entry becomes an item element whose id is the key and whose type is the alias,
            // so Read can rebuild the value without knowing the map's schema.
            foreach (KeyValuePair<string, object> kv in Map)
            {
                // The type name is resolved before the item element is opened, so a null or
                // unsupported value throws without leaving a half-written item.
                string typename = GetTypeName(kv.Value);

                writer.WriteStartElement("item");
                writer.WriteAttributeString("id", kv.Key);
                writer.WriteAttributeString("type", typename);
                WriteValue(writer, kv.Value);
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Read the XML string from the reader.
        /// </summary>
        public void Read(XmlReader reader)
        {
            XName idName = XName.Get("id");
            XName typeName = XName.Get("type");

            foreach (XElement item in ReadItems(reader))
            {
                // Attribute() returns null when id or type is absent, so an item missing either
                // one throws here.
                string id = item.Attribute(idName).Value;
                string typename = item.Attribute(typeName).Value;

                // Assigning by key means a duplicate id in the XML silently overwrites the earlier
                // value; the last one wins.
                Map[id] = ReadValue(typename, item);
            }
        }

        /// <summary>
        /// Only types with an alias, or nested data maps, are accepted; anything else, including
        /// null, throws instead of writing a value that could not be read back.
        /// </summary>
        private string GetTypeName(object value)
        {
            // Ensure we don't crash on a null object
            if (value == null) throw new ArgumentNullException("value");

            // Grab the type of the object
            Type type = value.GetType();

            // First check primitives and string types
            string typename;
            if (_Aliases.TryGetValue(type, out typename)) return typename;

            // At this point, only data maps are valid, so check that type
            if (value is IActionDataMap) return "map";

            // Nothing else good
            throw new InvalidOperationException(string.Format("Invalid data map type: {0}", type));
        }

        private void WriteValue(XmlWriter writer, object value)
        {
            // Check if this is actually a datamap object
            if (value is IActionDataMap)
            {
                // Call self to write the nested datamap to stream
                DataMapSerializer nestedMap = new DataMapSerializer((IActionDataMap)value);
                // The nested map is written as a child dataMap element inside this item;
                // ReadDataMap reads that same shape back.
                nestedMap.Write(writer);
                return;
            }

            // XML specifies hex lowercase style which doesn't match with .net serialization
            if (value is Guid)
            {
                // Extra step required to handle lowercase hex
                string guidString = XmlConvert.ToString((Guid)value);
                // XmlConvert renders the Guid in the XML hex form, matching XmlConvert.ToGuid on
                // read.
                writer.WriteValue(guidString);
                return;
            }

            // Just throw at the writer, as it handles everithing else
            writer.WriteValue(value);
        }

        private object ReadValue(string typename, XElement element)
        {
            var s = element.Value;

            switch (typename)
            {
                case "byte":
                    return XmlConvert.ToByte(s);

                case "sbyte":
                    return XmlConvert.ToSByte(s);

                case "short":
                    return XmlConvert.ToInt16(s);

                case "ushort":
                    return XmlConvert.ToUInt16(s);

                case "int":
                    return XmlConvert.ToInt32(s);

                case "uint":
                    return XmlConvert.ToUInt32(s);

                case "long":
                    return XmlConvert.ToInt64(s);

                case "ulong":
                    return XmlConvert.ToUInt64(s);

                case "char":
                    return XmlConvert.ToChar(s);

                case "float":
                    return XmlConvert.ToSingle(s);

                case "double":
                    return XmlConvert.ToDouble(s);

                case "decimal":
                    return XmlConvert.ToDecimal(s);

                case "bool":
                    return XmlConvert.ToBoolean(s);

                case "string":
                    return s;

                case "guid":
                    return XmlConvert.ToGuid(s);

                case "timespan":
                    return XmlConvert.ToTimeSpan(s);

                case "datetime":
                    // Local mode converts the stored time to the server's local time zone, so a
                    // value written in one zone comes back shifted to local time.
                    return XmlConvert.ToDateTime(s, XmlDateTimeSerializationMode.Local);

                case "map":
                    return ReadDataMap(element);

                default:
                    throw new InvalidOperationException(string.Format("Unkown data type {0}", typename));
            }
        }

        /// <summary>
        /// Nested maps are rebuilt as TaskActionLogEntry instances, so the value read back may be a
        /// different IActionDataMap type from the one written.
        /// </summary>
        private IActionDataMap ReadDataMap(XElement element)
        {
            TaskActionLogEntry entry = new TaskActionLogEntry(0);
            DataMapSerializer serializer = new DataMapSerializer(entry);

            using (XmlReader reader = element.CreateReader())
            {
                serializer.Read(reader);
            }

            return entry;
        }

        
        /// <summary>
        /// The inner loop keeps going while the reader sits on an item, because XNode.ReadFrom has
        /// already advanced past it; a single Read at that point would skip the following sibling.
        /// </summary>
        private IEnumerable<XElement> ReadItems(XmlReader reader)
        {
            // Move to the first element (otherwise the test .IsStartElement() fails)
            reader.MoveToContent();

            // Read until the end of the stream (the root element is closed)
            while (reader.Read())
            {
                // Found item, yield the element at this position; reading it already moves to the next node
                while (reader.NodeType == XmlNodeType.Element && reader.Name == "item")
                {
                    // Items nested inside a child map are consumed here as part of their parent
                    // item, so they never show up at this level.
                    yield return (XElement)XNode.ReadFrom(reader);
                }
            }
        }
    }
}
