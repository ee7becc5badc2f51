/*
 * Decides whether the migration tool may run, then runs it. Installed products are detected from
 * registry keys that lead to a console snap-in file and from the names of registered services. The
 * results are kept in static flags that ParseCmdLine reads, so they must be set before it is
 * constructed. Main refuses to run when no product is found or when an Obvilix console window or
 * any of the listed service processes is running; otherwise it builds ParseCmdLine from the
 * arguments and prints its message.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.ServiceProcess;

namespace DorvoMex
{
    class Program
    {
        public static bool IsCoreConsole3Installed { get; set; }
        private static bool IsCoreConsole2XInstalled { get; set; }
        public static bool IsFCC2xInstalled { get; set; }
        public static bool IsCoreServer3Installed { get; set; }

        public static bool Is64BitWindows ()
        {
            // Checks the pointer size of the running process; 8 bytes means a 64-bit process,
            // which then reads the 32-bit registry view under Wow6432Node.
            return System.Runtime.InteropServices.Marshal.SizeOf(typeof(IntPtr)) == 8;
        }
        /// <summary>
        /// A console counts as installed when its key's LoadinXmlPath names an existing folder and
        /// the parent of that folder holds Obvilix Core Console.msc. For example, LoadinXmlPath
        /// C:\P\Console\Xml leads to C:\P\Console\Obvilix Core Console.msc; a missing key or value
        /// gives false.
        /// </summary>
        private static bool IsFCCSnapInExists(Microsoft.Win32.RegistryKey key)
        {
            if (key == null)
            {
                return false;
            }
            bool FCCExists = false;

            String mmcFilePath = null;
            String fullPathWithSlash = null;
            mmcFilePath = key.GetValue("LoadinXmlPath") as String;
            if (!String.IsNullOrEmpty(mmcFilePath) && System.IO.Directory.Exists(mmcFilePath))
            {
                System.IO.DirectoryInfo parentDirectory = new System.IO.DirectoryInfo(mmcFilePath);
                fullPathWithSlash = parentDirectory.Parent.FullName;
            }

            String completeMmcPath = null;
            if (!String.IsNullOrEmpty(fullPathWithSlash))
            {
                completeMmcPath = System.IO.Path.Combine(fullPathWithSlash, "Obvilix Core Console.msc");
            }

            if (!String.IsNullOrEmpty(completeMmcPath))
            {
                FCCExists = System.IO.File.Exists(completeMmcPath);
            }

            return FCCExists;
        }

        public static bool ValidateCoreConsoleInstallation()
        {
            String key2xPath = String.Empty;
            String key3xPath = String.Empty;

            if (Is64BitWindows())
            {
                key2xPath = @"Software\Wow6432Node\Obvilix\Obvilix Core Console";
                key3xPath = @"Software\Wow6432Node\Obvilix\Obvilix Core 3 Console";
            }
            else
            {
                key2xPath = @"Software\Obvilix\Obvilix Core Console";
                key3xPath = @"Software\Obvilix\Obvilix Core 3 Console";
            }

            // OpenSubKey returns null for an absent key, which IsFCCSnapInExists treats as not
            // installed.
            IsCoreConsole2XInstalled = IsFCCSnapInExists(Microsoft.Win32.Registry.LocalMachine.OpenSubKey(key2xPath));
            IsCoreConsole3Installed = IsFCCSnapInExists(Microsoft.Win32.Registry.LocalMachine.OpenSubKey(key3xPath));

            return IsCoreConsole3Installed || IsCoreConsole2XInstalled;
        }

        private static bool CheckObvilixProducts()
        {
            // 2.x counts as installed only when the 2.x snap-in exists and one of its event
            // receiver services is registered; the 3.x Server needs both its event receiver and
            // its core service.
            ValidateCoreConsoleInstallation();

            Boolean blcFCCServer3 = false;
            Boolean blcFCCServerService3 = false;
            
            ServiceController[] scServices;
            scServices = ServiceController.GetServices();

            foreach (ServiceController scTemp in scServices)
            {
                if (IsCoreConsole2XInstalled)
                {
                    if (scTemp.ServiceName.Equals("ObvilixEventReceiver") || scTemp.ServiceName.Equals("ObvilixCoreEventReceiver"))
                    {
                        IsFCC2xInstalled = true;
                        // A service already matched as 2.x is not tested against the 3.x names.
                        continue;
                    }
                }

                if (scTemp.ServiceName.Equals("Obvilix Core 3 Event Receiver"))
                {
                    blcFCCServer3 = true;
                }
                else if (scTemp.ServiceName.Equals("CaldeTix") || scTemp.ServiceName.Equals("Obvilix Core Service"))
                {
                    blcFCCServerService3 = true;
                }
            }

            IsCoreServer3Installed = blcFCCServer3 & blcFCCServerService3;
            return IsCoreConsole3Installed || IsFCC2xInstalled || IsCoreServer3Installed;
        }
        
        static void Main(string[] args)
        {
          String sExitMessage = "\n\nError: Cannot use Core Migration Tool on this machine as there is no Obvilix Core product installed.\n";
          // Detection only ever sets IsFCC2xInstalled to true, so its false starting value depends
          // on this reset.
          Program.IsCoreConsole3Installed = false;
          Program.IsFCC2xInstalled = false;
          Program.IsCoreServer3Installed = false;
          
          if (CheckObvilixProducts())
          {
              // From here the message lists running programs that block migration; it is replaced
              // by the command's result only when none are found.
              sExitMessage = "\n\nError: Please close all of the follow applications or services try again:\n";
              bool processExist = false;
              Process[] mmcProcesses = Process.GetProcessesByName("mmc");
              foreach (Process mccProc in mmcProcesses)
              {
                  // MMC instances are matched by window title, and one match is enough to list the
                  // snap-in once.
                  if (mccProc.MainWindowTitle.Contains("Obvilix"))
                  {
                      processExist = true;
                      sExitMessage += "\n   Obvilix Console (MMC Snapin)";
                      break;
                  }
              }

              mmcProcesses = Process.GetProcessesByName("ObvilixEventReceiver");
              if (mmcProcesses != null && mmcProcesses.Length > 0)
              {
                  processExist = true;
                  sExitMessage += "\n   ObvilixEventReceiver (Service)";
              }

              mmcProcesses = Process.GetProcessesByName("ObvilixEventReceiver3");
              if (mmcProcesses != null && mmcProcesses.Length > 0)
              {
                  processExist = true;
                  sExitMessage += "\n   Obvilix Core 3 Event Receiver (Service)";
              }

              mmcProcesses = Process.GetProcessesByName("CaldeTix");
              if (mmcProcesses != null && mmcProcesses.Length > 0)
              {
                  processExist = true;
                  sExitMessage += "\n   Obvilix Core Service (Service)";
              }

              if (!processExist)
              {
                  // ParseCmdLine does all its work in the constructor; its m_sError carries the
                  // usage text, version or result to print.
                  ParseCmdLine parseCmdLine = new ParseCmdLine(args);
                  sExitMessage = parseCmdLine.m_sError;
              }
          }
          
             // Waits for a key so the message stays visible when the tool runs in its own console
             // window.
             Console.Write(sExitMessage + "\n\nPlease press any key to continue");
             Console.ReadKey(true);
        }
    }
}
