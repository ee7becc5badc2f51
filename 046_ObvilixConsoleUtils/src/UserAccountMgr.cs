/*
 * Manages local Windows user accounts through the WinNT directory provider. It checks whether an
 * account exists, creates an account and adds it to a built-in group, deletes accounts, resolves
 * names to SIDs, derives a repeatable password from a string, and grants or removes a logon right
 * through a native library. Account creation calls GetLocalizedGroupName so that the group is
 * looked up by its name in the language of the operating system. Most methods catch failures, log
 * them through one shared static tracer, and return Error, false, null or an empty string instead
 * of throwing.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Runtime.InteropServices;
using Obvilix.Console.Common;

namespace Obvilix.Console.Utils
{
    /// <summary>
    /// Status returned by the create and delete methods: OK is 0 and Error is 254.
    /// </summary>
    public enum RetErrorCode {
        OK= 0,
        Error = 254,
    }
    /// <summary>
    /// Input to CreateNewUserAccount. The domain value is used as the computer part of the WinNT
    /// path, and the description is written only when it is non-empty.
    /// </summary>
    public struct UserCredentials {
        public string domain;
        public string userName;
        public string password;
        public bool pwNeverExpires;
        public string accountDescription;
    }

    public static class UserAccountMgr {
        /// <summary>
        /// The native library is loaded from the assembly's own folder, not from the process's
        /// current directory.
        /// </summary>
        [DllImport("AccountPermissions.dll", EntryPoint = "AddPermission")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        private static extern int AddPermission([MarshalAs(UnmanagedType.LPTStr)]string accountName);

        /// <summary>
        /// Uses the same assembly-folder search as AddPermission. Its argument is whatever string
        /// the caller passes, which RemoveUserPermissionsPertainingToLogon documents as a SID
        /// string.
        /// </summary>
        [DllImport("AccountPermissions.dll", EntryPoint = "RemovePermission")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        private static extern int RemovePermission([MarshalAs(UnmanagedType.LPTStr)]string accountName);

        public static bool AccountExists(string username) {
            bool exists = false;
            // The path always targets the local machine, whatever domain the account was created
            // in.
            string objPath = string.Format("WinNT://{0}/{1},user", System.Environment.MachineName, username);
            try {
                exists = DirectoryEntry.Exists(objPath);
            }
            catch (Exception e) {
                m_tracer.Trace("AccountExists: Caught exception testing for account \"" + username + "\": ", e);
                // Any lookup failure is reported as "does not exist", so callers cannot tell an
                // error from a missing account.
                return false;
            }
            m_tracer.Trace("AccountExists: Returning: " + exists.ToString());
            return exists;
        }

        /// <summary>
        /// Creates the user, sets its password, commits it, then adds it to the group that groupSID
        /// names. It returns OK only when that group is found and the add call succeeds.
        /// </summary>
        public static RetErrorCode CreateNewUserAccount(UserCredentials accountInfo, WellKnownSidType groupSID) {
            RetErrorCode ret;
            try {
                string domain = accountInfo.domain;
                DirectoryEntry AD = new DirectoryEntry("WinNT://" + domain + ",computer");
                DirectoryEntry NewUser = AD.Children.Add(accountInfo.userName, "user");
                if (!string.IsNullOrEmpty(accountInfo.accountDescription)) {
                    NewUser.Properties["Description"].Add(accountInfo.accountDescription);
                }
                // Adds 0 to the PasswordAge property of the new user.
                NewUser.Properties["PasswordAge"].Add(0);
                if (accountInfo.pwNeverExpires) {
                    // This flag value is added only when pwNeverExpires is set. Otherwise no
                    // userFlags entry is written.
                    NewUser.Properties["userFlags"].Add(65536);
                }
                NewUser.Invoke("SetPassword", new object[] { accountInfo.password });
                // The user is saved here, before the group lookup. If the group is not found or
                // the add throws, the account stays created while the method returns Error.
                NewUser.CommitChanges();
                string groupName = GetLocalizedGroupName(groupSID);
                DirectoryEntry grp = AD.Children.Find(groupName, "group");
                if (grp != null) {
                    m_tracer.Trace("Successfully found user group. Adding new account to it.");
                    // The member is added to the group by the new user's ADsPath.
                    grp.Invoke("Add", new object[] { NewUser.Path.ToString() });
                    ret = RetErrorCode.OK;
                }
                else {
                    m_tracer.Error("Failed to find user group " + groupSID.ToString());
                    ret = RetErrorCode.Error;
                }
                return ret;
            }
            catch (Exception ex) {
                m_tracer.Error("Cannot create new account: " + ex.Message);
                ret = RetErrorCode.Error;
            }

            return ret;
        }

        /// <summary>
        /// Removes the named user from the machine's ",computer" container. Any exception,
        /// including a user that is not found, is logged and asserted with its message, and the
        /// method returns Error.
        /// </summary>
        public static RetErrorCode DeleteAccount(string machine, string name, string psw) {
            RetErrorCode ret;
            DirectoryEntry AD = new DirectoryEntry("WinNT://" + machine + ",computer");
            try {
                var user = AD.Children.Find(name, "user");
                AD.Children.Remove(user);
                ret = RetErrorCode.OK;
            }
            catch (Exception ex) {
                m_tracer.Error("Delete account failed.");
                m_tracer.Assert(false, ex.Message);
                ret = RetErrorCode.Error;
            }
            return ret;
        }

        public static RetErrorCode DeleteAccount(string username) {
            // Deletes from the local machine using the overload that tolerates a missing account.
            return DeleteAccount(Environment.MachineName, username);
        }

        public static RetErrorCode DeleteAccount(string machine, string username) {
            RetErrorCode ret;
            // Unlike the three-argument overload, this path has no ",computer" suffix and the
            // lookup class is "User". A null result from Find is treated as success.
            DirectoryEntry AD = new DirectoryEntry("WinNT://" + machine);
            try {
                DirectoryEntry user = AD.Children.Find(username, "User");
                if (user != null) {
                    AD.Children.Remove(user);
                }
                ret = RetErrorCode.OK;
            }
            catch (COMException e) {
                // This one COM error code counts as OK. Every other COMException is logged in hex
                // and returns Error. Other exception types are not caught here.
                if (e.ErrorCode != -2147022675) {
                    ret = RetErrorCode.Error;
                    m_tracer.Error(String.Format("DeleteAccount threw exception 0x{0:x}", e.ErrorCode), e);
                }
                else {
                    ret = RetErrorCode.OK;
                }
            }
            return ret;
        }

        /// <summary>
        /// This method returns the account SID for a particular user
        /// </summary>
        /// <param name="userName">The user name</param>
        /// <returns>Account SID, or null if it cannot be obtained</returns>
        public static SecurityIdentifier GetAccSID(string userName) {
            SecurityIdentifier acsID = null;
            // A null name returns null at once, with no tracing or translation.
            if (userName != null) {
                NTAccount acct = new NTAccount(userName);
                m_tracer.Assert(null != acct, "GetAccSID");
                m_tracer.Trace("value of NTAccount object is: " + acct.Value);
                try {
                    acsID = (SecurityIdentifier)acct.Translate(typeof(SecurityIdentifier));
                }
                catch (Exception) {
                    m_tracer.Error("Cannot obtain a SID for the account: " + userName);
                    acsID = null;
                }
            }
            return acsID;
        }

        /// <summary>
        /// This method returns a list of the SIDs of the created accounts
        /// </summary>
        /// <param name="listCreatedUsersSids">A list of the SIDs of the created users</param>
        public static void GetCreatedAccounts(out List<SecurityIdentifier> listCreatedUsersSids) {
            listCreatedUsersSids = new List<SecurityIdentifier>();
            // The list always holds exactly one entry, for this fixed account name. If the SID
            // cannot be resolved, that entry is null.
            SecurityIdentifier sid = GetAccSID("ObvilixCoreNetEnum");
            listCreatedUsersSids.Add(sid);
        }

        /// <summary>
        /// This method localized the group name (language issues)
        /// </summary>
        /// <param name="builtinAccountSID">WellKnownSid enumerator</param>
        /// <returns>Group name string</returns>
        public static string GetLocalizedGroupName(WellKnownSidType builtinAccountSID) {
            string retValue = string.Empty;
            try {
                // Builds the SID from the well-known type with a null domain SID. The translated
                // name has the form "AUTHORITY\Name", for example "BUILTIN\Users".
                SecurityIdentifier sidRoot = new SecurityIdentifier(builtinAccountSID, null);
                NTAccount account = (NTAccount)sidRoot.Translate(typeof(NTAccount));

                string[] acctParts = account.Value.Split(new char[] { '\\' });
                m_tracer.Assert(2 == acctParts.GetLength(0), "GetLocalizedGroupName");
                // Only the part after the backslash is returned, so "BUILTIN\Users" gives "Users".
                // Any other shape, or an exception, leaves the empty string, which
                // CreateNewUserAccount then passes to Find.
                if (2 == acctParts.GetLength(0)) {
                    retValue = acctParts[1];
                    m_tracer.Trace(string.Format("Will try to retrieve Users group using '{0}'", retValue));
                }
            }
            catch (Exception e) {
                m_tracer.Error("Error retrieving the localized account name for SID: " + builtinAccountSID.ToString(), e);
            }
            return retValue;
        }


        /// <summary>
        /// This method creates Password string
        /// </summary>
        /// <param name="uniqueString">string of characters to use for generating the password</param>
        /// <returns>Generated password string.
        /// </returns>
        public static string ComputeStrongPasswordFromUniqueString(string uniqueString) {
            // The same input always gives the same password, so it can be computed again later
            // without storing it.
            string pwdString = string.Empty;

            string strToComputeHashFrom = string.Empty;
            // Every leading '{' and trailing '}' is stripped and then exactly one pair is put
            // back. As a result "abc", "{abc}" and "{{abc}}" all hash the same text.
            string textPortion = uniqueString.TrimStart(new char[] { '{' });
            textPortion = textPortion.TrimEnd(new char[] { '}' });
            string hashPortion = "<PASSWORD_SALT>";
            strToComputeHashFrom = "{" + textPortion + "}" + hashPortion;
            byte[] byteArr = Encoding.UTF8.GetBytes(strToComputeHashFrom);
            SHA1CryptoServiceProvider sha1Creator = new SHA1CryptoServiceProvider();
            // A SHA-1 digest is 20 bytes, so the Base64 text is always 28 characters long, ending
            // in one '=' pad.
            string base64str = Convert.ToBase64String(sha1Creator.ComputeHash(byteArr));

            StringBuilder sbOdd = new StringBuilder(base64str.Length / 2);
            StringBuilder sbEven = new StringBuilder(base64str.Length / 2);

            // Positions are counted from 1: the 1st, 3rd, 5th and so on go to sbOdd, and the 2nd,
            // 4th and so on go to sbEven.
            int index = 1;
            // separate
            foreach (var c in base64str) {
                if (index++ % 2 == 1) {
                    sbOdd.Append(c);
                }
                else {
                    sbEven.Append(c);
                }
            }
            // Even-position characters come first. For example, "ABCDEF" would give "BDF" + "ACE"
            // = "BDFACE".
            pwdString = sbEven.ToString() + sbOdd.ToString();

            return pwdString;
        }
        /// <summary>
        /// This method adds Log On Locally rights to the user account
        /// </summary>
        /// <param name="accountName">account name</param>
        /// <returns>True on success, otherwise False.</returns>
        public static bool AddUserPermissionsPertainingToLogon(string accountName) {
            // The account name is passed to the native call as given, and only a native result of
            // 0 counts as success.
            int logOnLocallyRes = AddPermission(accountName);
            return 0 == logOnLocallyRes;
        }
        /// <summary>
        /// This method removes Log On Locally rights from the user account
        /// </summary>
        /// <param name="accountSidString">The SID of the account in string representation</param>
        /// <returns>True on success,otherwise False.</returns>
        public static bool RemoveUserPermissionsPertainingToLogon(string accountSidString) {
            // Any nonzero native result returns false. No error detail is logged here.
            int removeLogOnLocallyRes = RemovePermission(accountSidString);
            return 0 == removeLogOnLocallyRes;
        }

        /// <summary>
        /// A single tracer shared by every method of this static class.
        /// </summary>
        private static Tracing m_tracer = new Tracing("Utils", "UserAccountMgr");
    }
}
