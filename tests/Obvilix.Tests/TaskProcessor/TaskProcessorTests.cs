/*
 * Runs TaskProcessorBase end to end, with TestCore as its core server and a local AgentHost on a
 * loopback port. The constructor starts the agent, creates the processor with TestCore's loadin
 * manager, and installs the certificate-carrying communication provider through UseCertificate
 * before task processing starts. Dispose shuts the processor down before the agent. Each test
 * creates a task through the processor's factory, enqueues it, and polls until its tense is past.
 * It then checks each workstation's state and result code, and the calls the agent recorded.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Obvilix.Console.SDK;
using Obvilix.Server.Common;
using Obvilix.Server.TaskProcessor;
using Obvilix.Stubs.AgentHost;
using Xunit;

namespace Obvilix.Tests.TaskProcessor
{
    public class TaskProcessorTests : IDisposable
    {
        // The product's data folder, put back as this test found it.
        readonly DataFolder m_DataFolder = new DataFolder();
        readonly AgentHost m_Agent;
        readonly TestCore m_Core;
        readonly TaskProcessorBase m_Processor;

        public TaskProcessorTests()
        {
            // Binding port 0 lets the system pick a free port. The listener is stopped again so
            // AgentHost can bind that port itself.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            m_Core = new TestCore();
            m_Agent = new AgentHost(port, Obvilix.Tests.Agent.TestCertificate.PublicOnly());
            m_Agent.Start();
            m_Processor = new TaskProcessorBase(m_Core, m_Core.Loadins);
            // Done before StartProcessingTasks, so no task is processed with the communication
            // object this replaces.
            m_Core.UseCertificate(m_Processor);
            m_Processor.StartProcessingTasks();
        }

        public void Dispose()
        {
            m_Processor.Shutdown();
            m_Agent.Dispose();
            m_DataFolder.Dispose();
        }

        Task NewTask(ActionId action, ETaskTense tense, params WorkstationInfo[] workstations)
        {
            // A fresh Guid makes each task name unique. Echo sends the name to the agent, so calls
            // can be matched to their task.
            var data = new TaskActionData(action) { TaskName = action.ToString() + " " + Guid.NewGuid().ToString("N") };
            return m_Processor.Factory.CreateTask(data, new TaskWorkstations(workstations.ToList()), tense);
        }

        TaskWorkstations RunToEnd(Task task, TimeSpan limit)
        {
            Assert.True(m_Processor.Enqueue(task));
            var watch = Stopwatch.StartNew();
            // Polled every 100 ms until the tense is past. On timeout, the message lists each
            // workstation's state and its result code, which is empty when no result has arrived.
            while (m_Processor.GetTaskStatus(task.Id).Tense != ETaskTense.past)
            {
                Assert.True(watch.Elapsed < limit, "the task did not finish: " + string.Join(", ", m_Processor.GetTaskWorkstationsStatus(task.Id).All.Select(w => w.WksState + " " + (w.ActionResult == null ? "" : w.ActionResult.ResultCode.ToString()))));
                Thread.Sleep(100);
            }
            return m_Processor.GetTaskWorkstationsStatus(task.Id);
        }

        [Fact]
        public void TaskRunNowReachesEachWorkstationThroughTheAgentAndRecordsTheirResults()
        {
            var first = m_Core.AddWorkstation("first", m_Agent.Port);
            var second = m_Core.AddWorkstation("second", m_Agent.Port);
            Task task = NewTask(TestCore.Echo, ETaskTense.RUNNING, first, second);
            // One agent stand-in answers for both and holds one session key at a time: one workstation after the other.
            task.Behaviour.RecommendedParallelWorkstations = 1;

            TaskWorkstations result = RunToEnd(task, TimeSpan.FromSeconds(60));

            // The agent's WMI holds no TestProvider: its error fails the action on each workstation.
            foreach (var workstation in new[] { first, second })
            {
                Assert.Equal(EWksState.failed, result[workstation.Id].WksState);
                Assert.Equal((int)Obvilix.Console.Common.ETaskManagerActionFailureCode.internalError, result[workstation.Id].ActionResult.ResultCode);
            }
            var calls = m_Agent.Services.WmiInvocations;
            // Both sides are sorted by guid, so the calls may arrive in any order but there must
            // be exactly one per workstation.
            Assert.Equal(new[] { first.Id, second.Id }.OrderBy(id => id.guid), calls.Select(call => call.Workstation).OrderBy(id => id.guid));
            Assert.All(calls, call => Assert.Equal("TestProvider.Echo", call.ClassName + "." + call.MethodName));
            // Each call's text parameter must equal the task name, which Processor.Execute takes
            // from the action parameters.
            Assert.All(calls, call => Assert.Equal(task.Name, call.Parameters.Single(p => p.ParamName == "text").ParamValue));
            // Once the task has ended, no active task is left recorded for the workstation.
            Assert.Null(m_Core.Value(first.Id, Obvilix.Console.MMC.TaskColumnManager.ActiveTask));
        }

        [Fact]
        public void ScheduledTaskRunsWhenTheSchedulerFiresIt()
        {
            var workstation = m_Core.AddWorkstation("scheduled", m_Agent.Port);
            Task task = NewTask(TestCore.Echo, ETaskTense.SCHEDULED, workstation);
            task.Schedule = m_Processor.Factory.CreateTaskSchedule();
            // A one-time trigger fires 2 seconds from now. RunToEnd waits for the scheduler to run
            // the task and move it to past.
            task.Schedule.Add(m_Processor.Factory.CreateOneTimeTrigger(DateTime.Now.AddSeconds(2)));

            RunToEnd(task, TimeSpan.FromSeconds(60));

            // Exactly one agent call for this workstation shows the trigger fired once.
            Assert.Single(m_Agent.Services.WmiInvocations, call => call.Workstation.Equals(workstation.Id));
            Assert.True(m_Processor.CanDeleteThisTask(task.Id));
        }

        [Fact]
        public void AgentServiceNotRunningIsRetriedUpToTheLimitThenTheWorkstationFails()
        {
            var workstation = m_Core.AddWorkstation("not started", m_Agent.Port);

            // The 30-second limit relies on TestCore having shortened InitialNonResponseDelay to
            // 200 ms between retries.
            TaskWorkstations result = RunToEnd(NewTask(TestCore.NotStarted, ETaskTense.RUNNING, workstation), TimeSpan.FromSeconds(30));

            Assert.Equal(EWksState.failed, result[workstation.Id].WksState);
            Assert.Equal((int)Obvilix.Console.Common.ETaskManagerActionFailureCode.wksServiceIsNotRunning, result[workstation.Id].ActionResult.ResultCode);
            // Each retry runs Execute again and increments NotStartedCalls, so the count must
            // equal the configured maximum.
            Assert.Equal(ServerConfig.Instance.TaskProcessor.MaxRetriesForAgentNotFoundError, m_Core.Loadins.Loadin.NotStartedCalls);
        }

        [Fact]
        public void WorkstationThatDoesNotAnswerWithinTheActionTimeoutFails()
        {
            var workstation = m_Core.AddWorkstation("hanging", m_Agent.Port);
            Task task = NewTask(TestCore.Hang, ETaskTense.RUNNING, workstation);
            // Hang sleeps 10 seconds. With a 1-second action timeout, the workstation must fail
            // well before the 8-second limit given to RunToEnd.
            task.Behaviour.ActionTimeoutTime = TimeSpan.FromSeconds(1);

            TaskWorkstations result = RunToEnd(task, TimeSpan.FromSeconds(8));

            Assert.Equal(EWksState.failed, result[workstation.Id].WksState);
            Assert.Equal((int)Obvilix.Console.Common.ETaskManagerActionFailureCode.wksThreadNotResponding, result[workstation.Id].ActionResult.ResultCode);
        }
    }
}
