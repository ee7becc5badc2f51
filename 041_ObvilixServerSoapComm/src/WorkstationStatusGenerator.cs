/*
 * Builds a WorkstationStatus from status XML by reading the document forward only. It checks for a
 * ProductStatusInfo header with docVer "1.0" and reads the workstation id. It then turns each
 * statusItem under each productId into a StatusItem tagged with that product. A missing header,
 * version or wksId throws ArgumentException.
 */
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using System;
using System.Collections.Generic;

using System.Xml;

namespace Obvilix.Server.SoapComm
{
    class WorkstationStatusGenerator
    {
        public static WorkstationStatus CreateFromXml(string xml)
        {
            // Fragment conformance accepts input without a single root. Skipping whitespace and
            // comments keeps the reader on elements, which the IsStartElement check and the
            // ReadEndElement calls below rely on.
            XmlReaderSettings rdrSettings = new XmlReaderSettings();
            rdrSettings.ConformanceLevel = ConformanceLevel.Fragment;
            rdrSettings.IgnoreWhitespace = true;
            rdrSettings.IgnoreComments = true;
            using (XmlReader reader = XmlReader.Create(new System.IO.StringReader(xml), rdrSettings))
            {
                return WorkstationStatusGenerator.CreateFromXml(reader);
            }
        }

        public static WorkstationStatus CreateFromXml(XmlReader reader)
        {
            bool docVerCheck = false;
            // If the element is not found, ReadToFollowing stops at end of input, so the name
            // check below fails and the method throws.
            reader.ReadToFollowing("ProductStatusInfo");
            if (reader.Name == "ProductStatusInfo")
            {
                // When docVer is missing, the reader stays on the element, whose Value is empty,
                // so the version check fails.
                reader.MoveToAttribute("docVer");
                if (reader.Value == "1.0") docVerCheck = true;
            }
            else
            {
                throw new ArgumentException("Status xml does not contain proper ProductStatusInfo element");
            }
            if (!docVerCheck)
                throw new ArgumentException("Bad Header information");

            reader.ReadToFollowing("wksId");
            WorkstationId wksId;
            if (reader.Name == "wksId")
            {
                wksId = new WorkstationId(ReadStringAttribute("value", reader));
            }
            else
            {
                throw new ArgumentException("Status xml does not contain workstation id");
            }

            List<StatusItem> items = new List<StatusItem>();

            // With no productId anywhere, the loop is skipped and the status is returned with an
            // empty item list.
            if (reader.ReadToFollowing("productId"))
            {
                bool isProductElement = reader.Name == "productId";
                while (isProductElement)
                {
                    ProductId pId = new ProductId(ReadStringAttribute("value", reader));
                    // The reader is still on the value attribute, so this step returns it to
                    // productId before IsEmptyElement and ReadToDescendant run.
                    reader.MoveToElement();
                    bool isEmptyProduct = reader.IsEmptyElement;
                    // For a self-closing productId this returns false, and Read() steps past the
                    // element. If a non-empty productId has no more statusItems, the reader stops
                    // on its end tag, which ReadEndElement consumes.
                    bool hasStatusItem = reader.ReadToDescendant("statusItem");

                    while (hasStatusItem)
                    {
                        StatusItemType itemType = default(StatusItemType);
                        if (reader.Name == "statusItem")
                        {
                            string itemId = ReadStringAttribute("id", reader);
                            itemType = StatusItemInfo.GetStatusItemTypeFromString(ReadStringAttribute("type", reader));
                            string itemValue = ReadStringAttribute("value", reader);
                            items.Add(new StatusItem(pId, itemId, itemType, itemValue));
                        }
                        hasStatusItem = reader.ReadToNextSibling("statusItem");
                    }
                    if (isEmptyProduct)
                        reader.Read();
                    else
                        reader.ReadEndElement();
                    // IsStartElement first skips to content, so the loop ends at the first node
                    // that is not a productId start tag.
                    isProductElement = reader.IsStartElement() && reader.Name == "productId";
                }
                // This expects two end tags to close the elements around the product list; any
                // other node makes ReadEndElement throw XmlException.
                reader.ReadEndElement();
                reader.ReadEndElement();
            }


            return new WorkstationStatus(wksId, items);
        }

        /// <summary>
        /// Returns null when the attribute is absent. When it is found, the reader stays on the
        /// attribute.
        /// </summary>
        private static string ReadStringAttribute(string attributeName, XmlReader reader)
        {
            if (reader.MoveToAttribute(attributeName))
                return reader.Value;
            else
                return null;
        }
    }
}
