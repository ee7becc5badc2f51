using System;
using System.Diagnostics.CodeAnalysis;
using System.ComponentModel;
using System.Security.Principal;
using Obvilix.Console.Common;

namespace Obvilix.Console.SDK
{
	/// <summary>
	/// This class is an SDK representation of an alert remoted to
	/// the console.
	/// </summary>
	/// 
	/// <remarks>
	/// The console maintains database tables of these alerts. On the plugin side,
	/// this would be a subset of the full details of the alert. In particular, some
	/// plugins may not keep all of the db columns...
	/// </remarks>

	[Serializable]
	public class Alert
	{

		#region member variables
		/// <summary>
		/// Instances are copied field by field in the copy constructor; Info and Id are shared, not
		/// cloned.
		/// </summary>
		private AlertId m_alertId;
		private AlertInfo m_alertInfo;
		private DateTime m_dateTime;
		private EStatus m_status;
		#endregion

		#region public properties
		/// <summary>
		/// Unique alert identifier
		/// </summary>
		public AlertId Id { get { return m_alertId; } }

		/// <summary>
		/// What actually happened...
		/// </summary>
		public AlertInfo Info { get { return m_alertInfo; } }

		/// <summary>
		/// Date/time that we're reporting the alert. Note that the resolution could
		/// be downgraded (milliseconds are discarded, etc) because of serialization
		/// requirements.
		/// </summary>
		public DateTime DateTime { get { return m_dateTime; } }

        /// <summary>
        /// State of this alert
        /// </summary>
        public EStatus Status
        {
            set { m_status = value; }
            get { return m_status; }
        }
        #endregion

		#region public enums
        /// <summary>
        /// Alert States. Please note that alert states are also known as "status" in the UI.
        /// </summary>
        public enum EStatus
        {
            /// <summary>
            /// The description strings are resource tags for the display text, not the text itself.
            /// </summary>
            [DescriptionAttribute("tag_asn_AlertsNodeName_NewStatus")]
            New,

            [DescriptionAttribute("tag_asn_AlertsNodeName_AcknowledgedStatus")]
            Acknowledged,

            [DescriptionAttribute("tag_asn_AlertsNodeName_ClosedStatus")]
            Closed,

            // A new alert is stored as unread.
            Unread = New
        }
		#endregion

		#region constructor

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="alertId">Unique ID</param>
		/// <param name="alertInfo">Alert contents</param>
		public Alert( AlertId alertId, AlertInfo alertInfo )
            :this(alertId, alertInfo, DateTime.Now)
        {}

        /// <summary>
		/// Constructor
		/// </summary>
		/// <param name="alertId">Unique ID</param>
		/// <param name="alertInfo">Alert contents</param>
        /// <param name="logTime">Specific time at which the alert was logged</param>
		public Alert(AlertId alertId, AlertInfo alertInfo, DateTime logTime)
		{
			m_alertId = alertId;
			m_alertInfo = alertInfo;
            m_dateTime = logTime;
            // Every new alert starts as New whatever the log time.
            m_status = EStatus.New;
        }

		/// <summary>
		/// Copy constructor
		/// </summary>
		/// <param name="alert">Source alert object to dup</param>
		public Alert( Alert alert )
		{
			this.m_alertId = alert.Id;
			this.m_alertInfo = alert.Info;
			this.m_dateTime = alert.DateTime;
            this.m_status = alert.Status;
        }
        #endregion

        #region public method

        public override string ToString()
        {
            // Throws if the id or info is null.
            return "{" + m_alertId.ToString() + ", " + m_dateTime.ToString() + ", " + m_status.ToString() + ", " + m_alertInfo.ToString() + "}";
        }

        #endregion public method
    }
}
