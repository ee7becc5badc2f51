/*
 * Callback signature for configuration changes, receiving the sender and the change arguments.
 */
using System;

namespace Obvilix.Console.SDK
{
    public delegate void ConfigurationChangedHandler(Object sender, ConfigurationChangedEventArgs args);
}
