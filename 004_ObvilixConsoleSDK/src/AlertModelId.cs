using System;
using Obvilix.Console.Common;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// An alert model uniquely identifies the properties of an alert.
    /// </summary>
    [Serializable]
    public class AlertModelId
    {
        /// <summary>
        /// Separates the product from the type number in normalized strings, for example
        /// "&lt;product&gt;:1002".
        /// </summary>
        private const Char g_normalizeSeparatorChar = ':';

        private ProductId m_productId;
        private int m_alertTypeId;

        public ProductId ProductId
        {
            get { return m_productId; }
        }

        public int AlertTypeId
        {
            get { return m_alertTypeId; }
        }

        public AlertModelId(ProductId productId, int alertTypeId)
        {
            m_productId = productId;
            m_alertTypeId = alertTypeId;
        }

        public AlertModelId(AlertModelId src)
        {
            // The ProductId reference is shared, not cloned.
            m_productId = src.m_productId;
            m_alertTypeId = src.m_alertTypeId;
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            AlertModelId amid = obj as AlertModelId;
            if (((AlertModelId)null) == amid) return false;

            // Both the product and the type number must match. Throws if m_productId is null.
            return m_productId.Equals(amid.m_productId) &&
                m_alertTypeId.Equals(amid.m_alertTypeId);
        }

        public static bool operator ==(AlertModelId a, AlertModelId b)
        {
            // If both are null, or both are same instance, return true.
            if ((Object)a == (Object)b) return true;

            // If one is null, but not both, return false.
            if (((Object)a == null) || ((Object)b == null)) return false;

            // then let the standard logic do its thing...
            return a.Equals(b);
        }

        public static bool operator !=(AlertModelId a, AlertModelId b)
        {
            // reuse the operator above !
            return !(a == b);
        }

        public override int GetHashCode()
        {
            // OR-ing the two hashes makes collisions likely, but equal ids still always give equal
            // hashes.
            return m_productId.GetHashCode() | m_alertTypeId.GetHashCode();
        }

        public override String ToString()
        {
            // The plain form shows only the type number, so it is ambiguous across products.
            return ToString(false);
        }

        public String ToString(Boolean bNormalized)
        {
            if (bNormalized)
                return m_productId.ToString() + g_normalizeSeparatorChar.ToString() + m_alertTypeId.ToString();
            else
                return m_alertTypeId.ToString();
        }

        private AlertModelId()
        {
        }
    }
}
