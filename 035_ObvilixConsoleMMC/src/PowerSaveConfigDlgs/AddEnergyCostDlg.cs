/*
 * Dialog that adds or edits one entry of a custom energy-cost schedule kept in a DataGridView
 * owned by the caller; each entry has a cost per kWh, a start time and a set of weekdays. The
 * constructor enters edit mode when the grid has a selected row and loads that row's
 * EnergyCostEvent Tag; otherwise it fills in defaults. In both cases OK starts disabled, and any
 * edit enables it. A typed start time is normalized when the combo box loses focus, and the
 * outcome is kept in m_bInvalidTimeSpecified for btnOK_Click. On OK the inputs are checked and
 * turned into an EnergyCostEvent, which is written straight into the grid: it replaces a row, adds
 * a row, or merges its weekdays into a row with the same start time and cost, while start times
 * that share a weekday with another row are refused. Costs are stored in the currency unit but
 * shown multiplied by 100 when the configuration uses cents.
 */
namespace Obvilix.Console.MMC.PowerSaveConfigDlgs
{
    using System;
    using System.Windows.Forms;
    using System.Drawing;
    using System.Globalization;

    /// <summary>
    /// Class represents UI for Custom Energe Cost Details
    /// </summary>
    public partial class AddEnergyCostDlg : Form
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="configuration">Configuration</param>
        /// <param name="dgvCustomCost">Reference of custom cost datagrid</param>
        /// <param name="imgBlackTickmark">Black tick mark image</param>
        public AddEnergyCostDlg(PowerSaveServerConfiguration configuration,
            ref DataGridView dgvCustomCost, Image imgBlackTickmark)
        {
            // InitializeComponent runs first so the controls exist; the handlers it wires fire
            // from here on, which is why OK is disabled again at the end.
            this.InitializeComponent();
            // Starts as valid; only cmbStartTime_Leave changes it after parsing the typed time,
            // and btnOK_Click reads it.
            this.m_bInvalidTimeSpecified = false;
            // The caller's grid object itself is kept: btnOK_Click adds, replaces and removes rows
            // in it directly, so the caller sees the result as soon as OK succeeds.
            this.m_dgvCustomCost = dgvCustomCost;

            this.m_bInvalidTimeSpecified = false;

            // Must be set before SetLocalizedStrings, which reads CultureName and IsCostUsesCents
            // from it.
            this.m_PowerSaveSettings = configuration;
            this.m_imgTickmark = imgBlackTickmark;
            // A 1×1 bitmap is the image put in the day cells of unchecked weekdays; checked days
            // get m_imgTickmark.
            this.m_imgBlank = new Bitmap(1, 1);

            // Set Text
            this.SetLocalizedStrings();
            // Fills the start-time list before either branch below selects or writes a time in it.
            this.Initilize();

            // A selected row in the caller's grid means edit mode: that row's values are loaded
            // here, and btnOK_Click later replaces it.
            if (this.m_dgvCustomCost.SelectedRows.Count != 0)
            {
                // Modify Existing Cost
                this.Text = PowerSaveResourceMgr.GetString(
                    "tag_Edit_EnergyCost");

                // Load and show data
                this.LoadFormData();
            }
            else
            {
                // The default item must match the list Initilize built under the same language
                // test: 12-hour text with a suffix for English, 24-hour text otherwise.
                if (PowerSaveResourceMgr.TwoLetterLanguageName.Equals("EN", StringComparison.CurrentCultureIgnoreCase)) 
                {
                    this.cmbStartTime.SelectedItem = "08:00 AM";
                } 
                else 
                {
                    this.cmbStartTime.SelectedItem = "08:00";
                }
                // Set Title
                this.Text = PowerSaveResourceMgr.GetString(
                    "tag_Add_EnergyCost");
                // Set Default cost
                float cost = 0.09F;
                // The designer text 0.09 is the default; it is parsed with the current culture,
                // and 0.09 is used again if parsing fails.
                if (!(float.TryParse(this.txtCostPerKwh.Text, out cost)))
                {
                    cost = 0.09F;
                }
                // In cents mode the value is shown multiplied by 100, so the default 0.09 appears
                // as about 9.
                if (m_PowerSaveSettings.IsCostUsesCents)
                {
                    cost *= 100;
                }

                // Writing the box fires txtCostPerKwh_TextChanged, which validates the text,
                // records it as oldCostPerKwh and enables OK.
                this.txtCostPerKwh.Text = cost.ToString();

            }
            // Selecting the default time, loading the row and writing the cost all fire handlers
            // that enable OK, so this has to come last to keep OK disabled until the user changes
            // something.
            btnOK.Enabled = false;
        }

        #region Private Methods

