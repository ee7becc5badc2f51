// Stand-in for ComSchWrapper, the wrapper of the Windows Task Scheduler, a host these machines lack.
// Like the scheduler's Tasks folder, it keeps each scheduled job as a "<name>.job" file, here in
// ComSchWrapper\Tasks under the common application data folder. The task processor only looks for
// and deletes the jobs of older versions, so that is all it offers.
using System;
using System.IO;

namespace ComSchWrapper.TaskScheduler
{
	/// <summary>
	/// A scheduled job.
	/// </summary>
	public class Task
	{
	}

	/// <summary>
	/// The jobs of the Task Scheduler.
	/// </summary>
	public class ScheduledTasks : IDisposable
	{
		public static string TasksFolder
		{
			get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ComSchWrapper", "Tasks"); }
		}

		static string JobFile(string name)
		{
			return Path.Combine(TasksFolder, name + ".job");
		}

		/// <summary>
		/// The job of that name, or null when there is none.
		/// </summary>
		public Task OpenTask(string name)
		{
			return File.Exists(JobFile(name)) ? new Task() : null;
		}

		/// <summary>
		/// False when there is no such job.
		/// </summary>
		public bool DeleteTask(string name)
		{
			if (!File.Exists(JobFile(name)))
			{
				return false;
			}
			File.Delete(JobFile(name));
			return true;
		}

		public void Dispose()
		{
		}
	}
}
