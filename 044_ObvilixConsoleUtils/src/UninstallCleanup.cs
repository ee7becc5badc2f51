/*
 * Removes what an install left behind, driven by command-line switches. ParseArgs turns the
 * switches into flags, and Main runs each requested step in a fixed order: accounts, scheduled
 * tasks, databases, file manager data, user data, then server data and web site. Each step has its
 * own try/catch, so a failure is logged through LogExceptionMessage and the later steps still run.
 * The static tracer is created first in Main and is used by every helper.
 */
#region using

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Security.Principal;
using Obvilix.Common.Services;
using Obvilix.Console.Common;
using Obvilix.Console.DataStore;
using Obvilix.Server.CoreService;
using Obvilix.Server.Scheduler;
using Obvilix.Server.WebConsole;
using Obvilix.Server.Common;
using System.IO;
using Obvilix.Server.Common.Forms;
using System.Linq;

#endregion using

namespace Obvilix.Console.Utils
{
	internal class UninstallCleanup
	{
		/// <summary>
		/// Assigned at the start of Main. The helpers call it without a null check, so they must
		/// only run after Main has set it.
		/// </summary>
		static Tracing ms_tracer;

		/// <summary>
		/// Matching is a case-insensitive substring test, so "/DeleteAccounts", "-deleteaccounts"
		/// and "xDeleteAccountsx" all set the same flag. An argument that contains several keywords
		/// sets only the first one in this else-if order.
		/// </summary>
		static bool ParseArgs(string[] args, out bool bDeleteAccounts, out bool bDeleteDatabase, out bool bDeleteUserData, 
								out bool bDeleteServerData,
								out bool bDeleteFileManagerData,
								out bool bDeleteScheduledTasks, 
								out string ProductIdWhoseScheduledTasksNeedDeleting)
		{
			bool result = true;
			bDeleteAccounts = false;
			bDeleteDatabase = false;
			bDeleteUserData = false;
			bDeleteServerData = false;
			bDeleteScheduledTasks = false;
			bDeleteFileManagerData = false;

			// "*" means every product. DeleteScheduledConsoleTasks then matches all events and
			// also removes the scheduler folder.
			ProductIdWhoseScheduledTasksNeedDeleting = "*";

			foreach (string arg in args)
			{
				if (arg.ToLower().Contains("DeleteAccounts".ToLower()))
				{
					bDeleteAccounts = true;
				}
				else if (arg.ToLower().Contains("DeleteServerData".ToLower()))
				{
					bDeleteServerData = true;
				}
				else if (arg.ToLower().Contains("DeleteDatabase".ToLower()))
				{
					bDeleteDatabase = true;
				}
				else if (arg.ToLower().Contains("DeleteUserData".ToLower()))
				{
					bDeleteUserData = true;
				}
				else if (arg.ToLower().Contains("DeleteScheduledTasks".ToLower()))
				{
					bDeleteScheduledTasks = true;
				}
				else if (arg.ToLower().Contains("DeleteFileManagerData".ToLower()))
				{
					bDeleteFileManagerData = true;
				}
				else if (arg.ToLower().Contains("ProductId".ToLower()))
				{
					// For "/ProductId=abc" the split gives ["/ProductId", "abc"], so the id is
					// "abc". Anything after a second '=' is dropped.
					string[] split = arg.Split(new char[] {'='});
					ProductIdWhoseScheduledTasksNeedDeleting = split[1];
				}
				else
				{
					// An unrecognised argument makes the whole parse fail. Scanning still
					// continues, so for ["/DeleteDatabase", "/Foo"] bDeleteDatabase is set but
					// false is returned.
					result = false;
				}
			}

			return result;
		}

