/*
 * Holds the user name, password and certificate name that a client presents. All three are empty
 * strings until SetCredentials replaces them together.
 */
namespace Obvilix.Common.ServiceInfrastructure
{
    /// <summary>
    /// WcfCredentials Class
    /// Provide methods for Wcf Credentials
    /// </summary>
    public class WcfClientCredentials
    {
        private string m_UserName;

        private string m_Password;

        private string m_certificateName;

        public string UserName
        {
            get { return this.m_UserName; }
        }

        public string Password
        {
            get { return this.m_Password; }
        }

        public string CertificateName
        {
            get { return this.m_certificateName; }
        }

        /// <summary>
        /// Internal, so instances can be created only from within this assembly.
        /// </summary>
        internal WcfClientCredentials()
        {
            this.m_UserName = "";
            this.m_Password = "";
            this.m_certificateName = "";
        }

        /// <route id="WcfClientCredentials.SetCredentials" />
        public void SetCredentials(string userName, string password, string certificateName)
        {
            // No value is checked; nulls are stored exactly as given.
            this.m_UserName = userName;
            this.m_Password = password;
            this.m_certificateName = certificateName;
        }
    }
}