        /// <summary>
        /// set form controls with localized string
        /// </summary>
        private void SetLocalizedStrings()
        {
            // Each label and button takes its text from PowerSaveResourceMgr by key, replacing the
            // designer's English text.
            this.lbStartTime.Text = PowerSaveResourceMgr.GetString(
                "tag_secd_StartTimeLabelText");

            this.lbDays.Text = PowerSaveResourceMgr.GetString(
                "tag_secd_DaysLabelText");

            this.lbSu.Text = PowerSaveResourceMgr.GetString(
                "tag_Sunday");

            this.lbMo.Text = PowerSaveResourceMgr.GetString(
                "tag_Monday");

            this.lbTu.Text = PowerSaveResourceMgr.GetString(
                "tag_Tuesday");

            this.lbWe.Text = PowerSaveResourceMgr.GetString(
                "tag_Wednesday");

            this.lbTh.Text = PowerSaveResourceMgr.GetString(
                "tag_Thursday");

            this.lbFr.Text = PowerSaveResourceMgr.GetString(
                "tag_Friday");

            this.lbSa.Text = PowerSaveResourceMgr.GetString(
                "tag_Saturday");

            this.lblCost.Text = PowerSaveResourceMgr.GetString(
                "tag_Cost_KwH");
                // Cost per kwh

            CultureInfo cInfo = new CultureInfo(this.m_PowerSaveSettings.CultureName);
            // The symbol comes from the configuration's CultureName, not from the thread culture.
            string sCurrency = cInfo.NumberFormat.CurrencySymbol;
            // In cents mode the cent sign is shown whatever the culture, and the number in
            // txtCostPerKwh is then 100 times the stored cost.
            this.lblCurrency.Text = m_PowerSaveSettings.IsCostUsesCents ? "¢" : sCurrency;

            this.btnLookUp.Text = PowerSaveResourceMgr.GetString(
                "tag_LookupEneryCostButtonText");     //lookup

            this.btnOK.Text = PowerSaveResourceMgr.GetString(
                "tag_OKButtonText");

            this.btnCancel.Text = PowerSaveResourceMgr.GetString(
                "tag_CancelButtonText");
        }

        /// <summary>
        /// Loads selected cost to modify it and show it on the form
        /// </summary>
        private void LoadFormData()
        {
            // The row's Tag holds the EnergyCostEvent behind it; the cost and weekdays come from
            // there, not from the displayed cells.
            EnergyCostEvent temp = (EnergyCostEvent)
                (this.m_dgvCustomCost.SelectedRows[0].Tag);
            float cost = temp.Cost;
            // Stored costs are in the currency unit, so in cents mode 0.12 is shown as 12.
            if (m_PowerSaveSettings.IsCostUsesCents)
            {
                cost = temp.Cost * 100;
            }
            this.txtCostPerKwh.Text = cost.ToString();

            // The start time is read from the first cell's display text, such as 08:00 AM, rather
            // than rebuilt from the StartTime minutes.
            this.cmbStartTime.Text =
                this.m_dgvCustomCost.SelectedRows[0].Cells[0].Value.ToString();

            // Weekdays is a bit set with one EnergyCostEvent.Week flag per day; each box is
            // checked when its day's bit is set.
            this.cbMo.Checked = (temp.Weekdays &
                (int)EnergyCostEvent.Week.Monday) != 0;
            this.cbTu.Checked = (temp.Weekdays &
                (int)EnergyCostEvent.Week.Tuesday) != 0;
            this.cbWe.Checked = (temp.Weekdays &
                (int)EnergyCostEvent.Week.Wednesday) != 0;
            this.cbTh.Checked = (temp.Weekdays &
                (int)EnergyCostEvent.Week.Thursday) != 0;
            this.cbFr.Checked = (temp.Weekdays &
                (int)EnergyCostEvent.Week.Friday) != 0;
            this.cbSa.Checked = (temp.Weekdays &
                (int)EnergyCostEvent.Week.Saturday) != 0;

            this.cbSu.Checked = (temp.Weekdays &
                (int)EnergyCostEvent.Week.Sunday) != 0;

            
        }

        /// <summary>
        /// fill combo box with 30 minutes increment from 0:00 to 23:30
        /// </summary>
        private void Initilize()
        {
            // Clearing first keeps the list from doubling if this runs again.
            cmbStartTime.Items.Clear();

            // The 12-hour list is built only when the resource language is English; every other
            // language gets a 24-hour list.
            if (PowerSaveResourceMgr.TwoLetterLanguageName.Equals("EN", StringComparison.CurrentCultureIgnoreCase)) 
            {
                string lamdaAmPm = "AM" + ";" + "PM";

                string str1 = "12:00;12:30;01:00;01:30;02:00;02:30;03:00;03:30;04:00;04:30;05:00;05:30;06:00;06:30;07:00;07:30;08:00;" +
                    "08:30;09:00;09:30;10:00;10:30;11:00;11:30";

                // The suffix is the outer loop, so all 24 AM items come before the 24 PM items:
                // 12:00 AM, 12:30 AM up to 11:30 AM, then 12:00 PM up to 11:30 PM, 48 in all.
                foreach(string lamdaAmPmItem in lamdaAmPm.Split(';'))
                {
                    foreach(string str1Item in str1.Split(';'))
                    {
                        this.cmbStartTime.Items.Add(str1Item + " " + lamdaAmPmItem);
                    }
                }
            } 
            else 
            {

                // 48 half-hour steps from 00:00 to 23:30 with no suffix, the same hh:mm shape that
                // IsStartTimeSpecifiedValid writes back for non-English languages.
                string str = "00:00;00:30;01:00;01:30;02:00;02:30;03:00;03:30;04:00;04:30;05:00;05:30;06:00;06:30;07:00;07:30;08:00;" +
                    "08:30;09:00;09:30;10:00;10:30;11:00;11:30;12:00;12:30;13:00;13:30;14:00;14:30;15:00;15:30;16:00;16:30;17:00;17:30;" +
                    "18:00;18:30;19:00;19:30;20:00;20:30;21:00;21:30;22:00;22:30;23:00;23:30";

                foreach(string strItem in str.Split(';'))
                {
                    this.cmbStartTime.Items.Add(strItem);
                }
            }
        }