		static void Main(string[] args)
		{
			ms_tracer = new Tracing("CoreConsole", "UninstallCleanup");
			// Joins all arguments, each followed by a space, only for the trace line.
			string input = "";
			foreach (string arg in args)
			{
				input = input + arg + " ";
			}
			ms_tracer.Trace("in UninstallCleanup, Main. Cmd Line: '" + input + "'");
			try
			{
				bool bDeleteAccounts;
				bool bDeleteDatabase;
				bool bDeleteUserData;
				bool bDeleteServerData;
				bool bDeleteScheduledTasks;
				bool bDeleteFileManagerData;
				string ProductIdWhoseScheduledTasksNeedDeleting;
				if (!ParseArgs(args, out bDeleteAccounts, out bDeleteDatabase, out bDeleteUserData,
					out bDeleteServerData, out bDeleteFileManagerData, out bDeleteScheduledTasks, out ProductIdWhoseScheduledTasksNeedDeleting))
				{
					string argsString = "";
					foreach (var arg in args)
					{
						argsString += (arg + " ");
					}
					ms_tracer.Error( "parse failed for cmd line args: " + argsString );
					ms_tracer.Error("Usage: UninstallCleanup [/DeleteAccounts] [/DeleteDatabase] [/DeleteUserData] [/DeleteServerData] [/DeleteFileManagerData] [/DeleteScheduledTasks] [/ProductId=<product id guid>]");
					// Returning here means a bad command line deletes nothing, because no step has
					// started yet.
					return;
				}

				// Resources and configuration are initialised only after a successful parse and
				// before any cleanup step runs.
				ConsoleResourceMgr.Initialize("Obvilix.Console.Common.CoreResources", typeof(ConsoleResourceMgr).Assembly);
				ConsoleConfig.Initialize();

				//remove accounts if desired
				if (bDeleteAccounts)
				{
					// This per-step try stops a failure from skipping the later cleanup steps.
					try
					{
						ms_tracer.Trace("about to DeleteAllPsAccounts");
						DeleteCreatedAccounts();
					}
					catch (Exception ex)
					{
						LogExceptionMessage("Assertion thrown in 'DeleteAccounts' section of UninstallCleanup: ", ex);
					}
				}

				//remove scheduled tasks if desired
				if (bDeleteScheduledTasks)
				{
					try
					{
						ms_tracer.Trace("about to DeleteAllPsTasks for product id: " + ProductIdWhoseScheduledTasksNeedDeleting  );
						DeleteScheduledConsoleTasks(ProductIdWhoseScheduledTasksNeedDeleting);
					}
					catch (Exception ex)
					{
						LogExceptionMessage("Assertion thrown in 'DeleteScheduledTasks' section of UninstallCleanup: ", ex);
					}
				}

				if (bDeleteDatabase)
				{
					try
					{
						ms_tracer.Trace("About to Delete Database");
						// Credentials and server location come from the data store section of
						// ServerConfig.
						AuthenticationInfo authInfo = new AuthenticationInfo();
						authInfo.UseSqlAuth = ServerConfig.Instance.DataStore.UseSqlAuthentication;
						authInfo.UserId = ServerConfig.Instance.DataStore.UserId;
						authInfo.Password = ServerConfig.Instance.DataStore.Password;
						DatabaseManager dbm = new DatabaseManager(ServerConfig.Instance.DataStore.HostName, ServerConfig.Instance.DataStore.InstanceName, authInfo);
						ms_tracer.Assert((null != dbm), "null != dbm");
						bool bRet = false;
						if (null != dbm)
						{
							bRet = dbm.DeleteDatabase("ObvilixCore", true);
							ms_tracer.Trace(string.Format("result of dbm.DeleteDatabase({0}, true) is: {1}", "ObvilixCore", bRet));
						}

						// The databases are deleted as a chain: each is tried only if the previous
						// deletion returned true. If "ObvilixCore" fails, the other two are left
						// in place.
						if (bRet)
						{
							ms_tracer.Trace("About to Delete Security Database");
							bRet = dbm.DeleteDatabase("FCCMembership", true);
							ms_tracer.Trace(string.Format("Result of dbm.DeleteDatabase({0}, true) is: {1}", "FCCMembership", bRet));
						}
						if (bRet)
						{
							ms_tracer.Trace("About to Delete Reporting Database");
							bRet = dbm.DeleteDatabase("ObvilixCoreReporting", true);
							ms_tracer.Trace(string.Format("Result of dbm.DeleteDatabase({0}, true) is: {1}", "ObvilixCoreReporting", bRet));
						}
					}
					catch (Exception ex)
					{
						LogExceptionMessage("Exception thrown in 'DeleteDatabase' section of UninstallCleanup: ", ex);
					}
				}

				//Delete FileManagerData
				if (bDeleteFileManagerData)
				{
					try
					{
						ms_tracer.Trace("about to DeleteFileManagerData()");
						DeleteFileManagerData();
					}
					catch (Exception ex)
					{
						LogExceptionMessage("Assertion thrown in 'DeleteFileManagerData' section of UninstallCleanup: ", ex);
					}
				}

				// clear user settings if desired
				if (bDeleteUserData)
				{
					try
					{
						ms_tracer.Trace("about to ConsoleConfig.DeleteUserData()");
						ConsoleConfig.DeleteUserData();
					}
					catch (Exception ex)
					{
						LogExceptionMessage("Assertion thrown in 'DeleteUserData' section of UninstallCleanup: ", ex);
					}
				}

				//clear server settings if desired
				if (bDeleteServerData)
				{
					try
					{
						ms_tracer.Trace("about to ConsoleConfig.DeleteServerData()");
						// Server settings are deleted before the web site is unconfigured. Both
						// calls share one try, so an exception here skips UnconfigureWebSite.
						ConsoleConfig.DeleteServerData();
	
						ms_tracer.Trace("about to WolSiteManager.UnconfigureWebSite()");
						WolSiteManager wolSiteManager = new WolSiteManager(1);
						wolSiteManager.UnconfigureWebSite();
					}
					catch (Exception ex)
					{
						LogExceptionMessage("Assertion thrown in 'DeleteServerData' section of UninstallCleanup: ", ex);
					}
				}
			}
			catch (System.BadImageFormatException ex)
			{
				// A DLL load failure is logged as an error and swallowed, so the process ends
				// normally.
				ms_tracer.Error( "UninstallCleanup failed trying to load a DLL. Probable cause: trying to load a 32-bit DLL while running a 64-bit application.", ex );
			}
			catch (Exception ex)
			{
				LogExceptionMessage("Assertion thrown in UninstallCleanup: ", ex);
				// Unlike the per-step catches, an unexpected failure outside the steps is logged
				// and then rethrown, ending the process with an unhandled exception.
				throw ex;
			}
		}

