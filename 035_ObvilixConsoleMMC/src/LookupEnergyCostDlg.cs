using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using Obvilix.Console.SDK;
using Obvilix.Console.MMC;
using System.Xml;
using System.Data;
using System.Net;
using System.IO;
using System.Threading;

namespace Obvilix.Console.MMC
{
	/// <summary>
	/// Class for displaying LookupEnergyCost dialog box
	/// </summary>
	public partial class LookupEnergyCostDlg : CoreForm
	{
		#region PRIVATE VARIABLES

		#region Variables for Reading Cost InfoI XML

		/// <summary>
		/// <elementName>EnergyCosts</elementName>
		/// </summary>
		private const string csEnergyCosts = "EnergyCosts";

		/// <summary>
		/// <elementName>Country</elementName>
		/// <attributeName>Name</attributeName>
		/// </summary>
        private const string csCountry = "Country";

		/// <summary>
		/// <elementName>State</elementName>
		/// <attributeName>Name</attributeName>
		/// </summary>
        private const string csState = "State";

		/// <summary>
		/// <elementName>State</elementName>
		/// <attributeName>Cost</attributeName>
		/// </summary>
        private const string csCost = "Cost";

		/// <summary>
		/// <elementName>Country</elementName>
		/// <attributeName>Name</attributeName>
		/// </summary>
        private const string csName = "Name";		

		/// <summary>
		/// <elementName>DataCompiled</elementName>
		/// </summary>
		private const string csDataCompiled = "DataCompiled";

		/// <summary>
		/// <elementName>Source</elementName>
		/// </summary>
		private const string csEnergySource = "Source";
		#endregion

        #region Member variables
		/// <summary>
		/// Dictionary to containining country Name and CountryDetails object
		/// </summary>
        private Dictionary<string, CountryDetails> m_countryToCountryDetailsList;

		/// <summary>
		/// This member variable contain ref to PowerSave Server Configuration class
		/// </summary>
		private PowerSaveServerConfiguration m_serverConfig;

		/// <summary>
		/// Placeholders are item 0 in both combo boxes. The handlers compare the selected text
		/// against them, so a country or region with the same text would count as no selection.
		/// </summary>
		private string m_chooseCountry = PowerSaveResourceMgr.GetString("tag_ChooseCountry");
		private string m_chooseState = PowerSaveResourceMgr.GetString("tag_ChooseState");

		/// <summary>
		/// LookupCost returns this until a region with a cost is chosen. Cancel restores it.
		/// </summary>
		private string m_lookupCost = "9";    // Default value
		private string m_kWhString = "kWh";

		private Thread m_UpdateDownloadThread = null;
		/// <summary>
		/// -1 means no result pending, 0 means download or re-read failed, and 1 means new data is
		/// loaded. The worker thread writes it, and Timer_Tick reads it and resets it to -1.
		/// </summary>
		private int iUpadetDownloaded = -1;

		/// <summary>
		/// A Forms timer ticks on the UI thread, so the status label and combo boxes are only
		/// touched there. It polls every 100 ms while an update runs.
		/// </summary>
		private System.Windows.Forms.Timer m_Timer;
	
		#endregion
		#endregion


		#region C O N S T R U C T O R
		/// <summary>
		/// Class constructor
		/// </summary>
		public LookupEnergyCostDlg(PowerSaveServerConfiguration serverConfig)
		{
			InitializeComponent();
			SetLocalizedString();
			m_serverConfig = serverConfig;
			
			m_countryToCountryDetailsList = new Dictionary<string, CountryDetails>();
            // Shares the configuration's dictionary instance rather than a copy.
            m_countryToCountryDetailsList = m_serverConfig.CountryToCountryDetailsList;
            FillCountryComboBox();
			
			m_Timer = new System.Windows.Forms.Timer();
			m_Timer.Interval = 100;
			m_Timer.Tick += new EventHandler(Timer_Tick);

			// Closing from the title bar therefore reports Cancel.
			this.DialogResult = DialogResult.Cancel;
		}
		#endregion