        /// <summary>
        /// Converts time format from 12 hours(Am /PM) to 24 hours
        /// </summary>
        /// <param name="time"> time which needs conversion</param>
        private string ChangeTimeFormat(string time)
        {
            string newtime = time;

            // Text holding any a or p is taken as already 12-hour and returned unchanged; only
            // text without a suffix is converted.
            if (!(time.Contains("a")||time.Contains("A")||time.Contains("p")||time.Contains("P")))
            {
                // Expects two hour digits at the start and two minute digits after the separator,
                // as the 24-hour list and the normalized text have; shorter or non-digit text
                // makes Substring or int.Parse throw.
                int hour = int.Parse(time.Substring(0,2));
                int minute = int.Parse(time.Substring(3,2));

                string ampm = "AM";
                // Hours 13 to 23 lose 12 and get PM, 12 keeps its value with PM, and 0 to 11 get
                // AM: 13:30 becomes 01:30 PM, 12:00 becomes 12:00 PM and 00:15 becomes 00:15 AM.
                if (hour > 12)
                {
                    hour -= 12;
                    ampm = "PM";
                }
                else if (hour == 12)
                    ampm = "PM";

                // Both parts are padded to two digits, so the result has the same shape as the
                // English list items.
                newtime = hour.ToString().PadLeft(2, '0') + ":"
                    + minute.ToString().PadLeft(2, '0') + " " + ampm;
            }
            return newtime;
        }

