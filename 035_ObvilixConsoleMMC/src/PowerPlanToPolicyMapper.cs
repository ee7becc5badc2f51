/*
 * Builds one deployable Policy for each power plan, using a default policy XML as the template and
 * a set of named power policies as the source of settings. For each plan, the template is
 * deserialized, its schedules are cleared, and one AdvancePowerEvent is added for each of the
 * plan's schedule events. Timing fields come from the schedule event, while timeout and inactivity
 * settings come from the CPowerPolicy whose key equals the event's policy name. Critical programs
 * from that power policy are merged into the policy's application control. The event note must
 * still hold the raw policy name while those lookups run, because it is only afterwards replaced
 * by a localized label and given a numeric suffix to keep it unique.
 */
namespace Obvilix.Console.MMC
{
    public sealed class PowerPlanToPolicyMapper
    {
        /// <summary>
        /// Returns policies in the order of the plan dictionary's values; the plan keys are not
        /// read. A schedule event whose PolicyName is not a key of PowerPolicyNameToValue makes the
        /// dictionary indexer throw KeyNotFoundException.
        /// </summary>
        public static System.Collections.Generic.List<Policy> MapPowerPlanToPolicy(System.Collections.Generic.Dictionary<string, CPowerPlan> PowerPlansNameToValue, System.Collections.Generic.Dictionary<string, CPowerPolicy> PowerPolicyNameToValue, string defaultPolicyXml, float defaultECPCost)
        {
            System.Collections.Generic.List<Policy> policyToDeploy = new System.Collections.Generic.List<Policy>();
            foreach (CPowerPlan powerPlan in PowerPlansNameToValue.Values)
            {
                // The template XML is deserialized inside the loop, so each plan starts from the
                // template's values instead of the previous plan's edits.
                var policy = ObjectToXmlSerializer.DeserializeXMLToObject<Policy>(defaultPolicyXml);
                // Ordinal, case-sensitive match: only the exact name "Default Power Plan" keeps
                // the template's policy name.
                if (!powerPlan.PowerPlanName.Equals("Default Power Plan"))
                {
                    policy.Name = powerPlan.PowerPlanName;
                }
                // Ticks of local time, in 100-nanosecond units since 0001-01-01.
                policy.Timestamp = System.DateTime.Now.Ticks;
                // Any schedules in the template are dropped, so the plan's events are the only
                // schedules.
                policy.PowerSchedules.Clear();

                // Zero means keep the template's cost. Otherwise the template must contain at
                // least one energy cost entry, or the index throws.
                if (defaultECPCost != 0)
                {
                    policy.EnergyCosts[0].Cost = defaultECPCost;
                }

                foreach (ScheduleEvent scheduleEvent in powerPlan.ScheduleEvents)
                {
                    AdvancePowerEvent powerEvent = new AdvancePowerEvent();
                    // Order matters: this sets Note to the policy name, which the next call uses
                    // as its dictionary key.
                    UpdateBasicEventSettings(ref powerEvent, scheduleEvent);
                    UpdateAdvancedEventSettings(ref powerEvent, PowerPolicyNameToValue);

                    bool bCriticalProgramEnabled;
                    // Uses the untranslated note as the key, so this must run before the
                    // localization below changes it.
                    System.Collections.Generic.List<CriticalProgram> criticalPrograms = GetCriticalPrograms(PowerPolicyNameToValue[powerEvent.Note], out bCriticalProgramEnabled);
                    // A power policy with no programs has its MonitorPrograms flag ignored, since
                    // the merge is skipped.
                    if (criticalPrograms.Count > 0)
                    {
                        UpdatePolicyCriticalPrograms(policy, criticalPrograms, bCriticalProgramEnabled);
                    }
                    // Only these three built-in names are swapped for localized resource strings;
                    // other notes stay as the raw policy name.
                    if (powerEvent.Note.Equals("Work Day Policy"))
                    {
                        powerEvent.Note = PowerSaveResourceMgr.GetString("tag_Note_WorkDayPolicy");
                    }
                    else if (powerEvent.Note.Equals("Evening Policy"))
                    {
                        powerEvent.Note = PowerSaveResourceMgr.GetString("tag_Note_Evening");
                    }
                    else if (powerEvent.Note.Equals("Patch Policy"))
                    {
                        powerEvent.Note = PowerSaveResourceMgr.GetString("tag_Note_Maintenance");
                    }

                    // Suffixes accumulate rather than replace. If "X" exists, the note becomes
                    // "X-1"; if "X-1" also exists, it becomes "X-1-2", not "X-2".
                    int iPostFix = 1;
                    while (IsNoteNameExists(policy, powerEvent.Note))
                    {
                        powerEvent.Note += ("-" + iPostFix);
                        ++iPostFix;
                    }

                    policy.PowerSchedules.Add(powerEvent);
                }
                policyToDeploy.Add(policy);
            }
            return policyToDeploy;
        }


