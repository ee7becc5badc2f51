using System;
using System.Collections.Concurrent;
using Obvilix.Common.ServiceInfrastructure;
using Obvilix.Common.Services;
using Obvilix.Console.Common;
using Obvilix.Console.SDK.LdapGroups;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading;

namespace Obvilix.Console.MMC
{	
	/// <summary>
	/// Provide a proxy client interface for the LDAP Groups Manager
	/// </summary>
	public class LdapGroupsProxy : WcfDuplexClient<ILdapGroupsManagerContract>, IDisposable, IRemoteLock
	{
		/// <summary>
		/// Duplex client to retain the locked keys and refresh them when necessary
		/// </summary>
		private RemoteLockClient LockClient { get; set; }

		/// <summary>
		/// Client for performing Async operations to avoid blocking the UI thread
		/// </summary>
		private WcfClientAsync<ILdapGroupsManagerContract> AsyncClient { get; set; }

		/// <summary>
		/// Event which indicates that something has changed behind our backs.
		/// </summary>
		public event OnNotify Notify;

	    internal LdapGroupsProxy(WcfObjectFactory serviceFactory)
            : base(serviceFactory, "LdapGroupsManager.svc")
        {
            // A separate async client carries the Begin/End calls so they do not use the duplex
            // channel of this proxy.
            AsyncClient = new WcfClientAsync<ILdapGroupsManagerContract>(serviceFactory, "LdapGroupsManager.svc");
            // Keys registered here are kept alive at the console interval, and RefreshLock is the
            // callback used for that.
            LockClient = new RemoteLockClient(ConsoleConstants.LockKeepAliveInterval, this);

            // Subscribe to the ldap manager server events
            serviceFactory.ServiceEvents.Subscribe("LdapManager", HandleLdapEvent);
        }

		/// <summary>
		/// Callback Data to make it easier to dispatch callbacks
		/// </summary>
		private class LdapGroupCallbackData
		{
			public LdapGroupId group;
			public ELdapGroupsEvents eLdapGroupsEvents;
            public LdapConnectionResult ldapConnectionResult;

            public LdapGroupCallbackData(LdapGroupId group, ELdapGroupsEvents eLdapGroupsEvents, LdapConnectionResult ldapConnectionResult)
			{
				this.group = group;
                this.eLdapGroupsEvents = eLdapGroupsEvents;
                this.ldapConnectionResult = ldapConnectionResult;
			}
		}

		/// <summary>
		/// Event callback handler - called when an LDAP event occurs
		/// </summary>
        /// <param name="eventMask">Event which occurred</param>
		/// <param name="group">Group affected</param>
		/// <param name="result">Result of operation</param>
		public delegate void OnNotify(ELdapGroupsEvents eventMask, LdapGroupId group, LdapConnectionResult result);

		/// <summary>
		/// Retrieve all LDAP Groups contained in the SoldierCore
		/// </summary>
		/// <returns>List of group names</returns>
		public IEnumerable<LdapGroupId> GetAllConnections()
		{
			return RemoteCall(service => service.GetConnectionRoots()).Execute();
		}

		/// <summary>
		/// Get the group data for a given group id
		/// </summary>
		/// <param name="group"></param>
		/// <returns></returns>
		public LdapGroupData GetGroupData(LdapGroupId group)
		{
			// Routed through the base RemoteCall; only LdapConnectionResult calls get the default
			// error result below.
			return RemoteCall(service => service.GetGroupData(group)).Execute();
		}

		/// <summary>
		/// Test a group connection
		/// </summary>
		/// <param name="group"></param>
		public void TestConnection(LdapGroupData group)
		{
			// A failed contact becomes UnableToContactLDAPServer through the private RemoteCall
			// overload, so this still throws CoreLdapException.
			LdapConnectionResult result = RemoteCall(service => service.TestConnection(group)).Execute();
			if (result.Result != ELdapFailureCode.NoError)
			{
				throw new CoreLdapException(result);
			}
		}

		/// <summary>
		/// Add a new LDAP group to the SoldierCore.
		/// </summary>
		/// <param name="group">The group to add.</param>
		/// <returns>The result of performing the add operation.</returns>
		public void AddGroup(LdapGroupData group)
		{
            RemoteCall(service => service.AddConnectionRoot(group))
                .Catch<FaultException<LdapConnectionResult>>(ex => HandleLdapConnectionError(ex))
                .Execute();
		}

		/// <summary>
		/// Update the nickname of an existing group
		/// </summary>
		/// <param name="group"></param>
		/// <returns></returns>
		public void UpdateGroup(LockId key, LdapGroupData group)
		{
            RemoteCall(service => service.UpdateConnectionRoot(key, group))
                .Catch<FaultException<LdapConnectionResult>>(ex => HandleLdapConnectionError(ex))
                .Execute();
		}