		/// <summary>
		/// This function sets all the localized string.
		/// </summary>
		private void SetLocalizedString()
		{
			this.Text = PowerSaveResourceMgr.GetString("tag_LEC_DialogCaption");
			gbEnergyCostLookup.Text = PowerSaveResourceMgr.GetString("tag_LEC_DialogCaption");
			lbLookupDlgHeader.Text = PowerSaveResourceMgr.GetString("tag_LEC_DialogText");
			lbCountryRegion.Text = PowerSaveResourceMgr.GetString("tag_LEC_ContryRegionText");
			lbEstimatedPowerCost.Text = PowerSaveResourceMgr.GetString("tag_LEC_EstimatedCostText");
			lbEstimatedPowerCostNote.Text = PowerSaveResourceMgr.GetString("tag_LEC_EstimatedCostNote");
			lbEstimatedPowerCostNote1.Text = PowerSaveResourceMgr.GetString("tag_LEC_EstimatedCostNote1");
			lbEstimatedPowerCostNote2.Text = PowerSaveResourceMgr.GetString("tag_LEC_EstimatedCostNote2");
			btnOk.Text = PowerSaveResourceMgr.GetString("tag_OKButtonText");
			btnCancel.Text = PowerSaveResourceMgr.GetString("tag_CancelButtonText");
			btnUpdateData.Text = PowerSaveResourceMgr.GetString("tag_LEC_UpdateDataButtonText");

			// Runs after the texts are set, so the positions follow the widths of the auto-sized
			// localized labels.
			lbEstimatedPowerCostValue.Left = lbEstimatedPowerCost.Right + 1;
			cmbCountry.Left = lbCountryRegion.Right + 40;
			cmbRegion.Left = cmbCountry.Right + 30;

			//======================================================
			// To MOVE LABEL JUST ON THE RIGHT OF 'btnUpdateData'
			//======================================================
			lblUpdateStatus.Left = btnUpdateData.Right + 5;
			// With the designer sizes: 374 - (5 + 142) - 10 = 217, so the label ends 5 px before
			// OK.
			lblUpdateStatus.Width = btnOk.Left - btnUpdateData.Right - 10;
			//======================================================
		}


		/// <summary>
		/// This function fills the countryList combobox
		/// </summary>
		private void FillCountryComboBox()
		{
			// Countries keep dictionary order and are not sorted. Index 0 is the placeholder.
			cmbCountry.Items.Clear();
			cmbCountry.Items.Add(m_chooseCountry);
			foreach (string countryName in m_countryToCountryDetailsList.Keys)
			{
				cmbCountry.Items.Add(countryName);
			}
			cmbCountry.SelectedIndex = 0;
		}


		/// <summary>
		/// Timer Tick event. Used during updating Energy Cost XML, display status
		/// </summary>
		private void Timer_Tick(object sender, EventArgs e)
		{
			if (iUpadetDownloaded == 1)
			{
				lblUpdateStatus.Text = PowerSaveResourceMgr.GetString("tag_lecd_UpdateSuccessfull");
			}
			else if (iUpadetDownloaded == 0)
			{
				lblUpdateStatus.Text = PowerSaveResourceMgr.GetString("tag_lecd_NoNewUpdates");
			}

			// Any value of 0 or more means the worker has finished. The list is refilled even
			// after a failure, and the reset to -1 makes later ticks do nothing.
			if (iUpadetDownloaded >= 0)
			{// Call this piece only if iUpadetDownloaded is changed...it means thread is ended. call
				// this.
				m_Timer.Stop();
				FillCountryComboBox();
				EnableControls(true);
				iUpadetDownloaded = -1;
			}
		}


		/// <summary>
		/// OK button event is fired
		/// </summary>
		private void btnOk_Click(object sender, EventArgs e)
		{
			this.DialogResult = DialogResult.OK;
			this.Close();
		}


		/// <summary>
		/// Cancel button event is fired
		/// </summary>
		private void btnCancel_Click(object sender, EventArgs e)
		{
			this.DialogResult = DialogResult.Cancel;
			m_lookupCost = "9";
			this.Close();
		}


		/// <summary>
		/// Dialog Load event is fired
		/// </summary>
		private void LookupEnergyCostDlg_Load(object sender, EventArgs e)
		{
			cmbRegion.Visible = false;
			cmbCountry.SelectedItem = m_chooseCountry;
		}


