/*
 * Keeps the power-save settings as one serializable object: power plans, power policies and energy
 * consumption profiles (ECPs) held in in-memory maps, plus timeouts, license data and the
 * file-system paths the data lives under. The bool constructor first lays down the on-disk state
 * (a registry value, plus seed XML files, report images and XSLT stylesheets taken from embedded
 * resources). Only then does it read profile and energy-cost data back through
 * PowerSaveXmlGenerator, so that order must hold. Power plans live in an id→name map and a
 * name→plan map that the add and delete methods update together. ECPs live in an id→name map and a
 * name→colon-separated-values map, with a parallel pair for Mac profiles. Other methods build
 * hidden workstation groups under the power-save group and save the object through ICoreConsole
 * under a lock the caller already holds.
 */
namespace Obvilix.Console.MMC
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Drawing;
    using System.Reflection;
    using System.Globalization;
    using System.IO;
    using System.Xml;
    using System.Xml.Serialization;
    using Obvilix.Console.Common;
    using Obvilix.Console.Common.Logging;
    using Obvilix.Console.Common.Messages;
    using Obvilix.Console.SDK;
    using Obvilix.Console.SDK.Groups;
    using Microsoft.Win32;
    using System.Text;
    using Obvilix.Console.MMC.Alerts;
    using Obvilix.Console.LoadinServiceExtensions;

    /// <summary>
    /// This object is shared between the console, polling engine and agent
    /// if we have new values that need to be shared add them here as well as in the policy actions
    /// 
    /// please keep all these structures safe for binary serialization.
    /// </summary>
    [Serializable()]
    public class PowerSaveServerConfiguration : ServerLoadinConfiguration
    {
        /// <summary>
        /// Builds an object with defaults only and touches neither disk nor registry. The bool
        /// overload chains here first, so its file and registry steps see these defaults, such as
        /// the default profile name and the empty maps.
        /// </summary>
        public PowerSaveServerConfiguration()
        {
            Product = PowerSaveConstants.ProductId;            
            SetupDefaultValues();
        }

        /// <summary>
        /// Creates ECP directory and ECP conifg InitialCommonApp data of server, restore values from ECP config xml doc
        /// </summary>
        /// <param name="fromConstructor"></param>
        public PowerSaveServerConfiguration(bool fromConstructor)
            : this()
        {
            // Files must exist before they are read. EnsureUserConfigRegKeyAndFileExist writes any
            // missing seed files, then RestoreValuesFromXml loads them into the maps. The value of
            // fromConstructor is not read; calling this overload at all selects the disk-backed
            // path.
            EnsureUserConfigRegKeyAndFileExist();
            RestoreValuesFromXml();
        }

        #region CopyConstructor

        /// <summary>
        /// Copies state by reflection instead of running this(), so SetupDefaultValues does not run
        /// and every field value comes from src. The copy is shallow: SetValue assigns references,
        /// so the dictionaries and lists are shared with src and a change made through either
        /// object shows in both.
        /// </summary>
        public PowerSaveServerConfiguration(PowerSaveServerConfiguration src)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            FieldInfo[] fields = GetType().GetFields(flags);
            // Walks from src's runtime type up through each base type until BaseType is null.
            // GetFields on a derived type does not return private fields declared in its base
            // classes, so without this walk base-class private state would stay at default values.
            for (Type t = src.GetType(); t != null; t = t.BaseType)
            {
                CopyDataForType(t, src, this);
            }
        }

        /// <summary>
        /// Copies the public and non-public instance fields that one type reports. Inherited
        /// non-private fields are reported again at each derived level, so some fields are assigned
        /// more than once with the same value.
        /// </summary>
        private static void CopyDataForType(Type type, PowerSaveServerConfiguration source,
            PowerSaveServerConfiguration destination)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

            FieldInfo[] fields = type.GetFields(flags);
            foreach (FieldInfo field in fields)
            {
                field.SetValue(destination, field.GetValue(source));
            }
        }
        #endregion

        /// <summary>
        /// Initialize all power save configuration parameters to default 
        /// Creates copy of all mac values stored in xml in memory
        /// </summary>
        private void SetupDefaultValues()
        {
            // Mac profile names are looked up with an invariant, case-insensitive comparer, so
            // 'Default' and 'DEFAULT' hit the same entry.
            m_MacECPNamesToPowerValues = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
            // EnsureUserConfigRegKeyAndFileExist seeds this profile name into a new config file.
            // GetDefaultECPPowerData and SetCurrentECPNameToDefault use the same literal.
            m_CurrentECPName = "Default Consumption Profile";
            // 5 × 60 × 1000 = 300000 milliseconds, that is five minutes.
            m_nLockAlivePeriod = 5 * 60 * 1000;
            m_PowerPlansIdToName = new Dictionary<int, string>();
            m_PowerPlansNameToValue = new Dictionary<string, CPowerPlan>(StringComparer.InvariantCultureIgnoreCase);
            m_PowerPolicyNameToValue = new Dictionary<string, CPowerPolicy>(StringComparer.InvariantCultureIgnoreCase);
            m_ConsumptionProfileIdToName = new Dictionary<int, string>();
            m_MacConsumptionProfileIdToName = new Dictionary<int, string>();
            // This is a SortedDictionary, so regular profile names enumerate in case-insensitive
            // alphabetical order. AllECPNames relies on this for the order of the names it
            // returns.
            m_ECPNamesToPowerValues = new SortedDictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
            m_importedPowerPolicyList = new List<string>();
            m_countryToCountryDetailsList = new Dictionary<string, CountryDetails>();
            m_LicenseInfo = new LicenseInfo();
            // Two hours; the TimeSpan arguments are hours, minutes and seconds.
            m_SyncWksSettingsPeriod = new TimeSpan(2, 0, 0);
            // The culture name comes from CurrentCulture, while the cents default below is judged
            // from CurrentUICulture, so the two can disagree on one machine.
            m_CultureName = CultureInfo.CurrentCulture.Name;
            m_IsCostUsesCents = IsECPUsesCents();

            m_RecentlyChangedItemsInfo = new List<ConfigChangeItemInfo>();
            m_DoneDataMigration = false;
            m_maxChunkSizeForMigration = 200;

            // Ten minutes for general console tasks; install and uninstall tasks get thirty.
            _GeneralTaskTimeOutValue = new TimeSpan(0, 10, 0);
            _InstallUnInstallTaskTimeOutValue = new TimeSpan(0, 30, 0);

            _AlertModelConfiguration = new AlertModelConfig();

            m_InUsePolicyNames = new Dictionary<string, string>();

            // Eight hours.
            _WksSavingSummarySyncTime = new TimeSpan(8, 0, 0);
        }

        private bool IsECPUsesCents()
        {
            //why UI culture here?
            // this is just for some defaults that you would change anyway. 
            // and this function is only used in one place (here).
            string cultureName = System.Threading.Thread.CurrentThread.CurrentUICulture.Name;
            // The region is taken as the second dash-separated part of the UI culture name. Worked
            // cases: 'en-US' splits into 'en' and 'US' and gives true, and 'fr-FR' gives false. A
            // neutral name such as 'de' has one part and gives false. A three-part name such as
            // 'zh-Hans-CN' yields 'Hans' at index 1 and so gives false.
            string[] cultureNames = cultureName.Split(new char[] { '-' });
            if (cultureNames.Length < 2)
            {
                return false;
            }
            string country = cultureNames[1];
            // Only these three region codes, compared case-sensitively, turn the cents default on.
            if (country == "US" || country == "CA" || country == "SG")
            {
                return true;
            }
            return false;
        }

        private void RestoreValuesFromXml()
        {
            // The Mac profile file is loaded first, into the two Mac maps. The ECP config file
            // then restores into this object, and energy costs are restored last. All of these
            // read files that EnsureUserConfigRegKeyAndFileExist writes when they are missing.
            PowerSaveXmlGenerator.LoadMacECPXml(PowerSaveMacECPFilePath, m_MacConsumptionProfileIdToName, m_MacECPNamesToPowerValues);
            PowerSaveXmlGenerator.RestoreECPFromXml(PowerSaveConfigFilePath, this);
            PowerSaveXmlGenerator.RestoreEnergyCostsFromXml(this);
        }

        public CultureInfo XmlCulture
        {
            get
            {
                // Uses the invariant culture so numbers stored in profile strings parse the same
                // way on any machine: '0.12' stays 0.12 even where the local decimal separator is
                // a comma.
                return CultureInfo.InvariantCulture;
            }
        }

        // Only server has write access
        //
        // The directories are created here
        // The xml is saved here 
        private bool CheckIsLoadinUpgraded()
        {
            // previously upgraded if the DefaultPowerSettingsFilePath timestamp 
            // is different from the PowerSaveConstants.AssemblyVersion and current default settings time stamp not found.

            string oldFileAssemblyLastWriteTime = "1.0.0.0";

            if (!File.Exists(DefaultPowerSettingsFilePath))
            {
                return false;
            }

            try
            {
                XmlDocument defaultSettingsXmlDoc = new XmlDocument();
                // With no resolver, external DTDs and entities that the file references are not
                // fetched while loading.
                defaultSettingsXmlDoc.XmlResolver = null;
                defaultSettingsXmlDoc.Load(DefaultPowerSettingsFilePath);

                // Looks at the root's first child node only. If that node is not an element (a
                // comment, for example), its Attributes is null, the call throws, and the catch
                // below reports an upgrade.
                XmlNode defaultSettingsXmlDocNode = defaultSettingsXmlDoc.DocumentElement.FirstChild.Attributes.GetNamedItem("Version");
                if (defaultSettingsXmlDocNode != null)
                {
                    oldFileAssemblyLastWriteTime = defaultSettingsXmlDocNode.Value;
                }

                if (PowerSaveConstants.AssemblyVersion.Equals(oldFileAssemblyLastWriteTime))
                {
                    return false;
                }

                return true;
            }
            catch
            {
                // Any failure to load or read the file, including malformed XML, counts as an
                // upgrade, which makes the caller delete and rebuild the data directory.
                return true;
            }
        }
        /// <summary>
        /// Creates the registry value and the on-disk data the server reads: seed XML files, report
        /// images, the logo and XSLT stylesheets, all taken from embedded resources. Apart from the
        /// upgrade wipe and the logo size check, existing files are left alone, so running this on
        /// every start only fills in what is missing. It runs only from the bool constructor, after
        /// SetupDefaultValues.
        /// </summary>
        private void EnsureUserConfigRegKeyAndFileExist()
        {
            bool loadinUpgrade = CheckIsLoadinUpgraded();
            if (loadinUpgrade)
            {
                // On upgrade the whole data directory, user files included, is deleted
                // recursively, so each step below recreates its file from resources. Delete cannot
                // fail for a missing directory here. An upgrade is only reported when the default
                // settings file exists, and that file lives inside this directory.
                Directory.Delete(PowerSaveDataDir, true);
            }

            // Opens a fixed key under HKEY_LOCAL_MACHINE read-only; a null key means it does not
            // exist yet.
            RegistryKey key =  Registry.LocalMachine.OpenSubKey("Software\\Obvilix\\Obvilix Core 3 Console\\Loadins\\Power Save");
            string pwsConfigFilePath = null;

            if (key != null)
            {
                pwsConfigFilePath = key.GetValue("PowerSaveConfig") as string;
            }

            // CreateSubKey opens the key if it exists and creates it otherwise, then stores the
            // current config path. Writing under HKEY_LOCAL_MACHINE needs administrative rights. A
            // non-empty value already present is left as is, and the rest of this method uses
            // PowerSaveConfigFilePath rather than that value.
            if (pwsConfigFilePath == null || pwsConfigFilePath.Length == 0)
            {
                key = Registry.LocalMachine.CreateSubKey("Software\\Obvilix\\Obvilix Core 3 Console\\Loadins\\Power Save");
                key.SetValue("PowerSaveConfig", PowerSaveConfigFilePath);
            }

            // On first run, creates the config directory if needed and writes a config file
            // holding one profile.
            if (!File.Exists(PowerSaveConfigFilePath))
            {
                string dir = Path.GetDirectoryName(PowerSaveConfigFilePath);

                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
                
                // First time creation will have an empty config file
                if (m_ECPNamesToPowerValues.Count == 0)
                {
                    // This runs right after SetupDefaultValues, so the maps are empty and the
                    // default profile is seeded with id 0 and the values of a new PowerData. Both
                    // maps are cleared after saving so they hold only what RestoreValuesFromXml
                    // later reads back from the file.
                    m_ECPNamesToPowerValues.Add(m_CurrentECPName, new Obvilix.Console.MMC.PowerData().ToString());
                    m_ConsumptionProfileIdToName.Add(0, m_CurrentECPName);
                }

                PowerSaveXmlGenerator.SaveECPXml(PowerSaveConfigFilePath, this);                
                m_ECPNamesToPowerValues.Clear();
                m_ConsumptionProfileIdToName.Clear();
            }
            // The default settings file is written when missing and rewritten on upgrade.
            // CheckIsLoadinUpgraded compares its Version stamp on the next start.
            if (!File.Exists(DefaultPowerSettingsFilePath) || loadinUpgrade)
            {
                if (loadinUpgrade)
                {
                    // After the directory wipe above, the file is normally gone already;
                    // File.Delete does not throw for a missing file.
                    File.Delete(DefaultPowerSettingsFilePath);
                }

                object obj =
                PowerSaveResourceMgr.GetObject("DefaultPsConfig");
                // The resource must be a non-empty string; otherwise nothing is written and the
                // file stays absent.
                if (obj.GetType() == typeof(String) && ((String)obj).Length > 0)
                {
                    String val = (String)obj;
                    // We have to replace some strings here before we save the file
                    // Because if we replace the strings after dynamically... we have to create a template of sort that we cant open in a doc here.
                    val = val.Replace("Work Day", PowerSaveResourceMgr.GetString("tag_Note_WorkDayPolicy"));
                    // String.Replace works on the raw text, so every occurrence of these English
                    // labels anywhere in the XML, in names or values alike, becomes the localized
                    // text from resources.
                    val = val.Replace("Evening", PowerSaveResourceMgr.GetString("tag_Note_Evening"));
                    val = val.Replace("Maintenance", PowerSaveResourceMgr.GetString("tag_Note_Maintenance"));

                    // Writes UTF-16 little-endian with a byte order mark: the first argument turns
                    // big-endian off and the second turns the mark on.
                    Encoding encoding = new UnicodeEncoding(false, true);
                    using (StreamWriter sw = new StreamWriter(DefaultPowerSettingsFilePath, false, encoding))
                    {
                        XmlDocument xmlDoc = new XmlDocument();
                        xmlDoc.LoadXml(val);

                        XmlNode root = xmlDoc.DocumentElement;
                        // Stamps ProductInfo's Version with the running AssemblyVersion. A later
                        // build with a different version then sees a mismatch and rebuilds the
                        // data directory.
                        XmlNode node = root.SelectSingleNode("ProductInfo");
                        XmlAttribute timeStamp = node.Attributes["Version"];
                        timeStamp.Value = PowerSaveConstants.AssemblyVersion;
                        // The document's InnerXml is what gets written, so insignificant
                        // whitespace from the resource, which LoadXml drops, does not reach the
                        // file.
                        val = xmlDoc.InnerXml;
                        sw.Write(val);
                        sw.Close();
                    }
                }
            }

            // This folder holds the workstation install default config written next.
            if (!Directory.Exists(PowerSaveConfigurationsDir))
            {
                Directory.CreateDirectory(PowerSaveConfigurationsDir);
            }

            //always write the default config for installing PWS on pws enabled windows versions
            if (!File.Exists(WorkstationInstallDefaultConfigFilepath)) 
            {
                // Uses the same template, localization and version stamp as the default settings
                // file, written to the configurations folder. No upgrade test guards this file,
                // but the upgrade wipe has already removed it, so it is recreated then.
                object obj =
                PowerSaveResourceMgr.GetObject("DefaultPsConfig");
                if (obj.GetType() == typeof(String) && ((String)obj).Length > 0)
                {
                    String val = (String)obj;
                    // We have to replace some strings here before we save the file
                    // Because if we replace the strings after dynamically... we have to create a template of sort that we cant open in a doc here.
                    val = val.Replace("Work Day", PowerSaveResourceMgr.GetString("tag_Note_WorkDayPolicy"));
                    val = val.Replace("Evening", PowerSaveResourceMgr.GetString("tag_Note_Evening"));
                    val = val.Replace("Maintenance", PowerSaveResourceMgr.GetString("tag_Note_Maintenance"));

                    Encoding encoding = new UnicodeEncoding(false, true);
                    using (StreamWriter sw = new StreamWriter(WorkstationInstallDefaultConfigFilepath, false, encoding))
                    {
                        XmlDocument xmlDoc = new XmlDocument();
                        xmlDoc.LoadXml(val);

                        XmlNode root = xmlDoc.DocumentElement;
                        XmlNode node = root.SelectSingleNode("ProductInfo");
                        XmlAttribute timeStamp = node.Attributes["Version"];
                        timeStamp.Value = PowerSaveConstants.AssemblyVersion;
                        val = xmlDoc.InnerXml;
                        sw.Write(val);
                        sw.Close();
                    } 
                }
            }

            // Go ahead and create the Reports image directory tool
            if (!Directory.Exists(PowerSaveReportsImages))
            {
                Directory.CreateDirectory(PowerSaveReportsImages);
            }

            // Each report image is extracted only when its file is missing. The images folder path
            // has no trailing separator, hence the added backslash. If the resource is not a
            // Bitmap, pic is null and Save throws, which ends the constructor. Image.Save with
            // only a path does not use the .gif or .jpg extension to choose the encoder.
            if (!File.Exists(PowerSaveReportsImages + "\\Bottom.gif"))
            {
                object obj =
                PowerSaveResourceMgr.GetObject("Bottom");
                Bitmap pic = obj as Bitmap;
                pic.Save(PowerSaveReportsImages + "\\Bottom.gif");
            }

            if (!File.Exists(PowerSaveReportsImages + "\\BottomLeft.gif"))
            {
                object obj =
                PowerSaveResourceMgr.GetObject("BottomLeft");
                Bitmap pic = obj as Bitmap;
                pic.Save(PowerSaveReportsImages + "\\BottomLeft.gif");
            }

            if (!File.Exists(PowerSaveReportsImages + "\\BottomRight.gif"))
            {
                object obj =
                PowerSaveResourceMgr.GetObject("BottomRight");
                Bitmap pic = obj as Bitmap;
                pic.Save(PowerSaveReportsImages + "\\BottomRight.gif");
            }

            if (!File.Exists(PowerSaveReportsImages + "\\checkmark.gif"))
            {
                object obj =
                PowerSaveResourceMgr.GetObject("checkmark");
                Bitmap pic = obj as Bitmap;
                pic.Save(PowerSaveReportsImages + "\\checkmark.gif");
            }

            if (!File.Exists(PowerSaveReportsImages + "\\ObvilixPowerSave.jpg"))
            {
                object obj =
                PowerSaveResourceMgr.GetObject("ObvilixPowerSave");
                Bitmap pic = obj as Bitmap;
                pic.Save(PowerSaveReportsImages + "\\ObvilixPowerSave.jpg");
            }

            if (!File.Exists(PowerSaveReportsImages + "\\Icon-Cars.gif"))
            {
                object obj =
                PowerSaveResourceMgr.GetObject("Icon_Cars");
                Bitmap pic = obj as Bitmap;
                pic.Save(PowerSaveReportsImages + "\\Icon-Cars.gif");
            }
            
            if (!File.Exists(PowerSaveReportsImages + "\\Icon-CO2.gif"))
            {
                object obj =
                PowerSaveResourceMgr.GetObject("Icon_CO2");
                Bitmap pic = obj as Bitmap;
                pic.Save(PowerSaveReportsImages + "\\Icon-CO2.gif");
            }

            if (!File.Exists(PowerSaveReportsImages + "\\Icon-Oil.gif"))
            {
                object obj =
                PowerSaveResourceMgr.GetObject("Icon_Oil");
                Bitmap pic = obj as Bitmap;
                pic.Save(PowerSaveReportsImages + "\\Icon-Oil.gif");
            }

            if (!File.Exists(PowerSaveReportsImages + "\\Icon-Tree.gif"))
            {
                object obj =
                PowerSaveResourceMgr.GetObject("Icon_Tree");
                Bitmap pic = obj as Bitmap;
                pic.Save(PowerSaveReportsImages + "\\Icon-Tree.gif");
            }

            if (!File.Exists(PowerSaveReportsImages + "\\LeftSide.gif"))
            {
                object obj =
                PowerSaveResourceMgr.GetObject("LeftSide");
                Bitmap pic = obj as Bitmap;
                pic.Save(PowerSaveReportsImages + "\\LeftSide.gif");
            }

            if (!File.Exists(PowerSaveReportsImages + "\\print.gif"))
            {
                object obj =
                PowerSaveResourceMgr.GetObject("print");
                Bitmap pic = obj as Bitmap;
                pic.Save(PowerSaveReportsImages + "\\print.gif");
            }

            if (!File.Exists(PowerSaveReportsImages + "\\RightSide.gif"))
            {
                object obj =
                PowerSaveResourceMgr.GetObject("RightSide");
                Bitmap pic = obj as Bitmap;
                pic.Save(PowerSaveReportsImages + "\\RightSide.gif");
            }

            if (!File.Exists(PowerSaveReportsImages + "\\spacer.gif"))
            {
                object obj =
                PowerSaveResourceMgr.GetObject("spacer");
                Bitmap pic = obj as Bitmap;
                pic.Save(PowerSaveReportsImages + "\\spacer.gif");
            }

            if (!File.Exists(PowerSaveReportsImages + "\\Top.gif"))
            {
                object obj =
                PowerSaveResourceMgr.GetObject("Top");
                Bitmap pic = obj as Bitmap;
                pic.Save(PowerSaveReportsImages + "\\Top.gif");
            }

            if (!File.Exists(PowerSaveReportsImages + "\\TopLeft.gif"))
            {
                object obj =
                PowerSaveResourceMgr.GetObject("TopLeft");
                Bitmap pic = obj as Bitmap;
                pic.Save(PowerSaveReportsImages + "\\TopLeft.gif");
            }

            if (!File.Exists(PowerSaveReportsImages + "\\TopRight.gif"))
            {
                object obj =
                PowerSaveResourceMgr.GetObject("TopRight");
                Bitmap pic = obj as Bitmap;
                pic.Save(PowerSaveReportsImages + "\\TopRight.gif");
            }

            if (!Directory.Exists(ImagesDir))
            {
                Directory.CreateDirectory(ImagesDir);
            }
            // ImagesDir already ends with a backslash, so the file name is appended directly.
            if (!File.Exists(ImagesDir + "PowerSaveLogo.jpg"))
            {
                object obj =
                PowerSaveResourceMgr.GetObject("PowerSaveLogo");
                Bitmap pic = obj as Bitmap;
                pic.Save(ImagesDir + "PowerSaveLogo.jpg");
            }
            else 
            {
                // make sure we are not replacing the image with different sizes
                object obj = PowerSaveResourceMgr.GetObject("PowerSaveLogo");
                Bitmap bmpTemplate = obj as Bitmap;
                // Image.FromFile keeps the file locked until the image is disposed, which is why
                // Dispose comes before Delete below. In the reverse order, Delete would fail while
                // the lock is held.
                Image imageOrignal = Image.FromFile(ImagesDir + "PowerSaveLogo.jpg");
                // Only a difference in pixel size triggers replacement; an image of the same size
                // but other content is kept. Errors while replacing are swallowed, leaving
                // whatever file state they reached.
                if (bmpTemplate.Size != imageOrignal.Size)
                {
                    try
                    {
                        imageOrignal.Dispose();
                        File.Delete(ImagesDir + "PowerSaveLogo.jpg");
                        bmpTemplate.Save(ImagesDir + "PowerSaveLogo.jpg");
                    }
                    catch(Exception )
                    {
                        
                    }
                }
            }
            // Stylesheets go to a per-language folder, such as ...\Xslt\en\ when
            // TwoLetterLanguageName is 'en'.
            if (!Directory.Exists(XslTransformsDir))
            {
                Directory.CreateDirectory(XslTransformsDir);
            }
            {
                string xsltFilePath;

                // FullOperationReport.xslt
                xsltFilePath = XslTransformsDir + "FullOperationReport.xslt";
                // Each stylesheet is written only if missing, from a resource with the same base
                // name. It is written as UTF-16 with a byte order mark through Encoding.Unicode. A
                // resource that is not a non-empty string leaves the file absent.
                if (!File.Exists(xsltFilePath))
                {
                    object resourceObject = PowerSaveResourceMgr.GetObject("FullOperationReport");
                    if (resourceObject.GetType() == typeof(String) && ((String)resourceObject).Length > 0)
                    {
                        using (StreamWriter sw = new StreamWriter(xsltFilePath, false, Encoding.Unicode))
                        {
                            sw.Write((String)resourceObject);
                            sw.Close();
                        }
                    }
                }

                // AuditOnlyReport.xslt
                xsltFilePath = XslTransformsDir + "AuditOnlyReport.xslt";
                if (!File.Exists(xsltFilePath))
                {
                    object resourceObject = PowerSaveResourceMgr.GetObject("AuditOnlyReport");
                    if (resourceObject.GetType() == typeof(String) && ((String)resourceObject).Length > 0)
                    {
                        using (StreamWriter sw = new StreamWriter(xsltFilePath, false, Encoding.Unicode))
                        {
                            sw.Write((String)resourceObject);
                            sw.Close();
                        }
                    }
                }

                // ConfigurationSettings.xslt
                xsltFilePath = XslTransformsDir + "ConfigurationSettings.xslt";
                if (!File.Exists(xsltFilePath))
                {
                    object resourceObject = PowerSaveResourceMgr.GetObject("ConfigurationSettings");
                    if (resourceObject.GetType() == typeof(String) && ((String)resourceObject).Length > 0)
                    {
                        using (StreamWriter sw = new StreamWriter(xsltFilePath, false, Encoding.Unicode))
                        {
                            sw.Write((String)resourceObject);
                            sw.Close();
                        }
                    }
                }

                // SystemActivity.xslt
                xsltFilePath = XslTransformsDir + "SystemActivity.xslt";
                if (!File.Exists(xsltFilePath))
                {
                    object resourceObject = PowerSaveResourceMgr.GetObject("SystemActivity");
                    if (resourceObject.GetType() == typeof(String) && ((String)resourceObject).Length > 0)
                    {
                        using (StreamWriter sw = new StreamWriter(xsltFilePath, false, Encoding.Unicode))
                        {
                            sw.Write((String)resourceObject);
                            sw.Close();
                        }
                    }
                }

                // The summary and detailed report XSLTs, each resource named as its file.
                foreach (string xsltName in new string[] { "FullOperationReport_Summary", "AuditModeReport_Summary", "AuditModeReport_Detailed", "FullOperationReport_Detailed" })
                {
                    // For example, 'AuditModeReport_Summary' becomes XslTransformsDir +
                    // 'AuditModeReport_Summary.xslt', the file GetReportXsltFilePathFromReportType
                    // returns for PSReportType.summaryAudit.
                    xsltFilePath = XslTransformsDir + xsltName + ".xslt";
                    if (!File.Exists(xsltFilePath))
                    {
                        object resourceObject = PowerSaveResourceMgr.GetObject(xsltName);
                        if (resourceObject.GetType() == typeof(String) && ((String)resourceObject).Length > 0)
                        {
                            using (StreamWriter sw = new StreamWriter(xsltFilePath, false, Encoding.Unicode))
                            {
                                sw.Write((String)resourceObject);
                                sw.Close();
                            }
                        }
                    }
                }

                // RestoreValuesFromXml loads the Mac profile defaults written here into the Mac
                // maps.
                if (!File.Exists(PowerSaveMacECPFilePath))
                {
                    object obj = PowerSaveResourceMgr.GetObject("DefaultPsMacECPConfig");
                    if (obj.GetType() == typeof(String) && ((String)obj).Length > 0)
                    {
                        Encoding encoding = new UnicodeEncoding(false, true);

                        using (StreamWriter sw = new StreamWriter(PowerSaveMacECPFilePath, false, encoding))
                        {
                            sw.Write((String)obj);
                            sw.Close();
                        }
                    }
                }

                // This path comes from PowerSaveConstants rather than PowerSaveDataDir, so the
                // upgrade wipe removes it only if it lies inside the data directory.
                if (!File.Exists(PowerSaveConstants.PowerSaveEnergyCostLookupXMLPath))
                {
                    object obj = PowerSaveResourceMgr.GetObject("DefaultPsEnergyCostLookupConfig");
                    if (obj.GetType() == typeof(String) && ((String)obj).Length > 0)
                    {
                        Encoding encoding = new UnicodeEncoding(false, true);
                        using (StreamWriter sw = new StreamWriter(PowerSaveConstants.PowerSaveEnergyCostLookupXMLPath, false, encoding))
                        {
                            sw.Write((String)obj);
                            sw.Close();
                        }
                    }
                }

            }

        }

        public string XslTransformsDir
        {
            // For a data directory ending in 'Power Save\' and language 'en', this yields
            // '...Power Save\Xslt\en\'. The trailing separator lets callers append file names
            // directly.
            get { return PowerSaveDataDir + "Xslt\\" + PowerSaveResourceMgr.TwoLetterLanguageName + "\\"; }
        }

        public string ImagesDir
        {
            get { return PowerSaveDataDir + "Img\\"; }
        }

        public string SystemTempDir
        {
            // The Internet cache folder, with a trailing backslash appended.
            get { return System.Environment.GetFolderPath(Environment.SpecialFolder.InternetCache) + "\\"; }
        }

        public string PwsConfigFileName
        {
            get { return "PwsConfig"; }
        }

        public String PwsConfigFileDir
        {
            get { return PowerSaveDataDir; }
        }

        // Only used by the server
        public String PowerSaveDataDir
        {
            // Sits under the machine-wide application data folder and ends in a backslash. Every
            // path property built on it relies on that backslash when appending names.
            get { return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Obvilix\\Obvilix Core 3\\Loadins\\Power Save\\"; }
        }

        public String PowerSaveConfigFilePath
        {
            get { return PowerSaveDataDir + "PowerSaveECPConfig.xml"; }
        }


        public String DefaultPowerSaveConfigFilePath
        {
            // Resolves to the same file as DefaultPowerSettingsFilePath below; the upgrade check
            // and the writers in this class use that one.
            get { return PowerSaveDataDir + "DefaultPowerSettings.xml"; }
        }

        //purely for internal debugging and no release associated with this
        public String DefaultPowerSettingsFilePath
        {
            get { return PowerSaveDataDir + "DefaultPowerSettings.xml"; }
        }

        public String PowerSaveMacECPFilePath
        {
            get { return PowerSaveDataDir + "DefaultPsMacECPConfig.xml"; }
        }

        public String PowerSaveConfigurationsDir
        {
            get { return PowerSaveDataDir + "Power Save Configurations\\"; }
        }

        public String WorkstationInstallDefaultConfigFilepath
        {
            // Lies inside PowerSaveDataDir, so the upgrade wipe removes it too.
            get { return PowerSaveConfigurationsDir + "DefaultInstallSettings.xml"; }
        }

        public string PowerPlanConfigFilePath
        {
            get { return PowerSaveDataDir + "Power Plans\\PowerPlanConfig.xml"; }
        }

        public String PowerSaveServerDir
        {
            get
            {
                // Lies outside PowerSaveDataDir, so the upgrade wipe leaves it alone; this path
                // has no trailing backslash.
                return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) 
                    + "\\Obvilix\\Obvilix Core 3\\Server";
            }
        }

        public String PowerSaveReportsImages
        {
            // Has no trailing backslash; the image writers add one before each file name.
            get { return PowerSaveDataDir + "Report Images"; }
        }

        public Dictionary<int, string> PowerPlanIdToName
        {
            get { return m_PowerPlansIdToName; }
            set { m_PowerPlansIdToName = value; }
        }

        public Dictionary<int, string> ConsumptionProfileIdToName
        {
            get { return m_ConsumptionProfileIdToName; }
            set { m_ConsumptionProfileIdToName = value; }
        }

        public Dictionary<int, string> MacConsumptionProfileIdToName
        {
            get { return m_MacConsumptionProfileIdToName; }
            set { m_MacConsumptionProfileIdToName = value; }
        }

        public SortedDictionary<string, string> ConsumptionProfileNameToValue
        {
            get { return m_ECPNamesToPowerValues; }
            // Setters like this one replace the map object itself, and a replacement keeps its own
            // comparer. The invariant case-insensitive lookups set up in SetupDefaultValues for
            // the name-keyed maps therefore hold only if the caller supplies maps built the same
            // way.
            set { m_ECPNamesToPowerValues = value; }
        }

        // names, CPowerPlan
        public Dictionary<string, CPowerPlan> PowerPlansNameToValue
        {
            // Keys compare case-insensitively, so AddPowerPlan throws for a name that differs from
            // an existing one only in case.
            get { return m_PowerPlansNameToValue; }
            set { m_PowerPlansNameToValue = value; }
        }

        public Dictionary<string, CPowerPolicy> PowerPolicyNameToValue
        {
            get { return m_PowerPolicyNameToValue; }
            set { m_PowerPolicyNameToValue = value; }
        }

        public Dictionary<string, string> MacECPNamesToPowerValues
        {
            get { return m_MacECPNamesToPowerValues; }
            set { m_MacECPNamesToPowerValues = value; }
        }

        // country, Country mapping
        public Dictionary<string, CountryDetails> CountryToCountryDetailsList
        {
            get { return m_countryToCountryDetailsList; }
            set { m_countryToCountryDetailsList = value; }
        }

        public List<ConfigChangeItemInfo> RecentlyChangedItemsInfo
        {
            get { return m_RecentlyChangedItemsInfo; }
            set { m_RecentlyChangedItemsInfo = value; }
        }

        // written to xml
        [XmlIgnore()] // private
        int m_CurrentECPId;

        /// <summary>
        /// XmlIgnore keeps XmlSerializer from writing this property. Binary serialization of this
        /// [Serializable] class still carries the field behind it, since binary serialization
        /// ignores XML attributes.
        /// </summary>
        [XmlIgnore()]
        public int CurrentECPId
        {
            get { return m_CurrentECPId; }
            set { m_CurrentECPId = value; }
        }

        // written to xml
        [XmlIgnore()] // private
        string m_CurrentECPName;

        [XmlIgnore()]
        public string CurrentECPName
        {
            get { return m_CurrentECPName; }
            set { m_CurrentECPName = value; }
        }

        // written to xml
        [XmlIgnore()]
        private int m_nLockAlivePeriod; // milliseconds.

        [XmlIgnore()]
        public int LockAlivePeriod
        {
            // In milliseconds; the default is 300000, five minutes.
            get { return m_nLockAlivePeriod; }
            set { m_nLockAlivePeriod = value; }
        }

        // written to xml
        [XmlIgnore()]
        private int m_LastConsumptionProfileId;

        [XmlIgnore()]
        public int LastConsumptionProfileId
        {
            // Counter for new profile ids. AddECP pre-increments it, so with a value of 3 the next
            // profile gets id 4 and the counter ends at 4.
            get { return m_LastConsumptionProfileId; }
            set { m_LastConsumptionProfileId = value; }
        }

        // written to xml
        [XmlIgnore()]
        private int m_LastPowerPlanId;

        [XmlIgnore()]
        public int LastPowerPlanId
        {
            // Counter for new plan ids. AddPowerPlan post-increments it, so with a value of 3 the
            // next plan gets id 3 and the counter ends at 4.
            get { return m_LastPowerPlanId; }
            set { m_LastPowerPlanId = value; }
        }

        /// <summary>
        /// These three start null; of this group, only m_importedPowerPolicyList is created in
        /// SetupDefaultValues.
        /// </summary>
        public CPowerPlan m_oldPowerPlanObj;
        public CPowerPolicy m_oldPowerPolicyObj;
        public string m_strImportedPowerPlanName;
        public List<string> m_importedPowerPolicyList;

        // written to xml
        [XmlIgnore()]
        public LicenseInfo m_LicenseInfo;

        [XmlIgnore()]
        public LicenseInfo LicenseInfoDetails
        {
            // The key held here feeds the license-name clause of the license group filter.
            get { return m_LicenseInfo; }
            set { m_LicenseInfo = value; }
        }

        // chunk size for ECP refresh cycle message to Agents
        [XmlIgnore()]
        private int m_maxChunkSizeForMigration;

        [XmlIgnore()]
        public TimeSpan SyncWksSettingsPeriod
        {
            // Two hours by default.
            get { return m_SyncWksSettingsPeriod; }
            set { m_SyncWksSettingsPeriod = value; }
        }

        // the minimum time between consecutive read requests. No locks needed.
        [XmlIgnore()]
        private TimeSpan m_SyncWksSettingsPeriod;

        [XmlIgnore()]
        private Dictionary<int, string> m_PowerPlansIdToName;
        [XmlIgnore()]

        private Dictionary<string, CPowerPlan> m_PowerPlansNameToValue;
        [XmlIgnore()]

        private Dictionary<string, CPowerPolicy> m_PowerPolicyNameToValue;
        [XmlIgnore()]
        private Dictionary<int, string> m_ConsumptionProfileIdToName;
        [XmlIgnore()]

        private Dictionary<int, string> m_MacConsumptionProfileIdToName;
        [XmlIgnore()]

        private SortedDictionary<string, string> m_ECPNamesToPowerValues;
        [XmlIgnore()]
        private Dictionary<string, string> m_MacECPNamesToPowerValues;
        [XmlIgnore()]

        private Dictionary<string, CountryDetails> m_countryToCountryDetailsList;
        [XmlIgnore()]

        // we donl;t wanna show the same power policy in two power plans
        // for e.g. shows the overlapping while it is still saving (but not saved) on the server.
        private Dictionary<string, string> m_InUsePolicyNames;

        /// <summary>
        /// When this list is non-empty at save time, SavePowerPlanConfiguration and
        /// SaveECPConfiguration save twice and clear it in between.
        /// </summary>
        private List<ConfigChangeItemInfo> m_RecentlyChangedItemsInfo;

        // written to xml
        [XmlIgnore()]
        private string m_CultureName;
        [XmlIgnore()]
        public string CultureName
        {
            // Defaults to CurrentCulture.Name at construction.
            get { return m_CultureName; }
            set { m_CultureName = value; }
        }

        [XmlIgnore()]
        private bool m_IsCostUsesCents;

        [XmlIgnore()]
        public bool IsCostUsesCents
        {
            // Defaults to true only for the US, CA and SG regions of the UI culture; see
            // IsECPUsesCents.
            get { return m_IsCostUsesCents; }
            set { m_IsCostUsesCents = value; }
        }

        /// <summary>
        /// This flag is used to avoid doing data migration from v3.3.2000 to v3.4.2000 on barebone workstations.
        /// It's set on restoring the DefaultPowerSaveConfiguration.xml from the default value that comes with the product.  This doesn't affect PowerSaveECPConfig.xml, so this data migration is only performed once per console installation. 
        /// </summary>
        [XmlIgnore()]
        private bool m_DoneDataMigration;
        [XmlIgnore()]
        public bool DoneDataMigration
        {
            // Starts false in SetupDefaultValues.
            get { return m_DoneDataMigration; }
            set { m_DoneDataMigration = value; }
        }

        [XmlIgnore()]
        public int MaxChunkSizeForMigration
        {
            // 200 by default.
            get { return m_maxChunkSizeForMigration; }
            set { m_maxChunkSizeForMigration = value; }
        }
        #region Console Generic Tasks definitions in MySql

        private TimeSpan _GeneralTaskTimeOutValue;
        public TimeSpan GeneralTaskTimeOutValue
        {
            // Ten minutes by default.
            get { return _GeneralTaskTimeOutValue; }
            set { _GeneralTaskTimeOutValue = value; }
        }

        // For PWS_INSTALL and PWS_UNINSTALL it needs more time since it takes couple of times (reboot) to take effect
        private TimeSpan _InstallUnInstallTaskTimeOutValue;
        public TimeSpan InstallUnInstallTaskTimeOutValue
        {
            // Thirty minutes by default.
            get { return _InstallUnInstallTaskTimeOutValue; }
            set { _InstallUnInstallTaskTimeOutValue = value; }
        }
        #endregion

        #region alert_definitions

        AlertModelConfig _AlertModelConfiguration;
        public AlertModelConfig AlertModelConfiguration
        {
            get
            {
                // Starts as a new AlertModelConfig.
                return _AlertModelConfiguration;
            }
            set
            {
                _AlertModelConfiguration = value;
            }
        }

        #endregion

        #region PWS 4.2 Reports data
        private TimeSpan _WksSavingSummarySyncTime;
        public TimeSpan WksSavingSummarySyncTime
        {
            // Eight hours by default.
            get { return _WksSavingSummarySyncTime; }
            set { _WksSavingSummarySyncTime = value; }
        }
        #endregion
        public Dictionary<string, string> InUsePolicyNames
        {
            // This map is built with the default comparer, so unlike the other name-keyed maps its
            // keys are case-sensitive.
            get { return m_InUsePolicyNames; }
            set { m_InUsePolicyNames = value; }
        }

        #region Power Plan

        public string DefaultPowerSettingsXmlString
        {
            get
            {
                string strLine;
                string xmlString = "";
                // Reads the default settings file line by line and joins the lines with no
                // separator, so line breaks vanish and text split across lines is glued together.
                // StreamReader detects the byte order mark, so the UTF-16 file written at startup
                // reads correctly. A missing file throws.
                using (StreamReader sr = new StreamReader(DefaultPowerSettingsFilePath))
                {
                    while ((strLine = sr.ReadLine()) != null)
                    {
                        xmlString += strLine;
                    }
                    sr.Close();
                }
                return xmlString;
            }
        }

        public string[] AllPowerPlanNames()
        {
            // Names come out in the dictionary's enumeration order; the array is sized from the
            // same map, so it fits exactly.
            int i = 0;
            int iSize = m_PowerPlansIdToName.Count;
            string[] allPowerPlanNames = new string[iSize];

            foreach (string planName in m_PowerPlansIdToName.Values)
            {
                allPowerPlanNames[i++] = planName;
            }
            return allPowerPlanNames;
        }

        public void AddPowerPlan(CPowerPlan powerPlan)
        {
            // powerPlanObj is the same reference, so the caller's object gets the new id and a
            // timestamp of DateTime.Now.Ticks as text. Dictionary.Add throws on a duplicate id, or
            // on a name already present ignoring case. In that case the counter has already
            // advanced, and if only the name add fails, the id entry stays.
            CPowerPlan powerPlanObj = powerPlan;
            powerPlanObj.PowerPlanId = m_LastPowerPlanId++;
            powerPlan.PowerPlanTimeStamp = (DateTime.Now.Ticks).ToString();
            m_PowerPlansIdToName.Add(powerPlan.PowerPlanId, powerPlan.PowerPlanName);
            m_PowerPlansNameToValue.Add(powerPlan.PowerPlanName, powerPlan);
        }

        public void AddOldPowerPlan(CPowerPlan powerPlan)
        {
            // Uses the fixed id -2 instead of the counter, so a second plan added this way while
            // one is present throws on the duplicate id key.
            powerPlan.PowerPlanId = -2;
            m_PowerPlansIdToName.Add(powerPlan.PowerPlanId, powerPlan.PowerPlanName);
            m_PowerPlansNameToValue.Add(powerPlan.PowerPlanName, powerPlan);
        }

        public void DeletePowerPlan(string planName)
        {
            // The id comes from a search of the id→name map, which the first Remove does not
            // touch, so the order of these two steps does not matter. That search is exact and
            // case-sensitive: the id entry is removed only when planName matches the stored
            // casing, and an unknown name gives -1.
            m_PowerPlansNameToValue.Remove(planName);
            m_PowerPlansIdToName.Remove(GetPowerPlanIdFromName(planName));
        }

        public void SavePowerPlanConfiguration(ICoreConsole ownerConsole, LockId lockId)
        {
            // Always sort the list
            SortPowerPlanList();
            // Saves this object under lockId, which the caller must already hold. Recorded changed
            // items go into the first save; the list is then cleared and saved again, so the
            // stored copy ends with an empty list.
            ownerConsole.SaveConfiguration(lockId, this);
            if (RecentlyChangedItemsInfo.Count > 0)
            {
                RecentlyChangedItemsInfo.Clear();
                ownerConsole.SaveConfiguration(lockId, this);
            }
        }

        public GroupId GetHiddenGroup(IWorkstationGroupsManager groupManager, string groupName)
        {
            // Returns null when no direct child of the power-save group has this name.
            GroupId groupId = null;
            IsGroupExist(groupManager, groupName, out groupId);
            return groupId;
        }

        public void CreateWksRunningOlderProductSubGroup(IWorkstationGroupsManager groupManager)
        {
            GroupId groupId = null;
            // The existence test is by name only, so an existing group keeps whatever filter it
            // has; a group is added only when none is found.
            if (IsGroupExist(groupManager, PowerSaveConstants.wksRunningOlderProductGroupName, out groupId))
                return;

            WorkstationFilter filter = groupManager.Factory.CreateFilter();
            Rule rule = groupManager.Factory.CreateRule();
            
            // Selects workstations whose power-save Version is below the running AssemblyVersion
            // and whose LastEvent includes the console loadin event.
            rule.Add(groupManager.Factory.CreateVersionClause(new StatusItemId(PowerSaveConstants.ProductId, "Version"),
                EClauseOperations.LessThan, new VersionNumber(PowerSaveConstants.AssemblyVersion)));
            rule.Add(groupManager.Factory.CreateIntClause(new StatusItemId(PowerSaveConstants.ProductId, "LastEvent"), 
                EClauseOperations.Includes, (long)Constant.LoadinTypeEvent.ProductConsoleLoadin)); //1022 = Loadin
            filter.AddRule(rule);
            GroupInfo groupInfo = null;
            groupInfo = groupManager.Factory.CreateProductGroup(PowerSaveConstants.ProductId, PowerSaveConstants.wksRunningOlderProductGroupName, filter);
            groupInfo.Name = PowerSaveConstants.wksRunningOlderProductGroupName;
            // The group is hidden from the group tree; IsGroupExist finds it later by name.
            groupInfo.Visible = false;
            groupManager.AddGroup(groupInfo);
        }

        public void CreatePowerSaveLicenseSubGroup(IWorkstationGroupsManager groupManager)
        {
            GroupId groupId = null;
            if (
                IsGroupExist(groupManager, PowerSaveConstants.powerSaveLicenseGroupName,
                             out groupId))
                return;
            string decryptedString = "";
            // If decryption reports failure, the stored key is used as-is as the license text to
            // match.
            if (MsiHelper.DecryptString(LicenseInfoDetails.Key, ref decryptedString)==false)
            {
                decryptedString = LicenseInfoDetails.Key;
            }
            WorkstationFilter filter = groupManager.Factory.CreateFilter();
            Rule rule = groupManager.Factory.CreateRule();
            // Matches workstations whose license name contains the key text, ignoring case, that
            // run at least the current version, report the loadin event and are online.
            rule.Add(
                groupManager.Factory.CreateStringClause(
                    new StatusItemId(PowerSaveConstants.ProductId, PowerSaveStatusItemIds.LicName), EClauseOperations.Includes, decryptedString,
                    EStringCompareOptions.CaseInsensitive));
            rule.Add(groupManager.Factory.CreateVersionClause(new StatusItemId(PowerSaveConstants.ProductId, PowerSaveStatusItemIds.VersionName),
                EClauseOperations.GreaterOrEqualThan, new VersionNumber(PowerSaveConstants.AssemblyVersion)));
            rule.Add(groupManager.Factory.CreateIntClause(new StatusItemId(PowerSaveConstants.ProductId, PowerSaveStatusItemIds.LastEvents),
                EClauseOperations.Includes, (long)Constant.LoadinTypeEvent.ProductConsoleLoadin));  //1022 = Loadin
            rule.Add(
                            groupManager.Factory.CreateIntClause(
                                    PowerSaveConstants.sidOnlineOfflineStatus, EClauseOperations.Equals, (long)StatusColumnValues.Online));
            filter.AddRule(rule);
            GroupInfo groupInfo = null;
            groupInfo = groupManager.Factory.CreateProductGroup(PowerSaveConstants.ProductId,
                                                                PowerSaveConstants.powerSaveLicenseGroupName, filter);
            groupInfo.Name = PowerSaveConstants.powerSaveLicenseGroupName;
            groupInfo.Visible = false;
            groupManager.AddGroup(groupInfo);
        }

        public void UpdatePowerSaveLicenseGroupFilter(IWorkstationGroupsManager groupManager)
        {
            GroupId groupId = null;
            // Does nothing when the license group does not exist; CreatePowerSaveLicenseSubGroup
            // creates it.
            if (!IsGroupExist(groupManager, PowerSaveConstants.powerSaveLicenseGroupName, out groupId))
                return;

            string decryptedString = "";
            if (MsiHelper.DecryptString(LicenseInfoDetails.Key, ref decryptedString) == false)
            {
                decryptedString = LicenseInfoDetails.Key;
            }

            GroupInfo licensedWksGroup = groupManager.GetGroupInfo(groupId);
            // A fresh filter replaces the old one entirely, so any earlier rules on the group are
            // dropped before the new rule is added.
            licensedWksGroup.Filter = groupManager.Factory.CreateFilter();
            Rule rule = groupManager.Factory.CreateRule();
            rule.Add(
                groupManager.Factory.CreateStringClause(
                    new StatusItemId(PowerSaveConstants.ProductId, PowerSaveStatusItemIds.LicName), EClauseOperations.Includes, decryptedString,
                    EStringCompareOptions.CaseInsensitive));
            rule.Add(groupManager.Factory.CreateVersionClause(new StatusItemId(PowerSaveConstants.ProductId, PowerSaveStatusItemIds.VersionName),
                EClauseOperations.GreaterOrEqualThan, new VersionNumber(PowerSaveConstants.AssemblyVersion)));
            rule.Add(groupManager.Factory.CreateIntClause(new StatusItemId(PowerSaveConstants.ProductId, PowerSaveStatusItemIds.LastEvents),
                EClauseOperations.Includes, (long)Constant.LoadinTypeEvent.ProductConsoleLoadin));  //1022 = Loadin

            licensedWksGroup.Filter.AddRule(rule);
            // The changed group info is written under a lock taken on this group's id and released
            // right after.
            LockId lockId = groupManager.Lock(licensedWksGroup.Id);
            groupManager.SetGroupInfo(lockId, licensedWksGroup.Id, licensedWksGroup);
            groupManager.Unlock(lockId, licensedWksGroup.Id);
        }


        public bool IsGroupExist(IWorkstationGroupsManager groupManager, String groupName, out GroupId groupId)
        {
            groupId = null;
            bool groupFound = false;
            
            // Searches only direct children of the power-save group, with an exact, case-sensitive
            // name match; the first match wins and stops the scan.
            IEnumerator<GroupId> subGroupsEnumerator = groupManager.GetGroupChildren(PowerSaveConstants.powerSaveGroupId).GetEnumerator();
            GroupInfo info;
            while (subGroupsEnumerator.MoveNext())
            {
                info = groupManager.GetGroupInfo(subGroupsEnumerator.Current);
                if (info.Name.Equals(groupName))
                {
                    groupId = subGroupsEnumerator.Current;
                    groupFound = true;
                    break;
                }
            }
            return groupFound;
        }


        private void SortPowerPlanList()
        {
        }

        public int GetPowerPlanIdFromName(string PowerPlanName)
        {
            // Linear scan with an exact, case-sensitive match; returns -1 when no plan has the
            // name.
            foreach (int id in m_PowerPlansIdToName.Keys)
            {
                if (PowerPlanName.Equals(m_PowerPlansIdToName[id]))
                {
                    return id;
                }
            }
            return -1;
        }

        public bool IsPowerPlanExist(string planName)
        {
            // Compares ignoring case under the current culture, so 'work day' finds 'Work Day'.
            foreach (string sPowerPlanName in m_PowerPlansNameToValue.Keys)
            {
                if (sPowerPlanName.Equals(planName, StringComparison.CurrentCultureIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        public bool TryGetECPNameFormId(int iECPId, out string ecpName)
        {
            ecpName = "";
            // Regular profile ids are checked before Mac ids, so when both maps hold the same id
            // the regular name is returned. On failure ecpName is left empty.
            if (!m_ConsumptionProfileIdToName.ContainsKey(iECPId))
            {
                if (!m_MacConsumptionProfileIdToName.ContainsKey(iECPId))
                {
                    return false;
                }
                else
                {
                    ecpName = m_MacConsumptionProfileIdToName[iECPId];
                    return true;
                }
            }

            ecpName = m_ConsumptionProfileIdToName[iECPId];
            return true;
        }

        public bool TryGetPowerPlanNameFormId(int iPowerPlanId, out string powerPlanName)
        {
            // powerPlanName is null when the id is unknown.
            powerPlanName = null;
            if (!m_PowerPlansIdToName.ContainsKey(iPowerPlanId))
            {
                return false;
            }

            powerPlanName = m_PowerPlansIdToName[iPowerPlanId];
            return true;
        }

        public bool TryGetPowerPlanScheduleEvents(string sPowerPlanName, out List<ScheduleEvent> scheduleEvemts)
        {
            scheduleEvemts = null;
            // The name lookup ignores case through the map's comparer; on a miss the list is null.
            if (!m_PowerPlansNameToValue.ContainsKey(sPowerPlanName))
            {
                return false;
            }

            scheduleEvemts = m_PowerPlansNameToValue[sPowerPlanName].ScheduleEvents;
            return true;

        }

        public bool TryGetPowerPlanFormName(string powerPlanName, out CPowerPlan powerPlan)
        {
            powerPlan = null;
            // The name lookup ignores case through the map's comparer; on a miss powerPlan is
            // null.
            if (!m_PowerPlansNameToValue.ContainsKey(powerPlanName))
            {
                return false;
            }

            powerPlan = m_PowerPlansNameToValue[powerPlanName];
            return true;
        }

        #endregion

        #region Power Policy

        public string[] AllPowerPolicyNames()
        {
            // Returns policy names in the dictionary's enumeration order, in an array sized
            // exactly from the same map.
            int iSize = m_PowerPolicyNameToValue.Count;
            string[] allPowerPolicyNames = new string[iSize];

            int i = 0;
            foreach (string policyName in m_PowerPolicyNameToValue.Keys)
            {
                allPowerPolicyNames[i++] = policyName;
            }

            return allPowerPolicyNames;
        }

        public bool IsPowerPolicyInUse(string policyName, out List<string> planNames)
        {
            // Scans every schedule event of every plan, and the break after a match adds each plan
            // name at most once. PolicyName comparison is exact and case-sensitive. planNames is a
            // new empty list when nothing matches.
            bool bFound = false;
            planNames = new List<string>();
            foreach (CPowerPlan powerplan in m_PowerPlansNameToValue.Values)
            {
                foreach (ScheduleEvent scheduleEvent in powerplan.ScheduleEvents)
                {
                    if (scheduleEvent.PolicyName.Equals(policyName))
                    {
                        planNames.Add(powerplan.PowerPlanName);
                        bFound = true;
                        break;
                    }
                }
            }
            return bFound;
        }

        public bool IsPowerPolicyExist(string policyName)
        {
            // Compares ignoring case under the current culture.
            foreach (string sPowerPolicyName in m_PowerPolicyNameToValue.Keys)
            {
                if (sPowerPolicyName.Equals(policyName, StringComparison.CurrentCultureIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        public bool TryGetPowerPolicyFormName(string sPowerPolicyName, out CPowerPolicy powerPolicy)
        {
            // The lookup ignores case through the map's invariant comparer; on a miss powerPolicy
            // gets its type's default value.
            return m_PowerPolicyNameToValue.TryGetValue(sPowerPolicyName, out powerPolicy);
        }
        #endregion

        #region Energy Consumption Profiles (ECP)
        public PowerData CurrentPowerData
        {
            get
            {
                PowerData powerData;
                // Falls back to a freshly built PowerData when the current profile name is unknown
                // or its stored value does not split into five fields, so callers get an object
                // rather than false.
                if (!TryGetPowerDataFormECPName(CurrentECPName, out powerData))
                {
                    powerData = new PowerData();
                }

                return powerData;
            }
        }

        public void AddECP(string ecpName, PowerData powerData)
        {
            // Pre-increments the counter, so with LastConsumptionProfileId 3 the profile gets id
            // 4. Indexer assignment overwrites instead of throwing: an existing name gets new
            // values, and the id map gains a second id pointing at it.
            m_ConsumptionProfileIdToName[++m_LastConsumptionProfileId] = ecpName;

            m_ECPNamesToPowerValues[ecpName] = powerData.GetPowerDataAsString();
        }

        public void SaveECP(string ecpName, PowerData powerData)
        {
            // Updates only names already present, in the regular map, the Mac map, or both. An
            // unknown name is ignored and gets no id.
            if (m_ECPNamesToPowerValues.ContainsKey(ecpName))
            {
                m_ECPNamesToPowerValues[ecpName] = powerData.GetPowerDataAsString();
            }

            // this should not happen
            if (m_MacECPNamesToPowerValues.ContainsKey(ecpName))
            {
                m_MacECPNamesToPowerValues[ecpName] = powerData.GetPowerDataAsString();
            }
        }

        public void DeleteECP(string ecpName)
        {
            // Removes the named profile from both maps.
            m_ECPNamesToPowerValues.Remove(ecpName);
            // The id map still holds the name when it is searched, so the two removals can run in
            // either order.
            m_ConsumptionProfileIdToName.Remove(GetConsumptionProfileIdFromName(ecpName));
        }

        public string[] AllECPNames(bool bAddMacECP)
        {
            // The size is the regular id count, plus, with Mac profiles, their count and one slot
            // for the separator line. For example, three regular and two Mac profiles give six
            // slots: three sorted names, the separator, then two Mac names.
            int iSize = m_ConsumptionProfileIdToName.Count;
            if (bAddMacECP)
            {
                iSize += m_MacConsumptionProfileIdToName.Count + 1;
            }
            string[] allPowerDataNames = new string[iSize];

            int i = 0;
            // Regular names come from the sorted value map, so they appear in case-insensitive
            // alphabetical order.
            foreach (string ecpName in m_ECPNamesToPowerValues.Keys)
            {
                allPowerDataNames[i++] = ecpName;
            }

            if (bAddMacECP)
            {
                // The separator wraps a localized caption in five dashes on each side and marks
                // where the Mac profiles begin.
                allPowerDataNames[i++] = "----- " + PowerSaveResourceMgr.GetString("tag_psmf_prePopulatedMacProfiles") + " -----";
                foreach (string ecpName in m_MacConsumptionProfileIdToName.Values)
                {
                    allPowerDataNames[i++] = ecpName;
                }
            }

            return allPowerDataNames;
        }

        // input: PowerDataName
        // output: Id of PowerData
        // return 0 if not found
        public int GetConsumptionProfileIdFromName(string ECPName)
        {
            // Searches regular profiles before Mac profiles, both with an exact, case-sensitive
            // match.
            foreach (int id in m_ConsumptionProfileIdToName.Keys)
            {
                if (ECPName.Equals(m_ConsumptionProfileIdToName[id]))
                {
                    return id;
                }
            }
            foreach (int id in m_MacConsumptionProfileIdToName.Keys)
            {
                if (ECPName.Equals(m_MacConsumptionProfileIdToName[id]))
                {
                    return id;
                }
            }

            return 0;
        }

        public PowerData GetDefaultECPPowerData()
        {
            PowerData powerData;
            // The lookup's return value is ignored. TryGetPowerDataFormECPName sets its output
            // before anything else, so a missing or malformed default profile yields a freshly
            // built PowerData.
            TryGetPowerDataFormECPName("Default Consumption Profile", out powerData);
            return powerData;
        }

        /// <summary>
        /// Checkes if ECP name is already exists in VCP names 
        /// </summary>
        /// <param name="ECPName"></param>
        /// <returns></returns>
        public bool IsECPNameExist(string ECPName)
        {

            // Checks both regular and Mac names, ignoring case under the current culture, so a new
            // name matching a Mac profile counts as taken.
            foreach (string sEcPName in m_ECPNamesToPowerValues.Keys)
            {
                if (sEcPName.Equals(ECPName, StringComparison.CurrentCultureIgnoreCase))
                {
                    return true;
                }
            }
            foreach (string sEcPName in m_MacECPNamesToPowerValues.Keys)
            {
                if (sEcPName.Equals(ECPName, StringComparison.CurrentCultureIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        // e.g. Simply sets the ECPLocal.CurrentECPName = ECPLocal.DefaultECPName; without updating xml
        // this function is called in power plan view only, just to make GetPowerDataAsString() return non-empty string.
        public void SetCurrentECPNameToDefault()
        {
            CurrentECPName = "Default Consumption Profile";
        }

        public bool TryGetPowerDataFormECPName(string ECPName, out PowerData pd)
        {
            pd = new PowerData();

            bool bSucceed = false;
            string sPowerDataAsString = "";
            // The regular map is tried first; the Mac map is consulted only when that misses,
            // because || stops at the first true.
            if (m_ECPNamesToPowerValues.TryGetValue(ECPName, out sPowerDataAsString)
                || m_MacECPNamesToPowerValues.TryGetValue(ECPName, out sPowerDataAsString))
            {
                // The stored value must split on ':' into exactly five parts, read with the
                // invariant culture in this order: monitor on, monitor standby, computer on,
                // computer standby and price per kWh. For example, '30:2:60:3:0.12' gives 30, 2,
                // 60, 3 and 0.12. Any other part count returns false with pd freshly built, and a
                // part that is not a number makes Convert.ToSingle throw FormatException.
                string[] powerData = sPowerDataAsString.Split(new char[] { ':' });
                if (powerData.Length == 5)
                {
                    pd.MonitorOnPowerW = Convert.ToSingle(powerData[0], XmlCulture);
                    pd.MonitorStandbyPowerW = Convert.ToSingle(powerData[1], XmlCulture);
                    pd.ComputerOnPowerW = Convert.ToSingle(powerData[2], XmlCulture);
                    pd.ComputerStandbyPowerW = Convert.ToSingle(powerData[3], XmlCulture);
                    pd.ElectrictyPriceMoneyUnitsPerKWh = Convert.ToSingle(powerData[4], XmlCulture);
                    bSucceed = true;
                }
            }

            return bSucceed;
        }

        public void SaveECPConfiguration(ICoreConsole ownerConsole, LockId lockId)
        {
            // Follows the same save, clear and save-again sequence as SavePowerPlanConfiguration,
            // without calling SortPowerPlanList.
            ownerConsole.SaveConfiguration(lockId, this);
            if (RecentlyChangedItemsInfo.Count > 0)
            // Save again if there is change in computer name
            {
                RecentlyChangedItemsInfo.Clear();
                ownerConsole.SaveConfiguration(lockId, this);
            }
        }
        #endregion

        #region XmlGenerator
        public void ReadPowerPlansFromXml(XmlReader reader, ref CPowerPlan powerPlan)
        {
            // Hands the reader and this configuration to PowerSaveXmlGenerator, which fills
            // powerPlan through the ref parameter.
            PowerSaveXmlGenerator.ReadPowerPlansFromXml(reader, this, ref powerPlan);
        }

        public void WritePowerPlanSection(XmlWriter writer, string powerPlanName)
        {
            PowerSaveXmlGenerator.WritePowerPlanSection(writer, this, powerPlanName);
        }

        /// <summary>
        /// XSLT file paths for Operation Mode Report
        /// </summary>
        /// <param name="reportType"></param>
        public string GetReportXsltFilePathFromReportType(PSReportType reportType)
        {
            // Any report type not listed falls back to AuditReport.xslt. The file name is joined
            // to the per-language folder; for example, summaryFull gives XslTransformsDir +
            // 'FullOperationReport_Summary.xslt'.
            string xsltFileName = "AuditReport.xslt";
            switch (reportType)
            {
                case PSReportType.summaryFull:
                    xsltFileName = "FullOperationReport_Summary.xslt";
                    break;
                case PSReportType.summaryAudit:
                    xsltFileName = "AuditModeReport_Summary.xslt";
                    break;
                case PSReportType.detailedAudit:
                    xsltFileName = "AuditModeReport_Detailed.xslt";
                    break;
                case PSReportType.detailedFull:
                    xsltFileName = "FullOperationReport_Detailed.xslt";
                    break;
                case PSReportType.full:
                    xsltFileName = "FullReport.xslt";
                    break;
                case PSReportType.fullOperation:
                    xsltFileName = "FullOperationReport.xslt";
                    break;
                case PSReportType.auditOnly:
                    xsltFileName = "AuditOnlyReport.xslt";
                    break;
                case PSReportType.configurationSettings:
                    xsltFileName = "ConfigurationSettings.xslt";
                    break;
                
            }
            return XslTransformsDir + xsltFileName;
        }

        /// <summary>
        /// XSLT file paths for System Activity Report
        /// </summary>
        /// <param name="reportType"></param>
        public string GetSystemActivityReportXsltFilePath()
        {
            // Uses the same per-language folder as the report stylesheets; startup writes
            // SystemActivity.xslt there when it is missing.
            return XslTransformsDir + "SystemActivity.xslt";
        }
        #endregion
    }
}
