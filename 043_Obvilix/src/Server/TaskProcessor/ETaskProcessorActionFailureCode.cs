using System.ComponentModel;

namespace Obvilix.Server.TaskProcessor
{
	/// <summary>
	/// Failure codes of the task processor's own checks (TaskProcessorActionResult); 1 is success.
	/// Descriptions are resource tags.
	/// </summary>
	public enum ETaskProcessorActionFailureCode
	{
		[Description("tag_tpar_invalid")]
		invalid = 0,

		[Description("tag_tpar_no_failure")]
		no_failure = 1,

		[Description("tag_tpar_failed")]
		failed = 2,

		[Description("tag_tpar_taskExecuteAccessDenied")]
		taskExecuteAccessDenied = 3,

		[Description("tag_tpar_endpointNotFound")]
		endpointNotFound = 4,

		[Description("tag_tpar_AEProtectionMustBeDisabled")]
		AEProtectionMustBeDisabled = 5,

		[Description("tag_tpar_DFWorkstationMustBeThawed")]
		DFWorkstationMustBeThawed = 6,

		[Description("tag_tpar_WSProtectionMustBeDisabled")]
		WSProtectionMustBeDisabled = 7,
	}
}
