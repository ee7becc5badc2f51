using System;
using System.Linq;
using System.Web.Security;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using System.ServiceModel;

namespace Obvilix.Common.ServiceInfrastructure
{
    /// <summary>
    /// Class for operations related to users. (Membership)
    /// </summary>
    [System.ServiceModel.ServiceBehavior ( InstanceContextMode = InstanceContextMode.Single,
                                        ConcurrencyMode = ConcurrencyMode.Reentrant,
                                        IncludeExceptionDetailInFaults = false)]
    public class MembershipManager : CoreErrorWrapper, IMembershipManager, IMembershipManagerBase, IEventPublisher
    {
        /// <summary>Tracer that can be configured in config file</summary>
        private Tracing Tracer { get; set; }

        /// <summary>Constructor</summary>
        public MembershipManager () : base ()
        {
            Tracer = new Tracing ( "ServiceInfrastructure", "MembershipManager" );
        }

        /// <summary>
        /// Adds a new membership user in the data source.
        /// </summary>
        /// <param name="userName">The user name for the new user.</param>
        /// <param name="password">The password for the new user.</param>
        /// <param name="email">The email address for the new user.</param>
        public void CreateUser ( string userName, string password, string email )
        {
            if ( string.IsNullOrEmpty ( email ) )
            {
                email = null;
            }

            CreateUser ( userName, password, email, "Reserved", "Reserved", true );
        }

        /// <summary>
        /// Adds a new membership user in the data source.
        ///</summary>
        /// <param name="userName">The user name for the new user.</param>
        /// <param name="password">The password for the new user.</param>
        /// <param name="email">The e-mail address for the new user.</param>
        /// <param name="passwordQuestion"> NOT used in DriveRestore.
        /// <p>strPasswordQuestion Optional. Pertinent only if the SqlMembershipProvider is configured to require the user to answer password questions when changing or resetting passwords. An existing question defined by the members of the user.</p></param>
        /// <param name="passwordAnswer"> NOT used in DriveRestore.
        /// <p>strPasswordAnswer Optional. Pertinent only if the SqlMembershipProvider is configured to require the user to answer password questions when changing or resetting passwords. Answer the secret matching the question.</p></param>
        /// <param name="isApproved">Indicates whether the user should be approved. If true, the user can log in;
        /// otherwise, the user cannot log in.</param>
        /// <remarks>Fills the data source with a new user that must have a password. If the data source has already contains
        /// username firing MembershipCreateUserException.
        /// To determine whether the user already exists in the data source, call UserExists. If data source contains
        /// use unique email user account, and the email address is already in the data source event of MembershipCreateUserException.
        /// <p>For fields req-passwordQuestion and passwordAnswer - username and password fields.
        /// They are used for mnogopoluzovateljskoga default SqlMembershipProvider login regime and are therefore
        /// not used in DriveRestore. However, even when they are called with "non" values, they have to be mounted and recorded in
        /// data source.</p></remarks>
        public void CreateUser ( string userName, string password,
                               string email, string passwordQuestion, string passwordAnswer, bool isApproved )
        {
            try
            {
                if ( string.IsNullOrEmpty ( userName ) )
                {
                    throw new Exception ( "User name is missing." );
                }

                if ( string.IsNullOrEmpty ( password ) )
                {
                    throw new Exception ( "User password is missing." );
                }

                if ( string.IsNullOrEmpty ( email ) )
                {
                    email = null;
                }

                {
                    MembershipCreateStatus status;
                    // Klasa Membership se nalazi u System.Web.dll assembly-u
                    Membership.CreateUser ( userName, password,
                                            email,
                                            passwordQuestion, passwordAnswer,
                                            isApproved,
                                            out status );

                    if ( status != MembershipCreateStatus.Success )
                    {
                        throw new Exception ( status.ToString () );
                    }
                }

                // Notify those subscribed to user_created
                NotifySubscribers ( userName, EMembershipEventType.UserCreated );
            }
            catch ( Exception ex )
            {
                Tracer.Error ( "Exception in CreateUser", ex );
                throw GetFaultException ( ex, "CreateUser" );
            }
        }

        /// <summary>
        /// Gets a collection of all the users in the data source in pages of data.
        /// </summary>
        /// <returns>Membership user collection.</returns>
        public string[] GetAllUsers ()
        {
            try
            {
                // Vrati izlistu MembershipUsera
                var userGetter = new Converter<Object, string[]> ( obj =>
                    {
                        var muCollection = obj as MembershipUserCollection;
                        if ( muCollection.Count < 1 )
                            return new string[ 1 ];

                        var usernames = new string[ muCollection.Count ];
                        int i = 0;
                        foreach ( MembershipUser mu in muCollection )
                        {
                            usernames[ i ] = mu.UserName;
                            i++;
                        }
                        return usernames;
                    } );
                return userGetter ( Membership.GetAllUsers () );
            }
            catch ( Exception ex )
            {
                Tracer.Error ( "In GetAllUsers()", ex );
                throw GetFaultException ( ex, "GetAllUsers" );
            }
        }

