using Obvilix.Console.Common;
using Obvilix.Console.PowerSave.Shared;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;
using System;
using System.Collections.Generic;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// Reads workstation status rows from the data store and derives operating system type, bitness
    /// and workstation or server role from the OsInfo status string.
    /// </summary>
    public class WorkstationStatusItemHelper
    {
        DataStoreAccessHelper m_DataStoreAccessHelper;

        public WorkstationStatusItemHelper(DataStoreAccessHelper i_DataStoreAccessHelper)
        {           
            m_DataStoreAccessHelper = i_DataStoreAccessHelper;
        }

        
        /// <summary>
        /// Check If Mac workstations currently registered with console
        /// </summary>
        /// <returns></returns>
        public bool IsMacWksReportingToConsole()
        {
            bool bRetVal = false;
            // The OsInfo status item is stored under this product id, so every OS lookup in this
            // class queries it rather than PowerSaveConstants.ProductId.
            ProductId macProductId = new ProductId(new Guid("{B6267655-C0DE-4057-B801-F9FF8612A9C9}"));
            List<WorkstationId> allWksList = m_DataStoreAccessHelper.GetAllWorkstations();
            // With no registered workstations the status query is skipped and the answer is false.
            if (allWksList.Count > 0)
            {
                StatusDataResult result = m_DataStoreAccessHelper.GetStatusData(macProductId, allWksList);
                for (int i = 0; i < result.DataTable.Rows.Count; i++)
                {
                    // The column name embeds the same product guid as macProductId; both must
                    // change together or this lookup fails.
                    string status = result.DataTable.Rows[i]["tblB6267655_C0DE_4057_B801_F9FF8612A9C9_Status_OsInfo"].ToString();
                    if (GetOsInfoFromString(status).OsType == OsType.MacOs)
                    {
                        bRetVal = true;
                        break;
                    }
                }
            }            
            return bRetVal;
        }

        /// <summary>
        /// Gets all windows workstations in the input list
        /// </summary>
        /// <param name="i_WorkstationIdList"></param>
        /// <returns></returns>
        public List<WorkstationId> RemoveMacWorkstations(List<WorkstationId> i_WorkstationIdList)
        {
            List<WorkstationId> macWksList = new List<WorkstationId>();
            if ((i_WorkstationIdList == null) || i_WorkstationIdList.Count == 0)
            {
                return macWksList;
            }

            ProductId macProductId = new ProductId(new Guid("{B6267655-C0DE-4057-B801-F9FF8612A9C9}"));
            StatusDataResult result = m_DataStoreAccessHelper.GetStatusData(macProductId, i_WorkstationIdList);

            foreach (WorkstationId id in result.Data.Keys)
            {
                WorkstationStatus status = result.Data[id];

                // Get OsInfo.
                object objSid = status.GetStatusItemValue(PowerSaveConstants.sidCoreOsInfo);
                // A workstation with no OsInfo item is left out of the result, so it counts
                // neither as Mac nor as Windows.
                if (objSid != null)
                {
                    WksOsInfo osInfo = GetOsInfoFromString(objSid.ToString());
                    if (osInfo.OsType != OsType.MacOs)
                    {
                        macWksList.Add(id);
                    }
                }
            }

            return macWksList;
        }

        /// <summary>
        /// Checks if all workstations are Mac
        /// </summary>
        /// <param name="i_WorkstationIdList"></param>
        /// <returns> True if ALL workstations are Mac</returns>
        public bool CheckForMacWorkstation(List<WorkstationId> i_WorkstationIdList)
        {
            bool bRetVal = true;

            ProductId macProductId = new ProductId(new Guid("{B6267655-C0DE-4057-B801-F9FF8612A9C9}"));
            StatusDataResult result = m_DataStoreAccessHelper.GetStatusData(macProductId, i_WorkstationIdList);
            for (int i = 0; i < result.DataTable.Rows.Count; i++)
            {
                string status = result.DataTable.Rows[i]["tblB6267655_C0DE_4057_B801_F9FF8612A9C9_Status_OsInfo"].ToString();
                if (GetOsInfoFromString(status).OsType != OsType.MacOs)
                {
                    bRetVal = false;
                    break;
                }
            }
            
            return bRetVal;
        }

        /// <summary>
        /// Checks if all workstations have same 32/64 bit OS
        /// </summary>
        /// <param name="i_WorkstationIdList"></param>
        /// <param name="o_OsBit">If bit is same for all workstations, this will have OS Bits, else OsBit.InvalidOsBIts</param>
        /// <returns>True if bit is same for all workstations</returns>
        public bool IsOSBitSameForAllWks(List<WorkstationId> i_WorkstationIdList, ref OsBit o_OsBit)
        {
            bool bResult = true;
            o_OsBit = OsBit.InvalidOSBit;
            ProductId macProductId = new ProductId(new Guid("{B6267655-C0DE-4057-B801-F9FF8612A9C9}"));
            StatusDataResult result = m_DataStoreAccessHelper.GetStatusData(macProductId, i_WorkstationIdList);
            for (int i = 0; i < result.DataTable.Rows.Count; i++)
            {
                string status = result.DataTable.Rows[i]["tblB6267655_C0DE_4057_B801_F9FF8612A9C9_Status_OsInfo"].ToString();
                WksOsInfo osInfo = GetOsInfoFromString(status);
                if (osInfo.OsType != OsType.MacOs)
                {
                    if (o_OsBit == OsBit.InvalidOSBit)
                    {
                        o_OsBit = osInfo.OsBit;
                    }
                    else
                    {
                        if (o_OsBit != osInfo.OsBit)
                        {
                            bResult = false;
                            o_OsBit = OsBit.InvalidOSBit;
                            break;
                        }
                    }
                }
            }
            return bResult;
        }

        /// <summary>
        /// Rows holding "-1" are skipped. The value is taken from the first row not holding "-1",
        /// and later rows are compared against it.
        /// </summary>
        public bool IsNotifImageSameForAllWks(List<WorkstationId> i_WorkstationIdList, ref string o_NotificationImage)
        {
            bool bResult = true;
            o_NotificationImage = "Default";
            bool bFirstFound = false;
            StatusDataResult result = m_DataStoreAccessHelper.GetStatusData(PowerSaveConstants.ProductId, i_WorkstationIdList);
            for (int i = 0; i < result.DataTable.Rows.Count; i++)
            {
                string status = result.DataTable.Rows[i]["tbl93b64489_596e_4822_9c53_c072becb3085_Status_NotificationImage"].ToString();
                if (status != null)
                {
                    if (status.Equals("-1") == false)
                    {
                        if (!bFirstFound)
                        {
                            bFirstFound = true;
                            o_NotificationImage = status;
                        }
                        else
                        {
                            if (o_NotificationImage.Equals(status) == false)
                            {
                                bResult = false;
                                break;
                            }
                        }
                    }
                }
            }
            return bResult;
        }

        /// <summary>
        /// Gets Active Consumption Profile Id from DataStore
        /// </summary>
        /// <param name="i_WorkstationId"></param>
        /// <returns></returns>
        public int GetActiveConsumptionProfileId(WorkstationId i_WorkstationId)
        {
            string ecpId = GetStatusItemValue(i_WorkstationId, PowerSaveConstants.ProductId, "ConsumptionProfileId");
            // An empty value or "-1" means the item was not reported, and this maps to profile id
            // 0. Any other non-numeric text makes int.Parse throw.
            if (string.IsNullOrEmpty(ecpId) || ecpId.Equals("-1"))
                return 0;
            return (int.Parse(ecpId));
        }
        /// <summary>
        /// Gets the product version of a wks from DataStore
        /// </summary>
        /// <param name="i_WorkstationId"></param>
        /// <returns></returns>
        public string GetPSWorksationVersion(WorkstationId i_WorkstationId)
        {
            string wksVersion = GetStatusItemValue(i_WorkstationId, PowerSaveConstants.ProductId, "Version");
            if (string.IsNullOrEmpty(wksVersion) || wksVersion.Equals("-1"))
                return "";
            return (wksVersion);
        }

        /// <summary>
        /// Gets Policy Id from store for a wks from the priduct status
        /// </summary>
        /// <param name="i_WorkstationId"></param>
        /// <returns></returns>
        public int  GetWorkstationPolicyId(WorkstationId i_WorkstationId)
        {
            string policyId = GetStatusItemValue(i_WorkstationId, PowerSaveConstants.ProductId, "PolicyId");
            // An empty value or "-1" maps to policy id 0. Any other non-numeric text makes
            // int.Parse throw.
            if (string.IsNullOrEmpty(policyId) || policyId.Equals("-1"))
                return 0;
            return (int.Parse(policyId));
        }


        /// <summary>
        /// Gets OS info for a wks from DCC DataStore
        /// </summary>
        /// <param name="i_WorkstationId"></param>
        /// <returns></returns>

        public WksOsInfo GetWorkstationOsInfo(WorkstationId i_WorkstationId)
        {
            // When the workstation has no OsInfo value, all three fields stay at their Invalid
            // values.
            WksOsInfo osInfo = new WksOsInfo(OsType.InvalidOSType, OsBit.InvalidOSBit, OsProductType.InvalidOsProductType);
            ProductId macProductId = new ProductId(new Guid("{B6267655-C0DE-4057-B801-F9FF8612A9C9}"));
            string status = GetStatusItemValue(i_WorkstationId, macProductId, "OsInfo");
            if (!string.IsNullOrEmpty(status))
                osInfo = GetOsInfoFromString(status);           
            return osInfo;           
        }

        /// <summary>
        /// Gets OS info from OsInfo String
        /// </summary>
        /// <param name="OsInfoString"></param>
        /// <returns></returns>

        public WksOsInfo GetOsInfoFromString(string OsInfoString)
        {
            WksOsInfo osInfo = new WksOsInfo(OsType.InvalidOSType, OsBit.InvalidOSBit, OsProductType.InvalidOsProductType);
            // The OsInfo string is dash-separated and starts with a format tag, "v1" or "v2",
            // checked case-insensitively. Any other tag, or fewer than two fields, returns
            // all-Invalid.
            string[] osInfoItems = OsInfoString.Split('-');
            if (osInfoItems == null || osInfoItems.Length < 2)
                return osInfo;

            if (string.Compare(osInfoItems[0], "v1", true) == 0)
            {
                GetV1OsInfoFromDisplayString(osInfoItems, ref osInfo, 1);
            }
            if (string.Compare(osInfoItems[0], "v2", true) == 0)
            {
                GetV2OsInfoFromDisplayString(osInfoItems, ref osInfo, 1);
            }
            return osInfo;
        }

        private void GetV1OsInfoFromDisplayString(string[] osInfoItems, ref WksOsInfo osInfo, int baseIndex)
        {
            // Index  --        Value
            // 0                v1
            // 1                Tag
            // 2                WksName
            // 3                IP
            // 4                Platform
            // 5                OSVersion
            // 6                Major
            // 7                Minor
            // 8                BuildNumber
            // 9                ServicePack
            // 10               ProcessorArchitecture
            // 11               SuiteMask
            // 12               StartupTimeUtc
            // 13               PlatformId
            // 14               SP_Major
            // 15               SP_Minor
            // 16               DevmPlatform
            // 17               DevmPlatformVersion
            // 18               DevmPlatformId
            // 19               SidVersion
            // 20               DateLastModified
            // 21               BaseSystemId
            // 22               Version
            // 23               ClientId

            if (osInfoItems == null || osInfoItems.Length < 2)
            {
                return;
            }

            // Only strings whose second field is "T" are parsed; any other value leaves osInfo
            // unchanged.
            if (string.Compare(osInfoItems[baseIndex], "T", true) != 0)
            {
                return;
            }

            // In v1 the version fields start at index 2, so Major sits at index 2 and the
            // product-type flag at index 9.
            GetOsInfoForWindows(osInfoItems, ref osInfo, 2);
        }

        private void GetV2OsInfoFromDisplayString(string[] osInfoItems, ref WksOsInfo osInfo, int baseIndex)
        {
            if (osInfoItems == null || osInfoItems.Length < 2)
                return;

            if (string.Compare(osInfoItems[baseIndex], "T", true) != 0)
                return;

            // In v2 an extra platform field at index 2 shifts the Windows fields to start at index
            // 3. "Mac" sets only the type, so bitness and role stay Invalid.
            if (string.Compare(osInfoItems[baseIndex + 1], "Win", true) == 0)
            {
                GetOsInfoForWindows(osInfoItems, ref osInfo, 3);
            }
            if (string.Compare(osInfoItems[baseIndex + 1], "Mac", true) == 0)
            {
                osInfo.OsType = OsType.MacOs;
            }
        }

        /// <summary>
        /// Based on the OS information extracted from the DataStore, identifying the OS of the worksation. 
        /// </summary>
        /// <param name="osInfoItems"></param>
        /// <param name="osInfo"></param>
        /// <param name="baseIndex"></param>
        /// <returns></returns>

        private WksOsInfo GetOsInfoForWindows(string[] osInfoItems, ref WksOsInfo osInfo, int baseIndex)
        {
            // Fields are read by fixed offsets from baseIndex: +0 major, +1 minor, +2 build, +7
            // product-type flag, +8 suite mask. A string too short for these offsets throws
            // IndexOutOfRangeException.
            if (osInfoItems[baseIndex].Equals("6"))
            {
                // Minor "3" is followed by an independent if rather than else-if, so minor "3"
                // also runs the minor "2" chain; its else branches match nothing.
                if (osInfoItems[baseIndex + 1].Equals("3"))
                {
                    // for Win 8.1/ Win 2012 R2 - if osInfoItems[baseIndex + 7] is equal to 1
                    if (osInfoItems[baseIndex + 7].Equals("1"))
                    {
                        osInfo.OsType = OsType.Win8Point1;
                    }
                    else
                    {
                        osInfo.OsType = OsType.WinServer2012R2;
                    }
                }
                if (osInfoItems[baseIndex + 1].Equals("2"))
                {
                    // for Win 8/ Win 2012 - if osInfoItems[baseIndex + 7] is equal to 1
                    if (osInfoItems[baseIndex + 7].Equals("1"))
                    {
                        osInfo.OsType = OsType.Win8;
                    }
                    else
                    {
                        osInfo.OsType = OsType.WinServer2012;
                    }
                }
                else if (osInfoItems[baseIndex + 1].Equals("1"))
                {
                    // windows 7 - if version is 6.1.7100 its windows 7 rc1
                    if (osInfoItems[baseIndex + 2].Equals("7100"))
                    {
                        osInfo.OsType = OsType.Win7RC1;
                    }
                    else
                    {
                        osInfo.OsType = OsType.Win7;
                    }
                }
                else if (osInfoItems[baseIndex + 1].Equals("0"))
                {
                    // for vista - if osInfoItems[baseIndex + 7] is equal to 1
                    
                    if (osInfoItems[baseIndex + 7].Equals("1"))
                    {
                        osInfo.OsType = OsType.WinVista;
                    }
                    else
                    {
                        osInfo.OsType = OsType.WinServer2008;
                    }
                }
            }
            // for Win 2k8 - if osInfoItems[baseIndex + 7] is equal to something other than '1'
            else if (osInfoItems[baseIndex].Equals("6") && osInfoItems[baseIndex + 1].Equals("0"))
            {
                // for vista - if osInfoItems[baseIndex + 7] is equal to 1
                if (osInfoItems[baseIndex + 7].Equals("1"))
                {
                    osInfo.OsType = OsType.WinVista;
                }
                else
                {
                    osInfo.OsType = OsType.WinServer2008;
                }
            }
            else if (osInfoItems[baseIndex].Equals("5"))
            {
                // for XP and Server2003 - if osInfoItems[baseIndex + 8] 64, 128 or 256 = 64 bit XP and Server 2003 R2
                // if osInfoItems[baseIndex + 7] is equal to 1: Gen purpose, equals to 0 indicates that the host is a server with specific role.
                if (osInfoItems[baseIndex + 1].Equals("2"))
                {
                    // A suite mask of "64" separates the client edition from the server edition on
                    // 5.2. Any other mask is treated as Server 2003.
                    if (osInfoItems[baseIndex + 8].Equals("64"))
                    {
                        if (osInfoItems[baseIndex + 7].Equals("1"))
                        {
                            osInfo.OsType = OsType.WinXp;   // 64 bit Win XP 
                        }
                        else
                        {
                            osInfo.OsType = OsType.WinServer2003;   // which kind of 64 bit Server 2003 - purpose unknown
                        }
                    }
                    else
                    {
                        osInfo.OsType = OsType.WinServer2003;   // 32 bit Server 2003 or all types of Server 2003 R2           
                    }

                }
                else if (osInfoItems[baseIndex + 1].Equals("1"))
                {
                    // 32  and 64 bit XP all version 64 = 64 bit XP base, 128 = 64 bit XP Tablet, 256 = XP media center
                    osInfo.OsType = OsType.WinXp;
                }
                else if (osInfoItems[baseIndex + 1].Equals("0"))
                {
                    osInfo.OsType = OsType.Win2K;       // only 32 bit Win 2k - All version           
                }
            }

            // Bitness is read relative to baseIndex, at +8, so in v1 it is index 10 and in v2
            // it follows the shifted Windows fields.
            if (osInfoItems[baseIndex + 8].Equals("32"))
            {
                osInfo.OsBit = OsBit.Bit32;
            }
            if (osInfoItems[baseIndex + 8].Equals("64"))
            {
                osInfo.OsBit = OsBit.Bit64;
            }


            // The role is derived from the same +7 flag for every OS version, including ones whose
            // type stayed InvalidOSType.
            if (osInfoItems[baseIndex + 7].Equals("1"))
            {
                osInfo.OsProductType = OsProductType.Workstation;
            }
            else
            {
                osInfo.OsProductType = OsProductType.Server;
            }
            
            return osInfo;
        }

        /// <summary>
        /// Get Status Item Value for the Product Id from the DataStore
        /// </summary>
        /// <param name="i_WorkstationId"></param>
        /// <param name="productId"></param>
        /// <param name="statusItemId"></param>
        /// <returns></returns>
        private string GetStatusItemValue(WorkstationId i_WorkstationId, ProductId productId, string statusItemId)
        {
            List<WorkstationId> wksList = new List<WorkstationId>();
            wksList.Add(i_WorkstationId);
            StatusDataResult result = m_DataStoreAccessHelper.GetStatusData(productId, wksList);
            // TryGetValue overwrites this placeholder, so status is null when the workstation has
            // no entry.
            WorkstationStatus status = new WorkstationStatus(i_WorkstationId);
            result.Data.TryGetValue(i_WorkstationId, out status);           
            string retVal = "";
            
            if (status != null)
            {
                foreach (StatusItem statusItem in status.StatusItems)
                {
                    // Returns the first matching item whose value is not null. When nothing
                    // matches, the result is an empty string, never null.
                    if (statusItem.StatusItemId.ToString().Equals(statusItemId))
                    {
                        if (statusItem.Value != null)
                        {
                            retVal = statusItem.Value.ToString();
                            break;
                        }
                    }
                }
            }
            return retVal;            
        }
 
        /// <summary>
        /// Get Multiple Status Item values for the same product Id from the datastore in one data base retrieval
        /// </summary>
        /// <param name="i_WorkstationId"></param>
        /// <param name="statusItemIds"> list of status item id for which to retreive status values</param>
        /// <returns>Dictionay of Status Item Id and Status Item Value</returns>
        public Dictionary<string, string> GetStatusItemValues(WorkstationId i_WorkstationId, List<string> statusItemIds )
        {
            // Every requested id is pre-filled with "" so callers can index the result without
            // checking for missing keys. Duplicate ids in the request make Add throw.
            Dictionary<string, string> ListofStatusItems = new Dictionary<string, string>();
            if ((statusItemIds == null) || (statusItemIds.Count == 0))
                return ListofStatusItems;
            foreach (string id in statusItemIds)
            {
                ListofStatusItems.Add(id, "");
            }
            // Always queries PowerSaveConstants.ProductId, so OsInfo items cannot be fetched
            // through this method.
            ProductId productId = PowerSaveConstants.ProductId;
            List<WorkstationId> wksList = new List<WorkstationId>();
            wksList.Add(i_WorkstationId);
            StatusDataResult result = m_DataStoreAccessHelper.GetStatusData(productId, wksList);
            WorkstationStatus status = new WorkstationStatus(i_WorkstationId);
            result.Data.TryGetValue(i_WorkstationId, out status);
            int itemsFound = 0;
            if (status != null)
            {
                foreach (StatusItem statusItem in status.StatusItems)
                {
                    if (statusItemIds.Contains(statusItem.StatusItemId.ToString()))
                    {
                        if (statusItem.Value != null)
                        {
                            ListofStatusItems[statusItem.StatusItemId.ToString()] = statusItem.Value.ToString();
                            itemsFound += 1;
                            // Stops early once every requested id has a value.
                            if (itemsFound == ListofStatusItems.Count)
                                break;
                        }
                    }
                }
            }
            return ListofStatusItems;
        }
    }
}
