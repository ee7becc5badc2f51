/*
 * Holds the administrator-level settings as a flat set of get/set properties. Each property is
 * backed one-to-one by a private field, with no validation, conversion or side effects. No member
 * reads or changes another, so values can be set in any order. Every string starts as null, and
 * every flag, number and enum starts at its default until assigned.
 */
using System;
using Obvilix.Console.Common;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// Internal, so only this assembly can use it. It declares no constructor, so only the implicit
    /// parameterless one exists and none of the fields below are initialised beyond their defaults.
    /// </summary>
    internal class AdministratorDefinition : XmlSerializerComparable
    {
        /// <summary>
        /// Starts at the enum's zero value, since nothing in the class assigns it.
        /// </summary>
        private EPowerSaveMode m_eCurrPowerSaveMode;
        private EPowerSaveLicenseType m_eLicenseType;
        /// <summary>
        /// Kept apart from m_strActiveECPName; nothing here keeps the id and the name in step.
        /// </summary>
        private int				m_iActiveECPId;
        /// <summary>
        /// A plain int with no range check, so zero or negative hour counts are stored as given.
        /// </summary>
        private int             m_iStayAwakeHours;
        private bool			m_bEnablePasswordProtection;
        private bool			m_bOverrideWindowsPowerOptions;
        private bool			m_bResumePasswordChallenge;
        private bool			m_bLogoffBeforePoweroff;
        private bool			m_bAllowKeyboardToWakup;
        private bool			m_bAllowMouseToWakeup;
        private bool			m_bAllowNICToWakeup;
        private bool            m_bSaveOpenDocuments;
        private bool            m_bNotifyUserOnceDocSaved;
        private bool            m_bHideSystemTrayIcon;
        private bool            m_bHideEcoFactsMessage;
        /// <summary>
        /// An independent flag: assigning LicenseKey does not set it, so code that changes the key
        /// must set this itself.
        /// </summary>
        private bool            m_bLicenseKeyChanged;
        private bool            m_bStayAwake;
        /// <summary>
        /// Password and its confirmation are stored separately and never compared in this class.
        /// </summary>
        private string			m_strPassword;
        private string			m_strConfirmPassword;
        private string			m_strActiveECPName;
        private string			m_strDiscoveredMonitor;
        private string			m_strDiscoveredComputer;
        private string          m_strSaveLocation;
        /// <summary>
        /// The expiry date is kept as text; nothing here parses it or checks its format.
        /// </summary>
        private string          m_strExpiryDate;
        private string          m_strLicenseKey;
        private bool            m_LocalWakeupEnabled;
        private int m_DeferPowerManagementHours;

        public EPowerSaveMode CurrPowerSaveMode
        {
            get { return m_eCurrPowerSaveMode; }
            set { m_eCurrPowerSaveMode = value; }
        }
        public bool EnablePasswordProtection
        {
            get { return m_bEnablePasswordProtection; }
            set { m_bEnablePasswordProtection = value; }
        }
        /// <summary>
        /// Returns exactly the stored text; no hashing or masking happens in this property.
        /// </summary>
        public string Password
        {
            get { return m_strPassword; }
            set { m_strPassword = value; }
        }
        public string ConfirmPassword
        {
            get { return m_strConfirmPassword; }
            set { m_strConfirmPassword = value; }
        }
        public bool OverrideWindowsPowerOptions
        {
            get { return m_bOverrideWindowsPowerOptions; }
            set { m_bOverrideWindowsPowerOptions = value; }
        }
        public bool ResumePasswordChallenge
        {
            get { return m_bResumePasswordChallenge; }
            set { m_bResumePasswordChallenge = value; }
        }
        public bool LogoffBeforePoweroff
        {
            get { return m_bLogoffBeforePoweroff; }
            set { m_bLogoffBeforePoweroff = value; }
        }
        public bool AllowKeyboardToWakup
        {
            get { return m_bAllowKeyboardToWakup; }
            set { m_bAllowKeyboardToWakup = value; }
        }
        public bool AllowMouseToWakeup
        {
            get { return m_bAllowMouseToWakeup; }
            set { m_bAllowMouseToWakeup = value; }
        }
        public bool AllowNICToWakeup
        {
            get { return m_bAllowNICToWakeup; }
            set { m_bAllowNICToWakeup = value; }
        }
        public int ActiveECPId
        {
            get { return m_iActiveECPId; }
            set { m_iActiveECPId = value; }
        }
        public string ActiveECPName
        {
            get { return m_strActiveECPName; }
            set { m_strActiveECPName = value; }
        }
        public string DiscoveredMonitor
        {
            get { return m_strDiscoveredMonitor; }
            set { m_strDiscoveredMonitor = value; }
        }
        public string DiscoveredComputer
        {
            get { return m_strDiscoveredComputer; }
            set { m_strDiscoveredComputer = value; }
        }
        public bool SaveOpenDocuments
        {
            get { return m_bSaveOpenDocuments; }
            set { m_bSaveOpenDocuments = value; }
        }
        public bool NotifyUserOnceDocSaved
        {
            get { return m_bNotifyUserOnceDocSaved; }
            set { m_bNotifyUserOnceDocSaved = value; }
        }
        public string SaveLocation
        {
            get { return m_strSaveLocation; }
            set { m_strSaveLocation = value; }
        }
        public bool HideSystemTrayIcon
        {
            get { return m_bHideSystemTrayIcon; }
            set { m_bHideSystemTrayIcon = value; }
        }
        public bool HideEcoFactsMessage
        {
            get { return m_bHideEcoFactsMessage; }
            set { m_bHideEcoFactsMessage = value; }
        }
        /// <summary>
        /// The property name StayAwakeMode differs from its field m_bStayAwake, so search for both
        /// when tracing where it is used.
        /// </summary>
        public bool StayAwakeMode
        {
            get { return m_bStayAwake; }
            set { m_bStayAwake = value; }
        }
        /// <summary>
        /// Separate from StayAwakeMode; this class does not tie the hour count to whether that mode
        /// is on.
        /// </summary>
        public int StayAwakeHours
        {
            get { return m_iStayAwakeHours; }
            set { m_iStayAwakeHours = value; }
        }
        public EPowerSaveLicenseType LicenseType
        {
            get { return m_eLicenseType; }
            set { m_eLicenseType = value; }
        }
        public bool LicenseKeyChanged
        {
            get {return m_bLicenseKeyChanged;}
            set {m_bLicenseKeyChanged = value;}
        }
        public string ExpiryDate
        {
            get { return m_strExpiryDate; }
            set { m_strExpiryDate = value; }
        }
        public string LicenseKey
        {
            get {return m_strLicenseKey;}
            set {m_strLicenseKey = value;}

        }
        public bool LocalWakeupEnabled
        {
            get { return m_LocalWakeupEnabled; }
            set { m_LocalWakeupEnabled = value; }
        }
        /// <summary>
        /// Like StayAwakeHours, this accepts any int, including zero or negative values.
        /// </summary>
        public int DeferPowerManagementHours
        {
            get { return m_DeferPowerManagementHours; }
            set { m_DeferPowerManagementHours = value; }
        }
    }
}