        /// <summary>Removes the current service user if present.</summary>
        /// <param name="userName">The name of the user to be deleted.</param>
        /// <param name="deleteAllRelatedData">True to delete data related to the user from the database.</param>
        /// <returns>True if the user was successfully deleted, otherwise false.</returns>
        public bool DeleteUser ( string userName, bool deleteAllRelatedData )
        {
            try
            {
                if ( string.IsNullOrEmpty ( userName ) )
                {
                    throw new Exception ( "User name is missing." );
                }

                // Remove service user; ignore call
                if ( userName.Equals ( GetLoggedInServiceUserName () ) )
                {
                    Tracer.Warning ( "Can not delete the current user." );
                    return false;
                }

                // Notify any subscribers user_deleted event
                var result = Membership.DeleteUser ( userName, deleteAllRelatedData );
                if ( result )
                {
                    NotifySubscribers ( userName, EMembershipEventType.UserDeleted );

                }
                return result;
            }
            catch ( Exception ex )
            {
                Tracer.Error ( "in DeleteUser()", ex );
                throw GetFaultException ( ex, "DeleteUser" );
            }
        }

        /// <summary>Deletes all users</summary>
        /// <param name="deleteAllRelatedData">True to delete data related to the users from the database.</param>
        public void DeleteAllUsers ( bool deleteAllRelatedData )
        {
            try
            {
                var membershipManager = ( IMembershipManager ) this;
                var users = membershipManager.GetAllUsers ();
                Array.ForEach ( users,
                    delegate ( string user )
                    {
                        // Do not delete the current user
                        if ( !user.Equals ( GetLoggedInServiceUserName () ) )
                        {
                            membershipManager.DeleteUser ( user, deleteAllRelatedData );
                        }
                    } );
            }
            catch ( Exception ex )
            {
                Tracer.Error ( "In DeleteAllUsers() Related data: " + deleteAllRelatedData, ex );
                throw GetFaultException ( ex, "DeleteAllUsers" );
            }
        }

        /// <summary>Returns the name of the membership user whose e-mail address matches the specified e-mail addresses.</summary>
        /// <remarks>An attempt is made to match the membership user name only from a user with the specified value for e-mail address.
        /// If multiple users have the same e-mail address, the first matching user name is returned and you cannot retrieve
        ///  additional user names.</remarks>
        /// <param name="email">The e-mail address to match.</param>
        /// <returns>The name of the membership user whose e-mail address matches emailToMatch.</returns>
        public string GetUserNameByEmail ( string email )
        {
            try
            {
                // Email must be provided
                if ( string.IsNullOrEmpty ( email ) )
                {
                    return string.Empty;
                }

                return Membership.GetUserNameByEmail ( email );
            }
            catch ( Exception ex )
            {
                Tracer.Error ( "In GetUserNameByEmail() email: " + email, ex );
                throw GetFaultException ( ex, "GetUserNameByEmail" );
            }
        }

        /// <summary>Implements IMembershipManager.GetNumberOfUsersOnline()</summary>
        /// <returns>inherits</returns>
        public Int32 GetNumberOfUsersOnline ()
        {
            try
            {
                return Membership.GetNumberOfUsersOnline ();
            }
            catch ( Exception ex )
            {
                Tracer.Error ( "In GetNumberOfUsersOnline", ex );
                throw GetFaultException ( ex, "GetNumberOfUsersOnline" );
            }
        }

        /// <summary>Updates information about a user in the data source.</summary>
        /// <param name="userName">The username of the membership user whose information you want to update.</param>
        /// <param name="email">The updated e-mail address for the user.</param>
        /// <param name="oldAnswer">Updated secret answer for the user.</param>
        /// <param name="newQuestion">Updated secret question for the user.</param>
        /// <param name="newAnswer">Updated secret answer for the user.</param>
        /// <param name="isApproved">Updated value that indicates whether the user should be authenticated.</param>
        /// <param name="isLockedOut">The unlocking (false) or blocking (true) user.</param>
        public void UpdateUser ( string userName, string email, string oldAnswer, string newQuestion,
                                string newAnswer, bool isApproved, bool isLockedOut )
        {
            try
            {
                // Validacija ulaznih parametara
                if ( string.IsNullOrEmpty ( userName ) )
                {
                    throw new Exception ( "Missing user name or E-mail address." );
                }

                MembershipUser mu = Membership.GetUser ( userName );

                // Check if user Unlocked/Approved
                if ( !isLockedOut )
                {
                    mu.UnlockUser ();
                }
                if ( Membership.EnablePasswordRetrieval )
                {
                    // Get the password, in case the user is approved or locked out
                    // and un-approved or un-locked
                    var password = mu.GetPassword ( oldAnswer );
                    // Call this method or ELSE, if the user want to change password, question or answer
                    // Otherwise, you need to store the password itself also
                    mu.ChangePasswordQuestionAndAnswer ( password, newQuestion, newAnswer );
                }
                mu.Email = email;
                mu.IsApproved = isApproved;

                // Update User record in database.
                Membership.UpdateUser ( mu );
            }
            catch ( Exception ex )
            {
                Tracer.Error ( "In UpdateUser()", ex );
                throw GetFaultException ( ex, "UpdateUser" );
            }
        }

