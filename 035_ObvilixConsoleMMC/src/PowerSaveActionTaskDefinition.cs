/*
 * Runs the power save configuration actions against a workstation and defines the result types
 * they report. ProcessActionThreadProc first compares build numbers. It then dispatches on the
 * exact type of the task parameters to either a get path or a set path. The get path calls the
 * remote GetConfig method and merges the workstation's stored consumption profile into the
 * returned XML. The set path strips the energy_consumption_profile element and keeps its id in
 * m_ecpId, sends the rest encrypted through SetConfig, records the id as a status item and waits
 * for LastConfigUpdate to change.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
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
   // ConfigPowerSaveActionProcessor
   // -------------------------------------------------------------------------
   class ConfigPowerSaveActionProcessor : ActionProcessor
   {
      /// <summary>
      /// Source of the server configuration used to resolve profile ids, and of the image data sent
      /// when SetConfig answers with code 2.
      /// </summary>
      private PowerSaveLoadin m_powerSave;
      /// <summary>
      /// Profile id taken from the last XML passed to RemoveAndSaveECP, or -1 when that XML had no
      /// profile element. UpdateEnergyConsumptionProfileStatus writes whatever this holds, so
      /// within one apply RemoveAndSaveECP must run first.
      /// </summary>
      private int m_ecpId;

      Common.Tracing m_tracer = new Common.Tracing( "powersaveloadin", "powersaveloadin");

      /// <summary>
      /// Used by ApplyPowerSaveConfig to create its own data store helper for the status read
      /// before SetConfig and for the wait after it.
      /// </summary>
      private ICoreServer m_OwnerServer;
      /// <summary>
      /// Passed as the time limit to WaitForStatusChanged after a successful SetConfig.
      /// </summary>
      private int m_taskTimeOutInMinutes;

      public ConfigPowerSaveActionProcessor( INetworkCommunication netComm, PowerSaveLoadin powerSave
                                             , ICoreServer i_coreServer, int taskTimeOutInMinutes )
         : base( netComm )
      {
         m_powerSave = powerSave;

         m_OwnerServer = i_coreServer;
         m_taskTimeOutInMinutes = taskTimeOutInMinutes;
      }

      public override ActionId ActionId
      {
         get { return PowerSaveConstants.powerSaveConfig; }
      }

      public override void ProcessActionThreadProc( object actionThreadProcInfoObj )
      {
         ActionThreadProcInfo threadProcInfo = (ActionThreadProcInfo)actionThreadProcInfoObj;
         //added for version check
         TaskActionResult result = new PowerSaveActionResult(PowerSaveActionFailureCode.no_failure);
         WorkstationStatusItemHelper wksItemHelper = new WorkstationStatusItemHelper(threadProcInfo.DataStoreAccessHelper);
         // A null or empty version from the data store skips the build check below and lets the
         // action proceed.
         string workstationVersion = wksItemHelper.GetPSWorksationVersion(threadProcInfo.WorkstationId);

         if (workstationVersion != null && !string.Empty.Equals(workstationVersion))
         {
             VersionNumber workstationVersionNum = new VersionNumber(workstationVersion);
             VersionNumber psloadinVersionNum = new VersionNumber(Obvilix.Console.MMC.PowerSaveConstants.AssemblyVersion);

             int workstationBuild = workstationVersionNum.Build;
             int psloadinBuild = psloadinVersionNum.Build;

             // Only build numbers are compared. With a workstation build of 120 and a loadin build
             // of 125, the action ends with wksNeedToUpgrade and no remote call is made; an equal
             // or lower loadin build continues.
             if (psloadinBuild > workstationBuild)
             {
                 result = new PowerSaveActionResult(PowerSaveActionFailureCode.wksNeedToUpgrade);
                 threadProcInfo.Done(result);
                 return;
             }
         }

         // Dispatch uses exact type equality, so a subclass of either parameter type matches
         // neither branch and the no_failure result created above is reported.
         if ( threadProcInfo.TaskActionParams.GetType() == typeof( GetPowerSaveConfigActionParams ) )
            result = RetrievePowerSaveConfig( threadProcInfo );

         else if ( threadProcInfo.TaskActionParams.GetType() == typeof( SetPowerSaveConfigActionParams ) )
            result = ApplyPowerSaveConfig( threadProcInfo );

         // Every path reaches Done except the upgrade case, which reports its own result and
         // returns early.
         threadProcInfo.Done( result );
      }//End of ProcessActionThreadProc

      /// <summary>
      /// Adds the profile's id and name and five power figures to the energy_consumption_profile
      /// element. If ECPId has no name in the server configuration, the document comes back
      /// reserialized but otherwise unchanged.
      /// </summary>
      private string GetModifiedXML(string configXml, int ECPId)
      {
          XmlDocument doc = new XmlDocument();
          // With no resolver, loading the document does not fetch external resources such as DTDs.
          doc.XmlResolver = null;
          doc.LoadXml(configXml);

          XmlNode root = doc.DocumentElement;

          // Whenever ECPId resolves to a name, this element must exist, because it is used below
          // without a null check.
          XmlNode ecpNode = root.SelectSingleNode("/powersave_configuration/energy_consumption_profile");

          XmlAttribute attrId = doc.CreateAttribute("id");
          XmlAttribute attrName = doc.CreateAttribute("name");

          XmlElement monitorOnNode = doc.CreateElement("monitor_on_power");
          XmlElement monitorStandbyNode = doc.CreateElement("monitor_standby_power");
          XmlElement computerOnNode = doc.CreateElement("computer_on_power");
          XmlElement computerStandbyNode = doc.CreateElement("computer_standby_power");
          XmlElement energyCostNode = doc.CreateElement("energycost");

          // ServerConfiguration must be a PowerSaveServerConfiguration, or this cast throws.
          PowerSaveServerConfiguration serverConfig = (PowerSaveServerConfiguration)m_powerSave.ServerConfiguration;
          PowerSaveConfiguration psConfigloader = new PowerSaveConfiguration(serverConfig);

          psConfigloader.FromXmlString(configXml);

          string ECPName;
          if (serverConfig.TryGetECPNameFormId(ECPId, out ECPName))
          {
              PowerData powerData;
              serverConfig.TryGetPowerDataFormECPName(ECPName, out powerData);
              attrId.Value = ECPId.ToString();
              attrName.Value = ECPName;

              // Prepending name and then id leaves id as the first attribute and name as the
              // second, ahead of any attributes the element already had.
              ecpNode.Attributes.Prepend(attrName);
              ecpNode.Attributes.Prepend(attrId);

              // Each figure becomes its own child element, appended after any existing children,
              // with the number held in a value attribute.
              monitorOnNode.SetAttribute("value", powerData.MonitorOnPowerW.ToString());
              monitorStandbyNode.SetAttribute("value", powerData.MonitorStandbyPowerW.ToString());
              computerOnNode.SetAttribute("value", powerData.ComputerOnPowerW.ToString());
              computerStandbyNode.SetAttribute("value", powerData.ComputerStandbyPowerW.ToString());
              energyCostNode.SetAttribute("value", powerData.ElectrictyPriceMoneyUnitsPerKWh.ToString());

              ecpNode.AppendChild(monitorOnNode);
              ecpNode.AppendChild(monitorStandbyNode);
              ecpNode.AppendChild(computerOnNode);
              ecpNode.AppendChild(computerStandbyNode);
              ecpNode.AppendChild(energyCostNode);
          }

          return doc.InnerXml.ToString();
      }                                             

      /// <summary>
      /// Looks up the workstation's stored ConsumptionProfileId and, when one is present, passes it
      /// to GetModifiedXML; otherwise configXml is returned untouched.
      /// </summary>
      private string AppendAndLoadECP( WorkstationId wksId, DataStoreAccessHelper dataStoreAccessHelper, string configXml )
      {
          List<WorkstationId> workstations = new List<WorkstationId>();
          workstations.Add( wksId );

          StatusDataResult result = dataStoreAccessHelper.GetStatusData( PowerSaveConstants.ProductId, workstations );

          WorkstationStatus wksStatus = new WorkstationStatus( wksId );
          // When the workstation has no status entry, TryGetValue overwrites the placeholder
          // created above with null, which is why the null check follows.
          result.Data.TryGetValue( wksId, out wksStatus );

          int iConsumptionProfileId = 0;

          string returnConfigXml = configXml;
          if (wksStatus != null)
          {
              StatusItemId consumptionProfileId = new StatusItemId(PowerSaveConstants.ProductId, "ConsumptionProfileId");
              object statusValue = wksStatus.GetStatusItemValue(consumptionProfileId);

              if ( statusValue != null)
              {
                  // A value that does not parse as an int leaves the id at 0: "7" gives 7, but
                  // "abc" gives 0, and GetModifiedXML is still called with that id.
                  int.TryParse(statusValue.ToString(), out iConsumptionProfileId);
                  returnConfigXml = GetModifiedXML(configXml, iConsumptionProfileId);
              }
          }
          return returnConfigXml;
      }

      /// <summary>
      /// Calls GetConfig with no arguments and maps the workstation's ResultCode. Code 0 gives
      /// no_failure with the merged XML, 1 gives trialExpired, and anything else, including a
      /// missing code, gives failed.
      /// </summary>
      private TaskActionResult RetrievePowerSaveConfig( ActionThreadProcInfo threadProcInfo )
      {
         TaskActionResult result;

         GetPowerSaveConfigActionResult sbConfigActionResult = new GetPowerSaveConfigActionResult( PowerSaveActionFailureCode.invalid );
         object[] retValues;
         CommunicationResult commResult = 
            NetComm.InvokeRemoteMethod( threadProcInfo.WorkstationId, threadProcInfo.ConnectionInfo, "root\\Obvilix|PowerSave|"
                                      , "GetConfig", null, out retValues );

         // A transport failure is reported as a communication result, and no
         // GetPowerSaveConfigActionResult is produced.
         if ( commResult.Failed )
         {
            return TaskActionResult.CreateTaskCommunicationResult( commResult );
         }//End if the communication failed

         sbConfigActionResult = new GetPowerSaveConfigActionResult( PowerSaveActionFailureCode.no_failure);

         object resultCodeObj = NetComm.RetrieveParamValue( retValues, "ResultCode" );
            
         // ResultCode is checked for null before each comparison, so a missing code falls through
         // to the failed branch.
         if ( resultCodeObj != null && (int)resultCodeObj == 0)
         {
            sbConfigActionResult = new GetPowerSaveConfigActionResult( PowerSaveActionFailureCode.no_failure);
            sbConfigActionResult.ConfigXml = (string)NetComm.RetrieveParamValue( retValues, "ConfigXml" );
            // The merge happens after the XML arrives, so the result holds what the workstation
            // sent plus the profile id, name and power figures from the server configuration.
            sbConfigActionResult.ConfigXml = AppendAndLoadECP( threadProcInfo.WorkstationId, threadProcInfo.DataStoreAccessHelper, sbConfigActionResult.ConfigXml );
         }
         else if (resultCodeObj != null && int.Parse(resultCodeObj.ToString()) == 1)
         {
            sbConfigActionResult = new GetPowerSaveConfigActionResult(PowerSaveActionFailureCode.trialExpired);
         }
         else
         {
            sbConfigActionResult = new GetPowerSaveConfigActionResult(PowerSaveActionFailureCode.failed);
         }

         result = sbConfigActionResult;

         return result;

      }//End of RetrievePowerSaveConfig

      /// <summary>
      /// Returns configXml without its energy_consumption_profile element and stores that element's
      /// id in m_ecpId. bConfigHasOnlyECPSettings becomes true when at most one child node remains
      /// under the root after removal; for example, a root holding the profile and one other
      /// element yields true.
      /// </summary>
      private string RemoveAndSaveECP( WorkstationId wksId, DataStoreAccessHelper dataStoreAccessHelper, string configXml, out bool bConfigHasOnlyECPSettings )
      {
          // Reset on each call so that an earlier call's id never carries over when this XML has
          // no profile element.
          m_ecpId = -1;

          bConfigHasOnlyECPSettings = false;

          XmlDocument doc = new XmlDocument();
          doc.XmlResolver = null;
          doc.LoadXml(configXml);

          XmlNode ecpNode = doc.SelectSingleNode("/powersave_configuration/energy_consumption_profile");

          // Without a profile element, m_ecpId stays -1 and the flag stays false, so the caller
          // sends the whole document.
          if (ecpNode == null)
          {
              return doc.InnerXml.ToString();
          }

          // The element must carry an id attribute, since its value is read directly. A
          // non-numeric id is stored as 0, because TryParse writes 0 on failure.
          XmlNode attrId = ecpNode.Attributes.GetNamedItem("id");
          int.TryParse(attrId.Value, out m_ecpId);

          XmlNode root = doc.SelectSingleNode("/powersave_configuration");
          root.RemoveChild(ecpNode);

          // ChildNodes counts every node kind, so a comment left under the root counts toward the
          // limit of one just as an element does.
          if(root.ChildNodes.Count <= 1)
          {
              bConfigHasOnlyECPSettings = true;
          }
          
          return doc.InnerXml.ToString();
      }

      /// <summary>
      /// Writes m_ecpId as the workstation's Int status item ConsumptionProfileId. AppendAndLoadECP
      /// reads that same item back when the configuration is next retrieved.
      /// </summary>
      private void UpdateEnergyConsumptionProfileStatus( WorkstationId wksId, DataStoreAccessHelper dataStoreAccessHelper )
      {
          List<StatusItem> statusItems = new List<StatusItem>();

          StatusItemId consumptionProfileId = new StatusItemId( PowerSaveConstants.ProductId, "ConsumptionProfileId" );
          StatusItem consumptionProfileStatusItem = new StatusItem( consumptionProfileId
                                                                  , StatusItemType.Int
                                                                  , m_ecpId );
          statusItems.Add( consumptionProfileStatusItem );

          WorkstationStatus wksStatus = new WorkstationStatus( wksId, statusItems );

          dataStoreAccessHelper.UpdateStatus( wksStatus );
      }

      private TaskActionResult ApplyPowerSaveConfig( ActionThreadProcInfo threadProcInfo )
      {
         // Every path that returns replaces this invalid code.
         TaskActionResult result = new SetPowerSaveConfigActionResult( PowerSaveActionFailureCode.invalid );

         object[] retValues;
         SetPowerSaveConfigActionParams taskParams = (SetPowerSaveConfigActionParams)threadProcInfo.TaskActionParams;


         bool bConfigHasOnlyECPSettings = false;

         // The profile element never goes to the workstation; its id is kept only as a status item
         // in the data store.
         string configXML = RemoveAndSaveECP( threadProcInfo.WorkstationId, threadProcInfo.DataStoreAccessHelper
                                            , taskParams.ConfigXml, out bConfigHasOnlyECPSettings );

         // When nothing but the profile remains, only the status item is updated and the call
         // returns no_failure without contacting the workstation.
         if ( bConfigHasOnlyECPSettings )
         {
             result = new PowerSaveActionResult(PowerSaveActionFailureCode.no_failure);
             UpdateEnergyConsumptionProfileStatus( threadProcInfo.WorkstationId, threadProcInfo.DataStoreAccessHelper);
             
             return result;
         }

         string encryptedXml = "";

         //warning or error may happened when Encrypt String fail
         if ( !MsiHelper.EncryptString( configXML, out encryptedXml ) )
         {
             // If encryption fails, the caller's XML is sent as given, and that XML still contains
             // the profile element.
             encryptedXml = taskParams.ConfigXml;
         }

         List<WorkstationId> workstations = new List<WorkstationId>();
         workstations.Add( threadProcInfo.WorkstationId );
         // A fresh helper from the owner server is used here, while the status item updates go
         // through the helper in threadProcInfo.
         DataStoreAccessHelper ds = ((ICoreBase)m_OwnerServer).CreateDataStoreAccessHelper(false);

         // Read before SetConfig so that the stored LastConfigUpdate is the value from before this
         // change; it becomes the baseline for the wait below.
         StatusDataResult statusResult = ds.GetStatusData( workstations );

         CommunicationResult commResult = 
            NetComm.InvokeRemoteMethod( threadProcInfo.WorkstationId, threadProcInfo.ConnectionInfo, "root\\Obvilix|PowerSave|"
                                                 , "SetConfig", new object[] 
                                                   {
                                                      "ConfigXml", "string", encryptedXml
                                                   }, out retValues );

         if ( commResult.Failed )
         {
            return TaskActionResult.CreateTaskCommunicationResult( commResult );
         }//End if the communication failed

         // This result stays for codes not handled below, such as 4, and for code 2 when no image
         // is found for ImageId.
         result = new PowerSaveActionResult(PowerSaveActionFailureCode.no_failure);

         object resultCodeObj = NetComm.RetrieveParamValue(retValues, "ResultCode" );

         // Code 0 is success. The status item is written only when RemoveAndSaveECP found a
         // profile element, which leaves m_ecpId at a value other than -1.
         if (resultCodeObj != null && (int)resultCodeObj == 0)
         {
             result = new PowerSaveActionResult(PowerSaveActionFailureCode.no_failure);
             if (m_ecpId != -1) //EnergyConsumptionProfile name should be in the xml
             {
                 UpdateEnergyConsumptionProfileStatus(threadProcInfo.WorkstationId, threadProcInfo.DataStoreAccessHelper);
             }
         }
         else if (resultCodeObj == null)
         {
             result = new SetPowerSaveConfigActionResult(PowerSaveActionFailureCode.failed);
         }
         else if (int.Parse(resultCodeObj.ToString()) == 1)
         {
             result = new SetPowerSaveConfigActionResult(PowerSaveActionFailureCode.trialExpired);
         }
         else if (int.Parse(resultCodeObj.ToString()) == 2)
         {
             // Code 2: the image for ImageId is looked up and pushed with SetImageData, after
             // which the action counts as a success.
             byte[] imageData;
             if (m_powerSave.GetImageInfoFromId(taskParams.ImageId, out imageData))
             {
                 //pass image to workstation
                 NetComm.InvokeRemoteMethod(threadProcInfo.WorkstationId, threadProcInfo.ConnectionInfo, "root\\Obvilix|PowerSave|",
                     "SetImageData", new object[]{"ImageId", "int", taskParams.ImageId, 
                                                  "ImageData", "int", imageData,
                                                  "ImageExt", "string", ".bmp"}, out retValues);
                 result = new SetPowerSaveConfigActionResult(PowerSaveActionFailureCode.no_failure);
             }
         }
         else if (int.Parse(resultCodeObj.ToString()) == 3)
         {
             result = new SetPowerSaveConfigActionResult(PowerSaveActionFailureCode.failed);
         }

         // A result code of 1 is what Succeeded treats as success, so only a successful outcome
         // waits; every failure is returned at once.
         if ( result.ResultCode == 1 ) //wait the workstation to update complete
         {
             WorkstationStatus wksStatus;
             statusResult.Data.TryGetValue( threadProcInfo.WorkstationId, out wksStatus );
             // Baseline used when the workstation had no status entry or no LastConfigUpdate
             // value.
             DateTime dtBefore = new DateTime(1971, 1, 1); //future than 1970
             if (wksStatus != null) //not null
             {
                 StatusItemId lastConfigUpdate = new StatusItemId( PowerSaveConstants.ProductId, "LastConfigUpdate" );
                 // A missing LastConfigUpdate value keeps the fallback baseline. This throws if the
                 // value cannot be parsed as a date.
                 object lastConfigUpdateValue = wksStatus.GetStatusItemValue(lastConfigUpdate);
                 if (lastConfigUpdateValue != null)
                     dtBefore = DateTime.Parse(lastConfigUpdateValue.ToString());
             }
            
             TaskSynchronisationHelper syncHelper = new TaskSynchronisationHelper( ds, threadProcInfo.WorkstationId );

             StatusItemId statusId = new StatusItemId(PowerSaveConstants.ProductId, "LastConfigUpdate");
             Dictionary<StatusItemId, object> expectedStatusItemValues = new Dictionary<StatusItemId, object>();
             expectedStatusItemValues.Add( statusId, dtBefore );
             // The pre-change LastConfigUpdate is the expected value handed to
             // WaitForStatusChanged, together with the timeout in minutes.
             int retVal = syncHelper.WaitForStatusChanged( expectedStatusItemValues, m_taskTimeOutInMinutes );

             // A return of 1 becomes StatusNotMatched and 2 becomes TimeOut; any other value keeps
             // the success result.
             switch ( retVal )
             {
                 case 1:
                 {
                     result = new PowerSaveActionResult( PowerSaveActionFailureCode.StatusNotMatched );
                     break;
                 }

                 case 2:
                 {
                     result = new PowerSaveActionResult( PowerSaveActionFailureCode.TimeOut );
                     break;
                 }
             }//End of switch
         }

         return result;

      }//End of ApplyPowerSaveConfig

   }//End of class ConfigPowerSaveActionProcessor

   // =========================================================================
   //!< General power save action result
   // =========================================================================
   [Serializable]
   public class PowerSaveActionResult : TaskActionResult
   {
      /// <summary>
      /// Stores the failure code cast to int. 1 is the only value Succeeded accepts.
      /// </summary>
      private int m_resultCode;

      public override bool Succeeded
      {
         get { return ( m_resultCode == 1 ); }
      }
      /// <summary>
      /// Finds the enum field named by the code and, if it has a DescriptionAttribute, uses that
      /// text as a key into PowerSaveResourceMgr; otherwise the member name is returned. The code
      /// must be a declared member, because the field is looked up by the name ToString returns.
      /// </summary>
      public override string FailureMessage
      {
         get
         {
            PowerSaveActionFailureCode failureCode = (PowerSaveActionFailureCode)m_resultCode;
            MemberInfo memberInfo;

            memberInfo = failureCode.GetType().GetField( failureCode.ToString() );

            DescriptionAttribute[] attributes = (DescriptionAttribute[])
                                                memberInfo.GetCustomAttributes( typeof( DescriptionAttribute ), false );

            if ( attributes.Length > 0 )
            {
               return PowerSaveResourceMgr.GetString( attributes[0].Description );
            }
            return failureCode.ToString();
         }
      }

      /// <summary>
      /// Code 0, which Succeeded reports as not successful.
      /// </summary>
      public PowerSaveActionResult()
      {
         m_resultCode = 0;
      }
      
      public PowerSaveActionResult( PowerSaveActionFailureCode resultCode )
      {
         m_resultCode = (int)resultCode;
      }

      public PowerSaveActionResult( PowerSaveActionResult src )
      {
         m_resultCode = src.ResultCode;
      }

      /// <summary>
      /// Subclasses that add data override Clone to copy it. Those that do not clone into this base
      /// type with the same code.
      /// </summary>
      public override TaskActionResult Clone()
      {
         return new PowerSaveActionResult( this );
      }

      public override int ResultCode
      {
         get { return m_resultCode; }
      }
   }

   [Serializable]
   public class GetPowerSaveConfigActionResult : PowerSaveActionResult
   {
      /// <summary>
      /// Starts empty, and the getter turns a null set value back into an empty string, so readers
      /// never see null.
      /// </summary>
      private string m_PsConfigXmlString = "";
      public string ConfigXml
      {
         get 
         {
            if ( m_PsConfigXmlString == null )
            {
               m_PsConfigXmlString = "";
            }
            return m_PsConfigXmlString; 
         }
         set { m_PsConfigXmlString = value; }
      }

     
      public GetPowerSaveConfigActionResult( PowerSaveActionFailureCode resultCode )
         : base( resultCode )
      {
      }

      public GetPowerSaveConfigActionResult( GetPowerSaveConfigActionResult src )
         : base( src )
      {
         // Copies the XML along with the code so that Clone keeps the retrieved configuration.
         m_PsConfigXmlString = src.m_PsConfigXmlString;
      }

      public override TaskActionResult Clone()
      {
         return new GetPowerSaveConfigActionResult( this );
      }
   }

   /// <summary>
   /// Has no Clone override, so cloning yields a plain PowerSaveActionResult carrying the same
   /// code.
   /// </summary>
   [Serializable]
   public class SetPowerSaveConfigActionResult : PowerSaveActionResult
   {
      public SetPowerSaveConfigActionResult( PowerSaveActionFailureCode resultCode )
         : base( resultCode )
      {
      }
   }
}
