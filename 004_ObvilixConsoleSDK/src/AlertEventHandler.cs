/*
 * Callback signature for alert events, receiving the sender and an AlertEvent.
 */
using System;
using Obvilix.Console.SDK.Collections;

namespace Obvilix.Console.SDK
{
    public delegate void AlertEventHandler(Object sender, AlertEvent args);
}
