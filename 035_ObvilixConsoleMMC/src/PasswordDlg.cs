/*
 * Shows two masked boxes and returns the first box's text through Password once btnOk_Click finds
 * both entries equal; Cancel closes through its own DialogResult.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// Asks for the Power Save password twice; OK is taken only when both entries match.
    /// </summary>
    public class PasswordDlg : CoreForm
    {
        private Label lblPassword;
        private Label lblConfirmPassword;
        private TextBox tbPassword;
        private TextBox tbConfirmPassword;
        private Button btnOk;
        private Button btnCancel;

        public PasswordDlg()
        {
            InitializeComponent();
            Text = PowerSaveResourceMgr.GetString("tag_PowerSavePasswordDlgTitle");
            lblPassword.Text = PowerSaveResourceMgr.GetString("tag_Password");
            lblConfirmPassword.Text = PowerSaveResourceMgr.GetString("tag_ConfirmPassword");
            btnOk.Text = PowerSaveResourceMgr.GetString("tag_common_btnOk");
            btnCancel.Text = PowerSaveResourceMgr.GetString("tag_common_btnCancel");
        }

        public string Password
        {
            // Returned untrimmed, exactly as typed.
            get { return tbPassword.Text; }
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            // Exact, case-sensitive comparison. Two empty boxes count as matching, so an empty
            // password is accepted.
            if (tbPassword.Text != tbConfirmPassword.Text)
            {
                MessageBox.Show(this, PowerSaveResourceMgr.GetString("tag_ad_ConfirmNewPassword"), Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                // The confirm box keeps its text and gets focus; the form stays open because
                // DialogResult is not set.
                tbConfirmPassword.Focus();
                return;
            }
            DialogResult = DialogResult.OK;
            Close();
        }

        private void InitializeComponent()
        {
            lblPassword = new Label();
            lblConfirmPassword = new Label();
            tbPassword = new TextBox();
            tbConfirmPassword = new TextBox();
            btnOk = new Button();
            btnCancel = new Button();
            SuspendLayout();
            lblPassword.Location = new Point(12, 15);
            lblPassword.Size = new Size(120, 20);
            tbPassword.Location = new Point(140, 12);
            tbPassword.Size = new Size(180, 20);
            tbPassword.UseSystemPasswordChar = true;
            lblConfirmPassword.Location = new Point(12, 45);
            lblConfirmPassword.Size = new Size(120, 20);
            tbConfirmPassword.Location = new Point(140, 42);
            tbConfirmPassword.Size = new Size(180, 20);
            tbConfirmPassword.UseSystemPasswordChar = true;
            btnOk.Location = new Point(164, 80);
            btnOk.Size = new Size(75, 23);
            btnOk.Click += new EventHandler(btnOk_Click);
            btnCancel.Location = new Point(245, 80);
            btnCancel.Size = new Size(75, 23);
            btnCancel.DialogResult = DialogResult.Cancel;
            AcceptButton = btnOk;
            CancelButton = btnCancel;
            ClientSize = new Size(334, 115);
            Controls.AddRange(new Control[] { lblPassword, tbPassword, lblConfirmPassword, tbConfirmPassword, btnOk, btnCancel });
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ResumeLayout(false);
        }
    }
}