        /// <summary>Gets some user info</summary>
        /// <param name="userName">The name of the user.</param>
        /// <returns>User info record of the user.</returns>
        public UserInfo GetUserInfo ( string userName )
        {
            try
            {
                // Validacija ulaznih parametara
                if ( string.IsNullOrEmpty ( userName ) )
                {
                    throw new Exception ( "Missing user name." );
                }

                // MembershipUser info
                var mu = Membership.GetUser ( userName );
                if ( mu == null )
                {
                    throw new Exception ( "Information is requested for a non-existent user." );
                }

                return new UserInfo ( mu.UserName, mu.Email, mu.PasswordQuestion, mu.IsApproved, mu.IsLockedOut );
            }
            catch ( Exception ex )
            {
                Tracer.Error ( "In GetUserInfo()", ex );
                throw GetFaultException ( ex, "GetUserInfo" );
            }
        }

        /// <summary>Changes the password for the membership user.</summary>
        /// <param name="userName">The username of the membership user with whom you are changing the password.</param>
        /// <param name="oldPassword">The old password of the membership user.</param>
        /// <param name="newPassword">The new password of the membership user.</param>
        /// <returns>True if the password was successfully updated, otherwise false.</returns>
        public bool ChangePassword ( string userName, string oldPassword, string newPassword )
        {
            bool result = false;
            try
            {
                // Validacija ulaznih parametara
                if ( string.IsNullOrEmpty ( userName ) )
                {
                    throw new Exception ( "Missing user name." );
                }

                // Vrati MembershipUser
                MembershipUser mu = Membership.GetUser ( userName );
                result = mu.ChangePassword ( oldPassword, newPassword );
            }
            catch ( Exception ex )
            {
                Tracer.Error ( "In ChangePassword()", ex );
                throw GetFaultException ( ex, "ChangePassword" );
            }
            return result;
        }

        /// <summary>Returns a Boolean value indicating whether the specified user name exists.</summary>
        /// <param name="userName">The name of the membership user.</param>
        /// <returns>True if the user name exists in the membership database, otherwise false.</returns>
        public bool UserExists ( string userName )
        {
            try
            {
                // Validacija ulaznih parametara
                if ( string.IsNullOrEmpty ( userName ) )
                {
                    throw new Exception ( "Missing user name." );
                }

                // Vrati MembershipUser
                MembershipUser mu = Membership.GetUser ( userName );
                return mu == null ? false : true;
            }
            catch ( Exception ex )
            {
                Tracer.Error ( "In UserExists()", ex );
                throw GetFaultException ( ex, "UserExists" );
            }
        }

        /// <summary>Returns a user name of current user used by Membership provider.</summary>
        public String GetLoggedInServiceUserName ()
        {
            MembershipUser mu = Membership.GetUser ( false /* Ne updejtuj "last activity datum" */);
            Tracer.Assert ( mu != null, "in MembershipManager.cs GetLoggedInServiceUserName(), mu is null" );
            if ( mu != null )
            {
                return mu.UserName;
            }
            else
            {
                /* Neophodno je zbog toga da bi se mogao utvrditi identitet ulogiranog
                 * usera od strane MembershipProvidera za tzv. case-insensitive.
                 */
                throw new Exception ( "in MembershipManager.cs GetLoggedInServiceUserName(), mu is null" );
            }
        }

        /// <summary>Returns a user of current user used by Membership provider.</summary>
        public User GetLoggedInServiceUser ()
        {
            // Get username set during login
            var userName = GetLoggedInServiceUserName ();
            // Return user
            return new User ( userName );
        }

        /// <summary>
        /// Used to see if User is already approved by Admin
        /// </summary>
        /// <returns>True if User is already Activated</returns>
        public bool IsApproved ( string userName )
        {
            try
            {
                // Validacija ulaznih parametara
                if ( string.IsNullOrEmpty ( userName ) )
                {
                    throw new Exception ( "Missing user name." );
                }

                // Vrati MembershipUser
                return Membership.GetUser ( userName ).IsApproved;
            }
            catch ( Exception ex )
            {
                Tracer.Error ( "In IsApproved()", ex );
                throw GetFaultException ( ex, "IsApproved" );
            }
        }

        /// <summary>
        /// Used to approve clients to become activated users
        /// </summary>
        /// <param name="userName">The name of theclient that need to be Approved/disapproved.</param>
        /// <param name="approveFlag">True to approve or False otherwise.</param>
        /// <returns>True if User status is successfully changed otherwise false.</returns>
        public bool ApproveUser ( string userName, bool approveFlag )
        {
            try
            {
                // Validacija ulaznih parametara
                if ( string.IsNullOrEmpty ( userName ) )
                {
                    throw new Exception ( "Missing user name." );
                }
                // Vrati MembershipUser
                var mu = Membership.GetUser ( userName );
                mu.IsApproved = approveFlag;

                // Update user record in database
                Membership.UpdateUser ( mu );
                return true;
            }
            catch ( Exception ex )
            {
                Tracer.Error ( "In ApproveUser()", ex );
                throw GetFaultException ( ex, "ApproveUser" );
            }
        }

