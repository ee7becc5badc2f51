/*
 * Collects and checks a policy name. PolicyName returns the trimmed text box value. OK closes the
 * form with DialogResult.OK only after btnOk_Click finds no error; otherwise a localized error is
 * shown and focus returns to the box. Cancel closes through its own DialogResult.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// Asks for the name of a new policy. The name must not be empty, hold characters a group name
    /// can't, be the reserved "Default" or match (upper-cased) one of the given names.
    /// </summary>
    public class NewPolicyDialog : CoreForm
    {
        /// <summary>
        /// Expected to hold names that are already upper-cased, because only the typed name is
        /// upper-cased before the exact Contains match; a null list skips the duplicate check.
        /// </summary>
        private List<string> m_upperCaseExistingNames;
        private Label lblPolicyName;
        private TextBox tbPolicyName;
        private Button btnOk;
        private Button btnCancel;

        public NewPolicyDialog(List<string> upperCaseExistingPolicyNames)
        {
            m_upperCaseExistingNames = upperCaseExistingPolicyNames;
            InitializeComponent();
            Text = PowerSaveResourceMgr.GetString("tag_NewPolicyDlg_TitleTxt");
            lblPolicyName.Text = PowerSaveResourceMgr.GetString("tag_NewPolicyDlg_lblPolicyName");
            btnOk.Text = PowerSaveResourceMgr.GetString("tag_common_btnOk");
            btnCancel.Text = PowerSaveResourceMgr.GetString("tag_common_btnCancel");
        }

        public string PolicyName
        {
            get { return tbPolicyName.Text.Trim(); }
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            string error = null;
            // The checks run in order and the first failure wins. Each check reads the trimmed
            // name, so "  default " becomes "default" and fails the reserved-name check.
            if (PolicyName.Length == 0)
                error = "tag_ppced_Error_EnterPolicyName";
            else if (PolicyName.IndexOfAny(new char[] { '\\', '/', ':', '*', '?', '"', '<', '>', '|' }) >= 0)
                error = "tag_ppced_Error_PolicyNameInvalidCharacters";
            else if (string.Equals(PolicyName, "Default", StringComparison.OrdinalIgnoreCase))
                error = "tag_ppced_Error_ReservedPolicyName";
            else if (m_upperCaseExistingNames != null && m_upperCaseExistingNames.Contains(PolicyName.ToUpper()))
                error = "tag_ppced_Error_PolicyNameAlreadyExists";

            if (error != null)
            {
                MessageBox.Show(this, PowerSaveResourceMgr.GetString(error), Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                tbPolicyName.Focus();
                return;
            }
            // DialogResult is set here rather than on the button, so both a click and Enter
            // (through AcceptButton) pass validation before the form closes.
            DialogResult = DialogResult.OK;
            Close();
        }

        private void InitializeComponent()
        {
            lblPolicyName = new Label();
            tbPolicyName = new TextBox();
            btnOk = new Button();
            btnCancel = new Button();
            SuspendLayout();
            lblPolicyName.Location = new Point(12, 15);
            lblPolicyName.Size = new Size(100, 20);
            tbPolicyName.Location = new Point(118, 12);
            tbPolicyName.Size = new Size(200, 20);
            tbPolicyName.MaxLength = 64;
            btnOk.Location = new Point(162, 50);
            btnOk.Size = new Size(75, 23);
            btnOk.Click += new EventHandler(btnOk_Click);
            btnCancel.Location = new Point(243, 50);
            btnCancel.Size = new Size(75, 23);
            btnCancel.DialogResult = DialogResult.Cancel;
            AcceptButton = btnOk;
            CancelButton = btnCancel;
            ClientSize = new Size(332, 85);
            Controls.AddRange(new Control[] { lblPolicyName, tbPolicyName, btnOk, btnCancel });
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ResumeLayout(false);
        }
    }
}