        /// <summary>
        /// Copies the schedule event's timing fields and sets Note to the raw policy name, which
        /// later steps rely on as a lookup key.
        /// </summary>
        private static void UpdateBasicEventSettings(ref AdvancePowerEvent powerEvent, ScheduleEvent Event)
        {
            powerEvent.Note = Event.PolicyName;
            powerEvent.StartTime = GetStartTime(Event.StartTime);
            powerEvent.Wakeup = Event.Wakeup;
            powerEvent.EventType = PowerEventType.Event_Advanced;
            powerEvent.Weekdays = GetWeekDays(Event.WeekDays);
        }

        /// <summary>
        /// Converts a timeout to minutes when it is given in hours, e.g. 2 hours gives 120. Minute
        /// values pass through unchanged apart from the cast to int.
        /// </summary>
        private static int GetTimeInMinutes(bool bInHours, uint time)
        {
            int timeInMinutes = (int)time;
            if (bInHours)
            {
                timeInMinutes *= 60;
            }
            return timeInMinutes;
        }

        /// <summary>
        /// Any state other than the three listed cases falls back to State_Off through the initial
        /// value.
        /// </summary>
        private static ComputerState GetPowerOffAction(EPoweroffState powerOffState)
        {
            ComputerState powerOffAction = ComputerState.State_Off;
            switch (powerOffState)
            {
                case EPoweroffState.EPoweroffState_Standby:
                    powerOffAction = ComputerState.State_StandBy;
                    break;
                case EPoweroffState.EPoweroffState_Hibernate:
                    powerOffAction = ComputerState.State_Hibernet;
                    break;
                case EPoweroffState.EPoweroffState_Shutdown:
                    powerOffAction = ComputerState.State_Off;
                    break;
            }
            return powerOffAction;
        }