        /// <summary>
        /// Used to see if User is locked out of the system or not
        /// </summary>
        /// <returns>True if the user has entered incorrect password 3times.</returns>
        public bool IsLockedOut ( string userName )
        {
            try
            {
                // Validacija ulaznih parametara
                if ( string.IsNullOrEmpty ( userName ) )
                {
                    throw new Exception ( "Missing user name." );
                }

                // Vrati MembershipUser
                return Membership.GetUser ( userName ).IsLockedOut;
            }
            catch ( Exception ex )
            {
                Tracer.Error ( "In IsLockedOut", ex );
                throw GetFaultException ( ex, "IsLockedOut" );
            }
        }

        /// <summary>Used to UnLock the User credentials for activation and inActivation.</summary>
        /// <param name="userName">The name of the client that need to be Approved/disapproved.</param>
        /// <returns>True if the user was successfully unlocked, otherwise false.</returns>
        public bool UnLockUser ( string userName )
        {
            try
            {
                // Validacija ulaznih parametara
                if ( string.IsNullOrEmpty ( userName ) )
                {
                    throw new Exception ( "Missing user name." );
                }

                return Membership.GetUser ( userName ).UnlockUser ();
            }

            catch ( Exception ex )
            {
                Tracer.Error ( "In UnLockUser()", ex );
                throw GetFaultException ( ex, "UnLockUser" );
            }
        }

        /// <summary>
        /// Used to see if User Activated and not LockedOut
        /// </summary>
        /// <param name="userName">The name of the client that need to be Approved/disapproved.</param>
        /// <returns>True if the user is Approved and Not LockedOut</returns>
        public bool IsActive ( string userName )
        {
            try
            {
                // Validacija ulaznih parametara
                if ( string.IsNullOrEmpty ( userName ) )
                {
                    throw new Exception ( "Missing user name." );
                }

                bool isLocked_Out = true;
                bool isApprove = IsApproved ( userName );
                if ( isApprove )
                {
                    isLocked_Out = IsLockedOut ( userName );
                }
                return ( isApprove && !isLocked_Out );
            }
            catch ( Exception ex )
            {
                Tracer.Error ( "In IsActive()", ex );
                throw GetFaultException ( ex, "IsActive" );
            }
        }

        /// <summary>
        /// Toggle client state (Active/Inactive)
        /// </summary>
        /// <param name="userName">The name of the client that need to be Approved/disapproved.</param>
        /// <param name="active">Toggle client state.</param>
        /// <returns>True if the ApproveUser or UnlockUser succeeds false otherwise.</returns>
        public bool SetActive ( string userName, bool active )
        {
            bool result = false;
            try
            {
                // Validacija ulaznih parametara
                if ( string.IsNullOrEmpty ( userName ) )
                {
                    throw new Exception ( "Missing user name." );
                }

                // Check if Toggle is for activation or InActivation
                // true for Active, false for InActive
                if ( active )
                {
                    result = ApproveUser ( userName, true );
                    if ( result && IsLockedOut ( userName ) )
                    {
                        result = UnLockUser ( userName );
                    }
                }
                else
                {
                    result = ApproveUser ( userName, false );
                }

                if ( result )
                {
                    NotifySubscribers ( userName, (active ? EMembershipEventType.UserActivated : EMembershipEventType.UserDeactivated) );
                }
                return result;
            }
            catch ( Exception ex )
            {
                Tracer.Error ( "In SetActive()", ex );
                throw GetFaultException ( ex, "SetActive" );
            }
        }


        #region Event Publisher


        public event Action<Object, PublishedEventArgs> OnEvent;


        private void NotifySubscribers ( string user, EMembershipEventType eventFlags )
        {
            Tracer.Trace ( string.Format ( "Notifying that a MembershipManager event occurred: {0}", eventFlags ) );
            Action<Object, PublishedEventArgs> onEvent = OnEvent;
            if ( onEvent != null )
            {
                var eventInfo = new ServerEventInfo ();
                eventInfo[ "user" ] = user;
                eventInfo[ "type" ] = ( int ) eventFlags;
                var eventArgs = new PublishedEventArgs ( typeof ( MembershipManager ).Name, eventInfo );
                onEvent ( this, eventArgs );
            }
        }


        #endregion
    }


    public class MySqlMembershipProvider : SqlMembershipProvider
    {
        Tracing m_Tracer = new Tracing ( "ServiceInfrastructure", "Membership" );
        public void Init ( string name )
        {
            var prov = GetSettings ( name );
            var coll = prov.Parameters;
            coll.Remove ( "name" );
            Initialize ( name, coll );
        }
        public override void Initialize ( string name, System.Collections.Specialized.NameValueCollection config )
        {
            if ( config == null )
            {
                throw new InvalidOperationException ( "The 'NameValueCollection' for configuration file for Membership Provider has not been defined." );
            }

            if ( string.IsNullOrEmpty ( name ) )
            {
                throw new InvalidOperationException ( "The 'Name' for Membership Provider has not been defined." );
            }
            base.Initialize ( name, config );
        }

