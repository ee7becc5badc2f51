using System;
using System.ServiceModel;
using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// Opens a WCF channel from the console to a service the Power Save loadin hosts on the core
    /// server (see PowerSaveLoadin.HostWCFServices), runs the given call on it and closes it.
    /// </summary>
    internal class ClientFactory
    {
        /// <summary>
        /// The port the loadin's services listen on, beside the core server's own.
        /// </summary>
        internal const int ServicePort = 8095;

        private ICoreConsole m_OwnerConsole;
        private ProductInfo m_ProductInfo;

        public ClientFactory(ICoreConsole ownerConsole, ProductInfo productInfo)
        {
            m_OwnerConsole = ownerConsole;
            m_ProductInfo = productInfo;
        }

        internal static Uri ServiceAddress(string hostName, string serviceName)
        {
            return new Uri(string.Format("net.tcp://{0}:{1}/{2}/{3}", hostName, ServicePort, ServicePath, serviceName));
        }

        internal const string ServicePath = "PowerSave";

        internal static NetTcpBinding CreateBinding()
        {
            NetTcpBinding binding = new NetTcpBinding(SecurityMode.None);
            binding.MaxReceivedMessageSize = int.MaxValue;
            binding.ReaderQuotas.MaxStringContentLength = int.MaxValue;
            binding.ReaderQuotas.MaxArrayLength = int.MaxValue;
            return binding;
        }

        /// <summary>
        /// A failed call aborts the channel and rethrows to the caller.
        /// </summary>
        public void UseService<T>(string serviceName, Action<T> call)
        {
            // The console names the server as host, or host:port of the core service.
            string hostName = m_OwnerConsole.CoreServerNodeName.Split(':')[0];
            ChannelFactory<T> factory = new ChannelFactory<T>(CreateBinding(), new EndpointAddress(ServiceAddress(hostName, serviceName)));
            T channel = factory.CreateChannel();
            try
            {
                call(channel);
                ((IClientChannel)channel).Close();
                factory.Close();
            }
            catch
            {
                ((IClientChannel)channel).Abort();
                factory.Abort();
                throw;
            }
        }
    }
}