		/// <summary>
		/// Combobox selectedIndexChanged is fired
		/// </summary>
		private void cmbCountry_SelectedIndexChanged(object sender, EventArgs e)
		{
			string _selectedCountry = cmbCountry.SelectedItem.ToString();
			if(_selectedCountry.Equals(m_chooseCountry))
			{
				// DataSource must be cleared before Items can be modified on a bound ComboBox.
				cmbRegion.DataSource = null;
				cmbRegion.Items.Clear();
				cmbRegion.Visible = false;
				lbEstimatedPowerCostValue.Visible = false;
                btnOk.Enabled = false;
                return;
			}
			cmbRegion.Visible = true;
			FillRegionComboBox(_selectedCountry);
		}


		/// <summary>
		/// Fill all state/region of the selcted country in combobox
		/// </summary>
		private void FillRegionComboBox(string countryName)
		{
			cmbRegion.DataSource = null;
			cmbRegion.Items.Clear();
			// Row 0 is the placeholder with an empty cost. The region handler treats index 0 or an
			// empty cost as no selection.
			DataTable dt = new DataTable();
			DataRow dr = null;
			dt.Columns.Add("LookupCostStateName");
			dt.Columns.Add("LookupCostEnergyCost");
			dr = dt.NewRow();
			dr["LookupCostStateName"] = m_chooseState;
			dr["LookupCostEnergyCost"] = "";
			dt.Rows.Add(dr);

			List<string> _regionList = new List<string>();
			CountryDetails _countryDetails = m_countryToCountryDetailsList[countryName];
			foreach (string regionKey in _countryDetails.RegionToEnergyCost.Keys)
			{
				_regionList.Add(regionKey);
			}
			// Regions are sorted with the current culture's string comparison.
			_regionList.Sort();

			foreach (string regionName in _regionList)
			{
				dr = dt.NewRow();
				dr["LookupCostStateName"] = regionName;
				dr["LookupCostEnergyCost"] = _countryDetails.RegionToEnergyCost[regionName];
				dt.Rows.Add(dr);
			}
			cmbRegion.DataSource = dt;
			cmbRegion.DisplayMember = "LookupCostStateName";
			// SelectedValue then yields the cost string of the chosen row.
			cmbRegion.ValueMember = "LookupCostEnergyCost";
			cmbRegion.SelectedItem = m_chooseState;
			lbEstimatedPowerCostValue.Visible = false;
		}


		/// <summary>
		/// Combobox selectedIndexChanged is fired
		/// </summary>
		private void cmbRegion_SelectedIndexChanged(object sender, EventArgs e)
		{
			// OK stays disabled unless a region with a cost is selected.
			btnOk.Enabled = false;
			if (cmbRegion.SelectedItem == null || cmbRegion.SelectedItem.ToString().Equals(m_chooseState))
				return;
			
			string _selectedCost = cmbRegion.SelectedValue.ToString();
			
			if (string.IsNullOrEmpty(_selectedCost) || cmbRegion.SelectedIndex == 0)
			{
				m_lookupCost = "9";	// Default value for 'No Cost' is 9 in the XML
				lbEstimatedPowerCostValue.Visible = false;
				return;
			}
			btnOk.Enabled = true;
			m_lookupCost = _selectedCost;
			string _dataSource = "";
			string _selectedCountry = cmbCountry.SelectedItem.ToString();
			CountryDetails _countryDetail = m_countryToCountryDetailsList[_selectedCountry];
			_dataSource = _countryDetail.DataScource;
			string currencySymbol = _countryDetail.Currency;
			// A currency from the country data wins. Otherwise the cents sign is used when the
			// configuration uses cents, else the symbol of the configured culture. The CultureInfo
			// constructor throws for an unknown culture name.
			if (string.IsNullOrEmpty(currencySymbol))
			{
				if(m_serverConfig.IsCostUsesCents)
				{
					currencySymbol = "¢";
				}
				else
				{
                    System.Globalization.CultureInfo ourCultureInfo = new System.Globalization.CultureInfo(m_serverConfig.CultureName);
					currencySymbol = ourCultureInfo.NumberFormat.CurrencySymbol;
				}
			}

			lbEstimatedPowerCostValue.Visible = true;

			// With cost "12.5", symbol "¢" and source "Src", the label shows: 12.5 ( ¢ / kWh )
			// [Src].
			string _labelText = string.Format("( {0} / {1} )", currencySymbol, m_kWhString);
			_labelText = m_lookupCost + " " + _labelText;
			_labelText = _labelText + " [" + _dataSource + "]";
			lbEstimatedPowerCostValue.Text = _labelText;

		}


