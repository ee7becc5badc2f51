/*
 * Forwards task operations over a WCF duplex channel to the "TaskProcessor.svc" service and relays
 * the service's published task events to local subscribers. Events enter through Subscribe and
 * HandleEvent. They pass through SynchronizedInvoke to a shared TaskEventObserver, which holds
 * subscriptions by task and event type. Lock registers each granted key with a RemoteLockClient,
 * built with the keep-alive interval and this proxy as its IRemoteLock. Unlock stops that
 * monitoring before releasing the key. Many calls give OnError fallbacks such as false or an empty
 * list, and calls without one get no fallback value here.
 */
using System;
using System.Collections.Generic;
using Obvilix.Common.ServiceInfrastructure;
using Obvilix.Common.Services;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Groups;

namespace Obvilix.Server.TaskProcessor
{
	public class TaskProcessorProxyClient : WcfDuplexClient<ITaskProcessorServiceContract>, IRemoteLock
	{
		/// <summary>
		/// Bundles a task id, an event type and an optional status. The two-argument constructor
		/// leaves Status null.
		/// </summary>
		internal struct PostCallbackDelegateState
		{
			public TaskId			Tid;
			public ETaskEventType	EventType;
			public TaskStatus		Status;

			public PostCallbackDelegateState(TaskId ti, ETaskEventType eTET)
			{
				Tid			= ti;
				EventType	= eTET;
				Status		= null;
			}

			public PostCallbackDelegateState(TaskId ti, ETaskEventType eTET, TaskStatus status)
			{
				Tid			= ti;
				EventType	= eTET;
				Status		= status;
			}
		}

		private static Tracing g_Tracer = new Tracing("CoreServiceClient", "TaskProcessorProxy");
		/// <summary>
		/// Shared subscription table: SubscribeToTaskEvents and UnsubscribeFromTaskEvents edit it,
		/// and SendTaskEvent reads it to notify.
		/// </summary>
		private TaskEventObserver m_TaskEventManager;

		private RemoteLockClient LockClient
		{
			get;
			set;
		}

		protected TaskProcessorProxyClient(WcfObjectFactory wcfServiceFactory) :
			base(wcfServiceFactory, "TaskProcessor.svc")
		{
			// The lock client must exist before Lock or Unlock run, because both use it inside
			// their remote calls.
			LockClient = new RemoteLockClient(ConsoleConstants.LockKeepAliveInterval, this);
			m_TaskEventManager = new TaskEventObserver(g_Tracer);
		}

		#region IRemoteLock Members

		/// <summary>
		/// There is no OnError fallback here, so a failed call is not turned into false by this
		/// method.
		/// </summary>
		public bool RefreshLock(LockId key)
		{
			// Returns the service's answer, so a key that was not renewed is reported.
			return RemoteCall<bool>(service => ((IRemoteLock)service).RefreshLock(key)).Execute();
		}

		#endregion

		protected void Subscribe()
		{
			// Until a subclass calls this, no service events reach HandleEvent or the subscribers.
			RCState.ServiceFactory.ServiceEvents.Subscribe("TaskProcessor", HandleEvent);
		}

		private void HandleEvent(object sender, PublishedEventArgs args)
		{
			// Expects the event details to carry a "task" value whose text forms a TaskId and a
			// "type" value holding an ETaskEventType.
			TaskId tid = new TaskId(args.Details["task"].ToString());
			ETaskEventType type = (ETaskEventType) args.Details["type"];
			SendTaskEvent(tid, type);
		}

		protected virtual void SendTaskEvent(TaskId tid, ETaskEventType type)
		{
			// Subscribers are notified inside SynchronizedInvoke rather than directly on the
			// thread that delivered the event.
			SynchronizedInvoke(() =>
			               	{
			               		Tracer.Trace(String.Format("Sending {0} for task {1}", type, tid));
			               		m_TaskEventManager.NotifySubscribers(tid, type);
			               	});
		}

		public bool KeepAlive()
		{
			// Answers locally without contacting the service.
			return true;
		}

		public virtual bool Enqueue(Task task)
		{
			// A failed call also yields false, so false does not tell a rejected task from a
			// failed call.
			return RemoteCall<bool>(service => service.Enqueue(task)).OnError(() => false).Execute();
		}

		public virtual bool UpdateTask(LockId key, Task task)
		{
			return RemoteCall<bool>(service => service.UpdateTask(key, task)).OnError(() => false).Execute();
		}

		public virtual TaskStatus GetTaskStatus(TaskId tid)
		{
			return RemoteCall<TaskStatus>(service => service.GetTaskStatus(tid)).Execute();
		}

		public virtual TaskWorkstations GetTaskWorkstationsStatus(TaskId tid)
		{
			return RemoteCall<TaskWorkstations>(service => service.GetTaskWorkstationsStatus(tid)).Execute();
		}

