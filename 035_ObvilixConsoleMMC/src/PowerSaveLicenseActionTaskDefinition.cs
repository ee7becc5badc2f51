/*
 * Runs the power save license actions against a workstation and defines their result types.
 * ProcessActionThreadProc dispatches on the exact parameter type. The get path calls
 * GetLicenseInfo and parses the returned license XML into product name, version, license type,
 * expiry date and key. The set path sends a license key through SetLicenseInfo and then waits,
 * through TaskSynchronisationHelper, for the workstation. Codes from the workstation map to
 * PowerSaveActionFailureCode values, and any parameter type other than the two known ones reports
 * failed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using SysWinForms = System.Windows.Forms;
using System.Text;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;
using Obvilix.Console.Common;
using System.Xml;
using System.Resources;
using System.Reflection;

namespace Obvilix.Console.MMC
{
   // -------------------------------------------------------------------------
   // ConfigPSLicenseInfoActionProcessor
   // -------------------------------------------------------------------------
	class ConfigPSLicenseInfoActionProcessor : ActionProcessor
	{
		Common.Tracing m_tracer = new Common.Tracing("powersaveloadin", "powersaveloadin");

		/// <summary>
		/// Used by ApplyPowerSaveLicenseInfo to create the data store helper that the license wait
		/// reads through.
		/// </summary>
		private ICoreServer m_OwnerServer;
		/// <summary>
		/// Time limit in minutes passed to WaitForSetLicense.
		/// </summary>
		private int m_taskTimeOutInMinutes;

		public ConfigPSLicenseInfoActionProcessor(INetworkCommunication netComm, ICoreServer i_coreServer, int taskTimeOutInMinutes)
			: base(netComm)
		{
			m_OwnerServer = i_coreServer;
			m_taskTimeOutInMinutes = taskTimeOutInMinutes;
		}

		public override ActionId ActionId
		{
			get { return PowerSaveConstants.powerSaveConfig; }
		}

		public override void ProcessActionThreadProc(object actionThreadProcInfoObj)
		{
			ActionThreadProcInfo threadProcInfo = (ActionThreadProcInfo)actionThreadProcInfoObj;
			TaskActionResult result = new PowerSaveActionResult(PowerSaveActionFailureCode.no_failure);

		
			// Exact type equality is used, so a subclass of either parameter type falls to the
			// failed branch.
			if (threadProcInfo.TaskActionParams.GetType() == typeof(GetPSLicenseInfoActionParams))
				result = RetrievePowerSaveLicenseInfo(threadProcInfo);
			else if (threadProcInfo.TaskActionParams.GetType() == typeof(SetPSLicenseInfoActionParams))
				result = ApplyPowerSaveLicenseInfo(threadProcInfo);
			else
				result = new PowerSaveActionResult(PowerSaveActionFailureCode.failed);

			threadProcInfo.Done(result);
		}//End of ProcessActionThreadProc

		/// <summary>
		/// Calls GetLicenseInfo with no arguments. ResultCode 0 yields no_failure plus the parsed
		/// license fields, 1 yields trialExpired, and any other or missing code yields failed.
		/// </summary>
		private TaskActionResult RetrievePowerSaveLicenseInfo(ActionThreadProcInfo threadProcInfo)
		{
			GetPSLicenseInfoActionResult result = new GetPSLicenseInfoActionResult(PowerSaveActionFailureCode.invalid);

			object[] retValues;
			CommunicationResult commResult =
			   NetComm.InvokeRemoteMethod(threadProcInfo.WorkstationId, threadProcInfo.ConnectionInfo, "root\\Obvilix|PowerSave|"
										 , "GetLicenseInfo", null, out retValues);

			if (commResult.Failed)
			{
				return TaskActionResult.CreateTaskCommunicationResult(commResult);
			}//End if the communication failed

			result = new GetPSLicenseInfoActionResult(PowerSaveActionFailureCode.no_failure);

			object resultCodeObj = NetComm.RetrieveParamValue(retValues, "ResultCode");
			if (resultCodeObj != null && (int)resultCodeObj == 0)
			{
				result = new GetPSLicenseInfoActionResult(PowerSaveActionFailureCode.no_failure);
				// The variable is reused to hold LicenseInfoXml. When that value is missing, the
				// result is still a success, with its string fields empty.
				resultCodeObj = NetComm.RetrieveParamValue(retValues, "LicenseInfoXml");
				if (resultCodeObj != null)
				{
					// FromXmlString swallows parse errors, so a malformed document still gives a
					// successful result holding whatever fields were read before the error.
					result.FromXmlString(resultCodeObj.ToString());
				}

			}
			else if (resultCodeObj != null && (int)resultCodeObj == 1)
			{
				result = new GetPSLicenseInfoActionResult(PowerSaveActionFailureCode.trialExpired);
			}
			else
			{
				result = new GetPSLicenseInfoActionResult(PowerSaveActionFailureCode.failed);
			}
			return result;

		}//End of RetrievePowerSaveLicenseInfo

		/// <summary>
		/// Sends LicenseKey under the parameter name LicenseInfoXml. Code 0 gives no_failure, 1
		/// gives invalidLicenseKey and anything else gives failed; only success moves on to the
		/// wait.
		/// </summary>
		private TaskActionResult ApplyPowerSaveLicenseInfo(ActionThreadProcInfo threadProcInfo)
		{
			TaskActionResult result = new SetPSLicenseInfoActionResult(PowerSaveActionFailureCode.invalid);

			object[] retValues;
			SetPSLicenseInfoActionParams taskParams = (SetPSLicenseInfoActionParams)threadProcInfo.TaskActionParams;

			List<WorkstationId> workstations = new List<WorkstationId>();
			workstations.Add(threadProcInfo.WorkstationId);
			DataStoreAccessHelper ds = ((ICoreBase)m_OwnerServer).CreateDataStoreAccessHelper(false);

			ds.GetStatusData(workstations);


			CommunicationResult commResult =
			   NetComm.InvokeRemoteMethod(threadProcInfo.WorkstationId, threadProcInfo.ConnectionInfo, "root\\Obvilix|PowerSave|"
													, "SetLicenseInfo", new object[] 
                                                   {
                                                      "LicenseInfoXml", "string", taskParams.LicenseKey
                                                   }, out retValues);

			if (commResult.Failed)
			{
				return TaskActionResult.CreateTaskCommunicationResult(commResult);
			}//End if the communication failed

			// Every branch below replaces this value, so its type never reaches the caller.
			result = new GetPSLicenseInfoActionResult(PowerSaveActionFailureCode.no_failure);

			object resultCode = NetComm.RetrieveParamValue(retValues, "ResultCode");

			if (resultCode != null && (int)resultCode == 0)
			{
				result = new SetPSLicenseInfoActionResult(PowerSaveActionFailureCode.no_failure);
			}
			else if (resultCode != null && (int)resultCode == 1)
			{
				result = new SetPSLicenseInfoActionResult(PowerSaveActionFailureCode.invalidLicenseKey);
			}
			else
			{
				result = new SetPSLicenseInfoActionResult(PowerSaveActionFailureCode.failed);
			}

			// A result code of 1 is what Succeeded treats as success, so only a successful set
			// waits; other outcomes return as they are.
			if (result.ResultCode == 1) //wait the workstation to update complete
			{
				TaskSynchronisationHelper syncHelper = new TaskSynchronisationHelper(ds, threadProcInfo.WorkstationId);

				int retVal = syncHelper.WaitForSetLicense(taskParams.LicenseKey, m_taskTimeOutInMinutes);
				// A return of 1 becomes StatusNotMatched and 2 becomes TimeOut; any other value
				// keeps the success result.
				switch (retVal)
				{
					case 1:
						{
							result = new SetPSLicenseInfoActionResult(PowerSaveActionFailureCode.StatusNotMatched);
							break;
						}

					case 2:
						{
							result = new SetPSLicenseInfoActionResult(PowerSaveActionFailureCode.TimeOut);
							break;
						}
				}//End of switch
			}

			return result;

		}

	}//End of class ConfigPSLicenseInfoActionProcessor


   /// <summary>
   /// Carries license details read from the XML that GetLicenseInfo returns. FromXml fills the
   /// fields, and the copy constructor copies all of them for Clone.
   /// </summary>
   [Serializable]
   public class GetPSLicenseInfoActionResult : PowerSaveActionResult
   {
      // -------------------------------------------------------------------------
      const string m_csPSLicenseConfig = "powersave_license_config";
      /// <summary>
      /// Names that FromXml compares against reader.Name; the switch matches them exactly and
      /// case-sensitively.
      /// </summary>
      const string m_csLicenseInfo = "licenseinfo";
      const string m_csLicenseType = "type";
      const string m_csLicenseExpiryDate = "expirydate";
      const string m_csLicenseKey = "key";
      const string m_csProductInfo = "productinfo";
	  const string m_csProductName = "name";
	  const string m_csProductVersion = "version";

      // -------------------------------------------------------------------------
      private string m_ProductName = "";
	  private string m_ProductVersion = "";
	  /// <summary>
	  /// Set only through SetPSLicenseType, which leaves it unchanged for unknown numbers.
	  /// </summary>
	  private EPowerSaveLicenseType m_LicenseType;
	  private string m_ExpiryDate = "";
	  private string m_LicenseKey = "";

      // -------------------------------------------------------------------------
      public string ProductName
      {
		  get { if (m_ProductName == null) m_ProductName = ""; return m_ProductName; }
		  set { m_ProductName = value; }
	  }

	  public string ProductVersion
	  {
		  get { if (m_ProductVersion == null) m_ProductVersion = ""; return m_ProductVersion; }
		  set { m_ProductVersion = value; }
      }

      public EPowerSaveLicenseType LicenseType
      {
         get { return m_LicenseType; }
         set { m_LicenseType = value; }
      }

      /// <summary>
      /// Unlike ProductName, ProductVersion and ExpiryDate, this getter returns null unchanged if
      /// null was set.
      /// </summary>
      public string LicenseKey
      {
         get { return m_LicenseKey; }
         set { m_LicenseKey = value;  }
      }

      public string ExpiryDate
      {
          get { if (m_ExpiryDate == null) m_ExpiryDate = ""; return m_ExpiryDate; }
          set { m_ExpiryDate = value; }
      }

		/// <summary>
		/// Encodes the string as UTF-16 bytes and reads it with FromXml. Any exception is caught
		/// and dropped, so fields set before the failure keep their new values and the rest keep
		/// their old ones.
		/// </summary>
		public void FromXmlString(string configXmlStr)
		{
			Stream stream = new MemoryStream( System.Text.Encoding.Unicode.GetBytes( configXmlStr ) );
			try
			{
				XmlReader reader = XmlReader.Create(stream);
				FromXml(reader);
			}
			catch (Exception)
			{ }
		}

		/// <summary>
		/// Maps the numeric type 0 through 6 to the license enum, for example 4 to Subscription.
		/// Any other value, such as 9, leaves the current type unchanged.
		/// </summary>
		public void SetPSLicenseType(int iValue)
		{
			switch (iValue)
			{
				case (int)0x00000000:
					{
						m_LicenseType = EPowerSaveLicenseType.None;
						break;
					}
				case (int)0x00000001:
					{
						m_LicenseType = EPowerSaveLicenseType.Full;
						break;
					}
				case (int)0x00000002:
					{
						m_LicenseType = EPowerSaveLicenseType.Eval;
						break;
					}
				case (int)0x00000003:
					{
						m_LicenseType = EPowerSaveLicenseType.NotForResale;
						break;
					}
				case (int)0x00000004:
                {
                    m_LicenseType = EPowerSaveLicenseType.Subscription;
                    break;
                }
				case (int)0x00000005:
                {
                    m_LicenseType = EPowerSaveLicenseType.SubscriptionEval;
                    break;
                }
				case (int)0x00000006:
                {
                    m_LicenseType = EPowerSaveLicenseType.SubscriptionNotForResale;
                    break;
                }
				default:
					{
						break;
					}
			}		
		}


      /// <summary>
      /// Uses the DescriptionAttribute text of the current type as a resource key, with the enum
      /// name as the fallback, the same lookup as FailureMessage.
      /// </summary>
      public string GetPSLicenseTypeAsString()
		{
			MemberInfo licenseMemberInfo = m_LicenseType.GetType().GetField(m_LicenseType.ToString());

			DescriptionAttribute[] attributes1 = (DescriptionAttribute[])
												 licenseMemberInfo.GetCustomAttributes(typeof(DescriptionAttribute), false);

			if (attributes1.Length > 0)
			{
				return PowerSaveResourceMgr.GetString(attributes1[0].Description);
			}
			return m_LicenseType.ToString();
		}

	  /// <summary>
	  /// Walks every node and acts on start elements by name. Text, whitespace and the XML
	  /// declaration reach the default case without error because they are not elements, but an
	  /// element with an unknown name throws XmlException.
	  /// </summary>
	  public void FromXml(XmlReader reader)
	  {
         while (reader.Read())
         {
            if (reader.NodeType != XmlNodeType.EndElement)
            {
               switch (reader.Name)
               {
                  case m_csPSLicenseConfig:
                     break;

                  case m_csProductInfo:
					// MoveToAttribute places the reader on the named attribute so that Value
					// returns its text; the next Read continues from there.
					reader.MoveToAttribute(m_csProductName);
					m_ProductName = reader.Value;

					reader.MoveToAttribute(m_csProductVersion);
					m_ProductVersion = reader.Value;
					break;

                  case m_csLicenseInfo:
					reader.MoveToAttribute(m_csLicenseType);
					SetPSLicenseType(XmlConvert.ToInt32(reader.Value));

                     // No expiry is read for Full and NotForResale licenses, so their ExpiryDate
                     // keeps its previous value.
                     if (m_LicenseType != EPowerSaveLicenseType.Full && m_LicenseType != EPowerSaveLicenseType.NotForResale )
                     {
						 reader.MoveToAttribute(m_csLicenseExpiryDate);
						 // The expiry attribute is a Windows file time, converted in UTC and
						 // formatted as full month name, two-digit day and four-digit year.
						 m_ExpiryDate = DateTime.FromFileTimeUtc(XmlConvert.ToInt64(reader.Value )).ToString("MMMM dd, yyyy");
                     }

					reader.MoveToAttribute(m_csLicenseKey);
					m_LicenseKey = reader.Value.ToString();
					break;

                  default:
                     if (reader.NodeType == XmlNodeType.Element)
                     {
                        throw new XmlException();
                     }
                     break;
               }
            }
         }
	  }

      public GetPSLicenseInfoActionResult( PowerSaveActionFailureCode resultCode )
         : base( resultCode )
      {
      }

      /// <summary>
      /// Copies every license field so that Clone keeps the parsed details.
      /// </summary>
      public GetPSLicenseInfoActionResult( GetPSLicenseInfoActionResult src )
         : base( src )
      {
		  m_ProductName = src.m_ProductName;
		  m_ProductVersion = src.m_ProductVersion;
		  m_LicenseType = src.m_LicenseType;
		  m_ExpiryDate = src.m_ExpiryDate;
		  m_LicenseKey = src.m_LicenseKey;
      }

      public override TaskActionResult Clone()
      {
         return new GetPSLicenseInfoActionResult( this );
      }
   }

   /// <summary>
   /// Has no Clone override, so cloning yields a plain PowerSaveActionResult with the same code.
   /// </summary>
   [Serializable]
   public class SetPSLicenseInfoActionResult : PowerSaveActionResult
   {
      public SetPSLicenseInfoActionResult( PowerSaveActionFailureCode resultCode )
         : base( resultCode )
      {
      }
   }//End of class SetPSLicenseInfoActionResult

}//End of namespace
