using System;
using Obvilix.Common.ServiceInfrastructure;
using Obvilix.Common.Loadins;
using Obvilix.Core.Loadin.LoadinManager;
using Obvilix.Configuration;
using Obvilix.Common.DataStore;
using Obvilix.Common.Services;
using Obvilix.Common;
using Obvilix.Console.Common;
using Obvilix.Console.DataStore;
using Obvilix.Console.SDK;
using System.ServiceModel;
using Obvilix.Common.Database;

namespace Obvilix.Console.MMC
{
	/// <summary>
	/// This class is used to track and update the status of a core connection attempt.
	/// The progress of the core connection is updated via the Message property.  This
	/// property is forwarded from the underlying LoadinManager WCF client as well as
	/// from the Loadin Manager itself.  In addition to these two status, the Loadin Manager
	/// has a third status cached in a local while it is creating a loadin (or group of loadins).
	/// In this way, a progressive series of status messages can be provided before the LoadinManager
	/// provides any status.  Specifically:
	/// 
	/// 1) Local loadin status - This provides information about what the loadin manager is busy
	///    doing immediately after calling the constructor of the loadin
	/// 2) Loadin Manager Client status - This provides information about what the WCF client is
	///    doing while it contacts the service and prepares to start actually performing the work
	///    to connect the loadin
	/// 3) Loadin Manager status - This provides information while the actually connection is occurring
	/// 
	/// </summary>
	public class CoreServiceConnectStatus : LoadinManagerStatus
	{
		/// <summary>
		/// The Loadin Manager client status containing more detailed information about
		/// what the Loadin Manager is doing when it is initially authenticating itself
		/// with the core service.
		/// </summary>
		public virtual LoadinManagerStatus LoadinStatus { get; protected set; }

		/// <summary>
		/// CoreServiceConnectStatus Constructor.
		/// Note that CoreServiceConnectStatus overrides sevearl properties from the
		/// base class to add an additional layer of progress information (e.g. LoadinStatus).
		/// As LoadinStatus itself already provides progress information, when these
		/// properties return we simply add the base value for each and then add the sub-status
		/// information from the LoadinStatus property
		/// </summary>
		public CoreServiceConnectStatus()
		{
			// Created here so the combined getters never see a null sub-status; a caller can
			// replace it through the protected setter in a derived class.
			this.LoadinStatus = new LoadinManagerStatus();
		}

		/// <summary>
		/// Provide the total work required to complete this connection attempt.
		/// 
		/// Note Override: Note that we can't just set our local total work completed because
		/// there are several classes that maintain their own local copy of the loadin status.
		/// In that case they reference our status but update their own status and the status does
		/// not get passed back.
		/// 
		/// </summary>
		public override Int64 TotalWork
		{
			// Note the base class implements full thread-safety of these operations (locking)
			get
			{
				// Reported total is the sum of both layers, e.g. 3000 here plus 500 in
				// LoadinStatus reads back as 3500, so progress covers both stages.
				return base.TotalWork + LoadinStatus.TotalWork;
			}
			// Writes go to the base only, so the value read back afterwards also includes
			// LoadinStatus.TotalWork and is not the value just set.
			protected set
			{
				base.TotalWork = value;
			}
		}

		/// <summary>
		/// Provide the latest status for connecting to the core (via service WCF client).
		/// 
		/// Note Override: Note that we can't just set our local total work completed because
		/// there are several classes that maintain their own local copy of the loadin status.
		/// In that case they reference our status but update their own status and the status does
		/// not get passed back.
		/// </summary>
		public override Int64 WorkCompleted
		{
			// Note the base class implements full thread-safety of these operations (locking)
			get
			{
				// Summed like TotalWork so both layers feed one progress bar; 1200 here plus 300
				// in LoadinStatus reads as 1500.
				return base.WorkCompleted + LoadinStatus.WorkCompleted;
			}
			protected set
			{
				base.WorkCompleted = value;
			}
		}

