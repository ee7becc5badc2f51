/*
 * Shows a policy's energy cost periods in a read-only grid and writes them back.
 * LoadConfigSettings builds one row per EnergyCostEvent and keeps the event in the row's Tag. Add
 * and Edit hand the grid to AddEnergyCostDlg, Remove deletes the selected row, and
 * SaveConfigSettings rebuilds the policy's list from the row Tags in grid order. Changes mark the
 * page dirty, which also drives the main dialog's Apply button.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Obvilix.Console.MMC.PowerSaveConfigDlgs
{
    /// <summary>
    /// The policy's energy costs page: a grid of cost periods (start time, weekdays, cost per
    /// kWh), edited through AddEnergyCostDlg. Each row's Tag holds its EnergyCostEvent, which is
    /// what is saved back into the policy.
    /// </summary>
    public class EnergyCostDlg : Form, IPowerSaveConfigHelper
    {
        private bool m_bIsPageDirty;
        private PowerSaveServerConfiguration m_PowerSaveSettings;
        private Image m_imgTickmark;
        /// <summary>
        /// A 1x1 bitmap drawn for days that are not set; it also replaces the tick when the
        /// "checkmark" resource is not an Image.
        /// </summary>
        private Image m_imgBlank = new Bitmap(1, 1);
        private Label lblEnergyCosts;
        private DataGridView dgvCustomCost;
        private Button btnAdd;
        private Button btnEdit;
        private Button btnRemove;

        private Policy m_powerSavePolicyConfig
        {
            get;
            set;
        }

        public EnergyCostDlg(Policy policyToUse, PowerSaveServerConfiguration powerSaveSettings)
        {
            m_powerSavePolicyConfig = policyToUse;
            m_PowerSaveSettings = powerSaveSettings;
            m_imgTickmark = PowerSaveResourceMgr.GetObject("checkmark") as Image ?? m_imgBlank;
            InitializeComponent();
            lblEnergyCosts.Text = PowerSaveResourceMgr.GetString("tag_Energy_Costs");
            btnAdd.Text = PowerSaveResourceMgr.GetString("tag_Add_EnergyCost");
            btnEdit.Text = PowerSaveResourceMgr.GetString("tag_Edit_EnergyCost");
            btnRemove.Text = PowerSaveResourceMgr.GetString("tag_RemoveButtonText");
        }

        public bool SaveConfigSettings()
        {
            // Clearing first makes the grid the only source, so a row whose Tag is not an
            // EnergyCostEvent is dropped from the policy.
            m_powerSavePolicyConfig.EnergyCosts.Clear();
            foreach (DataGridViewRow row in dgvCustomCost.Rows)
            {
                EnergyCostEvent energyCostEvent = row.Tag as EnergyCostEvent;
                if (energyCostEvent != null)
                {
                    m_powerSavePolicyConfig.AddEnergyCostEvent(energyCostEvent);
                }
            }
            return true;
        }

        public bool LoadConfigSettings()
        {
            // Cleared so that a repeated load does not add rows twice.
            dgvCustomCost.Rows.Clear();
            foreach (EnergyCostEvent energyCostEvent in m_powerSavePolicyConfig.EnergyCosts)
            {
                // StartTime counts minutes after midnight: 810 gives "01:30 PM" in the invariant
                // "hh:mm tt" form.
                DateTime start = DateTime.Today.AddMinutes(energyCostEvent.StartTime);
                List<object> rowValue = new List<object>();
                rowValue.Add(start.ToString("hh:mm tt", System.Globalization.CultureInfo.InvariantCulture));
                EnergyCostEvent.Week[] days = { EnergyCostEvent.Week.Monday, EnergyCostEvent.Week.Tuesday, EnergyCostEvent.Week.Wednesday,
                    EnergyCostEvent.Week.Thursday, EnergyCostEvent.Week.Friday, EnergyCostEvent.Week.Saturday, EnergyCostEvent.Week.Sunday };
                // Values must follow the column order: start time, seven tick images from Monday
                // to Sunday, cost, then the seven hidden bool columns. The bitmask test is
                // repeated for each group of seven.
                foreach (EnergyCostEvent.Week day in days)
                    rowValue.Add((energyCostEvent.Weekdays & (int)day) != 0 ? m_imgTickmark : m_imgBlank);
                rowValue.Add(energyCostEvent.Cost);
                foreach (EnergyCostEvent.Week day in days)
                    rowValue.Add((energyCostEvent.Weekdays & (int)day) != 0);
                int rowIndex = dgvCustomCost.Rows.Add(rowValue.ToArray());
                dgvCustomCost.Rows[rowIndex].Tag = energyCostEvent;
            }
            // No row is selected after loading, so Edit does nothing until the user picks a row.
            dgvCustomCost.ClearSelection();
            return true;
        }

        public bool ValidatePage(bool i_bIsCancel)
        {
            return true;
        }

        public bool IsPageDirty
        {
            get { return m_bIsPageDirty; }
            set
            {
                // Four Parent steps lead from the page to the main dialog. If that is not a
                // PowerSaveMainConfigDlg, or another tree node is current, the assignment is
                // ignored.
                PowerSaveMainConfigDlg mainDlg = this.Parent.Parent.Parent.Parent as PowerSaveMainConfigDlg;
                if (mainDlg != null && mainDlg.CurrentTreeNode == PowerSaveResourceMgr.GetString("tag_Energy_Costs"))
                {
                    m_bIsPageDirty = value;
                    mainDlg.ApplyEnabled = value;
                }
            }
        }

        private void ShowAddEnergyCostDlg()
        {
            AddEnergyCostDlg addDlg = new AddEnergyCostDlg(m_PowerSaveSettings, ref dgvCustomCost, m_imgTickmark);
            if (addDlg.ShowDialog(this) == DialogResult.OK)
            {
                // Only an OK result marks the page dirty; the grid itself is handed to
                // AddEnergyCostDlg by reference.
                IsPageDirty = true;
            }
        }

        private void btnAdd_Click(object sender, EventArgs e)
        {
            // No selected row tells AddEnergyCostDlg to add.
            dgvCustomCost.ClearSelection();
            ShowAddEnergyCostDlg();
        }

        private void btnEdit_Click(object sender, EventArgs e)
        {
            // Edit relies on the selected row to tell AddEnergyCostDlg which entry it changes.
            if (dgvCustomCost.SelectedRows.Count != 0)
            {
                ShowAddEnergyCostDlg();
            }
        }

        private void btnRemove_Click(object sender, EventArgs e)
        {
            // MultiSelect is off, so at most one row is removed per click.
            foreach (DataGridViewRow row in dgvCustomCost.SelectedRows)
            {
                dgvCustomCost.Rows.Remove(row);
                IsPageDirty = true;
            }
        }

        private void InitializeComponent()
        {
            lblEnergyCosts = new Label();
            dgvCustomCost = new DataGridView();
            btnAdd = new Button();
            btnEdit = new Button();
            btnRemove = new Button();
            SuspendLayout();

            lblEnergyCosts.Location = new Point(8, 8);
            lblEnergyCosts.Size = new Size(400, 20);
            lblEnergyCosts.Font = new Font(Font, FontStyle.Bold);

            dgvCustomCost.Location = new Point(8, 34);
            dgvCustomCost.Size = new Size(440, 230);
            dgvCustomCost.AllowUserToAddRows = false;
            dgvCustomCost.AllowUserToDeleteRows = false;
            dgvCustomCost.ReadOnly = true;
            dgvCustomCost.MultiSelect = false;
            dgvCustomCost.RowHeadersVisible = false;
            dgvCustomCost.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            dgvCustomCost.Columns.Add("StartTime", "Start");
            foreach (string day in new string[] { "Mo", "Tu", "We", "Th", "Fr", "Sa", "Su" })
            {
                DataGridViewImageColumn dayColumn = new DataGridViewImageColumn();
                dayColumn.Name = day;
                dayColumn.HeaderText = day;
                dayColumn.Width = 30;
                dgvCustomCost.Columns.Add(dayColumn);
            }
            dgvCustomCost.Columns.Add("Cost", "Cost");
            foreach (string day in new string[] { "Mo", "Tu", "We", "Th", "Fr", "Sa", "Su" })
            {
                DataGridViewCheckBoxColumn dayValue = new DataGridViewCheckBoxColumn();
                dayValue.Name = "b" + day;
                dayValue.Visible = false;
                dgvCustomCost.Columns.Add(dayValue);
            }

            btnAdd.Location = new Point(212, 272);
            btnAdd.Size = new Size(75, 23);
            btnAdd.Click += new EventHandler(btnAdd_Click);
            btnEdit.Location = new Point(293, 272);
            btnEdit.Size = new Size(75, 23);
            btnEdit.Click += new EventHandler(btnEdit_Click);
            btnRemove.Location = new Point(374, 272);
            btnRemove.Size = new Size(75, 23);
            btnRemove.Click += new EventHandler(btnRemove_Click);

            ClientSize = new Size(460, 305);
            Controls.AddRange(new Control[] { lblEnergyCosts, dgvCustomCost, btnAdd, btnEdit, btnRemove });
            FormBorderStyle = FormBorderStyle.None;
            ResumeLayout(false);
        }
    }
}