		/// <summary>
		/// Property for Look cost value
		/// </summary>
		public string LookupCost
		{
			get { return m_lookupCost; }
			set { m_lookupCost = value; }
		}


        #region Button Update Data

        //============================================================================
		/// <summary>
		/// Reads Energy Cost XML file and returns the country details read from it
		/// </summary>
		private Dictionary<string, CountryDetails> ReadEnergyCostXML()
		{
			// Streams the file. A Country element sets the current country, and each State with
			// Name and Cost adds one region to it. Country needs Name, DataCompiled and Source,
			// and State needs Name and Cost; GetAttribute returns null for a missing one, and Trim
			// then throws. Returns an empty dictionary when no region was read.
			Dictionary<string, CountryDetails> countryToCountryDetailsList = new Dictionary<string, CountryDetails>();
			XmlTextReader xtr = null;            
			try
			{
                xtr = new XmlTextReader(PowerSaveConstants.PowerSaveEnergyCostLookupXMLPath);
                // No external entities or DTDs are resolved.
                xtr.XmlResolver = null;

                //---------------------------------------
                xtr.WhitespaceHandling = WhitespaceHandling.None;
				string countryKey = "";
				string regionKey = "";
				string energyCost = "";
				string dataSource = "";
				string dataCompiled = "";

				while(xtr.Read())
				{
					// End tags share their element's name but have no attributes, so they must be
					// skipped before GetAttribute is called.
					if(xtr.NodeType == XmlNodeType.EndElement)
						continue;

					string key = xtr.Name;
					switch (key)
					{
						case csCountry:
							countryKey = xtr.GetAttribute(csName).Trim();
							dataCompiled = xtr.GetAttribute(csDataCompiled).Trim();
							dataSource = xtr.GetAttribute(csEnergySource).Trim();
							break;
					
						case csState:
							regionKey = xtr.GetAttribute(csName).Trim();
							energyCost = xtr.GetAttribute(csCost).Trim();
							break;
					}

					//--------------------------------------------------------
					// This will be executed when "state" node is read

					if (string.IsNullOrEmpty(countryKey) == false && 
						string.IsNullOrEmpty(regionKey) == false && 
						string.IsNullOrEmpty(energyCost) == false)
					{
                        // A repeated Country element merges its regions into the first entry. A
                        // repeated region name within a country makes Add throw.
                        if (!countryToCountryDetailsList.ContainsKey(countryKey))
						{
							// For new Country
							CountryDetails countryDetail = new CountryDetails();
							countryDetail.DataCompiled = dataCompiled;
							countryDetail.DataScource = dataSource;
							countryDetail.RegionToEnergyCost = new Dictionary<string,string>();
							countryDetail.RegionToEnergyCost.Add(regionKey, energyCost);                            
							countryToCountryDetailsList.Add(countryKey, countryDetail);
						}
						else
						{
                            CountryDetails countryDetail = countryToCountryDetailsList[countryKey];
							countryDetail.RegionToEnergyCost.Add(regionKey, energyCost);
						}
						// The country is kept so the next State attaches to it. Source and
						// DataCompiled only matter for the first State of a country.
						regionKey = "";
						energyCost = "";
						dataCompiled = "";
						dataSource = "";
					}
				}
			}
			finally
			{
				if (xtr != null)
					xtr.Close();
			}
            return countryToCountryDetailsList;
		}


		/// <summary>
		/// Button Update Data Click event. Download and update LookupCostXML file in local system..
		/// </summary>
		private void btnUpdateData_Click(object sender, EventArgs e)
		{
			// Controls are disabled before the worker starts and are re-enabled only by
			// Timer_Tick.
			lblUpdateStatus.Text = PowerSaveResourceMgr.GetString("tag_lecd_CheckingForUpdate");
			btnOk.Enabled = false;
			EnableControls(false);
			m_Timer.Start();
			m_UpdateDownloadThread = new Thread(new ThreadStart(DownloadEnergyCostXMLAndFillCombo));
			// The worker gets the UI culture so its resource strings match.
			m_UpdateDownloadThread.CurrentCulture = PowerSaveResourceMgr.CurrCulture;
			m_UpdateDownloadThread.CurrentUICulture = PowerSaveResourceMgr.CurrCulture;
			m_UpdateDownloadThread.Start();
		}