		/// <summary>
		/// Provide an estimate for the time to completion based on the LoadinManager client
		/// estimated time left and the ConnectStatus estimated time left
		/// 
		/// NOTE OVERRIDE: Note that we can't just set our local total work completed because
		/// there are several classes that maintain their own local copy of the loadin status.
		/// In that case they reference our status but update their own status and the status does
		/// not get passed back.
		/// </summary>
		public override TimeSpan EstimatedTimeLeft
		{
			// Note the base class implements full thread-safety of these operations (locking)
			get
			{
				// Time left is the sum of both layers, so a sub-status still running adds its own
				// estimate to ours.
				return base.EstimatedTimeLeft + LoadinStatus.EstimatedTimeLeft;
			}
			protected set
            {
				base.EstimatedTimeLeft = value;
            }
		}

		/// <summary>
		/// Contains a message that indicates what the core is currently doing as it
		/// progresses through establishing a connection with the core service.
		/// 
		/// Note: This function combines messages from the core service to fully present
		/// the state of the progress in establishing a connection with the core service.
		/// </summary>
		public override string Message
		{
			// Note the base class implements full thread-safety of these operations (locking)
			get
			{
				// With no sub-status message only our own message is shown, avoiding a trailing ":
				// " separator.
				if (string.IsNullOrEmpty(LoadinStatus.Message))
					return base.Message;
				return base.Message + ": " + LoadinStatus.Message;
			}
			set
			{
                // Note the base class implements full thread-safety of these operations (locking)
                base.Message = value;
			}
		}

		/// <summary>
		/// Signal to interested classes the cancelled status of this object
		/// </summary>
		public override bool Cancelled
		{
			// Note the base class implements full thread-safety of these operations (locking)
			get
			{
				// Either layer being cancelled counts as cancelled, so loops polling this stop
				// when the sub-status alone is cancelled.
				return base.Cancelled || LoadinStatus.Cancelled;
			}
			protected set
            {
                // Note the base class implements full thread-safety of these operations (locking)
                base.Cancelled = value;
            }
		}

		/// <summary>
		/// Request that the status object cancel any in-progress work
		/// for the loadin.
		/// </summary>
		public override void Cancel()
		{
			// Note the base class implements full thread-safety of these operations (locking)
			base.Cancel();
			// Cancelling both layers keeps the combined Cancelled flag consistent with what each
			// layer reports on its own.
			LoadinStatus.Cancel();
		}

		
		/// <summary>
		/// Add work
		/// </summary>
		/// <param name="amount"></param>
		public override void AddWork(Int64 amount)
		{
			// Note the base class implements full thread-safety of these operations (locking)
			base.TotalWork += amount;
		}

		/// <summary>
		/// Update the work completed
		/// </summary>
		/// <param name="amount"></param>
		public override void CompleteWork(Int64 amount)
		{
			// Update the work completed count
			base.WorkCompleted += amount;
			// Compares the combined values, so LoadinStatus work counts too; exceeding the total
			// throws after the base count has already been increased.
			if (WorkCompleted > TotalWork)
			{
				throw new Exception();
			}

			// compute the amount of time it has taken us to transfer the data
			TimeSpan time_to_load = DateTime.Now - Start;

			// Check for a small delta (should never happen, really)
			// Note: If our delta becomes too small, the calculation will end up being flakey because it
			// will change each time the time_to_load.TotalSeconds results in some integral number less
			// than the previous one.
			if (time_to_load.TotalSeconds > 0)
			{
				// Determine the rate at which we are currently completing work
				// NOTE THE COMPLETION RATE IS HERE FOR COMPATIBILITY WITH THE MMC STATUS SYSTEM - IT IS NOT REQUIRED EVEN REMOTELY FOR CORRECT OPERATION HERE
				CompletionRate = WorkCompleted / time_to_load.TotalSeconds;
				// Seconds left are WorkRemaining divided by the rate; e.g. 6000 remaining at 200
				// units a second gives 30 seconds. The cast to int truncates, so very large
				// quotients do not fit.
				EstimatedTimeLeft = new TimeSpan(0, 0, (int)(WorkRemaining / CompletionRate));
			}
		}

	}
}
