using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// Turns the policy and configuration objects into the XML text sent to workstations and
    /// stored in the reporting database, and back.
    /// </summary>
    public static class ObjectToXmlSerializer
    {
        public static string SerializeObjectToXML(object obj)
        {
            XmlSerializer serializer = new XmlSerializer(obj.GetType());
            StringBuilder sb = new StringBuilder();
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.OmitXmlDeclaration = true;
            using (XmlWriter writer = XmlWriter.Create(sb, settings))
            {
                serializer.Serialize(writer, obj);
            }
            return sb.ToString();
        }

        public static T DeserializeXMLToObject<T>(string xml)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            using (StringReader reader = new StringReader(xml))
            {
                return (T)serializer.Deserialize(reader);
            }
        }
    }
}
