/*
 * Configures a WCF service host to check callers' user names and passwords against a membership
 * provider and to authorize them through a role provider. The behavior must be built before the
 * host opens, because the constructor does the setup. It rewrites the executable's configuration
 * file to register a security connection string and the two providers, assigns new provider
 * instances to the host, and then encrypts the connection strings section. Later, when WCF
 * validates the service, Validate loads the service certificate by thumbprint. It also points the
 * host's credential and authorization settings at those providers under one shared application
 * name.
 */
namespace Obvilix.Common.ServiceInfrastructure
{
    using System;
    using System.Collections.ObjectModel;
    using System.Configuration;
    using System.Web.Configuration;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.ServiceModel.Description;
    using System.ServiceModel.Security;
    using System.Web.Security;

    using Obvilix.Console.Common;
    using Obvilix.Server.Common;

    /// <summary>
    /// SecurityBehavior Class
    /// Provide Methods for ServiceHost Security ader Authentication and Authorization
    /// </summary>
    public class SecurityBehavior : IServiceBehavior
    {
        private readonly Tracing tracer = new Tracing("ServiceInfrastructure", "SecurityBehavior");

        /// <summary>
        /// Defaults to true. When false, Validate sets PrincipalPermissionMode.None, so no
        /// role-based principal is attached, but user names are still checked by the membership
        /// provider.
        /// </summary>
        private bool m_authenticate = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="SecurityBehavior"/> class.
        /// Constructor
        /// </summary>
        private SecurityBehavior()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SecurityBehavior"/> class.
        /// Constructor
        /// </summary>
        /// <param name="host">ServiceHost Object of Session and Instanace Management Type</param>
        public SecurityBehavior(ServiceHost host)
        {
            this.Init(host);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SecurityBehavior"/> class.
        /// Constructor
        /// </summary>
        /// <param name="host">ServiceHost Object of Session and Instanace Management Type</param>
        /// <param name="authenticate">Configure Authentication or not</param>
        public SecurityBehavior(ServiceHost host, bool authenticate)
        {
            // The flag is stored before Init runs; Init does not read it, and only Validate uses
            // it later.
            this.m_authenticate = authenticate;
            this.Init(host);
        }

        /// <summary>
        /// Only the Opened state is rejected. A host in any other state, including one that is
        /// already closed, goes on to provider registration, which writes the configuration file.
        /// </summary>
        private void Init(ServiceHost host)
        {
            if (host.State == CommunicationState.Opened)
            {
                this.tracer.Error("Host is already opened.");
                throw new InvalidOperationException("Host is already opened.");
            }

            this.RegisterProviders(host);
        }

        /// <route id="SecurityBehavior.ApplyDispatchBehavior" />
        public void ApplyDispatchBehavior(ServiceDescription description, ServiceHostBase serviceHostBase)
        {
        }

        /// <route id="SecurityBehavior.AddBindingParameters" />
        public void AddBindingParameters(ServiceDescription description, ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection parameters)
        {
        }

        /// <route id="SecurityBehavior.Validate" />
        public void Validate(ServiceDescription description, ServiceHostBase serviceHostBase)
        {
            // The null check comes before any certificate or credential setting, so a null host
            // changes nothing.
            if (serviceHostBase == null)
            {
                throw new InvalidOperationException("ServiceHostBase has not been defined.");
            }

            // Set Service Host Certificates
            this.SetCertificate(serviceHostBase);

            // Set Authentication
            PrincipalPermissionMode authmode = this.m_authenticate ? PrincipalPermissionMode.UseAspNetRoles : PrincipalPermissionMode.None;
            serviceHostBase.Authorization.PrincipalPermissionMode = authmode;
            // Validate relies on the constructor having already assigned a membership provider to
            // this host; the next line sets a property on that provider instance.
            serviceHostBase.Credentials.UserNameAuthentication.UserNamePasswordValidationMode = UserNamePasswordValidationMode.MembershipProvider;
            // Both providers get the same fixed application name, so users and roles are looked up
            // under one application scope; changing one without the other would split them.
            serviceHostBase.Credentials.UserNameAuthentication.MembershipProvider.ApplicationName = "FCC";
            serviceHostBase.Authorization.RoleProvider.ApplicationName = "FCC";
        }

        private void SetCertificate(ServiceHostBase serviceHostBase)
        {
            if (serviceHostBase == null)
            {
                throw new InvalidOperationException("ServiceHostBase has not been defined.");
            }

            // Only the thumbprint comes from the server configuration. Store location, store name
            // and find type are fixed constants, and the certificate is looked up in that store by
            // thumbprint.
            var certificateConfig = ServerConfig.Instance.DefaultCertificate;
            serviceHostBase.Credentials.ServiceCertificate.SetCertificate(ConsoleConstants.Certificate.StoreLocation, ConsoleConstants.Certificate.StoreName, ConsoleConstants.Certificate.X509FindType, certificateConfig.CertificateThumbprint);
        }

        /// <summary>
        /// Registers the security store and the providers in the executable's own configuration
        /// file, then assigns provider instances to the host. Each of the three stages opens the
        /// configuration afresh, saves only modified sections and refreshes the section it changed,
        /// so the next stage reads the updated values. Any failure is traced and rethrown, which
        /// makes the constructor fail.
        /// </summary>
        private void RegisterProviders(ServiceHost m_Host)
        {
	        try
		    {
                // OpenExeConfiguration with ConfigurationUserLevel.None targets the application's
                // own .config file, so these changes persist on disk for later runs of the
                // process.
                System.Configuration.Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                ConnectionStringsSection connectionStringsSection = config.ConnectionStrings;

                ConnectionStringSettings securityConnectionStringSettings =
                    new ConnectionStringSettings("SecuritySqlServer", ServerConfig.Instance.DataStore.SecurityDbConnString, "System.Data.SqlClient");
                // Removing by name before adding replaces any entry left by an earlier run, so the
                // stored connection string follows the current server configuration.
                connectionStringsSection.ConnectionStrings.Remove(securityConnectionStringSettings.Name);
                connectionStringsSection.ConnectionStrings.Add(securityConnectionStringSettings);

                //Save the configuration file. 
                config.Save(ConfigurationSaveMode.Modified);

                //Force a reload of the changed section. 
                ConfigurationManager.RefreshSection("connectionStrings");

                // For MembershipProvider
                MySqlMembershipProvider membershipProvider = new MySqlMembershipProvider();
                // The name passed to Init is repeated for DefaultProvider, the removal check and
                // GetSettings below; all four places must stay identical.
                membershipProvider.Init("MySqlMembershipProvider");
                m_Host.Credentials.UserNameAuthentication.MembershipProvider = membershipProvider;

                // For RoleProvider
                MySqlRoleProvider roleProvider = new MySqlRoleProvider();
                // The role provider name, spelled exactly as here, is repeated for
                // DefaultProvider, the removal check and GetSettings below; a change must be made
                // in every place.
                roleProvider.Init("MySqlRoleprovider");
                m_Host.Authorization.RoleProvider = roleProvider;

		        // Opened again after the previous save and refresh, so this instance reflects the
		        // connection string already written.
		        System.Configuration.Configuration membershipConfiguration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                MembershipSection membershipSection =
                    (MembershipSection)membershipConfiguration.GetSection("system.web/membership");
                membershipSection.DefaultProvider = "MySqlMembershipProvider";
                // The default ASP.NET SQL membership entry is removed so that only the provider
                // registered here remains. Removing an earlier copy of this provider first keeps
                // repeated runs from adding a second entry with the same name.
                if (membershipSection.Providers["AspNetSqlMembershipProvider"] != null)
                {
                    membershipSection.Providers.Remove("AspNetSqlMembershipProvider");
                }

                if (membershipSection.Providers["MySqlMembershipProvider"] != null)
                {
                    membershipSection.Providers.Remove("MySqlMembershipProvider");
                }

                // The entry written to the file is built from the provider instance's own settings
                // for this name.
                ProviderSettings membershipProviderSettings = membershipProvider.GetSettings("MySqlMembershipProvider");
                membershipSection.Providers.Add(membershipProviderSettings);

                //Save the configuration file. 
                membershipConfiguration.Save(ConfigurationSaveMode.Modified);

                //Force a reload of the changed section. 
                ConfigurationManager.RefreshSection("system.web/membership");

                System.Configuration.Configuration roleConfiguration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                RoleManagerSection roleManagerSection =
                    (RoleManagerSection)roleConfiguration.GetSection("system.web/roleManager");
                // The roleManager section is enabled and then gets the same default-provider and
                // provider-list treatment as the membership section above.
                roleManagerSection.Enabled = true;
                roleManagerSection.DefaultProvider = "MySqlRoleprovider";
                if (roleManagerSection.Providers["AspNetSqlRoleProvider"] != null)
                {
                    roleManagerSection.Providers.Remove("AspNetSqlRoleProvider");
                }

                if (roleManagerSection.Providers["MySqlRoleprovider"] != null)
                {
                    roleManagerSection.Providers.Remove("MySqlRoleprovider");
                }

                ProviderSettings roleProviderSettings = roleProvider.GetSettings("MySqlRoleprovider");
                roleManagerSection.Providers.Add(roleProviderSettings);

                //Save the configuration file .
                roleConfiguration.Save(ConfigurationSaveMode.Modified);

                //Force a reload of the changed section.
                ConfigurationManager.RefreshSection("system.web/roleManager");

		        // Encryption runs last, after all saves, so it covers the connection string
		        // written above. RSAProtectedConfigurationProvider is the standard RSA protection
		        // provider name in .NET configuration.
		        EncryptConfig("RSAProtectedConfigurationProvider");
		    }
		    catch (Exception ex)
		    {
                this.tracer.Error(ex);
                throw;
		    }
        }

        /// <summary>
        /// Encrypt Connection String section config changes
        /// </summary>
        /// <param name="protectionProvider">protectionProvider used</param>
        private void EncryptConfig(string protectionProvider)
        {
            try
            {
                bool isModified = false;
                var configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);

                ConnectionStringsSection connectionStringsSection = configuration.ConnectionStrings;
                // A section that is already protected is left untouched, so after the first run
                // this method does not rewrite the file.
                if (!connectionStringsSection.SectionInformation.IsProtected)
                {
                    connectionStringsSection.SectionInformation.ProtectSection(protectionProvider);
                    isModified = true;
                }

                //Save Configuration if Section is Modified.
                if (isModified)
                {
                    // Save without a mode argument uses ConfigurationSaveMode.Modified. The
                    // refresh makes the next read of connection strings come from the updated
                    // file.
                    configuration.Save();
                    ConfigurationManager.RefreshSection(connectionStringsSection.SectionInformation.SectionName);
                }
            }
            catch (Exception ex)
            {
                // The exception is traced and rethrown, so it surfaces through RegisterProviders
                // and makes the constructor fail.
                this.tracer.Error("Cannot encrytp config file.", ex);
                throw;
            }
        }
    }
}
