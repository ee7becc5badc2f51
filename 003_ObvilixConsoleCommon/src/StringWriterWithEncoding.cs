using System;
using System.IO;
using System.Text;

namespace Obvilix.Console.Common
{
    /// <summary>
    /// A StringWriter that reports the given encoding, so an XmlWriter over it declares that
    /// encoding instead of UTF-16.
    /// </summary>
    public class StringWriterWithEncoding : StringWriter
    {
        private Encoding m_encoding;

        public StringWriterWithEncoding(Encoding encoding)
        {
            m_encoding = encoding;
        }

        public override Encoding Encoding
        {
            get { return m_encoding; }
        }
    }
}