		/// <summary>
		/// Starts with the outer message and walks the whole InnerException chain, adding each
		/// non-empty inner message. Only the outer stack trace is added. For outer "A" with inner
		/// "B" the result is "A  InnerException: B  Stacktrace: ...". It is logged as a warning,
		/// with the intro on its own line.
		/// </summary>
		private static void LogExceptionMessage(string intro, Exception ex)
		{
			string message = ex.Message;
			Exception exception = ex;
			while (exception.InnerException != null)
			{
				exception = exception.InnerException as Exception;
				if ((((exception != null) && (exception.Message != null)) && (exception.Message.Length > 0)))
				{
					message += ("  InnerException: " + exception.Message);
				}
			}
			if (((ex.StackTrace != null) && (ex.StackTrace.Length > 0)))
			{
				message += ("  Stacktrace: " + ex.StackTrace);
			}
			ms_tracer.Warning(intro + "\n" + message);
		}

		/// <summary>
		/// Gets the SIDs recorded by UserAccountMgr and translates each to "MACHINE\name". For
		/// local accounts only, it removes logon permissions first and then deletes the account.
		/// </summary>
		static void DeleteCreatedAccounts()
		{
			ms_tracer.Trace("in DeleteCreatedAccounts");
			List<SecurityIdentifier> accounts = null;
			UserAccountMgr.GetCreatedAccounts(out accounts);
			if (accounts != null)
			{
				ms_tracer.Trace("about to foreach (SecurityIdentifier accountSid ...");
				foreach (var accountSid in accounts)
				{
					string sidString = accountSid.ToString();
					ms_tracer.Trace(string.Format("Retrieved SID '{0}' from the list.", sidString));
					// The try is per SID. If Translate throws for an SID that no longer maps to an
					// account, the error is logged and the loop moves on to the next SID.
					try
					{
						string searchAccount = accountSid.Translate(typeof(NTAccount)).ToString();
						//Strip out the machine name
						var accountSplit = searchAccount.Split(new char[] {'\\'});
						ms_tracer.Assert(accountSplit.Length == 2, "accountSplit.Length == 2");
						// Names without exactly one backslash fail the assert and are then skipped
						// with no further action.
						if (2 == accountSplit.Length)
						{
							string onMachine = accountSplit[0];
							string accountName = accountSplit[1];
							//Only do this for local machine accounts
							if (Environment.MachineName.Equals(onMachine, StringComparison.InvariantCultureIgnoreCase))
							{
								bool bRtn = UserAccountMgr.RemoveUserPermissionsPertainingToLogon(accountName);
								ms_tracer.Trace(string.Format("Attempted to remove user permissions for account '{0}'. Success = {1}.", accountName, bRtn.ToString()));
								RetErrorCode rtn = UserAccountMgr.DeleteAccount(accountName);
								ms_tracer.Trace(string.Format("Attempted to delete account '{0}'. Return = {1}.", accountName, rtn.ToString()));
							}
							else
							{
								ms_tracer.Warning(string.Format("Not attempting to delete account '{0}' because it doesn't appear to be a local machine account.", searchAccount));
							}
						}
					}
					catch (Exception ex)
					{
						ms_tracer.Error("Cannot find the specified account for deletion: " + ex.Message);
					}
				}
			}
		}

