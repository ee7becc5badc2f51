/*
 * Keeps a set of subscribers of type H, each with a bit mask of group events, and routes each
 * raised event to the subscribers whose mask overlaps the event's mask. Subscription holds the
 * union of all masks, so a host can tell whether it still needs to be subscribed upstream;
 * SubscribeToEvents and UnsubscribeFromEvents return that answer. Every access to Handlers goes
 * through HandlerLock. The Notify callback runs outside the lock on a snapshot list.
 */
using System.Collections.Generic;

using Obvilix.Console.SDK.Groups;

namespace Obvilix.Common.Groups
{
    public class GroupEventManager<T, H>
        where T : GroupEventArgsBase
    {
        #region Declaration

        public delegate void OnNotify(IEnumerable<H> handlers, T eventArgs);

        #endregion

        #region Public properties

        public bool ShouldSubscribe
        {
            get
            {
                return Subscription != EWorkstationGroupsEvents.None;
            }
        }

        public EWorkstationGroupsEvents Subscription { get; set; }

        #endregion

        #region Protected properties
        /// <summary>
        /// The key is the subscriber; the value is the OR of every mask it has subscribed with.
        /// </summary>
        protected Dictionary<H, EWorkstationGroupsEvents> Handlers { get; set; }

        protected object HandlerLock;

        #endregion

        #region Events

        public event OnNotify Notify;

        #endregion

        #region Constructor

        public GroupEventManager ()
        {
            Subscription = EWorkstationGroupsEvents.None;
            HandlerLock = new object();
            Handlers = new Dictionary<H, EWorkstationGroupsEvents>();
        }

        #endregion

        #region Public Functions

        public void PerformNotification(T eventArgs)
        {
            List<H> handlers = new List<H>();

            lock (HandlerLock)
            {
                foreach (var entry in Handlers)
                {
                    // Any shared bit selects the handler, e.g. a handler subscribed for two events
                    // is picked for an event carrying either one.
                    if ((entry.Value & eventArgs.EventMask) != EWorkstationGroupsEvents.None)
                    {
                        handlers.Add(entry.Key);
                    }
                }
            }

            // Raised even when no handler matched, with an empty list.
            if (Notify != null)
            {
                Notify(handlers, eventArgs);
            }
        }

        #endregion

        #region Public helpers

        public bool SubscribeToEvents(EWorkstationGroupsEvents eventMask, H handler)
        {
            lock (HandlerLock)
            {
                if (eventMask != EWorkstationGroupsEvents.None)
                {
                    if (Handlers.ContainsKey(handler))
                    {
                        // Subscribing again adds to the existing mask instead of replacing it.
                        Handlers[handler] |= eventMask;
                    }
                    else
                    {
                        Handlers.Add(handler, eventMask);
                    }
                }

                Subscription |= eventMask;

                // A None mask registers nothing but still reports whether any subscription exists.
                return (Subscription != EWorkstationGroupsEvents.None);
            }
        }
        
        public bool UnsubscribeFromEvents (H hanlder)
        {
            lock (HandlerLock)
            {
                Handlers.Remove(hanlder);

                // Rebuilt from the remaining masks, so removing one handler clears only the bits
                // that no other handler still needs.
                Subscription = EWorkstationGroupsEvents.None;

                // recalculate subscription
                foreach (var mask in Handlers.Values)
                {
                    Subscription |= mask;
                }

                // notify host if we need to unsubscribe or not
                if (Subscription == EWorkstationGroupsEvents.None)
                {
                    Handlers.Clear();
                    return false;
                }

                return true;
            }
        }

        #endregion
    }
}
