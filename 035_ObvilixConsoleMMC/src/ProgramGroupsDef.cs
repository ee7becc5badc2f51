/*
 * Models named groups of programs, with an enable flag per group and per program. ProgramGroupsDef
 * holds a list of ProgramGroup, and each ProgramGroup holds a list of ProgramEnabled entries.
 * ProgramGroupsDef gives two ways into its list: the ProgramGroups property hands out a copy,
 * while GetVector, AddProgramGroup and RemoveAllProgramGroups work on the stored list itself.
 * Constructors create fresh lists.
 */
using System;
using System.Collections.Generic;
using Obvilix.Console.Common;

namespace Obvilix.Console.MMC
{
    // SProgramGroupsDef

    [Serializable]
    public class ProgramGroupsDef : XmlSerializerComparable 
    {
        /// <summary>
        /// Replaced only by the constructors or the ProgramGroups setter, which keeps the caller's
        /// list itself rather than a copy.
        /// </summary>
        private List<ProgramGroup> m_vProgramGroups;

        public List<ProgramGroup> ProgramGroups
        {
            get
            {
                // Returns a new list on each call, so Add or Clear on the result leaves this
                // object unchanged; the ProgramGroup items themselves are still shared. Throws
                // ArgumentNullException if null was assigned through the setter.
                return new List<ProgramGroup>(m_vProgramGroups);
            }
            set { m_vProgramGroups = value; }
        }

        public ProgramGroupsDef()
        {
            m_vProgramGroups = new List<ProgramGroup>();
        }

        public ProgramGroupsDef(ProgramGroupsDef pg)
        {
            m_vProgramGroups = new List<ProgramGroup>();
        }

        /// <summary>
        /// Hands out the stored list itself, so changes made through it are kept. Use this rather
        /// than ProgramGroups to edit in place.
        /// </summary>
        public List<ProgramGroup> GetVector()
        {
            return m_vProgramGroups;
        }
        public void AddProgramGroup(ProgramGroup pg)
        {
            // There is no duplicate or null check, so the same group can be added twice.
            m_vProgramGroups.Add(pg);
        }

        public void RemoveAllProgramGroups()
        {
            m_vProgramGroups.Clear();
        }
    }

    // SProgramGroup

    [Serializable]
    public class ProgramGroup : XmlSerializerComparable
    {
        private string m_strGroupName;
        private List<ProgramEnabled> m_arrListPrograms;
        private bool m_bEnabled;

        public string GroupName
        {
            get { return m_strGroupName; }
            set { m_strGroupName = value; }
        }
        public List<ProgramEnabled> Programs
        {
            get {return m_arrListPrograms; }
            set{ m_arrListPrograms = value; }
        }
        public bool Enabled
        {
            get { return m_bEnabled; }
            set{m_bEnabled = value;}
        }

        public ProgramGroup()
        {
            GroupName =string.Empty;
            Programs= new List<ProgramEnabled>();
            Enabled = false;
        }

        public ProgramGroup(string groupName, bool bEnabled)
        {
            GroupName = groupName;
            Enabled = bEnabled;
            Programs = new List<ProgramEnabled>();
        }

        /// <summary>
        /// Copies the name and flag and builds a new list holding the same ProgramEnabled objects.
        /// Adding or removing entries is independent of the original, but editing an entry shows in
        /// both. A null Original throws NullReferenceException.
        /// </summary>
        public ProgramGroup(ProgramGroup Original)
        {
            GroupName = Original.GroupName;
            Enabled = Original.Enabled;
            Programs = new List<ProgramEnabled>(Original.Programs); ;                       
        }

        /// <summary>
        /// The null check covers a Programs list set to null through the setter. The list is
        /// cleared in place, so anyone else holding it also sees it empty.
        /// </summary>
        protected void ResetValues()
        {
            Enabled = false;
            GroupName = string.Empty;
            if (Programs != null)
            {
                Programs.Clear();
            }
        }
    };

    // SProgramEnabled

    [Serializable]
    public class ProgramEnabled : XmlSerializerComparable
    {
        private bool m_bEnabled;
        private string m_strProgramName;

        public string ProgramName
        {
            get { return m_strProgramName; }
            set { m_strProgramName = value; }
        }
        public bool Enabled
        {
            get { return m_bEnabled; }
            set { m_bEnabled = value; }
        }

        public ProgramEnabled()
        {
            ProgramName= string.Empty;
            Enabled = false;

        }

        /// <summary>
        /// Stores the name as given, including null, unlike the parameterless constructor, which
        /// uses an empty string.
        /// </summary>
        public ProgramEnabled(string sProgramName,bool bEnabled)
        {
            ProgramName = sProgramName;
            Enabled = bEnabled;
        }
    };
}
