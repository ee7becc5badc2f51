using System;

//
// This enumeration is used for NavBarMenuItem.Tag.
// Each member enumeration should be uniquely mapped into a root node of template .nhs file.
//

namespace Obvilix.Console.MMC
{
	/// <summary>
	/// Members are distinct single bits, so they can be combined as flags; All (-1) sets every bit.
	/// </summary>
	public enum EPowerSaveTemplateNodes
	{
		All = -1,
		None = 0,
		PowerPlan =							0x1,
		CriticalApplication =				0x2,
		NonCriticalApplication =			0x4,
		UserNotification =					0x8,
		EnergyConsumptionProfile =			0x10,
		Mode =								0x20,
		PasswordProtection =				0x40,
		WindowsPowerOptions =				0x80,
		WakebyDevice =						0x100,
		StealthMode =						0x200,
		StayAwake =							0x400,
		SaveOpenDocuments =					0x800,
		DeepFreezeCompatibility =			0x1000,
		PowerSaveTemplates =				0x2000,
		About =				                0x4000,
		LocalWakeup =			            0x8000,
		Dummy =								0x10000,
	};
}
