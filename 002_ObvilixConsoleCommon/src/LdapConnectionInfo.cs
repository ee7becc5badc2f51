using System;


namespace Obvilix.Console.Common
{
    /// <summary>
    /// This class stores the connection info used to connect to the LDAP server.
    /// </summary>
    [Serializable()]
    public class LdapConnectionInfo
    {
        #region members

        /// <summary>
        /// Public fields are serialized as is, including the password.
        /// </summary>
        public string m_sServerName;
        public LdapConnectionInfo.AuthenticationMode m_userAuthentication;
        public string m_sUsername;
        public string m_sPassword; 
        public string m_sDomain;       

        public string m_sTargetOU;
        public string m_sDistinguishedName;
        public bool m_bOnlyGroupsWithComputers = false;
        public bool m_bWindows;
        public string m_sLdapDomain;
        #endregion

        #region constructor

        /// <summary>
        /// Default constructor
        /// </summary>
        public LdapConnectionInfo()
        {
            // nothing to do here
        }

        /// <summary>
        /// Init with values
        /// </summary>
        /// <param name="servername">Server name/Server IP</param>
        /// <param name="username">Ldap user name</param>
        /// <param name="password">Ldap user password</param>
        /// <param name="domain">Ldap domain</param>
        /// <param name="targetOu">Targeted OU</param>
        /// <param name="bOnlyWithComputers">Whether to only resolve groups that are computers</param>
        /// <param name="bWindows">Whether the LDAP to import from is Windows</param>
        /// <param name="authentication">Ldap authentification method</param>
        /// <param name="sDistName">Distinguished Name</param>
        /// <param name="sLdapDom">LDAP Domain</param>
        public LdapConnectionInfo(
            string servername,
            string username,
            string password,
            string domain,
            string targetOu,
            bool bOnlyWithComputers,
            bool bWindows,
            LdapConnectionInfo.AuthenticationMode authentication,
            string sDistName,
            string sLdapDom)
        {
            m_sServerName = servername;
            m_sTargetOU = targetOu;
            m_sDistinguishedName = sDistName;
            m_sLdapDomain = sLdapDom;
            m_userAuthentication = authentication;
            m_sUsername = username;
            m_sPassword = password;
            m_sDomain = domain;
            m_bOnlyGroupsWithComputers = bOnlyWithComputers;
            m_bWindows = bWindows;
        }
        #endregion

        #region public methods

        /// <summary>
        /// Checks the connection info parameters for completeness
        /// </summary>
        /// <returns>Returns empty string if all parameters are valid, or an error string otherwise</returns>
        public string CheckParameters()
        {
            string retError = "";
            // Checks run in order and each later failure overwrites the message, so the server
            // name error wins when several apply. Any string field left null makes this throw.
            if( m_userAuthentication == LdapConnectionInfo.AuthenticationMode.UserAuthentication && m_sUsername.Length <= 0 )
            {
                retError = "tag_ci_UsernameNeeded";
            }
            // Windows needs a distinguished name; other directories with user login need an LDAP
            // domain.
            if (m_bWindows && m_sDistinguishedName.Length <= 0 || (!m_bWindows && m_userAuthentication == LdapConnectionInfo.AuthenticationMode.UserAuthentication && m_sLdapDomain.Length == 0))
            {
                retError = m_bWindows ? "tag_ci_TargetOUNeeded" : "Please fill in the context.";
            }
            if( m_sServerName.Length <= 0 )
            {
                retError = "tag_ci_ServerNameNeeded";
            }
            return retError;
        }

        /// <summary>
        /// Gets the complete node name with all subnodes specified in the connection info.
        /// Ex: serverName.ldapDomain.targetOU
        /// </summary>
        /// <returns>The concatenated string</returns>
        public string GetNodeName()
        {
            string sDisplName = m_sServerName;
            // Fields are assumed non-null; an unset field throws here.
            if (m_sLdapDomain.Length > 0)
            {
                sDisplName += "."+m_sLdapDomain;
            }
            if (m_sTargetOU.Length > 0)
            {
                sDisplName += "."+m_sTargetOU;
            }
            return sDisplName;
        }

        /// <summary>
        /// Like Equals but ignores the domain; casts without checking, so a wrong type throws.
        /// </summary>
        public bool DiffUpdateConnInfo(object other)
        {
            LdapConnectionInfo otherInfo = (LdapConnectionInfo)other;
            return (m_sDistinguishedName.ToLower().Equals(otherInfo.m_sDistinguishedName.ToLower()) && 
                (m_bWindows == otherInfo.m_bWindows) && 
                (m_sServerName.ToLower() == otherInfo.m_sServerName.ToLower()));
        }

        /// <summary>
        /// Comparator method. For equal connection infos, not all fields need be equal.
        /// </summary>
        /// <param name="other">The object to comare to</param>
        /// <returns>Whether the objects are equal or not</returns>
        public bool Equals(object other)
        {
            // This hides rather than overrides Object.Equals, so it is only used when called
            // through this type.
            if (other == null || !(other is LdapConnectionInfo))
            {
                return false;
            }
            LdapConnectionInfo otherInfo = (LdapConnectionInfo)other;
            return (m_sDistinguishedName.ToLower().Equals(otherInfo.m_sDistinguishedName.ToLower()) && 
                (m_bWindows == otherInfo.m_bWindows) && 
                m_sDomain.ToLower() == otherInfo.m_sDomain.ToLower() &&
                m_sServerName.ToLower() == otherInfo.m_sServerName.ToLower());
        }
        #endregion        

        #region public enums
        public enum AuthenticationMode
        {
            Invalid,
            Anonymous,
            UserAuthentication,
            Authenticate = UserAuthentication
        }
        #endregion
    }
}
