#region Using Directives

using System;
using System.Runtime.Serialization;

#endregion

namespace Obvilix.Console.Common
{
    /// <summary>
    /// Identifies a product (a loadin) by its Guid; ids with the same Guid are equal.
    /// </summary>
    [Serializable]
    [DataContract]
    public sealed class ProductId : UniqueId
    {
        public ProductId(Guid guidToUse) : base(guidToUse) { }

        public ProductId(string guidString) : base(guidString) { }

        public ProductId(ProductId src) : base(src) { }

        public Guid Guid
        {
            get { return Id; }
        }

        public static ProductId Parse(string guidString)
        {
            return new ProductId(new Guid(guidString));
        }
    }
}
