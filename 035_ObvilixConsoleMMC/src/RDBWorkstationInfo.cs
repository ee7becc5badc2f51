/*
 * Holds per-workstation records. PowerEventData pairs an event type with an event id.
 * RDBWorkstationInfo keeps a workstation's policy, its ECP id and its latest event, and these
 * cannot be changed from outside the class once it is constructed.
 */
namespace Obvilix.Console.MMC
{
    using System;

    public class PowerEventData
    {
        public int EventType { get; set; }
        public int EventId { get; set; }
    }

    public class RDBWorkstationInfo
    {
        private Guid m_WorkstationGuid;
        private int m_PolicyId;
        private int m_ECPId;
        private int m_LastEvent;
        private DateTime m_LastEventTime;

        public Guid WorkstationGuid
        {
            get { return m_WorkstationGuid; }
            private set { m_WorkstationGuid = value; }
        }
        public int PolicyId
        {
            get { return m_PolicyId; }
            private set { m_PolicyId = value; }
        }
        public int ECPId
        {
            get { return m_ECPId; }
            private set { m_ECPId = value; }
        }
        public int LastEvent
        {
            get { return m_LastEvent; }
            private set { m_LastEvent = value; }
        }

        public DateTime LastEventTime
        {
            get { return m_LastEventTime; }
            private set { m_LastEventTime = value; }
        }

        /// <summary>
        /// Starts a workstation with a fixed default event code and the current local time as its
        /// last event.
        /// </summary>
        public RDBWorkstationInfo(Guid workstationGuid, int policyId, int ecpId)
        {
            WorkstationGuid = workstationGuid;
            m_PolicyId = policyId;
            ECPId = ecpId;
            LastEvent = 1021;
            LastEventTime = DateTime.Now;
        }

        /// <summary>
        /// Restores a workstation with a known last event and its time, taken as given without
        /// checks.
        /// </summary>
        public RDBWorkstationInfo(Guid workstationGuid, int policyId, int ecpId, int lastEvent, DateTime lastEvetTime)
        {
            WorkstationGuid = workstationGuid;
            m_PolicyId = policyId;
            ECPId = ecpId;
            LastEvent = lastEvent;
            LastEventTime = lastEvetTime;
        }
    }
}