        public System.Configuration.ProviderSettings GetSettings ( string provName )
        {
            var providerSettings = new System.Configuration.ProviderSettings ( provName, "System.Web.Security.SqlMembershipProvider, System.Web, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a" );

            providerSettings.Parameters.Remove ( "connectionStringName" );
            providerSettings.Parameters.Add ( "connectionStringName", "SecuritySqlServer" );
            providerSettings.Parameters.Add ( "enablePasswordRetrieval", "false" );
            providerSettings.Parameters.Add ( "enablePasswordReset", "true" );
            providerSettings.Parameters.Add ( "requiresQuestionAndAnswer", "true" );
            providerSettings.Parameters.Add ( "applicationName", "FCC" );
            providerSettings.Parameters.Add ( "requiresUniqueEmail", "false" );
            providerSettings.Parameters.Add ( "maxInvalidPasswordAttempts", "1000" );
            providerSettings.Parameters.Add ( "passwordAttemptWindow", "1" );
            providerSettings.Parameters.Add ( "commandTimeout", "30" );
            providerSettings.Parameters.Add ( "passwordFormat", "Hashed" );
            providerSettings.Parameters.Add ( "name", "MySqlMembershipProvider" );
            providerSettings.Parameters.Add ( "minRequiredPasswordLength", "7" );
            providerSettings.Parameters.Add ( "minRequiredNonalphanumericCharacters", "0" );
            providerSettings.Parameters.Add ( "passwordStrengthRegularExpression", @"^(?=.*[0-9(.*\W)])(?=.*[a-zA-Z])\S{8,15}$" );
            return providerSettings;
        }

        // Override the ValidateUser method to add tracing capabilities.
        public override bool ValidateUser ( string username, string password )
        {
            bool result = base.ValidateUser ( username, password );
            if ( !result )
            {
                m_Tracer.Error ( "Failed Login: " + username + " Date: " + DateTime.Now.ToString () );
            }
            return result;
        }

    }
    class MySqlRoleProvider : SqlRoleProvider
    {
        public void Init ( string name )
        {
            var prov = GetSettings ( name );
            var coll = prov.Parameters;
            Initialize ( name, coll );
        }
        public override void Initialize ( string name, System.Collections.Specialized.NameValueCollection roleColl )
        {
            if ( roleColl == null )
            {
                throw new InvalidOperationException ( "The 'NameValueCollection' for configuration file for Role Provider has not been defined." );
            }

            if ( string.IsNullOrEmpty ( name ) )
            {
                throw new InvalidOperationException ( "The 'Name' for Role Provider has not been defined." );
            }

            base.Initialize ( name, roleColl );
        }

        public System.Configuration.ProviderSettings GetSettings ( string provName )
        {
            var providerSettings = new System.Configuration.ProviderSettings ( provName, "System.Web.Security.SqlRoleProvider, System.Web, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a" );
            providerSettings.Parameters.Remove ( "connectionStringName" );
            providerSettings.Parameters.Add ( "connectionStringName", "SecuritySqlServer" );
            providerSettings.Parameters.Add ( "applicationName", "FCC" );
            return providerSettings;
        }
    }

    /// <summary>Class for Role operations. (Membership)</summary>
    [ServiceBehavior ( InstanceContextMode = InstanceContextMode.Single,
                      ConcurrencyMode = ConcurrencyMode.Reentrant,
                      IncludeExceptionDetailInFaults = false )]
    public class RoleManager : CoreErrorWrapper, IRoleManager, IRoleManagerBase, IEventPublisher
    {
        /// <summary>Tracer that can be configured in config file</summary>
        private Tracing Tracer { get; set; }

        /// <summary>Constructor</summary>
        public RoleManager ()
            : base ()
        {
            Tracer = new Tracing ( "ServiceInfrastructure", "RoleManager" );
        }

        /// <summary>
        /// Adds a new role to the data source for the configured applicationName.
        /// </summary>
        /// <param name="role">The name of the role to create.</param>
        public void CreateRole ( string role )
        {
            try
            {
                if ( string.IsNullOrEmpty ( role ) )
                {
                    throw new Exception ( "The role name is missing." );
                }

                Roles.CreateRole ( role );
            }
            catch ( Exception ex )
            {
                Tracer.Error ( "in CreateRole()", ex );
                throw GetFaultException ( ex, "CreateRole" );
            }
        }

        /// <summary>
        /// Adds the specified user to the specified role.
        /// </summary>
        /// <param name="userName">The user name to be added to the role.</param>
        /// <param name="role">The role to be added with the user name.</param>
        public void AddUserToRole ( string userName, string role )
        {
            try
            {
                if ( string.IsNullOrEmpty ( userName ) )
                {
                    throw new Exception ( "The user name is missing." );
                }

                if ( string.IsNullOrEmpty ( role ) )
                {
                    throw new Exception ( "The role name is missing." );
                }

                Roles.AddUserToRole ( userName, role );

                // Notify those subscribed to user_added_to_role
                NotifySubscribers ( new RoleManagerEventArgs ( userName, role, ERoleEventType.UserAddedToRole ) );
            }
            catch ( Exception ex )
            {
                Tracer.Error ( "In AddUserToRole()", ex );
                throw GetFaultException ( ex, "AddUserToRole" );
            }
        }

