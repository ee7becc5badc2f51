using System;
using System.Collections.Generic;
using System.Text;
using Obvilix.Console.Common;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// An AlertInfo is the notification of an incoming alert.
    /// AlertInfo does not contain the severity, email recipients, or any time related information.
    /// </summary>
    [Serializable]
    public class AlertInfo
    {
        private AlertModelId m_modelId;
        private List<WorkstationId> m_workstationIds;
        private string m_description;

        public AlertModelId ModelId
        {
            get { return m_modelId; }
        }

        /// <summary>
        /// Get the list of workstation ids that correspond to the alert
        /// </summary>
        public IList<WorkstationId> WorkstationIds
        {
            // Throws if the list was null. The wrapper is read-only but shares the caller's list,
            // so changes the caller makes to that list still show through.
            get { return m_workstationIds.AsReadOnly(); }
        }

		public string Description
		{
			get { return m_description; }
		}

		/// <summary>
        /// Creates an AlertInfo using an alert model id and a description.
        /// </summary>
        /// <param name="modelId">the alert model id associated to the new alert that is given by uxi communication interface and database generates giving alert id</param>
        /// <param name="workstationIds">a list of workstation ids associated to the new alert.</param>
        /// <param name="description">description of the new alert</param>
        public AlertInfo(
            AlertModelId modelId,
            List<WorkstationId> workstationIds,
            string description)
        {
            m_modelId = modelId;
            // The caller's list is stored, not copied.
            m_workstationIds = workstationIds;
            m_description = description;
        }

        public AlertInfo(AlertInfo alertInfo)
        {
            m_modelId = alertInfo.ModelId;
            if (alertInfo.m_workstationIds != null)
            {
                // The copy gets its own list. The AlertModelId and WorkstationId items are still
                // shared.
                m_workstationIds = new List<WorkstationId>(alertInfo.m_workstationIds);
            }
            m_description = alertInfo.Description;
        }

        public override String ToString()
        {
            StringBuilder workstationIdsStr = new StringBuilder("{");
            // Throws NullReferenceException when the workstation list is null, which the copy
            // constructor allows.
            foreach (WorkstationId wksId in m_workstationIds)
            {
                // A length greater than 1 means something follows the opening brace, so a
                // separator is needed.
                if (workstationIdsStr.Length > 1)
                {
                    workstationIdsStr.Append(", ");
                }
                workstationIdsStr.Append(wksId);
            }
            workstationIdsStr.Append("}");

            // Uses the normalized id, product and type, so alerts from different products are told
            // apart in logs.
            return "{" + m_modelId.ToString(true) + ", " + m_description + ", " + workstationIdsStr.ToString() + "}";
        }
    }
}
