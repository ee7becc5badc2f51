/*
 * Data contract wrappers that carry a DataTable across WCF under the
 * Obvilix.Services.DataStoreAccess namespace. Two of them also carry a byte-array time stamp, and
 * the log history result carries a workstation list. The two subclasses of SDK result types
 * override DataTable to return the wrapped table and override Data to return null. The table
 * itself is the payload.
 */
using System;
using System.Collections.Generic;
using System.Data;

using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;


namespace Obvilix.Console.DataStore
{
    [Serializable]
    [System.Runtime.Serialization.DataContractAttribute(Name = "WcfStatusDataResult", Namespace = "Obvilix.Services.DataStoreAccess")]
    public class WcfStatusDataResult : Obvilix.Console.SDK.Datastore.StatusDataResult
    {

        /// <summary>
        /// DataTable serialization fails when TableName is empty, which is why the constructor
        /// assigns "Unnamed".
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(Name = "DataTable")]
        private DataTable m_Table;

        /// <summary>
        /// Not set by the constructor, so it stays null until a caller assigns it.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(Name = "TimeStamp")]
        private byte[] m_TimeStamp;

        public byte[] TimeStamp
        {
            get
            {
                return m_TimeStamp;
            }
            set
            {
                m_TimeStamp = value;
            }
        }

        /// <summary>
        /// The table must not be null. Its TableName is changed on the caller's own DataTable
        /// object, not on a copy.
        /// </summary>
        public WcfStatusDataResult(DataTable table)
        {
            m_Table = table;
            if (m_Table.TableName.Length == 0)
            {
                m_Table.TableName = "Unnamed";
            }            
        }

        protected override void TableToDictionary(DataTable table)
        {
        }

        public override DataTable DataTable
        {
            get 
            {
                return m_Table;
            }
        }

        public override Dictionary<WorkstationId, WorkstationStatus> Data
        {
            get 
            {
                // No per-workstation dictionary is built, so callers must read DataTable.
                return null; 
            }
        }
    }

    [Serializable]
    [System.Runtime.Serialization.DataContractAttribute(Name = "WcfLogHistoryResult", Namespace = "Obvilix.Services.DataStoreAccess")]
    public class WcfLogHistoryResult
    {

        [System.Runtime.Serialization.DataMemberAttribute(Name = "DataTable")]
        private DataTable m_Table;

        [System.Runtime.Serialization.DataMemberAttribute(Name = "Workstations")]
        private List<WorkstationId> m_Workstations;

        /// <summary>
        /// Takes the table and workstation list references from the DSAHLogHistoryResult, leaving
        /// the table name as the source set it.
        /// </summary>
        public WcfLogHistoryResult(DSAHLogHistoryResult data)
        {
            m_Table = data.DataTable;
            m_Workstations = data.WorkstationIds;
        }

        public List<WorkstationId> Workstations
        {
            get
            {
                return m_Workstations;
            }
        }

        public DataTable DataTable
        {
            get
            {
                return m_Table;
            }
        }
    }

    [Serializable]
    [System.Runtime.Serialization.DataContractAttribute(Name = "WcfRecentSwitchesIdResult", Namespace = "Obvilix.Services.DataStoreAccess")]
    public class WcfRecentSwitchesIdResult : Obvilix.Console.SDK.RecentSwitchesIdResult
    {

        [System.Runtime.Serialization.DataMemberAttribute(Name = "DataTable")]
        private DataTable m_Table;

        [System.Runtime.Serialization.DataMemberAttribute(Name = "TimeStamp")]
        private byte[] m_TimeStamp;

        public byte[] TimeStamp
        {
            get
            {
                return m_TimeStamp;
            }

            set
            {
                m_TimeStamp = value;
            }
        }

        /// <summary>
        /// Same naming rule as WcfStatusDataResult: an empty TableName becomes "Unnamed" so the
        /// table can be serialized.
        /// </summary>
        public WcfRecentSwitchesIdResult(System.Data.DataTable table)
        {
            m_Table = table;
            if (m_Table.TableName.Length == 0)
            {
                m_Table.TableName = "Unnamed";
            }
        }

        public override System.Data.DataTable DataTable
        {
            get { return m_Table; }
        }
        /// <summary>
        /// Returns null rather than a workstation mapping, so consumers read DataTable.
        /// </summary>
        public override System.Collections.Generic.Dictionary<Console.Common.WorkstationId, System.Collections.Generic.List<Console.Common.WorkstationId>> Data
        {
            get { return null; }
        }
        
    }
    
}
