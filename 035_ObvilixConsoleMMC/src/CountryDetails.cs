/*
 * Holds a country's energy-cost data: compile and source text, a currency, and a map from region
 * name to a cost kept as a string.
 */
using System.Collections.Generic;

namespace Obvilix.Console.MMC
{
    [System.Serializable()]
    public class CountryDetails : Obvilix.Console.Common.XmlSerializerComparable
    {
        private string m_DataCompiled;
        private string m_DataScource;
        private string m_Currency;
        /// <summary>
        /// The constructor leaves this null, so RegionToEnergyCost must be assigned before any
        /// entry is read. The property hands out the dictionary itself, so edits made through it
        /// change this object.
        /// </summary>
        private Dictionary<string, string> m_regionToEnergyCost;

        public string DataCompiled
        {
            get { return m_DataCompiled; }
            set { m_DataCompiled = value; }
        }

        public string DataScource
        {
            get { return m_DataScource; }
            set { m_DataScource = value; }
        }

        public string Currency
        {
            get { return m_Currency; }
            set { m_Currency = value; }
        }

        public Dictionary<string, string> RegionToEnergyCost
        {
            get { return m_regionToEnergyCost; }
            set { m_regionToEnergyCost = value; }
        }

        public CountryDetails()
        {

        }
    }
}