		/// <summary>
		/// Delete an existing group
		/// </summary>
		/// <param name="group"></param>
		/// <returns></returns>
		public void DeleteGroup(LockId key, LdapGroupData group)
		{
			// Unlike add and update, an LDAP fault from delete is not turned into
			// CoreLdapException.
			RemoteCall(service => service.DeleteConnectionRoot(key, group)).Execute();
		}

		/// <summary>
		/// Refresh a group connection
		/// </summary>
		/// <param name="id"></param>
		public void RefreshGroup(LdapGroupId id)
		{
			RemoteCall(service => service.ClearCachedData(id)).Execute();
		}

		/// <summary>
		/// Start an asynchronous operation to get a list of children for a given directory.
		/// </summary>
        /// <param name="group"></param>
		/// <param name="callback"></param>
		/// <param name="state"></param>
		/// <returns></returns>
		public IAsyncResult BeginGetChildren(LdapGroupData group, AsyncCallback callback, object state)
		{
			AsyncRequestData<List<LdapGroupData>> request = new AsyncRequestData<List<LdapGroupData>>(callback, state);
			// The request object becomes the async state, so HandleAsyncComplete can find the
			// caller's callback and state.
			request.AsyncResult = AsyncClient.RemoteBegin(service => service.BeginGetChildren(group, HandleAsyncComplete<List<LdapGroupData>>, request)).Execute();

			return request.AsyncResult;
		}

		/// <summary>
		/// Complete an asynchronous request to get a list of group children returned.
		/// 1) Execute the EndGetChildren function on the server to complete the AsyncResult returned by the Begin function
		/// 2) If the server encountered an exception, a callback is raised on the correct thread context
		/// 
		/// Note that the call blocks until the server side operation is completed.  In order to obtain the
		/// concurrency worked promised by the Loading Manager Client, it is sufficient to simply wait the
		/// the service side call to return and THEN call this function.
		/// </summary>
		/// <param name="asyncResult"></param>
		/// <returns></returns>
		public IEnumerable<LdapGroupData> EndGetChildren(IAsyncResult asyncResult)
		{
			// Accepts the AsyncRequestResult that HandleAsyncComplete handed to the callback, or the
			// handle returned by BeginGetChildren, which wraps the service result and whose state is
			// the request data.
			AsyncRequestResult<List<LdapGroupData>> result = asyncResult as AsyncRequestResult<List<LdapGroupData>>
				?? new AsyncRequestResult<List<LdapGroupData>>(((ClientAsyncResult<ILdapGroupsManagerContract>)asyncResult).Instance, (AsyncRequestData<List<LdapGroupData>>)asyncResult.AsyncState);
			
			// For now go ahead and propogate the error to the parent by catching and rethrowing only LDAP exceptions
			return AsyncClient.RemoteEnd(result.Data.AsyncResult, service => service.EndGetChildren(result.AsyncResult))
                .Catch<FaultException<LdapConnectionResult>>(ex => HandleLdapConnectionError(ex))
                .OnError( () => new List<LdapGroupData>())
				.Execute();
		}

		/// <summary>
		/// Start an asynchronous operation to get a list of children for a given directory.
		/// </summary>
		/// <param name="callback"></param>
		/// <param name="state"></param>
		/// <returns></returns>
		public IAsyncResult BeginGetContents(LdapGroupData group, AsyncCallback callback, object state)
		{
            AsyncRequestData<List<SerializedWorkstationData>> request = new AsyncRequestData<List<SerializedWorkstationData>>(callback, state);
            // Same pattern as BeginGetChildren, with the result typed for workstation data.
            request.AsyncResult = AsyncClient.RemoteBegin(service => service.BeginGetContents(group, HandleAsyncComplete<List<SerializedWorkstationData>>, request)).Execute();

			return request.AsyncResult;
		}

		/// <summary>
		/// Complete an asynchronous request to get a list of group children returned.
		/// 1) Execute the EndGetChildren function on the server to complete the AsyncResult returned by the Begin function
		/// 2) If the server encountered an exception, a callback is raised on the correct thread context
		/// 
		/// Note that the call blocks until the server side operation is completed.  In order to obtain the
		/// concurrency worked promised by the Loading Manager Client, it is sufficient to simply wait the
		/// the service side call to return and THEN call this function.
		/// </summary>
		/// <param name="asyncResult"></param>
		/// <returns></returns>
		public IEnumerable<SerializedWorkstationData> EndGetContents(IAsyncResult asyncResult)
		{
            // Accepts the wrapped result from HandleAsyncComplete or the handle from Begin, as in EndGetChildren.
            AsyncRequestResult<List<SerializedWorkstationData>> result = asyncResult as AsyncRequestResult<List<SerializedWorkstationData>>
                ?? new AsyncRequestResult<List<SerializedWorkstationData>>(((ClientAsyncResult<ILdapGroupsManagerContract>)asyncResult).Instance, (AsyncRequestData<List<SerializedWorkstationData>>)asyncResult.AsyncState);
			
			// For now go ahead and propogate the error to the parent by catching and rethrowing only LDAP exceptions
			return AsyncClient.RemoteEnd(result.Data.AsyncResult, service => service.EndGetContents(result.AsyncResult))
                .Catch<FaultException<LdapConnectionResult>>(ex => HandleLdapConnectionError(ex))
				.OnError( () => new List<SerializedWorkstationData>())
				.Execute();
		}