        /// <summary>
        /// Looks up the power policy by powerEvent.Note, so it must run before Note is localized or
        /// suffixed. The percentages and intervals are cast to int with no range check.
        /// </summary>
        private static void UpdateAdvancedEventSettings(ref AdvancePowerEvent powerEvent, System.Collections.Generic.Dictionary<string, CPowerPolicy> PowerPolicyNameToValue)
        {

            var powerPolicy = PowerPolicyNameToValue[powerEvent.Note];

            powerEvent.MonitorAfterKeyboardMouse = powerPolicy.ConfigAction.MonitorAfterKBorMouse;

            powerEvent.TimeoutActions.MonitorOffSetting.Enabled = powerPolicy.ConfigAction.MonitoroffEnabled;
            powerEvent.TimeoutActions.MonitorOffSetting.PluggedTimeout = GetTimeInMinutes(powerPolicy.ConfigAction.PluggedInMonitoroffTimeoutInHours, powerPolicy.ConfigAction.PluggedInMonitoroffTimeout);
            powerEvent.TimeoutActions.MonitorOffSetting.BatteryTimeout = GetTimeInMinutes(powerPolicy.ConfigAction.BatteryMonitoroffTimeoutInHours, powerPolicy.ConfigAction.BatteryMonitoroffTimeout);


            powerEvent.TimeoutActions.DiskOffSetting.Enabled = powerPolicy.ConfigAction.TurnOffHDDEnabled;
            powerEvent.TimeoutActions.DiskOffSetting.PluggedTimeout = GetTimeInMinutes(powerPolicy.ConfigAction.PluggedInTurnOffHDDTimeoutInHours, powerPolicy.ConfigAction.PluggedInTurnOffHDDTimeout);
            powerEvent.TimeoutActions.DiskOffSetting.BatteryTimeout = GetTimeInMinutes(powerPolicy.ConfigAction.BatteryTurnOffHDDTimeoutInHours, powerPolicy.ConfigAction.BatteryTurnOffHDDTimeout);

            powerEvent.TimeoutActions.PowerOffSetting.Enabled = powerPolicy.ConfigAction.PoweroffEnabled;
            powerEvent.TimeoutActions.PowerOffSetting.PluggedTimeout = GetTimeInMinutes(powerPolicy.ConfigAction.PluggedInPoweroffTimeoutInHours, powerPolicy.ConfigAction.PluggedInPoweroffTimeout);
            powerEvent.TimeoutActions.PowerOffSetting.BatteryTimeout = GetTimeInMinutes(powerPolicy.ConfigAction.BatteryPoweroffTimeoutInHours, powerPolicy.ConfigAction.BatteryPoweroffTimeout);
            powerEvent.TimeoutActions.PowerOffSetting.PowerOffAction = GetPowerOffAction(powerPolicy.ConfigAction.PoweroffState);
            powerEvent.TimeoutActions.PowerOffSetting.DefaultEnabled = powerPolicy.ConfigAction.ShutdownDefaultEnabled;

            powerEvent.InactivityDefinitions.DiskUsageSetting.Enabled = powerPolicy.InactivityDefinition.MonitorDisk;
            powerEvent.InactivityDefinitions.DiskUsageSetting.PluggedPercentage = (int)powerPolicy.InactivityDefinition.PluggedInDiskUsagePercentage;
            powerEvent.InactivityDefinitions.DiskUsageSetting.BatteryPercentage = (int)powerPolicy.InactivityDefinition.BatteryDiskUsagePercentage;
            powerEvent.InactivityDefinitions.DiskUsageSetting.Interval = (int)powerPolicy.InactivityDefinition.DiskUsageInterval;


            powerEvent.InactivityDefinitions.CpuUsageSetting.Enabled = powerPolicy.InactivityDefinition.MonitorCPU;
            powerEvent.InactivityDefinitions.CpuUsageSetting.PluggedPercentage = (int)powerPolicy.InactivityDefinition.PluggedInCpuUsagePercentage;
            powerEvent.InactivityDefinitions.CpuUsageSetting.BatteryPercentage = (int)powerPolicy.InactivityDefinition.BatteryCpuUsagePercentage;
            powerEvent.InactivityDefinitions.CpuUsageSetting.Interval = (int)powerPolicy.InactivityDefinition.CpuUsageInterval;


            powerEvent.InactivityDefinitions.NetworkUsageSetting.Enabled = powerPolicy.InactivityDefinition.MonitorNetwork;
            powerEvent.InactivityDefinitions.NetworkUsageSetting.PluggedPercentage = (int)powerPolicy.InactivityDefinition.PluggedInNetworkUsagePercentage;
            powerEvent.InactivityDefinitions.NetworkUsageSetting.BatteryPercentage = (int)powerPolicy.InactivityDefinition.BatteryNetworkUsagePercentage;
            powerEvent.InactivityDefinitions.NetworkUsageSetting.Interval = (int)powerPolicy.InactivityDefinition.NetworkUsageInterval;
        }

        /// <summary>
        /// Normalizes 24-hour input to 12-hour form, then parses it with DateTime.Parse under the
        /// current culture and re-formats it as 24-hour "HH:mm:ss". It then reads that as a
        /// TimeSpan and returns minutes since midnight. Example: "18:30" becomes "06:30 PM", then
        /// "18:30:00", then 1110.
        /// </summary>
        private static int GetStartTime(string strStartTime)
        {
            strStartTime = ChangeTimeFormat(strStartTime);
            // Upper-casing lets lower-case am or pm markers that were passed through unchanged
            // reach DateTime.Parse as AM or PM.
            strStartTime = strStartTime.ToUpper();
            strStartTime = System.DateTime.Parse(strStartTime).ToString("HH:mm:ss");

            System.TimeSpan tSpan = default(System.TimeSpan);
            // If TryParse fails, tSpan stays at its default of zero, so the start time becomes 0
            // minutes instead of an error.
            System.TimeSpan.TryParse(strStartTime, out tSpan);

            int startTimeMinutes = (int)tSpan.TotalMinutes;

            return startTimeMinutes;
        }

        /// <summary>
        /// Any string containing an a or p letter is assumed to already be 12-hour and is returned
        /// untouched.
        /// </summary>
        private static string ChangeTimeFormat(string time)
        {
            string strChangedTime = time;
            if (time.Contains("a") ||
                time.Contains("A") ||
                time.Contains("p") ||
                time.Contains("P"))
            {
                //As it is in 12 hrs format
                return strChangedTime;
            }

            // Expects two-digit hours at positions 0–1 and minutes at 3–4, as in "09:05". A
            // shorter form such as "9:05" reads the wrong characters or throws.
            int hours = System.Int32.Parse(time.Substring(0, 2));
            int minutes = System.Int32.Parse(time.Substring(3, 2));

            string strAMPM = "AM";
            // "13:45" becomes "01:45 PM". "12:10" keeps hour 12 but is marked PM, and hours below
            // 12 are marked AM.
            if (hours > 12)
            {
                hours -= 12;
                strAMPM = "PM";
            }
            else if (hours == 12)
            {
                strAMPM = "PM";
            }

            strChangedTime = hours.ToString().PadLeft(2, '0') + ":" + minutes.ToString().PadLeft(2, '0') + ' ' + strAMPM;
            return strChangedTime;
        }

