/*
 * Wraps calls to the PowerSave reporting-database service for renaming, deleting, copying, reading
 * and saving policies. Each method builds a new ClientFactory from the console and product info
 * given to the constructor, passes a callback to UseService for the "PowerSaveRDBService"
 * contract, and copies the service's answer out through a captured local. Any exception thrown by
 * the service call is caught inside the callback, so callers see only the default value: false,
 * null, or the unchanged policy.
 */
using System;
using Obvilix.Console.SDK;
using Obvilix.Console.Common;
using Obvilix.Core.Extensions;


namespace Obvilix.Console.MMC
{
    internal class PolicyManager
    {
        private Tracing m_Tracer = new Tracing("PowerSaveLoadin", "PolicyManager");
        private ICoreConsole _OwnerConsole;
        private ProductInfo _ProductInfo;

        /// <summary>
        /// Both values are kept for the object's lifetime and reused to build a fresh client
        /// factory on every call.
        /// </summary>
        public PolicyManager(ICoreConsole ownerConsole, ProductInfo productInfo)
        {
            _OwnerConsole = ownerConsole;
            _ProductInfo = productInfo;
        }

        internal void RenamePolicy(int policyId, string newName)
        {
            ClientFactory objFactory = new ClientFactory(_OwnerConsole, _ProductInfo);
            objFactory.UseService<IPowerSaveRDBServiceContract>("PowerSaveRDBService", sample =>
            {

                // Nothing is returned, so the caller cannot tell a failed rename from a successful
                // one.
                try
                { sample.RenamePolicy(policyId, newName); }
                catch (System.Exception)
                { }
            });
        }

        internal bool DeletePolicy(Policy policy)
        {
            // Stays false unless the callback runs and the service returns true.
            bool bRetval = false;
            ClientFactory objFactory = new ClientFactory(_OwnerConsole, _ProductInfo);
            objFactory.UseService<IPowerSaveRDBServiceContract>("PowerSaveRDBService", sample =>
            {
                try
                { bRetval = sample.DeletePolicy(policy); }
                catch (System.Exception)
                { }
            });
            return bRetval;
        }

        internal Policy CopyPolicy(string sourcePolicyName, string destinationPolicyName)
        {
            // Stays null if the service call throws or the callback never assigns it.
            Policy policy = null;
            ClientFactory objFactory = new ClientFactory(_OwnerConsole, _ProductInfo);
            objFactory.UseService<IPowerSaveRDBServiceContract>("PowerSaveRDBService", sample =>
            {
                try
                { policy = sample.CopyPolicy(sourcePolicyName, destinationPolicyName); }
                catch (System.Exception)
                { }
            });
            return policy;
        }

        internal Policy GetPolicy(int policyId)
        {
            Policy policy = null;
            ClientFactory objFactory = new ClientFactory(_OwnerConsole, _ProductInfo);
            objFactory.UseService<IPowerSaveRDBServiceContract>("PowerSaveRDBService", sample =>
            {
                try
                { policy = sample.GetPolicy(policyId); }
                catch (System.Exception)
                { }
            });
            return policy;
        }

        /// <summary>
        /// The id returned by the service is applied to the policy that was passed in, which is
        /// returned; a failed save leaves its id as it was.
        /// </summary>
        internal Policy InsertOrUpdatePolicy(Policy policy)
        {
            int policyId = 0;
            ClientFactory objFactory = new ClientFactory(_OwnerConsole, _ProductInfo);
            objFactory.UseService<IPowerSaveRDBServiceContract>("PowerSaveRDBService", sample =>
            {
                try
                { policyId = sample.InsertOrUpdatePolicy(policy); }
                catch (System.Exception)
                { }
            });
            // Zero means no id was returned, so a service answer of 0 also leaves the policy's id
            // untouched.
            if (policyId != 0)
                policy.Id = policyId;
            return policy;

        }

    }
}
