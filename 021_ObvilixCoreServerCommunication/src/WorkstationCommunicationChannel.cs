/*
 * Base workstation channel that turns an asynchronous watch into a blocking call. Watch builds
 * default parameters from server config, BeginWatch starts a WorkstationInvokeAsyncResult that
 * polls on the thread pool, and EndWatch blocks on it for the result. Subclasses supply Using,
 * which the async result calls to reach the workstation's async service. DefaultParameters decides
 * which polling errors are retried and which end the watch.
 */
using System;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.CoreWorkstation;
using Obvilix.Server.Common;

namespace Obvilix.CoreServer.Communication
{
	internal abstract class WorkstationCommunicationChannel : IWorkstationChannel
	{
		protected WorkstationSession Session { get; private set; }

		public WorkstationCommunicationChannel(WorkstationSession session)
		{
			Session = session;
		}

		public IAsyncResult BeginWatch(UniqueId id, WatchParameters parameters, AsyncCallback callback, object state)
		{
			// The as cast gives null both for a null id and for an id that is not an AsyncToken,
			// so id is checked separately to throw the right exception.
			var identifier = id as AsyncToken;
			if (id == null)
				throw new ArgumentNullException("id");
			if (identifier == null)
				throw new ArgumentException("Invalid UniqueId, expected type " + typeof(AsyncToken) + ", actually got " + id.GetType());

			return new WorkstationInvokeAsyncResult(this, identifier, parameters, callback, state);
		}

		public object EndWatch(IAsyncResult async)
		{
			if (async == null)
				throw new ArgumentNullException("async");

			var result = async as WorkstationInvokeAsyncResult;
			if (!(async is WorkstationInvokeAsyncResult))
				throw new ArgumentException("Invalid async result object " + async.GetType());

			return result.GetResult();
		}

		public abstract void Using<TService>(Action<TService> action);

		public object Watch(UniqueId id)
		{
			var parameters = CreateWatchParameters();
			return Watch(id, parameters);
		}

		public object Watch(UniqueId id, WatchParameters parameters)
		{
			var async = BeginWatch(id, parameters, null, null);
			return EndWatch(async);
		}

		public WatchParameters CreateWatchParameters()
		{
			return new DefaultParameters();
		}
	}

	internal class DefaultParameters : WatchParameters
	{
		int m_ConsecutiveErrors;

		public DefaultParameters()
		{
			this.RefreshPeriod = ServerConfig.Instance.WorkstationCommunication.AsyncUpdatePeriod;
			this.Expiry = ServerConfig.Instance.WorkstationCommunication.DefaultAsyncCallExpiry;
			m_ConsecutiveErrors = 0;
			this.MaxConsecutiveHandledErrors = ServerConfig.Instance.WorkstationCommunication.DefaultConsecutiveHandledErrors;
		}

		/// <summary>
		/// EndpointNotFoundException is tested first because it derives from
		/// CommunicationException. With a limit of 3, the fourth consecutive communication error or
		/// timeout is rethrown, while an unreachable endpoint resets the count and is retried
		/// without limit.
		/// </summary>
		public override void HandleError(Exception ex)
		{
			// retry indefinitely if the workstation is down
			if (ex is System.ServiceModel.EndpointNotFoundException)
			{
				// we want to reset the errors count as we don't want it to count towards failures..
				m_ConsecutiveErrors = 0;
			// retry till handling limit if we had a communication error or timeout
			} 
			else if (ex is System.ServiceModel.CommunicationException || ex is TimeoutException)
			{
				++m_ConsecutiveErrors;
				if (m_ConsecutiveErrors > this.MaxConsecutiveHandledErrors)
					throw ex;
			// rethrow the rest..
			} 
			else
				throw ex;
		}
	}
}