		/// <summary>
		/// This function will enable/disable buttons and combobox
		/// </summary>
		private void EnableControls(bool bEnable)
		{
			btnUpdateData.Enabled = bEnable;
			cmbCountry.Enabled = bEnable;
			cmbRegion.Enabled = bEnable;
		}


		private void DownloadEnergyCostXMLAndFillCombo()
        {

            if (!DownloadEnergyCostXML())
            {
                // A failed download is reported as status 0, which shows as no new updates.
                iUpadetDownloaded = 0;
                return;
            }

            // THIS FUNCTION IS CALLED ONLY IF DOWNLOADED SUCCESSFULLY.....

            // RE-READ ENERGYCOST XML.....
            Dictionary<string, CountryDetails> countryToCountryDetailsList = null;
            try
            {
                countryToCountryDetailsList = ReadEnergyCostXML();
            }
            catch (Exception)
            {
                iUpadetDownloaded = 0;
                return;
            }

            // An empty result keeps the existing list in memory.
            if (countryToCountryDetailsList.Count <= 0)
			{
				// Error occurred while reading new EnergyCost XML.
				iUpadetDownloaded = 0;
				return;
			}
            
            // REMOVE ALL EXISTING COUNTRY/STATE AND UPDATE WITH NEW LIST
            m_serverConfig.CountryToCountryDetailsList.Clear();
            m_serverConfig.CountryToCountryDetailsList = countryToCountryDetailsList;
            m_countryToCountryDetailsList = m_serverConfig.CountryToCountryDetailsList;
			// Set last, after the list swap, so the timer refills from the new data.
			iUpadetDownloaded = 1;            
		}


		/// <summary>
		/// This function downloads the energy cost XML file from the server
		/// and overwrites the local copy with it.
		/// </summary>
		private bool DownloadEnergyCostXML()
		{
			bool bFileDownloaded = true;
            string sTempFileName = "";

			
            sTempFileName = "TempEnergyCosts.xml";            
			string actualFilePath = PowerSaveConstants.PowerSaveEnergyCostLookupXMLPath;

            // Cuts the length of "EnergyCosts.xml" off the end, so the configured path must end
            // with that name. For "C:\Data\EnergyCosts.xml" the temp file is
            // "C:\Data\TempEnergyCosts.xml".
            int iLen = actualFilePath.Length;
            iLen = iLen - "EnergyCosts.xml".Length;
            string sRawPath = actualFilePath.Substring(0, iLen);

            string sTempFilename = sRawPath + sTempFileName;

			try
			{
				// WRITE NEW FILE ON HARD DISK.....
				WebClient wcl = new WebClient();
				// Downloads to the temp file first, so a failed download leaves the live file
				// untouched. A failed download or copy shows a message box from the worker thread
				// and returns false. Content that cannot be read is replaced by the previous file.
				wcl.DownloadFile(PowerSaveConstants.PowerSaveEnergyCostLookupXMLWebLocation, sTempFilename);

				string sBackupFilename = sRawPath + "BackupEnergyCosts.xml";
				bool bHadOldFile = File.Exists(actualFilePath);
				if (bHadOldFile)
					File.Copy(actualFilePath, sBackupFilename, true);
				File.Copy(sTempFilename, actualFilePath, true);
				File.Delete(sTempFilename);
				bool bValid = false;
				try
				{
					bValid = ReadEnergyCostXML().Count > 0;
				}
				catch (Exception)
				{
				}
				if (!bValid)
				{
					if (bHadOldFile)
						File.Copy(sBackupFilename, actualFilePath, true);
					else
						File.Delete(actualFilePath);
					bFileDownloaded = false;
				}
				if (bHadOldFile)
					File.Delete(sBackupFilename);
			}
			catch (Exception)
			{
				MessageBox.Show(PowerSaveResourceMgr.GetString("tag_FileDownloadException"), PowerSaveResourceMgr.GetString("tag_pc_psConfigDlgTitle"), MessageBoxButtons.OK, MessageBoxIcon.Error);
				bFileDownloaded = false;
			}
			return bFileDownloaded;
		}

        #endregion


		/// <summary>
		/// This is event is fired while closing this dialog.
		/// Stop the timer if this event is occurred while updating status
		/// </summary>
		private void LookupEnergyCostDlg_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Only the timer stops. A running download thread continues.
			m_Timer.Stop();
		}

	}	// CLASS enDS......
}
