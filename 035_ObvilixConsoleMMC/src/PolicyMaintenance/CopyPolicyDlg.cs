/*
 * Lets the user choose a destination policy that a source policy will be copied into. The
 * constructor stores the caller's name list and the source name, then fills the combo with a
 * prompt at index 0 followed by every existing name except the source and "Default". The copy
 * button stays disabled while the prompt is selected. New can add one name to the shared list and
 * rebuild the combo. On copy, DialogResult becomes OK and DestPolicy holds the chosen name.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC.PolicyMaintenance
{
    public partial class CopyPolicyDlg : CoreForm
    {

        private string _PolicyToBeCopied = "";
        private NewPolicyDialog m_NewPolicyDlg;
        /// <summary>
        /// This holds the caller's list itself, so names added by btnNew_Click also appear in the
        /// caller's list.
        /// </summary>
        private List<string> _ExistingPolicyNames;
        private string m_strDestPolicy;

        public CopyPolicyDlg(List<string> existingPolicyNames, string policyToBeCopied)
        {
            _ExistingPolicyNames = existingPolicyNames;
            _PolicyToBeCopied = policyToBeCopied;
            // Controls exist only after InitializeComponent, so localizing and filling the combo
            // must come after it.
            InitializeComponent();
            SetLocalizedStrings();
            InitComboBox();
            btnCopyPolicy.Enabled = false;
        }
        private void SetLocalizedStrings()
        {
            Text = PowerSaveResourceMgr.GetString("tag_wlv_CopyPolicyDisplayName");
            lblSourcePolicy.Text = PowerSaveResourceMgr.GetString("tag_CopyPolicyDlg_lblSourcePolicy");
            lblDefault.Text = _PolicyToBeCopied;
            lblDestPolicy.Text = PowerSaveResourceMgr.GetString("tag_CopyPolicyDlg_lblDestPolicy");
            btnNew.Text = PowerSaveResourceMgr.GetString("tag_CopyPolicyDlg_btnNew");
            lblNote.Text = PowerSaveResourceMgr.GetString("tag_CopyPolicyDlg_lblNote");
            btnCopyPolicy.Text = PowerSaveResourceMgr.GetString("tag_CopyPolicyDlg_btnCopyPolicy");
            btnCancel.Text = PowerSaveResourceMgr.GetString("tag_common_btnCancel");

        }

        /// <summary>
        /// The comparisons are case-sensitive, and a null source name makes Equals throw here.
        /// </summary>
        private void InitComboBox()
        {
            comboDestination.Items.Clear();
            String msg = PowerSaveResourceMgr.GetString("tag_ChoosePolicy");
            comboDestination.Items.Add(msg); // ChoosePolicy
            foreach (string item in _ExistingPolicyNames)
            {
                if (!_PolicyToBeCopied.Equals(item) && !item.Equals("Default"))
                {
                    comboDestination.Items.Add(item);
                }
            }
            // Index 0 is always the prompt, so the selection-changed handler disables copying
            // until a real policy is picked.
            comboDestination.SelectedIndex = 0;
            SetDropDownWidth(comboDestination);
        }


        /// <summary>
        /// The button's DialogResult is Cancel, so closing here returns Cancel.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void btnCopyPolicy_Click(object sender, EventArgs e)
        {
            string currentPolicy = comboDestination.SelectedItem.ToString().Trim();
            DialogResult = DialogResult.OK;
            // The combo text becomes DestPolicy, which callers should read only after an OK
            // result.
            m_strDestPolicy = comboDestination.SelectedItem.ToString();
            Close();
        }

        private void btnNew_Click(object sender, EventArgs e)
        {
            // NewPolicyDialog gets uppercased copies, while the stored list keeps its original
            // case.
            List<string> UpperCaseExistingPolicyNames = _ExistingPolicyNames.Select(policyName => policyName.ToUpper()).ToList();

            m_NewPolicyDlg = new NewPolicyDialog(UpperCaseExistingPolicyNames);
            m_NewPolicyDlg.StartPosition = FormStartPosition.CenterScreen;
            DialogResult dlgRes = m_NewPolicyDlg.ShowDialog();
            if (dlgRes == DialogResult.OK)
            {
                _ExistingPolicyNames.Add(m_NewPolicyDlg.PolicyName);
                InitComboBox();
                // Selecting the new name fires the selection handler, which enables the copy
                // button.
                comboDestination.SelectedItem = m_NewPolicyDlg.PolicyName;
                // Only one new policy can be created for each opening of the dialog.
                btnNew.Enabled = false;

            }
        }

        public string DestPolicy
        {
            get
            {
                return m_strDestPolicy;
            }
            set
            {
                m_strDestPolicy = value;

            }
        }

        private void comboBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (comboDestination.SelectedIndex == 0)
            {
                btnCopyPolicy.Enabled = false;
            }
            else
            {
                btnCopyPolicy.Enabled = true;
            }
        }

        /// <summary>
        /// This method dynamiclly sets the dropdown width
        /// Source: http://msdn.microsoft.com/en-us/library/system.windows.forms.combobox.dropdownwidth.aspx
        /// </summary>
        /// <param name="Combo"></param>
        public void SetDropDownWidth(ComboBox Combo)
        {
            using (Graphics g = Combo.CreateGraphics())
            {
                float maxWidth = 0;
                float tmp = 0;
                foreach (var item in Combo.Items)
                {
                   tmp = g.MeasureString(item.ToString(), Combo.Font).Width;

                    if (tmp > maxWidth)
                    {
                      maxWidth = tmp;
                    }
                }
                // For example, if the widest item measures 150 px, the width is 150 plus the
                // scroll bar width plus 4 (150 / 37.5), and the casts truncate any fractions.
                Combo.DropDownWidth = (int)maxWidth + System.Windows.Forms.SystemInformation.VerticalScrollBarWidth + (int)(maxWidth / 37.5);
            }
        }
    }
}
