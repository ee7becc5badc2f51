/*
 * Console-side client for the membership service, reached through a duplex WCF client on
 * "MembershipManager.svc". Each operation wraps one remote call. Most of them supply an OnError
 * fallback value, while CreateUser and both UpdateUser overloads supply none. The logged-in user
 * name is cached until a published "MembershipManager" event clears it; that event also raises
 * OnMembershipManagerUpdated through SynchronizedInvoke.
 */
using System;
using System.ServiceModel;

using Obvilix.Common.ServiceInfrastructure;

namespace Obvilix.Console.MMC
{
    #region Delegates

    /// <summary>
    /// Event delegate which will be called every time a membership event occurs.
    /// </summary>
    /// <param name="sender">The sender of the event.</param>
    /// <param name="e">Event arguments containing the details of event.</param>
    public delegate void MembershipManagerEventHandler(object sender, MembershipManagerEventArgs e);

    #endregion
    
    public class MembershipManagerProxy : WcfDuplexClient<IMembershipManager>
    {
        #region Private Members
        // The logged in user Username
        private string m_currentUser;
        #endregion Private Members

        /// <summary>
        /// Membership update event.
        /// </summary>
        public event MembershipManagerEventHandler OnMembershipManagerUpdated;

        /// <summary>
        /// Constructor for membership manager.
        /// </summary>
        public MembershipManagerProxy(CoreServiceClient coreClient)
            : base(coreClient, "MembershipManager.svc")
        {
            // Null marks the cache as empty, so the first GetLoggedInServiceUserName call asks the
            // service.
            m_currentUser = null;
            
            // From here on, every published membership event clears the cached user and notifies
            // subscribers.
            coreClient.ServiceEvents.Subscribe("MembershipManager", HandleServiceEvent);
        }

        public void CreateUser(string userName, string password, string email, string passwordQuestion, string passwordAnswer, bool isApproved)
        {
            RemoteCall(service => service.CreateUser(userName, password, email, passwordQuestion, passwordAnswer, isApproved)).Execute();
        }

        public void UpdateUser(string userName, string email, string oldAnswer, string newQuestion, string newAnswer, bool isApproved, bool isLockedOut)
        {
            RemoteCall(service => service.UpdateUser(userName, email, oldAnswer, newQuestion, newAnswer, isApproved, isLockedOut)).Execute();
        }

        /// <summary>
        /// Sends placeholder strings for the old answer, new question and new answer, so only email
        /// and the approval and lockout flags carry meaning.
        /// </summary>
        public void UpdateUser(string userName, string email, bool isApproved, bool isLockedOut)
        {
            RemoteCall(service => service.UpdateUser(userName, email,
                                            "Reserved",  // Not used.
                                            "Reserved",  // Not used.
                                            "Reserved",  // Not used.
                                            isApproved, isLockedOut)).Execute();
        }

        public UserInfo GetUserInfo(string userName)
        {
            // The fallback is a UserInfo built from empty strings with false and true flags,
            // rather than null.
            return RemoteCall<UserInfo>(service => service.GetUserInfo(userName)).OnError(() => new UserInfo(string.Empty, string.Empty, string.Empty, false, true)).Execute();
            
        }

        public bool DeleteUser(string userName, bool deleteAllRelatedData)
        {
            return RemoteCall<bool>(service => service.DeleteUser(userName, deleteAllRelatedData)).OnError(() => false).Execute();
        }

        public bool ApproveUser(string userName, bool approveFlag)
        {
            return RemoteCall<bool>(service => service.ApproveUser(userName, approveFlag)).OnError(() => false).Execute();
        }

        public bool IsActive(string userName)
        {
            return RemoteCall<bool>(service => service.IsActive(userName)).OnError(() => false).Execute();
        }

        public bool IsApproved(string userName)
        {
            return RemoteCall<bool>(service => service.IsApproved(userName)).OnError(() => false).Execute();
        }

        public bool IsLockedOut(string userName)
        {
            // The fallback is true here, unlike the other boolean checks, so a failed call reports
            // the user as locked out.
            return RemoteCall<bool>(service => service.IsLockedOut(userName)).OnError(() => true).Execute();
        }

        public bool SetActive(string userName, bool active)
        {
            return RemoteCall<bool>(service => service.SetActive(userName, active)).OnError(() => false).Execute();
        }

        public bool UnLockUser(string userName)
        {
            return RemoteCall<bool>(service => service.UnLockUser(userName)).OnError(() => false).Execute();
        }

        public bool UserExists(string userName)
        {
            return RemoteCall<bool>(service => service.UserExists(userName)).OnError(() => false).Execute();
        }

        public string[] GetAllUsers()
        {
            // The fallback is an empty array rather than null, so callers can iterate the result
            // directly.
            return RemoteCall<string[]>(service => service.GetAllUsers()).OnError(() => new string[0]).Execute();
        }

        public bool ChangePassword(string userName, string oldPassword, string newPassword)
        {
            return RemoteCall<bool>(service => service.ChangePassword(userName, oldPassword, newPassword)).OnError(() => false).Execute();
        }

        /// <summary>
        /// Gets the logged in user from the service
        /// If we are the only session, this will return the username of the session.
        /// Otherwise, returns empty.
        /// </summary>
        /// <returns>Username of the current user or empty if multiple sessions are logged in</returns>
        public string GetLoggedInServiceUserName()
        {
            // An empty result is not treated as cached, so after a failure or with several
            // sessions each call goes back to the service.
            if (string.IsNullOrEmpty(m_currentUser))
            {
                m_currentUser = RemoteCall<string>(service => service.GetLoggedInServiceUserName()).OnError(() => string.Empty).Execute();
            }

            return m_currentUser;
        }

        // Called when a SubScription is updated.
        private void HandleServiceEvent(object sender, PublishedEventArgs args)
        {
            // Clear Local Buffer
            m_currentUser = null;
            
            // Fire the Event
            string userName = args.Details.Get<string>("user");
            // The event's details carry the affected user under "user" and the kind of change
            // under "type".
            EMembershipEventType type = args.Details.Get<EMembershipEventType>("type");
            var membershipArgs = new MembershipManagerEventArgs(userName, type);

            // Nothing is raised when there are no subscribers; the handlers run through
            // SynchronizedInvoke.
            SynchronizedInvoke(() => OnMembershipManagerUpdated?.Invoke(this, membershipArgs));
        }
    }
}
