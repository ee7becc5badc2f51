/*
 * Lets callers subscribe to status insert/update notifications, and hooks the base class's status
 * and log-insert events only while at least one such subscriber exists. Subscribers collect in a
 * private delegate under g_eventsLock. Status changes reach subscribers with the original sender
 * and arguments. Log inserts are not forwarded and only trigger GetLogEventsLastProductId.
 */
using System;
using System.Data.SqlClient;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;

namespace Obvilix.Console.DataStore
{
    public class ConsoleDataStoreAccessEx_Combine : ConsoleDataStoreAccess_Transactions
    {
        #region constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        protected ConsoleDataStoreAccessEx_Combine(bool bNotify)
            : base(bNotify)
        {
            // The field is read when the handler runs rather than captured, so subscribers added
            // or removed later are seen; the null check covers a notification that arrives after
            // the last one has left.
            this.m_localStatusInsertUpdateHandler += (object sender, ChangeEventArgs arg) =>
            {
                if (this.m_StatusInsertUpdateSubscribers != null)
                    this.m_StatusInsertUpdateSubscribers(sender, arg);
            };

            this.m_localLogEventsInsertUpdateHandler += (object sender, ChangeEventArgs arg) =>
            {
                this.GetLogEventsLastProductId();
            };
        }

        #endregion

        #region override subscribe events

        /// <summary>
        /// Override StatusInsertUpdate.
        /// </summary>
        public override event DataStoreAccessHelper.DBChanged StatusInsertUpdate
        {
            add
            {
                lock (g_eventsLock)
                {
                    this.m_StatusInsertUpdateSubscribers += value;
                    // A length of 1 means this add took the delegate from empty to one entry, so
                    // the two base hooks are attached only on that first add.
                    if (this.m_StatusInsertUpdateSubscribers.GetInvocationList().Length == 1)
                    {
                        base.StatusInsertUpdate += this.m_localStatusInsertUpdateHandler;
                        base.LogEventsInsert += this.m_localLogEventsInsertUpdateHandler;
                    }
                }
            }
            remove
            {
                lock (g_eventsLock)
                {
                    this.m_StatusInsertUpdateSubscribers -= value;
                    // Delegate removal yields null once the last subscriber is gone, which is the
                    // signal to detach both local handlers.
                    if (this.m_StatusInsertUpdateSubscribers == null)
                    {
                        base.StatusInsertUpdate -= this.m_localStatusInsertUpdateHandler;
                        base.LogEventsInsert -= this.m_localLogEventsInsertUpdateHandler;
                    }
                }
            }
        }
        #endregion

        #region private member

        private DataStoreAccessHelper.DBChanged m_StatusInsertUpdateSubscribers;
        private DataStoreAccessHelper.DBChanged m_localStatusInsertUpdateHandler;
        private DataStoreAccessHelper.DBChanged m_localLogEventsInsertUpdateHandler;

        #endregion
    }
}
