/*
 * Wraps a Guid to identify a report; equality, hashing and text all come from that Guid, and the
 * default constructor makes a fresh random one.
 */
using System;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// Unique ID to identify a report.
    /// </summary>
    [Serializable]
    public sealed class ReportId
    {
        private Guid m_reportId;

        public ReportId()
        {
            m_reportId = Guid.NewGuid();
        }

        public ReportId(ReportId src)
        {
            // Rebuilds the Guid from its bytes, giving an equal value.
            m_reportId = new Guid(src.m_reportId.ToByteArray());
        }

        public ReportId(string guidString)
        {
            // Parsing follows the Guid string constructor, which throws on null or a badly formed
            // string.
            m_reportId = new Guid(guidString);
        }

        public override bool Equals(object comp)
        {
            if (comp == null)
                return false;

            return m_reportId.Equals(((ReportId)comp).m_reportId);
        }

        public override int GetHashCode()
        {
            return m_reportId.GetHashCode();
        }

        public override string ToString()
        {
            return m_reportId.ToString();
        }
    } // public class ReportId
} // namespace Obvilix.Console.SDK