        /// <summary>
        /// Sets bit i when the digit i appears anywhere in the string, so "1,3,5" gives 2 + 8 + 32
        /// = 42. Because this is a substring test, "10" would set both bit 0 and bit 1.
        /// </summary>
        private static int GetWeekDays(string strWeekDays)
        {
            int weekdays = 0;
            for (int i = 0; i <= 6; i++)
            {
                // In the false branch, weekdays is ORed with itself, which leaves it unchanged.
                weekdays |= strWeekDays.Contains(i.ToString()) ? (int)System.Math.Pow(2, i) : weekdays;
            }

            return weekdays;
        }

        /// <summary>
        /// Flattens the programs of all program groups into one list, and each entry carries the
        /// policy-wide ManageMonitorPower value. The same name appearing in two groups yields two
        /// entries, which the later merge resolves by name.
        /// </summary>
        private static System.Collections.Generic.List<CriticalProgram> GetCriticalPrograms(CPowerPolicy powerPolicy, out bool bCriticalProgramEnabled)
        {
            System.Collections.Generic.List<CriticalProgram> criticalPrograms = new System.Collections.Generic.List<CriticalProgram>();
            bCriticalProgramEnabled = powerPolicy.InactivityDefinition.MonitorPrograms;
            bool ManageMonitorPower = powerPolicy.InactivityDefinition.ManageMonitorPower;

            foreach (ProgramGroup programGroup in powerPolicy.InactivityDefinition.ProgramGroupsDef.ProgramGroups)
            {
                foreach (ProgramEnabled programEnabled in programGroup.Programs)
                {
                    CriticalProgram criticalProgram = new CriticalProgram();
                    criticalProgram.Enabled = programEnabled.Enabled;
                    criticalProgram.Name = programEnabled.ProgramName;
                    criticalProgram.PowerManageOnMonitor = ManageMonitorPower;
                    criticalPrograms.Add(criticalProgram);
                }
            }
            return criticalPrograms;
        }

        /// <summary>
        /// Exact, case-sensitive comparison against the notes of the events already added to this
        /// policy.
        /// </summary>
        private static bool IsNoteNameExists(Policy policy, string note)
        {
            bool bExists = false;
            foreach (var powerEvent in policy.PowerSchedules)
            {
                if (powerEvent.Note.Equals(note))
                {
                    bExists = true;
                    break;
                }
            }
            return bExists;
        }

        /// <summary>
        /// Merges in one direction only. The policy-level enable flag and each existing program's
        /// Enabled flag can be turned on by a later event but never turned off.
        /// </summary>
        private static void UpdatePolicyCriticalPrograms(Policy policy, System.Collections.Generic.List<CriticalProgram> criticalPrograms, bool bCriticalProgramEnabled)
        {
            if (!policy.ConfigurationSettings.ApplicationControl.CriticalProgramsEnabled)
            {

                policy.ConfigurationSettings.ApplicationControl.CriticalProgramsEnabled = bCriticalProgramEnabled;
            }

            foreach (CriticalProgram criticalProgram in criticalPrograms)
            {
                CriticalProgram prog = null;

                foreach (CriticalProgram cpEnabled in policy.ConfigurationSettings.ApplicationControl.CriticalPrograms)
                {
                    // Programs are matched by exact, case-sensitive name, so differing case yields
                    // separate entries.
                    if (cpEnabled.Name.Equals(criticalProgram.Name))
                    {
                        prog = cpEnabled;
                        break;
                    }
                }

                if (prog != null)
                {
                    if (!prog.Enabled) 
                    {
                        prog.Enabled = criticalProgram.Enabled;
                    }
                }
                else
                {
                    // The CriticalProgram object built in GetCriticalPrograms is added itself, so
                    // later merges that flip Enabled on change this same instance.
                    policy.ConfigurationSettings.ApplicationControl.CriticalPrograms.Add(criticalProgram);
                }
            }
        }
    }
}
