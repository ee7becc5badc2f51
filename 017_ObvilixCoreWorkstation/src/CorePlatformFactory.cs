using System.Collections.Generic;
using System.ServiceModel;
using Obvilix.CoreWorkstation.Hosting;

namespace Obvilix.CoreWorkstation
{
	/// <summary>
	/// Implementations of this class contain platform-specific code to construct platform-specific
	/// implementations of the CorePlatform's dependencies:
	/// CoreTracer (Tracing object)
	/// IPCServiceHost
	/// IPCChannelFactory
	/// </summary>
	public abstract class CorePlatformFactory
	{
		/// <summary>
		/// Creates the tracer.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <returns>CoreTracer.</returns>
		public abstract CoreTracer CreateTracer(string name);

		/// <summary>
		/// Creates the tracer.
		/// </summary>
		/// <param name="module">The module.</param>
		/// <param name="name">The name.</param>
		/// <returns>CoreTracer.</returns>
		public abstract CoreTracer CreateTracer(string module, string name);

		/// <summary>
		/// Creates the service configuration.
		/// </summary>
		/// <returns>WcfServiceConfig.</returns>
		public abstract WcfServiceConfig CreateServiceConfiguration();

		/// <summary>
		/// Creates a WCFProvider for IPC interface management.
		/// </summary>
		/// <returns></returns>
		public virtual IEnumerable<IPCProvider> CreateProviders()
		{
			WcfServiceConfig config = CreateServiceConfiguration();
			return new List<IPCProvider>() { new WcfProvider(this, config) };
		}
	}
}
