/*
 * Wraps six status and product-event data store calls in a retry loop for database deadlocks. Each
 * override calls the base method up to MaxRetryForDeadlock times. It retries only when a
 * DataStoreException's ORIGINALDESCRIPTION contains the word deadlock, and rethrows any other
 * DataStoreException at once. UpdateStatus and LogProductEvent pause 500 ms between attempts and
 * rethrow after the last deadlock. The four GetStatusData methods retry immediately and, after the
 * last deadlock, log an error and return null.
 */
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;
using System.Collections.Generic;
using System.Linq;

namespace Obvilix.Console.DataStore
{
    public class ConsoleDataStoreAccess_Transactions : ConsoleDataStoreAccess
    {
        /// <summary>
        /// Counts attempts, not retries: the loops run i from 1 to 4, so the base method is called
        /// at most four times and retried at most three.
        /// </summary>
        static readonly int MaxRetryForDeadlock = 4;

        protected ConsoleDataStoreAccess_Transactions(bool notify)
            : base(notify)
        {
        }

        public override int UpdateStatus(WorkstationStatus workstationStatus)
        {
            int iRet = 0;

            // Worked case: deadlocks on attempts 1 to 3 and success on attempt 4 give three
            // traces, 1.5 s of sleeping and the result of the fourth call; a deadlock on attempt 4
            // as well is traced and rethrown.
            for (int i = 1; i <= MaxRetryForDeadlock; i++)
            {
                try
                {
                    iRet = base.UpdateStatus(workstationStatus);
                }
                catch (DataStoreException ds)
                {
                    // Only deadlock failures before the last attempt are retried; any other
                    // DataStoreException goes to the else branch and is rethrown on the first
                    // attempt.
                    if ((i < MaxRetryForDeadlock) && IsDeadlockText(ds.ORIGINALDESCRIPTION))
                    {
                        m_tracer.Trace("In CDSA_Transactions.UpdateStatus(): Deadlocked transaction occured. Exception: " + ds.ORIGINALDESCRIPTION);
                        System.Threading.Thread.Sleep(500); // just a little bit of delay in case the database is having trouble synchronizing. 
                    }
                    else
                    {
                        if ((i == MaxRetryForDeadlock) && IsDeadlockText(ds.ORIGINALDESCRIPTION))
                        {
                            m_tracer.Trace("In CDSA_Transactions.UpdateStatus(): Repeated deadlocking. Exception:"
                                            + ds.ORIGINALDESCRIPTION, ds);
                        }
                        throw ds;
                    }
                    // continue starts the next attempt; the break below is reached only when the
                    // base call returned without throwing.
                    continue;
                }
                break;
            }

            return iRet;
        }

        public override StatusDataResult GetStatusData(List<WorkstationId> workstationGuids)
        {
            // Stays null unless a base call succeeds, and that null is what callers get when every
            // attempt deadlocks.
            StatusDataResult result = null;

            for (int i = 1; i <= MaxRetryForDeadlock; i++)
            {
                try
                {
                    result = base.GetStatusData(workstationGuids);
                }
                catch (DataStoreException ds)
                {
                    // Unlike UpdateStatus, the read methods retry straight away with no sleep
                    // between attempts.
                    if ((i < MaxRetryForDeadlock) && IsDeadlockText(ds.ORIGINALDESCRIPTION))
                    {
                        m_tracer.Trace("In CDSA_Transactions.GetStatusData(): Deadlocked transaction occured. Exception: " + ds.ORIGINALDESCRIPTION);
                    }
                    else
                    {
                        if ((i == MaxRetryForDeadlock) && this.IsDeadlockText(ds.ORIGINALDESCRIPTION))
                        {
                            m_tracer.Error("In CDSA_Transactions.GetStatusData(): Repeated deadlocking. Exception:"
                                            + ds.ORIGINALDESCRIPTION, ds);
                            // Leaving the loop instead of throwing makes four consecutive
                            // deadlocks return the null result set above; non-deadlock errors are
                            // still rethrown.
                            break;
                        }
                        else
                            throw ds;
                    }
                    continue;
                }
                break;
            }

            return result;
        }

        public override StatusDataResult GetStatusDataAll()
        {
            StatusDataResult result = null;

            for (int i = 1; i <= MaxRetryForDeadlock; ++i)
            {
                try
                {
                    result = base.GetStatusDataAll();
                }
                catch (DataStoreException ds)
                {
                    if ((i < MaxRetryForDeadlock) && this.IsDeadlockText(ds.ORIGINALDESCRIPTION))
                    {
                        m_tracer.Trace("In CDSA_Transactions.GetStatusDataAll(): Deadlocked transaction occured. Exception: " + ds.ORIGINALDESCRIPTION);
                    }
                    else
                    {
                        if ((i == MaxRetryForDeadlock) && this.IsDeadlockText(ds.ORIGINALDESCRIPTION))
                        {
                            m_tracer.Error("In CDSA_Transactions.GetStatusDataAll(): Repeated deadlocking. Exception:"
                                            + ds.ORIGINALDESCRIPTION, ds);
                            // As in GetStatusData, a fourth deadlock is logged at error level and
                            // the method returns null rather than throwing.
                            break;
                        }
                        else
                            throw ds;
                    }
                    continue;
                }
                break;
            }

            return result;
        }

