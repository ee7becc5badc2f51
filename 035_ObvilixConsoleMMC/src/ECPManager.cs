using System;
using System.Collections.Generic;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// The console's access to the energy consumption profiles the server keeps in the reporting
    /// database, through the loadin's PowerSaveRDBService. As in PolicyManager, a failed call
    /// gives the default result.
    /// </summary>
    internal class ECPManager
    {
        private Tracing m_Tracer = new Tracing("PowerSaveLoadin", "ECPManager");
        private ICoreConsole _OwnerConsole;
        private ProductInfo _ProductInfo;

        public ECPManager(ICoreConsole ownerConsole, ProductInfo productInfo)
        {
            _OwnerConsole = ownerConsole;
            _ProductInfo = productInfo;
        }

        /// <summary>
        /// Returns the profile passed in when the call fails.
        /// </summary>
        internal ConsumptionProfile InsertOrUpdateConsumptionProfile(ConsumptionProfile consumptionProfile)
        {
            ConsumptionProfile result = consumptionProfile;
            ClientFactory objFactory = new ClientFactory(_OwnerConsole, _ProductInfo);
            try
            {
                objFactory.UseService<IRDBObjectServiceContract>("PowerSaveRDBService", service =>
                {
                    result = service.InsertOrUpdateConsumptionProfile(consumptionProfile);
                });
            }
            catch (Exception ex)
            {
                m_Tracer.Error(ex);
            }
            return result;
        }

        internal void DeleteConsumptionProfile(int ecpId)
        {
            ClientFactory objFactory = new ClientFactory(_OwnerConsole, _ProductInfo);
            try
            {
                objFactory.UseService<IRDBObjectServiceContract>("PowerSaveRDBService", service =>
                {
                    service.DeleteConsumptionProfile(ecpId);
                });
            }
            catch (Exception ex)
            {
                m_Tracer.Error(ex);
            }
        }

        /// <summary>
        /// Returns an empty map when the call fails.
        /// </summary>
        internal Dictionary<int, ConsumptionProfile> GetAllConsumptionProfile(bool bAddMacECP)
        {
            Dictionary<int, ConsumptionProfile> result = new Dictionary<int, ConsumptionProfile>();
            ClientFactory objFactory = new ClientFactory(_OwnerConsole, _ProductInfo);
            try
            {
                objFactory.UseService<IRDBObjectServiceContract>("PowerSaveRDBService", service =>
                {
                    result = service.GetAllConsumptionProfile(bAddMacECP) ?? result;
                });
            }
            catch (Exception ex)
            {
                m_Tracer.Error(ex);
            }
            return result;
        }
    }
}
