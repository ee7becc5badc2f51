/*
 * Reads and writes the power-save configuration as XML. This covers energy consumption profiles,
 * Mac profiles, power plans with their schedule events and power policies, and a country-to-state
 * energy cost lookup. Each reader walks an XmlReader forward one node at a time and switches on
 * the element name. Values from earlier nodes (current profile id and name, an accumulating cost
 * string, the current plan and policy) are carried into later cases, so the order of elements in
 * the file decides where each value ends up. The writers use the same name constants as the
 * readers, so output written here is recognized again on load. A profile's power figures travel as
 * one colon-joined string: monitor on, monitor standby, computer on, computer standby, then price.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Obvilix.Console.MMC;
using System.Xml;
using System.Globalization;
using System.IO;


namespace Obvilix.Console.MMC
{

    /// <summary>
    /// Holds no instance state. Apart from the element and attribute name constants, all data comes
    /// in through each method's arguments and goes out through the configuration object or
    /// dictionaries passed in.
    /// </summary>
    public  static class PowerSaveXmlGenerator
    {
        /// <summary>
        /// Written as the filever attribute only by SaveMacECPXml. The consumption-profile writer
        /// and RestoreECPFromXml use the literal "3.20" instead, and LoadMacECPXml does not check
        /// filever at all.
        /// </summary>
        const string m_csCurrDocVersion = "1.0";

        #region const declarations
        /// <summary>
        /// These names are shared by the readers and the writers. Renaming one changes what is
        /// written and also what the switch cases recognize, so files written under the old name
        /// would no longer be matched on load.
        /// </summary>
        const string m_csDocVersion = "docVersion";
        const string m_csMonitorAfter = "monitor_afterkbormouse";
        const string m_csInactivity = "timeout_actions";
        const string m_csName = "name";
        const string m_csTimeStamp = "timestamp";
        const string m_csValue = "value";

        const string m_csEnabled = "enabled";
        const string m_csMonitoroff = "monitoroff_setting";
        const string m_csPoweroff = "poweroff_setting";
        /// <summary>
        /// Written on poweroff_setting from ShutdownDefaultEnabled and read back into the same
        /// field. If it is absent on load, the field becomes false.
        /// </summary>
        const string m_csDefaultEnabled = "default_enabled";
        /// <summary>
        /// Together with hibernate and shutdown, these are the three values of poweroff_setting's
        /// value attribute that map to an EPoweroffState. Any other text, including an empty
        /// string, reads back as EPoweroffState_None.
        /// </summary>
        const string m_csStandby = "standby";
        const string m_csHibernate = "hibernate";
        const string m_csShutdown = "shutdown";

        const string m_csInactivityDefs = "inactivity_definitions";
        const string m_csDiskUsage = "diskusage_setting";
        const string m_csCpuUsage = "cpuusage_setting";
        const string m_csInterval = "interval";
        const string m_csProgramsSetting = "programs_setting";
        /// <summary>
        /// Optional on load. When the attribute is missing, ManageMonitorPower is left at whatever
        /// a newly constructed CPowerPolicy holds.
        /// </summary>
        const string m_csManageMonitorPower = "manage_monitor_power";

        const string m_csGroups = "groups";
        const string m_csProgramsGroup = "programs_group";
        const string m_csProgram = "program";

        // Energy Cost declarations //
        const string m_csEnergyCost = "EnergyCost";
        /// <summary>
        /// Root element of the consumption profile files. RestoreECPFromXml accepts a file only
        /// when this element is the first node read after the xml declaration and carries filever
        /// "3.20".
        /// </summary>
        const string m_csObvilixPowerSaveConfiguration = "ObvilixPowerSaveConfiguration";
        const string m_csFilever = "filever";
        const string m_csEnergyConsumptionProfiles = "EnergyConsumptionProfiles";
        const string m_csEnergyConsumptionProfile = "EnergyConsumptionProfile";
        const string m_csMacEnergyConsumptionProfiles = "MacEnergyConsumptionProfiles";
        const string m_csMonitorOnPowerW = "MonitorOnPowerW";
        const string m_csMonitorStandbyPowerW = "MonitorStandbyPowerW";
        const string m_csComputerOnPowerW = "ComputerOnPowerW";
        const string m_csComputerStandbyPowerW = "ComputerStandbyPowerW";
        const string m_csPowerCostDollarsPerKWh = "PowerCostDollarsPerKWh";
        /// <summary>
        /// Read from EnergyConsumptionProfiles into LastConsumptionProfileId. If it is absent, the
        /// value becomes 0.
        /// </summary>
        const string m_csLastECPId = "lastECPId";
        const string m_csId = "id";

        const string m_csPowerPlans = "power_plans";
        const string m_csPowerPlan = "power_plan";
        /// <summary>
        /// Read from power_plans into LastPowerPlanId. A missing attribute gives 0, and a
        /// non-numeric one makes int.Parse throw.
        /// </summary>
        const string m_csLastPowerPlanId = "last_plan_id";

        const string m_csScheduleEvents = "schedule_events";
        const string m_csScheduleEvent = "schedule_event";
        const string m_csTime = "time";
        const string m_csWeekDays = "weekdays";
        const string m_csPolicyName = "policy_name";
        const string m_csWakeup = "wakeup";
        const string m_csDonotWakeupIfShutdown = "do_not_wakeup_if_shutdown";

        const string m_csPowerPolicies = "power_policies";
        const string m_csPowerPolicy = "power_policy";
        const string m_csDiskoff = "diskoff_setting";
        const string m_csPluggedInTimeout = "plugged_in_timeout";
        const string m_csBatteryTimeout = "battery_timeout";
        const string m_csNetworkUsage = "networkusage_setting";
        const string m_csPluggedInPercentage = "plugged_in_percentage";
        const string m_csBatteryPercentage = "battery_percentage";

        /// <summary>
        /// ptime_in_hours and btime_in_hours flag whether the plugged-in and battery timeouts of
        /// the same element are counted in hours. They are written with bool.ToString and read with
        /// XmlConvert.ToBoolean after lower-casing.
        /// </summary>
        const string m_csPTimeInHours = "ptime_in_hours";
        const string m_csBTimeInHours = "btime_in_hours";
        #endregion const declarations

        #region RestorePowerPlansFromXml
        /// <summary>
        /// Opens the file and runs ReadPowerPlansFromXml with a null plan. That puts the reader in
        /// plain-load mode, so plans and policies are added straight to the configuration without
        /// the rename-and-compare import path.
        /// </summary>
        public static void RestorePowerPlansFromXml(string filePath,
           PowerSaveServerConfiguration powerSaveSettings)
        {
            // Create an Xml Document
            XmlReaderSettings settings = new XmlReaderSettings();
            // Fragment conformance lets the reader accept input that is not a single well-formed
            // document, for example several top-level elements.
            settings.ConformanceLevel = ConformanceLevel.Fragment;
            // With whitespace and comments skipped, every Read lands on an element, end tag, text
            // or declaration node, which are the only kinds the switch cases expect.
            settings.IgnoreWhitespace = true;
            settings.IgnoreComments = true;
            XmlReader reader = XmlReader.Create(filePath, settings);
            CPowerPlan powerPlan = null;
            // A null powerPlan is what selects plain-load mode. After the call, the variable holds
            // the last plan parsed, but it is not used here.
            ReadPowerPlansFromXml(reader, powerSaveSettings, ref powerPlan);
            reader.Close();
        }
        #endregion

        #region RestoreEnergyCostFromXml
        /// <summary>
        /// Validates the file header, then reads every EnergyConsumptionProfile into
        /// ConsumptionProfileIdToName (id to name) and ConsumptionProfileNameToValue (name to
        /// colon-joined cost string). Any exception, including a rejected header, reaches the
        /// caller wrapped in a new Exception whose inner exception holds the cause.
        /// </summary>
        public static void RestoreECPFromXml(string filePath, PowerSaveServerConfiguration powerSaveSettings)
        {
            // Create an Xml Document
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.ConformanceLevel = ConformanceLevel.Fragment;
            settings.IgnoreWhitespace = true;
            settings.IgnoreComments = true;

            XmlReader reader = XmlReader.Create(filePath, settings);
            try
            {
                // find ObvilixPowerSaveConfiguration node
                bool openTagFound = false;
                // The first node is expected to be the xml declaration, whose Name is "xml". It is
                // compared in lower case so that an upper-case name also passes.
                if (reader.Read())
                {
                    if (reader.NodeType != XmlNodeType.EndElement)
                    {
                        if(reader.Name.ToLower() == "xml") {
                            // The comment that the save methods write after the declaration is
                            // skipped because IgnoreComments is set, so this Read reaches the root
                            // element.
                            if (reader.Read())
                            {
                                if (reader.NodeType != XmlNodeType.EndElement)
                                {
                                    if (reader.Name == m_csObvilixPowerSaveConfiguration)
                                    {
                                        // If filever is missing, MoveToAttribute returns false and
                                        // leaves the reader on the element. An element's Value is
                                        // empty, so the check below fails and the file is
                                        // rejected.
                                        reader.MoveToAttribute(m_csFilever);
                                        // Only the exact text "3.20" is accepted. SaveECPXml
                                        // writes the same literal, so the two must be changed
                                        // together.
                                        if (reader.Value == "3.20")
                                        {
                                            openTagFound = true;
                                        }
                                    }
                                }
                            }
                        }

                    }
                }

                if (!openTagFound)
                {
                    // Thrown inside the try, so the caller receives it as the inner exception of
                    // the wrapping Exception created in the catch block.
                    throw new Exception("Invalid power save config xml format: " + filePath);
                }


                // These carry data across loop iterations. profileId and profileName come from the
                // latest profile start tag, and cost collects power values until that profile's
                // end tag. Power elements placed outside any profile still add to cost and end up
                // in the next stored profile.
                string profileName = "";
                string cost = "";
                int profileId = 0;

                // energyConsumption profiles
                while (reader.Read())
                {
                    if (reader.NodeType != XmlNodeType.EndElement)
                    {
                        switch (reader.Name)
                        {
                            case m_csEnergyConsumptionProfiles:
                                    // A missing lastECPId gives 0, and a non-numeric value throws
                                    // FormatException, which is wrapped like every other failure
                                    // here.
                                    powerSaveSettings.LastConsumptionProfileId = reader.MoveToAttribute(m_csLastECPId) ? int.Parse(reader.Value) : 0;
                                    break;
                            case m_csEnergyConsumptionProfile:
                                    // The id attribute is effectively required. Without it the
                                    // reader stays on the element, Value is empty, and int.Parse
                                    // throws.
                                    reader.MoveToAttribute(m_csId);
                                    profileId = int.Parse(reader.Value);
                                    reader.MoveToAttribute(m_csName);
                                    profileName = reader.Value;

                                    // default profile is created now
                                    if (profileId == 0) {
                                        powerSaveSettings.ConsumptionProfileIdToName.Add(profileId, "Default Consumption Profile");
                                    }
                                    else {
                                        powerSaveSettings.ConsumptionProfileIdToName.Add(profileId, profileName);
                                    }
                                    break;
                            // Each of the first four values is followed by a colon and the price
                            // gets none. For example, values 30, 2, 60, 3 and 0.1 produce
                            // "30:2:60:3:0.1". Values are joined in the order the elements appear
                            // in the file, not by element name.
                            case m_csMonitorOnPowerW:
                                    cost += ReadStringValueAttribute(reader);
                                    cost = cost + ":";
                                    break;
                            case m_csMonitorStandbyPowerW:
                                    cost += ReadStringValueAttribute(reader);
                                    cost = cost + ":";
                                    break;
                            case m_csComputerOnPowerW:
                                    cost += ReadStringValueAttribute(reader);
                                    cost = cost + ":";
                                    break;
                            case m_csComputerStandbyPowerW:
                                    cost += ReadStringValueAttribute(reader);
                                    cost = cost + ":";
                                    break;
                            // The price ends the string without a trailing colon. This is what
                            // makes a complete profile split into exactly five parts.
                            case m_csPowerCostDollarsPerKWh:
                                    cost += ReadStringValueAttribute(reader);
                                    break;
                        }
                    }
                    else if (reader.Name.Equals(m_csEnergyConsumptionProfile))
                    {
                        // check if price is absent
                        string[] strlist = cost.Split(new char[] {':'});
                        // If there are fewer than five parts or the fifth is empty, the literal
                        // price is appended. Example: with the price element missing, "30:2:60:3:"
                        // splits into five parts with an empty last one and becomes
                        // "30:2:60:3:0.07". With only a monitor value present, "30:" has two parts
                        // and becomes "30:0.07".
                        if (strlist.Length < 5 || string.IsNullOrEmpty(strlist[4]))
                        {
                            // Default price from en culture
                            cost = cost + "0.07";
                        }

                        // default profile is created now
                        if (profileId == 0)
                        {
                            // Uses the same fixed name as the id map for id 0, so both
                            // dictionaries link that profile by name. A name already present makes
                            // Add throw.
                            powerSaveSettings.ConsumptionProfileNameToValue.Add("Default Consumption Profile", cost);
                        }
                        else
                        {
                            powerSaveSettings.ConsumptionProfileNameToValue.Add(profileName, cost);
                        }
                        // Cleared so the next profile starts with an empty cost string.
                        // profileName and profileId are left as they are until the next start tag
                        // overwrites them.
                        cost = "";
                    }
                }
            }
            catch (Exception e)
            {
                // Rethrow the exception
                throw new Exception("See inner exception", e);
            }
            finally
            {
                // Runs on both success and failure, so the file is released even when parsing
                // throws.
                reader.Close();
            }
        }
        #endregion

        #region SaveECPXml
        /// <summary>
        /// Writes the consumption profiles as a UTF-16 file. The file holds the declaration, a
        /// comment, and the root with filever "3.20". Inside is an EnergyConsumptionProfiles
        /// element carrying lastECPId, with one EnergyConsumptionProfile per known name that has
        /// power data. Numbers are formatted with XmlCulture so the reader's text matches the
        /// culture the rest of the program parses with.
        /// </summary>
        public static void SaveECPXml(string filePath,
           PowerSaveServerConfiguration powerSaveSettings)
        {
            // Create the XmlWriterSettings
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.IndentChars = ("   ");
            // Encoding.Unicode is UTF-16, which matches the encoding named in the declaration
            // written below.
            settings.Encoding = Encoding.Unicode;

            // Create the File
            CultureInfo XmlCultureInfo = powerSaveSettings.XmlCulture;

            // The using block disposes the writer even if a write throws. The explicit Close at
            // the end flushes and closes it on the normal path.
            using (XmlWriter writer = XmlWriter.Create(filePath, settings))
            {
                // An xml-named processing instruction written first serves as the declaration.
                // RestoreECPFromXml expects it as the first node it reads.
                writer.WriteProcessingInstruction("xml", "version='1.0' encoding='UTF-16'");
                writer.WriteComment("On Vista, all manual edits to this file will be ignored unless you first elevate your privileges to 'Administrator'");
                writer.WriteStartElement(m_csObvilixPowerSaveConfiguration);
                // Must match the literal checked by RestoreECPFromXml, or the saved file is
                // rejected when it is loaded again.
                writer.WriteAttributeString(m_csFilever, "3.20");

                writer.WriteStartElement(m_csEnergyConsumptionProfiles);
                // WriteAttributes...
                writer.WriteAttributeString(m_csLastECPId, powerSaveSettings.LastConsumptionProfileId.ToString(XmlCultureInfo));

                // Walks the names in ConsumptionProfileIdToName in the dictionary's enumeration
                // order. A name for which no PowerData is found is left out of the file entirely.
                foreach (string profileName in powerSaveSettings.ConsumptionProfileIdToName.Values)
                {
                    PowerData cost;
                    if (powerSaveSettings.TryGetPowerDataFormECPName(profileName, out cost))
                    {
                        writer.WriteStartElement(m_csEnergyConsumptionProfile);
                        // The id is looked up again from the name and formatted with the current
                        // culture, unlike the power values, which use XmlCulture.
                        writer.WriteAttributeString(m_csId,
                            powerSaveSettings.GetConsumptionProfileIdFromName(profileName).ToString());
                        writer.WriteAttributeString(m_csName, profileName);

                        // These five elements are written in the order the readers concatenate
                        // them. Reordering them would shift each value to a different slot of the
                        // colon string when the file is loaded.
                        WriteElementWithAttributeValue(writer, m_csMonitorOnPowerW, cost.MonitorOnPowerW.ToString(XmlCultureInfo));
                        WriteElementWithAttributeValue(writer, m_csMonitorStandbyPowerW, cost.MonitorStandbyPowerW.ToString(XmlCultureInfo));
                        WriteElementWithAttributeValue(writer, m_csComputerOnPowerW, cost.ComputerOnPowerW.ToString(XmlCultureInfo));
                        WriteElementWithAttributeValue(writer, m_csComputerStandbyPowerW, cost.ComputerStandbyPowerW.ToString(XmlCultureInfo));

                        WriteElementWithAttributeValue(writer, m_csPowerCostDollarsPerKWh, cost.ElectrictyPriceMoneyUnitsPerKWh.ToString(XmlCultureInfo));

                        // Closes the profile. The reader stores a profile only when it sees this
                        // end tag.
                        writer.WriteEndElement();
                    }
                }
                // Closes EnergyConsumptionProfiles, and the next call closes the root element.
                writer.WriteEndElement();

                writer.WriteEndElement();
                writer.Close();
            }
        }
        #endregion



        #region LoadMacECPXml
        /// <summary>
        /// Reads Mac consumption profiles into the two dictionaries passed in. It works like
        /// RestoreECPFromXml, except that there is no header or filever check, lastECPId is not
        /// read, and id 0 keeps its name from the file. Failures are wrapped the same way.
        /// </summary>
        public static void LoadMacECPXml(string filePath, Dictionary<int, string> macECPIdToName, Dictionary<string, string> macECPNameToValue)
        {
            // Create an Xml Document
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.ConformanceLevel = ConformanceLevel.Fragment;
            settings.IgnoreWhitespace = true;
            settings.IgnoreComments = true;

            XmlReader reader = XmlReader.Create(filePath, settings);
            try
            {
                string profileName = "";
                string cost = "";
                int profileId = 0;

                // energyConsumption profiles
                while (reader.Read())
                {
                    if (reader.NodeType != XmlNodeType.EndElement)
                    {
                        switch (reader.Name)
                        {
                            case m_csEnergyConsumptionProfile:
                                // A missing id leaves the reader on the element with an empty
                                // Value, and int.Parse then throws.
                                reader.MoveToAttribute(m_csId);
                                profileId = int.Parse(reader.Value);
                                reader.MoveToAttribute(m_csName);
                                profileName = reader.Value;
                                // The id map is filled at the start tag and the cost map only at
                                // the end tag. A failure in between leaves an id without a
                                // matching cost entry.
                                macECPIdToName.Add(profileId, profileName);
                                break;
                            // Builds the same "monOn:monStandby:compOn:compStandby:price" string
                            // as the non-Mac reader, in element order.
                            case m_csMonitorOnPowerW:
                                cost += ReadStringValueAttribute(reader);
                                cost = cost + ":";
                                break;
                            case m_csMonitorStandbyPowerW:
                                cost += ReadStringValueAttribute(reader);
                                cost = cost + ":";
                                break;
                            case m_csComputerOnPowerW:
                                cost += ReadStringValueAttribute(reader);
                                cost = cost + ":";
                                break;
                            case m_csComputerStandbyPowerW:
                                cost += ReadStringValueAttribute(reader);
                                cost = cost + ":";
                                break;
                            case m_csPowerCostDollarsPerKWh:
                                cost += ReadStringValueAttribute(reader);
                                break;
                        }
                    }
                    else if (reader.Name.Equals(m_csEnergyConsumptionProfile))
                    {
                        // check if price is absent
                        string[] strlist = cost.Split(new char[] { ':' });
                        // Same completion rule as the non-Mac reader. An empty profile gives cost
                        // "", which splits into one part and is stored as "0.07".
                        if (strlist.Length < 5 || string.IsNullOrEmpty(strlist[4]))
                        {
                            // Default price from en culture
                            cost = cost + "0.07";
                        }
                        // A profile name that is already present makes Add throw, and the
                        // exception is wrapped below.
                        macECPNameToValue.Add(profileName, cost);
                        cost = "";
                    }
                }
            }
            catch (Exception e)
            {
                // Rethrow the exception
                throw new Exception("See inner exception", e);
            }
            finally
            {
                // Closes the file whether the loop finishes or throws.
                reader.Close();
            }
        }


        #endregion


        #region   SaveMacECPXml

        /// <summary>
        /// Writes every Mac consumption profile name under a MacEnergyConsumptionProfiles element,
        /// with filever taken from m_csCurrDocVersion. Unlike SaveECPXml, a profile element is
        /// written even when no PowerData is found, so such a profile has only id and name and
        /// reloads with the default price.
        /// </summary>
        public static void SaveMacECPXml(string filePath, PowerSaveServerConfiguration powerSaveSettings)
        {
            // Create the XmlWriterSettings
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.IndentChars = ("   ");
            settings.Encoding = Encoding.Unicode;

            // Create the File
            using (XmlWriter writer = XmlWriter.Create(filePath, settings))
            {
                writer.WriteProcessingInstruction("xml", "version='1.0' encoding='UTF-16'");
                writer.WriteComment("On Vista, all manual edits to this file will be ignored unless you first elevate your privileges to 'Administrator'");
                writer.WriteStartElement(m_csObvilixPowerSaveConfiguration);
                // Writes m_csCurrDocVersion rather than "3.20". LoadMacECPXml reads this file
                // without checking the attribute.
                writer.WriteAttributeString(m_csFilever, m_csCurrDocVersion);

                // LoadMacECPXml has no case for this container name and simply reads past it to
                // the profiles inside.
                writer.WriteStartElement(m_csMacEnergyConsumptionProfiles);
                foreach (string profileName in powerSaveSettings.MacConsumptionProfileIdToName.Values)
                {
                    writer.WriteStartElement(m_csEnergyConsumptionProfile);
                    writer.WriteAttributeString(m_csId,
                        powerSaveSettings.GetConsumptionProfileIdFromName(profileName).ToString());
                    writer.WriteAttributeString(m_csName, profileName);
                    // The id and power data are fetched through the same lookups SaveECPXml uses,
                    // keyed by the Mac profile name.
                    PowerData cost = null;
                    if (powerSaveSettings.TryGetPowerDataFormECPName(profileName, out cost))
                    {
                        // Same order as SaveECPXml, because the reader joins values by position in
                        // the file.
                        WriteElementWithAttributeValue(writer,m_csMonitorOnPowerW, cost.MonitorOnPowerW.ToString(powerSaveSettings.XmlCulture));
                        WriteElementWithAttributeValue(writer, m_csMonitorStandbyPowerW, cost.MonitorStandbyPowerW.ToString(powerSaveSettings.XmlCulture));
                        WriteElementWithAttributeValue(writer, m_csComputerOnPowerW, cost.ComputerOnPowerW.ToString(powerSaveSettings.XmlCulture));
                        WriteElementWithAttributeValue(writer, m_csComputerStandbyPowerW, cost.ComputerStandbyPowerW.ToString(powerSaveSettings.XmlCulture));

                        WriteElementWithAttributeValue(writer, m_csPowerCostDollarsPerKWh, cost.ElectrictyPriceMoneyUnitsPerKWh.ToString(powerSaveSettings.XmlCulture));
                    }
                    // Closed in both branches, so profiles without data still produce a
                    // well-formed empty element.
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();

                writer.WriteEndElement();
                writer.Close();
            }
        }

        #endregion SaveMacECPXml


        #region WritePowerPlanSection
        /// <summary>
        /// Writes one power_plan element for planName. It writes the plan's schedule events, then a
        /// power_policy for each distinct policy name those events reference. Policies that no
        /// event uses are not written. If no plan is found for the name, nothing is written.
        /// </summary>
        public static void WritePowerPlanSection(XmlWriter writer, PowerSaveServerConfiguration powerSaveSettings,string planName)
        {
            CPowerPlan plan =null;
            // A plan and policy held in these configuration fields take priority over the named
            // collections when their names match.
            CPowerPlan oldPlan = powerSaveSettings.m_oldPowerPlanObj;
            CPowerPolicy oldPolicy = powerSaveSettings.m_oldPowerPolicyObj;

            if (oldPlan != null)
            {
                // The name comparison ignores case, so "plan" and "Plan" both select the held
                // plan.
                if (planName.Equals(oldPlan.PowerPlanName, StringComparison.CurrentCultureIgnoreCase))
                {
                    plan = oldPlan;
                }
                else
                {
                    powerSaveSettings.TryGetPowerPlanFormName(planName, out plan);
                }
            }
            else
            {
                powerSaveSettings.TryGetPowerPlanFormName(planName, out plan);
            }
            // TryGetPowerPlanFormName can leave plan null, which skips the whole section.
            if (plan != null)
            {
                writer.WriteStartElement(m_csPowerPlan);
                // The id is formatted with the current culture. ReadPowerPlansFromXml parses it
                // back with int.Parse.
                writer.WriteAttributeString(m_csId, plan.PowerPlanId.ToString());
                writer.WriteAttributeString(m_csName, plan.PowerPlanName);
                writer.WriteAttributeString(m_csTimeStamp, plan.PowerPlanTimeStamp);
                List<string> policyNameList = null;
                // Must run before the policies are written, because it builds the list of policy
                // names to emit. Events are written first, and the reader relies on that order
                // when renaming policies on import.
                WriteScheduleEvents(writer, plan, out policyNameList);
                writer.WriteStartElement(m_csPowerPolicies);

                CPowerPolicy policy;
                foreach (string policyName in policyNameList)
                {
                    policy = null;
                    // The held policy is preferred when its name matches, ignoring case. Names
                    // that resolve to no policy are skipped silently.
                    if (oldPolicy != null && policyName.Equals(oldPolicy.PowerPolicyName, StringComparison.CurrentCultureIgnoreCase))
                    {
                        policy = oldPolicy;
                    }
                    else
                    {
                        powerSaveSettings.TryGetPowerPolicyFormName(policyName, out policy);
                    }
                    if (policy != null)
                    {
                        WritePowerPolicySection(writer, policy);
                    }
                }
                // Closes power_policies and then power_plan. The plan's end tag is what makes the
                // reader store or import the plan.
                writer.WriteEndElement(); // For Policies
                writer.WriteEndElement(); // For PowerPlan  
            }
        }
        #endregion

        #region ReadPowerPlanFromXML
        /// <summary>
        /// Event-driven parser for power plans. Start tags create a CPowerPlan or CPowerPolicy or
        /// fill the current one, and end tags store them. A null powerPlan on entry means plain
        /// load: plans go through AddPowerPlan and policies are added by name. A non-null powerPlan
        /// means import: policies and the plan are renamed or dropped through the CheckAndAdd
        /// helpers, and the method returns at the first power_plan end tag.
        /// </summary>
        public static void ReadPowerPlansFromXml(XmlReader reader,
                    PowerSaveServerConfiguration powerSaveSettings,ref CPowerPlan powerPlan)
        {
            try
            {
                CPowerPolicy powerPolicy = null;
                bool ispowerplanorPolicySet = false;
                // The caller's plan is only used as a mode flag. It is replaced at the next
                // power_plan start tag, and the ref parameter hands back whichever plan was read
                // last.
                if (powerPlan != null)
                {
                    //checking whether is set or not //When import from xml and names end with existing names(like "policy", "planplan")
                    ispowerplanorPolicySet = true;
                }
                // After a MoveToAttribute, the reader sits on an attribute, and the next Read
                // moves to the node after the element, so attribute access does not disturb the
                // walk.
                while (reader.Read())
                {
                    if (reader.NodeType != XmlNodeType.EndElement)
                    {
                        ProgramGroup reportProgramGroup;
                        switch (reader.Name)
                        {
                            case m_csPowerPlans:
                                // A missing last_plan_id gives 0, and a non-numeric value throws,
                                // which ends the parse through the wrapping catch.
                                powerSaveSettings.LastPowerPlanId = reader.MoveToAttribute(m_csLastPowerPlanId) ? int.Parse(reader.Value) : 0;
                                break;
                            case m_csPowerPlan:
                                // schedule_event elements must come after this start tag. Before
                                // any power_plan in plain-load mode, powerPlan is null and
                                // AddScheduleEvent throws.
                                powerPlan = new CPowerPlan();
                                powerPlan.PowerPlanId = reader.MoveToAttribute(m_csId) ? int.Parse(reader.Value) : 0;

                                // A plan without a name attribute is named "Default Power Plan". A
                                // missing timestamp becomes the current time in ticks, as text.
                                powerPlan.PowerPlanName = reader.MoveToAttribute(m_csName) ? reader.Value : "Default Power Plan";
                                powerPlan.PowerPlanTimeStamp = reader.MoveToAttribute(m_csTimeStamp) ? reader.Value : DateTime.Now.Ticks.ToString();
                                break;
                            case m_csScheduleEvent:
                                ScheduleEvent scheduleEvent = new ScheduleEvent();
                                // Missing time, weekdays or policy_name attributes become empty
                                // strings rather than null.
                                scheduleEvent.StartTime = reader.MoveToAttribute(m_csTime) ? reader.Value : "";
                                scheduleEvent.WeekDays = reader.MoveToAttribute(m_csWeekDays) ? reader.Value : "";
                                scheduleEvent.PolicyName = reader.MoveToAttribute(m_csPolicyName) ? reader.Value : "";
                                // bool.Parse ignores case, so it accepts the "True" and "False"
                                // text that bool.ToString produces in WriteScheduleEvents.
                                scheduleEvent.Wakeup = reader.MoveToAttribute(m_csWakeup) ? bool.Parse(reader.Value) : false;
                                powerPlan.AddScheduleEvent(scheduleEvent);
                                break;
                            case m_csPowerPolicy:
                                // Every setting element that follows writes into this object. A
                                // setting element before any power_policy finds powerPolicy null
                                // and throws.
                                powerPolicy = new CPowerPolicy();
                                powerPolicy.PowerPolicyName = reader.MoveToAttribute(m_csName) ? reader.Value : "";
                                break;
                            case m_csMonitoroff:
                                powerPolicy.ConfigAction.MonitoroffEnabled = reader.MoveToAttribute(m_csEnabled) ? bool.Parse(reader.Value) : false;
                                // XmlConvert.ToUInt16 parses invariant text and throws for
                                // anything outside 0 to 65535, for example "-1" or "70000". A
                                // missing attribute gives 0.
                                powerPolicy.ConfigAction.PluggedInMonitoroffTimeout = reader.MoveToAttribute(m_csPluggedInTimeout) ? XmlConvert.ToUInt16(reader.Value) : XmlConvert.ToUInt16("0");
                                // XmlConvert.ToBoolean accepts only "true", "false", "1" and "0".
                                // Lower-casing turns the "True" or "False" written by
                                // WriteTimeOutSection into an accepted form.
                                powerPolicy.ConfigAction.PluggedInMonitoroffTimeoutInHours = reader.MoveToAttribute(m_csPTimeInHours) ? XmlConvert.ToBoolean(reader.Value.ToLower()) : false;
                                powerPolicy.ConfigAction.BatteryMonitoroffTimeout = reader.MoveToAttribute(m_csBatteryTimeout) ? XmlConvert.ToUInt16(reader.Value) : XmlConvert.ToUInt16("0");
                                powerPolicy.ConfigAction.BatteryMonitoroffTimeoutInHours = reader.MoveToAttribute(m_csBTimeInHours) ? XmlConvert.ToBoolean(reader.Value.ToLower()) : false;
                                break;
                            case m_csDiskoff:
                                powerPolicy.ConfigAction.TurnOffHDDEnabled = reader.MoveToAttribute(m_csEnabled) ? bool.Parse(reader.Value) : false;
                                powerPolicy.ConfigAction.PluggedInTurnOffHDDTimeout = reader.MoveToAttribute(m_csPluggedInTimeout) ? XmlConvert.ToUInt16(reader.Value) : XmlConvert.ToUInt16("0");
                                powerPolicy.ConfigAction.PluggedInTurnOffHDDTimeoutInHours = reader.MoveToAttribute(m_csPTimeInHours) ? XmlConvert.ToBoolean(reader.Value.ToLower()) : false;
                                powerPolicy.ConfigAction.BatteryTurnOffHDDTimeout = reader.MoveToAttribute(m_csBatteryTimeout) ? XmlConvert.ToUInt16(reader.Value) : XmlConvert.ToUInt16("0");
                                powerPolicy.ConfigAction.BatteryTurnOffHDDTimeoutInHours = reader.MoveToAttribute(m_csBTimeInHours) ? XmlConvert.ToBoolean(reader.Value.ToLower()) : false;

                                break;
                            case m_csPoweroff:
                                powerPolicy.ConfigAction.PoweroffEnabled = reader.MoveToAttribute(m_csEnabled) ? bool.Parse(reader.Value) : false;
                                powerPolicy.ConfigAction.PluggedInPoweroffTimeout = reader.MoveToAttribute(m_csPluggedInTimeout) ? XmlConvert.ToUInt16(reader.Value) : XmlConvert.ToUInt16("0");
                                powerPolicy.ConfigAction.PluggedInPoweroffTimeoutInHours = reader.MoveToAttribute(m_csPTimeInHours) ? XmlConvert.ToBoolean(reader.Value.ToLower()) : false;
                                powerPolicy.ConfigAction.BatteryPoweroffTimeout = reader.MoveToAttribute(m_csBatteryTimeout) ? XmlConvert.ToUInt16(reader.Value) : XmlConvert.ToUInt16("0");
                                powerPolicy.ConfigAction.BatteryPoweroffTimeoutInHours = reader.MoveToAttribute(m_csBTimeInHours) ? XmlConvert.ToBoolean(reader.Value.ToLower()) : false;
                                // default_enabled is read in the same lower-case form and gives
                                // false when absent.
                                powerPolicy.ConfigAction.ShutdownDefaultEnabled = reader.MoveToAttribute(m_csDefaultEnabled) ? XmlConvert.ToBoolean(reader.Value.ToLower()) : false;

                                // Missing or unrecognized text leaves PoweroffState as None.
                                // WriteTimeOutSection writes an empty value for None, which maps
                                // back to None here.
                                reader.MoveToAttribute(m_csValue);
                                switch (reader.Value)
                                {
                                    case m_csStandby:
                                        powerPolicy.ConfigAction.PoweroffState = EPoweroffState.EPoweroffState_Standby;
                                        break;
                                    case m_csHibernate:
                                        powerPolicy.ConfigAction.PoweroffState = EPoweroffState.EPoweroffState_Hibernate;
                                        break;
                                    case m_csShutdown:
                                        powerPolicy.ConfigAction.PoweroffState = EPoweroffState.EPoweroffState_Shutdown;
                                        break;
                                    default:
                                        powerPolicy.ConfigAction.PoweroffState = EPoweroffState.EPoweroffState_None;
                                        break;

                                }
                                break;
                            case m_csMonitorAfter:
                                // Only the enabled flag is stored for monitor_afterkbormouse.
                                powerPolicy.ConfigAction.MonitorAfterKBorMouse = reader.MoveToAttribute(m_csEnabled) ? bool.Parse(reader.Value) : false;
                                break;
                            case m_csDiskUsage:
                                // Disk, CPU and network usage share one attribute layout: enabled,
                                // plugged-in percentage, battery percentage and interval. Missing
                                // numbers become 0.
                                powerPolicy.InactivityDefinition.MonitorDisk = reader.MoveToAttribute(m_csEnabled) ? bool.Parse(reader.Value) : false;
                                powerPolicy.InactivityDefinition.PluggedInDiskUsagePercentage = reader.MoveToAttribute(m_csPluggedInPercentage) ? XmlConvert.ToUInt16(reader.Value) : XmlConvert.ToUInt16("0");
                                powerPolicy.InactivityDefinition.BatteryDiskUsagePercentage = reader.MoveToAttribute(m_csBatteryPercentage) ? XmlConvert.ToUInt16(reader.Value) : XmlConvert.ToUInt16("0");
                                powerPolicy.InactivityDefinition.DiskUsageInterval = reader.MoveToAttribute(m_csInterval) ? XmlConvert.ToUInt16(reader.Value) : XmlConvert.ToUInt16("0");
                                break;
                            case m_csCpuUsage:
                                powerPolicy.InactivityDefinition.MonitorCPU = reader.MoveToAttribute(m_csEnabled) ? bool.Parse(reader.Value) : false;
                                powerPolicy.InactivityDefinition.PluggedInCpuUsagePercentage = reader.MoveToAttribute(m_csPluggedInPercentage) ? XmlConvert.ToUInt16(reader.Value) : XmlConvert.ToUInt16("0");
                                powerPolicy.InactivityDefinition.BatteryCpuUsagePercentage = reader.MoveToAttribute(m_csBatteryPercentage) ? XmlConvert.ToUInt16(reader.Value) : XmlConvert.ToUInt16("0");
                                powerPolicy.InactivityDefinition.CpuUsageInterval = reader.MoveToAttribute(m_csInterval) ? XmlConvert.ToUInt16(reader.Value) : XmlConvert.ToUInt16("0");
                                break;
                            case m_csNetworkUsage:
                                powerPolicy.InactivityDefinition.MonitorNetwork = reader.MoveToAttribute(m_csEnabled) ? bool.Parse(reader.Value) : false;
                                powerPolicy.InactivityDefinition.PluggedInNetworkUsagePercentage = reader.MoveToAttribute(m_csPluggedInPercentage) ? XmlConvert.ToUInt16(reader.Value) : XmlConvert.ToUInt16("0");
                                powerPolicy.InactivityDefinition.BatteryNetworkUsagePercentage = reader.MoveToAttribute(m_csBatteryPercentage) ? XmlConvert.ToUInt16(reader.Value) : XmlConvert.ToUInt16("0");
                                powerPolicy.InactivityDefinition.NetworkUsageInterval = reader.MoveToAttribute(m_csInterval) ? XmlConvert.ToUInt16(reader.Value) : XmlConvert.ToUInt16("0");
                                break;
                            case m_csProgramsSetting:
                                // Only enabled is read for programs_setting, plus the optional
                                // manage_monitor_power handled below.
                                powerPolicy.InactivityDefinition.MonitorPrograms = reader.MoveToAttribute(m_csEnabled) ? bool.Parse(reader.Value) : false;
                                if (reader.MoveToAttribute(m_csManageMonitorPower))
                                {
                                    powerPolicy.InactivityDefinition.ManageMonitorPower = bool.Parse(reader.Value);
                                }
                                break;
                            case m_csGroups:
                                // A non-empty groups element is handed to ReadProgramGroup until
                                // it returns null. That consumes everything through the groups end
                                // tag, so this loop resumes after it. A self-closing groups
                                // element has no children and is skipped.
                                if (reader.NodeType != XmlNodeType.EndElement)
                                {
                                    if (!reader.IsEmptyElement)
                                    {
                                        reportProgramGroup = ReadProgramGroup(ref reader);
                                        while (reportProgramGroup != null)
                                        {
                                            // Each group is added to the current policy in file
                                            // order.
                                            powerPolicy.InactivityDefinition.ProgramGroupsDef.AddProgramGroup(reportProgramGroup);
                                            reportProgramGroup = ReadProgramGroup(ref reader);
                                        }
                                    }
                                }
                                break;
                        }
                    }
                    else
                    {
                        // End tags are where finished objects are stored. Policies close before
                        // their plan does, because WritePowerPlanSection nests them after the
                        // schedule events.
                        switch (reader.Name)
                        {
                            case m_csPowerPlan:
                                // Plain-load path: AddPowerPlan receives the plan as it was read.
                                if (!ispowerplanorPolicySet)
                                    powerSaveSettings.AddPowerPlan(powerPlan);
                                else
                                {
                                    // Import path: the plan may be renamed, skipped as identical,
                                    // or routed to AddOldPowerPlan, and the imported name is
                                    // recorded in the configuration.
                                    CheckAndAddPlanIfRequired(powerPlan, powerSaveSettings);
                                    // Returns after the first plan so the caller can handle each
                                    // imported plan on its own. The reader is left just past this
                                    // end tag.
                                    return; //this is for iterated powerplan to be separated out
                                }
                                break;
                            case m_csPowerPolicy:
                                if (!ispowerplanorPolicySet)
                                {
                                    // Dictionary.Add throws if the name already exists, and the
                                    // exception is wrapped like any other parse failure.
                                    powerSaveSettings.PowerPolicyNameToValue.Add(powerPolicy.PowerPolicyName, powerPolicy);
                                }
                                else
                                {
                                    // On import, a policy is checked against existing ones before
                                    // its plan ends. A rename therefore also rewrites the
                                    // policy_name of the current plan's schedule events before the
                                    // plan is stored.
                                    CheckAndAddPolicyIfRequired(powerPolicy, powerPlan, powerSaveSettings);
                                }
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Rethrow the exception
                throw new Exception("See inner exception", ex);
            }
        }
        #endregion ReadPowerPlanFromXML

        #region WriteTimeOutSection
        /// <summary>
        /// Writes timeout_actions with monitor-off, disk-off, power-off and monitor-after-input
        /// settings for one policy. Booleans are written with bool.ToString and numbers with the
        /// current culture. ReadPowerPlansFromXml has no case for the timeout_actions wrapper and
        /// matches each child element directly.
        /// </summary>
        private static void WriteTimeOutSection(XmlWriter writer, CPowerPolicy powerPolicy)
        {
            writer.WriteStartElement(m_csInactivity);

            writer.WriteStartElement(m_csMonitoroff);
            // Attribute names and meanings match the monitoroff_setting case in
            // ReadPowerPlansFromXml one for one.
            writer.WriteAttributeString(m_csEnabled, powerPolicy.ConfigAction.MonitoroffEnabled.ToString());
            writer.WriteAttributeString(m_csPluggedInTimeout, powerPolicy.ConfigAction.PluggedInMonitoroffTimeout.ToString());
            writer.WriteAttributeString(m_csPTimeInHours, powerPolicy.ConfigAction.PluggedInMonitoroffTimeoutInHours.ToString());
            writer.WriteAttributeString(m_csBatteryTimeout, powerPolicy.ConfigAction.BatteryMonitoroffTimeout.ToString());
            writer.WriteAttributeString(m_csBTimeInHours, powerPolicy.ConfigAction.BatteryMonitoroffTimeoutInHours.ToString());
            writer.WriteEndElement();

            writer.WriteStartElement(m_csDiskoff);
            writer.WriteAttributeString(m_csEnabled, powerPolicy.ConfigAction.TurnOffHDDEnabled.ToString());
            writer.WriteAttributeString(m_csPluggedInTimeout, powerPolicy.ConfigAction.PluggedInTurnOffHDDTimeout.ToString());
            writer.WriteAttributeString(m_csPTimeInHours, powerPolicy.ConfigAction.PluggedInTurnOffHDDTimeoutInHours.ToString());
            writer.WriteAttributeString(m_csBatteryTimeout, powerPolicy.ConfigAction.BatteryTurnOffHDDTimeout.ToString());
            writer.WriteAttributeString(m_csBTimeInHours, powerPolicy.ConfigAction.BatteryTurnOffHDDTimeoutInHours.ToString());
            writer.WriteEndElement();

            writer.WriteStartElement(m_csPoweroff);
            writer.WriteAttributeString(m_csEnabled, powerPolicy.ConfigAction.PoweroffEnabled.ToString());
            writer.WriteAttributeString(m_csPluggedInTimeout, powerPolicy.ConfigAction.PluggedInPoweroffTimeout.ToString());
            writer.WriteAttributeString(m_csPTimeInHours, powerPolicy.ConfigAction.PluggedInPoweroffTimeoutInHours.ToString());
            writer.WriteAttributeString(m_csBatteryTimeout, powerPolicy.ConfigAction.BatteryPoweroffTimeout.ToString());
            writer.WriteAttributeString(m_csBTimeInHours, powerPolicy.ConfigAction.BatteryPoweroffTimeoutInHours.ToString());
            // default_enabled appears only on poweroff_setting, matching the reader, which reads
            // it only there.
            writer.WriteAttributeString(m_csDefaultEnabled, powerPolicy.ConfigAction.ShutdownDefaultEnabled.ToString());

            string state;
            // Turns the enum into the text the reader maps back. Standby, hibernate and shutdown
            // get their names, and every other value gets an empty string.
            switch (powerPolicy.ConfigAction.PoweroffState)
            {
                case EPoweroffState.EPoweroffState_Standby:
                    state = m_csStandby;
                    break;
                case EPoweroffState.EPoweroffState_Hibernate:
                    state = m_csHibernate;
                    break;
                case EPoweroffState.EPoweroffState_Shutdown:
                    state = m_csShutdown;
                    break;
                default:
                    state = "";
                    break;
            }
            // Always written, even when empty, so the element keeps the same set of attributes.
            writer.WriteAttributeString(m_csValue, state);
            writer.WriteEndElement();

            writer.WriteStartElement(m_csMonitorAfter);
            // Written last inside timeout_actions. The reader does not depend on its position
            // because it matches by element name.
            writer.WriteAttributeString(m_csEnabled, powerPolicy.ConfigAction.MonitorAfterKBorMouse.ToString());
            writer.WriteEndElement();




            writer.WriteEndElement(); // For Inactivity
        }
        #endregion

        #region WriteScheduleEvents
        /// <summary>
        /// Writes the plan's schedule events in list order and returns, through policyNameList, the
        /// distinct policy names they reference in order of first appearance. For example, events
        /// naming A, B, A give [A, B]. Duplicates are detected with case-sensitive equality.
        /// </summary>
        private static void WriteScheduleEvents(XmlWriter writer, CPowerPlan plan, out List<string> policyNameList)
        {
            policyNameList = new List<string>();

            writer.WriteStartElement(m_csScheduleEvents);
            // WriteAttributes...
            foreach (ScheduleEvent scheduleEvent in plan.ScheduleEvents)
            {
                writer.WriteStartElement(m_csScheduleEvent);
                writer.WriteAttributeString(m_csTime, scheduleEvent.StartTime);
                writer.WriteAttributeString(m_csWeekDays, scheduleEvent.WeekDays);
                writer.WriteAttributeString(m_csPolicyName, scheduleEvent.PolicyName);
                // Wakeup is written as "True" or "False", which bool.Parse reads back regardless
                // of case.
                writer.WriteAttributeString(m_csWakeup, scheduleEvent.Wakeup.ToString());
                writer.WriteEndElement();

                // Keeping each name once stops WritePowerPlanSection from writing the same policy
                // twice when several events share it.
                if (!policyNameList.Contains(scheduleEvent.PolicyName))
                {
                    policyNameList.Add(scheduleEvent.PolicyName);
                }
               
            }
            // Closes schedule_events. The reader has no case for this wrapper and reads the
            // schedule_event children directly.
            writer.WriteEndElement();
        }
        #endregion

        #region WritePowerPolicySection
        /// <summary>
        /// Writes one power_policy containing its timeouts, inactivity definitions and program
        /// groups. The reader applies each setting element to the most recently opened
        /// power_policy, so these children must stay inside this element.
        /// </summary>
        private static void WritePowerPolicySection(XmlWriter writer, CPowerPolicy powerPolicy)
        {
            writer.WriteStartElement(m_csPowerPolicy);
            // WriteAttributes...
            writer.WriteAttributeString(m_csName, powerPolicy.PowerPolicyName);

            WriteTimeOutSection(writer, powerPolicy);
            WriteInactivityDefinitationSection(writer, powerPolicy);

            writer.WriteStartElement(m_csGroups);
            WriteProgramGroups(writer, powerPolicy.InactivityDefinition.ProgramGroupsDef);
            // groups is always written. With no groups it becomes a self-closing element, which
            // the reader skips through its IsEmptyElement check.
            writer.WriteEndElement();

            writer.WriteEndElement(); // For Policies
        }
        #endregion

        #region WriteInactivityDefinitationSection
        /// <summary>
        /// Writes inactivity_definitions with disk, CPU, network and program usage settings. Each
        /// element uses the attribute names that the matching case in ReadPowerPlansFromXml reads
        /// back.
        /// </summary>
        private static void WriteInactivityDefinitationSection(XmlWriter writer, CPowerPolicy powerPolicy)
        {
            writer.WriteStartElement(m_csInactivityDefs);
            // Disk Usage..
            writer.WriteStartElement(m_csDiskUsage);
            // Percentages and intervals are written with ToString. The reader parses them with
            // XmlConvert.ToUInt16, so they have to stay plain whole numbers from 0 to 65535.
            writer.WriteAttributeString(m_csEnabled, powerPolicy.InactivityDefinition.MonitorDisk.ToString());
            writer.WriteAttributeString(m_csPluggedInPercentage, powerPolicy.InactivityDefinition.PluggedInDiskUsagePercentage.ToString());
            writer.WriteAttributeString(m_csBatteryPercentage, powerPolicy.InactivityDefinition.BatteryDiskUsagePercentage.ToString());
            writer.WriteAttributeString(m_csInterval, powerPolicy.InactivityDefinition.DiskUsageInterval.ToString());
            writer.WriteEndElement();

            // Cpu Usage..
            writer.WriteStartElement(m_csCpuUsage);
            writer.WriteAttributeString(m_csEnabled, powerPolicy.InactivityDefinition.MonitorCPU.ToString());
            writer.WriteAttributeString(m_csPluggedInPercentage, powerPolicy.InactivityDefinition.PluggedInCpuUsagePercentage.ToString());
            writer.WriteAttributeString(m_csBatteryPercentage, powerPolicy.InactivityDefinition.BatteryCpuUsagePercentage.ToString());
            writer.WriteAttributeString(m_csInterval, powerPolicy.InactivityDefinition.CpuUsageInterval.ToString());
            writer.WriteEndElement();

            // Network Usage
            writer.WriteStartElement(m_csNetworkUsage);
            writer.WriteAttributeString(m_csEnabled, powerPolicy.InactivityDefinition.MonitorNetwork.ToString());
            writer.WriteAttributeString(m_csPluggedInPercentage, powerPolicy.InactivityDefinition.PluggedInNetworkUsagePercentage.ToString());
            writer.WriteAttributeString(m_csBatteryPercentage, powerPolicy.InactivityDefinition.BatteryNetworkUsagePercentage.ToString());
            writer.WriteAttributeString(m_csInterval, powerPolicy.InactivityDefinition.NetworkUsageInterval.ToString());
            writer.WriteEndElement();

            // Programs Setting
            writer.WriteStartElement(m_csProgramsSetting);
            writer.WriteAttributeString(m_csEnabled, powerPolicy.InactivityDefinition.MonitorPrograms.ToString());
            // manage_monitor_power is written here and read back by the programs_setting case in
            // ReadPowerPlansFromXml.
            writer.WriteAttributeString(m_csManageMonitorPower, powerPolicy.InactivityDefinition.ManageMonitorPower.ToString());
            writer.WriteEndElement();

            writer.WriteEndElement(); // For Inactivity Defintions
        }
        #endregion

        #region WriteProgramGroups
        /// <summary>
        /// Writes one programs_group per group, with name and enabled attributes, and inside it one
        /// program element per program. Each program has an enabled attribute and its name as text
        /// content, which is the layout ReadProgramGroup walks.
        /// </summary>
        private static void WriteProgramGroups(XmlWriter writer, ProgramGroupsDef programGroupsDef)
        {
            List<ProgramGroup> list = programGroupsDef.GetVector();
            for (int i = 0; i < list.Count; ++i)
            {
                ProgramGroup group = list[i];
                // WriteAttributes...
                writer.WriteStartElement(m_csProgramsGroup);
                writer.WriteAttributeString(m_csName, group.GroupName);
                // Enabled is written with bool.ToString, and ReadProgramGroup lower-cases it
                // before calling XmlConvert.ToBoolean.
                writer.WriteAttributeString(m_csEnabled, group.Enabled.ToString());

                for (int j = 0; j < group.Programs.Count; j++)
                {
                    ProgramEnabled program = group.Programs[j];
                    // WriteAttributes...
                    writer.WriteStartElement(m_csProgram);
                    writer.WriteAttributeString(m_csEnabled, program.Enabled.ToString());
                    // The program name becomes the element's text. ReadProgramGroup takes it from
                    // the node right after the program start tag.
                    writer.WriteValue(program.ProgramName.ToString());
                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
            }

        }
        #endregion

        #region CheckAndAddPlanIfRequired
        /// <summary>
        /// Import step for a plan. While the name is already taken, the plan is compared with the
        /// existing one under that name. An equal plan is not added, and a different one is renamed
        /// from its original name with a growing suffix. A name equal to the localized old-plan tag
        /// ends the import when taken, and goes to AddOldPowerPlan when free. Example: "Office"
        /// taken and different is tried as "Office - 1", then as "Office - 2".
        /// </summary>
        private static void CheckAndAddPlanIfRequired(CPowerPlan powerPlan,
            PowerSaveServerConfiguration powerSaveSettings)
        {
            int index = 0;
            // Starts true, so a plan whose name is free is added. It is cleared only when an equal
            // plan is found.
            bool isChanged = true;
            string prefix = powerPlan.PowerPlanName;
            string name = powerPlan.PowerPlanName;
            while (powerSaveSettings.PowerPlansNameToValue.ContainsKey(prefix))
            {
                // name should not be imported
                if (prefix.Equals(PowerSaveResourceMgr.GetString("tag_ppced_OldPowerPlan"), StringComparison.CurrentCultureIgnoreCase))
                {
                    return;
                }                

                CPowerPlan filePowerPlan = powerSaveSettings.PowerPlansNameToValue[prefix];

                // The existing plan's id is copied onto the incoming plan before Equals runs, so
                // the comparison is made with matching ids.
                powerPlan.PowerPlanId = filePowerPlan.PowerPlanId;
                if (filePowerPlan.Equals(powerPlan))
                {
                    isChanged = false;
                    break;
                }
                else
                {
                    // Each suffix is built from the original name. The second attempt is "Office -
                    // 2", not "Office - 1 - 2".
                    prefix = name;
                    ++index;
                    prefix = prefix + " - " + index.ToString();
                    powerPlan.PowerPlanName = prefix;
                }
            }
            if (isChanged)
            {
                // Reached with the tag name only when that name was not taken, because a taken tag
                // name returns inside the loop.
                if (prefix.Equals(PowerSaveResourceMgr.GetString("tag_ppced_OldPowerPlan"), StringComparison.CurrentCultureIgnoreCase))
                {
                    powerSaveSettings.AddOldPowerPlan(powerPlan);
                }
                else
                {
                    powerSaveSettings.AddPowerPlan(powerPlan);
                }
                // Records the name the plan was finally stored under, including any suffix.
                powerSaveSettings.m_strImportedPowerPlanName = powerPlan.PowerPlanName;
            }
        }

        #endregion

        #region CheckAndAddPolicyIfRequired
        /// <summary>
        /// Import step for a policy, read before its plan is stored. A taken name is compared with
        /// the existing policy. An equal policy is dropped, and a different one is renamed with a "
        /// - n" suffix built from the original name. Schedule events in the plan that used the
        /// original name are pointed at the new name. A name matching the localized old-policy tag
        /// ends the import when taken.
        /// </summary>
        private static void CheckAndAddPolicyIfRequired(CPowerPolicy powerPolicy, CPowerPlan powerPlan, PowerSaveServerConfiguration powerSaveSettings)
        {
            int index = 0;
            // Becomes true only after at least one rename. The plan's events are rewritten only in
            // that case.
            bool isChanged = false;

            // Cleared when an equal existing policy is found. Such a policy is neither stored nor
            // listed as imported.
            bool bSaveAndAddPolicy = true;
            string prefix = powerPolicy.PowerPolicyName;
            string name = powerPolicy.PowerPolicyName;
            while (powerSaveSettings.PowerPolicyNameToValue.ContainsKey(prefix))
            {
                // name should not be imported
                if (prefix.Equals(PowerSaveResourceMgr.GetString("tag_ppced_OldPowerPolicy"), StringComparison.CurrentCultureIgnoreCase))
                {
                    return;
                }

                CPowerPolicy item = powerSaveSettings.PowerPolicyNameToValue[prefix];

                // An equal policy already exists, so the plan's events can keep the original name
                // and still resolve to it.
                if (item.Equals(powerPolicy))
                {
                    bSaveAndAddPolicy = false;
                    break;
                }
                else
                {

                    isChanged = true;
                    prefix = name;
                    ++index;
                    prefix = prefix + " - " + index.ToString();
                    powerPolicy.PowerPolicyName = prefix;
                }
            }
            if (isChanged)
            {

                //if we are saving with a different name, we also need to change the plan
                List<ScheduleEvent> eventList = powerPlan.ScheduleEvents;
                // Only events whose policy name exactly matches the original name,
                // case-sensitively, are changed. Writing each element back into the list keeps the
                // change whether ScheduleEvent is a value type or a reference type.
                for (int i = 0; i < eventList.Count; i++)
                {
                    ScheduleEvent str = eventList[i];
                    if (str.PolicyName.Equals(name))
                    {
                        str.PolicyName = prefix;
                        eventList[i] = str;
                    }
                }
                powerPlan.ScheduleEvents = eventList;
                powerPolicy.PowerPolicyName = prefix;


            }
            if (bSaveAndAddPolicy)
            {
                // The imported-name list is created on first use, so it stays null until a policy
                // is actually imported.
                if (powerSaveSettings.m_importedPowerPolicyList == null)
                {
                    powerSaveSettings.m_importedPowerPolicyList = new List<string>();
                }

                powerSaveSettings.m_importedPowerPolicyList.Add(powerPolicy.PowerPolicyName);
                // The loop has already moved the name past every taken one, so this Add does not
                // hit a duplicate key.
                powerSaveSettings.PowerPolicyNameToValue.Add(powerPolicy.PowerPolicyName, powerPolicy);
            }
        }

        #endregion
        #region ReadProgramGroup
        /// <summary>
        /// Reads the next programs_group and returns it, leaving the reader on its end tag. At the
        /// groups end tag it returns null, so calling it until null consumes the whole groups
        /// block.
        /// </summary>
        private static ProgramGroup ReadProgramGroup(ref XmlReader reader)
        {            
            // Stays null until a programs_group start tag is found. That branch always returns, so
            // the final return yields null.
            ProgramGroup programGroup = null;
            while (reader.Read())
            {
                // Text and program nodes outside a programs_group are read past until a group
                // start or the groups end tag appears.
                if (reader.NodeType == XmlNodeType.Element && reader.Name == m_csProgramsGroup)
                {
                    reader.MoveToAttribute(m_csName);
                    string name = reader.Value;
                    reader.MoveToAttribute(m_csEnabled);
                    // XmlConvert.ToBoolean needs lower-case text, so the "True" or "False" written
                    // by WriteProgramGroups is lower-cased first.
                    bool enable = XmlConvert.ToBoolean(reader.Value.ToLower());
                    programGroup = new ProgramGroup(name, enable);

                    // Moving back from the attribute to the element is needed so that
                    // IsEmptyElement describes the programs_group element itself.
                    reader.MoveToElement();
                    if (!reader.IsEmptyElement)
                    {
                        // Moves to the group's first child, or to its end tag when it has no
                        // content.
                        reader.Read();

                        // The inner loop stops at the next programs_group or groups name. The
                        // group is then returned to the caller.
                        if (reader.NodeType == XmlNodeType.EndElement || reader.Name != m_csProgramsGroup)
                        {
                            // Each program is read as start tag, text, end tag. The loop stops on
                            // the programs_group end tag, leaving the reader there for the next
                            // call. Any other element is read past.
                            while (reader.Name != m_csProgramsGroup && reader.Name != m_csGroups)
                            {
                                // Program end tags are stepped over so that the name checks look
                                // at the next real node.
                                if (reader.NodeType == XmlNodeType.EndElement)
                                {
                                    reader.Read();
                                    continue;
                                }
                                else if (reader.NodeType == XmlNodeType.Element && reader.Name == m_csProgram)
                                {

                                    reader.MoveToAttribute(m_csEnabled);
                                    // A program without an enabled attribute leaves the reader on
                                    // the element, whose empty Value makes XmlConvert.ToBoolean
                                    // throw.
                                    bool enableProgram = XmlConvert.ToBoolean(reader.Value.ToLower());

                                    // For an element such as a program with text C:\tools\app.exe,
                                    // this Read lands on the text node, whose Value is that path.
                                    reader.Read(); // Read Element Content
                                    string path = reader.Value;
                                    ProgramEnabled program = new ProgramEnabled(path, enableProgram);
                                    if (programGroup != null)
                                    {
                                        programGroup.Programs.Add(program);
                                    }
                                }
                                // Advances past the text node, normally onto the program end tag,
                                // which the next pass steps over.
                                reader.Read();
                            }
                        }
                    }
                    // Returns the filled group with the reader on its end tag. The next call's
                    // first Read then moves to the following sibling.
                    return programGroup;
                }
                else if (reader.NodeType == XmlNodeType.EndElement && reader.Name == m_csGroups)
                {
                    break;
                }
            }
            return programGroup;
        }
        #endregion

        #region ReadFloatValueAttribute 
        private static float ReadFloatValueAttribute(XmlReader reader, CultureInfo culture)
        {
            // The reader stays where it is if value is missing, so the conversion then sees that
            // node's Value. For an element node that is an empty string, which Convert.ToSingle
            // rejects.
            reader.MoveToAttribute(m_csValue);
            // Parsed with the given culture. Under a culture that uses a decimal comma, "0,07"
            // reads as 0.07.
            float value = Convert.ToSingle(reader.Value, culture);
            return value;
        }
        #endregion

        #region ReadIntValueAttribute
        private static int ReadIntValueAttribute(XmlReader reader, CultureInfo culture)
        {
            reader.MoveToAttribute(m_csValue);
            // Convert.ToInt32 uses the culture's number format and throws for text outside the int
            // range.
            int value = Convert.ToInt32(reader.Value, culture);
            return value;
        }
        #endregion

        #region ReadUIntValueAttribute
        private static uint ReadUIntValueAttribute(XmlReader reader, CultureInfo culture)
        {
            reader.MoveToAttribute(m_csValue);
            // Convert.ToUInt32 throws OverflowException for negative text such as "-1".
            uint value = Convert.ToUInt32(reader.Value, culture);
            return value;
        }
        #endregion
        
        #region ReadStringValueAttribute
        private static string ReadStringValueAttribute(XmlReader reader)
        {
            // If value is missing, the reader remains on the element and an empty string is
            // returned. In the profile readers that leaves an empty slot between colons.
            reader.MoveToAttribute(m_csValue);
            return reader.Value;
        }
        #endregion

        #region ReadBoolValueAttribute
        private static bool ReadBoolValueAttribute(XmlReader reader, CultureInfo culture)
        {
            reader.MoveToAttribute(m_csValue);
            // Convert.ToBoolean takes "True" or "False" in any case, the same form the writers
            // produce with bool.ToString.
            bool value = Convert.ToBoolean(reader.Value, culture);
            return value;
        }
        #endregion

        #region WriteElementWithAttributeValue

        private static void WriteElementWithAttributeValue(XmlWriter xmlWriter, string elementName, string attributeValue)
        {
            // A null value becomes an empty string, so the value attribute is always written and
            // the readers get "" rather than a missing attribute.
            if (attributeValue == null)
            {
                attributeValue = "";
            }

            xmlWriter.WriteStartElement(elementName);
            xmlWriter.WriteAttributeString(m_csValue, attributeValue);
            xmlWriter.WriteEndElement();
        }
        #endregion

        #region RestoreEnergyCostsFromXml

        // Energy Cost declarations //
        const string csEnergyCosts = "EnergyCosts";
        /// <summary>
        /// Element and attribute names for the energy cost lookup file. A Country carries Name,
        /// DataCompiled, Source and Currency, and each State carries Name and Cost.
        /// </summary>
        const string csCountry = "Country";
        const string csState = "State";
        const string csCost = "Cost";
        const string csName = "Name";
        const string csDataCompiled = "DataCompiled";
        const string csEnergySource = "Source";
        const string csCurrency = "Currency";

        /// <summary>
        /// Loads the country and state energy cost table once. If CountryToCountryDetailsList
        /// already has entries it returns at once. Otherwise it parses the lookup file into a new
        /// dictionary and assigns it. Any exception stops parsing silently, and whatever was
        /// gathered up to that point, possibly nothing, is still assigned. An empty result means a
        /// later call tries the file again.
        /// </summary>
        public static void RestoreEnergyCostsFromXml(PowerSaveServerConfiguration powerSaveSettings)
        {
            if (powerSaveSettings.CountryToCountryDetailsList.Count > 0)
            {
                return;
            }


            Dictionary<string, CountryDetails> countryToCountryDetailsList = new Dictionary<string, CountryDetails>();
            countryToCountryDetailsList.Clear();
            XmlTextReader xmlEnergyCostsReader = null;
            try
            {
                xmlEnergyCostsReader = new XmlTextReader(PowerSaveConstants.PowerSaveEnergyCostLookupXMLPath);
                // With a null XmlResolver, the reader does not fetch external DTDs or entities
                // referenced by the file.
                xmlEnergyCostsReader.XmlResolver = null;
                // Whitespace nodes are dropped, so each Read lands on an element or a meaningful
                // node.
                xmlEnergyCostsReader.WhitespaceHandling = WhitespaceHandling.None;
                string country = "";
                string state = "";
                string cost = "";

                string dataCompiled = "";
                string source = "";
                string currency = "";

                while (xmlEnergyCostsReader.Read())
                {
                    if (xmlEnergyCostsReader.NodeType != XmlNodeType.EndElement)
                    {
                        string name = xmlEnergyCostsReader.Name;

                        switch (name)
                        {
                            case csCountry:
                                // GetAttribute returns null for a missing attribute, and Trim then
                                // throws. A Country missing any of these four attributes therefore
                                // ends the whole parse through the empty catch.
                                country = xmlEnergyCostsReader.GetAttribute(csName).Trim();
                                dataCompiled = xmlEnergyCostsReader.GetAttribute(csDataCompiled).Trim();
                                source = xmlEnergyCostsReader.GetAttribute(csEnergySource).Trim();
                                currency = xmlEnergyCostsReader.GetAttribute(csCurrency).Trim();
                                break;
                            case csState:
                                state = xmlEnergyCostsReader.GetAttribute(csName).Trim();
                                // Both State attributes are required in the same way. A missing
                                // Cost ends parsing at this element.
                                cost = xmlEnergyCostsReader.GetAttribute(Obvilix.Console.MMC.PowerSaveXmlGenerator.csCost).Trim();
                                break;

                        }


                        // Checked after every non-end node, so a pair is stored as soon as a State
                        // fills state and cost under a known country. For example, Country A with
                        // states X (cost 0.1) and Y (cost 0.2) gives A mapped to {X: 0.1, Y: 0.2}.
                        if (!(string.IsNullOrEmpty(country) || string.IsNullOrEmpty(state) ||
                         string.IsNullOrEmpty(cost)))
                        {
                            if (!countryToCountryDetailsList.ContainsKey(country))
                            {
                                // DataCompiled, Source and Currency are taken from the first State
                                // stored for a country. Later States only add to
                                // RegionToEnergyCost.
                                CountryDetails countryDetailItem = new CountryDetails();
                                countryDetailItem.DataCompiled = dataCompiled;
                                countryDetailItem.DataScource = source;
                                countryDetailItem.Currency = currency;
                                countryDetailItem.RegionToEnergyCost = new Dictionary<string, string>();
                                countryDetailItem.RegionToEnergyCost.Add(state, cost);
                                countryToCountryDetailsList.Add(country, countryDetailItem);
                               
                            }
                            else
                            {
                                CountryDetails countryToEnergyCostItems = countryToCountryDetailsList[country];
                                // A repeated state name within one country makes Add throw, which
                                // silently ends parsing with the entries gathered so far.
                                countryToEnergyCostItems.RegionToEnergyCost.Add(state, cost);
                            }

                            // state and cost are cleared so the next State must supply its own.
                            // country and currency are kept, so the following States attach to the
                            // same country until a new Country element appears.
                            state = "";
                            cost = "";
                            dataCompiled = "";
                            source = "";
                        }
                    }
                }

            }
            catch 
            {
            }
            finally
            {
                if (xmlEnergyCostsReader != null)
                {
                    xmlEnergyCostsReader.Close();
                }
            }
            // Assigned even after a swallowed failure, so the configuration may receive a partial
            // or empty table.
            powerSaveSettings.CountryToCountryDetailsList = countryToCountryDetailsList;
        }
        #endregion

        #region  RestoreMacECPFromXML
        /// <summary>
        /// Reloads the Mac consumption profiles from the configured path. Both Mac dictionaries are
        /// emptied first so the load replaces their contents instead of adding to them and hitting
        /// duplicate keys. If LoadMacECPXml throws, they keep whatever was read before the failure.
        /// </summary>
        public static void RestoreMacECPFromXML(PowerSaveServerConfiguration powerSaveServerConfiguration)
        {
            powerSaveServerConfiguration.MacConsumptionProfileIdToName.Clear();
            powerSaveServerConfiguration.MacECPNamesToPowerValues.Clear();


            LoadMacECPXml(powerSaveServerConfiguration.PowerSaveMacECPFilePath, powerSaveServerConfiguration.MacConsumptionProfileIdToName, powerSaveServerConfiguration.MacECPNamesToPowerValues);
        }
        #endregion RestoreMacECPFromXML
    }
}
