namespace Obvilix.Server.TaskProcessor
{
	/// <summary>
	/// The kind of schedule chosen in the scheduling dialog.
	/// </summary>
	public enum ETriggerType
	{
		EtriggerType_NotAvailable,
		RunOnce,
		RunDaily,
		RunWeekly,
		RunMonthly,
		RunMonthlyDOW
	}
}
