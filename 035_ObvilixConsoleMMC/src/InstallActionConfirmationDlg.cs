/*
 * Asks whether to install with an immediate restart, without one, or not at all. The answer comes
 * back as DialogResult plus the InstallWithoutRestart flag; Install and Restart closes with OK
 * through its designer-set DialogResult.
 */
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Obvilix.Console.SDK;
using Obvilix.Console.MMC;

namespace Obvilix.Console.MMC
{
	public partial class InstallActionConfirmationDlg : CoreForm
	{
		/// <summary>
		/// Stays false unless the without-restart button is clicked, so OK with false means install
		/// and restart.
		/// </summary>
		private bool m_bInstallWithoutRestart;


		public InstallActionConfirmationDlg()
		{
			InitializeComponent();
			// The designer assigns the picture box no image, so the system Information icon is set
			// here.
			pictureBox1.Image = SystemIcons.Information.ToBitmap();
			// Runs after InitializeComponent so the localized texts replace the designer's default
			// texts.
			SetLocalizedStrings();
		}

		private void SetLocalizedStrings()
		{
			this.Text = PowerSaveResourceMgr.GetString("tag_wlv_TaskNameInstallWks");
			lbl_ConfirmationMsg.Text = PowerSaveResourceMgr.GetString("tag_iacd_InstallActionConfirmationMsg");
			lblHowToInstall.Text = PowerSaveResourceMgr.GetString("tag_iacd_InstallActionMsg");
			btnInstallAndRestart.Text = PowerSaveResourceMgr.GetString("tag_iacd_InstallAndRestart");
			btnInstallWithoutRestart.Text = PowerSaveResourceMgr.GetString("tag_iacd_InstallWithoutRestart");
			btnCancel.Text = PowerSaveResourceMgr.GetString("tag_CancelButtonText");
		}

		public bool InstallWithoutRestart
		{
			get { return m_bInstallWithoutRestart; }
		}

		private void btnCancel_Click(object sender, EventArgs e)
		{
			this.DialogResult = DialogResult.Cancel;
			this.Close();
		}

		private void btnInstallWithoutRestart_Click(object sender, EventArgs e)
		{
			// Set before closing, so the caller can read it once the dialog returns OK.
			m_bInstallWithoutRestart = true;
			this.DialogResult = DialogResult.OK;
			this.Close();
		}
	}
}
