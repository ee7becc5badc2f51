using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Security;
using Obvilix.Common.ServiceInfrastructure;
using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC
{
    public delegate void RoleManagerEventHandler(object caller, RoleManagerEventArgs args);

    /// <summary>
    /// Duplex proxy for the role service; keeps a roles cache that covers only the logged-in
    /// service user.
    /// </summary>
    public class RoleManagerProxy : WcfDuplexClient<IRoleManager>
    {
        public event RoleManagerEventHandler UserRoleUpdated;

        /// <summary>
        /// Cache the role of the current user to avoid the network call of GetRolesForUser.
        /// </summary>
        string[] CurrentUserRoleCache { get; set; }
        CoreServiceClient CoreClient { get; set; }

        // Purpose: Initializes a new instance of RoleManagerProxy class
        // Parameters 
        //      CoreServiceClient coreClient: client used to reach the service
        public RoleManagerProxy(CoreServiceClient coreClient)
            : base(coreClient, "RoleManager.svc")
        {
            this.CoreClient = coreClient;
            // Any role event from the service clears the cache, so a role change made by another
            // client is not read stale.
            coreClient.ServiceEvents.Subscribe("RoleManager", HandleServiceEvent);
            CurrentUserRoleCache = null;
        }

        // Purpose: Assigns a role to a user.
        // Parameters 
        //      string userName: user name
        //      string role: role name
        public void AddUserToRole(string userName, string role)
        {
            this.RemoteCall(service =>
                {
                    service.AddUserToRole(userName, role);
                    // Cleared after any successful change, not just for the changed user, because
                    // the cache does not record which user it belongs to.
                    ClearRoleCache();
                }
            )
            .Catch<FaultException<ExceptionDetail>>(
                (ex) => { throw new Exception(ex.Detail.Message); }
            )
            .Execute();
        }

        // Purpose: Gets a list of roles for a users
        // Parameters 
        //      string userName: user name
        // Returns: a list of roles
        public string[] GetRolesForUser(string userName)
        {
            // Only the logged-in service user is looked up in the cache; for any other user this
            // returns null and the service is always called.
            string[] cachedResult = GetRolesFromCache(userName);
            if (cachedResult == null)
            {
                cachedResult = this.RemoteCall<string[]>(service =>
                        {
                            var rolesForUser = service.GetRolesForUser(userName);
                            // Cached before returning, so the second call for the same logged-in
                            // user skips the network.
                            UpdateRoleCache(userName, rolesForUser);
                            return rolesForUser;
                        }
                    )
                    .OnError(() => new string[] { })
                    .Execute();
            }

            return cachedResult;
        }

        // Purpose: Assigns a multiple roles to a user.
        // Parameters 
        //      string userName: user name
        //      string[] roles: list of role names
        public void AddUserToRoles(string userName, string[] roles)
        {
            this.RemoteCall(service =>
                {
                    service.AddUserToRoles(userName, roles);
                    ClearRoleCache();
                }
            )
            .Catch<FaultException<ExceptionDetail>>(
                (ex) => { throw new Exception(ex.Detail.Message); }
            )
            .Execute();
        }

        // Purpose: Creates a new role
        // Parameters 
        //      string role: role name
        public void CreateRole(string role)
        {
            // Creating a role does not change any user's roles, so the cache is left alone.
            this.RemoteCall(service =>
                {
                    service.CreateRole(role);
                }
            )
            .Catch<FaultException<ExceptionDetail>>(
                (ex) => { throw new Exception(ex.Detail.Message); }
            )
            .Execute();
        }

        // Purpose: Deletes the association between a user and a role
        // Parameters 
        //      string userName: user name
        //      string roleName: role name
        public void RemoveUserFromRole(string userName, string roleName)
        {
            this.RemoteCall(service =>
                {
                    service.RemoveUserFromRole(userName, roleName);
                    ClearRoleCache();
                }
            )
            .Catch<FaultException<ExceptionDetail>>(
                (ex) => { throw new Exception(ex.Detail.Message); }
            )
            .Execute();
        }

        // Purpose: Deletes the association between a user and multiple roles
        // Parameters 
        //      string userName: user name
        //      string[] roleNames: list of role names
        public void RemoveUserFromRoles(string userName, string[] roleNames)
        {
            this.RemoteCall(service =>
                {
                    service.RemoveUserFromRoles(userName, roleNames);
                    ClearRoleCache();
                }
            )
            .Catch<FaultException<ExceptionDetail>>(
                (ex) => { throw new Exception(ex.Detail.Message); }
            )
            .Execute();
        }

        // Purpose: tells whether role exists
        // Parameters 
        //      string role: role name
        // Returns: true if the role exists else return false
        public bool RoleExists(string role)
        {
            // Any failure is reported as false, so a caller cannot tell a missing role from a
            // service that could not be reached.
            return this.RemoteCall<bool>(service =>
                { 
                    return service.RoleExists(role); 
                }
            )
            .OnError(() => false)
            .Execute();
        }

        // Purpose: tells whether a users is in specified roles
        // Parameters 
        //      string  userName: user name
        //      string roleName: role name
        // Returns: true if the user is a member of specified role else return false
        public bool IsUserInRole(string userName, string roleName)
        {
            return this.RemoteCall<bool>(service =>
                {
                    return service.IsUserInRole(userName, roleName);
                }
            )
            .OnError(() => false)
            .Execute();
        }

        // Purpose: Gets all users in a specified role
        // Parameters 
        //      string roleName: role name
        // Returns: List of users in specified role
        public string[] GetUsersInRole(string roleName)
        {
            return this.RemoteCall<string[]>(service =>
                {
                    return service.GetUsersInRole(roleName);
                }
           )
           .OnError(() => new string[] { })
           .Execute();
        }

        /// <summary>
        /// Setting null, not an empty array, matters: an empty array would be taken as a cached "no
        /// roles" result.
        /// </summary>
        private void ClearRoleCache()
        {
            CurrentUserRoleCache = null;
        }

        private string[] GetRolesFromCache(string user)
        {
            // This asks the membership proxy for the current name on every call; a different
            // logged-in user therefore never reads another user's cached roles.
            string currentUser = CoreClient.MembershipManagerProxy.GetLoggedInServiceUserName();
            if (user == currentUser)
            {
                return this.CurrentUserRoleCache;
            }
            return null;
        }

        private void UpdateRoleCache(string user, string[] roles)
        {
            string currentUser = CoreClient.MembershipManagerProxy.GetLoggedInServiceUserName();
            if (user == currentUser)
            {
                this.CurrentUserRoleCache = roles;
            }
        }

        private void HandleServiceEvent(object sender, PublishedEventArgs args)
        {
            RoleManagerEventArgs roleArgs;
            // Cleared even when nobody listens to UserRoleUpdated.
            ClearRoleCache();
            RoleManagerEventHandler callback = this.UserRoleUpdated;
            if (callback != null)
            {
                string user = args.Details.Get<string>("user");
                string role = args.Details.Get<string>("role");
                ERoleEventType type = args.Details.Get<ERoleEventType>("type");
                roleArgs = new RoleManagerEventArgs(user, role, type);

                // The handler runs through SynchronizedInvoke, so subscribers need not marshal
                // back themselves.
                SynchronizedInvoke(() =>
                    callback(this, roleArgs)
                );
            }
        }
    }
}
