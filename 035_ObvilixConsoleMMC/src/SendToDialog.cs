/*
 * Collects optional contact details and comments in a modal dialog and returns them, trimmed,
 * through read-only properties. The constructor builds the controls, then replaces their captions
 * with strings from PowerSaveResourceMgr. Send closes the dialog with OK only when the email field
 * is empty or passes a simple shape check. Otherwise an error box is shown and the dialog stays
 * open. Cancel closes it with Cancel.
 */
using System;
using System.Windows.Forms;
using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC
{
    public partial class SendToDialog : CoreForm
    {
        #region Public Fields

        public string SenderName
        {
            get { return txtName.Text.Trim(); }
        }

        public string EmailAddress
        {
            get { return txtEmailAddress.Text.Trim(); }
        }

        public string TkNumber
        {
            get { return txtTkNumber.Text.Trim(); }
        }

        public string PhoneNumber
        {
            get { return txtPhoneNumber.Text.Trim(); }
        }

        public string Comments
        {
            get { return txtComments.Text.Trim(); }
        }

        #endregion

        #region Constructors

        public SendToDialog()
        {
            InitializeComponent();
            // This must follow InitializeComponent, because the labels and buttons exist only
            // after it runs.
            SetLocalizedStrings();
        }

        #endregion

        #region Private Methods

        private void SetLocalizedStrings()
        {
            Text = PowerSaveResourceMgr.GetString("tag_stfd_title");
            lbMessage.Text = PowerSaveResourceMgr.GetString("tag_stfd_message");
            lbName.Text = PowerSaveResourceMgr.GetString("tag_stfd_name");
            lbEmailAddress.Text = PowerSaveResourceMgr.GetString("tag_stfd_email");
            lbPhoneNumber.Text = PowerSaveResourceMgr.GetString("tag_stfd_phoneNo");
            lbTkNumber.Text = PowerSaveResourceMgr.GetString("tag_stfd_tkNumber");
            lbComments.Text = PowerSaveResourceMgr.GetString("tag_stfd_comments");
            btnSend.Text = PowerSaveResourceMgr.GetString("tag_SendButtonText");
            btnCancel.Text = PowerSaveResourceMgr.GetString("tag_CancelButtonText");
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = System.Windows.Forms.DialogResult.Cancel;
        }

        /// <summary>
        /// When the check fails, DialogResult stays unset, so a modal dialog remains open for the
        /// user to correct the address.
        /// </summary>
        private void btnSend_Click(object sender, EventArgs e)
        {
            if (ValidateData())
            {
                DialogResult = System.Windows.Forms.DialogResult.OK;
            }
        }

        /// <summary>
        /// An empty field passes, but a whitespace-only one is checked and fails.
        /// </summary>
        private bool ValidateData()
        {
            if (txtEmailAddress.Text.Length > 0)
            {
                bool isValidEmailAddress = false;

                string emailAddress = txtEmailAddress.Text;
                int atSignIndex = emailAddress.LastIndexOf( '@');
                // This requires an '@' that is not the first character.
                if (atSignIndex != -1 && atSignIndex > 0)
                {
                    int dotIndex = emailAddress.LastIndexOf( '.');
                    if (dotIndex != -1 && ((dotIndex - atSignIndex > 2) && emailAddress.Length - dotIndex > 2))
                    {
                        isValidEmailAddress = true;
                    }
                }

                if (!isValidEmailAddress)
                {
                    MessageBox.Show(PowerSaveResourceMgr.GetString("tag_stfd_invalidEmailMessage"),
                                        PowerSaveResourceMgr.GetString("tag_ErrorMsgBoxTitle"),
                                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    // Selecting the text lets the user retype it straight away.
                    txtEmailAddress.SelectAll();
                    return false;
                }
            }

            return true;
        }

        #endregion

    }
}
