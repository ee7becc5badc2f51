/*
 * Builds tasks for the task processor, filling in each task's owner and behaviour from delegates
 * that the host plugs in through the three setter methods. The setters need to run before tasks
 * are made: without a datastore creator, workstation lists come back empty, and without a
 * behaviour getter or an explicit behaviour, CreateTask returns null. Both public CreateTask
 * overloads lead into the internal one, after GetTaskOwner has resolved the owner. New schedules
 * start at the current local time.
 */
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;
using System;
using System.Collections.Generic;

namespace Obvilix.Server.TaskProcessor
{
    public class TaskFactoryBase : TaskFactory
    {
        private Tracing m_tracer = new Tracing("CoreServer", "TaskProcessor");

        private GetDataStoreAccessDelegate m_getDataStoreAccessDelegate = null;
        private GetActionBehaviourDelegate m_getActionBehaviourDelegate = null;
        private ImprovedGetCurrentUserDelegate m_improvedGetCurrentUserDelegate = null;

        public delegate ActionBehaviour GetActionBehaviourDelegate(ActionId action, ETaskTense tense);
        public delegate DataStoreAccessHelper GetDataStoreAccessDelegate();
        public delegate User ImprovedGetCurrentUserDelegate(ActionId action);

        public override TaskSchedule CreateTaskSchedule()
        {
            return new WindowsSchedulerTaskSchedule(DateTime.Now);
        }

        public override TaskWorkstations CreateTaskWorkstations(IEnumerable<WorkstationId> workstations)
        {
            if (m_getDataStoreAccessDelegate == null)
            {
                m_tracer.Error("Error creating task worksktations, there is no datastore!  Returning empty workstation list.");
                return new TaskWorkstations(new List<WorkstationInfo>());
            }

            List<WorkstationInfo> workstationInfoList = new List<WorkstationInfo>();

            // One helper serves the whole call and is disposed when the block ends. All names are
            // read once and then looked up for each requested id.
            using (DataStoreAccessHelper helper = m_getDataStoreAccessDelegate())
            {
                Dictionary<WorkstationId, string> workstationNames = helper.GetAllWksNames();
                foreach (WorkstationId workstationId in workstations)
                {
                    string name;

                    // Ids without a known name are dropped with only a trace, so the result can be
                    // shorter than the input: three ids with one unknown give a list of two.
                    if (workstationNames.TryGetValue(workstationId, out name))
                    {
                        WorkstationInfo info = new WorkstationInfo(workstationId, name);
                        workstationInfoList.Add(info);
                    }
                    else
                    {
                        m_tracer.Trace("Could not find name for workstation " + workstationId);
                    }
                }
            }

            m_tracer.Trace(string.Format("Generated workstation list for {0} workstations.", workstationInfoList.Count));
            return new TaskWorkstations(workstationInfoList);
        }

        public override Task CreateTask(
            TaskActionParams configuration,
            TaskWorkstations workstations,
            ETaskTense tense)
        {
            return this.CreateTask(configuration, workstations, tense, null);
        }

        public override Task CreateTask(
            TaskActionParams configuration,
            TaskWorkstations workstations,
            ETaskTense tense,
            ActionBehaviour taskActionBehaviour)
        {
            // The owner is resolved here, before the internal overload runs, so the action-aware
            // user delegate sees the action id.
            User taskOwner = GetTaskOwner(configuration.ActionId);
            return this.CreateTask(configuration, workstations, tense, taskActionBehaviour, taskOwner);
        }

        internal Task CreateTask(
            TaskActionParams configuration,
            TaskWorkstations workstations,
            ETaskTense tense,
            ActionBehaviour taskActionBehaviour,
            User taskOwner)
        {
            Task task = null;

            // An explicit behaviour takes precedence, and the getter is asked only when none was
            // passed.
            if (taskActionBehaviour == null)
            {
                m_tracer.Assert(m_getActionBehaviourDelegate != null, "null != m_getActionBehaviourDelegate 1");
                if (m_getActionBehaviourDelegate != null)
                {
                    taskActionBehaviour = m_getActionBehaviourDelegate(configuration.ActionId, tense);
                }
            }

            // With no behaviour, the base task is never created and null is returned, so callers
            // must handle a null task.
            if (taskActionBehaviour != null)
            {
                task = base.CreateTask(configuration, workstations, tense);

                m_tracer.Assert(taskOwner != null, "CreateTask");
                // If no owner was found, the owner set by the base CreateTask, if any, is left
                // unchanged.
                if (taskOwner != null)
                {
                    task.Owner = taskOwner;
                }

                task.Behaviour = taskActionBehaviour;
            }
            return task;
        }

        private User GetTaskOwner(ActionId action)
        {
            User result = null;

            // The action-aware delegate is preferred. m_getCurrentUserDelegate is used only when
            // it is unset, and its result is wrapped in a new User.
            if (m_improvedGetCurrentUserDelegate == null)
            {
                m_tracer.Assert(m_getCurrentUserDelegate != null, "m_getCurrentUserDelegate should not be null");
                if (m_getCurrentUserDelegate != null)
                {
                    result = new User(m_getCurrentUserDelegate());
                }
            }
            else
            {
                result = m_improvedGetCurrentUserDelegate(action);
            }

            return result;
        }

        /// <summary>
        /// Each setter affects only calls made after it. Passing null brings back the fallback or
        /// empty-result paths above.
        /// </summary>
        public void SetImprovedGetCurrentUser(ImprovedGetCurrentUserDelegate improvedGetCurrentUser)
        {
            m_improvedGetCurrentUserDelegate = improvedGetCurrentUser;
        }

        public void SetTaskActionBehaviourGetter(GetActionBehaviourDelegate getActionBehaviourDelegate)
        {
            m_getActionBehaviourDelegate = getActionBehaviourDelegate;
        }
        public void SetDataStoreAccessCreator(GetDataStoreAccessDelegate getDataStoreAccessDelegate)
        {
            m_getDataStoreAccessDelegate = getDataStoreAccessDelegate;
        }
    }
}
