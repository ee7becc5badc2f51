using System;
using System.ComponentModel;
using System.Xml.Serialization;

/*
 *   Executable file formats
 *      16-Bit: OS Version 2 (Windows and OS/2)
 *      OS/2 2.x
 *      OS/2 3.x (LX)
 *      -------------------------------------
 *      Windows 3.x >= 3.00 (Standard mode)
 *      Windows >= 3.00 REAL/STD mode      
 *      Windows 3.0 386 mode
 *      Windows >= 3.0 386 EXE      
 *      Windows 95/98 DLL      
 *      Windows 95/98 VxD file      
 *      Windows VxD file object file      
 *      Windows NT      
 *      Windows 32-bit console program      
 *      Windows 32-bit GUI program      
 *      Windows 16-bit program      
 *      Windows 16-bit protected mode program
 *      Windows 3.0 virtual device driver
 *
 *  OS version     Major version
 *      DOS 1.25        1
 *      DOS 2.0         2
 *      DOS 2.1         2
 *      DOS 3.3         3
 *      DOS 5           5
 *      DOS 6.22        6
 *      Windows version
 *      3.x     3
 *      95      4
 *      NT 4.0  4
 *      OS/2 version
 *      1.x     1
 *      2.x     2
 *      3.x(LX) 3
 *      
 *      Windows version = (MajorVersion * 10 + MinorVersion)
 *      3.x = (3 * 10 + 0) = 30 = MSDOS 3
 *      95  = (4 * 10 + 0) = 40 = Windows 95/98
 *      NT 4.0 = (4 * 10 + 0) = 40 = Windows 95/98
 */
namespace Obvilix.Console.MMC
{
    /// <summary>
    /// Values are explicit and not in version order; the parser maps major and minor numbers to
    /// them, so keep both in step.
    /// </summary>
    public enum OsType
    {
        [Description("Windows XP")] WinXp = 0x768,                                  // OS Version number = 5.1
        [Description("Windows Vista")] WinVista = 0x769,                            // OS Version number = 6.0
        [Description("Windows Server 2003")] WinServer2003 = 0x76a,                 // OS Version number = 5.2
        [Description("Windows 2000")] Win2K = 0x76b,                                // OS Version number = 5.0
        [Description("Windows 7RC1")] Win7RC1 = 0x76c,                              // OS Version number = 6.1
        [Description("Windows 7")] Win7 = 0x76d,                                    // OS Version number = 6.1
        [Description("Windows Server 2008")] WinServer2008 = 0x76e,                 // OS Version number = 6.0
        [Description("Mac Operating System")] MacOs = 0x76f,                        // OS Version number = 15, 16, 17
        [Description("Windows 8")]Win8 = 0x770,                                     // OS Version number = 6.2
        [Description("Windows 8.1")]Win8Point1 = 0x771,                             // OS Version number = 6.3
        [Description("Windows Server 2012")]WinServer2012 = 0x772,                 // OS Version number = 6.2
        [Description("Windows Server 2012 R2")]WinServer2012R2 = 0x773,            // OS Version number = 6.3
        /// <summary>
        /// InvalidOSType is the "unknown" value that the parsing methods return by default.
        /// </summary>
        [Description("Invalid OS Type")] InvalidOSType = -9191
    };

    public enum OsProductType
    {
        [Description("Workstation")] Workstation = 0,
        [Description("Server")] Server = 1,
        [Description("Invalid OS Product Type")]
        InvalidOsProductType = -1
    };

    /// <summary>
    /// InvalidOSBit is also returned when bitness differs across workstations.
    /// </summary>
    public enum OsBit
    {
        [Description("32 Bit OS")] Bit32 = 0x876,
        [Description("64 bit OS")] Bit64 = 0x877,
        [Description("Invalid OS Bits")] InvalidOSBit = -2121,
    };
}