        /// <summary>Adds              the              specified               user               names              to the specified roles.</summary>
        /// <param name="userNames">A string array of user names to be added to the specified role.</param>
        /// <param name="role">The role to be added to the specified user names.</param>
        public void AddUsersToRole ( string[] userNames, string role )
        {
            try
            {
                if ( string.IsNullOrEmpty ( role ) || userNames == null )
                {
                    throw new Exception ( "Invalid parameter." );
                }

                Roles.AddUsersToRole ( userNames, role );

                foreach ( var userName in userNames )
                {
                    // Notify those subscribed to user_added_to_role
                    NotifySubscribers ( new RoleManagerEventArgs ( userName, role, ERoleEventType.UserAddedToRole ) );
                }
            }
            catch ( Exception ex )
            {
                Tracer.Error ( "In AddUsersToRole, userNames: " + SecurityHelper.ArrToCsl ( userNames ) + "role= " + role, ex );
                throw GetFaultException ( ex, "AddUsersToRole" );
            }
        }

        /// <summary>
        /// Adds arrays              of               user              names and roles               and            sets            up            authorization.
        /// </summary>
        /// <param name="userNames">A string array of user names to be added to the specified roles.</param>
        /// <param name="roles">A string array of role names to add the specified user names to.</param>
        public void AddUsersToRoles ( string[] userNames, string[] roles )
        {
            try
            {
                if ( userNames == null || roles == null )
                {
                    throw new Exception ( "Invalid parameter." );
                }

                Roles.AddUsersToRoles ( userNames, roles );

                foreach ( var userName in userNames )
                {
                    foreach ( var role in roles )
                    {
                        // Notify those subscribed to user_added_to_role
                        NotifySubscribers ( new RoleManagerEventArgs ( userName, role, ERoleEventType.UserAddedToRole ) );
                    }
                }
            }
            catch ( Exception ex )
            {
                Tracer.Error ( "In AddUsersToRole, userNames: " + SecurityHelper.ArrToCsl ( userNames ) + "role= " + roles, ex );
                throw GetFaultException ( ex, "AddUsersToRoles" );
            }
        }

        /// <summary>
        /// Adds              a               user              name              to              multiple             roles.
        /// </summary>
        /// <param name="roles">A string array of roles to add the specified user name to.</param>
        /// <param name="userName">The user name to be added to the specified roles.</param>
        public void AddUserToRoles ( string userName, string[] roles )
        {
            try
            {
                if ( string.IsNullOrEmpty ( userName ) || roles == null )
                {
                    throw new Exception ( "Invalid parameter." );
                }

                Roles.AddUserToRoles ( userName, roles );

                foreach ( var role in roles )
                {
                    // Notify those subscribed to user_added_to_role
                    NotifySubscribers ( new RoleManagerEventArgs ( userName, role, ERoleEventType.UserAddedToRole ) );
                }
            }
            catch ( Exception ex )
            {
                Tracer.Error ( "In AddUserToRoles(), Username: " + userName + "roles= " + roles, ex );
                throw GetFaultException ( ex, "AddUserToRoles" );
            }
        }


        /// <summary>Gets a list of all the roles for the configured applicationName.</summary>
        /// <returns>A string array of all the roles for the configured applicationName. If there are no roles for the configured applicationName,
        /// an empty string array is returned.</returns>
        public string[] GetAllRoles ()
        {
            try
            {
                return Roles.GetAllRoles ();
            }
            catch ( Exception ex )
            {
                Tracer.Error ( "In GetAllRoles()", ex );
                throw GetFaultException ( ex, "GetAllRoles" );
            }
        }

        /// <summary>Checks                                                                                to              see             whether             role             management              is             enabled.</summary>
        /// <returns>true if role management is enabled for the configured application; otherwise, false</returns>
        public bool IsRoleManagementEnabled ()
        {
            try
            {
                return Roles.Enabled;
            }
            catch ( Exception ex )
            {
                Tracer.Error ( "In IsRoleManagementEnabled()", ex );
                throw GetFaultException ( ex, "IsRoleManagementEnabled" );
            }
        }

        /// <summary>Gets a Boolean value indicating whether the specified role name already exists in the role data source for the configured applicationName.</summary>
        /// <param name="role">The role name to search for in the data source.</param>
        /// <returns>true if the role name already exists in the data source for the configured applicationName; otherwise, false.</returns>
        public bool RoleExists ( string role )
        {
            try
            {
                // Validacija ulaznih parametara
                if ( string.IsNullOrEmpty ( role ) )
                {
                    throw new Exception ( "Missing the role name." );
                }

                // Vrati status za role
                return Roles.RoleExists ( role );
            }
            catch ( Exception ex )
            {
                Tracer.Error ( "In RoleExists()", ex );
                throw GetFaultException ( ex, "RoleExists" );
            }
        }

