/*
 * Forwards the workstation lookups and wake-ups of one WebWakeupImpl over WCF and pushes its
 * task-completion event to subscribed clients. A single instance takes concurrent calls, so the
 * subscriber table is the only state shared between requests, and every read or write of it holds
 * its lock. A client hears only of wake-ups that finish after it has subscribed.
 */
using System.Collections.Generic;
using System.ServiceModel;
using Obvilix.WakeupApi.WakeupApiContract;

namespace Obvilix.WakeupApi.WakeupApi
{
    /// <summary>
    /// The wake-up web service (WakeupApiService.svc in the WakeupApi application of the web site).
    /// One instance serves every client: lookups and wake-ups go to a WebWakeupImpl, and the result
    /// of each wake-up task goes to the callbacks of the clients that subscribed.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class WakeupApiService : IWakeupApi
    {
        private readonly WebWakeupImpl m_Impl;
        /// <summary>
        /// Keyed by client id, so one client holds at most one callback channel.
        /// </summary>
        private readonly Dictionary<WakeupApiClientId, IWakeupApiCallback> m_Subscribers = new Dictionary<WakeupApiClientId, IWakeupApiCallback>();

        public WakeupApiService()
        {
            m_Impl = new WebWakeupImpl();
            // The handler stays attached for the life of the service instance, so every task the
            // impl reports reaches OnWakeupTaskComplete.
            m_Impl.OpenWolTaskEvent += OnWakeupTaskComplete;
        }

        public string[] GetWorkstations(string wksName)
        {
            return m_Impl.GetWorkstations(wksName);
        }

        public string[] GetAllWorkstations()
        {
            return m_Impl.GetAllWorkstations();
        }

        public string GetWorkstationByIP(string ip)
        {
            return m_Impl.GetWorkstationByIP(ip);
        }

        public string[] GetWorkstationsBySubnet(string ip, byte subMin, byte subMax)
        {
            return m_Impl.GetWorkstationsBySubnet(ip, subMin, subMax);
        }

        public string[] GetWorkstationsInGroup(string groupName)
        {
            return m_Impl.GetWorkstationsInGroup(groupName);
        }

        public string[] GetWorkstationGroups()
        {
            return m_Impl.GetWorkstationGroups();
        }

        public void WakeUpWorkstations(string[] wksNames)
        {
            m_Impl.WakeUpWorkstations(wksNames);
        }

        public void WakeUpWorkstationsFromGroup(string wksGroupName)
        {
            m_Impl.WakeUpWorkstationsFromGroup(wksGroupName);
        }

        public void Subscribe(WakeupApiClientId openWOLClientId)
        {
            lock (m_Subscribers)
            {
                // OperationContext.Current is the caller's context, so the channel belongs to
                // whoever made this call; the indexer replaces an earlier channel for the same id
                // where Add would throw.
                m_Subscribers[openWOLClientId] = OperationContext.Current.GetCallbackChannel<IWakeupApiCallback>();
            }
        }

        public void Unsubscribe(WakeupApiClientId openWOLClientId)
        {
            lock (m_Subscribers)
            {
                // Remove on an unknown id just returns false, so unsubscribing twice does no harm.
                m_Subscribers.Remove(openWOLClientId);
            }
        }

        private void OnWakeupTaskComplete(bool success, Obvilix.Console.SDK.TaskId taskId, string statusMessage)
        {
            List<KeyValuePair<WakeupApiClientId, IWakeupApiCallback>> subscribers;
            lock (m_Subscribers)
            {
                // The snapshot is taken under the lock and the calls are made without it, so a
                // slow client cannot block Subscribe, and the Unsubscribe in the catch cannot
                // change the dictionary while it is being enumerated.
                subscribers = new List<KeyValuePair<WakeupApiClientId, IWakeupApiCallback>>(m_Subscribers);
            }
            foreach (var subscriber in subscribers)
            {
                try
                {
                    // The task id is not passed on, so each subscriber gets the result of every
                    // wake-up task, whoever started it.
                    subscriber.Value.OnOpenWolResult(success, statusMessage);
                }
                catch (CommunicationException)
                {
                    // A client that has gone away gets no further results.
                    Unsubscribe(subscriber.Key);
                }
            }
        }
    }
}
