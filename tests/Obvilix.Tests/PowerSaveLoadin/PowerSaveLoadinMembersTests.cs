/*
 * Tests PowerSaveLoadin members that are not public, reaching them by reflection. The core server
 * and console interfaces are built with a RealProxy that answers named properties from a
 * dictionary. One test sets such a server into the loadin, hosts its WCF services and makes a
 * client call through them. The other reads the loadin's status columns and checks the strings it
 * shows for an event and a policy id.
 */
extern alias PowerSave;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.ServiceModel;
using Obvilix.Console.Common;
using Obvilix.Console.MMC;
using PowerSave::Obvilix.Console.MMC;
using Obvilix.Console.SDK;
using Xunit;

namespace Obvilix.Tests.PowerSave
{
    public class PowerSaveLoadinMembersTests
    {
        /// <summary>
        /// A host interface answering only the properties given by name; anything else is null.
        /// </summary>
        private class HostProxy : RealProxy
        {
            private readonly Dictionary<string, object> m_values;

            public HostProxy(Type hostType, Dictionary<string, object> values) : base(hostType)
            {
                m_values = values;
            }

            /// <summary>
            /// Strips "get_" from the called method's name and returns the matching value. A name
            /// that is not in the dictionary leaves TryGetValue with null, so every other member
            /// returns null, and any method returns the value stored under its own name.
            /// </summary>
            public override IMessage Invoke(IMessage msg)
            {
                IMethodCallMessage call = (IMethodCallMessage)msg;
                object value;
                m_values.TryGetValue(call.MethodName.Replace("get_", ""), out value);
                // The reply has no out arguments and carries the call's own context.
                return new ReturnMessage(value, null, 0, call.LogicalCallContext, call);
            }
        }

        private static T Host<T>(string property, object value)
        {
            // Proxies one property with a single value. T must be an interface or a
            // MarshalByRefObject type for RealProxy to accept it.
            return (T)new HostProxy(typeof(T), new Dictionary<string, object> { { property, value } }).GetTransparentProxy();
        }

        private static object Call(PowerSaveLoadin loadin, string method, params object[] args)
        {
            // Invokes a non-public instance method by name. Reflection wraps anything the method
            // throws in a TargetInvocationException.
            return typeof(PowerSaveLoadin).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(loadin, args);
        }

        [Fact]
        public void ServerHostsPolicyServiceWhereTheConsoleOpensIt()
        {
            PowerSaveLoadin loadin = new PowerSaveLoadin(CultureInfo.InvariantCulture, false);
            // Server side: no SQL Server here, so the service's database call fails quickly.
            ICoreServer server = Host<ICoreServer>("RDBConnectionString", "Data Source=127.0.0.1,1;Connect Timeout=2");
            // The field is looked up on Loadin, the type that declares it, and set on the loadin
            // object directly.
            typeof(Loadin).GetField("m_ownerServer", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(loadin, server);
            Call(loadin, "HostWCFServices");
            try
            {
                // The console names this machine as the server node, so the client connects to the
                // services hosted just above.
                ICoreConsole console = Host<ICoreConsole>("CoreServerNodeName", Environment.MachineName);
                // Record.Exception returns null when the call does not throw, and the type
                // assertion then fails.
                Exception ex = Record.Exception(() => new ClientFactory(console, loadin.ProductInfo)
                    .UseService<IRDBObjectServiceContract>("PowerSaveRDBService", service => service.GetConsumptionProfileName(0)));
                // A fault means the call reached the service; a connection failure would not be one.
                Assert.IsType<FaultException>(ex);
            }
            finally
            {
                // Shutdown runs in finally, so the hosted services are closed even when the
                // assertion fails.
                loadin.Shutdown(0);
            }
        }

        [Fact]
        public void StatusColumnsShowEventNamesAndUnknownPolicyIds()
        {
            PowerSaveLoadin loadin = new PowerSaveLoadin(CultureInfo.InvariantCulture, false);
            StatusItemId lastEvent = new StatusItemId(PowerSaveConstants.ProductId, "LastEvent");
            StatusItemId policyId = new StatusItemId(PowerSaveConstants.ProductId, "PolicyId");
            // LastEvent holds MonitorOff stored as an int, and PolicyId holds 7.
            WorkstationStatus status = new WorkstationStatus(new WorkstationId(Guid.NewGuid()), new List<StatusItem> {
                new StatusItem(lastEvent, StatusItemType.Integer, (int)EPowerSaveEvent.MonitorOff),
                new StatusItem(policyId, StatusItemType.Integer, 7) });

            // A column stays null if the loadin lists no status item with that id.
            StatusItemInfo lastEventColumn = null, policyColumn = null;
            foreach (StatusItemInfo info in loadin.StatusInfo)
            {
                if (info.StatusItemId.Equals(lastEvent)) lastEventColumn = info;
                if (info.StatusItemId.Equals(policyId)) policyColumn = info;
            }

            // The event's integer is shown as its localized name, not as a number.
            Assert.Equal(PowerSaveResourceMgr.GetString("tag_ahi_MonitorOff"), loadin.GetStatusItemDisplayString(lastEventColumn, status));
            // The policy id 7 is shown as its plain number.
            Assert.Equal("7", loadin.GetStatusItemDisplayString(policyColumn, status));
        }
    }
}
