using System;
using System.Collections.Generic;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC.Alerts
{
    /// <summary>
    /// This class checks and adds alert for Workstations Running Older product 
    /// for every scheduled time in product configuration
    /// </summary>
    public class AlertModelWksRunningOlderProductVersion : AlertModelBase
    {
        #region Member variables

        private ICoreServer _OwnerServer;
        private PowerSaveServerConfiguration _PowerSaveServerConfiguration;

        #endregion

        #region CTOR
        public AlertModelWksRunningOlderProductVersion(ICoreServer ownerServer, PowerSaveServerConfiguration powerSaveServerConfiguration)
        {
            _OwnerServer = ownerServer;

            _PowerSaveServerConfiguration = powerSaveServerConfiguration;

            //Get alert settings
            _AlertModelCheckTime = _PowerSaveServerConfiguration.AlertModelConfiguration.CheckTime;
            
            //Get workstation running older product version alert settings
            _AlertLastFireTime =
                _PowerSaveServerConfiguration.AlertModelConfiguration.WksRunningOlderProductVersion.AlertLastFireTime;
            _AlertScheduleTime =
                _PowerSaveServerConfiguration.AlertModelConfiguration.WksRunningOlderProductVersion.AlertScheduleTime;
            
        }
        #endregion
        
        #region Override from AlertModelBase

        protected override void CheckAndAddAlertIfRequired()
        {
            // Get Workstations running older product version
            Obvilix.Console.SDK.Groups.GroupId groupId;
            // With no such group, nothing is raised and the last fire time is left unchanged.
            if (!_PowerSaveServerConfiguration.IsGroupExist(_OwnerServer.GroupsManager,
                PowerSaveConstants.wksRunningOlderProductGroupName, out groupId))
            {
                // No such group
                // No alert needs to be added
                return;
            }
            Obvilix.Console.SDK.Groups.GroupContents groupContents = _OwnerServer.GroupsManager.GetGroupContents(groupId);
            if (null != groupContents)
            {
                // An empty group raises no alert, so the schedule does not restart.
                if (groupContents.Workstations.Count > 0)
                {
                    AddWksRunningOlderProductVersionAlert(groupContents.Workstations);
                }
            }
        }
        #endregion
        
        #region Backend methods 
        /// <summary>
        /// Add Workstations Running Older product version alert to server
        /// </summary>
        /// <param name="wksRunningOlderProduct"></param>
        private void AddWksRunningOlderProductVersionAlert(List<WorkstationId> wksRunningOlderProduct)
        {
            try
            {
                string alertDescription = string.Format(PowerSaveResourceMgr.GetString("tag_am_WksRunningOlderProductVersionDetails"));
                
                // The alert lists every workstation in the group at check time.
                AlertInfo alert = new AlertInfo(new AlertModelId(PowerSaveConstants.ProductId, 
                    2000), wksRunningOlderProduct, alertDescription);
                
                _OwnerServer.AlertsManager.AddAlert(alert);

                //Save last fire time to powersave configuration
                _AlertLastFireTime =
                    _PowerSaveServerConfiguration.AlertModelConfiguration.WksRunningOlderProductVersion.AlertLastFireTime = DateTime.Now.Date;
                // Lock, save and unlock run in that order; the unlock runs even if the save
                // throws.
                LockId id = _OwnerServer.Lock(_PowerSaveServerConfiguration);
                try
                {
                    _OwnerServer.SaveConfiguration(id, _PowerSaveServerConfiguration);
                }
                finally
                {
                    _OwnerServer.Unlock(id, _PowerSaveServerConfiguration);
                }
            }
            catch (Exception ex)
            {
                _Tracer.Error(ex);
            }
        }
        #endregion
    } 
}
