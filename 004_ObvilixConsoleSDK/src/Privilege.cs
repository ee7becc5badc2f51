/*
 * Describes one privilege of a product by name, display name and optional comment, all fixed at
 * construction and read through getters. Two privileges are equal when both the name and the
 * ProductId match; display name and comment play no part. The == and != operators route to Equals
 * after handling shared references and nulls, so operator comparisons and collection lookups
 * agree.
 */
using System;

using Obvilix.Console.Common;

namespace Obvilix.Console.SDK
{
    [Serializable]
    public class Privilege
    {
        private string                          m_privilegeDisplayName;
        private string                          m_privilegeName;
        private string                          m_comment;
        private ProductId                       m_productId;

        public ProductId ProductId
        {
            get
            {
                return m_productId;
            }
        }

        public string Name
        {
            get
            {
                return m_privilegeName;
            }
        }

        public string DisplayName
        {
            get
            {
                return m_privilegeDisplayName;
            }
        }

        public string Comment
        {
            get
            {
                return m_comment;
            }
        }

        public Privilege(ProductId product, string name, string displayName)
        {
            m_productId              = product;
            m_privilegeName          = name;
            m_privilegeDisplayName   = displayName;
        }

        public Privilege(ProductId product, string name, string displayName, string comment)
            : this(product, name, displayName)
        {
            m_comment                = comment;
        }

        public override bool Equals(object obj) 
        {
            // Compares names with string.Equals, so case matters, then compares the ProductId
            // through its own Equals.
            if (   m_privilegeName.Equals(((Privilege)obj).m_privilegeName)
                && m_productId.Equals(((Privilege)obj).m_productId))
            {
                return true;
            }
            return false;
        }

        public override int GetHashCode()
        {
            // Hashes only the name, which stays consistent with Equals because equal privileges
            // share it; same-named privileges of different products share a hash but still compare
            // unequal.
            return m_privilegeName == null ? 0 : m_privilegeName.GetHashCode();
        }

        private Privilege() { }

        public static bool operator ==(Privilege a, Privilege b)
        {
            // The same reference, including both null, counts as equal; exactly one null does not.
            if ((object)a == (object)b)
                return true;
            if ((object)a == null || (object)b == null)
                return false;

            return (a.Equals(b));
        }

        public static bool operator !=(Privilege a, Privilege b)
        {
            return !(a == b);
        }
    }
} // namespace Obvilix.Console.SDK