        /// <summary>Removes a user from a single role in the data source for the configured applicationName.</summary>
        /// <param name="userName">The user to remove from the specified role.</param>
        /// <param name="roleName">The role to remove the user from.</param>
        public void RemoveUserFromRole ( string userName, string roleName )
        {
            try
            {
                // Validacija ulaznih parametara
                if ( string.IsNullOrEmpty ( userName ) || string.IsNullOrEmpty ( roleName ) )
                {
                    throw new Exception ( "Missing the user- or role- name." );
                }

                var membershipManager = new MembershipManager ();
                var serviceUser = membershipManager.GetLoggedInServiceUserName ();

                var isCoreAdminRole = roleName.Equals ( "{b6267655-c0de-4057-b801-f9ff8612a9c9}:Administrator", StringComparison.CurrentCultureIgnoreCase );
                if ( userName.Equals ( serviceUser ) && isCoreAdminRole )
                {
                    throw new Exception ( "Current user can not be removed from core admin role." );
                }

                Roles.RemoveUserFromRole ( userName, roleName );

                // Notify those subscribed to user_removed_from_role
                NotifySubscribers ( new RoleManagerEventArgs ( userName, roleName, ERoleEventType.UserRemovedFromRole ) );
            }
            catch ( Exception ex )
            {
                Tracer.Error ( "In RemoveUserFromRole User: " + userName + " Role: " + roleName, ex );
                throw GetFaultException ( ex, "RemoveUserFromRole" );
            }
        }

        /// <summary>Removes                 the                  specified                 array                  of                  user                  names                  from                  the                  specified                  role.              </summary>
        ///<param name="userNames">A string array of user names to remove from the role.</param>
        ///<param name="roleName"> The role to remove the users from.</param>
        public void RemoveUsersFromRole ( string[] userNames, string roleName )
        {
            try
            {
                // Validacija ulaznih parametara
                if ( userNames == null || string.IsNullOrEmpty ( roleName ) )
                {
                    throw new Exception ( "Missing the user- or role- name." );
                }

                var membershipManager = new MembershipManager ();
                var serviceUser = membershipManager.GetLoggedInServiceUserName ();

                var isCoreAdminRole = roleName.Equals ( "{b6267655-c0de-4057-b801-f9ff8612a9c9}:Administrator", StringComparison.CurrentCultureIgnoreCase );
                foreach ( var userName in userNames )
                {
                    if ( userName.Equals ( serviceUser ) && isCoreAdminRole )
                    {
                        throw new Exception ( "Current user can not be removed from core admin role." );
                    }

                }

                Roles.RemoveUsersFromRole ( userNames, roleName );

                foreach ( var userName in userNames )
                {
                    // Notify those subscribed to user_removed_from_role
                    NotifySubscribers ( new RoleManagerEventArgs ( userName, roleName, ERoleEventType.UserRemovedFromRole ) );
                }
            }
            catch ( Exception ex )
            {
                Tracer.Error ( "In RemoveUsersFromRole() Users: " + SecurityHelper.ArrToCsl ( userNames ) +
                                                  " Role: " + roleName, ex );
                throw GetFaultException ( ex, "RemoveUsersFromRole" );
            }
        }

        /// <summary>Removes the specified user from multiple roles in the data source for the configured applicationName.</summary>
        /// <param name="userName"> The user name to be removed from the specified roles.</param>
        /// <param name="roleNames"> A string array of role names to remove the specified user names from.</param>
        public void RemoveUserFromRoles ( string userName, string[] roleNames )
        {
            try
            {
                // Validacija ulaznih parametara
                if ( string.IsNullOrEmpty ( userName ) || roleNames == null )
                {
                    throw new Exception ( "Missing the user- or role- name." );
                }

                var membershipManager = new MembershipManager ();
                var serviceUser = membershipManager.GetLoggedInServiceUserName ();

                var isCoreAdminRole = roleNames.Where (
                    role => role.Equals ( "{b6267655-c0de-4057-b801-f9ff8612a9c9}:Administrator", StringComparison.CurrentCultureIgnoreCase ) ).Count () > 0;

                if ( userName.Equals ( serviceUser ) && isCoreAdminRole )
                {
                    throw new Exception ( "Current user can not be removed from core admin role." );
                }

                Roles.RemoveUserFromRoles ( userName, roleNames );

                foreach ( var roleName in roleNames )
                {
                    // Notify those subscribed to user_removed_from_role
                    NotifySubscribers ( new RoleManagerEventArgs ( userName, roleName, ERoleEventType.UserRemovedFromRole ) );
                }
            }
            catch ( Exception ex )
            {
                Tracer.Error ( "In RemoveUsersFromRole() User: " + userName +
                                                          " Roles: " + SecurityHelper.ArrToCsl ( roleNames ), ex );
                throw GetFaultException ( ex, "RemoveUsersFromRole" );
            }
        }

