/*
 * Prompts for a Power Save license key and checks it with
 * PowerSaveLiscenseManager._ValidateLicense. On success it keeps the key, its type and its
 * remaining days, which the caller reads through the three read-only properties. OK closes the
 * dialog with DialogResult.OK only when validation passes. An invalid or expired key shows an
 * error and leaves the dialog open with focus in the text box, while Cancel just closes it.
 */
using System;
using System.Data;
using System.Text;
using System.Windows.Forms;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Microsoft.ManagementConsole;

namespace Obvilix.Console.MMC.PowerSaveConfigDlgs
{
    public partial class EditLicenseDialog : CoreForm
    {
        /// <summary>
        /// Starts empty rather than null, so LicenseKey reads as empty after a cancel.
        /// </summary>
        private string m_sLicenseKey = "";
        private int m_nLicenseType;
        private int m_nLicenseRemDays;
        private bool m_bCurrLicenseHasExpiry;
        private int m_iCurrLicenseRemDays;

        public EditLicenseDialog(bool bCurrLicenseHasExpiry, int iCurrLicenseRemDays)
        {
            m_bCurrLicenseHasExpiry = bCurrLicenseHasExpiry;
            m_iCurrLicenseRemDays   = iCurrLicenseRemDays;
            InitializeComponent();
            SetLocalizedStrings();
        }

        private void SetLocalizedStrings()
        {
            Text = PowerSaveResourceMgr.GetString("tag_eld_EditLicenseDialogText");
            lbEnterKey.Text = PowerSaveResourceMgr.GetString("tag_eld_EnterLicenseLabelText");
            btnOk.Text = PowerSaveResourceMgr.GetString("tag_OKButtonText");
            btnCancel.Text = PowerSaveResourceMgr.GetString("tag_CancelButtonText");

            // Localized text can change the auto-sized label width, so the layout is rebuilt from
            // it. The box sits 35 pixels past the label's right edge, the form is the box's right
            // edge plus 25, and the buttons align under the box. For a label at X 12 with width
            // 75, the box lands at 122 and the form is 328 wide.
            tbLicenseKey.Left = lbEnterKey.Location.X + lbEnterKey.Width + 35;
            Width = tbLicenseKey.Location.X + tbLicenseKey.Width + 25;
            btnOk.Left = tbLicenseKey.Location.X;
            btnCancel.Left = btnOk.Left + btnOk.Width + 30;
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            if (ValidateLicense())
            {
                DialogResult = DialogResult.OK;
            }
        }

        private bool
        ValidateLicense()
        {
            bool bExpired = false;
            int  nLicenseType = 0;
            int  nRemDays = 0;
            // A key can validate and still be expired, so the expiry flag is checked separately to
            // give its own message.
            if (PowerSaveLiscenseManager._ValidateLicense(tbLicenseKey.Text, ref bExpired, ref nLicenseType, ref nRemDays))
            {
                if (bExpired)
                {
                    MessageBox.Show(PowerSaveResourceMgr.GetString("tag_tar_ExpiredLicenseKey"), Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    tbLicenseKey.Focus();
                    return false;
                }

                string sEncKey;
                // When encryption fails the plain key is kept; the property page shows the stored
                // text when decryption yields nothing.
                if (!MsiHelper.EncryptString(tbLicenseKey.Text, out sEncKey))
                    m_sLicenseKey = tbLicenseKey.Text;
                else
                    m_sLicenseKey = sEncKey;
                
                m_nLicenseType  = nLicenseType;
                m_nLicenseRemDays = nRemDays;
                return true;
            }
            
            MessageBox.Show(PowerSaveResourceMgr.GetString("tag_tar_invalidLicenseKey"), Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            tbLicenseKey.Focus();
            return false;
        }

        public string LicenseKey
        {
            get
            {
                return m_sLicenseKey;
            }
        }

        public int LicenseType
        {
            get
            {
                return m_nLicenseType;
            }
        }

        public int LicenseRemaingDays
        {
            get
            {
                return m_nLicenseRemDays;
            }
        }
    }
}
