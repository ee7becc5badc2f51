namespace Obvilix.Console.MMC {
    using System;
    
    
    internal partial class PowerSaveResources {
        
        /// <summary>
        ///   Looks up a localized string for the resume password challenge description.
        /// </summary>
        internal static string tag_wod_ResumePasswordChallengeDesc {
            get {
                return ResourceManager.GetString("tag_wod_ResumePasswordChallengeDesc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Wake by device.
        /// </summary>
        internal static string tag_wod_WakebyDevice {
            get {
                return ResourceManager.GetString("tag_wod_WakebyDevice", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Looks up a localized string similar to Windows Options.
        /// </summary>
        internal static string tag_wod_WindowsOptions {
            get {
                return ResourceManager.GetString("tag_wod_WindowsOptions", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Use Windows Power Options.
        /// </summary>
        internal static string tag_wod_WindowsPowerOptions {
            get {
                return ResourceManager.GetString("tag_wod_WindowsPowerOptions", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Wake on LAN Relay.
        /// </summary>
        internal static string tag_WOL_Relay {
            get {
                return ResourceManager.GetString("tag_WOL_Relay", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Workstation Options.
        /// </summary>
        internal static string tag_WorkstationOptions {
            get {
                return ResourceManager.GetString("tag_WorkstationOptions", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Assign Final Time Out Option.
        /// </summary>
        internal static string tag_WPS_AssignECP {
            get {
                return ResourceManager.GetString("tag_WPS_AssignECP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Assign Power Plan.
        /// </summary>
        internal static string tag_WPS_AssignPlan {
            get {
                return ResourceManager.GetString("tag_WPS_AssignPlan", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Create Final Time Out Option:.
        /// </summary>
        internal static string tag_WPS_CreateECP {
            get {
                return ResourceManager.GetString("tag_WPS_CreateECP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Please enter the name you want to use for your Power Plan.  Press OK to continue, or Cancel to cancel this operation..
        /// </summary>
        internal static string tag_WPS_CreatePowerPlanNameDesc1 {
            get {
                return ResourceManager.GetString("tag_WPS_CreatePowerPlanNameDesc1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to This Power Plan can be created using parameters from existing &apos;{0}&apos; Power Plan..
        /// </summary>
        internal static string tag_WPS_CreatePowerPlanNameDesc2 {
            get {
                return ResourceManager.GetString("tag_WPS_CreatePowerPlanNameDesc2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Don&apos;t show this message again..
        /// </summary>
        internal static string tag_WPS_DontShowWelcomePowerSaveMsgBox {
            get {
                return ResourceManager.GetString("tag_WPS_DontShowWelcomePowerSaveMsgBox", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Wrong OnValue.
        /// </summary>
        internal static string tag_WrongOnValue {
            get {
                return ResourceManager.GetString("tag_WrongOnValue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Install power options agent on selected workstations.
        /// </summary>
        internal static string tag_wu_selectCoreAgent {
            get {
                return ResourceManager.GetString("tag_wu_selectCoreAgent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Install latest power options version on selected workstations..
        /// </summary>
        internal static string tag_wu_selectLatestPSInstaller {
            get {
                return ResourceManager.GetString("tag_wu_selectLatestPSInstaller", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Upgrade Failed. You must be a Physical Administrator to run the power options agent.
        /// </summary>
        internal static string tag_wu_upgradeFailed {
            get {
                return ResourceManager.GetString("tag_wu_upgradeFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Upgrade Message.
        /// </summary>
        internal static string tag_wu_upgradeMsgTitle {
            get {
                return ResourceManager.GetString("tag_wu_upgradeMsgTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Install power options agent on workstations that need to be upgraded before the operation can proceed..
        /// </summary>
        internal static string tag_wu_wksNeedsUpgardeToProceed {
            get {
                return ResourceManager.GetString("tag_wu_wksNeedsUpgardeToProceed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap Top {
            get {
                object obj = ResourceManager.GetObject("Top", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TopLeft {
            get {
                object obj = ResourceManager.GetObject("TopLeft", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TopRight {
            get {
                object obj = ResourceManager.GetObject("TopRight", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Icon similar to (Icon).
        /// </summary>
        internal static System.Drawing.Icon Uninstall {
            get {
                object obj = ResourceManager.GetObject("Uninstall", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to This option lets you upgrade all selected workstations without destroying the Frozen or Thawed state of the machine..
        /// </summary>
        internal static string Upgrade1 {
            get {
                return ResourceManager.GetString("Upgrade1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Only selected workstations that needs to be upgraded, will proceed..
        /// </summary>
        internal static string Upgrade2 {
            get {
                return ResourceManager.GetString("Upgrade2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Icon similar to (Icon).
        /// </summary>
        internal static System.Drawing.Icon warning {
            get {
                object obj = ResourceManager.GetObject("warning", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap WeekDayCheckmark {
            get {
                object obj = ResourceManager.GetObject("WeekDayCheckmark", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap WeekDaySelectCheckmark {
            get {
                object obj = ResourceManager.GetObject("WeekDaySelectCheckmark", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Icon similar to (Icon).
        /// </summary>
        internal static System.Drawing.Icon WinPowerOptions {
            get {
                object obj = ResourceManager.GetObject("WinPowerOptions", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
    }
}
