/*
 * Installs queued .exe and .msi files through a WCF service while two Windows services are kept
 * stopped. Main requires two arguments, a source directory and an error directory. UpdateManager
 * lists the installers under a named mutex and, if there are any, hosts one UpdateManagerServer
 * instance and checks it every second. A remote client drives the installs through the contract.
 * Each launch raises OnInstallLaunched, which stops the services, and reading a finished product's
 * status deletes its installer or moves it to the error directory. When no listed installer file
 * remains, the services are restarted and the host is closed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading;
using System.Diagnostics;

using System.ServiceModel;

using Obvilix.Console.Common;
using Obvilix.Server.Core;
using Obvilix.Common.Services;
using Obvilix.Common.ServiceInfrastructure;

namespace Obvilix.Server.UpdateManager
{
	class Program
	{
		#region Private Data Members
		private static Tracing m_tracer = new Tracing( "CoreServer", "UpdateManager" );
		#endregion

		#region Enums

		/// <summary>
		/// Returned by Main as the process exit code: zero for success and a negative value for
		/// each failure.
		/// </summary>
		public enum ReturnCodes
		{
			OK = 0,
			Error_MissingArguments = -1,
			Error_NullArguments = -2,
			Error_EmptyArguments = -3,
			Error_SourceDirectoryDidNotExist = -4,
			Error_CouldNotCreateErrorDirectory = -5,
			Error_CouldNotAcquireMutex = -6,
			Error_CouldNotStopCoreService = -7,
			Error_CouldNotStartCoreService = -8,
			Error_CouldNotInstallOneOrMoreFiles = -9,
		};

		#endregion
		#region Validation

		/// <summary>
		/// Requires exactly two arguments, none null or empty; for example, args {"C:\\in", ""}
		/// gives Error_EmptyArguments. The scan stops at the first bad argument, so only that
		/// argument's kind is reported.
		/// </summary>
		private static ReturnCodes ValidateArgs( string[] args )
		{
			ReturnCodes ret = ReturnCodes.OK;

			if ( 2 != args.Length )
			{
				m_tracer.Error( "UpdateManager was called with invalid arguments" );
				return ReturnCodes.Error_MissingArguments;
			}

			foreach ( string arg in args )
			{
				if ( string.IsNullOrEmpty( arg ) )
				{
					ret = ( null == arg ) ? ReturnCodes.Error_NullArguments : ReturnCodes.Error_EmptyArguments;
					m_tracer.Error( "UpdateManager was called with null/empty arguments." );
					break;
				}
			}

			return ret;
		}

		/// <summary>
		/// WaitOne blocks with no timeout. An AbandonedMutexException still gives this thread
		/// ownership, so it is traced as a warning and counted as OK. Only other exceptions return
		/// Error_CouldNotAcquireMutex.
		/// </summary>
		public static ReturnCodes WaitMutex( Mutex m )
		{
			m_tracer.Trace( "Waiting for update manager mutex." );

			try
			{
				m.WaitOne();
				m_tracer.Trace( "Acquired update manager mutex." );
			}
			catch ( AbandonedMutexException e )
			{
				m_tracer.Warning( "Obvilix Core Update Manager acquired an abandoned mutex.  It is probable that the Core Server or the Update Manager stopped unexpectedly during a previous operation.", e );
			}
			catch ( Exception e )
			{
				m_tracer.Error( "Obvilix Core Update Manager encountered an exception while acquiring a necessary mutex.", e );
				return ReturnCodes.Error_CouldNotAcquireMutex;
			}

			return ReturnCodes.OK;
		}

		/// <summary>
		/// Must run on the thread that acquired the mutex, because Mutex ownership belongs to a
		/// thread.
		/// </summary>
		public static void ReleaseMutex( Mutex m )
		{
			m_tracer.Trace( "Releasing update manager mutex." );
			m.ReleaseMutex();
		}

		#endregion

		/// <summary>
		/// Once validation passes, r stays OK, so the exit code reflects only the argument checks.
		/// Failures during the update are traced, and the process still returns 0.
		/// </summary>
		private static int Main( string[] args )
		{
			m_tracer.Trace( "UpdateManager started." );
			ReturnCodes r = ValidateArgs( args );
			if ( ReturnCodes.OK != r )
			{
				return (int)r;
			}

			// The first argument is the directory holding the installers.
			string sourceDirectory = args[ 0 ];

			// The second is the error directory.
			string errorDirectory = args[ 1 ];

			// Basically this program is just going to find all the available installers.
			// It will register them with the WCF object.
			// The WCF object will report them to the remote service.
			// The WCF object will start the installation process.
			// As soon as any installer is launched it will stop our services.
			// When we have been informed of the "end" of the installation process, we start them again.

			try
			{
				UpdateManager manager = new UpdateManager( sourceDirectory, errorDirectory );
				manager.Execute();

			}
			catch ( Exception ex)
			{
				m_tracer.Error( "Unhandled exception in UpdateManager, some products may not be installed", ex );
			}

			m_tracer.Trace( "UpdateManager completed." );
			return (int)r;
		}


	}

	/// <summary>
	/// Finds the installers and runs the WCF host for as long as any of them remains in the source
	/// directory.
	/// </summary>
	class UpdateManager
	{
		private static Tracing m_tracer = new Tracing( "CoreServer", "UpdateManager" );
		/// <summary>
		/// Interval between checks of InstallComplete in RunWcfService.
		/// </summary>
		private static TimeSpan InstallCompletePollTime { get { return TimeSpan.FromSeconds( 1 ); } }

		private string SourceDirectory { get; set; }
		private string ErrorDirectory { get; set; }

		public UpdateManager( string sourceDirectory, string errorDirectory )
		{
			SourceDirectory = sourceDirectory;
			ErrorDirectory = errorDirectory;
		}

		public void Execute()
		{
			m_tracer.Trace( "Execute called with src = \"" + SourceDirectory + "\", error = \"" + ErrorDirectory + "\"" );
			List<string> filesToInstall = GetLoadinInstallers();
			m_tracer.Trace( string.Format( "Found {0} files to install", filesToInstall.Count ) );

			// With no installers, no host is opened and the services are left untouched.
			if ( filesToInstall.Any() )
			{
				m_tracer.Trace( "Found installers, launching WCF service" );
				UpdateManagerServer service = new UpdateManagerServer( filesToInstall, ErrorDirectory );
				RunWcfService( service );
			}
			else
			{
				// I guess this is okay.  It's possible that someone called it.  Seems unlikely but let's not error on it.
				m_tracer.Trace( "No files to install so I'm going to shutdown" );
			}
		}

		/// <summary>
		/// The host serves the given instance, so client calls and the polling loop here share one
		/// ProductInstalls dictionary.
		/// </summary>
		private void RunWcfService( UpdateManagerServer service )
		{
			ServiceHost host = new WcfServiceFactory().MakeServiceHost<IUpdateManagerContract>( "UpdateManager.svc", service );
			host.Open();

			// Runs on every launch, on the thread handling the client's InstallProduct call,
			// before the installer starts. StopCoreService skips a service that is already stopped
			// or stopping, so a repeat launch costs only a status check.
			Action callback = () =>
				{
					// We're stopping the services so that we don't get event messages for 'our' products while updating.
					StopCoreService( "CaldeTix" );
					StopCoreService( "Obvilix Core 3 Event Receiver" );
				};

			service.OnInstallLaunched += callback;

			// Ends only when every listed installer file has left the source directory. That
			// happens when a client reads a finished product's status through GetInstallStatus. A
			// file that cannot be deleted or moved keeps this loop running.
			while ( !service.InstallComplete )
			{
				Thread.Sleep( InstallCompletePollTime );
			}

			// Restarts the services in the reverse of the stop order, then closes the host.
			StartCoreService( "Obvilix Core 3 Event Receiver" );
			StartCoreService( "CaldeTix" );

			host.Close();

		}

		private List<string> GetLoadinInstallers()
		{
			List<string> list = new List<string>();

			// The mutex is named, so it is system-wide, and the listing waits while any process
			// holding the same name owns it. It is held only for the listing, not during the
			// installs.
			using ( var m = new Mutex( false, "Obvilix.Server.Common.UpdateManagerMutex" ) )
			{
				try
				{
					// A failed wait is traced, but the listing still proceeds.
					if ( Program.ReturnCodes.OK != Program.WaitMutex( m ) )
					{
						m_tracer.Error( "Could not get update manager mutex." );
					}

					// The paths are sorted as full-path text, so products are listed by name
					// within the directory.
					list = GetFiles( SourceDirectory, "*.exe,*.msi" );
					list.Sort();
				}
				catch ( Exception ex )
				{
					// Any exception here leaves the list empty, so Execute finds nothing to
					// install.
					m_tracer.Trace( "Exception reading files in auto install directory.", ex );
				}
				finally
				{
					Program.ReleaseMutex( m );
				}
			}

			return list;
		}

		/// <summary>
		/// Splits the comma-separated patterns and joins the top-level matches for each one. For
		/// example, "*.exe,*.msi" yields all .exe paths followed by all .msi paths, before the
		/// caller sorts them.
		/// </summary>
		private List<string> GetFiles( string path, string searchPatterns )
		{
			return searchPatterns.Split( new[] { ',' }, StringSplitOptions.RemoveEmptyEntries ).SelectMany( x => Directory.GetFiles( path, x.Trim() ) ).ToList();
		}

		/// <summary>
		/// If the service is neither Stopped nor StopPending, it is stopped and waited on with no
		/// time limit until it reports Stopped. Exceptions, such as one for an unknown service
		/// name, are traced and swallowed.
		/// </summary>
		private void StopCoreService( string serviceName )
		{
			try
			{
				var svc = new System.ServiceProcess.ServiceController( serviceName );

				m_tracer.Trace( string.Format( "{0} service status is currently: {1}", serviceName, svc.Status ) );

				if ( !svc.Status.Equals( System.ServiceProcess.ServiceControllerStatus.Stopped ) &&
					!svc.Status.Equals( System.ServiceProcess.ServiceControllerStatus.StopPending ) )
				{
					// Stop the service
					m_tracer.Trace( string.Format( "Stopping service {0}...", serviceName ) );
					svc.Stop();

					svc.WaitForStatus( System.ServiceProcess.ServiceControllerStatus.Stopped );
					m_tracer.Trace( string.Format( "{0} service really stopped...", serviceName ) );
				}

				// Refresh to make sure the service is stopped
				svc.Refresh();

				m_tracer.Trace( string.Format( "{0} service status is now set to: {1}", serviceName, svc.Status ) );

			}
			catch ( Exception ex )
			{
				m_tracer.Error( string.Format( "Obvilix Core Update Manager encountered an exception while stopping {0}.", serviceName ), ex );
			}
		}

		/// <summary>
		/// Starts the service only if it is Stopped or StopPending. If the 30-second wait for
		/// Running times out, it throws System.ServiceProcess.TimeoutException, which the catch
		/// traces.
		/// </summary>
		private void StartCoreService( string serviceName )
		{
			try
			{
				var svc = new System.ServiceProcess.ServiceController( serviceName );

				m_tracer.Trace( string.Format( "{0} service status is currently: {1}", serviceName, svc.Status ) );

				if ( svc.Status.Equals( System.ServiceProcess.ServiceControllerStatus.Stopped ) ||
					svc.Status.Equals( System.ServiceProcess.ServiceControllerStatus.StopPending ) )
				{
					// Start the service
					m_tracer.Trace( string.Format( "Starting {0} service...", serviceName ) );
					svc.Start();

					// A service that fails during startup ends Stopped, so the wait is bounded.
					svc.WaitForStatus( System.ServiceProcess.ServiceControllerStatus.Running, TimeSpan.FromSeconds( 30 ) );
					m_tracer.Trace( string.Format( "{0} service is started.", serviceName ) );

				}

				// Refresh to make sure the service is started
				svc.Refresh();

				m_tracer.Trace( string.Format( "{0} service status is now set to: {1}", serviceName, svc.Status ) );
			}
			catch ( Exception ex )
			{
				m_tracer.Error( string.Format( "Obvilix Core Update Manager encountered an exception while starting {0}", serviceName ), ex );
			}
		}

		
	}

	/// <summary>
	/// Single instance with Multiple concurrency: the one object passed to the host serves all
	/// clients. Its calls may run at the same time as each other, as the polling thread and as
	/// process Exited handlers, and all of them touch ProductInstalls.
	/// </summary>
	[ServiceBehavior( InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple )]
	class UpdateManagerServer : IUpdateManagerContract
	{

		private Tracing Tracer { get; set; }
		private Dictionary<UpdateManagerProduct, InstallationStatus> ProductInstalls { get; set; }
		private string ErrorPath { get; set; }
		/// <summary>
		/// True once no product's file exists. For example, with two products, deleting one
		/// installer after success still leaves the other file, so this stays false until that file
		/// is also deleted or moved. An empty dictionary gives true at once.
		/// </summary>
		public bool InstallComplete
		{
			get
			{
				foreach ( var product in ProductInstalls.Keys )
				{
					if ( File.Exists( product.Filepath ) )
					{
						return false;
					}
				}

				return true;
			}
		}
		public event Action OnInstallLaunched;

		/// <summary>
		/// Products whose file is missing at construction are dropped, and each kept product starts
		/// as Ready.
		/// </summary>
		public UpdateManagerServer( IEnumerable<string> filesToInstall, string errorPath )
		{
			ErrorPath = errorPath;
			Tracer = new Tracing( "CoreServer", "UpdateManagerServer" );
			ProductInstalls = new Dictionary<UpdateManagerProduct, InstallationStatus>();

			var installs = filesToInstall
				.Select( filepath => new { filepath = filepath, product = BuildProduct( filepath ) } )
				.Where( m => m.product != null )
				.Select( m => m.product );

			foreach ( var product in installs )
			{
				ProductInstalls[ product ] = InstallationStatus.Ready;
			}
		}

		public List<UpdateManagerProduct> GetProducts()
		{
			return ProductInstalls.Select( product => product.Key ).ToList();
		}

		/// <summary>
		/// Only a product that is currently Installing is refused; any other status relaunches it.
		/// GetInstallStatus cleans up first, so a product already at Success or Error normally has
		/// had its file deleted or moved, and LaunchInstall then sets it to Error.
		/// </summary>
		public void InstallProduct( UpdateManagerProduct product )
		{
			var status = GetInstallStatus( product );
			if ( status == InstallationStatus.Installing )
			{
				throw new InvalidOperationException( string.Format( "{0} is already installing", product.Name ) );
			}

			LaunchInstall( product );
		}

		/// <summary>
		/// The product is found by UpdateManagerProduct equality, so a copy sent by a client finds
		/// its entry only if that equality matches it. An unknown product throws ArgumentException.
		/// Reading a Success or Error status also deletes or moves the installer file.
		/// </summary>
		public InstallationStatus GetInstallStatus( UpdateManagerProduct product )
		{
			InstallationStatus status;
			if ( !ProductInstalls.TryGetValue( product, out status ) )
			{
				throw new ArgumentException( string.Format( "Product does not exist ({0})", product.Name ) );
			}

			TryCleanupFile( product, status );

			return status;
		}

		/// <summary>
		/// Returns null for a missing file, which the constructor drops. Null version fields fall
		/// back to the path for Name and to an empty string for Version.
		/// </summary>
		private UpdateManagerProduct BuildProduct( string filepath )
		{
			if ( !new FileInfo( filepath ).Exists )
			{
				Tracer.Trace( "Cannot create installer from non-existent file: " + filepath );
				return null;
			}

			FileVersionInfo info = FileVersionInfo.GetVersionInfo( filepath );
			return new UpdateManagerProduct
			{
				// Apparently there is no way to read MSI file descriptions...
				Name = info.ProductName ?? filepath,
				Version = info.FileVersion ?? string.Empty,
				Filepath = filepath,
			};
		}

		/// <summary>
		/// The extension picks the silent command line: /qn gives no UI, and REBOOT=ReallySuppress
		/// suppresses restarts. The .exe form passes the same options inside the quoted /v
		/// argument. Any other extension leaves the status unchanged.
		/// </summary>
		private void LaunchInstall( UpdateManagerProduct product )
		{
			if ( !File.Exists( product.Filepath ) )
			{
				ProductInstalls[ product ] = InstallationStatus.Error;
				Tracer.Trace( string.Format( "File does not exist for product {0}, strange.", product.Name ) );
				return;
			}

			string ext = Path.GetExtension( product.Filepath );
			if ( ext.Equals( ".msi", StringComparison.OrdinalIgnoreCase ) )
			{
				RunFile( product, "/qn REBOOT=ReallySuppress" );
			}
			else if ( ext.Equals( ".exe", StringComparison.OrdinalIgnoreCase ) )
			{
				RunFile( product, "/s /v\"/qn REBOOT=ReallySuppress\"" );
			}
			else
			{
				Tracer.Trace( "Skipping: " + product.Filepath + "; wrong file extension" );
			}

		}

		/// <summary>
		/// The order matters: listeners stop the services before the status becomes Installing and
		/// the process starts. The Exited handler runs on a thread-pool thread when the installer
		/// ends and stores the mapped status. A failure to start sets Error.
		/// </summary>
		private void RunFile( UpdateManagerProduct product, string arguments )
		{
			string path = product.Filepath;
			Tracer.Trace( "Spawning: " + path + " " + arguments );
			try
			{
				var childProcess = new Process();
				childProcess.StartInfo.FileName = path;
				childProcess.StartInfo.Arguments = arguments;
				childProcess.StartInfo.CreateNoWindow = true;
				childProcess.EnableRaisingEvents = true;
				childProcess.Exited += ( sender, args ) =>
				{
					Tracer.Trace( string.Format( "Child process ({0}) completed.", product.Name ) );

					// Check value of exit code; the status decides later whether the installer
					// is deleted or moved to the error directory.
					InstallationStatus status = TransformChildExitCode( childProcess );
					ProductInstalls[ product ] = status;
				};

				var cb = OnInstallLaunched;
				if ( null != cb )
				{
					Tracer.Trace( "Notifying of OnInstallLaunched" );
					cb();
				}

				ProductInstalls[ product ] = InstallationStatus.Installing;

				childProcess.Start();
			}
			catch ( Exception ex )
			{
				Tracer.Error( "Exception while spawning process.", ex );
				ProductInstalls[ product ] = InstallationStatus.Error;
			}
		}

		/// <summary>
		/// Exit codes 1641, 3010 and 3011 mean the install succeeded but a restart is pending or
		/// has begun, so they count as Success. 1618 and every other nonzero code count as Error.
		/// </summary>
		private InstallationStatus TransformChildExitCode( Process process )
		{
			switch ( process.ExitCode )
			{
				// Success
				case 0:
					Tracer.Trace( "Installation completed sucessfully with ExitCode: " + process.ExitCode.ToString() );
					return InstallationStatus.Success;
				// ERROR_SUCCESS_REBOOT_INITIATED
				case 1641:
				// ERROR_SUCCESS_REBOOT_REQUIRED
				case 3010:
				// ERROR_SUCCESS_REBOOT_STILL_REQUIRED
				case 3011:
					Tracer.Warning( "Installation completed sucessfully with ExitCode: " + process.ExitCode.ToString() );
					return InstallationStatus.Success;
				// ERROR_INSTALL_ALREADY_RUNNING
				case 1618:
				default:
					Tracer.Error( "Installation failed with ExitCode: " + process.ExitCode.ToString() );
					return InstallationStatus.Error;
			}
		}

		/// <summary>
		/// Ready and Installing leave the file in place. A failure here is traced and the file
		/// stays, which keeps InstallComplete false.
		/// </summary>
		private void TryCleanupFile( UpdateManagerProduct product, InstallationStatus result )
		{
			try
			{
				if ( InstallationStatus.Success == result )
				{

					File.Delete( product.Filepath );
				}
				else if ( InstallationStatus.Error == result )
				{
					FileInfo file = new FileInfo( product.Filepath );
					string newFilePath = Path.Combine( ErrorPath, file.Name );
					// File.Move throws if a file of that name is already in the error directory,
					// so an earlier failed installer of that name is replaced.
					File.Delete( newFilePath );
					File.Move( product.Filepath, newFilePath );
				}
			}
			catch ( Exception ex )
			{
				string message = string.Format( "Could not clean up installer for {0}, please remove the file {1} manually", product.Name, product.Filepath );
				Tracer.Error( message, ex );
			}
		}
	}
}
