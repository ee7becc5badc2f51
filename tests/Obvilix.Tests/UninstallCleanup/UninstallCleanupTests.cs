using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Server.Common;
using Obvilix.Server.Scheduler;
using Xunit;

namespace Obvilix.Tests.UninstallCleanup
{
    public class UninstallCleanupTests : IDisposable
    {
        private static readonly string ProductRoot = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Obvilix");
        private static readonly string ObvilixCore = Path.Combine(ProductRoot, "Obvilix Core 3");
        private static readonly string SchedulerFolder = Path.Combine(ProductRoot, "Obvilix Scheduler");
        private const string ProductA = "{AAAAAAAA-1111-1111-1111-111111111111}";
        private const string ProductB = "{BBBBBBBB-2222-2222-2222-222222222222}";

        // The product's data folder, put back as this test found it.
        private readonly DataFolder m_DataFolder = new DataFolder();
        private readonly List<string> m_log = new List<string>();
        private readonly LogListener m_listener;

        private class LogListener : TraceListener
        {
            private readonly List<string> m_lines;
            public LogListener(List<string> lines) { m_lines = lines; }
            public override void Write(string message) { m_lines.Add(message); }
            public override void WriteLine(string message) { m_lines.Add(message); }
        }

        public UninstallCleanupTests()
        {
            DeleteSchedules();
            m_listener = new LogListener(m_log);
            Trace.Listeners.Add(m_listener);
        }

        private static void DeleteSchedules()
        {
            Directory.CreateDirectory(SchedulerFolder);
            File.Delete(Path.Combine(SchedulerFolder, "Schedules.bin"));
            File.Delete(Path.Combine(SchedulerFolder, "CoreSchedules.bin"));
        }

        public void Dispose()
        {
            Trace.Listeners.Remove(m_listener);
            // The program deletes the product's real folders: the data folder is put back as it was.
            m_DataFolder.Dispose();
            // The server configuration watches its file in the folder deleted and put back: it watches the new one.
            var watcher = (FileSystemWatcher)typeof(ServerConfig).GetProperty("FileWatcher", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(ServerConfig.Instance);
            watcher.EnableRaisingEvents = false;
            watcher.EnableRaisingEvents = true;
            // The console configuration and its registry value, as they were, for the tests after these.
            if (!ConsoleResourceMgr.InitializeDone)
            {
                ConsoleResourceMgr.Initialize("Obvilix.Console.Common.CoreResources", typeof(ConsoleResourceMgr).Assembly);
            }
            ConsoleConfig.Initialize();
        }

        // The program's own entry point, as the uninstaller starts it; its output is the trace log.
        private static void Run(params string[] args)
        {
            Type program = Type.GetType("Obvilix.Console.Utils.UninstallCleanup, UninstallCleanup", true);
            program.GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { args });
        }

        private static string MakeFolder(string name)
        {
            string folder = Path.Combine(ObvilixCore, name);
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "file.txt"), name);
            return folder;
        }

        [Fact]
        public void DeletesDataUserAndServerFoldersWhileStepsWithoutTheirHostFailAlone()
        {
            string data = MakeFolder("Data");
            string server = MakeFolder("Server");

            Run("DeleteAccounts", "DeleteFileManagerData", "DeleteUserData", "DeleteServerData");

            Assert.False(Directory.Exists(data));
            // In this process the server's settings object may create the folder again, empty.
            Assert.False(File.Exists(Path.Combine(server, "file.txt")));
            Assert.False(Directory.Exists(Path.Combine(ObvilixCore, "Console")));
            // No local accounts here: the step logs its failure and the next ones still run. DeleteDatabase is left
            // out: SMO's SqlClient has no native network library on this machine and ends the process.
            Assert.Contains(m_log, line => line.Contains("Assertion thrown in 'DeleteAccounts' section"));
        }

        [Fact]
        public void DeletesOnlyTheScheduledEventsOfTheGivenProduct()
        {
            // The core keeps its events in CoreSchedules.bin, written the same way as SchedulerService's Schedules.bin.
            Assert.Equal(new[] { ProductA, ProductB, ProductB }, ScheduledProducts(ProductA, ProductB, ProductB));
            File.Copy(Path.Combine(SchedulerFolder, "Schedules.bin"), Path.Combine(SchedulerFolder, "CoreSchedules.bin"), true);

            Run("DeleteScheduledTasks", "ProductId=" + ProductA);

            File.Copy(Path.Combine(SchedulerFolder, "CoreSchedules.bin"), Path.Combine(SchedulerFolder, "Schedules.bin"), true);
            Assert.Equal(new[] { ProductB, ProductB }, ScheduledProducts());
            Assert.Contains(m_log, line => line.Contains("Removed 1 scheduled tasks for product " + ProductA));
        }

        private static string[] ScheduledProducts(params string[] schedule)
        {
            using (var service = new SchedulerService())
            {
                var factory = service.GetSchedulerFactory();
                foreach (string productId in schedule)
                {
                    var trigger = new FixedTimeTriggerInfo(DateTime.Now.AddYears(1));
                    var eventDefinition = factory.CreateEvent("task", service.GetDefaultCalendar(), trigger, productId, new TaskId());
                    eventDefinition.AddAction(factory.CreateAction("task", eventDefinition, TimeSpan.Zero, string.Empty));
                    var conflicts = 0;
                    Assert.Equal(SchedulerErrorCodes.Succeeded, service.ScheduleEvent(eventDefinition, ref conflicts));
                }
                return service.GetDefaultCalendar().Events.Select(ev => ev.ProductId).OrderBy(id => id).ToArray();
            }
        }

        [Fact]
        public void AnUnknownArgumentLogsTheUsageAndDeletesNothing()
        {
            string data = MakeFolder("Data");

            Run("DeleteFileManagerData", "/Everything");

            Assert.True(Directory.Exists(data));
            Assert.Contains(m_log, line => line.Contains("Usage: UninstallCleanup [/DeleteAccounts]"));
        }
    }
}
