/*
 * Extends the console's load-in configuration with a map from server name to user names, looked up
 * without regard to case.
 */
using System;
using System.Collections.Generic;

using Obvilix.Console.SDK;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Serialization;

namespace Obvilix.Console.MMC
{
    public class PowerSaveConsoleConfiguration : ConsoleLoadinConfiguration
    {
        public PowerSaveConsoleConfiguration()
        {
            // Invariant ignore-case keys, so "Srv1" and "SRV1" share one list.
            m_ServerNameToUserNames = new Dictionary<string, List<String>>(StringComparer.InvariantCultureIgnoreCase);   
        }

        #region Fields

        private Dictionary<String, List<String>> m_ServerNameToUserNames;

        #endregion

        #region Public Properties

        public Dictionary<String, List<String>> ServerNameToUserNames
        {
            get
            {
                return m_ServerNameToUserNames;
            }
            set
            {
                // An assigned dictionary keeps its own comparer instead.
                m_ServerNameToUserNames = value;
            }
        }

        #endregion
    }
}
