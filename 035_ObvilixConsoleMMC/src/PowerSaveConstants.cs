/*
 * Gathers in one static class the fixed names, paths, identifiers and factors that other code
 * reads, plus a few computed values. The computed values are registry paths, file and folder
 * names, report template names, status item names, list values, installer names and action, status
 * and group ids. Most values are const, which C# copies into each calling assembly at build time.
 * Properties and static fields are instead read at run time. The computed properties use the
 * location, version and attributes of the assembly that holds this class, and some static fields
 * are built from earlier ones, so their declaration order matters.
 */
using System;
using System.IO;
using System.Text;
using System.Resources;
using System.Reflection;
using Obvilix.Console.SDK;
using Obvilix.Console.Common;
using Obvilix.Console.SDK.Groups;
using System.ComponentModel;

namespace Obvilix.Console.MMC
{
    /// <summary>Defines a collection of constants used by the loadin.</summary>
    public static class PowerSaveConstants
    {
        /// <summary>
        /// Both key paths are relative and name no hive, so the caller picks the root. The value
        /// names PowerSaveConfig and DontShowWelcomeScreen pair with the path just above each. The
        /// loadin path and the user path are separate trees.
        /// </summary>
        public const string powerSaveConfigRegKeyPath = @"Software\Obvilix\Obvilix Core 3 Console\Loadins\Power Save";
        public const string powerSaveConfigRegKeyName = "PowerSaveConfig";

        public const string powerSaveUserConfigRegKeyPath = @"Software\Obvilix\Power Save";
        public const string powerSaveWelcomeRegKeyName = "DontShowWelcomeScreen";

        /// <summary>
        /// Starts and ends with a backslash, so joining a root folder, this text and a file name
        /// with plain string concatenation gives a full path without extra separators.
        /// </summary>
        public const string powerSaveDataDir = "\\Obvilix\\Obvilix Core 3\\Loadins\\Power Save\\";
        /// <summary>
        /// The XML file names below carry no folder. A caller must join each one to a directory
        /// such as the data folder above.
        /// </summary>
        public const string powerSaveConfigFilename = "PowerSaveECPConfig.xml";
        public const string powerSaveMacECPFilename = "DefaultPsMacECPConfig.xml";
        public const string powerPlanConfigFilename = "PowerPlanConfig.xml";
        public const string powerSaveDefaultConfigFilename = "DefaultPowerSettings.xml";
        public const string powerSaveFactoryDefaultConfigFilename = "FactoryDefaultPowerSettings.xml";
        public const string powerSaveLookupCostXML = "EnergyCosts.xml";
        /// <summary>
        /// Unlike the const fields, a property is read at run time, so callers in other assemblies
        /// see a changed value without being rebuilt. The local copy uses the same file name,
        /// powerSaveLookupCostXML.
        /// </summary>
        public static string PowerSaveEnergyCostLookupXMLWebLocation
        {
            get
            {
                return "http://updates.example/EnergyCosts.xml";
            }
        }

        /// <summary>
        /// Environment.GetFolderPath returns the folder with no trailing separator, so the literal
        /// must begin with a backslash. The path is joined by hand with Windows separators rather
        /// than through Path.Combine.
        /// </summary>
        public static string PowerSaveEnergyCostLookupXMLPath
        {
            get
            {
                // This is the same subfolder as powerSaveDataDir, under the machine-wide
                // application data folder. For example, it could give
                // C:\ProgramData\Obvilix\Obvilix Core 3\Loadins\Power Save\EnergyCosts.xml.
                return Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + @"\Obvilix\Obvilix Core 3\Loadins\Power Save\" + powerSaveLookupCostXML;
            }
        }
        /// <summary>
        /// The two subfolder names end with a backslash so a file name can be appended directly.
        /// The template names below are bare file names with no folder.
        /// </summary>
        public const string ImagesSubdirName = @"Img\";
        public const string XslTransformsSubdirName = @"Xslt\";
        public const string PowerSaveFullReportXsltName = @"FullReport.xslt";
        public const string PowerSaveAuditReportXsltName = @"AuditReport.xslt";

        public const string PowerSaveSummaryFullReportXsltName = @"FullOperationReport_Summary.xslt";
        public const string PowerSaveSummaryAuditReportXsltName = @"AuditModeReport_Summary.xslt";

