/*
 * Callback signature for alert model events, receiving the sender and an AlertModelEvent.
 */
using System;
using Obvilix.Console.SDK.Collections;

namespace Obvilix.Console.SDK
{
    public delegate void AlertModelEventHandler(Object sender, AlertModelEvent args);
}
