/*
 * A modal expiry notice for an evaluation period. It shows up to three rich-text lines with counts
 * of workstations that have expired or will expire within five or ten days, plus localized help
 * and purchase links. The caller sets the three counts through the properties, then calls
 * SetLocalizedStrings, which fills every control and closes the gaps left by zero counts. When the
 * dialog closes with the reminder box checked, the OK handler writes a next-notification time to
 * the registry.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using System.Runtime.InteropServices;

using Microsoft.Win32;

namespace Obvilix.Console.MMC
{
    public class ExpiryNotificationDlg : SDK.CoreForm
    {
        /// <summary>
        /// Workstation counts read only by SetLocalizedStrings; a value of zero leaves the matching
        /// rich-text line hidden and its slot reused by the lines below.
        /// </summary>
        int m_iNumberOfExpiredWks = 0;
        int m_iNumberOfWksExpireWithin5Days = 0;
        int m_iNumberOfWksExpireWithin10Days = 0;

        /// <summary>
        /// Help file path
        /// </summary>
        string m_helpFilepath = "";

        /// <summary>
        /// Stores the original location of the Expired Wks label
        /// </summary>
        Point m_ExpiredWksLabelOrgLocation = Point.Empty;
        /// <summary>
        /// Stores the original location of the Wks ExpireWithin 5 Days label
        /// </summary>
        Point m_ExpireWithin5DaysLabelOrgLocation = Point.Empty;
        /// <summary>
        /// Stores the original location of the Wks ExpireWithin 10 Days label
        /// </summary>
        Point m_ExpireWithin10DaysLabelOrgLocation = Point.Empty;

        /// <summary>
        /// Designer container, released in Dispose when disposing is true.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private CheckBox checkBox_doNotRemind;
        private Button btn_Ok;
        private Panel panel_ExpiryNotifMsg;
        private Label label_ExpiryNotifMsgTitle;
        private Label label_seeValueOfPS;
        private LinkLabel linkLabel_learnGeneratingReport;
        private Label label_purchasePowerSave;
        private LinkLabel linkLabel_purchasePSMsg;
        private Label label_note;
        private Label label_noteText;
        private RichTextBox rtb_ExpiredWks;
        private RichTextBox rtb_WksExpireWithin5Days;
        private RichTextBox rtb_WksExpireWithin10Days;


        /// <summary>
        /// Constructor
        /// </summary>
        public ExpiryNotificationDlg(string helpFilepath)
        {
            // pass on reference to help file
            m_helpFilepath = helpFilepath;

            // The three rich-text positions are captured only after InitializeComponent has placed
            // the controls, so they hold the designer layout: (167,43), (167,64) and (167,90).
            InitializeComponent();

            // store the original label locations
            m_ExpiredWksLabelOrgLocation = this.rtb_ExpiredWks.Location;
            m_ExpireWithin5DaysLabelOrgLocation = this.rtb_WksExpireWithin5Days.Location;
            m_ExpireWithin10DaysLabelOrgLocation = this.rtb_WksExpireWithin10Days.Location;
        }

        #region Properties

        /// <summary>
        /// Plain storage; set these before SetLocalizedStrings, because the text and layout are
        /// built from the values at that call.
        /// </summary>
        public int NumberOfExpiredWks
        {
            set { m_iNumberOfExpiredWks = value; }
            get { return m_iNumberOfExpiredWks; }
        }

        public int NumberOfWksExpireWithin5Days
        {
            set { m_iNumberOfWksExpireWithin5Days = value; }
            get { return m_iNumberOfWksExpireWithin5Days; }
        }

        public int NumberOfWksExpireWithin10Days
        {
            set { m_iNumberOfWksExpireWithin10Days = value; }
            get { return m_iNumberOfWksExpireWithin10Days; }
        }

        #endregion

        /// <summary>
        /// Set the localized strings to the controls
        /// </summary>
        public void SetLocalizedStrings()
        {
            // init rich text values
            rtb_ExpiredWks.Rtf = "";
            // Every line is cleared, hidden and returned to its designer position first, so a
            // repeated call starts from the same state whatever an earlier call moved.
            rtb_WksExpireWithin5Days.Rtf = "";
            rtb_WksExpireWithin10Days.Rtf = "";
            // hide rich text
            rtb_ExpiredWks.Visible = false;
            rtb_WksExpireWithin5Days.Visible = false;
            rtb_WksExpireWithin10Days.Visible = false;
            // init location of text boxes
            rtb_ExpiredWks.Location = m_ExpiredWksLabelOrgLocation;
            rtb_WksExpireWithin5Days.Location = m_ExpireWithin5DaysLabelOrgLocation;
            rtb_WksExpireWithin10Days.Location = m_ExpireWithin10DaysLabelOrgLocation;

            // RTF string
            string sRTFString = "{\\rtf1\\unicode{\\colortbl ;\\red0\\green0\\blue0;\\red255\\green0\\blue0;}";

            this.Text = PowerSaveResourceMgr.GetString("tag_end_expiryNotificationDlgTitle");
            this.label_ExpiryNotifMsgTitle.Text = PowerSaveResourceMgr.GetString("tag_end_expiryNotifMsgTitle");

            #region RTF Text Box Visibility and Text Values

            // To handled the case that weks are expired & not expired

            if (m_iNumberOfExpiredWks != 0)  // expired wks is not zero
            {
                this.rtb_ExpiredWks.Rtf = sRTFString + string.Format(PowerSaveResourceMgr.GetString("tag_end_numberOfExpiredWksText"), m_iNumberOfExpiredWks);
                this.rtb_ExpiredWks.Visible = true;
            }
            else // no expired workstations
            {
                // Layout trace with no expired workstations: the ten-day line moves to the
                // five-day position plus 5, giving (167,69), and the five-day line takes the
                // expired slot at (167,43).
                Point locationAdjust = this.rtb_WksExpireWithin5Days.Location;
                locationAdjust.Y += 5;
                this.rtb_WksExpireWithin10Days.Location = locationAdjust;
                this.rtb_WksExpireWithin5Days.Location = this.rtb_ExpiredWks.Location;
            }

            if (m_iNumberOfWksExpireWithin5Days != 0) // some wks expire within 5 days
            {
                this.rtb_WksExpireWithin5Days.Rtf = sRTFString + string.Format(PowerSaveResourceMgr.GetString("tag_end_numberOfWksExpireWithinNDaysText"),
                                                                m_iNumberOfWksExpireWithin5Days, PowerSaveResourceMgr.GetString("tag_end_fiveDays"));
                this.rtb_WksExpireWithin5Days.Visible = true;
            }
            else
            {
                // Uses the five-day line's current position, which was already shifted if there
                // were no expired workstations. So when both counts are zero the ten-day line
                // lands at (167,43); with only the five-day count zero it lands at (167,64).
                this.rtb_WksExpireWithin10Days.Location = this.rtb_WksExpireWithin5Days.Location;
            }
            this.rtb_WksExpireWithin10Days.ImeMode = ImeMode.Katakana;
            // The ten-day line is shown only for a nonzero count; its position has already been
            // settled by the two branches above.
            if (m_iNumberOfWksExpireWithin10Days != 0) // some wks expire within 10 days
            {
                this.rtb_WksExpireWithin10Days.Rtf = sRTFString + string.Format(PowerSaveResourceMgr.GetString("tag_end_numberOfWksExpireWithinNDaysText"),
                                                                m_iNumberOfWksExpireWithin10Days, PowerSaveResourceMgr.GetString("tag_end_tenDays"));
                this.rtb_WksExpireWithin10Days.Visible = true;
            }

            #endregion

            this.label_seeValueOfPS.Text = PowerSaveResourceMgr.GetString("tag_end_seeValueOfPSText");
            this.linkLabel_learnGeneratingReport.Text = PowerSaveResourceMgr.GetString("tag_end_learnGeneratingReportText");
            this.label_purchasePowerSave.Text = PowerSaveResourceMgr.GetString("tag_end_purchasePowerSaveText");
            string linkText = PowerSaveResourceMgr.GetString("tag_end_purchasePSMsgText");
            string strURL = "www.obvilix.com";
            // Only the first occurrence of the site text inside the localized message becomes the
            // clickable area. The rest of the message stays plain label text.
            int URLstart = linkText.IndexOf(strURL);
            this.linkLabel_purchasePSMsg.Text = linkText;
            this.linkLabel_purchasePSMsg.LinkArea = new LinkArea(URLstart, strURL.Length);
            this.label_note.Text = PowerSaveResourceMgr.GetString("tag_end_expiryNotifNote");
            this.label_noteText.Text = PowerSaveResourceMgr.GetString("tag_end_expiryNotifNoteText");

            this.checkBox_doNotRemind.Text = PowerSaveResourceMgr.GetString("tag_end_doNotRemindFor5days");
        }

        /// <summary>
        /// If requested, postpone the next expiry notification by 5 days, then close the dialog
        /// </summary>
        private void btn_Ok_Click(object sender, EventArgs e)
        {
            if (this.checkBox_doNotRemind.Checked)
            {
                // Opened writable under HKEY_LOCAL_MACHINE; if the key is absent, OpenSubKey
                // returns null and nothing is stored, but the dialog still closes.
                RegistryKey myKey = Registry.LocalMachine.OpenSubKey("Software\\Obvilix\\Obvilix Core 3 Console\\Loadins\\Power Save", true);
                if (myKey != null)
                {
                    try // to ignore error
                    {
                        // In Win32, value is of datatype datetime - stored as ticks values
                        // so do the equivalent in managed code
                        TimeSpan delay = new TimeSpan(5, 00, 00, 00);
                        // Five days after midnight of the current day, stored as a 64-bit tick
                        // count in units of 100 nanoseconds. Any failure while writing is
                        // swallowed so closing is not blocked.
                        DateTime nextDateToNotify = DateTime.Today + delay;
                        myKey.SetValue("NextExpiryNotificationTime", nextDateToNotify.Ticks);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            // The button also serves as the form's CancelButton, so pressing Escape runs this same
            // handler, including the registry write when the box is checked.
            this.Close();
        }

        private void linkLabel_purchasePSMsg_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Opens a fixed purchase address through the shell, whichever part of the label was
            // clicked, then marks the link as visited.
            System.Diagnostics.Process.Start(@"http://www.obvilix.com/purchase");
            this.linkLabel_purchasePSMsg.LinkVisited = true;
        }

        private void linkLabel_learnGeneratingReport_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // ShowHelp opens the help file at the report topic; any exception, such as a missing
            // file, is swallowed and nothing is shown.
            try
            {
                // show context-sensitive help to the activated form
                Help.ShowHelp(this, m_helpFilepath, "PowerSave/Chapter/Generating_Power_Save_Reports.htm");
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Shared Enter handler for the three read-only rich-text boxes. Focus moves straight to
        /// OK, so tabbing or clicking never leaves a caret inside the message text.
        /// </summary>
        private void rtb_Enter_RedirectFocusToOKButton(object sender, System.EventArgs e)
        {
            this.btn_Ok.Focus();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Releases the designer container only on explicit disposal, then lets the base form
            // free its own resources.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Designer layout: a white panel with a background image holds the title, the three
        /// stacked rich-text lines, the help and purchase links, and the note. Below it sit the
        /// reminder check box and OK. Its English texts are replaced by SetLocalizedStrings.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExpiryNotificationDlg));
            this.checkBox_doNotRemind = new CheckBox();
            this.btn_Ok = new Button();
            this.panel_ExpiryNotifMsg = new Panel();
            this.rtb_WksExpireWithin10Days = new RichTextBox();
            this.rtb_WksExpireWithin5Days = new RichTextBox();
            this.rtb_ExpiredWks = new RichTextBox();
            this.label_noteText = new Label();
            this.label_note = new Label();
            this.linkLabel_purchasePSMsg = new LinkLabel();
            this.label_purchasePowerSave = new Label();
            this.linkLabel_learnGeneratingReport = new LinkLabel();
            this.label_seeValueOfPS = new Label();
            this.label_ExpiryNotifMsgTitle = new Label();
            this.panel_ExpiryNotifMsg.SuspendLayout();
            this.SuspendLayout();
            // 
            // checkBox_doNotRemind
            // 
            this.checkBox_doNotRemind.AutoSize = true;
            this.checkBox_doNotRemind.Location = new Point(13, 326);
            this.checkBox_doNotRemind.Name = "checkBox_doNotRemind";
            this.checkBox_doNotRemind.Size = new Size(161, 17);
            this.checkBox_doNotRemind.TabIndex = 3;
            this.checkBox_doNotRemind.Text = "&Do not remind me for 5 days.";
            this.checkBox_doNotRemind.UseVisualStyleBackColor = true;
            // 
            // btn_Ok
            // 
            this.btn_Ok.DialogResult = DialogResult.Cancel;
            this.btn_Ok.Location = new Point(413, 322);
            this.btn_Ok.Name = "btn_Ok";
            this.btn_Ok.Size = new Size(95, 23);
            this.btn_Ok.TabIndex = 2;
            this.btn_Ok.Text = "&OK";
            this.btn_Ok.UseVisualStyleBackColor = true;
            this.btn_Ok.Click += new EventHandler(this.btn_Ok_Click);
            // 
            // panel_ExpiryNotifMsg
            // 
            this.panel_ExpiryNotifMsg.BackColor = Color.White;
            this.panel_ExpiryNotifMsg.BackgroundImage = PowerSaveResources.PowerSaveExpiryNotif;
            this.panel_ExpiryNotifMsg.BorderStyle = BorderStyle.FixedSingle;
            this.panel_ExpiryNotifMsg.Controls.Add(this.rtb_WksExpireWithin10Days);
            this.panel_ExpiryNotifMsg.Controls.Add(this.rtb_WksExpireWithin5Days);
            this.panel_ExpiryNotifMsg.Controls.Add(this.rtb_ExpiredWks);
            this.panel_ExpiryNotifMsg.Controls.Add(this.label_noteText);
            this.panel_ExpiryNotifMsg.Controls.Add(this.label_note);
            this.panel_ExpiryNotifMsg.Controls.Add(this.linkLabel_purchasePSMsg);
            this.panel_ExpiryNotifMsg.Controls.Add(this.label_purchasePowerSave);
            this.panel_ExpiryNotifMsg.Controls.Add(this.linkLabel_learnGeneratingReport);
            this.panel_ExpiryNotifMsg.Controls.Add(this.label_seeValueOfPS);
            this.panel_ExpiryNotifMsg.Controls.Add(this.label_ExpiryNotifMsgTitle);
            this.panel_ExpiryNotifMsg.Location = new Point(0, 0);
            this.panel_ExpiryNotifMsg.Name = "panel_ExpiryNotifMsg";
            this.panel_ExpiryNotifMsg.Size = new Size(524, 314);
            this.panel_ExpiryNotifMsg.TabIndex = 4;
            // 
            // rtb_WksExpireWithin10Days
            // 
            this.rtb_WksExpireWithin10Days.BackColor = Color.White;
            this.rtb_WksExpireWithin10Days.BorderStyle = BorderStyle.None;
            this.rtb_WksExpireWithin10Days.Location = new Point(167, 90);
            this.rtb_WksExpireWithin10Days.Name = "rtb_WksExpireWithin10Days";
            this.rtb_WksExpireWithin10Days.ReadOnly = true;
            this.rtb_WksExpireWithin10Days.Size = new Size(348, 27);
            this.rtb_WksExpireWithin10Days.TabIndex = 9;
            this.rtb_WksExpireWithin10Days.Text = "";
            this.rtb_WksExpireWithin10Days.Enter += new EventHandler(this.rtb_Enter_RedirectFocusToOKButton);
            // 
            // rtb_WksExpireWithin5Days
            // 
            this.rtb_WksExpireWithin5Days.BackColor = Color.White;
            this.rtb_WksExpireWithin5Days.BorderStyle = BorderStyle.None;
            this.rtb_WksExpireWithin5Days.Location = new Point(167, 64);
            this.rtb_WksExpireWithin5Days.Name = "rtb_WksExpireWithin5Days";
            this.rtb_WksExpireWithin5Days.ReadOnly = true;
            this.rtb_WksExpireWithin5Days.Size = new Size(348, 27);
            this.rtb_WksExpireWithin5Days.TabIndex = 8;
            this.rtb_WksExpireWithin5Days.Text = "";
            this.rtb_WksExpireWithin5Days.Enter += new EventHandler(this.rtb_Enter_RedirectFocusToOKButton);
            // 
            // rtb_ExpiredWks
            // 
            this.rtb_ExpiredWks.BackColor = Color.White;
            this.rtb_ExpiredWks.BorderStyle = BorderStyle.None;
            this.rtb_ExpiredWks.Location = new Point(167, 43);
            this.rtb_ExpiredWks.Name = "rtb_ExpiredWks";
            this.rtb_ExpiredWks.ReadOnly = true;
            this.rtb_ExpiredWks.Size = new Size(348, 18);
            this.rtb_ExpiredWks.TabIndex = 7;
            this.rtb_ExpiredWks.Text = "";
            this.rtb_ExpiredWks.Enter += new EventHandler(this.rtb_Enter_RedirectFocusToOKButton);
            // 
            // label_noteText
            // 
            this.label_noteText.BackColor = Color.White;
            this.label_noteText.Location = new Point(164, 252);
            this.label_noteText.Name = "label_noteText";
            this.label_noteText.Size = new Size(351, 59);
            this.label_noteText.TabIndex = 6;
            this.label_noteText.Text = resources.GetString("label_noteText.Text");
            // 
            // label_note
            // 
            this.label_note.AutoSize = true;
            this.label_note.BackColor = Color.White;
            this.label_note.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.label_note.Location = new Point(164, 237);
            this.label_note.Name = "label_note";
            this.label_note.Size = new Size(78, 13);
            this.label_note.TabIndex = 5;
            this.label_note.Text = "Please note:";
            // 
            // linkLabel_purchasePSMsg
            // 
            this.linkLabel_purchasePSMsg.BackColor = Color.White;
            this.linkLabel_purchasePSMsg.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.linkLabel_purchasePSMsg.LinkColor = Color.FromArgb(117, 181, 24);
            this.linkLabel_purchasePSMsg.Location = new Point(164, 182);
            this.linkLabel_purchasePSMsg.Name = "linkLabel_purchasePSMsg";
            this.linkLabel_purchasePSMsg.Size = new Size(351, 50);
            this.linkLabel_purchasePSMsg.TabIndex = 4;
            this.linkLabel_purchasePSMsg.TabStop = true;
            this.linkLabel_purchasePSMsg.Text = "To ensure your computers are saving money beyond the evaluation period, purchase Obvilix  Power Save today by visiting www.obvilix.com or call us at +1-555-010-0100.";
            this.linkLabel_purchasePSMsg.LinkClicked += new LinkLabelLinkClickedEventHandler(this.linkLabel_purchasePSMsg_LinkClicked);
            // 
            // label_purchasePowerSave
            // 
            this.label_purchasePowerSave.AutoSize = true;
            this.label_purchasePowerSave.BackColor = Color.White;
            this.label_purchasePowerSave.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.label_purchasePowerSave.Location = new Point(164, 168);
            this.label_purchasePowerSave.Name = "label_purchasePowerSave";
            this.label_purchasePowerSave.Size = new Size(188, 13);
            this.label_purchasePowerSave.TabIndex = 3;
            this.label_purchasePowerSave.Text = "Purchase Obvilix Power Save:";
            // 
            // linkLabel_learnGeneratingReport
            // 
            this.linkLabel_learnGeneratingReport.BackColor = Color.White;
            this.linkLabel_learnGeneratingReport.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.linkLabel_learnGeneratingReport.LinkColor = Color.FromArgb(117, 181, 24);
            this.linkLabel_learnGeneratingReport.Location = new Point(164, 137);
            this.linkLabel_learnGeneratingReport.Name = "linkLabel_learnGeneratingReport";
            this.linkLabel_learnGeneratingReport.Size = new Size(351, 27);
            this.linkLabel_learnGeneratingReport.TabIndex = 2;
            this.linkLabel_learnGeneratingReport.TabStop = true;
            this.linkLabel_learnGeneratingReport.Text = "Learn how to generate a savings report.";
            this.linkLabel_learnGeneratingReport.LinkClicked += new LinkLabelLinkClickedEventHandler(this.linkLabel_learnGeneratingReport_LinkClicked);
            // 
            // label_seeValueOfPS
            // 
            this.label_seeValueOfPS.AutoSize = true;
            this.label_seeValueOfPS.BackColor = Color.White;
            this.label_seeValueOfPS.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.label_seeValueOfPS.Location = new Point(164, 121);
            this.label_seeValueOfPS.Name = "label_seeValueOfPS";
            this.label_seeValueOfPS.Size = new Size(229, 13);
            this.label_seeValueOfPS.TabIndex = 1;
            this.label_seeValueOfPS.Text = "See the value of Obvilix Power Save.";
            // 
            // label_ExpiryNotifMsgTitle
            // 
            this.label_ExpiryNotifMsgTitle.BackColor = Color.White;
            this.label_ExpiryNotifMsgTitle.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.label_ExpiryNotifMsgTitle.Location = new Point(164, 7);
            this.label_ExpiryNotifMsgTitle.Name = "label_ExpiryNotifMsgTitle";
            this.label_ExpiryNotifMsgTitle.Size = new Size(351, 43);
            this.label_ExpiryNotifMsgTitle.TabIndex = 0;
            this.label_ExpiryNotifMsgTitle.Text = "Thank you for evaluating Obvilix Power Save.";
            // 
            // ExpiryNotificationDlg
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.btn_Ok;
            this.ClientSize = new Size(524, 355);
            this.Controls.Add(this.panel_ExpiryNotifMsg);
            this.Controls.Add(this.btn_Ok);
            this.Controls.Add(this.checkBox_doNotRemind);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ExpiryNotificationDlg";
            this.Text = "Obvilix Power Save Evaluation Expiry Notification";
            this.panel_ExpiryNotifMsg.ResumeLayout(false);
            this.panel_ExpiryNotifMsg.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }

}
