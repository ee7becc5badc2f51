/*
 * Bundles a sender, the matched filter, its handler delegates and the matched events into one
 * value.
 */
using System.Collections.Generic;
using Obvilix.Console.SDK;

namespace Obvilix.Core.Server.EventNotification
{

  /// <summary>
  /// As a struct, each copy still shares the same handler and event lists.
  /// </summary>
  public struct NotificationParam
  {
    public object Sender { get; set; }
    public EventFilter Filter { get; set; }
    public List<EventFilterMatchHandler> Handler { get; set; }
    public List<WorkstationProductEvent> Events { get; set; }
  }
}