        /// <summary>Removes               the               specified               user               names               from               the               specified               roles              in              the             data             source             for             the             configured             applicationName.</summary>
        /// <param name="userNames">A string array of user names to be removed from the specified roles.</param>
        /// <param name="roleNames">A string array of role names to remove the specified user names from.</param>
        public void RemoveUsersFromRoles ( string[] userNames, string[] roleNames )
        {
            try
            {
                // Validacija ulaznih parametara
                if ( userNames == null || roleNames == null )
                {
                    throw new Exception ( "Missing the user- or role- name." );
                }

                var membershipManager = new MembershipManager ();
                var serviceUser = membershipManager.GetLoggedInServiceUserName ();

                foreach ( var userName in userNames )
                {
                    if ( userName.Equals ( serviceUser ) )
                    {
                        throw new Exception ( "Current user can not be removed." );
                    }
                }

                Roles.RemoveUsersFromRoles ( userNames, roleNames );

                foreach ( var userName in userNames )
                {
                    foreach ( var roleName in roleNames )
                    {
                        // Notify those subscribed to user_removed_from_role
                        NotifySubscribers ( new RoleManagerEventArgs ( userName, roleName, ERoleEventType.UserRemovedFromRole ) );
                    }
                }
            }
            catch ( Exception ex )
            {
                Tracer.Error ( "In RemoveUsersFromRoles() Users: " + SecurityHelper.ArrToCsl ( userNames ) +
                                                          " Roles: " + SecurityHelper.ArrToCsl ( roleNames ), ex );
                throw GetFaultException ( ex, "RemoveUsersFromRoles" );
            }
        }

        /// <summary>Gets a list of the roles that a specified user is in for the configured applicationName.</summary>
        /// <param name="userName">The user name to return a list of roles for.</param>
        /// <returns>A string array containing the names of all the roles that the specified user is in for the configured applicationName.</returns>
        public string[] GetRolesForUser ( string userName )
        {
            try
            {
                // Validacija ulaznih parametara
                if ( string.IsNullOrEmpty ( userName ) )
                {
                    throw new Exception ( "The user name is missing." );
                }

                // Vrati status za role
                return Roles.GetRolesForUser ( userName );
            }
            catch ( Exception ex )
            {
                Tracer.Error ( "In GetRolesForUser(). username: " + userName, ex );
                throw GetFaultException ( ex, "GetRolesForUser" );
            }
        }

        /// <summary>Gets a Boolean value indicating whether the specified user is in the specified role for the configured applicationName.</summary>
        /// <param name="userName">The user name to search for.</param>
        /// <param name="roleName">The role to search in.</param>
        /// <returns>true if the specified user is in the specified role for the configured applicationName; otherwise, false.</returns>
        public bool IsUserInRole ( string userName, string roleName )
        {
            try
            {
                // Validacija ulaznih parametara
                if ( string.IsNullOrEmpty ( userName ) )
                {
                    throw new Exception ( "The user name is missing." );
                }

                // Validacija ulaznih parametara
                if ( string.IsNullOrEmpty ( roleName ) )
                {
                    throw new Exception ( "The role name is missing." );
                }

                // Vrati True ako je user u role-u
                return Roles.IsUserInRole ( userName, roleName );
            }
            catch ( Exception ex )
            {
                Tracer.Error ( "In IsUserInRole() User: " + userName + " Role: " + roleName, ex );
                throw GetFaultException ( ex, "IsUserInRole" );
            }
        }

        /// <summary>Gets a Boolean value indicating whether the current user is in the specified role for the configured applicationName.</summary>
        ///<param name="roleName">The role to search in.</param>
        /// <returns>true if the current user is in the specified role for the configured applicationName; otherwise, false.</returns>
        public bool IsCurrentUserInRole ( string roleName )
        {
            try
            {
                // Validacija ulaznih parametara
                if ( string.IsNullOrEmpty ( roleName ) )
                {
                    throw new Exception ( "The role name is missing." );
                }

                return Roles.IsUserInRole ( System.Threading.Thread.CurrentPrincipal.Identity.Name, roleName );
            }
            catch ( Exception ex )
            {
                Tracer.Error ( "In IsCurrentUserInRole() roleName: " + roleName, ex );
                throw GetFaultException ( ex, "IsCurrentUserInRole" );
            }
        }

        /// <summary>Gets a list of users in the specified role for the configured applicationName.</summary>
        /// <param name="roleName">The name of the role to get the list of users for.</param>
        /// <returns>A string array containing the names of all the users who are members of the specified role for the configured applicationName.</returns>
        public String[] GetUsersInRole ( string roleName )
        {
            try
            {
                // Validacija ulaznih parametara
                if ( string.IsNullOrEmpty ( roleName ) )
                {
                    throw new Exception ( "The role name is missing." );
                }
                return Roles.GetUsersInRole ( roleName );
            }
            catch ( Exception ex )
            {
                Tracer.Error ( "In GetUsersInRole", ex );
                throw GetFaultException ( ex, "GetUsersInRole" );
            }
        }


        #region Event Publisher


        public event Action<Object, PublishedEventArgs> OnEvent;


        private void NotifySubscribers ( RoleManagerEventArgs eventArgs )
        {
            Tracer.Trace ( string.Format ( "Notifying that a RoleManager event occurred: {0}", eventArgs.EventType ) );
            Action<Object, PublishedEventArgs> onEvent = OnEvent;
            if ( onEvent != null )
            {
                var eventInfo = new ServerEventInfo ();
                eventInfo[ "user" ] = eventArgs.User;
                eventInfo[ "role" ] = eventArgs.Role;
                eventInfo[ "type" ] = ( int ) eventArgs.EventType;
                var args = new PublishedEventArgs ( typeof ( RoleManager ).Name, eventInfo );
                onEvent ( this, args );
            }
        }


        #endregion
    }
}
