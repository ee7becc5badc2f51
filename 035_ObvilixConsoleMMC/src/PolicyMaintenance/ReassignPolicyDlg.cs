/*
 * Lists the display names of the given workstations and offers the policy names in a drop-down.
 * The caller reads SelectedPolicyName after OK, which closes the form through the button's own
 * DialogResult.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC.PolicyMaintenance
{
    /// <summary>
    /// Lists the chosen workstations and the policies; OK is taken once a policy is picked.
    /// </summary>
    public class ReassignPolicyDlg : CoreForm
    {
        private Label lblChosenWks;
        private ListBox lbWorkstations;
        private Label lblAssignPolicy;
        private ComboBox cmbPolicies;
        private Button btnOk;
        private Button btnCancel;

        public ReassignPolicyDlg(List<string> policyNames, TaskWorkstations selectedWorkstations)
        {
            InitializeComponent();
            Text = PowerSaveResourceMgr.GetString("tag_ReassignPolicyDlg_Title");
            lblChosenWks.Text = PowerSaveResourceMgr.GetString("tag_ReassignPolicyDlg_ChosenWks");
            lblAssignPolicy.Text = PowerSaveResourceMgr.GetString("tag_ReassignPolicyDlg_Assignpolicy");
            btnOk.Text = PowerSaveResourceMgr.GetString("tag_common_btnOk");
            btnCancel.Text = PowerSaveResourceMgr.GetString("tag_common_btnCancel");

            foreach (WorkstationId wksId in selectedWorkstations.WorkstationIds)
            {
                // Each id is looked up in selectedWorkstations to get its display name. Only the
                // names are kept, and nothing reads this list back.
                lbWorkstations.Items.Add(selectedWorkstations[wksId].WorkstationDisplayName);
            }
            // Sorts the caller's list in place, case-insensitively under the current culture,
            // before copying it into the drop-down.
            policyNames.Sort(StringComparer.CurrentCultureIgnoreCase);
            cmbPolicies.Items.AddRange(policyNames.ToArray());
            // OK starts disabled and is enabled by the SelectedIndexChanged handler once an item
            // is chosen. The drop-down list style allows only picks from the names, so closing
            // with the OK button always comes with a selection.
            btnOk.Enabled = false;
        }

        public string SelectedPolicyName
        {
            get { return cmbPolicies.SelectedItem as string; }
        }

        private void InitializeComponent()
        {
            lblChosenWks = new Label();
            lbWorkstations = new ListBox();
            lblAssignPolicy = new Label();
            cmbPolicies = new ComboBox();
            btnOk = new Button();
            btnCancel = new Button();
            SuspendLayout();
            lblChosenWks.Location = new Point(12, 9);
            lblChosenWks.Size = new Size(300, 20);
            lbWorkstations.Location = new Point(12, 32);
            lbWorkstations.Size = new Size(306, 120);
            lblAssignPolicy.Location = new Point(12, 165);
            lblAssignPolicy.Size = new Size(100, 20);
            cmbPolicies.Location = new Point(118, 162);
            cmbPolicies.Size = new Size(200, 21);
            cmbPolicies.DropDownStyle = ComboBoxStyle.DropDownList;
            cmbPolicies.SelectedIndexChanged += delegate { btnOk.Enabled = cmbPolicies.SelectedItem != null; };
            btnOk.Location = new Point(162, 200);
            btnOk.Size = new Size(75, 23);
            btnOk.DialogResult = DialogResult.OK;
            btnCancel.Location = new Point(243, 200);
            btnCancel.Size = new Size(75, 23);
            btnCancel.DialogResult = DialogResult.Cancel;
            AcceptButton = btnOk;
            CancelButton = btnCancel;
            ClientSize = new Size(332, 235);
            Controls.AddRange(new Control[] { lblChosenWks, lbWorkstations, lblAssignPolicy, cmbPolicies, btnOk, btnCancel });
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ResumeLayout(false);
        }
    }
}
