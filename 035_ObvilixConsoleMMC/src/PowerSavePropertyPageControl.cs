/*
 * Shows the Power Save version and license state taken from a PowerSaveServerConfiguration, and
 * lets the user replace the key through EditLicenseDialog. The constructor turns the stored
 * absolute expiry (ticks) into a count of remaining days. ShowLicenseDetails turns key, type and
 * days into display strings, and SetLocalizedStrings pushes them into the labels. An accepted edit
 * replaces those three fields, marks the parent page dirty and redisplays. GetLicenseInfo reverses
 * the conversion, turning remaining days back into expiry ticks measured from the current time.
 */
using System;
using System.Data ;
using System.Text;
using System.Windows.Forms;
using System.ServiceModel;

using Obvilix.Console.MMC;
using Obvilix.Console.SDK;

using Microsoft.ManagementConsole;
using Obvilix.Console.MMC.PowerSaveConfigDlgs;
using Obvilix.Console.Common;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// Summary description for PowerSavePropertyPageControl.
    /// </summary>
    public partial class PowerSavePropertyPageControl : UserControl
    {
        private ICoreConsole m_console = null;
        private PowerSaveServerConfiguration m_configuration = null;
        private string    m_LicenseKey  = "";
        private string    m_strLicenseType    = "";
        private string    m_strLicenseExpDate = "";
        private bool      m_bExpired = false;
        ReportValuesPropertyPage m_parent = null;
        private int        m_nLicenseType;
        private int        m_nLicenseRemDays;

        public PowerSavePropertyPageControl(ReportValuesPropertyPage parent, ICoreConsole console, ref PowerSaveServerConfiguration configuration)
                                            
        {
            InitializeComponent();
            
            // Initialize variables
            m_console = console;

            m_parent = parent;

            m_configuration = configuration;

            // process about informationin configuration blob
            LicenseInfo li = m_configuration.LicenseInfoDetails;
            // An empty InstalledDate leaves the key empty, and ShowLicenseDetails is not run here.
            if (!string.IsNullOrEmpty(li.InstalledDate))
            {
                m_LicenseKey = li.Key;
                m_nLicenseType = li.Type;
                PowerSaveLicnseType licType = (PowerSaveLicnseType)m_nLicenseType;
                if (licType != PowerSaveLicnseType.LicenseType_NotForResale && licType != PowerSaveLicnseType.LicenseType_Standard)
                {
                    // ExpiryDate holds ticks and is compared with today's midnight. An expiry ten
                    // days after today's midnight gives 10. Anything on or before today, including
                    // later today, gives 0 or less and becomes -1, meaning expired.
                    DateTime licExpDate = new DateTime(li.ExpiryDate);
                    TimeSpan daysToExp  = licExpDate - DateTime.Now.Date;
                    if (daysToExp.Days <= 0)
                        m_nLicenseRemDays = -1;  //expired
                    else
                        m_nLicenseRemDays = daysToExp.Days;  
                }
                else
                {
                    // NotForResale and Standard licenses carry no expiry, so zero days is stored.
                    m_nLicenseRemDays = 0;
                }
                ShowLicenseDetails();

            }


            btnEdit.TabIndex = 0;
            btnEdit.Select();
        }

        private void
        ShowLicenseDetails()
        {
            PowerSaveLicnseType nLicenseType = PowerSaveLicnseType.LicenseType_First;
            nLicenseType = (PowerSaveLicnseType)m_nLicenseType;
            
            string decryptedKey = "";
            if (!string.IsNullOrEmpty(m_LicenseKey))
            {
                // If decryption yields nothing, the stored key is shown as is, which covers keys
                // saved unencrypted by the edit dialog.
                MsiHelper.DecryptString(m_LicenseKey, ref decryptedKey);
                if (string.IsNullOrEmpty(decryptedKey))
                    decryptedKey = m_LicenseKey;
            }
                        
            if (!string.IsNullOrEmpty(decryptedKey))
            {
                // The expiry date is rebuilt as now plus the remaining days. With -1 the date
                // falls on yesterday, TotalDays is -1 and the license is marked expired. With 0
                // the date is today and not expired, and for the two non-expiring types the switch
                // then replaces the date text with the "Never" string.
                DateTime licenseExpDate = DateTime.Now + new TimeSpan(m_nLicenseRemDays, 0, 0, 0);
                m_strLicenseExpDate = licenseExpDate.ToLongDateString();
                TimeSpan  daysToExp     = licenseExpDate.Date - DateTime.Now.Date;
                if ( daysToExp.TotalDays < 0 )
                {// expired
                    m_bExpired = true;
                }
            }
                       

            // Holds resource tag names, not text; SetLocalizedStrings resolves them. A type not
            // listed here keeps the previous tag.
            switch (nLicenseType)
            {
                case PowerSaveLicnseType.LicenseType_First:
                    m_strLicenseType = "";
                    break;
                case PowerSaveLicnseType.LicenseType_Eval:
                    m_strLicenseType   = "tag_pslt_Eval"; 
                    break;
                case PowerSaveLicnseType.LicenseType_NotForResale:
                    m_strLicenseType   = "tag_pslt_NotForResale";
                    m_strLicenseExpDate = PowerSaveResourceMgr.GetString("tag_psle_Never");
                    break;
                    
                case PowerSaveLicnseType.LicenseType_Standard:
                    m_strLicenseType  = "tag_pslt_Full"; 
                    m_strLicenseExpDate = PowerSaveResourceMgr.GetString("tag_psle_Never");
                    break;
                case PowerSaveLicnseType.LicenseType_Subscription:
                    m_strLicenseType   = "tag_pslt_Subscription";
                    break;
                case PowerSaveLicnseType.LicenseType_SubscriptionEval:
                    m_strLicenseType    = "tag_pslt_SubscriptionEval";
                    break;
                case PowerSaveLicnseType.LicenseType_SubscriptionNotForResale:
                    m_strLicenseType    = "tag_pslt_SubscriptionNotForResale";
                    break;
                    
            }

            tbLicenseKeyValue.Text = decryptedKey;
            SetLocalizedStrings();
        }

        private void SetLocalizedStrings()
        {
            lbLicenseExpired.Visible = false;

            lbVersion.Text      = PowerSaveResourceMgr.GetString("tag_Version");
            lbVersionValue.Text = PowerSaveConstants.AssemblyVersion;

            bool bLicenseKeyAvailable = !string.IsNullOrEmpty(m_LicenseKey);
            lbLicenseExpiryDate.Visible = bLicenseKeyAvailable;
            lbLicenseExpiry.Visible     = bLicenseKeyAvailable;
            lbLicenseExpired.Visible    = false;

            // When the resolved type text is empty, the type label is hidden; without a key the
            // thirty-day evaluation suffix is added.
            string strLicenseTypeText = PowerSaveResourceMgr.GetString(m_strLicenseType);
            if (strLicenseTypeText.Length > 0)
            {
                if (!bLicenseKeyAvailable)
                    lbLicenseType.Text = "[ " + strLicenseTypeText + " " + PowerSaveResourceMgr.GetString("tag_psle_ThirtyDayEval") + " ]";
                else
                   lbLicenseType.Text = "[ " + strLicenseTypeText + " ]";
            }
            else
            {
                lbLicenseType.Visible = false;
            }
            lbLicenseKey.Text = PowerSaveResourceMgr.GetString("tag_LicenseKeyWithColon");
            lbLicenseExpiry.Text = PowerSaveResourceMgr.GetString("tag_LicenseExpiresOnWithColon");
            
            
            // The "Expired" label shares the date label's position, so only one of them is shown.
            if (m_bExpired)
            {
                if (bLicenseKeyAvailable)
                {
                    lbLicenseExpired.Visible     =  true;
                    lbLicenseExpiryDate.Visible  =  false; 
                }

            }
            lbLicenseExpiryDate.Text = m_strLicenseExpDate;
            
            btnEdit.Text = PowerSaveResourceMgr.GetString("tag_EditButtonText");
        }

        private void btnEdit_Click(object sender, EventArgs e)
        {
            PowerSaveLicnseType nLicenseType = (PowerSaveLicnseType)m_nLicenseType;
            bool bCurrLicenseHasExpiry = nLicenseType != PowerSaveLicnseType.LicenseType_NotForResale && nLicenseType != PowerSaveLicnseType.LicenseType_Standard;
            
            EditLicenseDialog dialog = new EditLicenseDialog(bCurrLicenseHasExpiry, m_nLicenseRemDays);
            // Fields change only on OK. m_bExpired is cleared because the dialog rejects expired
            // keys, and ShowLicenseDetails recomputes it. Dirty lets the parent page know there is
            // something to save.
            if (m_console.ShowDialog(dialog) == DialogResult.OK)
            {
                m_LicenseKey      = dialog.LicenseKey;
                m_nLicenseType    = dialog.LicenseType;
                m_nLicenseRemDays = dialog.LicenseRemaingDays;
                m_bExpired        = false;
                m_parent.Dirty    = true;
                ShowLicenseDetails();
            }
        }

        public string LicenseKey
        {
            get
            {
                return m_LicenseKey;
            }
        }

        /// <summary>
        /// Returns null when no key is held. For expiring types, the expiry is now plus the
        /// remaining days, including the current time of day: 30 days gives ticks for this moment a
        /// month ahead. Non-expiring types store 0.
        /// </summary>
        public LicenseInfo
        GetLicenseInfo()
        {
            LicenseInfo licInfo = null;
            if (string.IsNullOrEmpty(m_LicenseKey))
                return licInfo;
            
            licInfo = new LicenseInfo();

            DateTime licenseExpDate = DateTime.Now;
            licenseExpDate = licenseExpDate.AddDays(m_nLicenseRemDays);

            licInfo.Key = m_LicenseKey;
            licInfo.Type = m_nLicenseType;
            PowerSaveLicnseType licType = (PowerSaveLicnseType)m_nLicenseType;
            if (licType != PowerSaveLicnseType.LicenseType_NotForResale && licType != PowerSaveLicnseType.LicenseType_Standard)
            {
                licInfo.ExpiryDate = licenseExpDate.Ticks;
            }
            else
            {
                licInfo.ExpiryDate  = 0;
            }


            
            // InstalledDate is copied from the configuration given to the constructor, not from
            // the edit.
            licInfo.InstalledDate = m_configuration.LicenseInfoDetails.InstalledDate; 
            
            return licInfo;
        }
    }
}
