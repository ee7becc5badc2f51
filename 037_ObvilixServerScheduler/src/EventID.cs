using System;

namespace Obvilix.Server.Scheduler
{
    /// <summary>
    /// Identifies one event definition. ToString gives the guid in a form Guid can parse again.
    /// </summary>
    [Serializable]
    public class EventID
    {
        private Guid m_EventGuid;

        public EventID()
        {
            m_EventGuid = Guid.NewGuid();
        }

        public EventID(Guid eventGuid)
        {
            m_EventGuid = eventGuid;
        }

        public override bool Equals(object obj)
        {
            var other = obj as EventID;
            return other != null && other.m_EventGuid.Equals(m_EventGuid);
        }

        public override int GetHashCode()
        {
            return m_EventGuid.GetHashCode();
        }

        public override string ToString()
        {
            return m_EventGuid.ToString("B");
        }
    }
}
