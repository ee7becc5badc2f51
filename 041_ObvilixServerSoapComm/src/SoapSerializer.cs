/*
 * Wraps SOAP 1.1 envelopes around payloads in two ways. The generic Serialize and Deserialize
 * methods place the output of an XmlSerializer, built from a SOAP-encoded type mapping, inside
 * Envelope and Body. The EmbeddedSoapMethod and UnencryptedSoapMethod methods instead write a call
 * by hand as FunctionName plus text parameter items, and read back HResult, an optional typed
 * return value and out parameters. The TextWriter, TextReader and Stream overloads only configure
 * an XmlTextWriter or XmlTextReader and forward to the XmlWriter or XmlReader version, which does
 * all the work. Readers walk elements strictly in the expected order, so an element out of place
 * raises XmlException. Each reading method turns a SOAP Fault in the body into a thrown
 * FaultException<ExceptionDetail>, and CastObject maps each returned value to a .NET type.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.IO;
using System.ServiceModel;
using System.Security.Cryptography;
using System.Globalization;
using Obvilix.Server.CommonTypes;
using Obvilix.Server.SoapComm;

namespace Obvilix.Server.SoapComm
{
    /// <summary>
    /// This class serializes and deserializes SOAP messages over streams and xmlreader/writers
    /// </summary>
    public class SoapSerializer
    {
        #region Constants
        #region Type Names

        /// <summary>
        /// Suffixes that CastObject matches against the type attribute with EndsWith, so a prefixed
        /// name such as xsd:int still selects Int32; the match is case-sensitive, which keeps
        /// unsignedInt from matching int because of its capital I.
        /// </summary>
        internal const string XmlSchemaTypes_BinaryBase64 = "binary";
        internal const string XmlSchemaTypes_String = "string";
        internal const string XmlSchemaTypes_Boolean = "boolean";
        internal const string XmlSchemaTypes_Double = "double";
        internal const string XmlSchemaTypes_Float = "float";
        internal const string XmlSchemaTypes_UByte = "unsignedByte";
        internal const string XmlSchemaTypes_UInt = "unsignedInt";
        internal const string XmlSchemaTypes_ULong = "unsignedLong";
        internal const string XmlSchemaTypes_UShort = "unsignedShort";
        internal const string XmlSchemaTypes_Byte = "byte";
        internal const string XmlSchemaTypes_Int = "int";
        internal const string XmlSchemaTypes_Long = "long";
        internal const string XmlSchemaTypes_Short = "short";

        #endregion

        #region Common

        /// <summary>
        /// SOAP 1.1 envelope and encoding namespace URIs; Envelope, Body and Fault are written and
        /// read only in SoapNamespace, while the encodingStyle attribute points at SoapEncoding.
        /// </summary>
        internal const string SoapNamespace = "http://schemas.xmlsoap.org/soap/envelope/";
        internal const string SoapEncoding = "http://schemas.xmlsoap.org/soap/encoding/";
        internal const string SoapEnvelope = "Envelope";
        internal const string SoapBody = "Body";
        internal const string SoapEncodingStyle = "encodingStyle";
        internal const string SoapTag = "s";
        /// <summary>
        /// Evaluates to s:Fault; the catch block in Deserialize compares the text it reads against
        /// this value, ignoring case.
        /// </summary>
        internal const string SoapFaultElement = SoapTag + ":" + SoapFault;

        #endregion

        #region Soap fault

        /// <summary>
        /// Only Fault itself is namespace-qualified; faultcode, faultstring and detail are matched
        /// by local name alone.
        /// </summary>
        internal const string SoapFault = "Fault";
        internal const string SoapFaultDetail = "detail";
        internal const string SoapFaultCode = "faultcode";
        internal const string SoapFaultMessage = "faultstring";

        #endregion

        #region Soap EmbeddedSoapMethod

        /// <summary>
        /// Element names of an embedded call: an EmbeddedSoapMethod element holding FunctionName
        /// and a Parameters list of ParameterItem children, as written by
        /// SerializeEmbeddedSoapMethod.
        /// </summary>
        internal const string SoapEmbeddedSoapMethod = "EmbeddedSoapMethod";
        internal const string SoapEmbeddedSoapMethodFunctionName = "FunctionName";
        internal const string SoapEmbeddedSoapMethodParams = "Parameters";
        internal const string SoapEmbeddedSoapMethodParamItem = "ParameterItem";

        /// <summary>
        /// Element names that DeserializeEmbeddedSoapMethodResponse expects, nested as Response,
        /// then Result, then HResult, an optional ReturnValue, and OutParams with OutParamItem
        /// children.
        /// </summary>
        internal const string SoapEmbeddedSoapMethodResponse = "EmbeddedSoapMethodResponse";
        internal const string SoapEmbeddedSoapMethodResult = "EmbeddedSoapMethodResult";
        internal const string SoapEmbeddedSoapMethodResultHResult = "HResult";
        internal const string SoapEmbeddedSoapMethodResultReturnValue = "ReturnValue";
        internal const string SoapEmbeddedSoapMethodResultOutParams= "OutParams";
        internal const string SoapEmbeddedSoapMethodResultOutParamItem = "OutParamItem";

        #endregion

        #region Soap UnencryptedSoapMethod

        /// <summary>
        /// Same layout as the embedded call; only the outer element name UnencryptedSoapMethod
        /// differs.
        /// </summary>
        internal const string SoapUnencryptedSoapMethod = "UnencryptedSoapMethod";
        internal const string SoapUnencryptedSoapMethodFunctionName = "FunctionName";
        internal const string SoapUnencryptedSoapMethodParams = "Parameters";
        internal const string SoapUnencryptedSoapMethodParamItem = "ParameterItem";

        /// <summary>
        /// Response names for the unencrypted call, read by
        /// DeserializeUnencryptedSoapMethodResponse with the same nesting as the embedded response.
        /// </summary>
        internal const string SoapUnencryptedSoapMethodResponse = "UnencryptedSoapMethodResponse";
        internal const string SoapUnencryptedSoapMethodResult = "UnencryptedSoapMethodResult";
        internal const string SoapUnencryptedSoapMethodResultHResult = "HResult";
        internal const string SoapUnencryptedSoapMethodResultReturnValue = "ReturnValue";
        internal const string SoapUnencryptedSoapMethodResultOutParams = "OutParams";
        internal const string SoapUnencryptedSoapMethodResultOutParamItem = "OutParamItem";

        #endregion
        #endregion

        #region Private Member Variables

        /// <summary>
        /// Built once per instance from the mapping of the constructor's type and used only by the
        /// generic Serialize and Deserialize; the EmbeddedSoapMethod and UnencryptedSoapMethod
        /// methods never touch it.
        /// </summary>
        internal XmlSerializer serializer;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor for Soap Serializer
        /// </summary>
        /// <param name="type">Object to be Serialized/Deserialized</param>
        /// <param name="overrides">SoapAttribute overrides if any</param>
        /// <param name="extraTypes">Additonal Types for Serialization and Deserialization</param>
        /// <param name="defaultNamespace">Default Namespace for Serialization</param>
        public SoapSerializer(Type type, SoapAttributeOverrides overrides, Type[] extraTypes, string defaultNamespace)
        {
            // SoapReflectionImporter produces SOAP-encoded mappings; overrides and
            // defaultNamespace may be null, as the shorter constructors pass. extraTypes must not
            // be null because its Length is read, so the other constructors supply an empty array.
            SoapReflectionImporter importer = new SoapReflectionImporter(overrides, defaultNamespace);
            for (int i = 0; i < extraTypes.Length; i++)
            {
                // Extra types are registered before ImportTypeMapping so they become part of the
                // mapping built for type.
                importer.IncludeType(extraTypes[i]);
            }
            XmlTypeMapping mapping = importer.ImportTypeMapping(type);
            // The serializer is built here once, and every later Serialize or Deserialize call on
            // this instance reuses it.
            serializer = new XmlSerializer(mapping);
        }

        /// <summary>
        /// Constructor for Soap Serializer
        /// </summary>
        /// <param name="type">Object to be Serialized/Deserialized</param>
        /// <param name="extraTypes">Additonal Types for Serialization and Deserialization</param>
        public SoapSerializer(Type type, Type[] extraTypes)
            : this(type, null, extraTypes, null)
        {
        }

        /// <summary>
        /// Constructor for Soap Serializer
        /// </summary>
        /// <param name="type">Object to be Serialized/Deserialized</param>
        /// <param name="overrides">SoapAttribute overrides if any</param>
        public SoapSerializer(Type type, SoapAttributeOverrides overrides)
            : this(type, overrides, new Type[] { }, null)
        {
        }

        /// <summary>
        /// Constructor for Soap Serializer
        /// </summary>
        /// <param name="type">Object to be Serialized/Deserialized</param>
        public SoapSerializer(Type type)
            : this(type, null, new Type[] { }, null)
        {
        }

        /// <summary>
        /// Constructor for Soap Serializer
        /// </summary>
        /// <param name="type">Object to be Serialized/Deserialized</param>
        /// <param name="defaultNamespace">Default Namespace for Serialization</param>
        public SoapSerializer(Type type, string defaultNamespace)
            : this(type, null, new Type[] { }, defaultNamespace)
        {

        }

        #endregion

        #region Serialize

        /// <summary>
        /// Serialize methods
        /// </summary>
        /// <param name="textWriter">Output TextWriter of the message serialized</param>
        /// <param name="o">Object to be Serialized</param>
        public void Serialize(TextWriter textWriter, Object o)
        {
            // Null namespaces selects the default envelope, with the s, soapenc, xsi and xsd
            // prefixes and the encodingStyle attribute on Body.
            Serialize(textWriter, o, null);
        }

        /// <summary>
        /// Serialize methods
        /// </summary>
        /// <param name="textWriter">Output TextWriter of the message serialized</param>
        /// <param name="o">Object to be Serialized</param>
        /// <param name="namespaces">Custom namespaces collection</param>
        public void Serialize(TextWriter textWriter, Object o, XmlSerializerNamespaces namespaces)
        {
            // The XmlTextWriter is never closed, so textWriter stays open and remains the
            // caller's; the Flush at the end of the XmlWriter overload pushes the output through.
            XmlTextWriter writer = new XmlTextWriter(textWriter);
            writer.Formatting = Formatting.Indented;
            writer.Indentation = 2;
            Serialize(writer, o, namespaces);
        }

        /// <summary>
        /// Serialize methods
        /// </summary>
        /// <param name="stream">Output Stream of the message serialized</param>
        /// <param name="o">Object to be Serialized</param>
        public void Serialize(Stream stream, Object o)
        {
            // Null namespaces selects the default prefixed envelope, as in the TextWriter
            // overload.
            Serialize(stream, o, null);
        }

        /// <summary>
        /// Serialize methods
        /// </summary>
        /// <param name="stream">Output Stream of the message serialized</param>
        /// <param name="o">Object to be Serialized</param>
        /// <param name="namespaces">Custom namespaces collection</param>
        public void Serialize(Stream stream, Object o, XmlSerializerNamespaces namespaces)
        {
            // A null encoding makes XmlTextWriter write UTF-8 and omit the encoding attribute from
            // the declaration; the stream is left open for the caller.
            XmlTextWriter writer = new XmlTextWriter(stream, null);
            writer.Formatting = Formatting.Indented;
            writer.Indentation = 2;
            Serialize(writer, o, namespaces);
        }

        /// <summary>
        /// Serialize methods
        /// </summary>
        /// <param name="xmlWriter">Output XmlWriter </param>
        /// <param name="o">Object to be Serialized</param>
        public void Serialize(XmlWriter xmlWriter, Object o)
        {
            Serialize(xmlWriter, o, null);
        }

        /// <summary>
        /// Serialize methods
        /// </summary>
        /// <param name="xmlWriter">Output XmlWriter</param>
        /// <param name="o">Object to be Serialized</param>
        /// <param name="namespaces">Custom namespaces collection</param>
        public void Serialize(XmlWriter xmlWriter, Object o, XmlSerializerNamespaces namespaces)
        {
            // The XML declaration is written first, so xmlWriter must still be at the start of the
            // document; an XmlTextWriter that already holds content throws here.
            xmlWriter.WriteStartDocument();

            // A non-empty namespaces collection replaces the built-in prefixes: the Envelope is
            // started with no explicit prefix, and only the supplied prefixes are declared on it.
            if (namespaces != null && namespaces.Count > 0)
            {
                xmlWriter.WriteStartElement(SoapEnvelope, SoapNamespace);

                XmlQualifiedName[] qualifiedNames = namespaces.ToArray();
                for (int i = 0; i < qualifiedNames.Length; i++)
                {
                    String nsName = qualifiedNames[i].Name;
                    String nsVal = qualifiedNames[i].Namespace;
                    // An empty namespace URI skips the lookup and counts as prefix ""; for any
                    // other URI, LookupPrefix returns the prefix already bound in scope, or null.
                    String existingPrefix = (nsVal == null || nsVal.Length == 0) ? "" : xmlWriter.LookupPrefix(nsVal);
                    // A declaration is written only when the URI is unbound or bound under a
                    // different prefix, so a prefix already in place is not declared twice.
                    if (existingPrefix == null || existingPrefix != nsName)
                    {
                        xmlWriter.WriteAttributeString("xmlns", nsName, null, nsVal);
                    }
                }
            }
            else
            {
                // In the default case Envelope uses the s prefix, and soapenc, xsi and xsd are
                // declared so that SOAP-encoded content from XmlSerializer can refer to them.
                xmlWriter.WriteStartElement(SoapTag, SoapEnvelope, SoapNamespace);
                xmlWriter.WriteAttributeString("xmlns", SoapTag, null, SoapNamespace);
                xmlWriter.WriteAttributeString("xmlns", "soapenc", null, SoapEncoding);
                xmlWriter.WriteAttributeString("xmlns", "xsi", null, "http://www.w3.org/2001/XMLSchema-instance");
                xmlWriter.WriteAttributeString("xmlns", "xsd", null, "http://www.w3.org/2001/XMLSchema");
            }

            // Body is written in SoapNamespace; in the default case the writer finds s already
            // bound and uses it.
            xmlWriter.WriteStartElement(SoapBody, SoapNamespace);
            // encodingStyle is added only when namespaces is null; an empty but non-null
            // collection gets the default prefixes without this attribute.
            if (namespaces == null)
            {
                xmlWriter.WriteAttributeString(SoapTag, SoapEncodingStyle, null, SoapEncoding);
            }

            // The same namespaces collection is passed on, so the payload uses the prefixes
            // declared on the envelope.
            this.serializer.Serialize(xmlWriter, o, namespaces);

            // Closes Body, then Envelope; the document itself is not ended, and Flush sends what
            // has been written to the underlying writer or stream.
            xmlWriter.WriteEndElement();
            xmlWriter.WriteEndElement();

            xmlWriter.Flush();
        }

        #endregion

        #region Deserialize

        /// <summary>
        /// Deserialize methods
        /// </summary>
        /// <param name="stream">Input stream to be de-serialized</param>
        /// <returns>Deserialized Object</returns>
        public Object Deserialize(Stream stream)
        {
            // Keeps only significant whitespace, normalizes attribute values, and sets a null
            // XmlResolver so the reader fetches no external resources; the TextReader overload
            // applies the same options.
            XmlTextReader xmlReader = new XmlTextReader(stream);
            xmlReader.WhitespaceHandling = WhitespaceHandling.Significant;
            xmlReader.Normalization = true;
            xmlReader.XmlResolver = null;
            return Deserialize(xmlReader);
        }

        /// <summary>
        /// Deserialize methods
        /// </summary>
        /// <param name="textReader">Input TextReader to be de-serialized</param>
        /// <returns>Deserialized Object</returns>
        public Object Deserialize(TextReader textReader)
        {
            XmlTextReader xmlReader = new XmlTextReader(textReader);
            xmlReader.WhitespaceHandling = WhitespaceHandling.Significant;
            xmlReader.Normalization = true;
            xmlReader.XmlResolver = null;
            return Deserialize(xmlReader);
        }

        /// <summary>
        /// Deserialize methods
        /// </summary>
        /// <param name="xmlReader">Input XmlReader to be de-serialized</param>
        /// <returns>Deserialized Object</returns>
        public Object Deserialize(XmlReader xmlReader)
        {
            Object o = null;
            // ReadStartElement first moves past the declaration, comments and whitespace, then
            // throws XmlException if the next element is not the SOAP Envelope.
            xmlReader.ReadStartElement(SoapEnvelope, SoapNamespace);
            xmlReader.ReadStartElement(SoapBody, SoapNamespace);
            // A Fault as the first child of Body means the call failed; its parts are read in the
            // fixed order faultcode, faultstring, then an optional detail.
            if (xmlReader.IsStartElement(SoapFault,SoapNamespace))
            {
                xmlReader.ReadStartElement(SoapFault, SoapNamespace);
                // Here faultcode and faultstring are expected unqualified, as in the response
                // readers further down.
                xmlReader.ReadStartElement(SoapFaultCode);
                // ReadContentAsString reads the text up to the faultcode end tag, which
                // ReadEndElement then consumes.
                String faultCode = xmlReader.ReadContentAsString();
                xmlReader.ReadEndElement();

                xmlReader.ReadStartElement(SoapFaultMessage);
                String faultMessage = xmlReader.ReadContentAsString();
                String faultDetail = string.Empty;
                xmlReader.ReadEndElement();

                // detail is optional; when it is absent, faultDetail stays empty and becomes the
                // message of the wrapped InvalidOperationException.
                if (xmlReader.IsStartElement(SoapFaultDetail))
                {
                    xmlReader.ReadStartElement(SoapFaultDetail);
                    faultDetail = xmlReader.ReadContentAsString();
                    xmlReader.ReadEndElement();
                }
                // Closes Fault, Body and Envelope, so the reader is past the whole message before
                // the exception is thrown.
                xmlReader.ReadEndElement();

                xmlReader.ReadEndElement();
                xmlReader.ReadEndElement();

                // faultstring becomes the FaultException reason and faultcode its code, while
                // detail travels inside an ExceptionDetail built from an
                // InvalidOperationException.
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(new InvalidOperationException(faultDetail)), faultMessage, new FaultCode(faultCode));
            }
            try
            {
                // The serializer reads the single payload element inside Body, using the mapping
                // built in the constructor.
                o = serializer.Deserialize(xmlReader);
            }
            catch(InvalidOperationException invalidEx)
            {
                // When the serializer rejects the current element, the text at the reader's
                // position is read. If, after trimming, it equals s:Fault ignoring case (for
                // example " S:FAULT "), a FaultException is thrown with that text as its code and
                // a null reason; otherwise the original exception propagates.
                String faultCode = xmlReader.ReadString();
                if(faultCode.Trim().ToLowerInvariant().Equals(SoapFaultElement.ToLowerInvariant()))
                {
                    String faultMessage = null;
                    throw new FaultException<ExceptionDetail>(new ExceptionDetail(invalidEx), faultMessage, new FaultCode(faultCode));
                }
                else
                {
                    String message = "The Element \"" + xmlReader.ReadString() + "\" is not a FunctionType. ";

                    throw;
                }
            }
            // On success these reads close Body and Envelope; anything left after the payload
            // makes them throw.
            xmlReader.ReadEndElement();
            xmlReader.ReadEndElement();
            return o;
        }

        #endregion

        #region Deserialize EmbeddedSoapMethodResponse

        /// <summary>
        /// Reads an envelope whose body holds either EmbeddedSoapMethodResponse or a SOAP Fault.
        /// HResult and OutParams are required and ReturnValue is optional; a missing required
        /// element or a wrong order raises XmlException from ReadStartElement.
        /// </summary>
        public EmbeddedSoapMethodResponse DeserializeEmbeddedSoapMethodResponse(XmlReader xmlReader)
        {
            EmbeddedSoapMethodResponse embeddedSoapMethodResponse = null;
            // -1 is kept when the HResult element is empty, so an empty HResult is reported as -1
            // rather than 0.
            int hResult = -1;
            object returnValue = null;
            List<Object> paramValues = new List<Object>();

            String tempReadContent = string.Empty;

            xmlReader.ReadStartElement(SoapEnvelope, SoapNamespace);
            xmlReader.ReadStartElement(SoapBody, SoapNamespace);

            if (xmlReader.IsStartElement(SoapEmbeddedSoapMethodResponse))
            {
                xmlReader.ReadStartElement(SoapEmbeddedSoapMethodResponse);
                xmlReader.ReadStartElement(SoapEmbeddedSoapMethodResult);
                {
                    xmlReader.ReadStartElement(SoapEmbeddedSoapMethodResultHResult);
                    {
                        tempReadContent = xmlReader.ReadContentAsString();
                        if (tempReadContent != String.Empty)
                        {
                            // Convert.ToInt32 parses decimal text, so "-2147467259" gives that
                            // value; non-numeric text throws FormatException.
                            hResult = System.Convert.ToInt32(tempReadContent);
                        }
                    }
                    xmlReader.ReadEndElement();
                    if (xmlReader.IsStartElement(SoapEmbeddedSoapMethodResultReturnValue))
                    {
                        String type = String.Empty;
                        // The first attribute's value is taken as the type name whatever that
                        // attribute is called, so xsi:type="xsd:int" gives xsd:int; with no
                        // attributes the type stays empty, which CastObject treats as string.
                        if (xmlReader.HasAttributes)
                        {
                            type = xmlReader.GetAttribute(0);
                        }

                        xmlReader.ReadStartElement(SoapEmbeddedSoapMethodResultReturnValue);
                        {
                            // Empty content leaves returnValue null; the boolean that CastObject
                            // returns is not checked here.
                            tempReadContent = xmlReader.ReadContentAsString();
                            if (tempReadContent != String.Empty)
                            {
                                CastObject(type, tempReadContent, out returnValue);
                            }
                        }
                        xmlReader.ReadEndElement();
                    }
                    // OutParams is required; a response without it fails here with XmlException.
                    xmlReader.ReadStartElement(SoapEmbeddedSoapMethodResultOutParams);
                    {
                        // Each out parameter is read in document order; empty or uncastable items
                        // are kept as null, so positions in OutParams match the sender's list.
                        while (xmlReader.IsStartElement(SoapEmbeddedSoapMethodResultOutParamItem))
                        {
                            String type = String.Empty;
                            if (xmlReader.HasAttributes)
                            {
                                type = xmlReader.GetAttribute(0);
                            }

                            xmlReader.ReadStartElement(SoapEmbeddedSoapMethodResultOutParamItem);
                            {
                                tempReadContent = xmlReader.ReadContentAsString();
                                object outParamValue = null;
                                if (tempReadContent != String.Empty)
                                {
                                    CastObject(type, tempReadContent, out outParamValue);
                                }
                                paramValues.Add(outParamValue);
                            }
                            xmlReader.ReadEndElement();

                        }
                    }
                    xmlReader.ReadEndElement();
                }
                xmlReader.ReadEndElement();
                xmlReader.ReadEndElement();
                // The response object is created only after every element has been consumed, so a
                // read that fails partway returns no partly filled response.
                embeddedSoapMethodResponse = new EmbeddedSoapMethodResponse();
                embeddedSoapMethodResponse.HResult = hResult;
                embeddedSoapMethodResponse.ReturnValue = returnValue;
                embeddedSoapMethodResponse.OutParams = paramValues.ToArray();
            }
            else if (xmlReader.IsStartElement(SoapFault, SoapNamespace))
            {
                // Same fault handling as Deserialize: faultcode, then faultstring, then an
                // optional detail; Fault, Body and Envelope are then closed and a FaultException
                // is thrown.
                xmlReader.ReadStartElement(SoapFault, SoapNamespace);
                // As in the generic Deserialize, the fault children here are read without a
                // namespace.
                xmlReader.ReadStartElement(SoapFaultCode);
                String faultCode = xmlReader.ReadContentAsString();
                xmlReader.ReadEndElement();

                xmlReader.ReadStartElement(SoapFaultMessage);
                String faultMessage = xmlReader.ReadContentAsString();
                String faultDetail = string.Empty;
                xmlReader.ReadEndElement();

                if (xmlReader.IsStartElement(SoapFaultDetail))
                {
                    xmlReader.ReadStartElement(SoapFaultDetail);
                    faultDetail = xmlReader.ReadContentAsString();
                    xmlReader.ReadEndElement();
                }
                xmlReader.ReadEndElement();

                xmlReader.ReadEndElement();
                xmlReader.ReadEndElement();

                throw new FaultException<ExceptionDetail>(new ExceptionDetail(new InvalidOperationException(faultDetail)), faultMessage, new FaultCode(faultCode));
            }
            // Reached after a response, or when Body holds neither expected element, in which case
            // null is returned if the reader sits on the Body end tag.
            xmlReader.ReadEndElement();
            xmlReader.ReadEndElement();
            return embeddedSoapMethodResponse;
        }

        #endregion

        #region Serialize EmbeddedSoapMethod

        /// <summary>
        /// Null namespaces selects the default s-prefixed envelope with encodingStyle.
        /// </summary>
        public void SerializeEmbeddedSoapMethod(XmlWriter xmlWriter, Object o)
        {
            SerializeEmbeddedSoapMethod(xmlWriter, o, null);
        }

        public void SerializeEmbeddedSoapMethod(XmlWriter xmlWriter, Object o, XmlSerializerNamespaces namespaces)
        {
            // Any object that is not an EmbeddedSoapMethod, null included, is rejected before
            // anything is written, so the writer is untouched on this error.
            EmbeddedSoapMethod soapMethod = o as EmbeddedSoapMethod;
            if (soapMethod == null)
            {
                throw new InvalidOperationException("Unexpected object type. Expected type 'EmbeddedSoapMethodSoapMethod'");
            }

            // Envelope and Body are written as in the generic Serialize, but the call element is
            // built by hand instead of through serializer.
            xmlWriter.WriteStartDocument();

            if (namespaces != null && namespaces.Count > 0)
            {
                xmlWriter.WriteStartElement(SoapEnvelope, SoapNamespace);

                XmlQualifiedName[] qualifiedNames = namespaces.ToArray();
                for (int i = 0; i < qualifiedNames.Length; i++)
                {
                    String nsName = qualifiedNames[i].Name;
                    String nsVal = qualifiedNames[i].Namespace;
                    String existingPrefix = (nsVal == null || nsVal.Length == 0) ? "" : xmlWriter.LookupPrefix(nsVal);
                    if (existingPrefix == null || existingPrefix != nsName)
                    {
                        xmlWriter.WriteAttributeString("xmlns", nsName, null, nsVal);
                    }
                }
            }
            else
            {
                xmlWriter.WriteStartElement(SoapTag, SoapEnvelope, SoapNamespace);
                xmlWriter.WriteAttributeString("xmlns", SoapTag, null, SoapNamespace);
                xmlWriter.WriteAttributeString("xmlns", "soapenc", null, SoapEncoding);
                xmlWriter.WriteAttributeString("xmlns", "xsi", null, "http://www.w3.org/2001/XMLSchema-instance");
                xmlWriter.WriteAttributeString("xmlns", "xsd", null, "http://www.w3.org/2001/XMLSchema");
            }

            xmlWriter.WriteStartElement(SoapBody, SoapNamespace);
            if (namespaces == null)
            {
                xmlWriter.WriteAttributeString(SoapTag, SoapEncodingStyle, null, SoapEncoding);
            }
            xmlWriter.WriteStartElement(SoapEmbeddedSoapMethod);
            {
                xmlWriter.WriteStartElement(SoapEmbeddedSoapMethodFunctionName);
                {
                    xmlWriter.WriteValue(soapMethod.FunctionName);
                }
                xmlWriter.WriteEndElement();

                xmlWriter.WriteStartElement(SoapEmbeddedSoapMethodParams);
                {
                    // Parameters must not be null, because foreach over null throws. Each value is
                    // written as text through Convert.ToString, so no type information is sent: 42
                    // becomes "42", and a null item gives an empty ParameterItem.
                    foreach (Object parameter in soapMethod.Parameters)
                    {
                        xmlWriter.WriteStartElement(SoapEmbeddedSoapMethodParamItem);
                        {
                            xmlWriter.WriteValue(Convert.ToString(parameter));
                        }
                        xmlWriter.WriteEndElement();
                    }
                }
                // WriteFullEndElement keeps an empty list as <Parameters></Parameters> instead of
                // a self-closing tag.
                xmlWriter.WriteFullEndElement();
            }
            // Closes EmbeddedSoapMethod, Body and Envelope, in that order.
            xmlWriter.WriteEndElement();
            xmlWriter.WriteEndElement();

            xmlWriter.WriteEndElement();

            xmlWriter.Flush();
        }

        #endregion

        #region Cast

        /// <summary>
        /// Cast the types as specified in the spec to actual types in .Net
        /// </summary>
        /// <param name="type"> Inbound Type </param>
        /// <param name="tempReadContent">string content on the stream</param>
        /// <param name="returnValue">Casted return</param>
        /// <returns>returns true if the cast is successful, else false</returns>
        private Boolean CastObject(String type, String tempReadContent, out Object returnValue)
        {
            // returnValue stays null until a branch sets it, so an unrecognised type such as
            // xsd:dateTime returns true with a null value.
            returnValue = null;
            if (type == null)
            {
                // Null type or content throws; the readers pass String.Empty, not null, when no
                // type attribute is present.
                throw new NullReferenceException("The type cannot be null");
            }
            if (tempReadContent == null)
            {
                throw new NullReferenceException("The content cannot be null");
            }
            // Empty content counts as a successful cast to null; the readers already skip empty
            // content before calling.
            if (tempReadContent == String.Empty)
            {
                return true;
            }
            // A missing type is treated as string, so the raw text is returned.
            if (type == String.Empty)
                type = XmlSchemaTypes_String;
            // This check stands apart from the chain below; none of the later suffixes also ends a
            // name ending in string, so the text set here is never overwritten.
            if (type.EndsWith(XmlSchemaTypes_String))
            {
                returnValue = tempReadContent;
            }
            // Because EndsWith is case-sensitive, unsignedInt, unsignedLong, unsignedShort and
            // unsignedByte do not match int, long, short or byte, and each reaches its own branch
            // further down.
            if (type.EndsWith(XmlSchemaTypes_Int))
            {
                returnValue = Convert.ToInt32(tempReadContent);
            }
            else if (type.EndsWith(XmlSchemaTypes_Boolean))
            {
                returnValue = Convert.ToBoolean(tempReadContent);
            }
            else if (type.EndsWith(XmlSchemaTypes_BinaryBase64))
            {
                // Content tagged with a type ending in binary is decoded from base64 into a byte
                // array by Base64Codec.
                returnValue = Base64Codec.DecodeToBinaryBytes(tempReadContent);
            }
            else if (type.EndsWith(XmlSchemaTypes_Long))
            {
                returnValue = Convert.ToInt64(tempReadContent);
            }
            else if (type.EndsWith(XmlSchemaTypes_Double))
            {
                // double and float are parsed with the invariant culture, so "1.5" is 1.5 on any
                // machine; the integer branches use Convert, which follows the current culture.
                returnValue = Convert.ToDouble(tempReadContent, CultureInfo.InvariantCulture);
            }
            else if (type.EndsWith(XmlSchemaTypes_Float))
            {
                returnValue = Single.Parse(tempReadContent, CultureInfo.InvariantCulture);
            }
            else if (type.EndsWith(XmlSchemaTypes_Short))
            {
                returnValue = Convert.ToInt16(tempReadContent);
            }
            else if (type.EndsWith(XmlSchemaTypes_Byte))
            {
                returnValue = Convert.ToByte(tempReadContent);
            }
            else if (type.EndsWith(XmlSchemaTypes_UByte))
            {
                returnValue = Convert.ToByte(tempReadContent);
            }
            else if (type.EndsWith(XmlSchemaTypes_UInt))
            {
                returnValue = Convert.ToUInt32(tempReadContent);
            }
            else if (type.EndsWith(XmlSchemaTypes_ULong))
            {
                returnValue = Convert.ToUInt64(tempReadContent);
            }
            else if (type.EndsWith(XmlSchemaTypes_UShort))
            {
                returnValue = Convert.ToUInt16(tempReadContent);
            }
            // Returns true on every path that does not throw. Bad text such as "abc" for int
            // throws FormatException, and a value out of range such as "300" for unsignedByte
            // throws OverflowException, both reaching the reader's caller.
            return true;
        }

        #endregion

        #region UnencryptedSoapMethodResponse

        /// <summary>
        /// Same parsing as DeserializeEmbeddedSoapMethodResponse, with the Unencrypted element
        /// names and result type.
        /// </summary>
        public UnencryptedSoapMethodResponse DeserializeUnencryptedSoapMethodResponse(XmlReader xmlReader)
        {
            UnencryptedSoapMethodResponse unencryptedSoapMethodResponse = null;
            // -1 stands for an empty HResult element.
            int hResult = -1;
            object returnValue = null;
            List<Object> paramValues = new List<Object>();

            String tempReadContent = string.Empty;

            xmlReader.ReadStartElement(SoapEnvelope, SoapNamespace);
            xmlReader.ReadStartElement(SoapBody, SoapNamespace);

            // Response received in case of successful communication
            if (xmlReader.IsStartElement(SoapUnencryptedSoapMethodResponse))
            {
                xmlReader.ReadStartElement(SoapUnencryptedSoapMethodResponse);
                xmlReader.ReadStartElement(SoapUnencryptedSoapMethodResult);
                {
                    xmlReader.ReadStartElement(SoapUnencryptedSoapMethodResultHResult);
                    {
                        tempReadContent = xmlReader.ReadContentAsString();
                        if (tempReadContent != String.Empty)
                        {
                            hResult = System.Convert.ToInt32(tempReadContent);
                        }
                    }
                    xmlReader.ReadEndElement();
                    if (xmlReader.IsStartElement(SoapUnencryptedSoapMethodResultReturnValue))
                    {
                        String type = String.Empty;
                        if (xmlReader.HasAttributes)
                        {
                            // As in the embedded reader, the type comes from the first attribute,
                            // whatever its name.
                            type = xmlReader.GetAttribute(0);
                        }

                        xmlReader.ReadStartElement(SoapUnencryptedSoapMethodResultReturnValue);
                        {
                            tempReadContent = xmlReader.ReadContentAsString();
                            if (tempReadContent != String.Empty)
                            {
                                CastObject(type, tempReadContent, out returnValue);
                            }
                        }
                        xmlReader.ReadEndElement();
                    }
                    xmlReader.ReadStartElement(SoapUnencryptedSoapMethodResultOutParams);
                    {
                        // The loop ends at the first element not named OutParamItem, normally the
                        // OutParams end tag that the next ReadEndElement consumes.
                        while (xmlReader.IsStartElement(SoapUnencryptedSoapMethodResultOutParamItem))
                        {
                            String type = String.Empty;
                            if (xmlReader.HasAttributes)
                            {
                                type = xmlReader.GetAttribute(0);
                            }

                            xmlReader.ReadStartElement(SoapUnencryptedSoapMethodResultOutParamItem);
                            {
                                tempReadContent = xmlReader.ReadContentAsString();
                                object outParamValue = null;
                                if (tempReadContent != String.Empty)
                                {
                                    CastObject(type, tempReadContent, out outParamValue);
                                }
                                paramValues.Add(outParamValue);
                            }
                            xmlReader.ReadEndElement();

                        }
                    }
                    xmlReader.ReadEndElement();
                }
                xmlReader.ReadEndElement();
                xmlReader.ReadEndElement();


                // The result object is created only after the whole Result element has been
                // consumed.
                unencryptedSoapMethodResponse = new UnencryptedSoapMethodResponse();
                unencryptedSoapMethodResponse.HResult = hResult;
                unencryptedSoapMethodResponse.ReturnValue = returnValue;
                unencryptedSoapMethodResponse.OutParams = paramValues.ToArray();
            }
            // Response when there is an error in communication
            else if (xmlReader.IsStartElement(SoapFault, SoapNamespace))
            {
                // A Fault is read as faultcode, faultstring and an optional detail, then the
                // message is closed and a FaultException is thrown.
                xmlReader.ReadStartElement(SoapFault, SoapNamespace);
                xmlReader.ReadStartElement(SoapFaultCode);
                String faultCode = xmlReader.ReadContentAsString();
                xmlReader.ReadEndElement();

                xmlReader.ReadStartElement(SoapFaultMessage);
                String faultMessage = xmlReader.ReadContentAsString();
                String faultDetail = string.Empty;
                xmlReader.ReadEndElement();

                if (xmlReader.IsStartElement(SoapFaultDetail))
                {
                    xmlReader.ReadStartElement(SoapFaultDetail);
                    faultDetail = xmlReader.ReadContentAsString();
                    xmlReader.ReadEndElement();
                }
                xmlReader.ReadEndElement();

                xmlReader.ReadEndElement();
                xmlReader.ReadEndElement();

                throw new FaultException<ExceptionDetail>(new ExceptionDetail(new InvalidOperationException(faultDetail)), faultMessage, new FaultCode(faultCode));
            }
            // Reached after the response branch, or when Body holds neither element, in which case
            // null is returned if the reader is at the Body end tag.
            xmlReader.ReadEndElement();
            xmlReader.ReadEndElement();
            return unencryptedSoapMethodResponse;
        }

        #endregion

        #region Serialize UnencryptedSoapMethod

        /// <summary>
        /// Null namespaces selects the default envelope with encodingStyle on Body.
        /// </summary>
        public void SerializeUnencryptedSoapMethod(XmlWriter xmlWriter, Object o)
        {
            SerializeUnencryptedSoapMethod(xmlWriter, o, null);
        }

        public void SerializeUnencryptedSoapMethod(XmlWriter xmlWriter, Object o, XmlSerializerNamespaces namespaces)
        {
            // Null or any other type is rejected before anything is written.
            UnencryptedSoapMethod unencryptedSoapMethod = o as UnencryptedSoapMethod;
            if (unencryptedSoapMethod == null)
            {
                throw new InvalidOperationException("Unexpected object type. Expected type 'UnencryptedSoapMethod'");
            }

            // The output layout matches SerializeEmbeddedSoapMethod except for the
            // UnencryptedSoapMethod element name.
            xmlWriter.WriteStartDocument();

            if (namespaces != null && namespaces.Count > 0)
            {
                xmlWriter.WriteStartElement(SoapEnvelope, SoapNamespace);

                XmlQualifiedName[] qualifiedNames = namespaces.ToArray();
                for (int i = 0; i < qualifiedNames.Length; i++)
                {
                    String nsName = qualifiedNames[i].Name;
                    String nsVal = qualifiedNames[i].Namespace;
                    String existingPrefix = (nsVal == null || nsVal.Length == 0) ? "" : xmlWriter.LookupPrefix(nsVal);
                    if (existingPrefix == null || existingPrefix != nsName)
                    {
                        xmlWriter.WriteAttributeString("xmlns", nsName, null, nsVal);
                    }
                }
            }
            else
            {
                xmlWriter.WriteStartElement(SoapTag, SoapEnvelope, SoapNamespace);
                xmlWriter.WriteAttributeString("xmlns", SoapTag, null, SoapNamespace);
                xmlWriter.WriteAttributeString("xmlns", "soapenc", null, SoapEncoding);
                xmlWriter.WriteAttributeString("xmlns", "xsi", null, "http://www.w3.org/2001/XMLSchema-instance");
                xmlWriter.WriteAttributeString("xmlns", "xsd", null, "http://www.w3.org/2001/XMLSchema");
            }

            xmlWriter.WriteStartElement(SoapBody, SoapNamespace);
            if (namespaces == null)
            {
                xmlWriter.WriteAttributeString(SoapTag, SoapEncodingStyle, null, SoapEncoding);
            }

            xmlWriter.WriteStartElement(SoapUnencryptedSoapMethod);
            {
                xmlWriter.WriteStartElement(SoapUnencryptedSoapMethodFunctionName);
                {
                    xmlWriter.WriteValue(unencryptedSoapMethod.FunctionName);
                }
                xmlWriter.WriteEndElement();

                xmlWriter.WriteStartElement(SoapUnencryptedSoapMethodParams);
                {
                    // Parameters must not be null; each item is written as Convert.ToString text,
                    // and a null item as an empty element.
                    foreach (Object parameter in unencryptedSoapMethod.Parameters)
                    {
                        xmlWriter.WriteStartElement(SoapUnencryptedSoapMethodParamItem);
                        {
                            xmlWriter.WriteValue(Convert.ToString(parameter));
                        }
                        xmlWriter.WriteEndElement();
                    }
                }
                // Writes a full end tag even when no parameters were written.
                xmlWriter.WriteFullEndElement();
            }
            xmlWriter.WriteEndElement();
            xmlWriter.WriteEndElement();

            xmlWriter.WriteEndElement();

            xmlWriter.Flush();
        }

        #endregion
    }

    #region Embedded Soap Method - Communication between the Proxy/Surrogate

    /// <summary>
    /// Request data for SerializeEmbeddedSoapMethod: FunctionName fills the FunctionName element,
    /// and each Parameters entry becomes one ParameterItem text value.
    /// </summary>
    public class EmbeddedSoapMethod
    {
        public String FunctionName { get; set; }
        public object[] Parameters { get; set; }
    }

    /// <summary>
    /// Result of DeserializeEmbeddedSoapMethodResponse: HResult is -1 when its element was empty,
    /// ReturnValue is null when absent or empty, and OutParams holds one entry per OutParamItem, in
    /// order.
    /// </summary>
    public class EmbeddedSoapMethodResponse
    {
        public int HResult { get; set; }
        public object ReturnValue { get; set; }
        public object[] OutParams { get; set; }
    }

    #endregion

    #region Unencrypted Soap Method - Used Between the Library interacting with the product

    /// <summary>
    /// Request data for SerializeUnencryptedSoapMethod, laid out like EmbeddedSoapMethod.
    /// </summary>
    public class UnencryptedSoapMethod
    {
        public String FunctionName { get; set; }
        public object[] Parameters { get; set; }
    }

    /// <summary>
    /// Result of DeserializeUnencryptedSoapMethodResponse, with the same defaults as
    /// EmbeddedSoapMethodResponse.
    /// </summary>
    public class UnencryptedSoapMethodResponse
    {
        public int HResult { get; set; }
        public object ReturnValue { get; set; }
        public object[] OutParams { get; set; }
    }

    #endregion

}
