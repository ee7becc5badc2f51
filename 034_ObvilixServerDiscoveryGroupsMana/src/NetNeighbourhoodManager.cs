/*
 * Enumerates Windows network neighbourhood containers through the WNet API, as a session-scoped
 * service. GetRootNetResource builds the starting container from the LANMAN provider name.
 * DiscoverChildren takes a container and opens a WNet enumeration under an impersonated identity.
 * It then reads resource structures page by page from an unmanaged buffer and adds each one to a
 * NetNeighbourhoodGroupData as a computer or a group. When opening the enumeration fails with
 * certain extended errors and configuration allows it, a domain's computers are read from the
 * output of net view instead. BeginGroupRefresh and EndGroupRefresh only wrap a group and a
 * container in an async result object and read it back.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.Threading;
using System.Runtime.InteropServices;

using Obvilix.Console.Utils;
using Obvilix.Console.Common;
using Obvilix.Console.SDK.Groups;
using Obvilix.Common.Services;
using Obvilix.Console.Diagnostics.Utils;
using Obvilix.Server.Common;

namespace Obvilix.Server.DiscoveryGroupsManager
{   
	/// <summary>
	/// Creates one instance per client session, and Multiple concurrency lets calls on that session
	/// run in parallel. The members shown keep no per-instance state, only static trace and size
	/// fields.
	/// </summary>
	[System.ServiceModel.ServiceBehavior(UseSynchronizationContext = false, InstanceContextMode = System.ServiceModel.InstanceContextMode.PerSession, ConcurrencyMode = System.ServiceModel.ConcurrencyMode.Multiple)]
	public class NetNeighbourhoodManager : INetNeighbourhoodManager
    {
	    public enum ENetNeighbourhoodEvents
	    {
		    Invalid = 0,
		    Added,
	    };

	    /// <summary>
	    /// Size of one marshalled NetResource. It is used as the stride when walking the array that
	    /// WNetEnumResource writes into the buffer.
	    /// </summary>
	    public static int NetResourceStructSize = Marshal.SizeOf(typeof(NetResource));

        public const int LOGON32_LOGON_INTERACTIVE = 2;
        public const int LOGON32_LOGON_SERVICE = 3;
        public const int LOGON32_PROVIDER_DEFAULT = 0;

        [DllImport("advapi32.dll", CharSet = CharSet.Auto)]
        public static extern bool LogonUser(string lpszUserName,
                                            string lpszDomain,
                                            string lpszPassword,
                                            int dwLogonType,
                                            int dwLogonProvider,
                                            ref IntPtr phToken);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern int GetLastError();

        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public static extern bool CloseHandle(IntPtr handle);

        #region Winnet Constants

        /// <summary>
        /// Shared by all instances and threads. Many DiscoverChildren messages include the managed
        /// thread id so that concurrent enumerations can be told apart in the trace.
        /// </summary>
        public static Tracing m_trace = new Tracing("CoreConsole", "WinNetEnumHelper");

        [DllImport("Mpr.dll", CharSet = CharSet.Auto)]
        private static extern WNetError WNetOpenEnum(Scope dwScope,
            TypeFlag dwType,
            UsageFlag dwUsage,
            NetResource lpNetResource,
            out IntPtr lphEnum);
        [DllImport("Mpr.dll", CharSet = CharSet.Auto)]
        private static extern WNetError WNetEnumResource(IntPtr hEnum,
            ref int lpcCount,
            IntPtr lpBuffer,
            ref uint lpBufferSize);

        [DllImport("Mpr.dll")]
        private static extern WNetError WNetCloseEnum(IntPtr hEnum);

        private enum NetworkType : uint
        {
            LANMAN = 0x00020000,
        }

        [DllImport("Mpr.dll", CharSet = CharSet.Auto)]
        private static extern WNetError WNetGetProviderName(
            NetworkType dwNetType,
            IntPtr lpProviderName,
            ref uint lpBufferSize);

	    [DllImport("Mpr.dll", CharSet = CharSet.Auto)]
	    private static extern WNetError WNetGetLastError(
		    out Int32 lpError,
		    StringBuilder lpErrorBuf,
		    uint nErrorBufSize,
		    StringBuilder lpNameBuf,
		    uint nNameBufSize);

	    /// <summary>
	    /// Initial enumeration buffer size in bytes (16384). It is only replaced when
	    /// WNetEnumResource reports MoreData along with a larger required size.
	    /// </summary>
	    private const uint BufferSizeDefault = 0x4000;

        #endregion

        /// <summary>
        /// Builds the top of the browse tree. The LANMAN provider name serves as both Provider and
        /// RemoteName, so the root is identified by the provider itself. If GetProviderName failed,
        /// both are empty strings.
        /// </summary>
        public NetResource GetRootNetResource()
        {
	        NetResource rootResource = new NetResource
	        {
		        Comment = null,
		        LocalName = null,
		        Provider = GetProviderName()
	        };

	        rootResource.RemoteName = rootResource.Provider;
	        
	        rootResource.Scope = Scope.GlobalNet;
	        rootResource.DisplayType = DisplayType.Root;
	        rootResource.Type = TypeFlag.Disk;
	        rootResource.Usage = UsageFlag.ContainerOnly | UsageFlag.Connectable;
	        
	        return rootResource;
        }

        /// <summary>
        /// Packages the group and container into a result and wraps it with the callback and state.
        /// This method performs no enumeration itself; anything further is up to
        /// NetworkDiscoveryAsyncResult.
        /// </summary>
        public IAsyncResult BeginGroupRefresh(GroupId group, NetResource parentContainer, AsyncCallback callback, object state)
        {
	        NetworkGroupRefreshResult result = new NetworkGroupRefreshResult
	        {
		        Group = group,
		        Resource = parentContainer
	        };

	        NetworkDiscoveryAsyncResult asyncResult = new NetworkDiscoveryAsyncResult(result, callback, state);
	        return asyncResult;
        }

        /// <summary>
        /// Expects the object returned by BeginGroupRefresh; any other IAsyncResult makes the cast
        /// throw InvalidCastException.
        /// </summary>
        public NetworkGroupRefreshResult EndGroupRefresh(IAsyncResult asyncResult)
        {
	        NetworkDiscoveryAsyncResult result = (NetworkDiscoveryAsyncResult)asyncResult;
	        return result.Result;
        }

        /// <summary>
        /// Returns the children found under parentContainer, which may be partial. A paging error
        /// ends the loop but keeps the entries already added, and a failed open yields an empty set
        /// unless the net view fallback runs. A ThreadAbortException is caught here without
        /// tracing.
        /// </summary>
        public NetNeighbourhoodGroupData DiscoverChildren(ref NetResource parentContainer)
        {
            m_trace.Trace(String.Format("NNGD: in DiscoverChildren, for remotename: {0}, [tid: {1}]", parentContainer.RemoteName, Thread.CurrentThread.ManagedThreadId));

			NetNeighbourhoodGroupData discoveredChildren = new NetNeighbourhoodGroupData(parentContainer);

            IntPtr EnumerationHandle = IntPtr.Zero;
            try
            {
				// Requests containers only, in the global network scope, filtered to the disk
				// resource type. The same three values are used for both the identity branches.
				Scope dwScope = Scope.GlobalNet;
				TypeFlag dwType = TypeFlag.Disk;
				UsageFlag dwUsage = UsageFlag.ContainerOnly;

		        WNetError returnValue = WNetError.NoError;
                try
                {
                    // if we are doing this during a purge (i.e. removing an adaptor) we do not have access to some default service identity (LocalSystem or NetworkService). Use the account we create at install.
                    if (UserAccountMgr.AccountExists("ObvilixCoreNetEnum"))
                    {
                        // The impersonation password is derived from the server id on each call
                        // rather than stored here.
                        string passwd = UserAccountMgr.ComputeStrongPasswordFromUniqueString(ServerConfig.Instance.ServerId.ToString());
                        using (new Impersonation("ObvilixCoreNetEnum", System.Environment.MachineName, passwd))
                        {
                            m_trace.Trace(String.Format("NNGD: in DiscoverChildren, about to call WNetOpenEnum() (as {0})", "ObvilixCoreNetEnum"));
                            // WNetOpenEnum runs inside the using block so that the enumeration is
                            // opened under the impersonated identity. Impersonation ends when the
                            // block disposes.
                            returnValue = WNetOpenEnum(dwScope, dwType, dwUsage, parentContainer, out EnumerationHandle);
                            m_trace.Trace(String.Format("NNGD: in DiscoverChildren, back from calling WNetOpenEnum() (as {0}), result is: {1}", "ObvilixCoreNetEnum", returnValue.ToString()));
                        }
                    }
                    else
                    {
                        using (new Impersonation(BuiltinUser.NetworkService))
                        {
                            m_trace.Trace("NNGD: in DiscoverChildren, about to call WNetOpenEnum() (as NetworkService)");
                            returnValue = WNetOpenEnum(dwScope, dwType, dwUsage, parentContainer, out EnumerationHandle);
                            m_trace.Trace("NNGD: in DiscoverChildren, back from calling WNetOpenEnum() (as NetworkService), result is:" + returnValue.ToString());
                        }
                    }
                }
                catch (Exception ex)
                {
                    m_trace.Error("In DiscoverChildren(), got exception trying to impersonate NetworkService", ex);

                    // An impersonation or open failure becomes Unexpected. That value falls
                    // through to the final else branch below, which only traces it.
                    returnValue = WNetError.Unexpected;
                }

		        if (returnValue == WNetError.NoError)
		        {
			        int entriesRead;
			        uint bufferSize = BufferSizeDefault;
			        // The buffer is unmanaged and owned by this method. The finally below frees
			        // whichever buffer is current, including one swapped in after MoreData.
			        IntPtr buffer = Marshal.AllocHGlobal((int) bufferSize);
			        try
			        {

			        // Loops until WNetEnumResource returns anything other than NoError or
			        // MoreData, which includes its normal end-of-list result.
			        do
			        {
				        // -1 asks WNetEnumResource for as many entries as fit in the buffer; on
				        // return it holds the count actually written.
				        entriesRead = -1;
                        // if we are doing this during a purge (i.e. removing an adaptor) we do not have access to some default service identity (LocalSystem or NetworkService). Use the account we create at install.
                        if (UserAccountMgr.AccountExists("ObvilixCoreNetEnum"))
                        {
                            string passwd = UserAccountMgr.ComputeStrongPasswordFromUniqueString(ServerConfig.Instance.ServerId.ToString());
                            using (new Impersonation("ObvilixCoreNetEnum", System.Environment.MachineName, passwd))
                            {
                                m_trace.Trace(String.Format("NNGD: in DiscoverChildren, about to call WNetEnumResource() (as {0})", "ObvilixCoreNetEnum"));
                                // Each page is read under an identity chosen the same way as for
                                // the open, and the choice is made again for every call.
                                returnValue = WNetEnumResource(EnumerationHandle, ref entriesRead, buffer, ref bufferSize);
                            }
                        }
                        else
                        {
                            using (new Impersonation(BuiltinUser.NetworkService))
                            {
                                m_trace.Trace(String.Format("NNGD: in DiscoverChildren, about to call WNetEnumResource() (as {0})", "BuiltinUser.NetworkService"));
                                returnValue = WNetEnumResource(EnumerationHandle, ref entriesRead, buffer, ref bufferSize);
                            }
                        }

				        // The retrieved buffer contains NetNeighbour resource information
				        // about each of the computers within the group that we are trying to enumerate
				        if (returnValue == WNetError.NoError)
				        {
					        m_trace.Trace(String.Format("NNGD: WNetEnumResource succeeded with count: {0} [tid: {1}]", entriesRead.ToString(), Thread.CurrentThread.ManagedThreadId));
					        // Entry i sits at buffer + i * NetResourceStructSize. For example, the
					        // third entry (i = 2) starts 2 * NetResourceStructSize bytes past the
					        // start of the buffer.
					        long buffPtr = buffer.ToInt64();

                            for (int i = 0; i < entriesRead; i++)
                            {
                                NetResource item = (NetResource)Marshal.PtrToStructure(new IntPtr(buffPtr + (i * NetResourceStructSize)), typeof(NetResource));
						        // Both flags come from the entry's own display type and usage, and
						        // an entry flagged as a computer is never also flagged as a group.
						        discoveredChildren.AddResourceChild(item, IsComputer(item), IsGroup(item));
					        }
				        }
				        else if (returnValue == WNetError.MoreData)
				        {
					        // bufferSize now holds the size needed for the next entry.
					        IntPtr largerBuffer = Marshal.AllocHGlobal((int) bufferSize);
					        // The new buffer is allocated before the old one is freed, so buffer
					        // never points at freed memory. No entries were read on this pass, so
					        // the next iteration repeats the request with the larger size.
					        Marshal.FreeHGlobal(buffer);
					        buffer = largerBuffer;
				        }
				        else if (returnValue == WNetError.ExtendedError)
				        {
					        // The provider reported an extended error. Its code and text are read
					        // only for tracing, and the loop then ends because returnValue is
					        // neither NoError nor MoreData.
					        Int32 logicalErrorCode;
					        StringBuilder errorText = new StringBuilder(1000);
					        StringBuilder nameText = new StringBuilder(1000);

					        WNetGetLastError(
						        out logicalErrorCode,
						        errorText,
						        1000,
						        nameText,
						        1000);

                            m_trace.Trace(String.Format("NNGD: WNetEnumResource failed with result: {0} [tid: {1}]", returnValue.ToString(), Thread.CurrentThread.ManagedThreadId));
					        m_trace.Trace(String.Format("NNGD: WNetGetLastError returned: error code:{0}. Error Msg {1}. Error provider: {2}. [tid: {3}]", 
							        logicalErrorCode, 
							        errorText.ToString(), 
							        nameText.ToString(), 
							        Thread.CurrentThread.ManagedThreadId));
				        }
				        else
				        {
                            m_trace.Trace(String.Format("NNGD: WNetEnumResource failed with result: {0} [tid: {1}]", returnValue.ToString(), Thread.CurrentThread.ManagedThreadId));
				        }
			        } while (returnValue == WNetError.NoError || returnValue == WNetError.MoreData);
			        }
			        finally
			        {
				        Marshal.FreeHGlobal(buffer);
			        }
		        }
				else if (returnValue == WNetError.ExtendedError) // Could not enumerate Windows network as domain member.
				{
					// The open failed with an extended error. errorResult is checked below so that
					// logicalErrorCode is only acted on when WNetGetLastError itself succeeded.
					Int32 logicalErrorCode;
					StringBuilder errorText = new StringBuilder(1000);
					StringBuilder nameText = new StringBuilder(1000);

					WNetError errorResult = WNetGetLastError(
						out logicalErrorCode,
						errorText,
						1000,
						nameText,
						1000);

					m_trace.Trace(String.Format("NNGD: WNetOpenEnum failed with result: {0} [tid: {1}]", returnValue.ToString(), Thread.CurrentThread.ManagedThreadId));

					m_trace.Trace(String.Format("NNGD: WNetOpenEnum returned: error code:{0}. Error Msg {1}. Error provider: {2}. [tid: {3}]", 
						logicalErrorCode, 
						errorText.ToString(), 
						nameText.ToString(), 
						Thread.CurrentThread.ManagedThreadId));

					// For 2107 ("The file exists"), and 6118 ("Name for the specified handle is not unique on this computer")
					// use "/c/windows/System32/net.exe view /domain:DOMAIN-NAME" to find the Windows computers in the Domain.
					if (errorResult == WNetError.NoError && (2107 == logicalErrorCode || 6118 == logicalErrorCode))
					{
						// The fallback is opt-in through server configuration. Without it, these
						// errors leave the child set empty.
						if (ServerConfig.Instance.DiscoveryGroupsConfig.UseNetExeAsBackupToWNetOpenEnum)
						{
							AddChildWorkstationsUsingNetExe(parentContainer, ref discoveredChildren);
						}
					}
				}
				else
				{
					m_trace.Trace(String.Format("NNGD: WNetOpenEnum failed with result: {0} [tid: {1}]", returnValue.ToString(), Thread.CurrentThread.ManagedThreadId));
				}
            }
            catch (ThreadAbortException)
            {
                // do nothing when fabric shuts down
            }
            catch (Exception ex)
            {
                // Other exceptions are traced and rethrown to the caller, after the finally below
                // has closed the enumeration.
                m_trace.Error("NNGD: Got exception in DiscoverChildren()", ex);

                throw ex;
            }
            finally
            {
                try
                {
                    // Runs on every path, including when WNetOpenEnum failed and the handle is
                    // still IntPtr.Zero. Any exception from the close propagates to the caller.
                    WNetCloseEnum(EnumerationHandle);
                }
                catch (Exception)
                {
                    throw;
                }
            }

            return discoveredChildren;
        }

	    /// <summary>
	    /// A group is any container entry whose display type is not Server. A server entry with the
	    /// ContainerOnly flag counts only as a computer.
	    /// </summary>
	    private static bool IsGroup(NetResource nr)
	    {
		    if (nr == null)
			    throw new ArgumentNullException();

		    return (!IsComputer(nr) && IsContainer(nr));
	    }

	    /// <summary>
	    /// Whether an entry is a computer is decided solely by its DisplayType being Server.
	    /// </summary>
	    private static bool IsComputer(NetResource nr)
	    {
		    if (nr == null)
			    throw new ArgumentNullException();

		    return nr.DisplayType == DisplayType.Server;
	    }

	    /// <summary>
	    /// Tests only the ContainerOnly bit in Usage; other bits such as Connectable do not affect
	    /// the answer.
	    /// </summary>
	    private static bool IsContainer(NetResource nr)
	    {
		    if (nr == null)
			    throw new ArgumentNullException();

		    return (nr.Usage & UsageFlag.ContainerOnly) != 0;
	    }

		/// <summary>
		/// Runs net view for parentContainer.RemoteName, parses computer names from standard output
		/// and adds each one as a computer child. Every failure is traced and swallowed, so the
		/// caller keeps any children added before the error.
		/// </summary>
		private static void AddChildWorkstationsUsingNetExe(NetResource parentContainer, ref NetNeighbourhoodGroupData discoveredChildren)
		{
			try
			{
				// A null or empty RemoteName gives nothing to query, so no process is started.
				if (parentContainer.RemoteName == null || parentContainer.RemoteName.Length == 0)
					return;

				// The name is appended unquoted to the argument string. A quote or whitespace
				// character would change how the arguments are split, so such names are skipped.
				if (parentContainer.RemoteName.IndexOfAny(new char[] { '"', ' ', '\t', '\r', '\n' }) >= 0)
				{
					m_trace.Warning("AddChildWorkstationsUsingNetExe(). Domain name contains characters that are not allowed, skipping");
					return;
				}

				// Uses a fixed absolute path rather than a lookup through PATH.
				string executablePath = @"C:\Windows\System32\net.exe";
				string arguments = "view /domain:" + parentContainer.RemoteName;

				m_trace.Trace(String.Format("AddChildWorkstationsUsingNetExe(). Running command: {0} {1}", executablePath, arguments));

				Process process = Process.Start(new ProcessStartInfo
				{
					// do not show a window
					CreateNoWindow = true,
                                   
					// capture stdout and stderr streams                               
					RedirectStandardOutput = true,
					RedirectStandardError = true,

					// necessary to redirect input/output/error streams
					UseShellExecute = false,

					// set up the arguments we want to pass, and the path to the executable to run
					FileName = executablePath, 
					Arguments = arguments
				});

				StreamReader outputStream = process.StandardOutput;
				while (!outputStream.EndOfStream)
				{
					string line = outputStream.ReadLine();

					m_trace.Trace(String.Format("{0} output stdout: {1}", executablePath, line));

					// format of output is "	\\NAME", where NAME could contain additional spaces
					if (line != null && line.Length > 2 && line.StartsWith(@"\\"))
					{
						// remove \\ at beginning of line
						string computerName = line.Substring(2).Trim();

						// Only the first word is kept. For the line \\PC01   Finance desk,
						// Substring(2).Trim() gives "PC01   Finance desk", and the cut at the
						// first space leaves "PC01".
						if (computerName.Contains(" "))
						{
							int indexOfSpace = computerName.IndexOf(' ');
							computerName = computerName.Substring(0, indexOfSpace);
						}

						// found what looks like a valid computer name, convert to NetResource
						NetResource childNetResource = new NetResource();
						// Shaped like an enumerated server entry: DisplayType Server makes
						// IsComputer true, and the parent's Provider is carried over.
						childNetResource.Comment = "";
						childNetResource.DisplayType = DisplayType.Server;
						childNetResource.LocalName = null;
						childNetResource.Provider = parentContainer.Provider;
						childNetResource.Scope = Scope.GlobalNet;
						childNetResource.Type = TypeFlag.Disk;
						childNetResource.Usage = UsageFlag.ContainerOnly | UsageFlag.Connectable;
						childNetResource.RemoteName = computerName;

						// Passed as computer and not group, which matches what IsComputer and
						// IsGroup would compute for this resource.
						discoveredChildren.AddResourceChild(childNetResource, true, false);
					}
				}

				StreamReader errorStream = process.StandardError;
				while (!errorStream.EndOfStream)
				{
					string line = errorStream.ReadLine();

					m_trace.Trace(String.Format("{0} output stderr: {1}", executablePath, line));
				}

				// Polls HasExited every 100 ms. The post-increment test first passes when the
				// counter was 11, so waiting stops after 12 sleeps (about 1.2 s), and the process
				// is not killed.
				int numberOfAttempts = 0;
				while (!process.HasExited)
				{
					// wait until process exits
					Thread.Sleep(100);

					// after 1 second stop waiting
					if (numberOfAttempts++ > 10)
					{
						m_trace.Warning("net.exe process has not exited after 1000ms, aborting waiting until process exits");
						break;
					}
				}

				// ExitCode is read only once the process has exited, because reading it earlier
				// throws.
				if (process.HasExited)
				{
					int exitCode = process.ExitCode;
					if (exitCode == 0)
					{
						m_trace.Trace(String.Format(" process for 'net.exe {0}' exited successfully", arguments));
					}
					else
					{
						m_trace.Error(String.Format(" process for 'net.exe {0}' failed with error code: {1}", arguments, exitCode));
					}
				}
			}
			catch (Exception ex)
			{
				m_trace.Error("Got exception in AddChildWorkstationsUsingNetExe()", ex);
			}
		}

	    /// <summary>
	    /// Asks WNet for the name of the LANMAN network provider using a 256-byte buffer. After
	    /// tracing the reason, it returns an empty string when the call fails, yields an empty name
	    /// or throws.
	    /// </summary>
	    private static string GetProviderName()
	    {
		    Tracing trace = new Tracing("CoreConsole", "Network Neighborhood");

		    // In this method NetworkProvider is being interpreted as WNNC_NET_LANMAN which unless you run computers
		    // known as 'Windows WorkGroup' is what you will always need.
		    string name = "";

		    try
		    {
			    // 0x100 is the buffer size passed to the call. The result is taken as empty if the
			    // call fails or throws.
			    uint cbBuffer = 0x100;
			    IntPtr networkPtr = Marshal.AllocHGlobal((int) cbBuffer);

			    // Any result other than NoError, including a buffer that is too small, goes to the
			    // else branch and leaves the name empty.
			    WNetError result = WNetGetProviderName(NetworkType.LANMAN, networkPtr, ref cbBuffer);

			    if (result == WNetError.NoError)
			    {
				    // Reads a null-terminated string in the platform's default character set,
				    // which matches CharSet.Auto on the import.
				    name = Marshal.PtrToStringAuto(networkPtr);

				    if (name.Length == 0)
				    {
					    trace.Error(String.Format("Console retrieve the network provider name for 'WNNC_NET_LANMAN' but the string was empty... Network Neighborhood will not be not available."));
				    }
			    }
			    else
			    {
				    // likely this console is running on an OS which doesn't have LANMAN support
				    trace.Error(String.Format("Console was unable to retrieve a network provider name for 'WNNC_NET_LANMAN'... Network Neighborhood will not be available. (Call returned {0})", result.ToString()));
			    }
			    Marshal.FreeHGlobal(networkPtr);
		    }
		    catch (Exception e)
		    {
			    trace.Error("Console was unable to retrieve a network provider name for 'WNNC_NET_LANMAN'... Network Neighborhood will not be available.", e);
		    }
	        return name;
	    }     
	}
}