		/// <summary>
		/// Lock access to an LDAP group
		/// </summary>
		/// <param name="group">The group to lock.</param>
		/// <returns>A unique key used to identify the lock.</returns>
		public LockId Lock(LdapGroupId group)
		{
			return RemoteCall(delegate(ILdapGroupsManagerContract service)
			{
				LockId key = service.Lock(group);
                // The key is monitored only after the server grants it; if Lock throws, nothing is
                // registered.
                LockClient.MonitorKey(key);

				return key;
			}).Execute();
		}

		/// <summary>
		/// Determines whether an LDAP group is locked.
		/// </summary>
		/// <param name="group">The ID of the group to test.</param>
		/// <returns>True if the group is locked; false otherwise.</returns>
		public bool IsLocked(LdapGroupId group)
		{
			// Any failure reports not locked.
			return RemoteCall(service => service.IsLocked(group)).OnError(() => false).Execute();
		}

		/// <summary>
		/// Unlock an LDAP group.
		/// </summary>
		/// <param name="key">The previously assigned key for the group.</param>
		/// <param name="group">The group to unlock.</param>
		/// <returns>True if the group was unlocked; false otherwise</returns>
		public bool Unlock(LockId key, LdapGroupId group)
		{
            // Monitoring stops before the unlock call, so the key is no longer refreshed even if
            // the unlock fails.
            LockClient.RemoveMonitor(key);
			return RemoteCall(service => service.Unlock(key, group)).OnError(() => false).Execute();
		}

        /// <summary>
        /// Build remote call with specific error message
        /// </summary>
        /// <param name="function"></param>
        /// <returns></returns>
        private IRemoteCall<LdapConnectionResult> RemoteCall(Func<ILdapGroupsManagerContract, LdapConnectionResult> function)
        {
            // On failure, callers returning LdapConnectionResult get UnableToContactLDAPServer
            // instead of an exception.
            return base.RemoteCall(function).OnError(() => new LdapConnectionResult {Result = ELdapFailureCode.UnableToContactLDAPServer});
        }

        /// <summary>
        /// Helper method to retrieve an LDAP Group from the given server event info object
        /// </summary>
        /// <param name="details"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        private LdapGroupId RetrieveLdapGroup(ServerEventInfo details, string name)
        {
            // "group" contains the ldap group string address
            return new LdapGroupId(details.Get<string>(name));
        }

        /// <summary>
        /// Event handler for LDAP level events - calls the Notify delegate with the corresponding event mask and 
        /// additional details on the events with the operation asynchronously.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void HandleLdapEvent(object sender, PublishedEventArgs args)
        {
            // The delegate is copied once, so an unsubscribe during the handler cannot cause a
            // null call.
            OnNotify callback = Notify;
            if (callback != null)
            {
                LdapGroupId group = RetrieveLdapGroup(args.Details, "group");
                ELdapGroupsEvents eventType = args.Details.Get<ELdapGroupsEvents>("type");
                
                ServerEventInfo result_info = args.Details.Get<ServerEventInfo>("result");
                LdapGroupId result_group = RetrieveLdapGroup(result_info, "group");

                LdapConnectionResult result = new LdapConnectionResult(result_group);
                result.ErrorCode = result_info.Get<Int32>("errorCode");
                result.Result = result_info.Get<ELdapFailureCode>("result");
                
                // Subscribers are called through SynchronizedInvoke, not directly on the thread
                // that received the server event.
                SynchronizedInvoke(delegate
                {
                    callback(eventType, group, result);
                });
            }
        }

        /// <summary>
        /// Complete an asynchronous call by executing the underlying "end" method in the service
        /// with the new async result.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="asyncResult"></param>
        private void HandleAsyncComplete<T>(IAsyncResult asyncResult)
        {
            AsyncRequestData<T> request = (AsyncRequestData <T> )asyncResult.AsyncState;
			// Without a callback the result is never completed here; the caller must call End
			// itself.
			if (request.Callback != null)
			{				
				AsyncRequestResult<T> result = new AsyncRequestResult<T>(asyncResult, request);				
				request.Callback(result);
			}
        }	

        private void HandleLdapConnectionError(FaultException<LdapConnectionResult> ex)
        {
    		// A WCF fault becomes CoreLdapException so callers can read the LDAP result details.
    		throw new CoreLdapException(ex.Detail);
        }

        /// <summary>
        /// Refresh a key belonging to an LDAP group
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public bool RefreshLock(LockId key)
        {
            // Returns the server's answer, so a key that was not renewed is reported.
            return RemoteCall(service => service.RefreshLock(key)).Execute();
        }
	}
}
