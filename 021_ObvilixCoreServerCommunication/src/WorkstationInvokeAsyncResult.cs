/*
 * Polls a workstation's async service for an operation on a thread-pool thread, starting as soon
 * as the object is constructed, and then fetches the operation's result. The worker loops on
 * IsOperationComplete, waiting through the watch parameters between checks. It gives up with a
 * TimeoutException once they report expiry, and it stores any error rather than throwing it.
 * Completion sets the flag, signals the wait handle if one exists and invokes the callback.
 * GetResult then rethrows the stored exception or returns the result.
 */
using System;
using System.Threading;
using Obvilix.Console.SDK;
using Obvilix.CoreWorkstation;
using System.ServiceModel;

namespace Obvilix.CoreServer.Communication
{
	internal class WorkstationInvokeAsyncResult : IAsyncResult
	{
		readonly object m_SyncObject = new object();

		volatile bool m_IsCompleted;
		ManualResetEvent m_ResetEvent;

		readonly AsyncCallback m_CallbackMethod;
		readonly object m_State;

		WatchParameters m_Parameters;
		int m_ConsecutiveCommunicationErrors;

		readonly DateTime m_StartTime;

		protected OperationData m_Result;
		protected Exception m_Exception;

		public WorkstationInvokeAsyncResult(IWorkstationChannel channel, AsyncToken id, WatchParameters parameters, AsyncCallback callback, object state)
		{
			m_CallbackMethod = callback;
			m_State = state;
			m_Parameters = parameters;
			m_ConsecutiveCommunicationErrors = 0;
			m_StartTime = DateTime.Now;
			QueueWorkOnThreadPool(channel, id);
		}

		public OperationData GetResult()
		{
			if (!m_IsCompleted)
			{
				AsyncWaitHandle.WaitOne();
				AsyncWaitHandle.Close();
			}

			if (m_Exception != null)
			{
				throw m_Exception;
			}

			return m_Result;
		}

		public object AsyncState { get { return m_State; } }

		public System.Threading.WaitHandle AsyncWaitHandle { get { return GetEventHandle(); } }

		public bool CompletedSynchronously { get { return false; } }

		public bool IsCompleted { get { return m_IsCompleted; } }

		void QueueWorkOnThreadPool(IWorkstationChannel channel, AsyncToken id)
		{
			ThreadPool.QueueUserWorkItem((state) =>
				{
					try
					{
						while (!IsOperationComplete(channel, id))
						{
							m_Parameters.Wait();
							if (m_Parameters.IsExpired(m_StartTime))
							{
								m_Exception = new TimeoutException("Async object expired before call result could be returned");
								return;
							}
						}
						channel.Using<IAsyncService>(async => m_Result = async.GetOperationResult(id));
					}
					catch (Exception ex)
					{
						m_Exception = ex;
					}
					finally
					{
						UpdateStatusToComplete();
						NotifyCallbackWhenAvailable();
					}
				});
		}

		void NotifyCallbackWhenAvailable()
		{
			if (m_CallbackMethod != null)
				m_CallbackMethod(this);
		}

		/// <summary>
		/// The event is created lazily. Setting it here when the work is already complete covers
		/// the race where the worker finished before any handle existed, since
		/// UpdateStatusToComplete only signals a handle that is already there.
		/// </summary>
		ManualResetEvent GetEventHandle()
		{
			lock (m_SyncObject)
			{
				if (m_ResetEvent == null)
				{
					m_ResetEvent = new ManualResetEvent(false);
				}
				if (m_IsCompleted)
				{
					m_ResetEvent.Set();
				}
			}

			return m_ResetEvent;
		}

		void UpdateStatusToComplete()
		{
			m_IsCompleted = true;
			lock (m_SyncObject)
			{
				if (m_ResetEvent != null)
				{
					m_ResetEvent.Set();
				}
			}
		}

		/// <summary>
		/// Returns false when a communication error or timeout is handled, so the loop waits and
		/// polls again; if HandleError rethrows, the worker's catch stores the exception.
		/// </summary>
		bool IsOperationComplete(IWorkstationChannel channel, AsyncToken id)
		{
			bool result = false;
			try
			{
				channel.Using<IAsyncService>(async => result = async.IsCompleted(id));
			}
			catch (CommunicationException ex)
			{
				m_Parameters.HandleError(ex);
			}
			catch (TimeoutException ex)
			{
				m_Parameters.HandleError(ex);
			}
			return result;
		}
	}
}