        public const string PowerSaveDetailedFullReportXsltName = @"FullOperationReport_Detailed.xslt";
        public const string PowerSaveAuditOnlyReportXsltName = @"AuditOnlyReport.xslt";
        public const string PowerSaveFullOperationReportXsltName = @"FullOperationReport.xslt";
        public const string PowerSaveDetailedAuditReportXsltName = @"AuditModeReport_Detailed.xslt";

        public const string PowerSaveConfigurationSettingsReportXsltName = @"ConfigurationSettings.xslt";
        public const string PowerSaveSystemActivityReportXsltName = @"SystemActivity.xslt";


        /// <summary>
        /// Recomputed on each read from the folder of the assembly containing this class. The
        /// result ends with a backslash, so HelpfileName can be appended to it directly.
        /// </summary>
        public static string HelpfileRootDir
        {
            get
            {
                return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\User Guides\";
            }
        }

        /// <summary>
        /// Default display names for the profile, plan and policy. Code that compares names against
        /// these must match the exact text, including case and spaces.
        /// </summary>
        public const string defaultECPName = "Default Consumption Profile";
        public const string defaultPowerPlanName = "Default Power Plan";
        public const string defaultPolicyName = "Default";

        /// <summary>
        /// Version.ToString prints only the components that were set. With a build number the
        /// result has three parts, and with a revision it has four, for example 4.5.1239.0.
        /// </summary>
        public static string AssemblyVersion
        {
            get
            {
                return Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
        }

        /// <summary>
        /// Uses the same base folder as HelpfileRootDir, so the DLL is expected to sit next to this
        /// assembly.
        /// </summary>
        public static string RDBAssemblyFilePath
        {
            get
            {
                return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\RDBStoredProcedures.dll";
            }
        }
        /// <summary>
        /// Derives the release type from the last digit of the third version component, the build
        /// number.
        /// </summary>
        public static EReleaseType ReleaseType
        {
            get
            {
                EReleaseType releaseType;
                // Needs at least three components. If the version has only major and minor parts,
                // version[2] does not exist and the read throws.
                string[] version = PowerSaveConstants.AssemblyVersion.Split('.');
                // For example, 4.5.1239.0 gives build 1239, and 1239 % 10 = 9, which selects
                // Developer. Build 1230 gives 0, ReleaseCandidate, and 1231 gives 1, BetaRelease.
                int lastBit = int.Parse(version[2]) % 10;

                // Only the digits 0, 1 and 9 have their own case. Every other digit, for example
                // 1235, falls to General.
                switch (lastBit)
                {
                    case 0:
                        releaseType = EReleaseType.ReleaseCandidate;
                        break;
                    case 1:
                        releaseType = EReleaseType.BetaRelease;
                        break;
                    case 9:
                        releaseType = EReleaseType.Developer;
                        break;
                    default:
                        releaseType = EReleaseType.General;
                        break;
                }

                return releaseType;
            }
        }

        /// <summary>
        /// Reads only attributes declared directly on this assembly. When several are present only
        /// the first is used, and when none is present the result is an empty string.
        /// </summary>
        public static string AssemblyCompany
        {
            get
            {
                // Get all Company attributes on this assembly
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);
                // If there aren't any Company attributes, return an empty string
                if (attributes.Length == 0)
                    return "";
                // If there is a Company attribute, return its value
                return ((AssemblyCompanyAttribute)attributes[0]).Company;
            }
        }

