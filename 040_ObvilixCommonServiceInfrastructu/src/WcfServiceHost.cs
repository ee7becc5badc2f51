/*
 * ServiceHost that records how it was built: the singleton instance it serves, or the service type
 * so that MakeInstance can create fresh instances.
 */
using Obvilix.Console.Common;
using System;
using System.ServiceModel;

namespace Obvilix.Common.ServiceInfrastructure
{
    public class WcfServiceHost : ServiceHost
    {
        private Type ServiceType { get; set; }

        public Object Singleton { get; private set; }

        public WcfServiceHost(Object singleton)
            : base(singleton)
        {
            Singleton = singleton;
        }

        public WcfServiceHost(Type serviceType)
            : base(serviceType)
        {
            ServiceType = serviceType;
        }

        public Object MakeInstance()
        {
            // GetConstructor(Type.EmptyTypes) finds only a public parameterless constructor, so
            // the service type must declare one.
            return ServiceType.GetConstructor(Type.EmptyTypes).Invoke(new object[] { });
        }
    }
}
