using System;

using Obvilix.Console.Common;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// Unique ID to identify every event on a product.
    /// </summary>
    [Serializable]
    public struct ProductEventId
    {
        private ProductId m_productId;  // Identifies the product sending the event.
        private int       m_eventCode;  // Unique ID for the event.

        /// <summary>
        /// Copy constructor for ProductId
        /// </summary>
        /// <param name="productId"></param>
        public ProductEventId(ProductId productId)
        {
            m_productId   = productId;
            // Minus one marks an event code that was not given.
            m_eventCode   = -1;
        } // public ProductEventId(ProductId productId)

        /// <summary>
        /// Copy constructor that takes event code.
        /// </summary>
        /// <param name="eventCode"></param>
        public ProductEventId(int eventCode)
        {
            // Left null; Equals and GetHashCode treat a null product id as a valid value.
            m_productId   = null;
            m_eventCode   = eventCode;
        } // public ProductEventId(int eventCode)

        /// <summary>
        /// Copy constructor that takes ID of the product and event code.
        /// </summary>
        /// <param name="productId"></param>
        /// <param name="eventCode"></param>
        public ProductEventId(ProductId productId, int eventCode)
        {
            m_productId   = productId;
            m_eventCode   = eventCode;
        } // public ProductEventId(ProductId productId, int eventCode)

        /// <summary>
        /// Copy constructor for ProductEventId
        /// </summary>
        /// <param name="src"></param>
        public ProductEventId(ProductEventId src)
        {
            m_productId   = new ProductId(src.m_productId);
            m_eventCode   = src.m_eventCode;
        } // public ProductEventId(ProductEventId src)

        public override bool Equals(object comp)
        {
            // Null or any other type is never equal.
            if (!(comp is ProductEventId))
                return false;
            ProductEventId    compare = (ProductEventId)comp;

            return object.Equals(m_productId, compare.m_productId) &&
                   m_eventCode == compare.m_eventCode;
        } // public override bool Equals(object comp)

        public override int GetHashCode()
        {
            // OR-ing the two hashes keeps equal ids hashing equal but makes collisions common.
            return (object.ReferenceEquals(m_productId, null) ? 0 : m_productId.GetHashCode()) | m_eventCode.GetHashCode();
        } // public override int GetHashCode()
        
        public int EventCode	
	    {
		get 
		{
			return m_eventCode;
		}
	    } // public int EventCode    

        public ProductId ProductId      
	    {
		get 
		{
			return m_productId;
		}
	    } // public ProductId ProductId    

        public override string ToString()
        {
            return ToString(false);
        } // public override string ToString()

        public string ToString(bool bNormalize)
        {
            if (bNormalize && !object.ReferenceEquals(m_productId, null))
            {
                // Normalised form is "product:code"; the plain form is only the code, so it is not
                // unique across products. Without a product id only the plain form is given.
                return m_productId.ToString() + ":" + m_eventCode.ToString();
            }
            else
            {
                return m_eventCode.ToString();
            }
        } // public string ToString(bool bNormalize)

    } // public struct ProductEventId
} // namespace Obvilix.Console.SDK
