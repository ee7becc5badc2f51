/*
 * Wraps the UpdateManager.svc WCF service for listing recommended products, starting their
 * installers and polling install status. Each method runs one remote call through RemoteCall,
 * tracing before and after it. Failures become either a fallback value or a local exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Security;
using System.Xml.Serialization;

using Obvilix.Common.ServiceInfrastructure;
using Obvilix.Common.Services;

namespace Obvilix.Console.MMC
{
    // Encapsulates calls to the Obvilix UpdateManager Service
    public class UpdateManagerProxyClient : WcfClient<IUpdateManagerContract>
    {
        public UpdateManagerProxyClient(WcfObjectFactory serviceFactory)
            : base(serviceFactory, "UpdateManager.svc")
        {
        }

        #region Public contractual methods

        // Purpose: Gets all products that are currently recommended to install.
        // Returns: List of products
        public List<UpdateManagerProduct> GetProducts()
        {
            // Any failure yields an empty list, so callers cannot tell an error apart from having
            // nothing to install.
            return this.RemoteCall<List<UpdateManagerProduct>>(service =>
            {
                Tracer.Trace("Getting all pending product installs");
                List<UpdateManagerProduct> productsRecommended = service.GetProducts();
                Tracer.Trace(String.Format("Got {0} pending product install", productsRecommended.Count));
                return productsRecommended;
            })
            .OnError(() => new List<UpdateManagerProduct>())
            .Execute();
        }

        // Purpose: Launches the installer for the specified product.
        //          Does not wait for the install to complete.
        // Parameters:
        //      UpdateManagerProduct product
        public void InstallProduct(UpdateManagerProduct product)
        {
            // An ArgumentException or InvalidOperationException fault is rethrown as the matching
            // local exception type, carrying the fault's message; other failures get no handler in
            // this method.
            this.RemoteCall(service =>
            {
                Tracer.Trace(String.Format("Launching product install: {0}", product.Name));
                service.InstallProduct(product);
            })
            .Catch<FaultException<System.ArgumentException>>(
                ex => { throw new ArgumentException(ex.Message); }
            )
            .Catch<FaultException<System.InvalidOperationException>>(
                ex => { throw new InvalidOperationException(ex.Message); }
            )
            .Execute();
        }

        // Purpose: Gets the statuc of an install
        // Parameters:
        //      UpdateManagerProduct product
        // Returns: Status of the installation
        public InstallationStatus GetInstallStatus(UpdateManagerProduct product)
        {
            // Errors fall back to ISErrorRegisteringInstaller, while an ArgumentException fault is
            // registered to be rethrown locally with its message.
            return this.RemoteCall<InstallationStatus>(service =>
            {
                Tracer.Trace(String.Format("GetInstallStatus for {0}", product.Name));
                InstallationStatus status = service.GetInstallStatus(product);
                Tracer.Trace(String.Format("Got Install status {1} for {0}", product.Name, status));
                return status;
            })
            .OnError(() => InstallationStatus.ISErrorRegisteringInstaller)
            .Catch<FaultException<System.ArgumentException>>(
                ex => { throw new ArgumentException(ex.Message); }
            )
            .Execute();
        }

        /// <summary>
        /// Empty override: this client does nothing of its own when the hook is called with a
        /// server exception.
        /// </summary>
        protected override void OnServerError(Exception exception)
        {
        }
        #endregion
    }
}
