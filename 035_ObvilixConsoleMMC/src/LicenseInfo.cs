using System;
using Microsoft.Win32;
using System.Management;
using System.Xml.Serialization;

namespace Obvilix.Console.MMC
{
    #region  License Information Data
    /// <summary>
    /// License information . holds the Key and its related parameters
    /// </summary>
    [Serializable]
    public class LicenseInfo : Obvilix.Console.Common.XmlSerializerComparable
    {
        string m_Key;
        string m_InstalledDate;
        long m_ExpiryDate;
        int m_Type;

        /// <summary>
        /// Starts with an empty key and dates, a zero expiry and type 0, which the Type summary
        /// lists as evaluation.
        /// </summary>
        public LicenseInfo()
        {
            m_Key = "";
            m_InstalledDate = "";
            m_ExpiryDate = 0;
            m_Type = 0;
        }

        /// <summary>
        /// Key string Text
        /// </summary>
        public string Key
        {
            get { return m_Key; }
            set { m_Key = value; }
        }
        /// <summary>
        /// Installed date . In UTC format.
        /// </summary>
        public string InstalledDate
        {
            get { return m_InstalledDate; }
            set { m_InstalledDate = value; }
        }
        /// <summary>
        /// ExpiryDate in UTC format
        /// </summary>
        public long ExpiryDate
        {
            get { return m_ExpiryDate; }
            set { m_ExpiryDate = value; }
        }
        /// <summary>
        /// Type of License
        /// 0 - Evalluation
        /// 1 - Purchased
        /// 2 - Expired
        /// </summary>
        public int Type
        {
            get { return m_Type; }
            set { m_Type = value; }
        }
       
    };
    #endregion
}
