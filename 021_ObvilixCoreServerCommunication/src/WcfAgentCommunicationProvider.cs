/*
 * Lets the server talk to workstation agents: it invokes remote methods, pushes and deletes files,
 * and starts processes, each through a channel built on a per-workstation session. Every operation
 * calls CreateChannel, which takes a session from the Sessions dictionary under a lock and
 * replaces it when the connection address has changed. Sessions are built with a certificate that
 * is loaded lazily from the provider state once the server's default certificate is configured. A
 * config subscription disposes all sessions and drops the cached certificate when the configured
 * thumbprint or name stops matching, so the next call builds fresh sessions. InvokeRemoteMethod
 * splits a qualified service name and sends one special name to a handler that turns
 * name/type/value triplets into typed service calls; every other name goes to a WMI bridge.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.IO;
using Obvilix.Console.SDK;
using Obvilix.Console.Common;
using System.Security.Cryptography;
using Obvilix.Core;
using Obvilix.CoreWorkstation;
using System.ServiceModel;
using System.Threading;
using System.Linq;
using Obvilix.Server.Common;

namespace Obvilix.CoreServer.Communication
{
    /// <summary>
    /// Owns the session cache and the certificate subscription, so it must be disposed to release
    /// both.
    /// </summary>
    public class WcfAgentCommunicationProvider : Disposable, INetworkCommunication
    {
        /// <summary>
        /// Cached certificate handed to new sessions. It stays null until TryInitializeCertificate
        /// builds it, and OnCertificateChanged sets it back to null when the configuration no
        /// longer matches.
        /// </summary>
        Obvilix.CoreWorkstation.ObvilixCertificate m_Certificate;
        /// <summary>
        /// Zero means success. It is the code of every success result built here, and it is also
        /// what a CREATEPROCESS return value is compared against.
        /// </summary>
        const int HRSuccess = 0;

        const string ReturnValueString = "ReturnValue";

        #region Members

        private Tracing Tracer
        {
            get;
            set;
        }

        /// <summary>
        /// Each read first tries the lazy load, so it can still return null while no default
        /// certificate is configured; sessions created at that point receive null.
        /// </summary>
        private ObvilixCertificate Certificate
        {
            get
            {
                TryInitializeCertificate();
                return m_Certificate;
            }
        }
        
        /// <summary>
        /// The lock object is the Sessions dictionary itself. Sessions is only assigned in the
        /// constructor, so GetWorkstationSession and ClearSessions always lock the same instance.
        /// </summary>
        private object SyncObject
        {
            get { return Sessions; }
        }

        /// <summary>
        /// Holds one live session per workstation id. Read and written only inside lock
        /// (SyncObject).
        /// </summary>
        private Dictionary<WorkstationId, WorkstationSession> Sessions
        {
            get;
            set;
        }

        /// <summary>
        /// Keys have the form "workstation:filepath"; MapFile writes entries and RetrieveFile reads
        /// them.
        /// </summary>
        private Dictionary<String, FileId> FileMap
        {
            get;
            set;
        }

        /// <summary>
        /// Supplies the Core object passed to every session and the certificate source used by
        /// TryInitializeCertificate.
        /// </summary>
        private ICommunicationProviderState State
        {
            get;
            set;
        }

        #endregion


        #region Initialization

        /// <summary>
        /// The subscription made here is removed in ManagedDispose; without that, the config would
        /// keep calling into a disposed provider.
        /// </summary>
        public WcfAgentCommunicationProvider(ICommunicationProviderState state)
        {
            Tracer = new Tracing("CoreServer", "Communication");
            Sessions = new Dictionary<WorkstationId, WorkstationSession>();
            FileMap = new Dictionary<String,FileId>();
            State = state;

            ServerConfig.Subscribe(EWatchableServerProperties.DefaultCertificate, OnCertificateChanged);
        }

        /// <summary>
        /// Sessions are disposed first, then the certificate callback is removed, then the base
        /// class finishes disposal.
        /// </summary>
        protected override void ManagedDispose()
        {
            ClearSessions();

            ServerConfig.Unsubscribe(EWatchableServerProperties.DefaultCertificate, OnCertificateChanged);
            base.ManagedDispose();
        }

        #endregion

        #region Public Methods       

        /// <summary>
        /// The special-name test trims the name and lowercases both sides, so surrounding spaces
        /// and letter case do not affect which path is taken.
        /// </summary>
        public CommunicationResult InvokeRemoteMethod(WorkstationId targetWorkstation, ConnectionInfo cInfo, string serviceName, string methodName, object[] inputParams, out object[] outputParams)
        {
            Tracer.Trace(string.Format(@"Invoking \\{0}\{1}.{2}", targetWorkstation, serviceName, methodName));

            CommunicationResult result;

            // *Special invocation for Product Updater, in v5 plugins, it would not use the normal invocation path 
            // which is designed for WMI invocations.
            if (serviceName.Trim().ToLower().Equals("root\\Obvilix|ProductUpdater_2|".ToLower()))
            {
                // For the special name, only the part after the first "|" is kept, and the handler
                // receives it purely for its error messages.
                string productUpdaterServiceName = GetServiceName(serviceName);
                result = HandleProductUpdaterInvocation(targetWorkstation, cInfo, productUpdaterServiceName, methodName, inputParams, out outputParams);
                return result;
            }
            else
            {
                // Splits at the first "|" or else at the first ":". Example: "root\x:Cls" gives
                // namespace "root\x" and class "Cls". A name with neither separator is passed
                // whole as both parts.
                string namespaceName = GetNamespaceName(serviceName);
                string serviceNameSuffix = GetServiceName(serviceName);

                result = HandleWmiInvocation(targetWorkstation, cInfo, namespaceName, serviceNameSuffix, methodName, inputParams, out outputParams);
                return result;
            }


        }

        /// <summary>
        /// Always throws, so callers have to read the name/type/value triplets of outputParams
        /// themselves.
        /// </summary>
        public object RetrieveParamValue(object[] outParams, string sParamName)
        {
            throw new NotSupportedException();
        }

        #endregion

        /// <summary>
        /// Calls SendFileInternal up to three times and stops at the first successful result. A
        /// failed result is simply retried, and after three failed results the last one is
        /// returned. Exceptions are traced and retried, except on the third attempt, where they
        /// propagate. That includes the endpoint and web errors that SendFileInternal rethrows.
        /// </summary>
        public CommunicationResult SendFile(WorkstationId targetWorkstation, ConnectionInfo cInfo, string fullPathAndFilenameOfFileToPush, bool unused, EObvilixDataLocation locCode, out string assignedFullPathToFile)
	    {
            assignedFullPathToFile = string.Empty;
            int maxAttempts = 3;
            int currentAttempt = 0;
            CommunicationResult retVal = new WcfAgentCommunicationResult(HRSuccess);
            for (currentAttempt = 0; currentAttempt < maxAttempts; currentAttempt++)
            {
                try
                {
                    Tracer.Trace("Before SendFileInternal(). Attempt: " + currentAttempt.ToString());
                    // If SendFileInternal throws, retVal keeps this success value. That attempt
                    // then either continues the loop or rethrows, so a throwing attempt never
                    // returns it.
                    retVal = new WcfAgentCommunicationResult(HRSuccess);
                    retVal = SendFileInternal(targetWorkstation, cInfo, fullPathAndFilenameOfFileToPush, unused, locCode, out assignedFullPathToFile);
                    if (retVal.Succeeded)
                    {
                        break;
                    }
                }
                catch (Exception e)
                {
                    Tracer.Trace("Got exception in SendFileInternal().", e);
                    // currentAttempt is 2 on the last pass, so only the third exception reaches
                    // the caller.
                    if (currentAttempt == maxAttempts - 1)
                        throw;
                }
            }
            return retVal;
        }
        /// <summary>
        /// Works in three steps: BeginFileUpload over the secure channel returns a temporary URI;
        /// the file is then posted to that URI over HTTP in chunks; finally, EndFileUpload in the
        /// finally block returns the path on the workstation. EndFileUpload is attempted even after
        /// a failure, with whatever tempUri holds at that point, which may be null.
        /// </summary>
        private CommunicationResult SendFileInternal(WorkstationId targetWorkstation, ConnectionInfo cInfo, string fullPathAndFilenameOfFileToPush, bool unused, EObvilixDataLocation locCode, out string assignedFullPathToFile)
	    {
            string tempUri = null;

            FileInfo fileInfo = new FileInfo(fullPathAndFilenameOfFileToPush);
            Tracer.Trace(string.Format("Sending file {0} to workstation {1}", fullPathAndFilenameOfFileToPush, targetWorkstation));

            assignedFullPathToFile = "";
            string filename = Path.GetFileName(fullPathAndFilenameOfFileToPush);
            string checksum = "";

            IWorkstationChannel workstationChannel = null;
	        CommunicationResult comRetVal = new WcfAgentCommunicationResult(HRSuccess);
	        try
	        {
	            // Created inside the try so that an unreachable endpoint lands in the catch below
	            // and is rethrown for the caller to retry.
	            workstationChannel = CreateChannel(targetWorkstation, cInfo);
	            Tracer.Trace("Created communication channel successfully...");

                // *Using statement would not work for this portion, the sessions are manually created and disposed later on.
	            SecureWorkstationChannel secureWorkstationChannel = workstationChannel as SecureWorkstationChannel;
                
                // We want to still make sure that the IP address we use to send the chunks is the one we used to call BeginFileUpload()
                string lastSuccessfulCallUsedThisIp = "";
                // CreateChannel always returns a SecureWorkstationChannel, so the cast above is
                // not null here. The callback records the address that actually answered, and the
                // chunk URL uses that address.
                secureWorkstationChannel.UsingWithAddress<IFileTransferService>((fileTransferService, address) =>
	            {
	                Tracer.Trace("Before BeginFileUpload...");

                    tempUri = fileTransferService.BeginFileUpload(filename);
                    lastSuccessfulCallUsedThisIp = address;
	            });


                #region SendFile in chunks using this infrastructure

	            string uploadUrl = string.Format("http://{0}:{1}/{2}", lastSuccessfulCallUsedThisIp, cInfo.WksPortNo, tempUri);
	            Tracer.Trace("Going to send file in chunks to: " + uploadUrl);
	            using (FileChunker chunker = new FileChunker(fullPathAndFilenameOfFileToPush))
	            {
	                // A configured size of zero leaves the FileChunker's own default chunk size in
	                // place.
	                int configChunkSize = ServerConfig.Instance.WorkstationCommunication.FileChunkSize;
	                if (configChunkSize != 0)
	                {
	                    chunker.ChunkSizeBytes = configChunkSize;
	                }

	                using (WebClient client = new WebClient())
	                {
	                    byte[] buffer = null;
	                    int chunkNumber = 1;
	                    // Reads until the chunker returns an empty buffer, and an empty file sends
	                    // nothing. chunkNumber ends one past the count of chunks sent, so three
	                    // chunks give a final trace value of 4.
	                    do
	                    {
	                        Tracer.Trace("Going to send chunk " + chunkNumber.ToString());
	                        buffer = chunker.GetNextFileChunk();
	                        if (buffer.Length > 0)
	                        {
	                            // Each chunk is retried on its own; if it still fails, the
	                            // WebException escapes to the catch below and is rethrown.
	                            UploadDataWithAttempts(uploadUrl, client, buffer);

	                            chunkNumber++;
	                        }
	                    } while (buffer.Length > 0);

	                    Tracer.Trace("Done with sending file in chunks. Final chunk number is: " + chunkNumber.ToString());
	                }
	            }
                #endregion
	        }
            catch (Exception e)
            {
                // The finally block runs before any rethrow below, so EndFileUpload is still
                // attempted for unreachable workstations.
                Tracer.Trace(string.Format("Handled exception {0} while sending file: \"{1}\"", e.GetType(), e.Message), e);

                // *Allow it to re-raise the exception that is thrown if worksttion is not connected
                // so that the upload operation would not really run because this is a synchnronous operation and 
                // the recipient would definitely need the file sent.
                if (e is EndpointNotFoundException)
                {
                    Tracer.Trace("Rethrowing EndpointNotFoundException. Workstation is not reachable re-throw exception let ActionProcessor to re-try it.");
                    throw;
                }
                if( e is WebException)
                {
                    Tracer.Trace("Rethrowing WebException. Workstation is not reachable re-throw exception let ActionProcessor to re-try it.");
                    throw;
                }
                // Any exception other than the two rethrown types becomes a failed result with
                // code 10002, and SendFile retries on that result.
                comRetVal = new HttpAgentCommunicationResult(10002);
            }
	        finally
	        {
                // Failures here are only traced. If CreateChannel threw earlier,
                // workstationChannel is null and the resulting exception is caught here as well.
                try
                {
                    string remoteFilepath = null;
                    workstationChannel.Using<IFileTransferService>(fileTransferService =>
                    {
                        remoteFilepath = fileTransferService.EndFileUpload(tempUri, checksum);
                    });

                    // Stays empty if EndFileUpload throws. Only an empty string marks failure; a
                    // null path leaves the earlier result unchanged.
                    assignedFullPathToFile = remoteFilepath;
                    if (remoteFilepath == string.Empty)
                    {
                        Tracer.Trace("CoreAgent returned empty string from EndFileUpload()");
                        comRetVal = new HttpAgentCommunicationResult(10002);
                    }

                }
                catch(Exception e)
                {
                    Tracer.Trace("Exception from 'finally' block: " + e.Message);
                }                            
	        }
	        return comRetVal;
	    }

        /// <summary>
        /// Only WebException is retried; any other exception propagates at once. The check happens
        /// before the counter is incremented, so with MaxFileUploadAttempts = 3 the upload runs up
        /// to four times, and with 0 the first failure is rethrown immediately.
        /// </summary>
        private void UploadDataWithAttempts(string url, WebClient client, byte[] chunk)
        {
            bool shouldRetry = true;    // Assume a failure occurs at the first attempt, eager to retry it
            int currentAttempt = 0;
            int maxAttempts = ServerConfig.Instance.SoapComm.MaxFileUploadAttempts;
            int millisecondsBetweenAttempts = ServerConfig.Instance.SoapComm.DelayBetweenFileUploadAttemptsMS;
            do
            {
                try
                {
                    client.Headers.Add("Content-Type", "application/octet-stream");
                    client.UploadData(url, chunk);
                    shouldRetry = false;    // Completed successfully, stop the shouldRetry
                }
                catch (WebException e)
                {
                    shouldRetry = currentAttempt != maxAttempts;
                    currentAttempt++;
                    Tracer.Trace("Got exception in UploadDataWithAttempts attempt: " + currentAttempt.ToString(), e);
                    if (shouldRetry)
                    {
                        Thread.Sleep(millisecondsBetweenAttempts);
                    }
                    else
                    {
                        throw;
                    }
                }
            } while (shouldRetry);
        }
        /// <summary>
        /// Returns the file's SHA-1 as 40 uppercase hex characters, because BitConverter gives
        /// "AB-CD-…" and the dashes are removed.
        /// </summary>
        static private string fileChecksumSHA1(string file)
        {
            using (FileStream stream = File.OpenRead(file))
            {
                SHA1Managed sha = new SHA1Managed();
                var check = sha.ComputeHash(stream);
                return BitConverter.ToString(check).Replace("-", string.Empty);
            }
        }

        /// <summary>
        /// Always reports success. Errors thrown inside the service call are only traced, but
        /// failures while creating the channel or opening Using still propagate.
        /// </summary>
        public CommunicationResult DeleteSentFile(WorkstationId targetWorkstation, ConnectionInfo cInfo, string filepathToDelete)
	    {
            var workstationChannel = CreateChannel(targetWorkstation, cInfo);
	        workstationChannel.Using<IFileTransferService>(fileTransferService =>
	        {
	            try
	            {
                    char[] delimiterChars =  {Path.DirectorySeparatorChar,Path.AltDirectorySeparatorChar};
                    // The partition is the second-to-last path component, meaning the parent
                    // folder name. Example: "C:\data\part1\f.bin" gives "part1". A path with fewer
                    // than two components skips the delete call.
                    string[] subPathsAndFilename = filepathToDelete.Split(delimiterChars,StringSplitOptions.RemoveEmptyEntries);
                    if (subPathsAndFilename.Length >= 2)
                        {
                        string relativePartition = subPathsAndFilename[subPathsAndFilename.Length-2];
                        fileTransferService.DeleteFile(relativePartition, filepathToDelete);
                    }
                }
                catch (FaultException<IOException> e)
	            {
                    Tracer.Trace("Handled IOException while deleting file, not returning any failure result to client: " + e.Detail.Message);
                }
                catch (FaultException<UnauthorizedAccessException> e)
	            {
                    Tracer.Trace("Handled UnauthorizedAccessException while deleting file, not returning any failure result to client: " + e.Detail.Message);
                }
	            catch(Exception e)
	            {
                    Tracer.Trace("Handled exception while deleting file, not returning any failure result to client: " + e.Message);
	            }
            });

	        return new WcfAgentCommunicationResult(HRSuccess);
	    }

        /// <summary>
        /// Launches with the credentials from cInfo and returns success whatever the launch
        /// outcome. The token named "executeFile:&lt;path&gt;" is watched only after Using has
        /// returned.
        /// </summary>
        public CommunicationResult CreateAndExecuteRemoteProcess(WorkstationId targetWorkstation, ConnectionInfo cInfo, string remote_PathAndFileNameOfImage, string commandLineOptions)
	    {
            Tracer.Trace(string.Format("Executing file {0} on workstation {1}", remote_PathAndFileNameOfImage, targetWorkstation));

	        // Use a async token to track this process execution activity if this communication provider's user 
	        // is interested to know the progress of his command line exeuction activity
            AsyncToken processAsyncToken = AsyncToken.Create("executeFile:" + remote_PathAndFileNameOfImage);

	        IWorkstationChannel workstationChannel = CreateChannel(targetWorkstation, cInfo);
	        // RetrieveFile only reads FileMap, and its result is not used by the launch call.
	        workstationChannel.Using<IProcessLauncherService>(processLauncher =>
	        {
	            // Ignore whether file has arrived or not for now
	            RetrieveFile(targetWorkstation, remote_PathAndFileNameOfImage);
	            // Ignore result on execution attempts for now.
                processLauncher.CreateProcessAsync(cInfo.Username, cInfo.Password, remote_PathAndFileNameOfImage, commandLineOptions);
	        });

            // Watch the token in case the caller has interest on the progress of this command's execution
            // Do this manually instead of embedding it inside the workstationChannel's Using() callback since
            // we don't want to wait for the process to end(otherwise this framework would untrack the token
            // automatically and it would become useless later to report the state of this process execution activity
            workstationChannel.Watch(processAsyncToken);

	        return new WcfAgentCommunicationResult(HRSuccess);
	    }

        /// <summary>
        /// Blocks until CreateProcessSync returns on the workstation. No token is tracked, and the
        /// result is always success.
        /// </summary>
        public CommunicationResult CreateAndExecuteRemoteProcessSync(WorkstationId targetWorkstation, ConnectionInfo cInfo, string remote_PathAndFileNameOfImage, string commandLineOptions)
        {
            Tracer.Trace(string.Format("Executing file {0} on workstation {1}", remote_PathAndFileNameOfImage, targetWorkstation));
            IWorkstationChannel workstationChannel = CreateChannel(targetWorkstation, cInfo);
            workstationChannel.Using<IProcessLauncherService>(processLauncher =>
            {
                // Ignore result on execution attempts for now.
                processLauncher.CreateProcessSync(cInfo.Username, cInfo.Password, remote_PathAndFileNameOfImage, commandLineOptions);               
            });

            return new WcfAgentCommunicationResult(HRSuccess);
        }

	    /// <summary>
	    /// No setup is needed here, because the constructor already builds all state.
	    /// </summary>
	    public void Initialize()
        {

        }

        /// <summary>
        /// These four overloads differ only in waiting mode and credential checks. The overloads
        /// without userName/userPassword fall back to the default empty strings, not to cInfo's
        /// credentials.
        /// </summary>
        public CommunicationResult CreateRemoteProcessAsync(WorkstationId targetWorkstation, ConnectionInfo cInfo, string remote_PathAndFileNameOfImage, string commandLineOptions, out int createProcessResult)
        {
            return CreateRemoteProcess(targetWorkstation, cInfo, remote_PathAndFileNameOfImage, commandLineOptions, false, out createProcessResult,false);
        }

        public CommunicationResult CreateRemoteProcessAsync(WorkstationId targetWorkstation, ConnectionInfo cInfo, string remote_PathAndFileNameOfImage, string commandLineOptions, string userName, string userPassword, out int createProcessResult)
        {
            return CreateRemoteProcess(targetWorkstation, cInfo, remote_PathAndFileNameOfImage, commandLineOptions, false, out createProcessResult, true, userName, userPassword);            
        }

        public CommunicationResult CreateRemoteProcessSync(WorkstationId targetWorkstation, ConnectionInfo cInfo, string remote_PathAndFileNameOfImage, string commandLineOptions, out int createProcessResult)
        {
            return CreateRemoteProcess(targetWorkstation, cInfo, remote_PathAndFileNameOfImage, commandLineOptions, true, out createProcessResult,false);
        }

        public CommunicationResult CreateRemoteProcessSync(WorkstationId targetWorkstation, ConnectionInfo cInfo, string remote_PathAndFileNameOfImage, string commandLineOptions, string userName, string userPassword, out int createProcessResult)
        {
            return CreateRemoteProcess(targetWorkstation, cInfo, remote_PathAndFileNameOfImage, commandLineOptions, true, out createProcessResult, true, userName, userPassword);            
        }

        /// <summary>
        /// Checks run in this order: a null path throws ArgumentNullException, and a blank path
        /// throws ArgumentException. Null options become empty. When bValidateCredentials is set, a
        /// null or blank user name throws ArgumentNullException and a null password becomes empty.
        /// The return value is always success; the launcher's own code comes back through
        /// createProcessResult.
        /// </summary>
        public CommunicationResult CreateRemoteProcess(WorkstationId targetWorkstation, ConnectionInfo cInfo, string remote_PathAndFileNameOfImage, string commandLineOptions, bool waitForProcessToEnd, out int createProcessResult, bool bValidateCredentials, string userName = "", string userPassword = "")
        {
            if (remote_PathAndFileNameOfImage == null)
            {
                throw new ArgumentNullException("'remote_PathAndFileNameOfImage' parameter cannot be null");
            }
            if (remote_PathAndFileNameOfImage.Trim().Equals(string.Empty))
            {
                throw new ArgumentException("'remote_PathAndFileNameOfImage' parameter cannot be empty");
            }

            if (commandLineOptions == null)
            {
                commandLineOptions = string.Empty;
            }
            if (bValidateCredentials)
            {
                if (userName == null)
                {
                    throw new ArgumentNullException("'userName' parameter cannot be null");
                }
                if (string.IsNullOrEmpty(userName.Trim()))
                {
                    throw new ArgumentNullException("'userName' parameter cannot be empty");
                }
                if (userPassword == null)
                {
                    userPassword = string.Empty;
                }
            }

            Tracer.Trace(string.Format("In CreateRemoteProcess(): Executing file {0} on workstation {1}", remote_PathAndFileNameOfImage, targetWorkstation));

            IWorkstationChannel workstationChannel = CreateChannel(targetWorkstation, cInfo);

            // Keeps -1 unless the callback assigns the launcher's return value.
            int tempCreateProcResult = -1;

            if (waitForProcessToEnd)
            {
                workstationChannel.Using<IProcessLauncherService>(processLauncher =>
                {
                    // Ignore result on execution(either succeeded, not found, etc);  
                    tempCreateProcResult = processLauncher.CreateProcessSync(userName, userPassword, remote_PathAndFileNameOfImage, commandLineOptions);
                });


            }
            else
            {
                workstationChannel.Using<IProcessLauncherService>(processLauncher =>
                {
                    // Ignore result on execution(either succeeded, not found, etc);  
                    tempCreateProcResult = processLauncher.CreateProcessAsync(userName, userPassword, remote_PathAndFileNameOfImage, commandLineOptions);
                });
            }
            createProcessResult = tempCreateProcResult;
            return new WcfAgentCommunicationResult(HRSuccess);
        }

        /// <summary>
        /// Accepts exactly one method name and a fixed six-item input. Example:
        /// {"enable","boolean",true,"adminDuration","int",600} calls SetAdminMode(true, 600). If
        /// the flag is false, no remote call is made and the output reports false.
        /// </summary>
        [Obsolete]
        public CommunicationResult InvokeRemoteAgentMethod(WorkstationId targetWorkstation, ConnectionInfo cInfo, string methodName, object[] inputParams, out object[] outputParams)
        {
            Tracer.Trace(string.Format("InvokeRemoteAgentMethod {0}: {1}", targetWorkstation, methodName));

            #region Validation
            if (!("AgentMethod_EnableAdmin".Equals(methodName)))
            {
                throw new ArgumentException("Invalid method name");
            }

            // The shape checked is name, type string and value for the enable flag, then the same
            // for the duration in seconds. Order and exact strings matter.
            if (inputParams.Length != 6 || !("enable".Equals(inputParams[0])) || !("boolean".Equals(inputParams[1])) || !(inputParams[2] is bool) ||
                !("adminDuration".Equals(inputParams[3])) || !("int".Equals(inputParams[4])) || !(inputParams[5] is int))
            {
                throw new ArgumentException("Invalid input params");
            }
            #endregion

            bool enabled = false;
            bool bEnable = (bool)inputParams[2];    // Enable or disable the AdminMode

            #region EnableAdminMode

            if (bEnable)
            {
                CreateChannel(targetWorkstation, cInfo).Using<ICoreConfigurationService>(router =>
                {
                    bool enable = true;
                    // Converting to TimeSpan and back returns the same whole number of seconds, so
                    // 600 is sent as 600.
                    TimeSpan adminModeDuration = TimeSpan.FromSeconds((int)inputParams[5]);
                    router.SetAdminMode(enable, (int)adminModeDuration.TotalSeconds);
                    // Set only when SetAdminMode returns without throwing inside the callback.
                    enabled = true;
                });
            }
            #endregion            

            // The result is returned as one name/type/value triplet, the same layout used for WMI
            // output.
            outputParams = new object[] {"ReturnVal_EnableSucceeded", "boolean", enabled};

            return new WcfAgentCommunicationResult(HRSuccess);
        }

        #region Internal Methods

        /// <summary>
        /// Each call returns a new channel object, but it wraps the cached session for that
        /// workstation.
        /// </summary>
        public Obvilix.Console.SDK.IWorkstationChannel CreateChannel(WorkstationId workstation, ConnectionInfo connectionInfo)
        {
            return new SecureWorkstationChannel(GetWorkstationSession(workstation, connectionInfo));
        }

        /// <summary>
        /// Uses the same cached session as CreateChannel; only the channel wrapper type differs.
        /// </summary>
        public Obvilix.Console.SDK.IWorkstationChannel CreateUnsecureChannel(WorkstationId workstation, ConnectionInfo connectionInfo)
        {
            return new UnsecureWorkstationChannel(GetWorkstationSession(workstation, connectionInfo));
        }


        #endregion


        #region Private Methods

        /// <summary>
        /// Returns null for null input; otherwise each element's ToString() result, in the same
        /// order.
        /// </summary>
        private string[] GetInputParameters(object[] input)
        {
            if (input == null)
            {
                return null;
            }

            return input.Select(x => x.ToString()).ToArray();
        }

        /// <summary>
        /// Reads name/type/value triplets and keeps only the name and value, dropping the type
        /// string. Example: {"a","int",5,"b","string","x"} gives two WmiParams, a=5 and b="x". An
        /// empty array gives an empty array.
        /// </summary>
        private Obvilix.CoreWorkstation.WmiParam[] GetInputParametersAsWmiParams(object[] input)
        {
            if (input == null)
            {
                return null;
            }

            int inputSize = input.Length;

            if (inputSize % 3 != 0)
            {
                throw new ArgumentException("Expected 'input' array to have a size that is a multiple of 3");
            }

            // Input parameters comes in as a sequence in the following pattern: 
            // 1) Parameter name, 2) Parameter type, 3) Parameter value, 1) param name2, 2) param type2, 3) param2 value, etc.
             
            List<WmiParam> wmiParams = new List<WmiParam>(inputSize);

            for (int i = 0; i < inputSize; i += 3)
            {
                // i contains the Parameter Name, i+1 contains the param type string, i+2 contains the actual param value
                WmiParam nextWMiParam = new WmiParam();
                nextWMiParam.ParamName = input[i].ToString();
                nextWMiParam.ParamValue = input[i + 2];
                wmiParams.Add(nextWMiParam);
            }

            return wmiParams.ToArray();
        }

	    private void MapFile(WorkstationId workstation, string filepath, FileId fileId)
        {
	        // Example key: workstation "W1" and path "C:\f" give "W1:C:\f". An existing key is
	        // overwritten.
	        string key = workstation.ToString () + ":" + filepath;
            FileMap[key] = fileId;
        }

        private FileId RetrieveFile(WorkstationId workstation, string filepath)
        {
	        string key = workstation.ToString() + ":" + filepath;
            FileId fileId;
            // When the key is absent, fileId keeps the default value of FileId.
            FileMap.TryGetValue(key, out fileId);
            return fileId;
        }

        /// <summary>
        /// Under the lock, a missing session is created. A session whose address differs from
        /// connectionInfo is disposed and rebuilt. The result is stored back, so the dictionary
        /// always holds the session that was just returned.
        /// </summary>
        private WorkstationSession GetWorkstationSession(WorkstationId workstation, ConnectionInfo connectionInfo)
        {
            lock (SyncObject)
            {
                WorkstationSession session;
                if (!Sessions.TryGetValue(workstation, out session))
                {
                    session = CreateSession(workstation, connectionInfo);
                }

                if (session.HasAddressChanged(connectionInfo))
                {
                    session.Dispose();
                    session = CreateSession(workstation, connectionInfo);
                }

                Sessions[workstation] = session;

                return session;
            }
        }

        /// <summary>
        /// Reads Certificate, which triggers the lazy load, so sessions created after a certificate
        /// change pick up the new certificate.
        /// </summary>
        private WorkstationSession CreateSession(WorkstationId workstation, ConnectionInfo connectionInfo)
        {
            return new WorkstationSession(Certificate, workstation, connectionInfo, State.Core);
        }

        private string GetServiceName(string fullname)
        {
            if (fullname.Contains("|"))
            {
                int startIndex = fullname.IndexOf("|");
                // Everything after the first separator is kept, with separator characters trimmed
                // from both ends. Example: "root\Obvilix|ProductUpdater_2|" gives
                // "ProductUpdater_2". "|" is checked before ":", so a name with both splits at
                // "|".
                return fullname.Substring(startIndex).Trim(new char[] { '|' });
            }
            // Trim removes every leading and trailing colon, so "a::b" becomes "b".
            if (fullname.Contains(":"))
            {
                int startIndex = fullname.IndexOf(":");
                return fullname.Substring(startIndex).Trim(new char[] { ':' });
            }
            // With no separator, this method and GetNamespaceName both return the whole name.
            return fullname;
        }

        /// <summary>
        /// Returns the text before the first "|", or, if there is no "|", before the first ":".
        /// </summary>
        private string GetNamespaceName(string fullname)
        {
            if (fullname.Contains("|"))
            {
                int startIndex = fullname.IndexOf("|");
                return fullname.Substring(0, startIndex);
            }
            if (fullname.Contains(":"))
            {
                int startIndex = fullname.IndexOf(":");
                return fullname.Substring(0, startIndex);
            }
            return fullname;
        }

        /// <summary>
        /// Runs on every Certificate read. It does nothing once a certificate is cached, and leaves
        /// the field null while the default certificate is unconfigured, so the next read tries
        /// again.
        /// </summary>
        private void TryInitializeCertificate()
        {
            if ((m_Certificate == null) && ServerConfig.Instance.DefaultCertificate.Configured)
            {
                m_Certificate = new ObvilixCertificate(State.Certificate);
            }

        }

        /// <summary>
        /// Holds the same lock as GetWorkstationSession, so lookups wait until the dictionary is
        /// empty and then build new sessions.
        /// </summary>
        private void ClearSessions()
        {
            lock (SyncObject)
            {
                foreach (WorkstationSession session in Sessions.Values)
                {
                    session.Dispose();
                }
                Sessions.Clear();
            }
        }

        /// <summary>
        /// If no certificate is cached, there is nothing to drop; the next read loads from the
        /// current configuration. Otherwise a change in either the thumbprint or the simple name
        /// clears every session and then the cached certificate.
        /// </summary>
        private void OnCertificateChanged(object sender, PropertyChangedEventArgs args)
        {

            if (m_Certificate != null)
            {
                var currCert = m_Certificate.Certificate;
                var serverCertConfig = ServerConfig.Instance.DefaultCertificate;

                if (currCert.Thumbprint != serverCertConfig.CertificateThumbprint ||
                    currCert.GetNameInfo(System.Security.Cryptography.X509Certificates.X509NameType.SimpleName, false) != serverCertConfig.CertificateName)
                {
                    ClearSessions();
                    m_Certificate = null;
                }
            }

        }


        #region Per-NetworkCommunicationRouter methods

        /// <summary>
        /// The input triplets are converted inside the callback. A negative HResult throws with
        /// that code. Otherwise each output parameter becomes a triplet of name, .NET type name and
        /// value. Example: ReturnValue = 0 gives {"ReturnValue","System.Int32",0}.
        /// </summary>
        CommunicationResult HandleWmiInvocation(WorkstationId targetWorkstation, ConnectionInfo cInfo, string wmiNamespaceName, string wmiClassName, string methodName, object[] inputParams, out object[] outputParams)
        {
            WmiMethodInvokeResult wmiResult = null;

            CreateChannel(targetWorkstation, cInfo).Using<IWmiBridgeService>(router =>
            {
                WmiParam[] convertedInput = GetInputParametersAsWmiParams(inputParams);
                wmiResult = router.InvokeWMIMethod(wmiNamespaceName, wmiClassName, methodName, convertedInput);
            });

            if (wmiResult.HResult < 0)
            {
                throw new ConsoleCommunicationException(string.Format("WMI Method Invocation failed for WMI method {0}:{1}.{2} ", wmiNamespaceName, wmiClassName, methodName), wmiResult.HResult);
            }

            // Append list of return params to the main result
            outputParams = new object[wmiResult.outParams.Length * 3];

            int currIndex = 0;
            foreach (WmiParam nextParam in wmiResult.outParams)
            {
                // 1st array item is the parameter name
                outputParams[currIndex++] = nextParam.ParamName;

                // 2nd array item is CIM type of the item
                outputParams[currIndex++] = nextParam.ParamValue.GetType().ToString();

                // 3rd array item is the object value
                outputParams[currIndex++] = nextParam.ParamValue;
            }

            return new WcfAgentCommunicationResult(HRSuccess);
        }


        #region ProductUpdater

        /// <summary>
        /// Builds a lookup from the input triplets, which throws on a malformed shape, and then
        /// dispatches on the trimmed, upper-cased method name. A second switch then wraps the
        /// return value as one output triplet and checks it. A missing required parameter raises
        /// KeyNotFoundException, and unsupported names throw NotImplementedException before any
        /// service call.
        /// </summary>
        CommunicationResult HandleProductUpdaterInvocation(WorkstationId targetWorkstation, ConnectionInfo cInfo, string specificServiceName, string methodName, object[] inputParams, out object[] outputParams)
        {
            // *Mimic the order of args in the plugin v5 WMI call
            // Note that default values are to mimic what the agent's ProductUpdater.cs provider does to handle missing args(e.g. using default value)
            AgentParameterAccessor agentParams = new AgentParameterAccessor(inputParams);

            // Returns the WMI provider's actual return value from the invocation; not just a void return.
            Int32 returnValue = 0;
            
            // Created before the switch, so even an unsupported method name looks up or creates
            // the workstation session.
            IWorkstationChannel workstationChannel = CreateChannel(targetWorkstation, cInfo);

            // Make the method call CASE-INSENSITIVE as well
            switch (methodName.Trim().ToUpperInvariant())
            {

                ////****BEGIN -Application Installation related methods***/////////////////////////////
                
                #region CreateProcess
                case "CREATEPROCESS":
                    workstationChannel.Using<IProcessLauncherService>(router =>
                    {
                        string commandLineOptions; 
                        try
                        {
                            // commandLineOptions is optional: a missing key falls back to an empty
                            // string, but processFilenameAndPath below is required.
                            commandLineOptions = agentParams.GetParamValue("processCommandLineOptions").ToString();
                        }
                        catch(KeyNotFoundException)
                        {
                            commandLineOptions = "";
                        }
                        // Executes
                        string filenameAndPathInWorkstationFileSystem = agentParams.GetParamValue("processFilenameAndPath").ToString();

                        // NOTE: not specifying a credential for the ProductUpdater style method for backward compatibility.
                        returnValue = router.CreateProcessAsync("", "", filenameAndPathInWorkstationFileSystem, commandLineOptions);
                    });

                break;
                #endregion CreateProcess
                #region Install
                // Needs a non-blank msiFilenameAndPath, takes an optional commandLineOptions
                // defaulting to empty, and waits for InstallSync.
                case "INSTALL":
                    workstationChannel.Using<IProductInstallationService>(router =>
                    {
                        
                        string msiFilenameAndPath = agentParams.GetParamValue("msiFilenameAndPath").ToString();
                        if (msiFilenameAndPath.Trim().Equals(string.Empty))
                        {                            
                            throw new ArgumentException("'msiFilenameAndPath' input parameter cannot be empty");
                        }

                        string commandLineOptions = "";
                        try
                        {
                            commandLineOptions = agentParams.GetParamValue("commandLineOptions").ToString();
                        }
                        catch(KeyNotFoundException)
                        {
                            ;
                        }
                        
                        returnValue = router.InstallSync(msiFilenameAndPath, commandLineOptions);
                    });
                break;
                #endregion Install
                #region Install
                // Validates the same parameters as INSTALL but calls InstallAsync.
                case "INSTALLASYNC":
                    workstationChannel.Using<IProductInstallationService>(router =>
                    {
                        string msiFilenameAndPath = agentParams.GetParamValue("msiFilenameAndPath").ToString();
                        if (msiFilenameAndPath.Trim().Equals(string.Empty))
                        {
                            throw new ArgumentException("'msiFilenameAndPath' input parameter cannot be empty");
                        }
                        string commandLineOptions = "";
                        try
                        {
                            commandLineOptions = agentParams.GetParamValue("commandLineOptions").ToString();
                        }
                        catch(KeyNotFoundException)
                        {
                            ;
                        }                        

                        returnValue = router.InstallAsync(msiFilenameAndPath, commandLineOptions);
                    });
                    break;
                #endregion Install
                #region Uninstall-Methods

                #region UninstallByName
                // Requires a non-blank msiProductName.
                case "UNINSTALLBYNAME":
                    workstationChannel.Using<IProductInstallationService>(router =>
                    {
                        string msiProductName = agentParams.GetParamValue("msiProductName").ToString();
                        if (msiProductName.Trim().Equals(string.Empty))
                        {
                            throw new ArgumentException("'msiProductName' input parameter cannot be empty");
                        }                        
                        returnValue = router.UninstallByNameSync(msiProductName);
                    });
                break;
                #endregion UninstallByName

                #region UninstallByCode
                case "UNINSTALLPRODUCTCODE":
                    workstationChannel.Using<IProductInstallationService>(router =>
                    {
                        string msiProductCode = agentParams.GetParamValue("msiProductCode").ToString();
                        if (msiProductCode.Trim().Equals(string.Empty))
                        {                            
                            throw new ArgumentException("'msiProductCode' input parameter cannot be empty");
                        }
                        // Only the length and the opening brace are checked. Example:
                        // "{12345678-1234-1234-1234-123456789012}" is 38 characters and passes,
                        // while the inner characters and closing brace are not inspected.
                        if (msiProductCode.Length != 38 || msiProductCode[0] != '{')
                        {
                            throw new ArgumentException("'msiProductCode' input parameter is not a GUID of the form '{xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx}'");
                        }

                        // Uninstall by code always sends empty options, even if the input supplied
                        // some.
                        string commandLineOptions = "";

                        returnValue = router.UninstallSync(msiProductCode, commandLineOptions);
                    });
                break;
                #endregion UninstallByCode
                #endregion Uninstall-Methods
                ////****END - Application Installation related methods****/////////////////////////////
                ////****BEGIN -Remote management agent support methods***/.
                // *These are methods that we can stub out because we don't use the agent-side manager update/installation related functionalities in 5.x
                case "UNINSTALLAGENT":
                // Known stubbed names and unknown names throw the same exception.
                case "REMOVEFILE":
                case "SENDFILE":
                case "SENDFILEAPPENDCHUNK":
                case "SENDFILEBEGIN":
                case "SENDFILEFINISH":
                    throw new NotImplementedException(methodName + " is not supported in this ProductUpdater redirector. ");
                default:
                    throw new NotImplementedException(methodName + " is not supported in this ProductUpdater redirector. ");

            }

            #region Process return code
            // Example: CREATEPROCESS returning 5 fails the check, and the exception message
            // includes 5. INSTALL returning 5 passes, and 5 is returned in the msiResult triplet.
            bool bReturnValueOK = false;
            switch (methodName.Trim().ToUpperInvariant())
            {
                case "CREATEPROCESS":                 
                    outputParams = new Object[3];                    
                    outputParams[0] = "createProcessResult";
                    outputParams[1] = typeof(int).ToString();
                    outputParams[2] = returnValue;

                    bReturnValueOK = (returnValue == HRSuccess);

                break;
                case "INSTALL":
                case "INSTALLASYNC":
                case "UNINSTALLBYNAME":
                case "UNINSTALLPRODUCTCODE":                    
                    outputParams = new Object[3];
                    outputParams[0] = "msiResult";
                    outputParams[1] = typeof(int).ToString();
                    outputParams[2] = returnValue;

                    // -7400330: process creation refused, -7400110: file path not found
                    bReturnValueOK = returnValue != -7400330 && returnValue != -7400110;
                    break;
                case "UNINSTALLAGENT":
                case "REMOVEFILE":
                case "SENDFILE":
                case "SENDFILEAPPENDCHUNK":
                case "SENDFILEBEGIN":
                case "SENDFILEFINISH":
                default:                    
                    // Need to throw here instead otherwise compiler will complain about outputParams being returned without assignment in all conditions...
                    outputParams = null;
                    bReturnValueOK = false;
                    throw new ConsoleCommunicationException(string.Format("ProductUpdater WMI method redirection invocation ({0}.{1}) internal error: attempted to return output params for unsupported method .", specificServiceName, methodName));

            }
            // A failure is thrown after outputParams has been filled, so the caller never receives
            // those values.
            if (!bReturnValueOK)
            {
                throw new ConsoleCommunicationException(string.Format("ProductUpdater WMI method redirection invocation ({0}.{1}) internal error: method call attempt returned internal error of {2}", specificServiceName, methodName, returnValue));
            }
            #endregion ReturnValueCheck

            return new WcfAgentCommunicationResult(HRSuccess);
        }

        /// <summary>
        /// Gives lookup by name over the input triplets. Names are matched case-sensitively, and a
        /// repeated name makes construction throw ArgumentException from Dictionary.Add.
        /// </summary>
        class AgentParameterAccessor
        {

            public AgentParameterAccessor(object[] inputParamTriplets)
            {
                // NOTE: This class is to access a nicety in the Agent method invocation format and it currently holds that each string triplet holds a param name, a type name, and a param value.
                ValidateInputParams(inputParamTriplets);
                this.paramLookupTable = CreateDictionaryOfParams(inputParamTriplets);
                
            }

            /// <summary>
            /// The length must be a multiple of three, and each name and type slot must hold a
            /// string. Value slots are not checked, so null values are allowed.
            /// </summary>
            bool ValidateInputParams(object[] inputParamTriplets)
            {
                if (inputParamTriplets.Length % 3 != 0)
                {
                    throw new ArgumentOutOfRangeException("Unexpected input parameter size; Should be multiples of 3(each parameter is a string triplet of paramName, paramType, and param value)");
                }

                int numParams = inputParamTriplets.Length / 3;

                for (int i = 0; i < numParams; i++)
                {
                    if ((inputParamTriplets[3 * i] as string) == null)
                    {
                        throw new ArgumentException("Input parameter #" + i.ToString() + "parameter name is an unexpected type, should be a string type");
                    }
                    if ((inputParamTriplets[3 * i + 1] as string) == null)
                    {
                        throw new ArgumentException("Input parameter #" + i.ToString() + "parameter type is an unexpected type, should be a string type");
                    }
                }

                return true;
            }

            /// <summary>
            /// Assumes ValidateInputParams has passed, so every name here is a non-null string key.
            /// </summary>
            Dictionary<string, ParamTriplet> CreateDictionaryOfParams(object[] inputParamTriplets)
            {
                var retVal = new Dictionary<string, ParamTriplet>();

                int numParams = inputParamTriplets.Length / 3;
                for (int i = 0; i < numParams; i++)
                {
                    string paramName = inputParamTriplets[3 * i] as string;
                    string type = inputParamTriplets[3 * i + 1] as string;
                    object obj = inputParamTriplets[3 * i + 2];

                    retVal.Add(paramName, new ParamTriplet(paramName, type, obj));
                }

                return retVal;
            }

            /// <summary>
            /// A missing name throws KeyNotFoundException from the indexer, which callers catch to
            /// treat a parameter as optional.
            /// </summary>
            public object GetParamValue(string paramName)
            {
                return this.paramLookupTable[paramName].paramValue;
            }

            /// <summary>
            /// Built once in the constructor and never changed afterwards.
            /// </summary>
            Dictionary<string, ParamTriplet> paramLookupTable;
            
            /// <summary>
            /// Keeps a triplet's name, type string and value; GetParamValue returns just the value.
            /// </summary>
            class ParamTriplet
            {
                public ParamTriplet(string paramName, string paramType, object paramValue)
                {
                    this.paramName = paramName;
                    this.paramType = paramType;
                    this.paramValue = paramValue;
                }
                public string paramName { get; set; }
                public string paramType { get; set; }
                public object paramValue { get; set; }
            }
        }

        #endregion
        #endregion

        #endregion
    }
}
