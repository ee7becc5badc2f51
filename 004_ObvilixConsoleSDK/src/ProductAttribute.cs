using System;
using Obvilix.Console.Common;

namespace Obvilix.Console.SDK
{
    /// The ProductAttribute specifies the properties of a product. This attribute
    /// must be applied to the assembly, class, struct, or interface of a product.
    /// Only one use of this attribute is allowed per assembly, class, struct, or
    /// interface.
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface, AllowMultiple = false)]
    public class ProductAttribute : Attribute
    {
        /// <summary>
        /// Allowed only once per target, as AllowMultiple is false.
        /// </summary>
        private ProductId m_Product;

        /// This property returns the Product Id of a product. All loadins from the
        /// same manufacturer designed to interact with each other will have the same
        /// Product Id.
        public ProductId Product
        {
            get { return m_Product; }
        }

        /// This constructor must be called with the Product Guid Id to specify
        /// the product information.
        public ProductAttribute(String productGuid)
        {
            // The string is parsed when the attribute is built. A malformed GUID makes reading the
            // attribute fail.
            m_Product = new ProductId(productGuid);
        }
    }
}