        /// <summary>
        /// Checks if the event to be added already exists or not in the data grid
        /// </summary>
        /// <param name="gdvToCheck">Datagrid to be searched in</param>
        /// <param name="indexToIgnore">index to be ignored while checking</param>
        /// <param name="energyCostEvent">Cost event to be checked for</param>
        /// <returns>True if this item already exists or not</returns>
        private bool IsDuplicateItem(DataGridView gdvToCheck, int indexToIgnore, 
            EnergyCostEvent energyCostEvent)
        {
            bool isDuplicatedItem = false;
            // Every row's Tag must be an EnergyCostEvent, since each one is cast below.
            foreach (DataGridViewRow aRow in gdvToCheck.Rows)
            {
                // The row being edited is skipped so that an event does not clash with its own old
                // values; -1 skips nothing.
                if (aRow.Index != indexToIgnore)
                {
                    EnergyCostEvent tempEnergyCostEvent = (EnergyCostEvent)aRow.Tag;

                    // A clash needs the same start minute and at least one shared weekday bit, and
                    // cost is not compared: Mo+Tu at 480 and Tu+We at 480 clash on Tu, while Mo at
                    // 480 and Tu at 480 do not.
                    if (tempEnergyCostEvent.StartTime == energyCostEvent.StartTime
                        && ((tempEnergyCostEvent.Weekdays & energyCostEvent.Weekdays) > 0))
                    {
                        isDuplicatedItem = true;
                        break;
                    }
                }
            }

            if (isDuplicatedItem)
            {
                // The warning is shown here, so callers only need to return when this is true.
                MessageBox.Show(
                    PowerSaveResourceMgr.GetString(
                        "tag_MultipleEvent"),
                    PowerSaveResourceMgr.GetString(
                        "tag_PowerSaveProductMotto"),
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return true;
            }

            return false;
        }

        /// <summary>
        /// If there is a duplicate entry with same start time and cost ,
        /// then this checks if it also has a duplicate of weekday , if yes , throws exception
        /// if no, then weekday days are updated and one of the entry is deleted
        /// </summary>
        /// <param name="indexToIgnore"> index to ignore</param>
        /// <param name="energyCostEvent">event details of the entry to be checked</param>
        /// <returns>Value denoting whether update was correct or not</returns>
        private bool UpdateWeekdaysOfEventWithSameStartTimeAndCostExists(int indexToIgnore, 
            EnergyCostEvent energyCostEvent)
        {
            bool isItemUpdated = false;
            int rowIndex = -1;
            object[] rowValueToUpdate = null;

            // Finds the first other row with the same start minute and exactly equal float cost;
            // IsDuplicateItem has already refused shared weekdays, so the two day sets do not
            // overlap.
            foreach (DataGridViewRow aRow in this.m_dgvCustomCost.Rows)
            {
                if (aRow.Index != indexToIgnore)
                {
                    EnergyCostEvent tempEnergyCostEvent = (EnergyCostEvent)aRow.Tag;

                    if ((tempEnergyCostEvent.StartTime
                        == energyCostEvent.StartTime)
                        && (tempEnergyCostEvent.Cost
                        == energyCostEvent.Cost))
                    {
                        rowIndex = aRow.Index;
                        // The found row's days are ORed into the passed event, so it covers both
                        // rows: Mo at 08:00 for 0.09 plus Tu at 08:00 for 0.09 gives one Mo+Tu
                        // row.
                        energyCostEvent.Weekdays |= tempEnergyCostEvent.Weekdays;

                        // StartTime is minutes after midnight: 480 gives 08:00, which
                        // ChangeTimeFormat turns into 08:00 AM for the first cell.
                        TimeSpan timeValue = TimeSpan.FromMinutes((double)energyCostEvent.StartTime);
                        float tempCost = energyCostEvent.Cost;
                        // The cost cell is shown in cents when the configuration uses them, like
                        // the text that btnOK_Click puts there.
                        if (m_PowerSaveSettings.IsCostUsesCents)
                        {
                            tempCost = energyCostEvent.Cost * 100;
                        }

                        // Sixteen values in grid column order: time text, seven day images from Mo
                        // to Su, cost, then seven day booleans from Mo to Su; this must match the
                        // row that btnOK_Click builds.
                        rowValueToUpdate = new object[]  
                        {
                            ChangeTimeFormat(
                                string.Format("{0:D2}:{1:D2}", timeValue.Hours,
                                timeValue.Minutes)),
                            (energyCostEvent.Weekdays
                            & (int)EnergyCostEvent.Week.Monday) == 0 ?
                            this.m_imgBlank : this.m_imgTickmark,
                            (energyCostEvent.Weekdays
                            & (int)EnergyCostEvent.Week.Tuesday) == 0 ?
                            this.m_imgBlank : this.m_imgTickmark,
                            (energyCostEvent.Weekdays
                            & (int)EnergyCostEvent.Week.Wednesday) == 0 ?
                            this.m_imgBlank : this.m_imgTickmark,
                            (energyCostEvent.Weekdays
                            & (int)EnergyCostEvent.Week.Thursday) == 0 ?
                            this.m_imgBlank : this.m_imgTickmark,
                            (energyCostEvent.Weekdays
                            & (int)EnergyCostEvent.Week.Friday) == 0 ?
                            this.m_imgBlank : this.m_imgTickmark,
                            (energyCostEvent.Weekdays
                            & (int)EnergyCostEvent.Week.Saturday) == 0 ?
                            this.m_imgBlank : this.m_imgTickmark,
                            (energyCostEvent.Weekdays
                            & (int)EnergyCostEvent.Week.Sunday) == 0 ?
                            this.m_imgBlank : this.m_imgTickmark,
                            tempCost,
                            !(((energyCostEvent.Weekdays
                            & (int)EnergyCostEvent.Week.Monday) == 0))
                            ,!(((energyCostEvent.Weekdays
                            & (int)EnergyCostEvent.Week.Tuesday) == 0)),
                            !(((energyCostEvent.Weekdays
                            & (int)EnergyCostEvent.Week.Wednesday) == 0))
                            , !(((energyCostEvent.Weekdays
                            & (int)EnergyCostEvent.Week.Thursday) == 0)),
                            !(((energyCostEvent.Weekdays
                            & (int)EnergyCostEvent.Week.Friday) == 0)),
                            !(((energyCostEvent.Weekdays
                            & (int)EnergyCostEvent.Week.Saturday) == 0)),
                            !(((energyCostEvent.Weekdays
                            & (int)EnergyCostEvent.Week.Sunday) == 0))};
                        break;
                    }
                }
            }

            if (rowIndex != -1 && rowValueToUpdate != null)
            {
                // The merged row replaces the found one at the same position, and its Tag gets the
                // merged event so that later checks see all of its days.
                this.m_dgvCustomCost.Rows.RemoveAt(rowIndex);
                this.m_dgvCustomCost.Rows.Insert(rowIndex, rowValueToUpdate);
                this.m_dgvCustomCost.Rows[rowIndex].Tag = energyCostEvent;

                // Delete the Index to be ignore
                if (indexToIgnore != -1)
                {
                    // In edit mode the edited row is now part of the merged row, so it is removed;
                    // removing and inserting at rowIndex left the row count unchanged, so this
                    // index still points to it.
                    this.m_dgvCustomCost.Rows.RemoveAt(indexToIgnore);
                }

                isItemUpdated = true;
            }

            // False means no row matched and the grid is unchanged; the caller then adds or
            // replaces the row itself.
            return isItemUpdated;
        }

        /// <summary>
        /// this function verivies weather the startime user entered is right or not
        /// if wrong verification tries to resolve and convert it.
        /// </summary>
        /// <returns>bool , whether the string provided by user represents any valid time in hh:mm am/pm format or not</returns>
        private bool IsStartTimeSpecifiedValid()
        {
            bool isFormatCorrect = false;

            // Any exception while parsing is caught below and reported as an invalid time.
            try
            {
                string startTimeSpecified = this.cmbStartTime.Text;

                // Empty text is invalid and leaves the combo box as it is.
                if (!String.IsNullOrEmpty(startTimeSpecified))
                {
                    string hoursAndMinutes = "";
                    string minutesOnly = "";
                    string numPartOfSpecifiedTime = "";
                    string charPartOfSpecifiedTime = "";
                    char[] timecharArray = startTimeSpecified.ToCharArray();
                    bool hasDotCharBeenEncountered = false;

                    // Splits the typed text into digits before the colon, digits after it, and
                    // letters plus colons; spaces and other marks are dropped, so 8:30 pm gives 8,
                    // 30 and :pm.
                    for (int i = 0; i < timecharArray.Length; i++)
                    {
                        string aCharAtIndex = timecharArray[i].ToString();

                        if (this.IsNumeric(aCharAtIndex))
                        {
                            if (hasDotCharBeenEncountered)
                            {
                                //store minute at here
                                minutesOnly += aCharAtIndex;
                            }
                            else
                            {
                                //store hour at here
                                hoursAndMinutes += aCharAtIndex;
                            }
                        }

                        if (this.IsCharacter(aCharAtIndex))
                        {
                            if (aCharAtIndex.Equals(":"))
                            {
                                // Marks that a colon was seen, so the digits after it count as
                                // minutes.
                                hasDotCharBeenEncountered = true;
                            }

                            //store am pm info at here
                            charPartOfSpecifiedTime += aCharAtIndex;
                        }
                    }

                    numPartOfSpecifiedTime = hoursAndMinutes;
                    //minute only has value 
                    if (hasDotCharBeenEncountered && minutesOnly.Length != 0)
                    {
                        // only 1 digit
                        if (minutesOnly.Length == 1)
                        {
                            // A single minute digit gets a leading zero so the joined digits end
                            // in two minute digits: 10:5 becomes 1005, read as 10:05, and 8:5
                            // becomes 805, read as 8:05.
                            numPartOfSpecifiedTime += "0";
                        }

                        numPartOfSpecifiedTime += minutesOnly;
                    }
                    // work with numPartOfSpecifiedTime and charPartOfSpecifiedTime

                    int hours;
                    int minutes = 0;
                    string amOrpm = "";

                    // An a anywhere among the letters means AM, otherwise a p means PM; with
                    // neither, the language branch below decides.
                    if (charPartOfSpecifiedTime.Contains("a") || charPartOfSpecifiedTime.Contains("A"))
                    {
                        amOrpm = "AM";
                    }
                    else if (charPartOfSpecifiedTime.Contains("p") || charPartOfSpecifiedTime.Contains("P"))
                    {
                        amOrpm = "PM";
                    }

                    // The digit count decides the split: four or more give two hour and two minute
                    // digits (0830, extra digits ignored), three give one hour digit (830 is
                    // 8:30), two or one give hours only with minutes 0, and none gives 12 AM.
                    if (numPartOfSpecifiedTime.Length >= 4)
                    {
                        hours = int.Parse(numPartOfSpecifiedTime.Substring(0, 2));
                        minutes = int.Parse(numPartOfSpecifiedTime.Substring(2, 2));
                    }
                    else if (numPartOfSpecifiedTime.Length == 3)
                    {
                        hours = int.Parse(numPartOfSpecifiedTime.Substring(0, 1));
                        minutes = int.Parse(numPartOfSpecifiedTime.Substring(1, 2));
                    }
                    else if (numPartOfSpecifiedTime.Length == 2)
                    {
                        hours = int.Parse(numPartOfSpecifiedTime.Substring(0, 2));
                    }
                    else if (numPartOfSpecifiedTime.Length == 1)
                    {
                        hours = int.Parse(numPartOfSpecifiedTime.Substring(0, 1));
                    }
                    else
                    {
                        hours = 12;
                        amOrpm = "AM";
                    }

                    // English output is 12-hour with AM or PM, matching the English list.
                    if (PowerSaveResourceMgr.TwoLetterLanguageName.Equals("EN", StringComparison.CurrentCultureIgnoreCase)) 
                    {
                        // Hours from 13 to 24 are read as 24-hour time and replace any typed
                        // suffix: 13 gives 1 PM and 24 gives 12 AM.
                        if (hours > 12)      //hour is 12 hours
                        {
                            // Hours above 24 make the time invalid and leave the text unchanged.
                            if (hours > 24)
                                return isFormatCorrect;
                            else
                                if (hours == 24)
                                    amOrpm = "AM";
                                else
                                    amOrpm = "PM";
                            hours -= 12;
                        }
                        else
                        {
                            // With no suffix typed, 8 to 11 count as morning and 1 to 7 and 12 as
                            // afternoon, so 7 gives 07:00 PM and 9 gives 09:00 AM.
                            if (string.IsNullOrEmpty(amOrpm))
                            {
                                if (hours > 7 && hours < 12)
                                    amOrpm = "AM";
                                else
                                    amOrpm = "PM";
                            }

                        }
                        //change 0 to 12 if 0 included
                        if (hours == 0)
                        {
                            // Hour 0, as in 00:30, becomes 12:30 AM.
                            hours = 12;
                            amOrpm = "AM";
                        }

                    } 
                    else 
                    {
                        // The 24-hour list carries no suffix, so any typed a or p is folded into
                        // the hour and then dropped. Hour 24 becomes 0.
                        if (amOrpm == "PM" && hours < 12)
                            hours += 12;
                        else if (amOrpm == "AM" && hours == 12)
                            hours = 0;
                        amOrpm = "";
                        //hour is 24 hours
                        if (hours > 24)
                            return isFormatCorrect;
                        else
                            //change 24 to 0 if 24 included
                            if (hours == 24)
                                hours = 0;
                    }

                    // Hours are in range by now; minutes from 60 to 99 fail here and leave the
                    // text unchanged.
                    if (minutes < 60)
                    {
                        // The normalized text is written back, such as 08:30 PM, or 13:30 followed
                        // by an empty suffix for other languages, and this fires
                        // cmbStartTime_TextChanged.
                        this.cmbStartTime.Text = hours.ToString().PadLeft(2, '0') + ":"
                            + minutes.ToString().PadLeft(2, '0') + " " + amOrpm;

                        isFormatCorrect = true;
                    }
                }
            }
            catch
            {
                // do nothing
            }

            return isFormatCorrect;
        }

        /// <summary>
        /// whether text contains digit numbers only
        /// </summary>
        /// <param name="text">text to check</param>
        private bool IsNumeric(string text)
        {
            // Called with one character at a time, so Contains tells whether that character is a
            // digit.
            string strNumbers = "0123456789";
            return (strNumbers.Contains(text));
        }

        /// <summary>
        /// whether text contains char ':' or a-z or A-Z only
        /// </summary>
        /// <param name="text">text to check</param>
        private bool IsCharacter(string text)
        {
            // Letters and the colon count; anything else, such as a space or a dot, is skipped by
            // the caller.
            string strChars = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ:";
            return (strChars.Contains(text));
        }

        /// <summary>
        /// Fills event details with the details present on the form
        /// </summary>
        /// <returns>Event</returns>
        private EnergyCostEvent FillEnergyCostEvent()
        {
            EnergyCostEvent returnObject = new EnergyCostEvent();

            // Parses with the current culture; btnOK_Click has already refused text that fails
            // this or is not above 0. In cents mode 9 is stored as 0.09.
            returnObject.Cost = float.Parse(
                this.txtCostPerKwh.Text.Trim());
            if (m_PowerSaveSettings.IsCostUsesCents)
            {
                returnObject.Cost /= 100;
            }

            returnObject.Weekdays = 0;
            // Each line ORs in the day's flag when its box is checked; when unchecked it ORs the
            // value with itself, which leaves it unchanged.
            returnObject.Weekdays |= (this.cbMo.Checked) ?
                (int)EnergyCostEvent.Week.Monday : returnObject.Weekdays;

            returnObject.Weekdays |= (this.cbTu.Checked) ?
                (int)EnergyCostEvent.Week.Tuesday : returnObject.Weekdays;

            returnObject.Weekdays |= (this.cbWe.Checked) ?
                (int)EnergyCostEvent.Week.Wednesday : returnObject.Weekdays;

            returnObject.Weekdays |= (this.cbTh.Checked) ?
                (int)EnergyCostEvent.Week.Thursday : returnObject.Weekdays;

            returnObject.Weekdays |= (this.cbFr.Checked) ?
                (int)EnergyCostEvent.Week.Friday : returnObject.Weekdays;

            returnObject.Weekdays |= (this.cbSa.Checked) ?
                (int)EnergyCostEvent.Week.Saturday : returnObject.Weekdays;

            returnObject.Weekdays |= (this.cbSu.Checked) ?
                (int)EnergyCostEvent.Week.Sunday : returnObject.Weekdays;

            // The start text is brought to 12-hour form and read as a DateTime, which throws if
            // the text cannot be read as a time.
            string startTimetmp = ChangeTimeFormat(this.cmbStartTime.Text);

            startTimetmp.ToUpper();

            DateTime dtime = DateTime.Parse(startTimetmp);

             // Only the time of day is kept, as HH:mm:ss, so 01:30 PM becomes 13:30:00.
             startTimetmp = dtime.ToString("HH:mm:ss");

            TimeSpan tempTimeSpan;

            // If that text does not parse as a TimeSpan, 8:00 is used.
            if (!(TimeSpan.TryParse(startTimetmp,  out tempTimeSpan)))
            {
                // Default: 8:00 AM
                tempTimeSpan = new TimeSpan(8, 0, 0);
            }

            // StartTime is minutes after midnight, so 13:30 gives 810; IsDuplicateItem and the
            // merge compare this value.
            returnObject.StartTime = (int)tempTimeSpan.TotalMinutes;

            return returnObject;
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// shows LookupEnergyCostDlg when it clicked
        /// </summary>
        /// <param name="sender">Caller</param>
        /// <param name="e">Event details</param>
        private void btnLookUp_Click(object sender, EventArgs e)
        {
            // Opens a second modal dialog; only on OK is its LookupCost text copied in, and that
            // assignment runs the validation in txtCostPerKwh_TextChanged.
            LookupEnergyCostDlg lookup = new LookupEnergyCostDlg(m_PowerSaveSettings);
            lookup.StartPosition = FormStartPosition.CenterScreen;

            if ((lookup.ShowDialog() == DialogResult.OK))
            {
                this.txtCostPerKwh.Text = lookup.LookupCost;
            }
        }

        /// <summary>
        /// Verify the data and close the dialog
        /// </summary>
        /// <param name="sender">Caller</param>
        /// <param name="e">Event details</param>
        private void btnOK_Click(object sender, EventArgs e)
        {
            float Cost = 0;
            // in case invalid time specified in combobox
            if (this.m_bInvalidTimeSpecified)
            {
                // The flag was set when the combo box lost focus, so a time that failed to parse
                // blocks OK here; like every early return below, this keeps the dialog open.
                MessageBox.Show(
                    PowerSaveResourceMgr.GetString(
                        "tag_InvalidStartTimeMsg"),
                    this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                this.cmbStartTime.Focus();
                return;
            }

            // At least one weekday must be checked.
            if (this.cbSu.Checked == false && this.cbMo.Checked == false &&
                this.cbTu.Checked == false && this.cbWe.Checked == false &&
                this.cbTh.Checked == false && this.cbFr.Checked == false &&
                this.cbSa.Checked == false)
            {
                MessageBox.Show(
                    PowerSaveResourceMgr.GetString(
                        "tag_secd_Error_SelectWeekDay"),
                    this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // Cost must parse and be above zero; txtCostPerKwh_TextChanged accepts 0, so that
            // value is refused here.
            if (this.txtCostPerKwh.Text.Trim().Length == 0 ||
                (!(float.TryParse(this.txtCostPerKwh.Text.Trim(), out Cost)))
                || Cost <= 0)
            {
                MessageBox.Show(PowerSaveResourceMgr.GetString("tag_VaildCost"),
                    Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                this.txtCostPerKwh.Focus();
                return;
            }

            // Display values for a new or replaced row, in the same sixteen-column order the merge
            // builds; the cost cell holds the number as typed, so it stays in cents in cents mode.
            object[] rowValue = new object[]  
                {
                    ChangeTimeFormat(this.cmbStartTime.Text),this.cbMo.Checked?m_imgTickmark:m_imgBlank,
                    this.cbTu.Checked?m_imgTickmark:m_imgBlank,this.cbWe.Checked?m_imgTickmark:m_imgBlank,
                    this.cbTh.Checked?m_imgTickmark:m_imgBlank,this.cbFr.Checked?m_imgTickmark:m_imgBlank,
                    this.cbSa.Checked?m_imgTickmark:m_imgBlank,this.cbSu.Checked?m_imgTickmark:m_imgBlank,float.Parse(
                    this.txtCostPerKwh.Text.Trim()), this.cbMo.Checked, this.cbTu.Checked, this.cbWe.Checked,
                    this.cbTh.Checked, this.cbFr.Checked, this.cbSa.Checked, this.cbSu.Checked
                };
            int rowIndex = -1;
            // The stored event, with cost in the currency unit and start time in minutes; it
            // becomes the row's Tag.
            EnergyCostEvent aECostEvent = this.FillEnergyCostEvent();

            // Edit mode follows SelectedRows as in the constructor, while the row to replace is
            // taken from CurrentRow.
            if (this.m_dgvCustomCost.SelectedRows.Count > 0)
            {
                // Edit
                rowIndex = this.m_dgvCustomCost.CurrentRow.Index;
                // Passing the edited row's index lets its days change without clashing with its
                // own old values.
                if (this.IsDuplicateItem(this.m_dgvCustomCost,
                    rowIndex, aECostEvent))
                {
                    // No Replace all
                    return;
                }

                // Update entry if both weekdays and cost present in another entry
                if (!this.UpdateWeekdaysOfEventWithSameStartTimeAndCostExists(rowIndex, aECostEvent))
                {
                    // If not insert
                    this.m_dgvCustomCost.Rows.RemoveAt(rowIndex);
                    // Removing and then inserting at the same index keeps the row's position in
                    // the grid.
                    this.m_dgvCustomCost.Rows.Insert(rowIndex, rowValue);
                    this.m_dgvCustomCost.Rows[rowIndex].Tag = aECostEvent;
                }
            }
            else
            {
                // A new event is checked against every row.
                if (this.IsDuplicateItem(this.m_dgvCustomCost, -1, aECostEvent))
                {
                    // No Replace all
                    return;
                }

                // rowIndex is still -1 here, so a merge removes no extra row.
                if (!this.UpdateWeekdaysOfEventWithSameStartTimeAndCostExists(rowIndex, aECostEvent))
                {
                    // Insert at last
                    rowIndex = this.m_dgvCustomCost.Rows.Add(rowValue);
                    // Rows.Add returns the new row's index, which is used to attach the event as
                    // the Tag.
                    this.m_dgvCustomCost.Rows[rowIndex].Tag = aECostEvent;
                }
            }

            // OK is reported only after the grid has been changed; Cancel closes through its
            // DialogResult without touching the grid.
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        /// <summary>
        /// validate customer input when combobox control lost focus
        /// </summary>
        /// <param name="sender">Caller</param>
        /// <param name="e">Event details</param>
        private void cmbStartTime_Leave(object sender, EventArgs e)
        {
            // Only records the result; the message appears when OK is pressed. A valid time has
            // already been rewritten into normalized form at this point.
            this.m_bInvalidTimeSpecified = !this.IsStartTimeSpecifiedValid();
        }

        /// <summary>
        /// verify entered start time/cost per kwh
        /// </summary>
        /// <param name="ctrlText">string the entered value as string</param>
        /// <param name="type">charater I- integer / Numeric data / D - Double /float value</param>
        /// <returns>whether the entered value is valid</returns>
        private bool ValidateUserInput(string ctrlText, string type)
        {
            bool IsValid = true;

            try
            {
                // Any +, -, * or / in the text makes it invalid at once, so signed values never
                // pass.
                if (ctrlText.IndexOfAny(sign.ToCharArray())!= -1)
                    throw new Exception();  //not valid user entered some math. symbol
                // The conversions serve only as checks: their values are discarded, and a failed
                // conversion jumps to the catch.
                switch(type)
                {
                    case("I"):
                        // Type I, like any unknown type, requires a whole number in Int16 range,
                        // -32768 to 32767.
                        decimal num1 = Convert.ToInt16(ctrlText);
                        break;
                    case("D"):
                        // Type D accepts decimal text in the current culture, such as 9, or 0.09
                        // where the dot is the decimal mark.
                        Decimal num2 = Convert.ToDecimal(ctrlText);
                        break;
                    default:
                        decimal num = Convert.ToInt16(ctrlText);
                        break;
                }
            }
            catch
            {
                // The user is told here, so callers only act on the false result.
                MessageBox.Show(PowerSaveResourceMgr.GetString("tag_EnteredValueWrongFormat"),
                    PowerSaveResourceMgr.GetString("tag_ErrorMsgBoxTitle"),
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                IsValid = false;
            }

            return IsValid;
        }

        /// <summary>
        /// verify the input whether it is numeric or in the range
        /// </summary>
        /// <param name="sender">Caller</param>
        /// <param name="e">event details</param>
        private void txtCostPerKwh_TextChanged(object sender, EventArgs e)
        {
            // Emptying the box puts 0 back; that assignment enters this handler again, which
            // accepts 0, and btnOK_Click refuses it later.
            if (txtCostPerKwh.Text == string.Empty)
                txtCostPerKwh.Text = "0";

            if (ValidateUserInput(txtCostPerKwh.Text, "D"))
            {
                // Kept as the last accepted text, to be restored on the next failed edit.
                oldCostPerKwh = txtCostPerKwh.Text;
                btnOK.Enabled = true;
            }
            else
            {
                // Restoring the previous text fires this handler again with text that passed
                // before.
                txtCostPerKwh.Text = oldCostPerKwh;
                txtCostPerKwh.Focus();
                // OK is enabled in both branches, so any edit of the box enables OK.
                btnOK.Enabled = true;
            }
        }


        private void cbWeekDay_CheckedChanged(object sender, EventArgs e)
        {
            // Any change to a day, the time or the cost enables OK, which the constructor leaves
            // disabled.
            btnOK.Enabled = true;
        }

        private void cmbStartTime_SelectedIndexChanged(object sender, EventArgs e)
        {
            btnOK.Enabled = true;
        }

        private void cmbStartTime_TextChanged(object sender, EventArgs e)
        {
            btnOK.Enabled = true;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Index of current Event
        /// </summary>
        private int m_iCurrScheduleEventIndex { get; set; }

        /// <summary>
        /// Whether invalid time specified
        /// </summary>
        public bool m_bInvalidTimeSpecified { get; set; }

        #endregion

        #region Private Data Members

        /// <summary>
        /// Caller's image for a checked day in the grid's day columns.
        /// </summary>
        private Image m_imgTickmark;
        private Image m_imgBlank;
        /// <summary>
        /// The caller's grid, changed in place by btnOK_Click; each of its rows carries an
        /// EnergyCostEvent as Tag.
        /// </summary>
        private DataGridView m_dgvCustomCost;
        /// <summary>
        /// Supplies the culture for the currency symbol and the cents flag that scales costs
        /// between text and storage.
        /// </summary>
        private PowerSaveServerConfiguration m_PowerSaveSettings;
        /// <summary>
        /// Cost text last accepted by ValidateUserInput, restored when an edit fails validation.
        /// </summary>
        private string oldCostPerKwh;
        private ComboBox cmbStartTime;
        private Label lbStartTime;
        private Label lbSa;
        private CheckBox cbSa;
        private Label lbFr;
        private CheckBox cbFr;
        private Label lbTh;
        private CheckBox cbTh;
        private Label lbWe;
        private CheckBox cbWe;
        private Label lbTu;
        private CheckBox cbTu;
        private Label lbMo;
        private CheckBox cbMo;
        private Label lbDays;
        private Button btnOK;
        private Button btnCancel;
        private Button btnLookUp;
        private Label lblCost;
        private Label lblCurrency;
        private TextBox txtCostPerKwh;
        private CheckBox cbSu;
        private Label lbSu;
        /// <summary>
        /// Characters that make ValidateUserInput refuse the text at once.
        /// </summary>
        private string sign = "+-*/";
        #endregion
    }
}