		public virtual void CancelTask(TaskId tid)
		{
			RemoteCall(service => service.CancelTask(tid)).Execute();
		}

		public virtual void DeleteTask(TaskId tid)
		{
			RemoteCall(service => service.DeleteTask(tid)).Execute();
		}

		public virtual bool RenameTask(TaskId tid, String newName)
		{
			return RemoteCall<bool>(service => service.RenameTask(tid, newName)).OnError(() => false).Execute();
		}

		public virtual String GetUniqueTaskName(String suggestedName)
		{
			return RemoteCall<String>(service => service.GetUniqueTaskName(suggestedName)).Execute();
		}

		public virtual List<TaskStatus> GetTasksAssociatedWithGroup(GroupId groupId)
		{
			// Failure yields an empty list, not null.
			return RemoteCall<List<TaskStatus>>(service => service.GetTasksAssociatedWithGroup(groupId)).OnError(() => new List <TaskStatus>()).Execute();
		}

		public virtual void AddWorkstationsToTask(TaskId taskId, List<WorkstationInfo> newWksInfoList)
		{
			RemoteCall(service => service.AddWorkstationsToTask(taskId, newWksInfoList)).Execute();
		}

		public virtual void RemoveWorkstationsFromTask(TaskId taskId, List<WorkstationInfo> removeWksInfoList)
		{
			RemoteCall(service => service.RemoveWorkstationsFromTask(taskId, removeWksInfoList)).Execute();
		}

		public virtual ProductActionBehaviourCollection GetProductActionBehaviours()
		{
			// The service's result is wrapped in a new collection, and on failure an empty
			// collection is returned.
			return RemoteCall(service => 
				new ProductActionBehaviourCollection(service.GetProductActionBehaviours())
				).OnError(() => 
					new ProductActionBehaviourCollection()
					).Execute() ;
		}

		public virtual bool SetProductActionBehaviours(ProductActionBehaviourCollection pab)
		{
			return RemoteCall(service => 
				service.SetProductActionBehaviours(pab.ToWcfCollection())
				).OnError(() => false ).Execute() ;
		}

		public virtual void SubscribeToTaskEvents(TaskId taskId, ETaskEventType eventType, ITaskEventSubscriber subscriber)
		{
			m_TaskEventManager.AddSubscription(taskId, eventType, subscriber);
		}

		public virtual void UnsubscribeFromTaskEvents(TaskId taskId, ITaskEventSubscriber subscriber)
		{
			m_TaskEventManager.RemoveSubscription(taskId, subscriber);
		}

		protected List<TaskId> GetTaskStatusList()
		{
			// Each of these list queries falls back to an empty list on failure.
			return RemoteCall(service => service.GetTaskStatusList()).OnError(
				() => new List<TaskId>()).Execute();
		}

		protected List<TaskId> GetTaskStatusList(WorkstationId workstation)
		{
			return RemoteCall(service => service.GetTaskStatusListByWorkstation(workstation)).OnError(
				() => new List<TaskId>()).Execute();
		}

		protected List<TaskId> GetTaskStatusList(ActionId action)
		{
			return RemoteCall(service => service.GetTaskStatusListByActionId(action)).OnError(
				() => new List<TaskId>()).Execute();
		}

		protected List<TaskId> GetCurrentTasks()
		{
			return RemoteCall(service => service.GetCurrentTasks()).OnError(
				() => new List<TaskId>()).Execute();
		}

		protected virtual LockId Lock(TaskId tid)
		{
			// The key is put under keep-alive monitoring as soon as the service grants it, within
			// the same remote call.
			return RemoteCall(service =>
			                  	{
			                  		LockId key = service.Lock(tid);
			                  		LockClient.MonitorKey(key);
			                  		return key;
			                  	}).Execute();
		}

		protected virtual bool IsLocked(TaskId task)
		{
			return RemoteCall(service => service.IsLocked(task)).OnError(() => false).Execute();
		}

		protected virtual bool Unlock(LockId key, TaskId tid)
		{
			// Monitoring stops before the service is asked to unlock, so the key is no longer
			// refreshed even if the unlock call fails and false is returned.
			return RemoteCall(service =>
			                  	{
			                  		LockClient.RemoveMonitor(key);
			                  		return service.Unlock(key, tid);
			                  	}).OnError(() => false).Execute();
		}

		protected virtual Task GetTask(TaskId taskId)
		{
			return RemoteCall(service => service.GetTask(taskId)).Execute();
		}

		protected virtual bool SetActionBehaviour(ActionId action, ActionBehaviour behaviour)
		{
			return RemoteCall(service => service.SetActionBehaviour(action, behaviour)).OnError(() => false).Execute();
		}
	}
}
