/*
 * Defines PsHost, a RealProxy host that records every call and answers from a callback or a name
 * table. It then uses PsHost to check that the console can find and load the PowerSave loadin. The
 * test parses the shipped loadin descriptors, picks the one for PowerSaveLoadin.dll and reads
 * loadin and action information from the DLL. It creates the loadin and checks its privileges,
 * status columns and actions. Finally it initialises the loadin against a console that reports no
 * server connection.
 */
extern alias PowerSave;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using Obvilix.Common.Loadins;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using PowerSave::Obvilix.Console.MMC;
using Xunit;

namespace Obvilix.Tests.PowerSave
{
    /// <summary>
    /// A host interface recording its calls; a call answers from Answer (by call) or Values (by
    /// method name without "get_"), else null.
    /// </summary>
    internal class PsHost : RealProxy
    {
        /// <summary>
        /// Keys are member names, so property getters match without their get_ prefix; for example,
        /// ConnectedToServer answers get_ConnectedToServer.
        /// </summary>
        public readonly Dictionary<string, object> Values = new Dictionary<string, object>();
        public readonly List<IMethodCallMessage> Calls = new List<IMethodCallMessage>();
        public Func<IMethodCallMessage, object> Answer;

        public PsHost(Type type) : base(type) { }

        public static T Of<T>(out PsHost host)
        {
            host = new PsHost(typeof(T));
            return (T)host.GetTransparentProxy();
        }

        public List<IMethodCallMessage> CallsTo(string method)
        {
            // Calls is locked here and in Invoke. FindAll returns a new list, so callers can
            // enumerate it while further calls are recorded.
            lock (Calls) return Calls.FindAll(c => c.MethodName == method);
        }

        public override IMessage Invoke(IMessage msg)
        {
            IMethodCallMessage call = (IMethodCallMessage)msg;
            lock (Calls) Calls.Add(call);
            // Answer is tried first; Values is consulted only when Answer is unset or returns
            // null.
            object value = Answer != null ? Answer(call) : null;
            if (value == null) Values.TryGetValue(call.MethodName.Replace("get_", ""), out value);
            Type type = ((System.Reflection.MethodInfo)call.MethodBase).ReturnType;
            // A value-type return with no answer gets its default, such as false for bool or zero
            // for int.
            if (value == null && type.IsValueType && type != typeof(void)) value = Activator.CreateInstance(type);
            // The call's own arguments are passed back as the out arguments, so ref and out
            // parameters return unchanged.
            return new ReturnMessage(value, call.Args, call.ArgCount, call.LogicalCallContext, call);
        }
    }

    public class LoadingTests
    {
        [Fact]
        public void ConsoleFindsPowerSaveThroughItsDescriptorAndItRegistersItsPrivilegesColumnsActionsAndAlerts()
        {
            // The descriptor the build ships in Loadins\ beside the product.
            LoadinInfo info = LoadinInfoManager.ParseLoadinXmlFiles(null)
                .Single(i => i.LoadinDllPath != null && i.LoadinDllPath.EndsWith("PowerSaveLoadin.dll"));
            // Loadin and action information are both read from the DLL before the loadin object is
            // created.
            info.ExtractLoadinInfoFromDll();
            info.ExtractActionInfoFromDll();
            Loadin loadin = info.CreateLoadinObject(CultureInfo.InvariantCulture, false);

            Assert.Equal(PowerSaveConstants.ProductId, info.ProductId);
            Assert.True(info.LoadinAlsoImplementsIActionHandler);
            Assert.Contains(loadin.ProductPrivileges, p => p.Name == "canReassignPolicy");
            Assert.Contains(loadin.StatusInfo, s => s.StatusItemId.Equals(new StatusItemId(PowerSaveConstants.ProductId, "PolicyId")));
            Assert.Contains(loadin.Actions, a => a.ActionId.Equals(PowerSaveConstants.powerSaveEnable));

            // A console not connected to a server still gets the alert models.
            PsHost host;
            ICoreConsole console = PsHost.Of<ICoreConsole>(out host);
            host.Values["ConnectedToServer"] = false;
            loadin.Initialize(console);
            Assert.Equal(3, loadin.AlertModels.Count);
        }
    }
}
