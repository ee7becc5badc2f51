/*
 * Holds a power plan's id, name, timestamp and list of schedule events as a serializable object.
 * Reading ScheduleEvents builds a new list of copied events, so edits to what a caller gets back
 * do not reach the plan. Only AddScheduleEvent and the ScheduleEvents setter change the stored
 * list.
 */
using System;
using System.Collections.Generic;

namespace Obvilix.Console.MMC
{
    [Serializable]
    public class CPowerPlan : Obvilix.Console.Common.XmlSerializerComparable
    {
        //Private members
        private int m_iPowerPlanId;
        private string m_sPowerPlanName = "";
        private string m_sPowerPlanTimeStamp = "";
        List<ScheduleEvent> m_vScheduleEvents;


        public CPowerPlan()
        {
            // The list starts empty so AddScheduleEvent can append without a prior set.
            this.m_vScheduleEvents = new List<ScheduleEvent>();
        }

        public int PowerPlanId
        {
            get { return this.m_iPowerPlanId; }
            set { this.m_iPowerPlanId = value; }
        }

        public string PowerPlanName
        {
            get { return this.m_sPowerPlanName; }
            set { this.m_sPowerPlanName = value; }
        }

        public string PowerPlanTimeStamp
        {
            get { return m_sPowerPlanTimeStamp; }
            set { m_sPowerPlanTimeStamp = value; }
        }


        public CPowerPlan(CPowerPlan powerPlan)
        {
            this.m_iPowerPlanId = powerPlan.m_iPowerPlanId;
            this.m_sPowerPlanName = powerPlan.m_sPowerPlanName;
            // Reads through the ScheduleEvents getter, so the new plan gets its own copy of each
            // event instead of sharing them with powerPlan.
            this.m_vScheduleEvents = powerPlan.ScheduleEvents;
        }

        public List<ScheduleEvent> ScheduleEvents
        {
            get
            {
                List<ScheduleEvent> schEvents = new List<ScheduleEvent>();
                foreach (ScheduleEvent schEvent in this.m_vScheduleEvents)
                {
                    schEvents.Add(new ScheduleEvent(schEvent));
                }
                return schEvents;
            }
            // Stores the given list itself, not a copy, so later changes to that list show in this
            // plan.
            set { this.m_vScheduleEvents = value; }
        }

        public void AddScheduleEvent(ScheduleEvent scheduleEvents)
        {
            this.m_vScheduleEvents.Add(scheduleEvents);
        }

        public override string ToString()
        {
            return this.m_sPowerPlanName;
        }
    }
}
