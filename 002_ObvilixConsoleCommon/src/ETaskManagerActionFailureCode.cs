/*
 * Lists the failure codes that the workstation side reports for a task manager action, and pairs
 * each one with a tag string through a Description attribute. The values are fixed integers from 0
 * to 44. Four aliases follow them, and each alias reuses an existing value rather than adding a
 * new one.
 */
using System.ComponentModel;

namespace Obvilix.Console.Common
{
	//! Error Codes returned from the wks side
	[System.Serializable]
	public enum ETaskManagerActionFailureCode
	{
		/// <summary>
		/// Zero is the default for this type, so an unassigned field or a new array element reads
		/// as invalid, not as success. Success is no_failure, which has the value 1.
		/// </summary>
		[Description("tag_tar_invalid")]
		invalid = 0,

		[Description("tag_tar_no_failure")]
		no_failure = 1,

		[Description("tag_tar_failed")]
		failed = 2,

		[Description("tag_tar_accessDenied")]
		accessDenied = 3,

		[Description("tag_tar_systemManagementException")]
		systemManagementException = 4,

		[Description("tag_tar_unauthorizedAccessException")]
		unauthorizedAccessException = 5,

		[Description("tag_tar_rpcTimeout")]
		rpcTimeout = 6,

		[Description("tag_tar_comException")]
		comException = 7,

		[Description("tag_tar_pingFailed")]
		pingFailed = 8,

		/// <summary>
		/// The ping failures split into a general case at 8 and more specific reasons at 9 to 11.
		/// pingFailedForAllIps, at 23, is a separate value.
		/// </summary>
		[Description("tag_tar_pingFailed_hostNotFound")]
		pingFailed_hostNotFound = 9,

		[Description("tag_tar_pingFailed_hostNotResponding")]
		pingFailed_hostNotResponding = 10,

		[Description("tag_tar_pingFailed_timeout")]
		pingFailed_timeout = 11,

		[Description("tag_tar_noObvilixNamespace")]
		noObvilixNamespace = 12,

		[Description("tag_tar_invalidNamespace")]
		invalidNamespace = 13,

		[Description("tag_tar_notFoundInDatabase")]
		notFoundInDatabase = 14,

		[Description("tag_tar_wksNotManagedByThisConsole")]
		wksNotManagedByThisConsole = 15,

		[Description("tag_tar_taskMissedTriggerTime")]
		scheduledTaskMissedTriggerTime = 16,

		[Description("tag_tar_trialOrBetaHasExpired")]
		trialOrBetaHasExpired = 17,

		[Description("tag_tar_wksGuidFailedVerification")]
		targetWksGuidFailedVerification = 18,

		[Description("tag_tar_wksGuidCouldNotRetrieve")]
		targetWksGuidFailedToRetrieve = 19,

		[Description("tag_tar_wksAddressNotFound")]
		wksAddressUnavailable = 20,

		[Description("tag_tar_wksNameNotFound")]
		wksNameUnavailable = 21,

		[Description("tag_tar_blankUsername")]
		blankUsername = 22,

		[Description("tag_tar_pingFailedForAllIps")]
		pingFailedForAllIps = 23,

		[Description("tag_tar_unableToConnectAnyIpAddress")]
		unableToConnectAnyIpAddress = 24,

		[Description("tag_tar_connectedAtLeastOneButNoGuidMatch")]
		connectedAtLeastOneButNoGuidMatch = 25,

		[Description("tag_tar_taskCancelled")]
		taskCancelled = 26,

		[Description("tag_tar_DatabaseError")]
		databaseError = 27,

		[Description("tag_tar_EwiNotFoundOnTarget")]
		EwiNotFoundOnTarget = 28,

		[Description("tag_tar_WksThreadNotResponding")]
		wksThreadNotResponding = 29,

		[Description("tag_tar_InternalError")]
		internalError = 30,

		[Description("tag_tar_WorkstationExecutingAnotherTask")]
		wksIsBusyWithAnotherAction = 31,

		[Description("tag_tar_WksServiceNotRunning")]
		wksServiceIsNotRunning = 32,

		[Description("tag_tar_WksServiceNotRegistered")]
		wksServiceNotRegistered = 33,

		/// <summary>
		/// wmiException has the same Description tag as systemManagementException at 4, so anything
		/// that reads the attribute gets the same tag for both codes.
		/// </summary>
		[Description("tag_tar_systemManagementException")]
		wmiException = 34,

		[Description("tag_tar_WksServiceNotInstalled")]
		wksServiceNotInstalled = 35,

		[Description("tag_tar_CoreSerivceShutdown")]
		coreServiceShutdown = 36,

		[Description("tag_securityCommRes_PrivatePublicKeyMismatch")]
		wksCertificateMismatch = 37,

		[Description("tag_tar_activeTimeExpired")]
		activeTimeExpired = 38,

		[Description("tag_tar_WksProductServiceNotRunning")]
		wksProductServiceNotRunning = 39,

		[Description("tag_tar_WksProductServiceNotRegistered")]
		wksProductServiceNotRegistered = 40,

		[Description("tag_tar_WksProductServiceNotInstalled")]
		wksProductServiceNotInstalled = 41,

		[Description("tag_clar_CloudVersionOfthisProductInstalled")]
		cloudVerOfthisProductInstalled = 42,

		[Description("tag_clar_CloudProductNeedToDiable")]
		cloudProductNeedToDiabled = 43,

		[Description("tag_clar_ProductNotInstalled")]
		ProductNotInstalled = 44,

		// Other names the task processor gives the same failures.
		taskTooLate = scheduledTaskMissedTriggerTime,
		/// <summary>
		/// Each alias has the same number as its target. A switch therefore cannot have case labels
		/// for both names, and ToString on such a value may return either name. The alias fields
		/// carry no Description attribute of their own.
		/// </summary>
		taskInterrupted = coreServiceShutdown,
		customTimeNotElapsed = activeTimeExpired,
		/// <summary>
		/// endpointNotResponding has the value 10, the same as pingFailed_hostNotResponding, so
		/// (int)endpointNotResponding == 10.
		/// </summary>
		endpointNotResponding = pingFailed_hostNotResponding,
	};
}
