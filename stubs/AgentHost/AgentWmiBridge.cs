// Stand-in for the workstation agent (see AgentHost.cs): the WMI bridge, by which the core server
// calls methods of the workstation's WMI providers. There is no WMI here: the stand-in keeps each
// call it gets (with the workstation the server addressed, from the Obvilix header) and answers as the
// agent does for a class its WMI does not hold: WMI's WBEM_E_NOT_FOUND as the HResult, no output.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Obvilix.Console.Common;
using Obvilix.Core;
using Obvilix.CoreWorkstation;

namespace Obvilix.Stubs.AgentHost
{
	public partial interface IAgentServices : IWmiBridgeService
	{
	}

	/// <summary>
	/// One WMI method call the agent was asked to make.
	/// </summary>
	public class WmiInvocation
	{
		public WorkstationId Workstation { get; set; }
		public string Namespace { get; set; }
		public string ClassName { get; set; }
		public string MethodName { get; set; }
		public WmiParam[] Parameters { get; set; }
	}

	public partial class AgentServices
	{
		// WBEM_E_NOT_FOUND: WMI holds no such class.
		const int WbemNotFound = unchecked((int)0x80041002);

		readonly List<WmiInvocation> m_WmiInvocations = new List<WmiInvocation>();

		/// <summary>
		/// The WMI calls made so far.
		/// </summary>
		public List<WmiInvocation> WmiInvocations
		{
			get
			{
				lock (m_Lock)
				{
					return m_WmiInvocations.ToList();
				}
			}
		}

		#region IWmiBridgeService
		public WmiMethodInvokeResult InvokeWMIMethod(string wmiNamespace, string wmiClassName, string methodName, WmiParam[] methodInputParamsAsVectorOfWmiParams)
		{
			var header = ObvilixMessageHeader.GetHeaderReader(OperationContext.Current.IncomingMessageHeaders);
			var parameters = methodInputParamsAsVectorOfWmiParams ?? new WmiParam[0];
			var invocation = new WmiInvocation
			{
				Workstation = header == null ? null : new ObvilixMessageHeader(header).WorkstationId,
				Namespace = wmiNamespace,
				ClassName = wmiClassName,
				MethodName = methodName,
				Parameters = parameters
			};
			lock (m_Lock)
			{
				m_WmiInvocations.Add(invocation);
			}
			return new WmiMethodInvokeResult { HResult = WbemNotFound, outParams = new WmiParam[0] };
		}
		#endregion
	}
}