		/// <summary>
		/// Deletes calendar events for one product, or for all products when given "*". When all
		/// are removed, it also deletes the scheduler's folder on disk.
		/// </summary>
		static void DeleteScheduledConsoleTasks(string productIdWhoseScheduledTasksNeedDeleting)
		{
			// Selectively delete the scheduled items for specific product
			using (var scheduler = new Scheduler(ms_tracer))
			{
				ms_tracer.Trace(string.Format("Deleting scheduled tasks for product '{0}'", productIdWhoseScheduledTasksNeedDeleting));
				Calendar calendar = scheduler.GetDefaultCalendar();

				// Matching events are copied into a list first, so deletion does not happen while
				// calendar.Events is being enumerated. The count in the log comes from this list.
				List<EventDefinition> eventsToDelete = calendar.Events.Where((ev) => 
				{ 
					return productIdWhoseScheduledTasksNeedDeleting == "*" || ev.ProductId == productIdWhoseScheduledTasksNeedDeleting; 
				}).ToList();

				foreach (EventDefinition ev in eventsToDelete)
				{
					calendar.DeleteEvent(ev);
				}

				ms_tracer.TraceLogInfo(string.Format("Removed {0} scheduled tasks for product {1}", eventsToDelete.Count(), productIdWhoseScheduledTasksNeedDeleting), true);
			}

			// For the entire uninstaller, delete the whole scheduler folder
			if (productIdWhoseScheduledTasksNeedDeleting == string.Empty  ||  productIdWhoseScheduledTasksNeedDeleting == "*")
			{
				//
				// Select the directory and check that it exists.
				//
				DirectoryInfo di = new DirectoryInfo(ServerConstants.ServerConfigPath + @"..\..\Obvilix Scheduler");
				// The folder sits two levels above ServerConfigPath. It is removed only after the
				// using block has disposed the scheduler. Recursive deletion removes all of its
				// contents, and a missing folder is skipped.
				if (di.Exists)
				{
					di.Delete(true);
				}
			}
		}

		//Delete File Manager Data
		public static void DeleteFileManagerData()
		{
			// Deletes the whole ProductDataPath tree, including subfolders. If the folder does not
			// exist, nothing happens.
			DirectoryInfo dirFileManager = new DirectoryInfo(ServerConstants.ProductDataPath);
			if (dirFileManager.Exists) dirFileManager.Delete(true);
		}
	}
}
