/*
 * Shows the power events of a Policy as rows in a grid and lets the user add, edit and remove
 * them. LoadConfigSettings builds one row per PowerEvent, keeps the event object in the row's Tag
 * and records its note in a case-insensitive set. SaveConfigSettings rebuilds the policy's
 * PowerSchedules from those tags in the grid's current row order. Adding and editing are delegated
 * to PowerEventDlg, which receives the note set, the grid itself and the black tick image. Day
 * columns show tick images but are sorted through seven hidden boolean columns placed after the
 * visible ones.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Resources;

namespace Obvilix.Console.MMC.PowerSaveConfigDlgs
{
	public class PowerScheduleDlg : System.Windows.Forms.Form, IPowerSaveConfigHelper
	{
		#region Private Member Variables

		/// <summary>
		/// Written only through the IsPageDirty setter, which ignores the assignment unless the
		/// parent dialog's current tree node is this page.
		/// </summary>
		bool m_bIsPageDirty;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		System.Windows.Forms.Label lblPowerSchedule;
		System.Windows.Forms.Button btnRemove;
		System.Windows.Forms.Button btnEdit;
		System.Windows.Forms.Button btnAdd;
		System.Windows.Forms.Label lblSelectToModify;
		System.Windows.Forms.Label lblEventDesc;

		private System.Windows.Forms.DataGridView dgvCustomSchedule;
        private Image m_imgBlackTickmark;
        private Image m_imgWhiteTickMark;
        private Image m_imgBlank;
        /// <summary>
        /// Compared case-insensitively, so "Backup" and "backup" count as the same note; filled
        /// while loading and handed to PowerEventDlg.
        /// </summary>
        private HashSet<string> m_lstUniqueNotes;
		#endregion
		#region Private Properties

        private Policy m_powerSavePolicyConfig { get; set; }

        /// <summary>
        /// Index of the last visible column (9, the wakeup column); the hidden sort column for
        /// visible day column d sits at d plus this value, so Monday (1) maps to 10.
        /// </summary>
        private int m_iVisibleColumnIndex { get; set; }

		#endregion

		#region Constructor
        /// <summary>
        /// InitializeComponent must run first because SetLocalizedStrings and the InitializeGrid
        /// call inside it use the controls it creates. The 1x1 bitmap stands in for an unticked
        /// cell.
        /// </summary>
        public PowerScheduleDlg(Policy policyToUse)
		{
			// Required for Windows Form Designer support
			InitializeComponent();

			//Intialising the resource strings
			SetLocalizedStrings();

            m_powerSavePolicyConfig = policyToUse;

            m_imgBlackTickmark = (Image)(PowerSaveResourceMgr.GetObject("WeekDayCheckmark"));
            m_imgWhiteTickMark = (Image)(PowerSaveResourceMgr.GetObject("WeekDaySelectCheckmark"));
            m_imgBlank = new Bitmap(1, 1);

            //To check whether the same note event exists already or not
            m_lstUniqueNotes = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
		}

		private void SetLocalizedStrings()
		{
			lblPowerSchedule.Text = PowerSaveResourceMgr.GetString("tag_Power_Schedule");
			lblEventDesc.Text = PowerSaveResourceMgr.GetString("tag_Event_Desc");
			btnAdd.Text = PowerSaveResourceMgr.GetString("tag_AddButtonText");
			btnEdit.Text = PowerSaveResourceMgr.GetString("tag_EditButtonText");
			btnRemove.Text = PowerSaveResourceMgr.GetString("tag_RemoveButtonText");
			lblSelectToModify.Text = PowerSaveResourceMgr.GetString("tag_EventHelpLabelText");

			InitializeGrid();
		}

		/// <summary>
		/// Builds the layout that LoadConfigSettings fills by position: 0 time, 1 to 7 Monday to
		/// Sunday, 8 note, 9 wakeup, 10 to 16 hidden booleans in the same day order. Changing the
		/// column order here means changing the row arrays there.
		/// </summary>
		private void InitializeGrid()
		{
			//For the event time column(hidden column)
			dgvCustomSchedule.Columns.Add("StartTime", PowerSaveResourceMgr.GetString("tag_clc_StartTimeColumn"));
			dgvCustomSchedule.Columns["StartTime"].Width = 100;
			dgvCustomSchedule.Columns["StartTime"].ReadOnly = true;

			//For adding image colums of Mon-Sun
			for(int iCnt=1;iCnt<=7;iCnt++)
			{
				dgvCustomSchedule.Columns.Add(new DataGridViewImageColumn());
				dgvCustomSchedule.Columns[iCnt].Width = 30;
                dgvCustomSchedule.Columns[iCnt].SortMode = DataGridViewColumnSortMode.Programmatic;
			}
			dgvCustomSchedule.Columns[1].HeaderText = PowerSaveResourceMgr.GetString("tag_Monday");
			dgvCustomSchedule.Columns[2].HeaderText = PowerSaveResourceMgr.GetString("tag_Tuesday");
			dgvCustomSchedule.Columns[3].HeaderText = PowerSaveResourceMgr.GetString("tag_Wednesday");
			dgvCustomSchedule.Columns[4].HeaderText = PowerSaveResourceMgr.GetString("tag_Thursday");
			dgvCustomSchedule.Columns[5].HeaderText = PowerSaveResourceMgr.GetString("tag_Friday");
			dgvCustomSchedule.Columns[6].HeaderText = PowerSaveResourceMgr.GetString("tag_Saturday");
			dgvCustomSchedule.Columns[7].HeaderText = PowerSaveResourceMgr.GetString("tag_Sunday");

			//For the event description column
			dgvCustomSchedule.Columns.Add("Note", PowerSaveResourceMgr.GetString("tag_Note"));
			dgvCustomSchedule.Columns["Note"].Width = 215;
			dgvCustomSchedule.Columns["Note"].ReadOnly = true;

			//For the wakeup event column
			dgvCustomSchedule.Columns.Add(new DataGridViewImageColumn());
			dgvCustomSchedule.Columns[9].Width = 90;
			dgvCustomSchedule.Columns[9].HeaderText = PowerSaveResourceMgr.GetString("tag_clc_WakeUpColumn");
            dgvCustomSchedule.Columns[9].SortMode = DataGridViewColumnSortMode.Programmatic;

			// Ten columns exist at this point, so this is 9.
			m_iVisibleColumnIndex = dgvCustomSchedule.Columns.Count - 1;

			//For Other Columns
			for (int iCnt = 1; iCnt <= 7; iCnt++)
			{
				string strColName = "Day" + iCnt.ToString();
				dgvCustomSchedule.Columns.Add(strColName, "");
				// With the index at 9, the hidden columns land at 10 to 16.
				dgvCustomSchedule.Columns[iCnt+m_iVisibleColumnIndex].Visible = false;
			}
		}
		/// <summary>
		/// Any text containing a or p in either case is taken as already 12-hour and returned
		/// unchanged. Otherwise it expects "HH:MM" and reads digits at positions 0-1 and 3-4. For
		/// example, "14:05" becomes "02:05 PM", "12:30" becomes "12:30 PM" and "00:15" stays "00:15
		/// AM".
		/// </summary>
		private string ChangeTimeFormat(string time)
		{
			string time1 = time;
			if (time.Contains("a") || time.Contains("A") || time.Contains("p") || time.Contains("P"))
			{
				return time1;
			}
			else
			{
				int hrs, mins;
				string timeFormat;
				hrs = Int32.Parse(time.Substring(0, 2));
				mins = Int32.Parse(time.Substring(3, 2));
				timeFormat = "AM";
				if (hrs > 12)
				{
					hrs -= 12;
					timeFormat = "PM";
				}
				else if (hrs == 12)
					timeFormat = "PM";
				time1 = hrs.ToString().PadLeft(2, '0') + ':' + mins.ToString().PadLeft(2, '0') + ' ' + timeFormat;
				return time1;
			}
		}
		/// <summary>
		/// Runs over every cell of every row and swaps the black tick for the white one on selected
		/// rows, and back on unselected ones. It matches cells by Equals against the two stored
		/// image objects, so blank, text and boolean cells are left as they are.
		/// </summary>
		private void ChangeTickMarkOnSelection()
		{
			foreach (DataGridViewRow dgvRow in dgvCustomSchedule.Rows)
			{
				foreach (DataGridViewCell dgvCell in dgvRow.Cells)
				{
					if (dgvCell.Value != null)
					{
						if (dgvRow.Selected && dgvCell.Value.Equals(m_imgBlackTickmark))
						{
							dgvCell.Value = m_imgWhiteTickMark;
						}
						else if (!dgvRow.Selected && dgvCell.Value.Equals(m_imgWhiteTickMark))
						{
							dgvCell.Value = m_imgBlackTickmark;
						}
					}// end if(dgvCell.Value != null)... 
				}// end foreach(DataGridViewCell dgvCell in dgvRow.Cells)...
			}// end foreach(DataGridViewRow dgvRow in dgvCustomSchedule.Rows)...
		}

		#endregion

		#region Implementation of IPowerSaveConfigHelper.

		/// <summary>
		/// The policy's list is cleared before refilling, so removed rows drop out and sorting
		/// changes the saved order. A row whose Tag cannot be cast throws, and the method returns
		/// false with the list only partly rebuilt.
		/// </summary>
		public bool SaveConfigSettings()
		{
			bool fSuccess = false;

			try
			{
                m_powerSavePolicyConfig.PowerSchedules.Clear();

				// Update all the Events in the list.
				foreach(DataGridViewRow dr in dgvCustomSchedule.Rows)
				{
                    m_powerSavePolicyConfig.PowerSchedules.Add((PowerEvent)dr.Tag);
				}

				fSuccess = true;
			}
			catch(Exception)
			{
			}
			return fSuccess;
		}

		/// <summary>
		/// Weekdays is a bit mask in which 1 is Sunday and 2, 4, 8, 16, 32 and 64 are Monday to
		/// Saturday. For example, 3 ticks Sunday and Monday. Each bit fills both a visible image
		/// cell and its hidden boolean cell. Any exception ends the loop and makes the result
		/// false.
		/// </summary>
		public bool LoadConfigSettings()
		{
			bool fSuccess = false;
            m_lstUniqueNotes.Clear();

			try
			{
                foreach (PowerEvent e in m_powerSavePolicyConfig.PowerSchedules)
				{
					// StartTime is taken as minutes; only Hours and Minutes are shown, so 870
					// gives 14:30, shown as "02:30 PM", and 1500 loses its day part and shows as
					// "01:00 AM".
					TimeSpan eventTime = TimeSpan.FromMinutes(e.StartTime);

					// Show all power events for this group (excluding System default event).
					object[] objToDisplay = {ChangeTimeFormat(String.Format("{0:D2}:{1:D2}", 
						                                  eventTime.Hours, eventTime.Minutes)),
											  ((e.Weekdays & 2) == 0)?m_imgBlank:m_imgBlackTickmark,
											  ((e.Weekdays & 4) == 0)?m_imgBlank:m_imgBlackTickmark,
											  ((e.Weekdays & 8) == 0)?m_imgBlank:m_imgBlackTickmark,
											  ((e.Weekdays & 16) == 0)?m_imgBlank:m_imgBlackTickmark,
											  ((e.Weekdays & 32) == 0)?m_imgBlank:m_imgBlackTickmark,
											  ((e.Weekdays & 64) == 0)?m_imgBlank:m_imgBlackTickmark,
											  ((e.Weekdays & 1) == 0)?m_imgBlank:m_imgBlackTickmark,
											  e.Note,											  
											  e.Wakeup?m_imgBlackTickmark:m_imgBlank,
											  ((e.Weekdays & 2) == 0)?false:true,
											  ((e.Weekdays & 4) == 0)?false:true,
											  ((e.Weekdays & 8) == 0)?false:true,
											  ((e.Weekdays & 16) == 0)?false:true,
											  ((e.Weekdays & 32) == 0)?false:true,
											  ((e.Weekdays & 64) == 0)?false:true,
											  ((e.Weekdays & 1) == 0)?false:true
										  };
					// The row's Tag is the only link back to the PowerEvent that
					// SaveConfigSettings and the edit dialog rely on.
					int iNewRowIndex = dgvCustomSchedule.Rows.Add(objToDisplay);

					// Set other properties.
					dgvCustomSchedule.Rows[iNewRowIndex].Tag = e;

                    //adding unique event notes to the hash set
                    m_lstUniqueNotes.Add(e.Note);
				}
				// Leaves the grid with no selection, which through SelectionChanged keeps Edit and
				// Remove disabled.
				dgvCustomSchedule.ClearSelection();
				fSuccess = true;
			}
			catch(Exception)
			{
			}
			return fSuccess;
		}

		/// <summary>
		/// i_bIsCancel is not used; the page is valid only when at least one event row exists,
		/// otherwise an error box is shown.
		/// </summary>
		public bool ValidatePage( bool i_bIsCancel )
		{
			if(dgvCustomSchedule.Rows.Count > 0)
			{
				return true;
			}
			else
			{
				System.Windows.Forms.MessageBox.Show(
					PowerSaveResourceMgr.GetString("tag_Atleast_OneSchedule"),
					PowerSaveResourceMgr.GetString("tag_PowerSaveProductMotto"),
					MessageBoxButtons.OK,MessageBoxIcon.Error);

				return false;
			}
		}

		public bool IsPageDirty
		{
			get{ return m_bIsPageDirty; }
			// Reaches the main dialog four Parent levels up. The value is stored, and Apply
			// enabled or disabled, only while that dialog's current tree node text equals the
			// localized schedule label.
			set
			{
				string sPowerScheduleLabel = PowerSaveResourceMgr.GetString("tag_Power_Schedule");
				
				if(((PowerSaveMainConfigDlg)this.Parent.Parent.Parent.Parent).CurrentTreeNode == sPowerScheduleLabel)
				{
					m_bIsPageDirty = value;
					((PowerSaveMainConfigDlg)this.Parent.Parent.Parent.Parent).ApplyEnabled = value;
				}
			}
		}

		#endregion

		#region Private Methods.
		
        /// <summary>
        /// Needs exactly one selected row; otherwise a warning is shown. The dialog gets the grid
        /// by ref and changes the row itself, and OK marks the page dirty. Selection is cleared
        /// whatever the dialog returns.
        /// </summary>
        private void HandleEditEvent()
		{
            if (dgvCustomSchedule.SelectedRows.Count == 1)
			{
				// Let the user edit an event.
                PowerEventDlg dlgEditPowerEvent = new PowerEventDlg(m_lstUniqueNotes, ref dgvCustomSchedule, m_imgBlackTickmark);
                if (System.Windows.Forms.DialogResult.OK == dlgEditPowerEvent.ShowDialog())
				{
					IsPageDirty = true;
				}
				dgvCustomSchedule.ClearSelection();
			}
			else
			{
                System.Windows.Forms.MessageBox.Show(PowerSaveResourceMgr.GetString("tag_SelectEdit"),
										PowerSaveResourceMgr.GetString("tag_PowerSaveProductMotto"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
		}
		#endregion
		#region Event Handler.

		private void btnAddEvent_Click(object sender, System.EventArgs e)
		{
			// Add an event to the list.
			try
			{
				// Clearing first leaves no row selected while the dialog runs, unlike the edit
				// path, which opens with exactly one row selected.
				dgvCustomSchedule.ClearSelection();
                PowerEventDlg dlgAddPowerEvent = new PowerEventDlg(m_lstUniqueNotes, ref dgvCustomSchedule, m_imgBlackTickmark); ;
                if (System.Windows.Forms.DialogResult.OK == dlgAddPowerEvent.ShowDialog())
				{
					IsPageDirty = true;
				}
				dgvCustomSchedule.ClearSelection();
			}
			catch(Exception ex)
			{
				System.Windows.Forms.MessageBox.Show(ex.Message);
			}
		}

		private void btmEdit_Click(object sender, System.EventArgs e)
		{
			this.HandleEditEvent();
		}
		
		/// <summary>
		/// After a Yes, every selected row is removed; answering No changes nothing. Removed events
		/// leave the policy only at the next SaveConfigSettings.
		/// </summary>
		private void btnRemove_Click(object sender, System.EventArgs e)
		{
			if(dgvCustomSchedule.SelectedRows.Count > 0)
			{
				DialogResult eChoice = System.Windows.Forms.MessageBox.Show(
					PowerSaveResourceMgr.GetString("tag_Sure_Delete"), 
					PowerSaveResourceMgr.GetString("tag_PowerSaveProductMotto"), 
					MessageBoxButtons.YesNo, MessageBoxIcon.Question);
				if (eChoice == System.Windows.Forms.DialogResult.Yes)
				{
					foreach(DataGridViewRow dRow in dgvCustomSchedule.SelectedRows)
					{
						dgvCustomSchedule.Rows.Remove(dRow);
					}
					IsPageDirty = true;
					return;
				}
			}
			else
			{
				System.Windows.Forms.MessageBox.Show(PowerSaveResourceMgr.GetString("tag_AtleastOne"),
					PowerSaveResourceMgr.GetString("tag_PowerSaveProductMotto"),
					MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
		}

		/// <summary>
		/// Image cells have no useful order, so a click on a day header sorts by the matching
		/// hidden boolean column instead. Ascending puts rows without that day first. The header's
		/// glyph decides the next direction, starting with ascending. For any clicked header, the
		/// grid then scrolls to its first row.
		/// </summary>
		private void dgvCustomSchedule_ColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
		{
			if(dgvCustomSchedule.RowCount > 0)
			{
				if((e.ColumnIndex >= 1) && (e.ColumnIndex <= 7))
				{
					int iInvisibleColIndex = m_iVisibleColumnIndex+e.ColumnIndex;
					// Sort the list.
					if(dgvCustomSchedule.Columns[e.ColumnIndex].HeaderCell.SortGlyphDirection == SortOrder.Ascending)
					{
						dgvCustomSchedule.Sort(dgvCustomSchedule.Columns[iInvisibleColIndex], ListSortDirection.Descending);
						dgvCustomSchedule.Columns[e.ColumnIndex].HeaderCell.SortGlyphDirection = SortOrder.Descending;
					}
					else
					{
						dgvCustomSchedule.Sort(dgvCustomSchedule.Columns[iInvisibleColIndex], ListSortDirection.Ascending);
						dgvCustomSchedule.Columns[e.ColumnIndex].HeaderCell.SortGlyphDirection = SortOrder.Ascending;
					}
				}
				dgvCustomSchedule.FirstDisplayedScrollingRowIndex = 0;
			}
		}

        /// <summary>
        /// A RowIndex of -1 means the header row, which should not open the editor.
        /// </summary>
        private void dgvCustomSchedule_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
		{
            if (e.RowIndex >= 0)
			{
				this.HandleEditEvent();
			}
		}

		
		/// <summary>
		/// Edit is enabled only for a single selected row, and Remove for one or more, matching the
		/// checks in HandleEditEvent and btnRemove_Click.
		/// </summary>
		private void dgvCustomSchedule_SelectionChanged(object sender, EventArgs e)
		{
			ChangeTickMarkOnSelection();
			if(dgvCustomSchedule.SelectedRows.Count == 1)
			{
				btnEdit.Enabled = true;
			}
			else
			{
				btnEdit.Enabled = false;
			}

			if(dgvCustomSchedule.SelectedRows.Count > 0)
			{
				btnRemove.Enabled = true;
			}
			else
			{
				btnRemove.Enabled = false;
			}
		}

		#endregion

		#region Component Designer generated code
		
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            this.lblPowerSchedule = new System.Windows.Forms.Label();
            this.btnRemove = new System.Windows.Forms.Button();
            this.btnEdit = new System.Windows.Forms.Button();
            this.btnAdd = new System.Windows.Forms.Button();
            this.lblSelectToModify = new System.Windows.Forms.Label();
            this.lblEventDesc = new System.Windows.Forms.Label();
            this.dgvCustomSchedule = new System.Windows.Forms.DataGridView();
            ((System.ComponentModel.ISupportInitialize)(this.dgvCustomSchedule)).BeginInit();
            this.SuspendLayout();
            // 
            // lblPowerSchedule
            // 
            this.lblPowerSchedule.AutoSize = true;
            this.lblPowerSchedule.Font = new System.Drawing.Font("Microsoft Sans Serif", 12.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblPowerSchedule.Location = new System.Drawing.Point(11, 9);
            this.lblPowerSchedule.Name = "lblPowerSchedule";
            this.lblPowerSchedule.Size = new System.Drawing.Size(144, 20);
            this.lblPowerSchedule.TabIndex = 79;
            this.lblPowerSchedule.Text = "Power Schedule";
            // 
            // btnRemove
            // 
            this.btnRemove.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnRemove.Enabled = false;
            this.btnRemove.Location = new System.Drawing.Point(518, 291);
            this.btnRemove.Name = "btnRemove";
            this.btnRemove.Size = new System.Drawing.Size(75, 23);
            this.btnRemove.TabIndex = 84;
            this.btnRemove.Text = "&Remove";
            this.btnRemove.UseVisualStyleBackColor = true;
            this.btnRemove.Click += new System.EventHandler(this.btnRemove_Click);
            // 
            // btnEdit
            // 
            this.btnEdit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnEdit.Enabled = false;
            this.btnEdit.Location = new System.Drawing.Point(437, 291);
            this.btnEdit.Name = "btnEdit";
            this.btnEdit.Size = new System.Drawing.Size(75, 23);
            this.btnEdit.TabIndex = 83;
            this.btnEdit.Text = "&Edit";
            this.btnEdit.UseVisualStyleBackColor = true;
            this.btnEdit.Click += new System.EventHandler(this.btmEdit_Click);
            // 
            // btnAdd
            // 
            this.btnAdd.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnAdd.Location = new System.Drawing.Point(356, 291);
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.Size = new System.Drawing.Size(75, 23);
            this.btnAdd.TabIndex = 82;
            this.btnAdd.Text = "A&dd";
            this.btnAdd.UseVisualStyleBackColor = true;
            this.btnAdd.Click += new System.EventHandler(this.btnAddEvent_Click);
            // 
            // lblSelectToModify
            // 
            this.lblSelectToModify.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lblSelectToModify.Location = new System.Drawing.Point(12, 291);
            this.lblSelectToModify.Name = "lblSelectToModify";
            this.lblSelectToModify.Size = new System.Drawing.Size(203, 23);
            this.lblSelectToModify.TabIndex = 81;
            this.lblSelectToModify.Text = "Select an event to modify its properties.";
            this.lblSelectToModify.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblEventDesc
            // 
            this.lblEventDesc.AutoSize = true;
            this.lblEventDesc.Location = new System.Drawing.Point(12, 42);
            this.lblEventDesc.Name = "lblEventDesc";
            this.lblEventDesc.Size = new System.Drawing.Size(286, 13);
            this.lblEventDesc.TabIndex = 80;
            this.lblEventDesc.Text = "The following events are associated with the current policy:";
            // 
            // dgvCustomSchedule
            // 
            this.dgvCustomSchedule.AllowUserToAddRows = false;
            this.dgvCustomSchedule.AllowUserToResizeRows = false;
            this.dgvCustomSchedule.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.dgvCustomSchedule.BackgroundColor = System.Drawing.SystemColors.Window;
            this.dgvCustomSchedule.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.None;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.dgvCustomSchedule.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            this.dgvCustomSchedule.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle2.BackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle2.ForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle2.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle2.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.dgvCustomSchedule.DefaultCellStyle = dataGridViewCellStyle2;
            this.dgvCustomSchedule.EditMode = System.Windows.Forms.DataGridViewEditMode.EditOnEnter;
            this.dgvCustomSchedule.Location = new System.Drawing.Point(15, 58);
            this.dgvCustomSchedule.Name = "dgvCustomSchedule";
            this.dgvCustomSchedule.RowHeadersVisible = false;
            this.dgvCustomSchedule.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            this.dgvCustomSchedule.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dgvCustomSchedule.Size = new System.Drawing.Size(578, 227);
            this.dgvCustomSchedule.TabIndex = 86;
            this.dgvCustomSchedule.CellDoubleClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvCustomSchedule_CellDoubleClick);
            this.dgvCustomSchedule.ColumnHeaderMouseClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.dgvCustomSchedule_ColumnHeaderMouseClick);
            this.dgvCustomSchedule.SelectionChanged += new System.EventHandler(this.dgvCustomSchedule_SelectionChanged);
            // 
            // PowerScheduleDlg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.ClientSize = new System.Drawing.Size(605, 327);
            this.ControlBox = false;
            this.Controls.Add(this.dgvCustomSchedule);
            this.Controls.Add(this.btnRemove);
            this.Controls.Add(this.btnEdit);
            this.Controls.Add(this.btnAdd);
            this.Controls.Add(this.lblSelectToModify);
            this.Controls.Add(this.lblEventDesc);
            this.Controls.Add(this.lblPowerSchedule);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PowerScheduleDlg";
            ((System.ComponentModel.ISupportInitialize)(this.dgvCustomSchedule)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

		}

		#endregion

		#endregion
	}
}
