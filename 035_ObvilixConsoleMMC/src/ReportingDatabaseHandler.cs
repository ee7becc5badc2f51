// Power Save's own tables in the reporting database (ObvilixCoreReporting): policies, energy
// consumption profiles, power costs, per-workstation state and the half-hour savings and
// consumption summaries. The tables are made by the script PowerSaveReportingTables.sql, embedded
// in this assembly.
//
// For PowerSaveLoadin.InitReportingDatabase (server side):
//     new ReportingDatabaseHandler(ownerServer.RDBConnectionString).InitializePowerSaveTables();
// creates the tables when missing and adds the "Default" policy (from the DefaultPsConfig
// resource), the "Default Consumption Profile" (ECP id 0) and the default power cost (id 1).
// Migration: GetMigrationNotDoneWorkstations lists the workstations of tbl_Workstations whose
// savings have not yet been built from their history; InsertOrUpdateWorkstationStatus adds a
// workstation's Power Save row, and InsertOrUpdateWorkstationSavingsAndConsumption marks it done.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Text;
using Obvilix.Console.Common;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// Stores and reads Power Save data in the reporting database through ADO.NET, with no state
    /// shared between calls except the connection string. Each public method opens its own
    /// connection through Open and disposes it before returning. Methods that write several related
    /// rows run them in one transaction. Policies are kept as serialized XML under a name,
    /// consumption profiles are found by their ECP id (separate from the database ProfileId), and
    /// workstations are linked to tbl_Workstations by guid. Queries over lists of workstations go
    /// through ForEachRow, and the two summary tables are read through shared select strings whose
    /// column order ReadRecord relies on. InitializePowerSaveTables has to run before the other
    /// methods on a new database, because they all query the Power Save tables.
    /// </summary>
    class ReportingDatabaseHandler
    {
        #region Private Members

        /// <summary>
        /// Name of the policy that DeletePolicy refuses to delete and to which it moves
        /// workstations; GetInfoForAllWorkstations also reports it for a workstation whose policy
        /// row is gone.
        /// </summary>
        private const string DefaultPolicyName = "Default";
        /// <summary>
        /// The profile with this name is the only one that keeps ECP id 0 when saved. Other code
        /// finds the default profile by ECPId = 0, not by this name.
        /// </summary>
        private const string DefaultConsumptionProfileName = "Default Consumption Profile";
        /// <summary>
        /// SQL Server takes at most 2100 parameters in one command.
        /// </summary>
        private const int MaxIdsPerCommand = 1000;

        /// <summary>
        /// Read by Open for every call; a connection is opened per operation and is not kept
        /// between calls.
        /// </summary>
        private string m_connectionString;
        private Tracing m_tracer = new Tracing("Power Save", "ReportingDatabaseHandler");

        #endregion

        #region Public Constructors

        /// <summary>
        /// Only stores the connection string, so a bad string shows up on the first call that opens
        /// a connection, not here.
        /// </summary>
        public ReportingDatabaseHandler(string rdbConnectionString)
        {
            m_connectionString = rdbConnectionString;
        }

        #endregion

        #region Initialization

        /// <summary>
        /// Runs the embedded schema script when the Power Save tables are missing, then adds the
        /// default policy, consumption profile and power cost when they are absent.
        /// </summary>
        public void InitializePowerSaveTables()
        {
            // One connection serves the existence check, the script batches and the power cost
            // insert; the default profile and policy below open their own connections.
            using (SqlConnection conn = Open())
            {
                // Only tbl_ps_Policies is checked, so the whole script runs only when that one
                // table is missing.
                SqlCommand check = new SqlCommand("SELECT COUNT(*) FROM sys.tables WHERE name = @TableName", conn);
                check.Parameters.AddWithValue("@TableName", "tbl_ps_Policies");
                // COUNT(*) comes back as an int, so the cast to int is valid here.
                if ((int)check.ExecuteScalar() == 0)
                {
                    string script;
                    // The resource name is the default namespace followed by the script file name.
                    // If the resource is missing, the null stream makes the StreamReader
                    // constructor throw before any SQL runs.
                    using (Stream s = typeof(ReportingDatabaseHandler).Assembly.GetManifestResourceStream("Obvilix.Console.MMC.PowerSaveReportingTables.sql"))
                    using (StreamReader sr = new StreamReader(s))
                    {
                        script = sr.ReadToEnd();
                    }
                    // Batches are separated by GO lines, as SQL Server tools write them.
                    foreach (string batch in script.Split(new string[] { "\nGO" }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        // Splitting on "\nGO" can leave pieces that are only whitespace, such as
                        // the line break after the last GO. Those are skipped because an empty
                        // command text cannot be run. For example, "CREATE TABLE A
                        // ...\r\nGO\r\nCREATE TABLE B ..." runs as two commands.
                        if (batch.Trim().Length > 0)
                        {
                            new SqlCommand(batch, conn).ExecuteNonQuery();
                        }
                    }
                }

                // The cost row is added only when tbl_ps_PowerCosts is completely empty, so
                // running this again does not add another row. The price comes from the default of
                // a new CostTimeSlot.
                SqlCommand cost = new SqlCommand("IF NOT EXISTS (SELECT * FROM tbl_ps_PowerCosts) INSERT INTO tbl_ps_PowerCosts (Cost) VALUES (@Cost)", conn);
                cost.Parameters.AddWithValue("@Cost", new CostTimeSlot().PowerCost);
                cost.ExecuteNonQuery();
            }

            // The profile is created with only its name and ECP id set, so its wattages are
            // whatever a new ConsumptionProfile holds by default. The default name is what lets
            // InsertOrUpdateConsumptionProfile keep ECP id 0 instead of assigning a new one.
            if (GetConsumptionProfile(DefaultConsumptionProfileName) == null)
            {
                ConsumptionProfile profile = new ConsumptionProfile();
                profile.Name = DefaultConsumptionProfileName;
                profile.ECPId = 0;
                InsertOrUpdateConsumptionProfile(profile);
            }
            // GetPolicyIdFromName returns 0 for a missing name, so 0 here means the policy does
            // not exist yet.
            if (GetPolicyIdFromName(DefaultPolicyName) == 0)
            {
                // The default policy is the one of the default configuration resource.
                string defaultConfig = (string)PowerSaveResourceMgr.GetObject("DefaultPsConfig");
                // Only the Policy part of the deserialized configuration is kept. Its name is
                // replaced, so the row is always stored under DefaultPolicyName whatever the
                // resource says.
                Policy policy = ObjectToXmlSerializer.DeserializeXMLToObject<PowerSaveConfigSettings>(defaultConfig).Policy;
                policy.Name = DefaultPolicyName;
                policy.Timestamp = DateTime.Now.Ticks;
                // Saving through InsertOrUpdatePolicySettings also resolves the power cost ids of
                // the policy's energy costs against tbl_ps_PowerCosts.
                InsertOrUpdatePolicySettings(policy);
            }
        }

        /// <summary>
        /// The id of the core server the reporting database records, or an empty string.
        /// </summary>
        public string GetServerID()
        {
            using (SqlConnection conn = Open())
            {
                // TOP 1 has no ORDER BY, so with several core server rows the value is whichever
                // row SQL Server returns first.
                object id = new SqlCommand("SELECT TOP 1 ServerId FROM tbl_CoreServers", conn).ExecuteScalar();
                return (id == null || id == DBNull.Value) ? string.Empty : id.ToString();
            }
        }

        #endregion

        #region Policies

        /// <summary>
        /// Returns null when no policy has that id.
        /// </summary>
        public Policy GetPolicy(int policyId)
        {
            using (SqlConnection conn = Open())
            {
                SqlCommand cmd = new SqlCommand("SELECT PolicyId, PolicySettings FROM tbl_ps_Policies WHERE PolicyId = @PolicyId", conn);
                cmd.Parameters.AddWithValue("@PolicyId", policyId);
                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    // Only the first matching row is read; the PolicyId match gives at most one
                    // row when ids are unique.
                    return reader.Read() ? ReadPolicy(reader) : null;
                }
            }
        }

        /// <summary>
        /// Same result as GetPolicy, including null for an unknown id.
        /// </summary>
        public Policy GetPolicySettings(int policyId)
        {
            return GetPolicy(policyId);
        }

        /// <summary>
        /// Returns 0 when no policy has that name.
        /// </summary>
        public int GetPolicyIdFromName(string policyName)
        {
            using (SqlConnection conn = Open())
            {
                SqlCommand cmd = new SqlCommand("SELECT PolicyId FROM tbl_ps_Policies WHERE PolicyName = @PolicyName", conn);
                // A null name is sent as an empty string, so it matches only a policy whose name
                // is empty, if one exists.
                cmd.Parameters.AddWithValue("@PolicyName", policyName ?? string.Empty);
                object id = cmd.ExecuteScalar();
                // ExecuteScalar gives null when no row matches and DBNull when the column is NULL;
                // both become 0. Callers therefore treat 0 as "no such policy".
                return (id == null || id == DBNull.Value) ? 0 : (int)id;
            }
        }

        public Dictionary<string, Policy> GetAllPolicy()
        {
            Dictionary<string, Policy> policies = new Dictionary<string, Policy>();
            using (SqlConnection conn = Open())
            {
                // Rows are read in PolicyId order. When two rows deserialize to the same Name, the
                // one with the higher id ends up in the dictionary.
                SqlCommand cmd = new SqlCommand("SELECT PolicyId, PolicySettings FROM tbl_ps_Policies ORDER BY PolicyId", conn);
                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        Policy policy = ReadPolicy(reader);
                        // The key is the Name inside the stored XML, not the PolicyName column;
                        // RenamePolicy and InsertOrUpdatePolicySettings write both so that they
                        // match.
                        policies[policy.Name] = policy;
                    }
                }
            }
            return policies;
        }

        /// <summary>
        /// Saves the policy under its name (a new row when the name is new) and returns its id. Each
        /// energy cost gets the id of its price in tbl_ps_PowerCosts.
        /// </summary>
        public int InsertOrUpdatePolicySettings(Policy policy)
        {
            using (SqlConnection conn = Open())
            using (SqlTransaction tran = conn.BeginTransaction())
            {
                // Cost ids are resolved before the policy is serialized, so the stored XML refers
                // to tbl_ps_PowerCosts rows that exist.
                foreach (EnergyCostEvent costEvent in policy.EnergyCosts)
                {
                    // The event's current id is kept only if that row still has exactly the same
                    // price; otherwise a new price row is added and its identity is used. For
                    // example, id 1 with cost 0.15 stays 1 when row 1 holds 0.15. If row 1 holds
                    // 0.12, a new row is inserted and the event gets its id, say 5. Price rows are
                    // never updated, so older summaries keep pointing at their original price.
                    SqlCommand costCmd = new SqlCommand(
                        "SELECT @Id = PowerCostId FROM tbl_ps_PowerCosts WHERE PowerCostId = @Id AND Cost = @Cost; " +
                        "IF @@ROWCOUNT = 0 BEGIN INSERT INTO tbl_ps_PowerCosts (Cost) VALUES (@Cost); SET @Id = SCOPE_IDENTITY() END; SELECT @Id", conn, tran);
                    costCmd.Parameters.AddWithValue("@Id", costEvent.PowerCostId);
                    costCmd.Parameters.AddWithValue("@Cost", costEvent.Cost);
                    // SCOPE_IDENTITY is numeric and the existing id is an int, so Convert.ToInt32
                    // handles both cases.
                    costEvent.PowerCostId = Convert.ToInt32(costCmd.ExecuteScalar());
                }

                SqlCommand idCmd = new SqlCommand("SELECT PolicyId FROM tbl_ps_Policies WHERE PolicyName = @PolicyName", conn, tran);
                idCmd.Parameters.AddWithValue("@PolicyName", policy.Name);
                object id = idCmd.ExecuteScalar();
                // ExecuteScalar returns null when no policy has the name. The row is then inserted
                // with empty settings first, because the settings can only be serialized once the
                // new id is known.
                if (id == null)
                {
                    SqlCommand insert = new SqlCommand("INSERT INTO tbl_ps_Policies (PolicyName, PolicySettings) VALUES (@PolicyName, ''); SELECT CAST(SCOPE_IDENTITY() AS int)", conn, tran);
                    insert.Parameters.AddWithValue("@PolicyName", policy.Name);
                    id = insert.ExecuteScalar();
                }
                // Setting Id before serializing means the settings written below belong to the row
                // found or created under this name. For CopyPolicy that replaces the source
                // policy's id.
                policy.Id = (int)id;

                // When the name already exists, only the settings are replaced; the PolicyId
                // stays, so workstations assigned to it keep their policy.
                SqlCommand update = new SqlCommand("UPDATE tbl_ps_Policies SET PolicySettings = @PolicySettings WHERE PolicyId = @PolicyId", conn, tran);
                update.Parameters.AddWithValue("@PolicySettings", ObjectToXmlSerializer.SerializeObjectToXML(policy));
                update.Parameters.AddWithValue("@PolicyId", policy.Id);
                update.ExecuteNonQuery();
                // If any statement above throws, Commit is never reached. Disposing the
                // transaction then rolls back both the price rows and the policy row.
                tran.Commit();
            }
            return policy.Id;
        }

        /// <summary>
        /// False when the policy is missing or another policy already has the new name.
        /// </summary>
        public bool RenamePolicy(int policyId, string newName)
        {
            // The policy is loaded first so its serialized settings can be rewritten with the new
            // name. Both the PolicyName column and the XML have to carry the name, because
            // GetAllPolicy keys by the XML name.
            Policy policy = GetPolicy(policyId);
            // Renaming a policy to its current name also returns false, because the name lookup
            // finds the policy itself.
            if (policy == null || GetPolicyIdFromName(newName) != 0)
            {
                return false;
            }
            policy.Name = newName;
            using (SqlConnection conn = Open())
            {
                SqlCommand cmd = new SqlCommand("UPDATE tbl_ps_Policies SET PolicyName = @PolicyName, PolicySettings = @PolicySettings WHERE PolicyId = @PolicyId", conn);
                cmd.Parameters.AddWithValue("@PolicyName", newName);
                cmd.Parameters.AddWithValue("@PolicySettings", ObjectToXmlSerializer.SerializeObjectToXML(policy));
                cmd.Parameters.AddWithValue("@PolicyId", policyId);
                return cmd.ExecuteNonQuery() > 0;
            }
        }

        /// <summary>
        /// Workstations on the deleted policy go back to the "Default" policy.
        /// </summary>
        public bool DeletePolicy(int policyId)
        {
            // If the default policy itself is missing, this is 0, and workstations of the deleted
            // policy are set to PolicyId 0.
            int defaultPolicyId = GetPolicyIdFromName(DefaultPolicyName);
            if (policyId == defaultPolicyId)
            {
                return false;
            }
            using (SqlConnection conn = Open())
            {
                // Workstations are moved to the default policy before the policy row is deleted,
                // in one batch, so no workstation row is left pointing at the deleted id.
                SqlCommand cmd = new SqlCommand("UPDATE tbl_ps_Workstations SET PolicyId = @DefaultPolicyId WHERE PolicyId = @PolicyId; " +
                    "DELETE FROM tbl_ps_Policies WHERE PolicyId = @PolicyId", conn);
                cmd.Parameters.AddWithValue("@DefaultPolicyId", defaultPolicyId);
                cmd.Parameters.AddWithValue("@PolicyId", policyId);
                // ExecuteNonQuery adds up the rows changed by both statements. The result is true
                // when anything changed and the policy can no longer be read. A policy with no
                // workstations but an existing row gives 0 + 1 = 1, then GetPolicy returns null,
                // so true. An unknown id changes nothing, so false.
                return cmd.ExecuteNonQuery() > 0 && GetPolicy(policyId) == null;
            }
        }

        /// <summary>
        /// Copies the source policy's settings under the destination name, replacing the settings
        /// of a destination that exists. Returns null when the source does not exist.
        /// </summary>
        public Policy CopyPolicy(string sourcePolicyName, string destinationPolicyName)
        {
            // An unknown source name gives id 0, and GetPolicy(0) then returns null, unless some
            // row really has id 0.
            Policy policy = GetPolicy(GetPolicyIdFromName(sourcePolicyName));
            if (policy == null)
            {
                return null;
            }
            policy.Name = destinationPolicyName;
            // The copy gets a fresh tick count, so it does not carry the source's timestamp.
            policy.Timestamp = DateTime.Now.Ticks;
            // Saving by name writes a new row for a new destination name, or overwrites the
            // settings of an existing one and keeps its id. Either way the returned policy carries
            // the destination's id.
            InsertOrUpdatePolicySettings(policy);
            return policy;
        }

        /// <summary>
        /// The energy costs of the policy, or null when it does not exist.
        /// </summary>
        public List<EnergyCostEvent> GetEnergyCostEvents(int policyId)
        {
            Policy policy = GetPolicy(policyId);
            return policy == null ? null : policy.EnergyCosts;
        }

        /// <summary>
        /// Price per kWh of each power cost id.
        /// </summary>
        public Dictionary<int, float> GetPowerCostInfo()
        {
            Dictionary<int, float> costs = new Dictionary<int, float>();
            using (SqlConnection conn = Open())
            using (SqlDataReader reader = new SqlCommand("SELECT PowerCostId, Cost FROM tbl_ps_PowerCosts", conn).ExecuteReader())
            {
                while (reader.Read())
                {
                    // GetFloat needs the Cost column to be a SQL real. A power cost row that
                    // appears twice is not possible because PowerCostId is the key read here.
                    costs[reader.GetInt32(0)] = reader.GetFloat(1);
                }
            }
            return costs;
        }

        #endregion

        #region Consumption Profiles

        /// <summary>
        /// Saves the profile by its ECP id; a new profile (ECP id 0 and another name than the
        /// default's) gets the next free ECP id. Returns the saved profile with its ids.
        /// </summary>
        public ConsumptionProfile InsertOrUpdateConsumptionProfile(ConsumptionProfile profile)
        {
            using (SqlConnection conn = Open())
            {
                // A profile with ECP id 0 counts as new unless it has the default name. So saving
                // the default profile under another name moves it to a new ECP id instead of
                // renaming ECP id 0.
                if (profile.ECPId == 0 && profile.Name != DefaultConsumptionProfileName)
                {
                    // The next ECP id is the highest one plus one. For example, existing ids 0, 3
                    // and 7 give 8; an empty table gives 1.
                    profile.ECPId = Convert.ToInt32(new SqlCommand("SELECT ISNULL(MAX(ECPId), 0) + 1 FROM tbl_ps_ConsumptionProfiles", conn).ExecuteScalar());
                }
                // The row is updated by ECP id when it exists and inserted otherwise. The final
                // SELECT returns the database ProfileId in both cases, which becomes the profile's
                // Id.
                SqlCommand cmd = new SqlCommand(
                    "UPDATE tbl_ps_ConsumptionProfiles SET ProfileName = @Name, MonitorOnPowerW = @MonitorOn, MonitorStandbyPowerW = @MonitorStandby, " +
                    "ComputerOnPowerW = @ComputerOn, ComputerStandbyPowerW = @ComputerStandby WHERE ECPId = @ECPId; " +
                    "IF @@ROWCOUNT = 0 INSERT INTO tbl_ps_ConsumptionProfiles (ECPId, ProfileName, MonitorOnPowerW, MonitorStandbyPowerW, ComputerOnPowerW, ComputerStandbyPowerW) " +
                    "VALUES (@ECPId, @Name, @MonitorOn, @MonitorStandby, @ComputerOn, @ComputerStandby); " +
                    "SELECT ProfileId FROM tbl_ps_ConsumptionProfiles WHERE ECPId = @ECPId", conn);
                cmd.Parameters.AddWithValue("@ECPId", profile.ECPId);
                cmd.Parameters.AddWithValue("@Name", profile.Name ?? string.Empty);
                cmd.Parameters.AddWithValue("@MonitorOn", profile.MonitorOnPowerW);
                cmd.Parameters.AddWithValue("@MonitorStandby", profile.MonitorStandbyPowerW);
                cmd.Parameters.AddWithValue("@ComputerOn", profile.ComputerOnPowerW);
                cmd.Parameters.AddWithValue("@ComputerStandby", profile.ComputerStandbyPowerW);
                // The cast assumes the SELECT found a row, which holds once the update or insert
                // above has run.
                profile.Id = (int)cmd.ExecuteScalar();
            }
            return profile;
        }

        /// <summary>
        /// Workstations on the deleted profile go back to the default profile.
        /// </summary>
        public void DeleteConsumptionProfile(int ecpId)
        {
            using (SqlConnection conn = Open())
            {
                // Workstations are moved to the ECP id 0 profile before the delete. The ECPId <> 0
                // condition keeps the default profile from ever being deleted; for ecpId 0 the
                // update just assigns workstations to the profile they already have.
                SqlCommand cmd = new SqlCommand(
                    "UPDATE tbl_ps_Workstations SET ProfileId = (SELECT ProfileId FROM tbl_ps_ConsumptionProfiles WHERE ECPId = 0) " +
                    "WHERE ProfileId IN (SELECT ProfileId FROM tbl_ps_ConsumptionProfiles WHERE ECPId = @ECPId); " +
                    "DELETE FROM tbl_ps_ConsumptionProfiles WHERE ECPId = @ECPId AND ECPId <> 0", conn);
                cmd.Parameters.AddWithValue("@ECPId", ecpId);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// All profiles by ECP id; with bAddMacECP the Mac profiles of the Mac profile file are
        /// added under their own ids.
        /// </summary>
        public Dictionary<int, ConsumptionProfile> GetAllConsumptionProfile(bool bAddMacECP)
        {
            Dictionary<int, ConsumptionProfile> profiles = new Dictionary<int, ConsumptionProfile>();
            // Database profiles are added first and keyed by ECP id, not by database ProfileId.
            foreach (ConsumptionProfile profile in ReadConsumptionProfiles(null))
            {
                profiles[profile.ECPId] = profile;
            }
            // The Mac profile file is looked up only when bAddMacECP is set. A missing file adds
            // nothing and raises no error.
            string macFile = bAddMacECP ? new PowerSaveServerConfiguration().PowerSaveMacECPFilePath : null;
            if (macFile != null && File.Exists(macFile))
            {
                Dictionary<int, string> macIdToName = new Dictionary<int, string>();
                // Names are compared without regard to case, so a Mac profile id whose name
                // differs only in case from its entry still finds its power values.
                Dictionary<string, string> macNameToValue = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
                PowerSaveXmlGenerator.LoadMacECPXml(macFile, macIdToName, macNameToValue);
                foreach (KeyValuePair<int, string> mac in macIdToName)
                {
                    // A database profile wins over a Mac profile with the same id. A Mac id whose
                    // name has no power values in the file is skipped.
                    if (profiles.ContainsKey(mac.Key) || !macNameToValue.ContainsKey(mac.Value))
                    {
                        continue;
                    }
                    // The power values are parsed with the invariant culture, so the file's
                    // numbers do not depend on the server's regional settings.
                    PowerData powerData = new PowerData(macNameToValue[mac.Value], CultureInfo.InvariantCulture);
                    ConsumptionProfile profile = new ConsumptionProfile();
                    profile.ECPId = mac.Key;
                    profile.Name = mac.Value;
                    profile.MonitorOnPowerW = powerData.MonitorOnPowerW;
                    profile.MonitorStandbyPowerW = powerData.MonitorStandbyPowerW;
                    profile.ComputerOnPowerW = powerData.ComputerOnPowerW;
                    profile.ComputerStandbyPowerW = powerData.ComputerStandbyPowerW;
                    profiles.Add(mac.Key, profile);
                }
            }
            return profiles;
        }

        /// <summary>
        /// Keys are ECP ids, the same keys GetAllConsumptionProfile uses.
        /// </summary>
        public Dictionary<int, string> GetAllConsumptionProfileIdToName()
        {
            Dictionary<int, string> idToName = new Dictionary<int, string>();
            foreach (ConsumptionProfile profile in ReadConsumptionProfiles(null))
            {
                idToName[profile.ECPId] = profile.Name;
            }
            return idToName;
        }

        /// <summary>
        /// Returns null when no profile has that ECP id.
        /// </summary>
        public string GetConsumptionProfileName(int ecpId)
        {
            using (SqlConnection conn = Open())
            {
                SqlCommand cmd = new SqlCommand("SELECT ProfileName FROM tbl_ps_ConsumptionProfiles WHERE ECPId = @ECPId", conn);
                cmd.Parameters.AddWithValue("@ECPId", ecpId);
                // The "as string" cast turns both "no row" and a NULL name into null.
                return cmd.ExecuteScalar() as string;
            }
        }

        /// <summary>
        /// Returns null when no profile has that name.
        /// </summary>
        public ConsumptionProfile GetConsumptionProfile(string profileName)
        {
            // A null name is turned into an empty string here. Passed as null,
            // ReadConsumptionProfiles would return all profiles, and this method would return the
            // first of them.
            List<ConsumptionProfile> profiles = ReadConsumptionProfiles(profileName ?? string.Empty);
            return profiles.Count > 0 ? profiles[0] : null;
        }

        /// <summary>
        /// The database id of the profile with that ECP id, or that of the default profile when
        /// none has it.
        /// </summary>
        public int GetIdFromEcpId(int ecpId)
        {
            using (SqlConnection conn = Open())
            {
                // ISNULL falls back to the ECP id 0 profile. When neither exists, the value is
                // NULL and the method returns 0.
                SqlCommand cmd = new SqlCommand("SELECT ISNULL((SELECT ProfileId FROM tbl_ps_ConsumptionProfiles WHERE ECPId = @ECPId), " +
                    "(SELECT ProfileId FROM tbl_ps_ConsumptionProfiles WHERE ECPId = 0))", conn);
                cmd.Parameters.AddWithValue("@ECPId", ecpId);
                object id = cmd.ExecuteScalar();
                return (id == null || id == DBNull.Value) ? 0 : (int)id;
            }
        }

        #endregion

        #region Workstations

        /// <summary>
        /// False when the workstation has no Power Save row.
        /// </summary>
        public bool GetWorkstationECPId(WorkstationId wksId, out int ecpId)
        {
            ecpId = 0;
            using (SqlConnection conn = Open())
            {
                // Both joins are inner joins, so the method also returns false when the
                // workstation's profile row no longer exists. The value returned is the ECP id,
                // not the database ProfileId.
                SqlCommand cmd = new SqlCommand("SELECT c.ECPId FROM tbl_ps_Workstations p JOIN tbl_Workstations w ON w.WorkstationId = p.WorkstationId " +
                    "JOIN tbl_ps_ConsumptionProfiles c ON c.ProfileId = p.ProfileId WHERE w.WorkstationGuid = @WorkstationGuid", conn);
                cmd.Parameters.AddWithValue("@WorkstationGuid", wksId.guid);
                object id = cmd.ExecuteScalar();
                if (id == null || id == DBNull.Value)
                {
                    return false;
                }
                ecpId = (int)id;
                return true;
            }
        }

        /// <summary>
        /// Returns 0 when the workstation has no Power Save row.
        /// </summary>
        public int GetWorkstationPolicyId(WorkstationId wksId)
        {
            using (SqlConnection conn = Open())
            {
                SqlCommand cmd = new SqlCommand("SELECT p.PolicyId FROM tbl_ps_Workstations p JOIN tbl_Workstations w ON w.WorkstationId = p.WorkstationId " +
                    "WHERE w.WorkstationGuid = @WorkstationGuid", conn);
                cmd.Parameters.AddWithValue("@WorkstationGuid", wksId.guid);
                object id = cmd.ExecuteScalar();
                return (id == null || id == DBNull.Value) ? 0 : (int)id;
            }
        }

        /// <summary>
        /// Records each workstation's policy and profile, adding the workstation (to
        /// tbl_Workstations too) when it is new.
        /// </summary>
        public void InsertOrUpdateWorkstationStatus(List<RDBWorkstationInfo> workstations)
        {
            using (SqlConnection conn = Open())
            {
                // Each workstation runs as its own batch with no transaction around them, so rows
                // written before a failing workstation stay written.
                foreach (RDBWorkstationInfo wks in workstations)
                {
                    // A guid not yet in tbl_Workstations is inserted and gets its new identity.
                    // For an existing Power Save row, only the policy and profile change:
                    // LastEventId and LastEventTime are used only when the row is inserted.
                    SqlCommand cmd = new SqlCommand(
                        "DECLARE @WorkstationId int; " +
                        "SELECT @WorkstationId = WorkstationId FROM tbl_Workstations WHERE WorkstationGuid = @WorkstationGuid; " +
                        "IF @WorkstationId IS NULL BEGIN INSERT INTO tbl_Workstations (WorkstationGuid) VALUES (@WorkstationGuid); SET @WorkstationId = SCOPE_IDENTITY() END; " +
                        "UPDATE tbl_ps_Workstations SET PolicyId = @PolicyId, ProfileId = @ProfileId WHERE WorkstationId = @WorkstationId; " +
                        "IF @@ROWCOUNT = 0 INSERT INTO tbl_ps_Workstations (WorkstationId, PolicyId, ProfileId, LastEventId, LastEventTime) " +
                        "VALUES (@WorkstationId, @PolicyId, @ProfileId, @LastEventId, @LastEventTime)", conn);
                    cmd.Parameters.AddWithValue("@WorkstationGuid", wks.WorkstationGuid);
                    cmd.Parameters.AddWithValue("@PolicyId", wks.PolicyId);
                    cmd.Parameters.AddWithValue("@ProfileId", wks.ECPId);
                    cmd.Parameters.AddWithValue("@LastEventId", wks.LastEvent);
                    cmd.Parameters.AddWithValue("@LastEventTime", wks.LastEventTime);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// The Power Save state of the given workstations that have a row, by workstation guid
        /// string, with their profile's power data and their policy's cost time slots.
        /// </summary>
        public Dictionary<string, WorkstationDetails> GetAllWorkstationDetails(List<WorkstationId> workstations)
        {
            Dictionary<string, WorkstationDetails> details = new Dictionary<string, WorkstationDetails>();
            Dictionary<int, List<EnergyCostEvent>> policyCosts = new Dictionary<int, List<EnergyCostEvent>>();
            List<object> guids = new List<object>();
            // The guids become the ids that ForEachRow turns into IN parameters; an empty list
            // runs no query and returns an empty dictionary.
            foreach (WorkstationId wksId in workstations)
            {
                guids.Add(wksId.guid);
            }
            // The profile is LEFT JOINed, so a workstation whose profile row is missing is still
            // returned, with its power columns NULL.
            ForEachRow("SELECT w.WorkstationId, w.WorkstationGuid, p.ProfileId, p.PolicyId, p.LastEventId, p.LastEventTime, p.FirstEventTime, " +
                "p.LastNativePowerAction, p.LastExtraData, p.PowerCostId, c.MonitorOnPowerW, c.MonitorStandbyPowerW, c.ComputerOnPowerW, c.ComputerStandbyPowerW " +
                "FROM tbl_ps_Workstations p JOIN tbl_Workstations w ON w.WorkstationId = p.WorkstationId " +
                "LEFT JOIN tbl_ps_ConsumptionProfiles c ON c.ProfileId = p.ProfileId WHERE w.WorkstationGuid IN ({0})", guids, null, reader =>
            {
                WorkstationDetails wks = new WorkstationDetails();
                wks.Id = reader.GetInt32(0);
                wks.Guid = reader.GetGuid(1).ToString();
                wks.ConsumptionProfileId = GetInt(reader, 2);
                wks.PolicyId = GetInt(reader, 3);
                // LastEventId is read only when LastEventTime is present; otherwise both keep the
                // defaults of a new WorkstationDetails.
                if (!reader.IsDBNull(5))
                {
                    wks.LastEventTime = reader.GetDateTime(5);
                    wks.LastEventId = GetInt(reader, 4);
                }
                if (!reader.IsDBNull(6))
                {
                    wks.FirstEventTime = reader.GetDateTime(6);
                }
                if (!reader.IsDBNull(7))
                {
                    wks.PrevNativePowerAction = (PowerAction)reader.GetInt16(7);
                }
                // A NULL extra data column is passed as null, leaving it to SetExtraDataXml to
                // handle the missing value.
                wks.SetExtraDataXml(reader.IsDBNull(8) ? null : reader.GetString(8));
                if (!reader.IsDBNull(9))
                {
                    wks.PowerCostId = reader.GetInt32(9);
                }
                // PowerData is created only when the joined profile exists (its first power column
                // is non-NULL). Otherwise it stays as a new WorkstationDetails leaves it, which
                // the price step below checks for null.
                if (!reader.IsDBNull(10))
                {
                    wks.PowerData = new PowerData();
                    wks.PowerData.MonitorOnPowerW = reader.GetFloat(10);
                    wks.PowerData.MonitorStandbyPowerW = reader.GetFloat(11);
                    wks.PowerData.ComputerOnPowerW = reader.GetFloat(12);
                    wks.PowerData.ComputerStandbyPowerW = reader.GetFloat(13);
                }
                // Only workstations with a tbl_ps_Workstations row reach this point. Requested
                // guids without a row are simply absent from the result.
                wks.IsPresentInPSEWorkstationTable = true;
                // The key is Guid.ToString(), the lowercase hyphenated form, so callers must look
                // up with the same format.
                details[wks.Guid] = wks;
            });

            // Each distinct policy's costs are loaded once and cached. A hundred workstations on
            // two policies cause two GetEnergyCostEvents calls, each with its own connection.
            foreach (WorkstationDetails wks in details.Values)
            {
                if (!policyCosts.ContainsKey(wks.PolicyId))
                {
                    policyCosts[wks.PolicyId] = GetEnergyCostEvents(wks.PolicyId);
                }
                List<EnergyCostEvent> costs = policyCosts[wks.PolicyId];
                if (costs != null && costs.Count > 0)
                {
                    wks.DaysCostTimeSlots = ExtractCostTimeSlotsInfo.ExtractCostTimeSlotsInfoFromCostEvents(costs);
                    // A single cost event means one flat price, so it is copied into the power
                    // data. With several events the price depends on the time slot, and only
                    // DaysCostTimeSlots carries it.
                    if (wks.PowerData != null && costs.Count == 1)
                    {
                        wks.PowerData.ElectrictyPriceMoneyUnitsPerKWh = costs[0].Cost;
                    }
                }
            }
            return details;
        }

        /// <summary>
        /// Each workstation's summaries of its latest half hour slot (one per power save mode), in
        /// the order they were written.
        /// </summary>
        public Dictionary<int, List<PowerSavingsSummary>> GetAllWorkstationLatestPowerSavingsSummary(List<int> workstationIds)
        {
            Dictionary<int, List<PowerSavingsSummary>> summaries = new Dictionary<int, List<PowerSavingsSummary>>();
            // NOT EXISTS keeps only rows that no later row of the same workstation beats on
            // (SummaryDate, StartMinutes). All rows sharing the latest slot are returned. For
            // example, rows at 600, 630 (mode A) and 630 (mode B) on the same date return both 630
            // rows.
            ForEachRow(SavingsSelect + "WHERE s.WorkstationId IN ({0}) AND NOT EXISTS (SELECT * FROM tbl_ps_Savings t WHERE t.WorkstationId = s.WorkstationId " +
                "AND (t.SummaryDate > s.SummaryDate OR (t.SummaryDate = s.SummaryDate AND t.StartMinutes > s.StartMinutes))) ORDER BY s.ItemId",
                workstationIds.ConvertAll<object>(id => id), null, reader =>
            {
                PowerSavingsSummary summary = ReadSavings(reader);
                // Rows come in ItemId order across all workstations, so each workstation's list is
                // created the first time one of its rows appears.
                if (!summaries.ContainsKey(summary.WorkstationIdCode))
                {
                    summaries[summary.WorkstationIdCode] = new List<PowerSavingsSummary>();
                }
                summaries[summary.WorkstationIdCode].Add(summary);
            });
            return summaries;
        }

        /// <summary>
        /// Each workstation's consumption summary of its latest half hour slot.
        /// </summary>
        public Dictionary<int, List<PowerConsumptionSummary>> GetAllWorkstationLatestPowerConsumptionSummary(List<int> workstationIds)
        {
            Dictionary<int, List<PowerConsumptionSummary>> summaries = new Dictionary<int, List<PowerConsumptionSummary>>();
            // Same latest-slot rule as the savings query, applied to tbl_ps_Consumption.
            ForEachRow(ConsumptionSelect + "WHERE s.WorkstationId IN ({0}) AND NOT EXISTS (SELECT * FROM tbl_ps_Consumption t WHERE t.WorkstationId = s.WorkstationId " +
                "AND (t.SummaryDate > s.SummaryDate OR (t.SummaryDate = s.SummaryDate AND t.StartMinutes > s.StartMinutes))) ORDER BY s.ItemId",
                workstationIds.ConvertAll<object>(id => id), null, reader =>
            {
                PowerConsumptionSummary summary = ReadConsumption(reader);
                if (!summaries.ContainsKey(summary.WorkstationIdCode))
                {
                    summaries[summary.WorkstationIdCode] = new List<PowerConsumptionSummary>();
                }
                summaries[summary.WorkstationIdCode].Add(summary);
            });
            return summaries;
        }

        /// <summary>
        /// Writes the workstation's last event state and its summaries (new ones inserted, loaded
        /// ones updated) in one transaction, and marks the workstation migrated.
        /// </summary>
        public void InsertOrUpdateWorkstationSavingsAndConsumption(WksSavingsAndConsumptionSummaries wksInfo)
        {
            WorkstationDetails wks = wksInfo.WorkstationDetails;
            using (SqlConnection conn = Open())
            using (SqlTransaction tran = conn.BeginTransaction())
            {
                // ISNULL keeps FirstEventTime once it is set, so later writes cannot move the
                // first event. If the workstation has no Power Save row, this update changes
                // nothing; the summaries are still written.
                SqlCommand cmd = new SqlCommand("UPDATE tbl_ps_Workstations SET LastEventId = @LastEventId, LastEventTime = @LastEventTime, " +
                    "FirstEventTime = ISNULL(FirstEventTime, @FirstEventTime), LastNativePowerAction = @LastNativePowerAction, LastExtraData = @LastExtraData, " +
                    "PowerCostId = @PowerCostId, MigrationDone = 1 WHERE WorkstationId = @WorkstationId", conn, tran);
                cmd.Parameters.AddWithValue("@LastEventId", wks.LastEventId);
                cmd.Parameters.AddWithValue("@LastEventTime", wks.LastEventTime);
                cmd.Parameters.AddWithValue("@FirstEventTime", wks.FirstEventTime);
                cmd.Parameters.AddWithValue("@LastNativePowerAction", (short)wks.PrevNativePowerAction);
                // A missing extra data document is stored as NULL, which GetAllWorkstationDetails
                // reads back as a null string.
                cmd.Parameters.AddWithValue("@LastExtraData", wks.LastExtraDataXmlDoc == null ? (object)DBNull.Value : wks.LastExtraDataXmlDoc.OuterXml);
                cmd.Parameters.AddWithValue("@PowerCostId", wks.PowerCostId);
                cmd.Parameters.AddWithValue("@WorkstationId", wks.Id);
                cmd.ExecuteNonQuery();

                foreach (PowerSavingsSummary summary in wksInfo.PowerSavingsSummaries)
                {
                    // ItemId 0 means the summary was never stored: it is inserted, and
                    // SCOPE_IDENTITY gives its id. Any other ItemId updates that row, and the
                    // SELECT returns the same id.
                    SqlCommand save = SummaryCommand(summary, summary.ItemId == 0 ?
                        "INSERT INTO tbl_ps_Savings (WorkstationId, SummaryDate, StartMinutes, EndMinutes, MonitorStandby, ComputerOn, ComputerOff, ComputerStandby, PowerCostId, " +
                        "WinSavingId, WinMonitorStandby, WinComputerStandby, WinComputerOff, PowerSaveModeId, PowerSaved, WindowsPowerSaved) VALUES (@WorkstationId, @SummaryDate, " +
                        "@StartMinutes, @EndMinutes, @MonitorStandby, @ComputerOn, @ComputerOff, @ComputerStandby, @PowerCostId, @WinSavingId, @WinMonitorStandby, @WinComputerStandby, " +
                        "@WinComputerOff, @PowerSaveModeId, @PowerSaved, @WindowsPowerSaved); SELECT CAST(SCOPE_IDENTITY() AS int)" :
                        "UPDATE tbl_ps_Savings SET SummaryDate = @SummaryDate, StartMinutes = @StartMinutes, EndMinutes = @EndMinutes, MonitorStandby = @MonitorStandby, " +
                        "ComputerOn = @ComputerOn, ComputerOff = @ComputerOff, ComputerStandby = @ComputerStandby, PowerCostId = @PowerCostId, WinSavingId = @WinSavingId, " +
                        "WinMonitorStandby = @WinMonitorStandby, WinComputerStandby = @WinComputerStandby, WinComputerOff = @WinComputerOff, PowerSaveModeId = @PowerSaveModeId, " +
                        "PowerSaved = @PowerSaved, WindowsPowerSaved = @WindowsPowerSaved WHERE ItemId = @ItemId; SELECT @ItemId", conn, tran);
                    save.Parameters.AddWithValue("@PowerSaveModeId", (int)summary.PowerSaveMode);
                    save.Parameters.AddWithValue("@PowerSaved", summary.PowerSaved);
                    save.Parameters.AddWithValue("@WindowsPowerSaved", summary.WindowsPowerSaved);
                    // The returned id is written back to the summary, so saving the same object
                    // again updates its row instead of adding a duplicate.
                    summary.ItemId = (int)save.ExecuteScalar();
                }
                foreach (PowerConsumptionSummary summary in wksInfo.PowerConsumptionSummaries)
                {
                    SqlCommand save = SummaryCommand(summary, summary.ItemId == 0 ?
                        "INSERT INTO tbl_ps_Consumption (WorkstationId, SummaryDate, StartMinutes, EndMinutes, MonitorStandby, ComputerOn, ComputerOff, ComputerStandby, PowerCostId, " +
                        "WinSavingId, WinMonitorStandby, WinComputerStandby, WinComputerOff, PowerConsumed) VALUES (@WorkstationId, @SummaryDate, @StartMinutes, @EndMinutes, " +
                        "@MonitorStandby, @ComputerOn, @ComputerOff, @ComputerStandby, @PowerCostId, @WinSavingId, @WinMonitorStandby, @WinComputerStandby, @WinComputerOff, " +
                        "@PowerConsumed); SELECT CAST(SCOPE_IDENTITY() AS int)" :
                        "UPDATE tbl_ps_Consumption SET SummaryDate = @SummaryDate, StartMinutes = @StartMinutes, EndMinutes = @EndMinutes, MonitorStandby = @MonitorStandby, " +
                        "ComputerOn = @ComputerOn, ComputerOff = @ComputerOff, ComputerStandby = @ComputerStandby, PowerCostId = @PowerCostId, WinSavingId = @WinSavingId, " +
                        "WinMonitorStandby = @WinMonitorStandby, WinComputerStandby = @WinComputerStandby, WinComputerOff = @WinComputerOff, PowerConsumed = @PowerConsumed " +
                        "WHERE ItemId = @ItemId; SELECT @ItemId", conn, tran);
                    save.Parameters.AddWithValue("@PowerConsumed", summary.PowerConsumed);
                    summary.ItemId = (int)save.ExecuteScalar();
                }
                // Nothing is committed until every summary has been written. A failure rolls back
                // the workstation update, including MigrationDone, along with all summaries.
                tran.Commit();
            }
        }

        /// <summary>
        /// Report information of the given workstations that have a Power Save row, by their
        /// reporting database id.
        /// </summary>
        public Dictionary<int, PowerSaveWorkstationInfo> GetInfoForAllWorkstations(List<WorkstationId> workstations, string serverId)
        {
            Dictionary<int, PowerSaveWorkstationInfo> infos = new Dictionary<int, PowerSaveWorkstationInfo>();
            List<object> guids = new List<object>();
            foreach (WorkstationId wksId in workstations)
            {
                guids.Add(wksId.guid);
            }
            // ForEachRow adds these parameters to every chunk's command, next to the @id list.
            Dictionary<string, object> serverParameter = new Dictionary<string, object>();
            serverParameter.Add("@ServerId", serverId ?? string.Empty);
            // TRY_CONVERT gives NULL for a server id that is not a guid, so the server name then
            // comes back empty instead of failing the query. The IP and MAC subqueries use TOP 1
            // without ORDER BY, so with several adapters any one of them may be returned.
            ForEachRow("SELECT w.WorkstationId, w.WorkstationGuid, w.WorkstationName, " +
                "(SELECT TOP 1 i.IpAddress FROM tbl_MacAddresses m JOIN tbl_IpAdapters i ON i.MacAddressId = m.MacAddressId WHERE m.WorkstationId = w.WorkstationId), " +
                "(SELECT TOP 1 m.MacAddress FROM tbl_MacAddresses m WHERE m.WorkstationId = w.WorkstationId), " +
                "ISNULL(c.ProfileName, @DefaultProfile), (SELECT TOP 1 s.ServerName FROM tbl_CoreServers s WHERE s.ServerId = TRY_CONVERT(uniqueidentifier, @ServerId)), " +
                "ISNULL(pol.PolicyName, @DefaultPolicy), p.LastEventId, p.FirstEventTime, p.LastEventTime, p.LastExtraData, p.LastNativePowerAction " +
                "FROM tbl_ps_Workstations p JOIN tbl_Workstations w ON w.WorkstationId = p.WorkstationId " +
                "LEFT JOIN tbl_ps_ConsumptionProfiles c ON c.ProfileId = p.ProfileId LEFT JOIN tbl_ps_Policies pol ON pol.PolicyId = p.PolicyId " +
                "WHERE w.WorkstationGuid IN ({0})", guids, serverParameter, reader =>
            {
                PowerSaveWorkstationInfo info = new PowerSaveWorkstationInfo();
                info.WorkstationId = reader.GetInt32(0);
                info.WorkstationGuid = new WorkstationId(reader.GetGuid(1));
                info.WorkstationName = GetString(reader, 2);
                info.IpAddress = GetString(reader, 3);
                info.MacAddress = GetString(reader, 4);
                // EcpName and PolicyName can be read without a NULL check because ISNULL in the
                // query substitutes the default names when the LEFT JOINs find no row.
                info.EcpName = reader.GetString(5);
                info.Servername = GetString(reader, 6);
                info.PolicyName = reader.GetString(7);
                info.ServerId = serverId;
                // A NULL LastEventId becomes 0 through GetInt before the narrowing to short.
                info.LastEvent = (short)GetInt(reader, 8);
                // A workstation with no event yet has its first event at the end of time, so
                // reports count it as not installed.
                info.FirstEventTime = reader.IsDBNull(9) ? DateTime.MaxValue : reader.GetDateTime(9);
                // A NULL LastEventTime is also set to the end of time, the same as FirstEventTime.
                info.LastEventTime = reader.IsDBNull(10) ? DateTime.MaxValue : reader.GetDateTime(10);
                info.SetExtraDataXml(reader.IsDBNull(11) ? null : reader.GetString(11));
                // A NULL native power action is reported as notPowerSaving.
                info.LastNativePowerAction = reader.IsDBNull(12) ? (short)PowerAction.notPowerSaving : reader.GetInt16(12);
                infos[info.WorkstationId] = info;
            }, "@DefaultProfile", DefaultConsumptionProfileName, "@DefaultPolicy", DefaultPolicyName);
            return infos;
        }

        /// <summary>
        /// Hands each savings summary of the workstations within the report dates to the callback,
        /// with its price per kWh: audit mode summaries for audit reports, the others otherwise.
        /// </summary>
        public void ProcessSavingsSummaries(Dictionary<int, PowerSaveWorkstationInfo> workstations, ReportGenerationArgs reportArgs, Action<PowerSavingsSummary> processRecord)
        {
            // @From is moved to midnight of the start day while @To is used as given. A start of
            // 14:30 therefore includes that whole day's summaries.
            Dictionary<string, object> parameters = ReportParameters(reportArgs);
            // Audit and non-audit summaries are kept apart: audit report types see only audit mode
            // rows, and all other report types exclude them.
            string modeClause = IsAuditReport(reportArgs) ? "s.PowerSaveModeId = @AuditMode" : "s.PowerSaveModeId <> @AuditMode";
            parameters.Add("@AuditMode", (int)EPowerSaveMode.audit);
            // Each row is passed to the callback while the reader is still open, ordered by
            // workstation, date and start minute. The callback must not use this handler's
            // connection, and the whole list is never held in memory.
            ForEachRow(SavingsSelect + "WHERE s.WorkstationId IN ({0}) AND s.SummaryDate >= @From AND s.SummaryDate <= @To AND " + modeClause +
                " ORDER BY s.WorkstationId, s.SummaryDate, s.StartMinutes", new List<int>(workstations.Keys).ConvertAll<object>(id => id), parameters,
                reader => processRecord(ReadSavings(reader)));
        }

        public void ProcessConsumptionSummaries(Dictionary<int, PowerSaveWorkstationInfo> workstations, ReportGenerationArgs reportArgs, Action<PowerConsumptionSummary> processRecord)
        {
            // No mode filter applies here: every consumption row in the date range is passed on,
            // whatever the report type.
            ForEachRow(ConsumptionSelect + "WHERE s.WorkstationId IN ({0}) AND s.SummaryDate >= @From AND s.SummaryDate <= @To " +
                "ORDER BY s.WorkstationId, s.SummaryDate, s.StartMinutes", new List<int>(workstations.Keys).ConvertAll<object>(id => id), ReportParameters(reportArgs),
                reader => processRecord(ReadConsumption(reader)));
        }

        /// <summary>
        /// The last event time of each given workstation that has one; lastMigrationTime is the
        /// earliest of them (DateTime.Now when there is none).
        /// </summary>
        public Dictionary<WorkstationId, DateTime> GetWorkstationsLastEventTime(List<WorkstationId> workstations, out DateTime lastMigrationTime)
        {
            Dictionary<WorkstationId, DateTime> lastEventTimes = new Dictionary<WorkstationId, DateTime>();
            // The earliest time starts at the current local time and only earlier values replace
            // it. So with no rows, or only future times, lastMigrationTime is now.
            DateTime earliest = DateTime.Now;
            List<object> guids = new List<object>();
            foreach (WorkstationId wksId in workstations)
            {
                guids.Add(wksId.guid);
            }
            // Workstations whose LastEventTime is NULL are filtered out in SQL, so they are
            // missing from the dictionary and do not affect the earliest time.
            ForEachRow("SELECT w.WorkstationGuid, p.LastEventTime FROM tbl_ps_Workstations p JOIN tbl_Workstations w ON w.WorkstationId = p.WorkstationId " +
                "WHERE p.LastEventTime IS NOT NULL AND w.WorkstationGuid IN ({0})", guids, null, reader =>
            {
                DateTime lastEventTime = reader.GetDateTime(1);
                lastEventTimes[new WorkstationId(reader.GetGuid(0))] = lastEventTime;
                if (lastEventTime < earliest)
                {
                    earliest = lastEventTime;
                }
            });
            lastMigrationTime = earliest;
            return lastEventTimes;
        }

        /// <summary>
        /// Workstations of the reporting database whose savings have not been built from their
        /// event history yet.
        /// </summary>
        public List<Guid> GetMigrationNotDoneWorkstations()
        {
            List<Guid> guids = new List<Guid>();
            // The LEFT JOIN also returns workstations that have no Power Save row at all, because
            // their MigrationDone comes back NULL.
            using (SqlConnection conn = Open())
            using (SqlDataReader reader = new SqlCommand("SELECT w.WorkstationGuid FROM tbl_Workstations w LEFT JOIN tbl_ps_Workstations p ON p.WorkstationId = w.WorkstationId " +
                "WHERE p.MigrationDone IS NULL OR p.MigrationDone = 0", conn).ExecuteReader())
            {
                while (reader.Read())
                {
                    guids.Add(reader.GetGuid(0));
                }
            }
            return guids;
        }

        public void UpdateLastSavingSummarySentTime(WorkstationId wksId)
        {
            using (SqlConnection conn = Open())
            {
                SqlCommand cmd = new SqlCommand("UPDATE p SET LastSavingSummarySentTime = @Now FROM tbl_ps_Workstations p " +
                    "JOIN tbl_Workstations w ON w.WorkstationId = p.WorkstationId WHERE w.WorkstationGuid = @WorkstationGuid", conn);
                // The time stored is the server process's local time, not UTC.
                cmd.Parameters.AddWithValue("@Now", DateTime.Now);
                cmd.Parameters.AddWithValue("@WorkstationGuid", wksId.guid);
                cmd.ExecuteNonQuery();
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Columns 0 to 14 must stay in the order ReadRecord reads them, and 15 to 17 in the order
        /// ReadSavings reads them. ISNULL makes a summary whose price row is gone read as cost 0.
        /// The trailing space lets callers append a WHERE clause directly.
        /// </summary>
        private const string SavingsSelect = "SELECT s.ItemId, s.WorkstationId, s.SummaryDate, s.StartMinutes, s.EndMinutes, s.MonitorStandby, s.ComputerOn, s.ComputerOff, " +
            "s.ComputerStandby, s.PowerCostId, ISNULL(pc.Cost, 0), s.WinSavingId, s.WinMonitorStandby, s.WinComputerStandby, s.WinComputerOff, s.PowerSaveModeId, s.PowerSaved, " +
            "s.WindowsPowerSaved FROM tbl_ps_Savings s LEFT JOIN tbl_ps_PowerCosts pc ON pc.PowerCostId = s.PowerCostId ";
        /// <summary>
        /// Shares columns 0 to 14 with SavingsSelect so ReadRecord reads both; column 15 is the
        /// consumed power read by ReadConsumption.
        /// </summary>
        private const string ConsumptionSelect = "SELECT s.ItemId, s.WorkstationId, s.SummaryDate, s.StartMinutes, s.EndMinutes, s.MonitorStandby, s.ComputerOn, s.ComputerOff, " +
            "s.ComputerStandby, s.PowerCostId, ISNULL(pc.Cost, 0), s.WinSavingId, s.WinMonitorStandby, s.WinComputerStandby, s.WinComputerOff, s.PowerConsumed " +
            "FROM tbl_ps_Consumption s LEFT JOIN tbl_ps_PowerCosts pc ON pc.PowerCostId = s.PowerCostId ";

        /// <summary>
        /// The caller owns the open connection and must dispose it; every use in this class does
        /// that with a using block.
        /// </summary>
        private SqlConnection Open()
        {
            SqlConnection conn = new SqlConnection(m_connectionString);
            conn.Open();
            return conn;
        }

        private static Policy ReadPolicy(SqlDataReader reader)
        {
            // Column 1 holds the serialized settings and column 0 the id. The id from the column
            // replaces any id stored in the XML.
            Policy policy = ObjectToXmlSerializer.DeserializeXMLToObject<Policy>(reader.GetString(1));
            policy.Id = reader.GetInt32(0);
            return policy;
        }

        /// <summary>
        /// All profiles, or those with the given name.
        /// </summary>
        private List<ConsumptionProfile> ReadConsumptionProfiles(string profileName)
        {
            List<ConsumptionProfile> profiles = new List<ConsumptionProfile>();
            using (SqlConnection conn = Open())
            {
                SqlCommand cmd = new SqlCommand("SELECT ProfileId, ECPId, ProfileName, MonitorOnPowerW, MonitorStandbyPowerW, ComputerOnPowerW, ComputerStandbyPowerW " +
                    "FROM tbl_ps_ConsumptionProfiles WHERE @Name IS NULL OR ProfileName = @Name ORDER BY ECPId", conn);
                // DBNull makes "@Name IS NULL" true, so every profile is returned; a string
                // returns only exact name matches. Results are ordered by ECP id, so the default
                // profile with ECP id 0 comes first.
                cmd.Parameters.AddWithValue("@Name", (object)profileName ?? DBNull.Value);
                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        ConsumptionProfile profile = new ConsumptionProfile();
                        profile.Id = reader.GetInt32(0);
                        profile.ECPId = reader.GetInt32(1);
                        profile.Name = reader.GetString(2);
                        profile.MonitorOnPowerW = reader.GetFloat(3);
                        profile.MonitorStandbyPowerW = reader.GetFloat(4);
                        profile.ComputerOnPowerW = reader.GetFloat(5);
                        profile.ComputerStandbyPowerW = reader.GetFloat(6);
                        profiles.Add(profile);
                    }
                }
            }
            return profiles;
        }

        private static bool IsAuditReport(ReportGenerationArgs reportArgs)
        {
            // These four report types are the ones ProcessSavingsSummaries treats as audit
            // reports.
            return reportArgs.m_psReportType == PSReportType.auditOnly || reportArgs.m_psReportType == PSReportType.audit ||
                reportArgs.m_psReportType == PSReportType.summaryAudit || reportArgs.m_psReportType == PSReportType.detailedAudit;
        }

        private static Dictionary<string, object> ReportParameters(ReportGenerationArgs reportArgs)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            // The start date is cut to midnight while the end keeps its time of day.
            parameters.Add("@From", reportArgs.m_dtFrom.Date);
            parameters.Add("@To", reportArgs.m_dtTo);
            return parameters;
        }

        /// <summary>
        /// Runs the query once per chunk of ids, {0} standing for the list of id parameters, and
        /// hands each row to the callback. More fixed parameters may follow as name, value pairs.
        /// </summary>
        private void ForEachRow(string sqlFormat, List<object> ids, Dictionary<string, object> parameters, Action<SqlDataReader> readRow, params object[] namesAndValues)
        {
            using (SqlConnection conn = Open())
            {
                // Ids are sent in chunks to stay under SQL Server's parameter limit. For example,
                // 2500 ids give three commands of 1000, 1000 and 500 ids. An empty list runs no
                // command and hands no rows to the callback.
                for (int start = 0; start < ids.Count; start += MaxIdsPerCommand)
                {
                    SqlCommand cmd = new SqlCommand();
                    cmd.Connection = conn;
                    StringBuilder names = new StringBuilder();
                    for (int i = start; i < ids.Count && i < start + MaxIdsPerCommand; i++)
                    {
                        // Parameter names restart at @id0 in every chunk because each chunk has
                        // its own command. The second chunk's first id is @id0 again, standing for
                        // ids[1000].
                        names.Append(i == start ? "@id" : ",@id").Append(i - start);
                        cmd.Parameters.AddWithValue("@id" + (i - start), ids[i]);
                    }
                    // string.Format replaces {0} with the joined names, such as "@id0,@id1,@id2".
                    // Any other literal brace in a query passed here would have to be doubled.
                    cmd.CommandText = string.Format(sqlFormat, names);
                    if (parameters != null)
                    {
                        foreach (KeyValuePair<string, object> parameter in parameters)
                        {
                            cmd.Parameters.AddWithValue(parameter.Key, parameter.Value);
                        }
                    }
                    // Pairs are read as name then value. An odd last element has no value and is
                    // ignored.
                    for (int i = 0; i + 1 < namesAndValues.Length; i += 2)
                    {
                        cmd.Parameters.AddWithValue((string)namesAndValues[i], namesAndValues[i + 1]);
                    }
                    // Each chunk's reader is closed before the next command runs on the same
                    // connection, since only one reader can be open at a time on it.
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            readRow(reader);
                        }
                    }
                }
            }
        }

        private static SqlCommand SummaryCommand(WorkstationPowerRecord summary, string sql, SqlConnection conn, SqlTransaction tran)
        {
            SqlCommand cmd = new SqlCommand(sql, conn, tran);
            cmd.Parameters.AddWithValue("@ItemId", summary.ItemId);
            cmd.Parameters.AddWithValue("@WorkstationId", summary.WorkstationIdCode);
            cmd.Parameters.AddWithValue("@SummaryDate", summary.SummaryDate);
            cmd.Parameters.AddWithValue("@StartMinutes", summary.StartMinutes);
            cmd.Parameters.AddWithValue("@EndMinutes", summary.EndMinutes);
            // Durations are stored as TimeSpan ticks in bigint columns, which ReadRecord reads
            // back with GetInt64. For example, 30 minutes is stored as 18,000,000,000.
            cmd.Parameters.AddWithValue("@MonitorStandby", summary.MonitorStandby.Ticks);
            cmd.Parameters.AddWithValue("@ComputerOn", summary.ComputerOn.Ticks);
            cmd.Parameters.AddWithValue("@ComputerOff", summary.ComputerOff.Ticks);
            cmd.Parameters.AddWithValue("@ComputerStandby", summary.ComputerStandby.Ticks);
            cmd.Parameters.AddWithValue("@PowerCostId", summary.PowerCostId);
            cmd.Parameters.AddWithValue("@WinSavingId", summary.WinSavingId);
            cmd.Parameters.AddWithValue("@WinMonitorStandby", summary.WinMonitorStandby.Ticks);
            cmd.Parameters.AddWithValue("@WinComputerStandby", summary.WinComputerStandby.Ticks);
            cmd.Parameters.AddWithValue("@WinComputerOff", summary.WinComputerOff.Ticks);
            return cmd;
        }

        /// <summary>
        /// Reads the columns the two summary selects share.
        /// </summary>
        private static void ReadRecord(SqlDataReader reader, WorkstationPowerRecord record)
        {
            // Column positions follow SavingsSelect and ConsumptionSelect. GetInt16 needs
            // StartMinutes and EndMinutes to be smallint columns, and GetFloat needs the cost
            // column to be real.
            record.ItemId = reader.GetInt32(0);
            record.WorkstationIdCode = reader.GetInt32(1);
            record.SummaryDate = reader.GetDateTime(2);
            record.StartMinutes = reader.GetInt16(3);
            record.EndMinutes = reader.GetInt16(4);
            record.MonitorStandby = new TimeSpan(reader.GetInt64(5));
            record.ComputerOn = new TimeSpan(reader.GetInt64(6));
            record.ComputerOff = new TimeSpan(reader.GetInt64(7));
            record.ComputerStandby = new TimeSpan(reader.GetInt64(8));
            // A PowerCostId that is NULL would throw here, because it is read without a NULL
            // check.
            record.PowerCostId = reader.GetInt32(9);
            record.CostPerKwHValue = reader.GetFloat(10);
            record.WinSavingId = reader.GetInt32(11);
            record.WinMonitorStandby = new TimeSpan(reader.GetInt64(12));
            record.WinComputerStandby = new TimeSpan(reader.GetInt64(13));
            record.WinComputerOff = new TimeSpan(reader.GetInt64(14));
        }

        private static PowerSavingsSummary ReadSavings(SqlDataReader reader)
        {
            PowerSavingsSummary summary = new PowerSavingsSummary();
            ReadRecord(reader, summary);
            // The mode is stored as its numeric id, the same int cast that
            // InsertOrUpdateWorkstationSavingsAndConsumption writes.
            summary.SetPowerSaveModeFromId(reader.GetInt32(15));
            summary.PowerSaved = reader.GetDouble(16);
            summary.WindowsPowerSaved = reader.GetDouble(17);
            return summary;
        }

        private static PowerConsumptionSummary ReadConsumption(SqlDataReader reader)
        {
            PowerConsumptionSummary summary = new PowerConsumptionSummary();
            ReadRecord(reader, summary);
            // Consumption has no mode or Windows savings column, so its only extra value is at
            // column 15.
            summary.PowerConsumed = reader.GetDouble(15);
            return summary;
        }

        /// <summary>
        /// NULL reads as 0, which callers here use to mean "none".
        /// </summary>
        private static int GetInt(SqlDataReader reader, int column)
        {
            return reader.IsDBNull(column) ? 0 : reader.GetInt32(column);
        }

        /// <summary>
        /// NULL reads as an empty string, so report fields such as the name, IP or server are never
        /// null.
        /// </summary>
        private static string GetString(SqlDataReader reader, int column)
        {
            return reader.IsDBNull(column) ? string.Empty : reader.GetString(column);
        }

        #endregion
    }
}
