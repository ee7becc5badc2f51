using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;

namespace Obvilix.Common.Services
{
    /// <summary>
    /// CoreConfig.svc: the server configuration of every loadin (the core loadin's is
    /// ServerConfig.xml), its locks, the logged-in consoles and the set-up jobs of the server
    /// (IIS and web console, workstation installer, certificate export). The results of the web
    /// console jobs arrive later as "CoreConfig/WebConsole" events.
    /// </summary>
    [ServiceContract(Namespace = "Obvilix.Services.CoreConfig")]
    [ServiceKnownType("GetKnownTypes", typeof(CoreConfigKnownTypes))]
    public interface ICoreConfigContract
    {
        [OperationContract]
        ServerLoadinConfiguration GetConfiguration(ProductId product);

        [OperationContract]
        bool SetConfiguration(LockId key, ServerLoadinConfiguration configuration);

        [OperationContract]
        LockId Lock(ProductId product);

        [OperationContract]
        bool IsLocked(ProductId product);

        [OperationContract]
        bool Unlock(LockId key, ProductId product);

        [OperationContract]
        bool RefreshLock(LockId key);

        [OperationContract]
        void Login();

        [OperationContract]
        void Logout();

        [OperationContract]
        List<string> GetLoggedInUsers();

        [OperationContract]
        bool KeepAlive();

        [OperationContract]
        bool BackupServerConfig();

        [OperationContract]
        List<string> GetIISPackagesRequiredForWebConsole();

        [OperationContract]
        bool IsIISInstalled();

        [OperationContract]
        bool IsPortAvailable(int portNumber);

        [OperationContract]
        void ConfigureIIS();

        [OperationContract]
        void InitializeWolWebConsole(WebConsoleConfiguration configuration);

        [OperationContract]
        void InitializeWakeupService(WebConsoleConfiguration configuration);

        [OperationContract]
        FileId CreateWorkstationInstaller(WindowsInstallerTransformation transformation);

        [OperationContract]
        FileId CreateServerCertificate(string password);

        [OperationContract]
        bool RemoveServerCertificate(FileId exportCertificateFile);
    }

    /// <summary>
    /// Configurations travel as ServerLoadinConfiguration; the loadins' own subclasses are found
    /// in the assemblies loaded when the contract is described.
    /// </summary>
    public static class CoreConfigKnownTypes
    {
        public static IEnumerable<Type> GetKnownTypes(ICustomAttributeProvider provider)
        {
            var types = new List<Type>();
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                try
                {
                    types.AddRange(assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(ServerLoadinConfiguration)) && !t.IsAbstract));
                }
                catch (ReflectionTypeLoadException)
                {
                }
            }
            return types;
        }
    }

    public enum EModuleType
    {
        IIS,
        WebWol,
        WakeupApi
    }

    /// <summary>
    /// The outcome of one web console set-up job.
    /// </summary>
    public class WebConsoleInstallResult
    {
        public WebConsoleInstallResult(EModuleType module, int exeProcessError, EPackageManagerErrorCodes managerError)
        {
            Module = module;
            ExeProcessError = exeProcessError;
            ManagerError = managerError;
        }

        public EModuleType Module { get; private set; }
        public int ExeProcessError { get; private set; }
        public EPackageManagerErrorCodes ManagerError { get; private set; }
    }

    /// <summary>
    /// What a workstation installer made on the server carries: the agent configuration, with the
    /// server's certificate, as the agent reads it at its first start.
    /// </summary>
    [DataContract]
    public class WindowsInstallerTransformation
    {
        [DataMember]
        public string AgentConfigXml { get; set; }

        public static WindowsInstallerTransformation Create(AgentConfig config, CoreConfiguration core)
        {
            var agentConfig = new AgentConfig(config);
            agentConfig.ServerCertificateName = core.Certificate.CertificateName;
            agentConfig.ServerCertificateThumbprint = core.Certificate.CertificateThumbprint;
            return new WindowsInstallerTransformation { AgentConfigXml = agentConfig.ToXml(true) };
        }
    }
}
