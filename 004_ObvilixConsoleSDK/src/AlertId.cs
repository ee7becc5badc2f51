using System;
using Obvilix.Console.Common;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// An AlertId uniquely identifies an alert in the system.
    /// </summary>
    [Serializable]
    public sealed class AlertId : IComparable<AlertId>
    {
        /// <summary>
        /// -1 marks an unassigned id, which is what the parameterless constructor sets.
        /// </summary>
        private long m_value;

        /// <summary>
        /// Gets the long value used as the unique AlertId.
        /// </summary>
        public long Value
        {
            get { return m_value; }
        }

        public AlertId(long value)
        {
            m_value = value;
        }

        public AlertId()
        {
            m_value = -1;
        }

        public AlertId(AlertId alertId)
        {
            // Throws NullReferenceException if alertId is null.
            m_value = alertId.Value;
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            AlertId ai = obj as AlertId;
            // Equality is by value only, so two instances with the same number are equal and hash
            // alike.
            if (((AlertId)null) == ai) return false;

            return m_value.Equals(ai.m_value);
        }

        public static bool operator ==(AlertId a, AlertId b)
        {
            // If both are null, or both are same instance, return true.
            if ((Object)a == (Object)b) return true;

            // If one is null, but not both, return false.
            if (((Object)a == null) || ((Object)b == null)) return false;

            // then let the standard logic do its thing...
            return a.Equals(b);
        }

        public static bool operator !=(AlertId a, AlertId b)
        {
            return !(a == b);
        }

        public override int GetHashCode()
        {
            return m_value.GetHashCode();
        }

        public override String ToString()
        {
            return m_value.ToString();
        }

        /// <summary>
        /// Used when storing ranges of AlertId's
        /// </summary>
        /// <param name="other"></param>
        /// <returns>-1, 0 or 1 depending if this AlertId is less than, equal or greater than the provided AlertId</returns>
        public int CompareTo(AlertId other)
        {
            // The long subtraction can overflow when the values are far apart, for example
            // long.MaxValue minus -1 wraps to a negative number and the order comes out reversed.
            long result = m_value - other.Value;

            if (result < 0)
                return -1;
            else if (result > 0)
                return 1;
            else
                return 0;

        }
  }
}
