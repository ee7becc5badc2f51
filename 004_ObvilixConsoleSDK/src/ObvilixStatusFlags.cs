/*
 * Product status packed into one int: a licensing value in the low bits, an expiry bit, a debug
 * bit, product and maintenance mode bits, and many reserved bits. Because of the Flags attribute,
 * combined values print as name lists.
 */
using System;

namespace Obvilix.Console.SDK
{

    [Flags]
    public enum ObvilixStatusFlags
    {	
		// Licensing
		LicenseNotRequired						= 0x00000000,
		ListenceRequiredButNotConfigured		= 0x00000001,
		LicenseEvaluation						= 0x00000002,
		/// <summary>
		/// Licensing values 1 to 5 are numbers, not single bits. LicenseFull (3) has the same bits
		/// as 1|2, and NotForResale (5) the same as 4|1, so a plain mask test for 1 also matches 3
		/// and 5.
		/// </summary>
		LicenseFull								= 0x00000003,
		OnlineReseller							= 0x00000004,
		NotForResale							= 0x00000005,

		LicenseExpired							= 0x00000010,

		// Build Type
		DebugBuild								= 0x00000020,


		// Product Status 

        ProductInstalled						= 0x00000040,
        ProductEnabled							= 0x00000080,
		StealthModeEnabled						= 0x00000100,
		LearningAuditMode						= 0x00000200,
		MaintenanceMode							= 0x00000400,
		ReservedProductMode1					= 0x00000800,
		ReservedProductMode2					= 0x00001000,
		ReservedProductMode3					= 0x00002000,
		ReservedProductMode4					= 0x00004000,
		ReservedProductMode5					= 0x00008000,

        // Maintenance Mode related
        SupportCentralizedMaintenance           = 0x00010000,
        ReservedMaintenanceMode1                = 0x00020000,
        ReservedMaintenanceMode2                = 0x00040000,
        ReservedMaintenanceMode3                = 0x00080000,
        ReservedMaintenanceMode4                = 0x00100000,
        ReservedMaintenanceMode5                = 0x00200000,

        Reserved1                               = 0x00400000,
        Reserved2                               = 0x00800000,
        Reserved3                               = 0x01000000,
        Reserved4                               = 0x02000000,
        Reserved5                               = 0x04000000,

        // Product specific status flags
		ReservedProductStatus1					= 0x08000000,
		ReservedProductStatus2					= 0x10000000,
		ReservedProductStatus3					= 0x20000000,
		ReservedProductStatus4					= 0x40000000,
		/// <summary>
		/// The top bit read as an int is negative (int.MinValue), so the cast needs unchecked to
		/// compile.
		/// </summary>
		ReservedProductStatus5					= unchecked((int)0x80000000),
    }
}
