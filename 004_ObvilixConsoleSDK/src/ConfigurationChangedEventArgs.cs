/*
 * Event data naming the product whose configuration changed; fixed at construction.
 */
using System;
using Obvilix.Console.Common;

namespace Obvilix.Console.SDK
{
    [Serializable]
    public class ConfigurationChangedEventArgs : EventArgs
    {
        public ProductId Product { get; private set; }

        public ConfigurationChangedEventArgs(ProductId product)
        {
            Product = product;
        }
    }
}