        public override StatusDataResult GetStatusDataRecent()
        {
            StatusDataResult result = null;

            for (int i = 1; i <= MaxRetryForDeadlock; ++i)
            {
                try
                {
                    result = base.GetStatusDataRecent();
                }
                catch (DataStoreException ds)
                {
                    if ((i < MaxRetryForDeadlock) && this.IsDeadlockText(ds.ORIGINALDESCRIPTION))
                    {
                        m_tracer.Trace("In CDSA_Transactions.GetStatusDataRecent(): Deadlocked transaction occured. Exception: " + ds.ORIGINALDESCRIPTION);
                    }
                    else
                    {
                        if ((i == MaxRetryForDeadlock) && this.IsDeadlockText(ds.ORIGINALDESCRIPTION))
                        {
                            m_tracer.Error("In CDSA_Transactions.GetStatusDataRecent(): Repeated deadlocking. Exception:"
                                            + ds.ORIGINALDESCRIPTION, ds);
                            // Four deadlocks in a row end here with a null return.
                            break;
                        }
                        else
                            throw ds;
                    }
                    continue;
                }
                break;
            }

            return result;
        }

        public override StatusDataResult GetStatusDataRecent2(params StatusItemId[] prm)
        {
            StatusDataResult result = null;

            for (int i = 1; i <= MaxRetryForDeadlock; ++i)
            {
                try
                {
                    // The same prm array is passed to each attempt, and a fourth deadlock returns
                    // null as in the other reads.
                    result = base.GetStatusDataRecent2(prm);
                }
                catch (DataStoreException ds)
                {
                    if ((i < MaxRetryForDeadlock) && this.IsDeadlockText(ds.ORIGINALDESCRIPTION))
                    {
                        m_tracer.Trace("In CDSA_Transactions.GetStatusDataRecent2(): Deadlocked transaction occured. Exception: " + ds.ORIGINALDESCRIPTION);
                    }
                    else
                    {
                        if ((i == MaxRetryForDeadlock) && this.IsDeadlockText(ds.ORIGINALDESCRIPTION))
                        {
                            m_tracer.Error("In CDSA_Transactions.GetStatusDataRecent2(): Repeated deadlocking. Exception:"
                                            + ds.ORIGINALDESCRIPTION, ds);
                            break;
                        }
                        else
                            throw ds;
                    }
                    continue;
                }
                break;
            }

            return result;
        }

        public override int LogProductEvent(WorkstationId workstationId, ProductEvent productEvent)
        {
            int iRet = 0;

            for (int i = 1; i <= MaxRetryForDeadlock; i++)
            {
                try
                {
                    iRet = base.LogProductEvent(workstationId, productEvent);
                }
                catch (DataStoreException ds)
                {
                    if ((i < MaxRetryForDeadlock) && this.IsDeadlockText(ds.ORIGINALDESCRIPTION))
                    {
                        m_tracer.Trace("In CDSA_Transactions.LogProductEvent(): Deadlocked transaction occured. Exception: " + ds.ORIGINALDESCRIPTION);
                        // Same 500 ms back-off as UpdateStatus, so three deadlocks add 1.5 s
                        // before the fourth and last attempt.
                        System.Threading.Thread.Sleep(500); // just a little bit of delay in case the database is having trouble synchronizing. 
                    }
                    else
                    {
                        if ((i == MaxRetryForDeadlock) && this.IsDeadlockText(ds.ORIGINALDESCRIPTION))
                        {
                            m_tracer.Trace("In CDSA_Transactions.LogProductEvent(): Repeated deadlocking. Exception:"
                                            + ds.ORIGINALDESCRIPTION, ds);
                        }
                        // Reached for any non-deadlock error and for a deadlock on the fourth
                        // attempt, so LogProductEvent never returns normally after four deadlocks.
                        throw ds;
                    }
                    continue;
                }
                break;
            }

            return iRet;
        }

        /// <summary>
        /// Null or empty text never counts as a deadlock. Contains does an ordinal, case-sensitive
        /// search, so a message that spells the word only as Deadlock does not match and is not
        /// retried.
        /// </summary>
        private bool IsDeadlockText(string text)
        {
            if (string.IsNullOrEmpty(text))
                return false;

            return text.Contains("deadlock");
        }
    }
}
