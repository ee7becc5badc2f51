using System;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// Local representation of a User. Can be derived from by any product that wants to extend the Core's notion of a User.
    /// </summary>
    [Serializable]
    public class LoadinUser : User
    {
        /// <summary>
        /// Gets the Product Id corresponding to this User.
        /// </summary>
        public Obvilix.Console.Common.ProductId ProductId
        { get; private set; }

        /// <summary>
        /// Constructor that specifies the initial display name.
        /// </summary>
        /// <param name="productInfo">this user's product information.</param>
        public LoadinUser(ProductInfo productInfo)
            : base(productInfo.DisplayName)
        {
            // The user's display name comes from the product's display name; ProductId ties the
            // user to that product.
            ProductId = productInfo.ProductId;
        }

        /// <summary>
        /// Protected constructor to support implementation of CopyFrom method. 
        /// </summary>
        /// <param name="user">The source</param>
        protected LoadinUser(LoadinUser user)
            : base(user)
        {
            ProductId = user.ProductId;
        }

        /// <summary>
        /// Method to clone a user.
        /// </summary> 
        /// <returns>The cloned user</returns>
        public override User Clone()
        {
            // Uses the copy constructor so a cloned user keeps the ProductId, not only the base
            // fields.
            return new LoadinUser(this);
        }
    }
}
