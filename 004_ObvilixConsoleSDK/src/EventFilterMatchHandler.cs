/*
 * Callback receiving the sender, the matched EventFilter and the list of matching workstation
 * product events.
 */
using System;
using System.Collections.Generic;
using Obvilix.Console.Common;

namespace Obvilix.Console.SDK
{
    public delegate void EventFilterMatchHandler(Object sender, EventFilter filter, List<WorkstationProductEvent> events);
}
