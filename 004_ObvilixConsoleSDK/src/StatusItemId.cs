using System;
using System.Text.RegularExpressions;
using Obvilix.Console.Common;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// The StatusItemId also contains the ProductId as we need
    /// a full uid ie: <productId, id>, because many products may want to
    /// have an item with the same ID, for example "description" or "version"
    /// this also guarantees uids for all products, so we don't need
    /// to coordinate id's across multiple products, we still need to coordinate
    /// across item we use in our product arbitrarily, but not with the other products from others
    /// </summary>
    [Serializable]
    public sealed class StatusItemId
    {
        private ProductId m_productId;
        private string m_statusItemId;

        /// <summary>
        /// Gets the ProductId
        /// </summary>
        public ProductId ProductId
        {
            get { return m_productId; }
        }

        public string Id
        {
            get { return m_statusItemId; }
            // do not add set as this object can't be changed after creation
        }

        /// <summary>
        /// here is constructor
        /// </summary>
        public StatusItemId(ProductId productId, string idString)
            : this(productId, idString, false)
        {
        }

        /// <summary>
        /// With skipIDCheck true, the id is stored without any check, so null or non-conforming ids
        /// can exist and GetHashCode will then throw on a null id.
        /// </summary>
        public StatusItemId(ProductId productId, string idString, bool skipIDCheck)
        {
            m_productId = productId;
            m_statusItemId = idString;
            if (!skipIDCheck)
            {
                if (idString == null)
                {
                    // This throws NullReferenceException on purpose instead of
                    // ArgumentNullException.
                    throw new NullReferenceException("The string used as identifier cannot be null");
                }
                // Identifier should be ^[a-zA-Z][\w|-]*$
                var regexp = new Regex(@"^[a-zA-Z][\w|-]*$");
                if (!regexp.IsMatch(idString))
                {
                    throw new System.ApplicationException("The string used as identifier doesn't conform to rules for the format of regular identifiers.");
                }
            }
        }

        /// <summary>
        /// A copy constructor does not repeat the format check, so an unchecked id stays unchecked.
        /// </summary>
        public StatusItemId(StatusItemId src)
        {
            m_productId = src.m_productId;
            m_statusItemId = src.m_statusItemId;
        }

        public override string ToString()
        {
            // Only the id string is returned, without the product, so two items from different
            // products can print the same text.
            return m_statusItemId;
        }

        public override bool Equals(object obj)
        {
            StatusItemId other = obj as StatusItemId;
            // ReferenceEquals is used so the overloaded == below is not called from inside Equals.
            if (ReferenceEquals(other, null))
            {
                return false;
            }
            return m_productId.Equals(other.m_productId) &&
                m_statusItemId == other.m_statusItemId;
        }

        public override int GetHashCode()
        {
            // OR keeps this consistent with Equals, because equal product and id always give equal
            // hashes.
            return m_productId.GetHashCode() | m_statusItemId.GetHashCode();
        }

        public static Boolean operator ==(StatusItemId a, StatusItemId b)
        {
            // Two nulls compare as equal, and a null compared with a non-null is unequal.
            if (ReferenceEquals(a, b))
            {
                return true;
            }
            if (ReferenceEquals(a, null) || ReferenceEquals(b, null))
            {
                return false;
            }
            return a.Equals(b);
        }

        public static Boolean operator !=(StatusItemId a, StatusItemId b)
        {
            return !(a == b);
        }
    }
}