        public static string AssemblyProduct
        {
            get
            {
                // Get all Product attributes on this assembly
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyProductAttribute), false);
                // If there aren't any Product attributes, return an empty string
                if (attributes.Length == 0)
                    return "";
                // If there is a Product attribute, return its value
                return ((AssemblyProductAttribute)attributes[0]).Product;
            }
        }

        /// <summary>
        /// Looks up the enum member whose name equals the value's ToString text and reads its
        /// DescriptionAttribute. The description is treated as a resource key and passed to
        /// PowerSaveResourceMgr.GetString, and that call's result is returned. Without a
        /// description the member name itself is returned. Because the lookup goes by name, the
        /// value must be a single defined member. A combined flags value or an undefined number
        /// prints as text that names no field, so GetField finds nothing.
        /// </summary>
        public static string GetEnumDisplayString(Object enumValue)
        {
            FieldInfo enumFieldInfo = enumValue.GetType().GetField(enumValue.ToString());
            DescriptionAttribute[] attributes = (DescriptionAttribute[])enumFieldInfo.GetCustomAttributes(typeof(DescriptionAttribute), false);
            // Example: a member Foo with [Description("FooKey")] returns
            // PowerSaveResourceMgr.GetString("FooKey"), and a member Bar with no description
            // returns "Bar".
            string displayString = attributes.Length > 0 ? PowerSaveResourceMgr.GetString(attributes[0].Description) : enumValue.ToString();
            return displayString;
        }

        public static string AssemblyCopyright
        {
            get
            {
                // Get all Copyright attributes on this assembly
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
                // If there aren't any Copyright attributes, return an empty string
                if (attributes.Length == 0)
                    return "";
                // If there is a Copyright attribute, return its value
                return ((AssemblyCopyrightAttribute)attributes[0]).Copyright;
            }
        }
        /// <summary>The productGuid for Power Save Powered By Obvilix.</summary>
        public static ProductId ProductId = new ProductId(new Guid("{93B64489-596E-4822-9C53-C072BECB3085}"));

        /// <summary>
        /// Static field initializers run in declaration order. Both product ids must therefore stay
        /// above the ActionId, StatusItemId and GroupId fields built from them, or those fields
        /// would read them before assignment.
        /// </summary>
        public static ProductId CoreLoadinProductId = new ProductId(new Guid("{B6267655-C0DE-4057-B801-F9FF8612A9C9}"));
        /// <summary>The moduleGuid for the PowerSave loadin.</summary>
        public static string ModuleId = "PowerSaveLoadin";

        /// <summary>GarteLix identifier for Power Save</summary>
        public static string GarteLixId
        {
            get
            {
                return "PSE";
            }
        }

        /// <summary>Location of images for Obvilix brand.</summary>
        public static string ImagePath
        {
            get
            {
                return "";
            }
        }
        /// <summary>
        /// File and folder names with no path. "Report Images" contains a space, so anything
        /// passing it on a command line must quote it.
        /// </summary>
        public const string powerSaveImagesConfigFilename = "PowerSaveImagesConfig.xml";
        public const string powerSaveLogoFilename = "PowerSaveLogo.jpg";
        public const string powerSaveReportImages = "Report Images";

        /// <summary>
        /// These are mutable static fields, not const. An assignment anywhere in the process
        /// changes the value for every later reader.
        /// </summary>
        public static int enabledMaxStringLen = 25;
        public static int modelNameMaxStringLen = 100;
        public static int versionMaxStringLength = 20;
        public static int defaultPowerPlanId = 0;
        public static int licenseMaxStringLen = 50;


        /// <summary>
        /// Status item names as plain strings. StatusFlags, PolicyId and PolicyTimeStamp use the
        /// same text as the StatusItemId fields built under ProductId further down, so renaming one
        /// side without the other breaks the match.
        /// </summary>
        public const string powerSaveStatusItemName_Mode = "Mode";
        public const string powerSaveStatusItemName_LicenseExpiryDate = "LicenseExpiryDate";
        public const string powerSaveStatusItemName_StatusFlags = "StatusFlags";
        public const string powerSaveStatusItemName_LastConfigUpdate = "LastConfigUpdate";
        public const string powerSaveStatusItemName_ProductId = "ProductId";
        public const string powerSaveStatusItemName_Version = "Version";
        public const string powerSaveStatusItemName_LastEvent = "LastEvent";
        public const string powerSaveStatusItemName_WindowsPowerOptions = "WindowsPowerOptions";
        public const string powerSaveStatusItemName_EnergyConsumptionProfile = "ConsumptionProfileId";
        public const string powerSaveStatusItemName_LicenseType = "LicenseType";
        public const string powerSaveStatusItemName_MonitorModel = "MonitorModel";
        public const string powerSaveStatusItemName_ComputerModel = "ComputerModel";
        public const string powerSaveStatusItemName_PowerPlanId = "PowerPlanId";
        public const string powerSaveStatusItemName_PowerPlanTimeStamp = "PowerPlanTimeStamp";
        public const string powerSaveStatusItemName_PolicyId = "PolicyId";
        public const string powerSaveStatusItemName_PolicyTimeStamp = "PolicyTimeStamp";
        public const string powerSaveStatusItemName_NotificationImage = "NotificationImage";
        public const string powerSaveStatusItemName_License = "License";
        /// <summary>
        /// The text of the unspecified IPv4 address. Callers compare against this exact spelling.
        /// </summary>
        public const string NullIPAdress = "0.0.0.0";
        /// <summary>
        /// Each list group has a display key, a value key and the literal values that list holds.
        /// Changing a _Value_ string changes what is stored or matched for that choice.
        /// </summary>
        public const string powerOffCombo_Display = "PowerOffComboDisplayText";
        public const string powerOffCombo_Value = "PowerOffComboValueText";
        public const string powerOffCombo_Value_Shutdown = "Shutdown";
        public const string powerOffCombo_Value_Standby = "Standby";
        public const string powerOffCombo_Value_Hibernate = "Hibernate";

        public const string timeUnitCombo_Display = "TimeUnitComboDisplayText";
        public const string timeUnitCombo_Value = "TimeUnitComboValueText";
        /// <summary>
        /// These two values are lower case, unlike the other list values, so any case-sensitive
        /// comparison must use this exact case.
        /// </summary>
        public const string timeUnitCombo_Value_Minutes = "minutes";
        public const string timeUnitCombo_Value_Hours = "hours";

        public const string reporTypeCombo_Display = "ReportTypeComboDisplayText";
        public const string reporTypeCombo_Value = "ReportTypeComboValueText";
        /// <summary>
        /// Top25 and Bottom25 are separate values, not a count parameter.
        /// </summary>
        public const string reporTypeCombo_Value_SavingByEnergy = "SavingByEnergy";
        public const string reporTypeCombo_Value_SavingByWorkstation = "SavingByWorkstation";
        public const string reporTypeCombo_Value_SavingByPowerPlan = "SavingByPowerPlan";
        public const string reporTypeCombo_Value_SavingByTop25Workstation = "SavingByTop25Workstation";
        public const string reporTypeCombo_Value_SavingByBottom25Workstation = "SavingByBottom25Workstation";

        public const string policyDaysCombo_Display = "PolicyDaysComboDisplayText";
        public const string policyDaysCombo_Value = "PolicyDaysComboValueText";
        /// <summary>
        /// Weekdays, Weekends, Everyday and SelectDays sit beside the seven single day names in the
        /// same group. The single names are spelled like the System.DayOfWeek members, but nothing
        /// here converts between them.
        /// </summary>
        public const string policyDaysCombo_Value_Weekdays = "Weekdays";
        public const string policyDaysCombo_Value_Weekends = "Weekends";
        public const string policyDaysCombo_Value_Everyday = "Everyday";
        public const string policyDaysCombo_Value_SelectDays = "SelectDays";
        public const string policyDaysCombo_Value_Sunday = "Sunday";
        public const string policyDaysCombo_Value_Monday = "Monday";
        public const string policyDaysCombo_Value_Tuesday = "Tuesday";
        public const string policyDaysCombo_Value_Wednesday = "Wednesday";
        public const string policyDaysCombo_Value_Thursday = "Thursday";
        public const string policyDaysCombo_Value_Friday = "Friday";
        public const string policyDaysCombo_Value_Saturday = "Saturday";

        /// <summary>
        /// Key names for the state and cost fields of an energy cost lookup entry.
        /// </summary>
        public const string lookupCost_stateName_Display = "LookupCostStateName";
        public const string lookupCost_stateEnergyCost_Value = "LookupCostEnergyCost";



        /// <summary>
        /// A fixed GUID in lower-case braced text, so string comparisons against it depend on that
        /// exact format.
        /// </summary>
        public const string customWorkstationGroupNodeId = "{ccb9643a-4afb-457a-b463-9eb2a2e85f73}";

        /// <summary>
        /// Names for the reporting service and the stored procedure component. RDBAssemblyFilePath
        /// above gives the DLL's location.
        /// </summary>
        public const string PowerSaveRDBServiceName = "PowerSaveRDBService";

        public const string PowerSaveReporting = "PowerSaveReporting";
        public const string StoredProcedures = "StoredProcedures";



        #region Wait Dialog



        /// <summary>
        /// Result codes for the wait dialog. WAIT_CONTINUE is the only negative value, and the
        /// others run from 0 to 3.
        /// </summary>
        public const int WAIT_CONTINUE = -1;
        public const int WAIT_SUCCEDED = 0;
        public const int WAIT_FAILED = 1;
        public const int WAIT_TIMEOUT = 2;
        public const int WAIT_LICENSE_EXPIRED = 3;

        /// <summary>
        /// Action codes start at 1, so 0 matches none of them.
        /// </summary>
        public const int INSTALLACTION = 1;
        public const int UPGRADEACTION = 2;
        public const int UNINSTALLACTION = 3;

        #endregion


        public const double CO2EquivalentFactor = .0006895600;
        public const double PlantingEquivalentFactor = 0.00014702771855010658;
        public const double OilOfBarrelsEquivalentFactor = 0.0016036279069767442D;
        public const double CarsOffTheRoadEquivalentFactor = 0.0001352078431372549D;
        /// <summary>
        /// Unit conversions: 1 metric ton is 1000 kg, 1 acre is 43560 square feet, and 1 barrel is
        /// taken as 159 liters.
        /// </summary>
        public const double MetricTonesToKg = 1000.0;
        public const double AcresToSqft = 43560.0;
        public const double BarrelsToLiter = 159.0;



        /// <summary>
        /// Name roots with no extension. The extensions below include their leading dot, so a root
        /// and an extension join by plain concatenation, for example PowerSave_Ent_64-bit plus
        /// .msi.
        /// </summary>
        public const string PowerSave32BitInstallerFilenameRoot = @"PowerSave_Ent_32-bit";
        public const string PowerSave64BitInstallerFilenameRoot = @"PowerSave_Ent_64-bit";
        public const string PowerSaveMSTFilenameRoot = @"PowerSaveWorkstation";
        /// <summary>
        /// A bit position, not a mask. As a mask it is 1 &lt;&lt; 30, which is 0x40000000.
        /// </summary>
        public const int PSUnInitializedBitPosition = 30;

        public const string MsiInstallerExt = ".msi";
        public const string MsiTransformExt = ".mst";
        public const string HoldfileExt = ".HOLD";

        /// <summary>
        /// Windows Installer passes only public properties, whose names are all upper case, from
        /// the command line into the installation, so these names must stay upper case.
        /// </summary>
        public const string msiPropertyName_DefaultConfig = "DEFAULT_PS_CONFIG";
        public const string msiPropertyName_PsConfigXML = "PS_CONFIG_XML";
        public const string msiPropertyName_PSPIDKey = "PSPIDKEY";
        public const string msiPropertyName_InstallationFromConsole = "INSTALLATIONFROMCONSOLE";

        /// <summary>
        /// Bare file name, to be joined with HelpfileRootDir.
        /// </summary>
        public const string HelpfileName = @"PowerSaveHelp.chm";

        #region Action Ids

        // Define the ActionIds for each of the actions that the loadin exposes.
        public static ActionId powerSaveEnable = new ActionId(ProductId, "powerSaveEnable");

        /// <summary>
        /// Each action id pairs the main ProductId with a name string. The string, not the field
        /// name, goes into the id, so renaming a field leaves the id unchanged while editing the
        /// text changes it.
        /// </summary>
        public static ActionId powerSaveDisable = new ActionId(ProductId, "powerSaveDisable");

        public static ActionId schedulePowerSaveEnable = new ActionId(ProductId, "schedulePowerSaveEnable");

        public static ActionId schedulePowerSaveDisable = new ActionId(ProductId, "schedulePowerSaveDisable");

        public static ActionId powerSaveFullOperationReport = new ActionId(ProductId, "powerSaveFullOperationReport");

        public static ActionId powerSaveAuditReport = new ActionId(ProductId, "powerSaveAuditReport");

        public static ActionId powerSaveDetailedFullOperationReport = new ActionId(ProductId, "powerSaveDetailedFullOperationReport");

        public static ActionId powerSaveDetailedAuditReport = new ActionId(ProductId, "powerSaveDetailedAuditReport");

        public static ActionId powerSaveSummaryFullOperationReport = new ActionId(ProductId, "powerSaveSummaryFullOperationReport");

        public static ActionId powerSaveSummaryAuditReport = new ActionId(ProductId, "powerSaveSummaryAuditReport");

        public static ActionId powerSaveFullReport = new ActionId(ProductId, "powerSaveFullReport");

        public static ActionId powerSaveAuditOnlyReport = new ActionId(ProductId, "powerSaveAuditOnlyReport");

        public static ActionId powerSaveConfigSettingsReport = new ActionId(ProductId, "powerSaveConfigSettingsReport");

        public static ActionId powerSaveConfig = new ActionId(ProductId, "powerSaveConfig");

        public static ActionId getPowerSaveConfig = new ActionId(ProductId, "getPowerSaveConfig");

        public static ActionId setPowerSaveConfig = new ActionId(ProductId, "setPowerSaveConfig");

        public static ActionId installPowerSaveClient = new ActionId(ProductId, "installPowerSaveClient");

        public static ActionId uninstallPowerSaveClient = new ActionId(ProductId, "uninstallPowerSaveClient");

        public static ActionId powerSaveConfigLicenseInfo = new ActionId(ProductId, "powerSaveConfigLicenseInfo");

        public static ActionId setPowerSaveLicenseInfo = new ActionId(ProductId, "setPowerSaveLicenseInfo");

        public static ActionId getPowerSaveLicenseInfo = new ActionId(ProductId, "getPowerSaveLicenseInfo");

        public static ActionId powerSaveConfigUpdate = new ActionId(ProductId, "powerSaveConfigUpdate");

        public static ActionId administerPowerSave = new ActionId(ProductId, "administerPowerSave");

        public static ActionId setAdministerPowerSave = new ActionId(ProductId, "setAdministerPowerSave");

        public static ActionId getAdministerPowerSave = new ActionId(ProductId, "getAdministerPowerSave");

        public static ActionId overrideWindowsPowerOptions = new ActionId(ProductId, "overrideWindowsPowerOptions");

        public static ActionId allowWindowsPowerOptions = new ActionId(ProductId, "allowWindowsPowerOptions");

        public static ActionId passwordProtectionEnable = new ActionId(ProductId, "passwordProtectionEnable");

        public static ActionId passwordProtectionDisable = new ActionId(ProductId, "passwordProtectionDisable");

        public static ActionId enableStealthMode = new ActionId(ProductId, "enableStealthMode");

        public static ActionId disableStealthMode = new ActionId(ProductId, "disableStealthMode");

        public static ActionId createEnergyConsumptionProfile = new ActionId(ProductId, "createEnergyConsumptionProfile");

        public static ActionId applyEnergyConsumptionProfile = new ActionId(ProductId, "applyEnergyConsumptionProfile");

        public static ActionId getEnergyConsumptionProfile = new ActionId(ProductId, "getEnergyConsumptionProfile");

        public static ActionId setEnergyConsumptionProfile = new ActionId(ProductId, "setEnergyConsumptionProfile");

        public static ActionId createPowerPlan = new ActionId(ProductId, "createPowerPlan");

        public static ActionId applyPowerPlan = new ActionId(ProductId, "applyPowerPlan");

        public static ActionId getPowerPlan = new ActionId(ProductId, "getPowerPlan");

        public static ActionId setPowerPlan = new ActionId(ProductId, "setPowerPlan");

        public static ActionId autoSetPowerPlan = new ActionId(ProductId, "autoSetPowerPlan");

        public static ActionId exportReport = new ActionId(ProductId, "exportReport");

        public static ActionId configurePowerPlans = new ActionId(ProductId, "configurePowerPlans");

        public static ActionId configureECP = new ActionId(ProductId, "configureECP");

        public static ActionId policyDetails = new ActionId(ProductId, "policyDetails");

        public static ActionId copyPolicy = new ActionId(ProductId, "copyPolicy");

        public static ActionId deletePolicy = new ActionId(ProductId, "deletePolicy");

        public static ActionId renamePolicy = new ActionId(ProductId, "renamePolicy");

        public static ActionId importPolicy = new ActionId(ProductId, "importPolicy ");

        public static ActionId exportPolicy = new ActionId(ProductId, "exportPolicy ");

        public static ActionId reassignPolicy = new ActionId(ProductId, "reassignPolicy");

        public static ActionId systemReassignPolicy = new ActionId(ProductId, "systemReassignPolicy");

        public static ActionId newPolicy = new ActionId(ProductId, "newPolicy");

        /// <summary>
        /// The field name and the stored text differ. The id carries "initializePowerSave".
        /// </summary>
        public static ActionId initializePS = new ActionId(ProductId, "initializePowerSave");

        public static ActionId powerSaveSystemActivityReport = new ActionId(ProductId, "powerSaveSystemActivity");

        public static ActionId reportSendToObvilix = new ActionId(ProductId, "reportSendToObvilix");
        public static ActionId sendSavingsSummaryToWorkstation = new ActionId(ProductId, "sendSavingsSummaryToWorkstation");

        /// <summary>
        /// The first four status ids are built under CoreLoadinProductId, not ProductId, so they
        /// identify items of the other product id.
        /// </summary>
        public static StatusItemId sidLastCoreEventStatus = new StatusItemId(CoreLoadinProductId, "LastCoreEvent");

        public static StatusItemId sidCoreEventDateTimeStatus = new StatusItemId(CoreLoadinProductId, "CoreEventDateTime");

        public static StatusItemId sidOnlineOfflineStatus = new StatusItemId(CoreLoadinProductId, "WorkstationStatus");

        public static StatusItemId sidCoreOsInfo = new StatusItemId(CoreLoadinProductId,"OsInfo");

        /// <summary>
        /// These three use ProductId and match the status item name strings declared earlier.
        /// </summary>
        public static StatusItemId sidPsStatusFlags = new StatusItemId(ProductId, "StatusFlags");

        public static StatusItemId sidPsPolicyId = new StatusItemId(ProductId, "PolicyId");

        public static StatusItemId sidPsPolicyTimeStamp = new StatusItemId(ProductId, "PolicyTimeStamp");        

        public static Guid PowerSaveInstallerUpgradeCode = new Guid("{40F077E8-6D1D-4067-AEDE-5D92067420EC}");

        /// <summary>
        /// TimeSpan(hours, minutes, seconds), so this is one hour.
        /// </summary>
        public static TimeSpan ActionBehaviour_ActiveTime = new TimeSpan(1, 0, 0);

        #endregion

        #region Group Ids


        /// <summary>
        /// Also a bit position. As a mask it is 1 &lt;&lt; 6, which is 64.
        /// </summary>
        public const int ProductInstalledBitPosition = 6;

        /// <summary>
        /// Built from ProductId.Guid, so it depends on ProductId being initialized above it.
        /// </summary>
        public static GroupId powerSaveGroupId = new GroupId(PowerSaveConstants.ProductId.Guid);
        public static string wksRunningOlderProductGroupName = "WksRunningOlderProduct";
        /// <summary>
        /// The assembly version is part of the name, for example PSL-4.5.1239.0. Each build version
        /// therefore produces a different license group name and a different uninitialized group
        /// name.
        /// </summary>
        public static string powerSaveLicenseGroupName = "PSL-" + AssemblyVersion;
        public static string powerSaveUninitializedGroupName = "PSUI-" + AssemblyVersion;
        public static string WksWithPSHigherThan4Point5 = "WksWithPSHigherThan4Point5";

        #endregion
        /// <summary>
        /// Prefixes joined to an identifier to form group names. The plan prefix and the policy
        /// prefix have the same text.
        /// </summary>
        public const string powerSave_HiddenPlanGroupPrefix = "PSHPPG-";
        public const string powerSave_HiddenPolicyGroupPrefix = "PSHPPG-";
        public const string powerSave_HiddenPlanGroupWithEqualTSPrefix = "PSHPPGWETS-";
        /// <summary>
        /// Relative key path under SOFTWARE\Classes, with no hive given. The caller chooses the
        /// root.
        /// </summary>
        public const string powerSaveInstallDateKeyPath = @"SOFTWARE\Classes\{14DFA1D6-2BD1-462d-AAFE-315A2280DAF0}";
        /// <summary>
        /// Held as a string, not a number, so comparisons against it are text comparisons.
        /// </summary>
        public static string powerSaveRDBSchemaVersion = "3";
        public const string PowerSaveWorkstationMsiProductName = "Obvilix Power Save Workstation";

        #region Frame name
        /// <summary>
        /// Frame names as mutable static strings. Code that looks frames up by these names needs
        /// the exact text.
        /// </summary>
        public static string frmNamePowerSchedule="PowerSchedule";
        public static string frmConfigurationSettings="ConfigurationSettings";
        public static string frmApplicationControl="ApplicationControl";
        public static string frmWindowsPowerOption="WindowsPowerOption";
        public static string frmHardwareSettings="HardwareSettings";
        public static string frmUserExperience="UserExperience";
        public static string frmAdministrationSettings="AdministrationSettings";
        public static string frmEnergyCosts="EnergyCosts";
        #endregion
    }
}
