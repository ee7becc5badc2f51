using Obvilix.Console.Common;
using Obvilix.Common.Server.Security;
using Obvilix.Console.SDK;
using Obvilix.Core;
using Obvilix.Server.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using Obvilix.Common.Services;
using Obvilix.Console.MMC;

namespace Obvilix.Server.SoapComm
{
    /// <summary>
    /// Serves both communication interfaces from one instance, holding three pieces of state: a
    /// lock object per workstation, a cache that supplies file chunkers, and a cache of the last
    /// address that worked for each workstation.
    /// </summary>
    public class SecureSoapCommProvider : INetworkCommunication, ICommunicationProvider
    {
        private const bool ALWAYS_NEGOTIATE_SESSION_FOR_EACH_METHOD_INVOKE = false;
        private readonly Tracing m_tracer = new Tracing("CoreServer", "SecureSoapCommProvider");
        /// <summary>
        /// One lock object per workstation, created on the first encrypted WMI invoke and never
        /// removed; the dictionary itself is locked during lookup so that two threads get the same
        /// object for the same workstation.
        /// </summary>
        private Dictionary<WorkstationId, object> m_SynchronizationMap;
        /// <summary>
        /// Supplies the chunker that SendFileInChunks reads the local file through, one chunk per
        /// append call.
        /// </summary>
        private readonly FileCache m_FileCache = new FileCache();

        /// <summary>
        /// The state supplies Core for the address cache and the certificate used later to decrypt
        /// negotiate-key responses, so it must be fully set up before construction.
        /// </summary>
        public SecureSoapCommProvider(ICommunicationProviderState state)
        {
            State = state;
            AddressColumn = new BestAddressColumnManager(state.Core);
            m_SynchronizationMap = new Dictionary<WorkstationId, object>();
        }

        /// <summary>
        /// Read for its Certificate in GetSessionStateFromNegotiateKeyResponse; the constructor
        /// also reads its Core.
        /// </summary>
        private ICommunicationProviderState State { get; set; }

        /// <summary>
        /// This operation invokes a WMI method on the remote machine.
        /// </summary>
        /// <param name="targetWorkstation">The target workstation</param>
        /// <param name="cInfo">Connection informaion header</param>
        /// <param name="serviceName">A string that identifies the namespace and service.  This string must be terminated by the backslash character.  Wild cards are not allowed.</param>
        /// <param name="methodName">Value that specifies the method name to invoke</param>
        /// <param name="inputParams">An array corresponding to the input parameters of the method.  In this case, String (name), string (value) pairs should be specified.</param>
        /// <param name="outputParams">An array corresponding to the output parameters of the method</param>
        /// <returns></returns>
        public CommunicationResult InvokeRemoteMethod(WorkstationId targetWorkstation, ConnectionInfo cInfo, string serviceName, string methodName, object[] inputParams, out object[] outputParams)
        {
            // Results are captured in locals because out parameters cannot be assigned inside a
            // lambda; only an attempt whose callback returns normally assigns them, and if
            // ConnectToWorkstation throws, the exception leaves this method.
            CommunicationResult returnResult = null;
            object[] output = null;

            // The callback may run once for each candidate address, moving on to the next address
            // after an endpoint-not-found or bad-target fault, until one attempt completes.
            ConnectToWorkstation(targetWorkstation, cInfo, wksSoapHttpClient =>
            {
                returnResult = InvokeRemoteMethod_UsingSpecificSoapClient(wksSoapHttpClient, targetWorkstation, cInfo, serviceName, methodName, inputParams, out output);
            });

            outputParams = output;
            return returnResult;
        }

        /// <summary>
        /// Helper method to retrieve output paramters returned.
        /// </summary>
        /// <param name="outParams"></param>
        /// <param name="sParamName"></param>
        /// <returns></returns>
        public object RetrieveParamValue(object[] outParams, string sParamName)
        {
            // Walks the array as name, type, value triples; the i + 2 bound ignores a trailing
            // partial triple, so an array of length 7 checks indexes 0 and 3 only.
            for (var i = 0; i + 2 < outParams.Length; i += 3)
            {
                // Names match by exact, case-sensitive comparison. The first match with a
                // recognised type wins, and a match with an unrecognised type name is passed over
                // while the search continues.
                if (sParamName == (string) outParams[i])
                {
                    var typeName = (string) outParams[i + 1];

                    // Each type is accepted either as a short lowercase name or as the full name
                    // from Type.ToString, e.g. "int" or "System.Int32", "boolean" or
                    // "System.Boolean", "float" or "System.Single".
                    if ("string" == typeName || typeof (string).ToString() == typeName)
                    {
                        return (string) outParams[i + 2];
                    }
                    if ("int" == typeName || typeof (int).ToString() == typeName)
                    {
                        // Convert accepts both native values and numeric strings, so a value of 42
                        // or "42" both come back as the boxed int 42.
                        return Convert.ToInt32(outParams[i + 2]);
                    }
                    if ("boolean" == typeName || typeof (bool).ToString() == typeName)
                    {
                        return Convert.ToBoolean(outParams[i + 2]);
                    }
                    if ("double" == typeName || typeof (double).ToString() == typeName)
                    {
                        return Convert.ToDouble(outParams[i + 2]);
                    }
                    if ("float" == typeName || typeof (float).ToString() == typeName)
                    {
                        return Convert.ToSingle(outParams[i + 2]);
                    }
                    // base64binary has no type-name alternative; its value must be a base64
                    // string, which is decoded to a byte array, the reverse of the encoding
                    // GenerateInputParams applies to outgoing byte[] values.
                    if ("base64binary" == typeName)
                    {
                        return Convert.FromBase64String((string)outParams[i + 2]);
                    }
                }
            }
            // Reached when no triple has the name, or when every match carried a type not listed
            // above.
            return null;
        }

        /// <summary>
        /// This operation sends a file in blocks.  
        /// The file will be saved into a remote temporary file whose name is returned.
        /// </summary>
        /// <param name="targetWorkstation"></param>
        /// <param name="cInfo"></param>
        /// <param name="fullPathAndFilenameOfFileToPush"></param>
        /// <param name="requireFilenameToMatch"></param>
        /// <param name="locCode"></param>
        /// <param name="assignedFileName"></param>
        /// <returns></returns>
        public CommunicationResult SendFile(WorkstationId targetWorkstation, ConnectionInfo cInfo, string fullPathAndFilenameOfFileToPush, bool requireFilenameToMatch, EObvilixDataLocation locCode, out string assignedFileName)
        {
            // Stays empty unless the chunked send completes, so each error path below returns with
            // an empty assigned name.
            assignedFileName = string.Empty;
            var requestHasCIA = new VersionNumber("3.32.0.0");
            var sendEncrypted = true;
            var curVersion = new VersionNumber(cInfo.CoreAgentVersion);
            if (curVersion == requestHasCIA || curVersion > requestHasCIA)
            {
                sendEncrypted = ServerConfig.Instance.SoapComm.FileTransferEncryption;
            }

            // One params object carries the target, the connection info and the local path through
            // BeginSendFile, the chunk loop and any cleanup DeleteFile call.
            var param = new FileTransferParams(targetWorkstation, cInfo, fullPathAndFilenameOfFileToPush);
            param.DataLocation = locCode;
            param.RequireFilenameToMatch = requireFilenameToMatch;
            param.EncryptData = sendEncrypted;

            // Only SendFileOverSOAPCommunicationException is turned into a result; other
            // exceptions from SendFileInChunks, such as EndpointNotFoundException or a fault
            // rethrown by BeginSendFile, propagate to the caller.
            try
            {
                assignedFileName = SendFileInChunks(param);
            }
            catch (SendFileOverSOAPCommunicationException ex)
            {
                // The exact runtime type of the carried result picks the error: a SOAP result
                // means the channel failed, a file-transfer result means SendFileBegin could not
                // create the file, and anything else, subclasses included since GetType is
                // compared exactly, becomes a send error.
                if (ex.CommunicationResult.GetType() == typeof(SoapCommunicationResult))
                {
                    return new FileTransferCommunicationResult(EFileTransferCommunicationError.CommunicationChannelError);
                }
                if (ex.CommunicationResult.GetType() == typeof(FileTransferCommunicationResult))
                {
                    return new FileTransferCommunicationResult(EFileTransferCommunicationError.CannotCreateDestinationFile);
                }
                else
                {
                    return new FileTransferCommunicationResult(EFileTransferCommunicationError.Error_Send);
                }
            }

            return new FileTransferCommunicationResult(EFileTransferCommunicationError.None);
        }

        public CommunicationResult DeleteSentFile(WorkstationId targetWorkstation, ConnectionInfo cInfo, string fileNameOfFileToDelete)
        {
            // DeleteFile traces and absorbs its own failures, so a failed remote delete still
            // reports None here; Error_Delete comes only from exceptions raised outside it, such
            // as while building the params.
            try
            {
                FileTransferParams param = new FileTransferParams(targetWorkstation, cInfo, fileNameOfFileToDelete);
                DeleteFile(param);
            }
            catch (Exception ex)
            {
                m_tracer.Error("An exception occurred in SecureSoapCommProvider.DeleteSentFile(). ", ex);
                return new FileTransferCommunicationResult(EFileTransferCommunicationError.Error_Delete);
            }

            return new FileTransferCommunicationResult(EFileTransferCommunicationError.None);
        }

        public CommunicationResult CreateAndExecuteRemoteProcess(WorkstationId targetWorkstation, ConnectionInfo cInfo, string remote_PathAndFileNameOfImage, string commandLineOptions)
        {
            // Goes through the encrypted WMI path to the updater service's CreateProcess, unlike
            // CreateRemoteProcess, which uses the agent-method path and can send credentials.
            return CreateAndExecuteRemoteProcess_Helper(targetWorkstation, cInfo, remote_PathAndFileNameOfImage, commandLineOptions); 
        }

        /// <summary>
        /// Nothing to set up here; all state is created in the constructor.
        /// </summary>
        public void Initialize()
        {
        }

        public CommunicationResult InvokeRemoteAgentMethod(WorkstationId targetWorkstation, ConnectionInfo cInfo, string methodName, object[] inputParams, out object[] outputParams)
        {
            // Same capture-through-locals pattern as InvokeRemoteMethod, since the out array
            // cannot be written from inside the lambda.
            CommunicationResult returnResult = null;
            object[] output = null;

            ConnectToWorkstation(targetWorkstation, cInfo, wksSoapHttpClient =>
            {
                // We always want to encrypt invoke remote agent methods
                returnResult = InvokeRemoteAgentMethod_Helper(wksSoapHttpClient, targetWorkstation, cInfo, methodName, inputParams, out output, true);

                // A null from the helper is turned into InvokedMethodFailed, so callers such as
                // CreateRemoteProcess can test Failed without a null check.
                if (returnResult == null)
                {
                    returnResult = new SoapCommunicationResult(ESoapCommunicationError.InvokedMethodFailed);
                }
            });

            outputParams = output;
            return returnResult;
        }

        public CommunicationResult UnencryptedFileTransfer(WksSoapHttpClient wksSoapHttpClient, string fileTransferCommand, object[] inputParams, out object[] outputParams)
        {
            try
            {
                // Builds the argument list as target string, command name, then the caller's
                // triples; for SendFileAppendChunk with two triples that is 1 + 1 + 6 = 8
                // elements.
                var inputParamsList = new List<object> { fileTransferCommand };
                inputParamsList.AddRange(inputParams);
                // Inserted at index 0 after the command was added, so the fixed service target
                // comes before the command name.
                inputParamsList.Insert(0, "internal\\Obvilix|ObvilixEwi_Internal|FileTransfer");
                string exceptionMessage = null;
                var inputParamsArray = inputParamsList.ToArray();
                // Unlike WksExecFunction, this call takes no session state, so it works before any
                // session key has been negotiated.
                outputParams = wksSoapHttpClient.WksExecUnencryptedMethod("FileTransfer", inputParamsArray, ref exceptionMessage);
            }
            catch (FaultException)
            {
                // Faults are traced and rethrown unchanged, which lets ConnectToWorkstation move
                // to another address on a bad-target fault and lets every other fault reach the
                // caller.
                m_tracer.Trace("In SecureSoapCommProvider.UnencryptedFileTransfer(): Error executing Unencrypted File Transfer command. ");
                throw;
            }

            if (outputParams == null)
            {  // if we got a null pointer back, cannot continue
                m_tracer.Error("In SecureCommProvider.UnencryptedFileTransfer(): Returned WksExecUnencryptedMethod result is null");
                throw new InvalidOperationException("Invalid WksExecUnencryptedMethod Result returned");
            }
            else if (outputParams.Length == 0)
            {   // .Success() may not be specified in the target method
                // (the framework recognizes 0 as failure if method's return value does not have .Success(x)
                return new SoapCommunicationResult(ESoapCommunicationError.UnencryptedFileTransferCommandError);
            }

            // Any non-empty reply counts as success; its contents stay in outputParams for the
            // caller to read with RetrieveParamValue.
            return new SoapCommunicationResult(ESoapCommunicationError.None);
        }

        public CommunicationResult CreateRemoteProcessAsync(WorkstationId targetWorkstation, ConnectionInfo cInfo, string remote_PathAndFileNameOfImage, string commandLineOptions, out int createProcessResult)
        {
            // Sends the default empty user name and password and skips the credential checks.
            return CreateRemoteProcess(targetWorkstation, cInfo, remote_PathAndFileNameOfImage, commandLineOptions, out createProcessResult, false);
        }

        public CommunicationResult CreateRemoteProcessAsync(WorkstationId targetWorkstation, ConnectionInfo cInfo, string remote_PathAndFileNameOfImage, string commandLineOptions, string userName, string userPassword, out int createProcessResult)
        {
            // Requests credential validation, so a null or blank user name is rejected before
            // anything is sent.
            return CreateRemoteProcess(targetWorkstation, cInfo, remote_PathAndFileNameOfImage, commandLineOptions, out createProcessResult, true, userName, userPassword);
        }

        public CommunicationResult CreateRemoteProcessSync(WorkstationId targetWorkstation, ConnectionInfo cInfo, string remote_PathAndFileNameOfImage, string commandLineOptions, out int createProcessResult)
        {
            // Only the async forms are offered by this provider; both sync overloads throw.
            throw new NotImplementedException("CreateRemoteProcessSync is not supported in the SecureSoapCommProvider");
        }

        public CommunicationResult CreateRemoteProcessSync(WorkstationId targetWorkstation, ConnectionInfo cInfo, string remote_PathAndFileNameOfImage, string commandLineOptions, string userName, string userPassword, out int createProcessResult)
        {
           throw new NotImplementedException("CreateRemoteProcessSync is not supported in the SecureSoapCommProvider");
        }

        public CommunicationResult CreateRemoteProcess(WorkstationId targetWorkstation, ConnectionInfo cInfo, string remote_PathAndFileNameOfImage, string commandLineOptions, out int createProcessResult, bool bValidateCredentials, string userName = "", string userPassword = "")
        {
            // Argument checks run before any network work, so bad input never reaches the agent; a
            // path of only whitespace counts as empty.
            if (remote_PathAndFileNameOfImage == null)
            {
                throw new ArgumentNullException("'remote_PathAndFileNameOfImage' parameter cannot be null");
            }
            if (remote_PathAndFileNameOfImage.Trim().Equals(string.Empty))
            {
                throw new ArgumentException("'remote_PathAndFileNameOfImage' parameter cannot be empty");
            }
            // A null command line becomes empty, so its triple always carries a string.
            if (commandLineOptions == null)
            {
                commandLineOptions = string.Empty;
            }
            // Credentials are checked only when requested; without validation the user name and
            // password are sent as given.
            if (bValidateCredentials)
            {
                if (userName == null)
                {
                    throw new ArgumentNullException("'userName' parameter cannot be null");
                }
                // A user name of only spaces is rejected as well as an empty one.
                if (string.IsNullOrEmpty(userName.Trim()))
                {
                    throw new ArgumentNullException("'userName' parameter cannot be empty");
                }
                // A null password is allowed and sent as an empty string.
                if (userPassword == null)
                {
                    userPassword = string.Empty;
                }
            }

            CommunicationResult retval;

            // Four name, type, value triples, 12 elements in all, the layout the agent reads and
            // that RetrieveParamValue uses on the reply.
            var invokeMethodParams = new object[]
                                         {
                                             "filePath",                 "string", remote_PathAndFileNameOfImage,
                                             "commandLineOptions",       "string", commandLineOptions,
                                             "userName",                 "string", userName,
                                             "userPassword",             "string", userPassword
                                         };
            object[] outParams;
            // Goes through the agent-method path, which encrypts whenever SoapEncryption is
            // enabled in the server configuration.
            retval = InvokeRemoteAgentMethod(targetWorkstation, cInfo, "CreateAndExecuteRemoteProcess", invokeMethodParams, out outParams);
            if (retval.Failed)
            { // .Success() may not be specified in the target method. (the framework will set ResultCode == -1 in this case)
                // Failure is raised as a COMException whose HRESULT is the result code, instead of
                // being returned.
                throw new COMException(string.Format("{0} returned failure HRESULT.", "CreateAndExecuteRemoteProcess"), retval.ResultCode);
            }

            createProcessResult = -1;    // initialize
            // The agent must return a createProcessResult triple typed "int" or "System.Int32";
            // RetrieveParamValue hands back a boxed int that is unboxed here.
            createProcessResult = (int)RetrieveParamValue(outParams, "createProcessResult");

            return retval;
        }

        private IEnumerable<string> GetWorkstationAddresses(WorkstationId target, ConnectionInfo cInfo)
        {
            var addresses = new List<string>();

            // Put a cached address first  -  there are issues if invoking a remote method on the first attempt
            string cachedAddress = AddressColumn.Get(new List<WorkstationId> {target}).FirstOrDefault();
            // A missing or empty cache entry adds nothing, so the list may then start with the
            // name or an IP instead.
            if (!string.IsNullOrEmpty(cachedAddress))
            {
                addresses.Add(cachedAddress);
            }

            // A missing name is replaced by a placeholder string, which still joins the candidate
            // list like any other address.
            string gotWksName = !string.IsNullOrEmpty(cInfo.WorkstationName) ? cInfo.WorkstationName : "<no name in connectionInfo>";

            // The mode only decides whether the name comes before or after the IPs: cached A, name
            // N and IPs B, C give A, N, B, C in IPv4ThenIPv6 mode and A, B, C, N otherwise.
            if (ServerConfig.Instance.AddressMode == EAddressMode.IPv4ThenIPv6)
            {
                addresses.Add(gotWksName);
                addresses.AddRange(cInfo.IPs.Select(ip => ip.ToString()));
            }
            else
            {
                addresses.AddRange(cInfo.IPs.Select(ip => ip.ToString()));
                addresses.Add(gotWksName);
            }

            // Remove duplicates while preserving order
            addresses = FilterIpv6Addresses(addresses).Distinct().ToList();

            // IPv6 literals are dropped before Distinct, and Distinct keeps the first occurrence,
            // so a cached address that also appears among the IPs stays first; e.g. A, N, A, B
            // becomes A, N, B.
            return addresses;
        }

        private string GetWorkstationAddress(WorkstationId workstationId, ConnectionInfo cInfo)
        {
            string bestAddressForWks = null;
            // Copied into a List so that failing addresses can be removed while each loop walks
            // over its own separate copy.
            List<string> addresses = GetWorkstationAddresses(workstationId, cInfo).ToList();

            var emptyVersion = new VersionNumber(0, 0, 0, 0, 0);
            // A missing agent version counts as 0.0.0.0.0, which sends the workstation down the
            // ping-based path below.
            var agentVersion = cInfo.CoreAgentVersion == null ? emptyVersion : new VersionNumber(cInfo.CoreAgentVersion);

            // Below 3.3 (e.g. 3.2 or 2.9) the first address in the ping order is used without
            // checking it; 3.3 and later verify each address by asking the agent which workstation
            // it is.
            if (agentVersion.Major < 3 || (agentVersion.Major == 3 && agentVersion.Minor < 3))
            {
                string message = String.Format("Workstation {0} is discovered or has version less than 3.3, using the old address discovery method", workstationId);
                m_tracer.Trace(message);

                bestAddressForWks = GetBestIpAddress(addresses);
            }
            else
            {
                // Walks a copy because addresses that reach the wrong workstation or no endpoint
                // are removed, leaving the second pass only the addresses that failed with some
                // other communication error.
                foreach (var address in new List<string>(addresses))
                {
                    try
                    {
                        // The configured delay runs before every probe, so probing n candidates
                        // costs up to n times SlowAgentWaitTime.
                        Thread.Sleep(ServerConfig.Instance.SoapComm.SlowAgentWaitTime);

                        // An address that answers as a different workstation is dropped, so the
                        // second pass will not accept it by negotiation alone.
                        if (GetRemoteWorkstationId(workstationId, address, cInfo) == workstationId)
                        {
                            m_tracer.Trace(String.Format("Found valid address {0} for workstation {1}", address, workstationId));
                            bestAddressForWks = address;
                            break;
                        }
                        else
                        {
                            m_tracer.Trace(String.Format("Connected to workstation {0} on address {1} but connected to the wrong workstation", workstationId, address));
                            addresses.Remove(address);
                        }
                    }
                    catch (EndpointNotFoundException)
                    {
                        string message = String.Format("EndpointNotFound for workstation {0} on {1}, will ignore this address", workstationId, address);
                        m_tracer.Trace(message);
                        addresses.Remove(address);
                    }
                    catch (CommunicationException ex)
                    {
                        // Other communication errors keep the address for the second pass;
                        // EndpointNotFoundException is a subclass of CommunicationException, so
                        // its narrower catch must stay before this one.
                        string message = String.Format("Communication with workstation {0} failed on {1}.  Will try other addresses.", workstationId, address);
                        m_tracer.Trace(message, ex);
                    }
                }

                // Second pass, run only when no address proved its identity: the first remaining
                // address that completes a session negotiation is taken, with no identity check.
                if (bestAddressForWks == null)
                {
                    foreach (var address in new List<string>(addresses))
                    {
                        try
                        {
                            Thread.Sleep(ServerConfig.Instance.SoapComm.SlowAgentWaitTime);

                            // A null negotiation result throws InvalidOperationException, which
                            // this loop does not catch, so it ends the whole search.
                            TestNegotiateSession(workstationId, address, cInfo);

                            //if the connect works then just save it
                            bestAddressForWks = address;
                            break;
                        }
                        catch (CommunicationException ex)
                        {
                            string message = String.Format("Communication with workstation {0} failed on {1}.  Will try other addresses.", workstationId, address);
                            m_tracer.Trace(message, ex);
                            addresses.Remove(address);
                        }
                    }
                }
            }

            // Both passes failing, or the ping path finding nothing, ends in
            // EndpointNotFoundException; ConnectToWorkstation calls this before its own try block,
            // so the exception reaches its caller.
            if (bestAddressForWks == null)
            {
                throw new EndpointNotFoundException();
            }

            return bestAddressForWks;
        }

        private void TestNegotiateSession(WorkstationId workstation, string address, ConnectionInfo cInfo)
        {
            // Uses a separate client whose negotiated key is thrown away, so the probe stores
            // nothing in SessionManager.
            using (var wks = new WksSoapHttpClient(workstation, address, cInfo, "SoapMethodHandler"))
            {
                // Seconds since 1970 in UTC, the same time base NegotiateAndSetSessionKey sends,
                // so the probe negotiates just as a real session would.
                var dt1 = new DateTime(1970, 1, 1, 0, 0, 0);
                TimeSpan ts = DateTime.Now.ToUniversalTime() - dt1;
                var secondsToAdd = Convert.ToInt64(ts.TotalSeconds);

                if (wks.NegotiateSessionKey(secondsToAdd) == null)
                {
                    throw new InvalidOperationException("Failed to negotiate session");
                }
            }
        }

        private WorkstationId GetRemoteWorkstationId(WorkstationId workstation, string address, ConnectionInfo cInfo)
        {
            // Asks for status over the unencrypted channel, so identity can be checked before any
            // session key exists.
            var unsecureInputParams = new object[]
            {
                "wmiClass", "string", "ObvilixEwi"
            };

            // The agent's result code comes back through this ref string and must parse as an
            // integer; 0 means the status was returned.
            string unsecureExceptionMessage = string.Empty;
            object[] outputParams;
            using (var wks = new WksSoapHttpClient(workstation, address, cInfo, "SoapMethodHandler"))
            {
                outputParams = wks.WksExecUnencryptedMethod("GetStatus", unsecureInputParams, ref unsecureExceptionMessage);
            }
            int resultCode = int.Parse(unsecureExceptionMessage);

            if (resultCode == 0)
            {
                // The status XML is read from index 2, the value slot of the first returned
                // triple, and parsed to get the reporting workstation's id.
                return WorkstationStatusGenerator.CreateFromXml((string)outputParams[2]).WorkstationId;
            }

            m_tracer.Trace(string.Format("Unencrypted GetStatus failed on address {0} with error: {1}", address, resultCode));
            // Any other code becomes a CommunicationException, which GetWorkstationAddress treats
            // as a failed address worth keeping rather than a wrong workstation.
            throw new CommunicationException("Error retrieving unsecure status");
        }

        private string GetBestIpAddress(IEnumerable<string> ipAddresses)
        {
            // Returns the first address in the order GetOrderedAddressesByPinging produces, or
            // null when it returns none, which GetWorkstationAddress then turns into
            // EndpointNotFoundException.
            var ping = new Ping();
            List<string> addressesOrderedByPing = ping.GetOrderedAddressesByPinging(ipAddresses.ToList());

            if (addressesOrderedByPing.Count > 0)
            {
                return addressesOrderedByPing[0];
            }

            return null;
        }

        private CommunicationResult InvokeRemoteAgentMethod_Helper(WksSoapHttpClient wksSoapHttpClient, WorkstationId targetWorkstation, ConnectionInfo cInfo, string methodName, object[] inputParams, out object[] outputParams, bool useEncryption)
        {
            outputParams = null;
            // Encryption needs both the caller's request and the configured SoapEncryption flag;
            // with the flag off, agent methods go out unencrypted and no session is negotiated.
            var supportsSecure = ServerConfig.Instance.SoapComm.SoapEncryption;
            bool bEncrypt = useEncryption && supportsSecure;

            // Validate session...
            if (bEncrypt)
            {
                // Guid.Empty is the lookup's answer for no session, and only then is a key
                // negotiated.
                Guid cachedSessionStateHandle = SessionManager.Instance.HandleLookup(targetWorkstation);
                if (Guid.Empty == cachedSessionStateHandle)        // session not in lookup table; negotiate a new session
                {
                    try
                    {
                        // Only SecureCommException is handled here; a FaultException or
                        // InvalidOperationException from negotiation propagates out of this method
                        // to ConnectToWorkstation.
                        cachedSessionStateHandle = NegotiateAndSetSessionKey(wksSoapHttpClient);
                    }
                    catch (SecureCommException ex)
                    {
                        m_tracer.Trace("In SecureSoapCommProvider.InvokeRemoteAgentMethod_Helper(): Initial case: There was a problem negotiating the session key. ");
                        return HandleSecureCommException(ex);
                    }
                }

                // Written even when the handle came from the lookup, so the table always holds the
                // handle this call uses.
                SessionManager.Instance.UpdateInsertHandleLookupEntry(targetWorkstation, cachedSessionStateHandle);

                // Stamps the session as used; an expired session is only logged and the call goes
                // ahead, relying on the retry path if the agent rejects it.
                if (SessionManager.Instance.TimeStampCallerAndCheckIfTimeExpired(cachedSessionStateHandle))
                {
                    m_tracer.Warning("In SecureSoapCommProvider.InvokeRemoteAgentMethod(2): Newly negotiated session key already expired. Invoking remote agent method may succeed if the agent time is different than the console. ");
                }
            }

            try
            {
                string exceptionMessage = "";
                // Built inside the try, but a mislabelled byte[] raises ArgumentException, which
                // neither catch below handles, so it leaves this method without a retry.
                object[] inputParamsWithMethodName = GenerateInputParams("internal\\Obvilix|ObvilixEwi_Internal|", methodName, inputParams);

                if (bEncrypt) // Get current handle, update number of uses for this session
                {
                    Guid currentSessionStateHandle = SessionManager.Instance.HandleLookup(targetWorkstation);
                    // Uses are counted before the call is made, unlike the WMI path, which counts
                    // a use only after the agent answers.
                    SessionManager.Instance.DecrementNumUses(currentSessionStateHandle);
                }

                // Update the sessionStateHandle variable in case it has changed
                Guid sessionStateHandle = SessionManager.Instance.HandleLookup(targetWorkstation);
                // Session state is passed only when encrypting; the unencrypted call sends null.
                outputParams = wksSoapHttpClient.WksExecFunction("InvokeAgentMethod", inputParamsWithMethodName, ref exceptionMessage, bEncrypt ? SessionManager.Instance.GetSessionState(sessionStateHandle) : null, bEncrypt);                

                return new SoapCommunicationResult(ESoapCommunicationError.None);
            }
            catch (SecureCommException) // cannot decrypt message
            {
                // A decrypt failure or any SOAP fault leads to exactly one renegotiated retry
                // through InvokeAgainRemoteMethod; isRemoteAgentMethod set to true keeps the retry
                // on InvokeAgentMethod.
                return InvokeAgainRemoteMethod(wksSoapHttpClient, targetWorkstation, cInfo, "internal\\Obvilix|ObvilixEwi_Internal|", methodName, inputParams, out outputParams, bEncrypt, true);
            }
            catch (FaultException) // Session could have expired
            {
                m_tracer.Trace("SecureSoapCommProvider.InvokeRemoteAgentMethod(2): Invalid session caught (Session expired?) Creating new session. ");
                // Every fault is caught here, a bad-target fault included, so it is retried on the
                // same client, and ConnectToWorkstation sees a fault only if the retry throws one.
                return InvokeAgainRemoteMethod(wksSoapHttpClient, targetWorkstation, cInfo, "internal\\Obvilix|ObvilixEwi_Internal|", methodName, inputParams, out outputParams, bEncrypt, true);
            }
        }

        //
        // processes the negotiate key response and returns a sessionState object containing session key, salt, and encrypted message struct
        // Throws a SecureCommException if cannot decrypt the response 
        private SessionState GetSessionStateFromNegotiateKeyResponse(string NegotiateSKResult)
        {
            // convert from base64 string to byte array
            var encryptedData = Convert.FromBase64String(NegotiateSKResult);

            // convert to string
            var negotiateSKResponse = System.Text.Encoding.Unicode.GetString(encryptedData);

            // The base64 payload is read as UTF-16 text (Encoding.Unicode) and decrypted with the
            // certificate held in State; a malformed base64 string throws FormatException before
            // this point.
            SessionState sessionState = null;
            try
            {
                // decrypt the encrypted response with the server's private key.
                sessionState = SecureCommCS.DecodeNegotiateKeyResponse(negotiateSKResponse, State.Certificate, true);
            }
            catch (SecureCommException)
            {
                //throw an exception for caller to handle;
                throw;
            }

            return sessionState;
        }

        // Helper that will negotiate and return the sessionStateHandle.  Handle is also added to the SessionManager.
        // Throws FaultException if there was a problem retrieving the negotiate key results
        // Throws SecureCommException if there was a problem processing the session state from the negotiate key results
        private Guid NegotiateAndSetSessionKey(WksSoapHttpClient wksSoapHttpClient)
        {
            // Remains Guid.Empty when decoding gives a null state; Guid.Empty is what the callers
            // treat as no session, so a later call negotiates again.
            var sessionStateHandle = Guid.Empty;

            //Compute secondsToAdd - the coreserver's local time in seconds since 1/1/1970 to use as the current time in UTC
            //for computing a message token during a session.  This creates a known time context between the core server and agents.
            // We must be sure to do an ToUniversalTime() comparison in computing the seconds, because a call to NegotiateSessionKey may 
            // occur during an invoke method call.  If the core server and agent(s) are in different time zones and the core server does a local
            // seconds query, the encryption between the core server and agent may not be the same.
            var dt1 = new DateTime(1970, 1, 1, 0, 0, 0);
            TimeSpan ts = DateTime.Now.ToUniversalTime() - dt1;
            // Convert.ToInt64 rounds to the nearest whole second instead of truncating, so 86400.6
            // seconds becomes 86401.
            var secondsToAdd = Convert.ToInt64(ts.TotalSeconds);

            string negotiateSKResult = null;
            try
            {
                // Faults are traced and rethrown so that the caller's retry or address logic sees
                // the original exception.
                negotiateSKResult = wksSoapHttpClient.NegotiateSessionKey(secondsToAdd);
            }
            catch (FaultException)
            {
                m_tracer.Trace("In SecureSoapCommProvider.NegotiateAndSetSessionkey(): Error negotiating session key. ");
                throw;
            }

            if (negotiateSKResult != null)  // we must have a non-null response to process
            {
                SessionState sessionState = null;
                try
                {
                    sessionState = GetSessionStateFromNegotiateKeyResponse(negotiateSKResult);
                }
                catch (FaultException)
                {
                    m_tracer.Trace("In SecureSoapCommProvider.NegotiateAndSetSessionkey(): Error retrieving session state from negotiate key response. Session state may be invalid, or security properties are not valid.");
                    throw;
                }
                catch (SecureCommException)
                {
                    m_tracer.Trace("In SecureSoapCommProvider.NegotiateAndSetSessionKey(): Could not decrypt the NegotiateKeyResponse. ");
                    throw;
                }

                if (sessionState != null)
                {
                    sessionStateHandle = SessionManager.Instance.SetSessionState(sessionState);  // set/retrieve sessionStateHandle
                }
            }
            else                        // was null; cannot continue
            {
                m_tracer.Error("In SecureCommProvider.NegotiateAndSetSessionKey(): Returned session key result is null");
                // A null reply throws InvalidOperationException, which none of the invoke helpers
                // in this class catch.
                throw new InvalidOperationException("Invalid Session Key Result returned");
            }

            return sessionStateHandle;
        }

        // Converts an array of input parameters to an array with the method name as the first argument
        private object[] GenerateInputParams(string serviceName, string methodName, object[] input)
        {
            // A null input gives a one-element array holding only the combined service and method
            // name.
            int inputParamsLength = input == null ? 0 : input.Length;
            var inputParams = new object[inputParamsLength + 1];	// add 1 for method name
            // Callers pass a service prefix ending in '|', so the method name is appended right
            // after it as a single token.
            inputParams[0] = serviceName + methodName;
            if (input != null)
            {
                // Only references are copied, so the caller's array is untouched when byte[]
                // values are replaced below.
                Array.Copy(input, 0, inputParams, 1, inputParamsLength);    // copy input params to inputParams, keep method name at index 0
            }

            // If any input parameters are of type "base64binary", encode their byte arrays into base64 strings
            for (var i = 1; i < inputParams.Length; ++i)
            {
                // Starts at index 1, so for aligned triples the element before a value is its type
                // slot: with input [name, "base64binary", bytes], index 3 holds the bytes and
                // index 2 the type.
                if (inputParams[i] is byte[])   // is this item a byte array?
                {
                    if ("base64binary" == (string)inputParams[i - 1])   // is the previous item type set to "base64binary"?
                    {
                        inputParams[i] = Convert.ToBase64String((byte[])inputParams[i]);    // convert to base64 string and set the array item
                    }
                    else
                    {   // throw exception saying that they need to prepend base64binary to the array specifying the parameter type
                        // A byte[] whose type slot is not exactly "base64binary" is rejected
                        // instead of being sent as raw bytes.
                        throw new ArgumentException(string.Format("Input parameter is actually of type byte[] but parameter type is specified as {0}.  Please set the parameter type (the array element preceeding the byte[]) to {1}", 
                            inputParams[i - 1], "base64binary"));
                    }
                }
            }
            return inputParams;
        }

        CommunicationResult InvokeRemoteMethod_UsingSpecificSoapClient(WksSoapHttpClient wksSoapHttpClient, 
                                                                       WorkstationId targetWorkstation, 
                                                                       ConnectionInfo cInfo, 
                                                                       string serviceName, 
                                                                       string methodName, 
                                                                       object[] inputParams, 
                                                                       out object[] outputParams)
        {
            //We want each workstation to be synchronized.
            //We could possible create 1000 locks for each workstation
            //Or use synchronization map to "never" remove the synchronization objects
            object lockObject;
            // The map lock is held only for the lookup, so calls to different workstations run in
            // parallel while calls to the same workstation queue on its own object.
            lock (m_SynchronizationMap)
            {
                if(!m_SynchronizationMap.TryGetValue(targetWorkstation, out lockObject ))
                {
                    lockObject = new object();
                    m_SynchronizationMap[targetWorkstation] = lockObject;
                }
            }

            CommunicationResult result = null;
            // The whole helper, including session negotiation and any retry, runs under the
            // workstation lock, so two threads on this path cannot negotiate competing sessions
            // for one workstation.
            lock (lockObject)
            {
                result = InvokeRemoteMethod_Helper(wksSoapHttpClient, targetWorkstation, cInfo, serviceName, 
                    methodName, inputParams, out outputParams, true);
            }

            // A null result is mapped to InvokeMethodError so that callers such as the chunk loop
            // can always test Failed.
            if (result == null)
            {
                result = new SoapCommunicationResult(ESoapCommunicationError.InvokeMethodError);
            }

            return result;
        }

        private CommunicationResult InvokeRemoteMethod_Helper(WksSoapHttpClient wksSoapHttpClient, WorkstationId targetWorkstation, ConnectionInfo cInfo, string serviceName, string methodName, object[] inputParams, out object[] outputParams, bool useEncryption)
        {
            if (wksSoapHttpClient == null)
            {
                throw new ArgumentNullException("'WksSoapHttpClient' argument in InvokeRemoteMethod_Helper cannot be null");
            }

            outputParams = null;
            // Unlike the agent-method path, the configured SoapEncryption flag is not consulted
            // here, so a WMI invoke requested with encryption always uses a session.
            const bool supportsSecure = true;
            bool bEncrypt = useEncryption && supportsSecure;

            if (bEncrypt) // Validate session...
            {
                bool bNewSessionKeyAdded = false;
                Guid currentSessionStateHandle = SessionManager.Instance.HandleLookup(targetWorkstation);
                Guid newSessionStateHandle = Guid.Empty;

                if (currentSessionStateHandle == Guid.Empty)        // session not in lookup table; negotiate a new session
                {

                    // get the MAC in console, to distinguish in log
                    // use the first Mac as identifier
                    string macOfConsole = string.Empty;
                    // The first adapter's MAC only labels the trace line; a null or empty adapter
                    // list leaves it blank.
                    if( cInfo.IpAdapters != null && cInfo.IpAdapters.Count > 0)
                    {
                        macOfConsole = cInfo.IpAdapters[0].MACAddress.ToString();
                    }

                    m_tracer.Trace(
                             "SessionStateHandle Lookup for Workstation '" + cInfo.WorkstationName +
                             "', MAC address = '"
                             + macOfConsole + 
                             "' , GUID = '"
                             + targetWorkstation.guid.ToString() +
                             "'. HANDLE = '" + currentSessionStateHandle.ToString() + "' ");

                    try
                    {
                        // SecureCommException becomes a security result; a FaultException or
                        // InvalidOperationException from negotiation propagates to the caller.
                        newSessionStateHandle = NegotiateAndSetSessionKey(wksSoapHttpClient);
                    }
                    catch (SecureCommException ex)
                    {
                        m_tracer.Trace("In SecureSoapCommProvider.InvokeRemoteMethod_Helper(): Initial case: There was a problem negotiating the session key. ");
                        return HandleSecureCommException(ex);
                    }

                    bNewSessionKeyAdded = true;

                    m_tracer.Trace("New session negotiated. The currentSessionStateHandle is " + currentSessionStateHandle.ToString() + 
                        "; New sessionStateHandle is " + newSessionStateHandle.ToString() + " for thread containing sessionStateHandle object " + newSessionStateHandle.GetHashCode().ToString());
                }

                if (bNewSessionKeyAdded)
                {
                    // Stores the new handle for the workstation; the current handle is always
                    // Guid.Empty on this branch, so no old session is removed.
                    UpdateSessionStateLookupTables(targetWorkstation, currentSessionStateHandle, newSessionStateHandle);
                }
            }

            // Built outside the try, so an ArgumentException about a mislabelled byte[] propagates
            // instead of starting a retry.
            var inputParamsWithMethodName = GenerateInputParams(serviceName, methodName, inputParams);

            try
            {
                string exceptionMessage = "";
                // Read again so the call uses the handle just stored or found above.
                var sessionStateHandle = SessionManager.Instance.HandleLookup(targetWorkstation);
                outputParams = wksSoapHttpClient.WksExecFunction("InvokeWMIMethod", inputParamsWithMethodName, ref exceptionMessage, bEncrypt? SessionManager.Instance.GetSessionState(sessionStateHandle) : null,bEncrypt);
                if (bEncrypt)
                {
                    // Counted only after the agent answered, so a call that throws uses nothing
                    // from the session.
                    SessionManager.Instance.DecrementNumUses(sessionStateHandle);
                }

                m_tracer.Trace("SecureSoapCommProvider.InvokeRemoteMethod(1): WMI method invoke completed successfully.");

                // A null reply from a call that did not throw is reported as InvokeMethodError.
                if (outputParams != null)
                    return new SoapCommunicationResult(ESoapCommunicationError.None);
                else
                    return new SoapCommunicationResult(ESoapCommunicationError.InvokeMethodError);
            }
            catch (SecureCommException)
            {
                m_tracer.Warning("In SecureSoapCommProvider.InvokeRemoteMethod_Helper(): Cannot decrypt the message; session key and/or encrypted data may not be compatable. ");
                // isRemoteAgentMethod set to false keeps the retry on InvokeWMIMethod with the
                // same service prefix.
                return InvokeAgainRemoteMethod(wksSoapHttpClient, targetWorkstation, cInfo, serviceName, methodName, inputParams, out outputParams, bEncrypt, false);
            }
            catch (FaultException ex)
            {
                // The message is built only for the substring check below; the inner message is
                // appended only when the outer message is non-empty.
                string errMsg = "In SecureSoapCommProvider.InvokeRemoteMethod(): SOAP fault exception caught while executing InvokeWMIMethod. ";
                if (ex.Message != null && ex.Message != string.Empty)
                {
                    errMsg += " Exception: " + ex.Message;
                    if (ex.InnerException != null && ex.InnerException.Message != null && ex.InnerException.Message != string.Empty)
                    {
                        errMsg += " Inner exception: " + ex.InnerException.Message;
                    }
                }
                // This check and the next only choose what to trace; every fault, whatever its
                // code, falls through to a single retry.
                if (errMsg.ToLowerInvariant().Contains("cannot understand communication"))
                {
                    m_tracer.Trace("SecureSoapCommProvider.InvokeRemoteMethod(1): ERROR: SOAP message (invokeRemoteMethod request) cannot be understood by the agent. Possible causes include agent not being able to decrypt the message using its session key, or the agent does not support encryption. ", ex);
                }

                if (ex.Code.Name.ToLowerInvariant().EndsWith("securecomm.invalidsession"))
                {
                    m_tracer.Trace("SecureSoapCommProvider.InvokeRemoteMethod(1): Invalid session caught (Session expired?) Creating new session. ");
                }

                // Because every fault is caught, a bad-target fault is retried on the same client
                // after renegotiation; ConnectToWorkstation sees a fault only if the retry throws
                // one that is not an invalid-session fault.
                return InvokeAgainRemoteMethod(wksSoapHttpClient, targetWorkstation, cInfo, serviceName, methodName, inputParams, out outputParams, bEncrypt, false);
            }
        }

        // Sends the file in chunks using the remote SendFileAppendChunk method.
        // Expects the caller to pass in fully validated params.
        // Throws SendFileOverSOAPCommunicationException
        // Throws any exceptions thrown by the called subordinate helper methods.
        // Returns the remote file full path name that was given to the created file as the result of the sending file process
        private string SendFileInChunks(FileTransferParams fileTransferParams)
        {
            // Step 1: set up begin send file, clearing the file handle.
            string remoteFileFullPath = null;
            // The rethrow keeps the original stack; other exceptions from BeginSendFile, such as
            // the one for a missing temp file name, also propagate unchanged.
            try
            {
                remoteFileFullPath = BeginSendFile(fileTransferParams);
            }
            catch (SendFileOverSOAPCommunicationException)
            {
                throw;
            }

            // Step 2: invoke the remote append method for as many chunks needed
            // if we have a remoteFileFullPathName returned to us, then we have a valid remote handle
            if (remoteFileFullPath != null)
            {
                // Any exception from the connection or the chunk loop is caught below, which
                // deletes the remote temp file before rethrowing.
                try
                {
                    // One client from ConnectToWorkstation carries every chunk of the file.
                    ConnectToWorkstation(fileTransferParams.TargetWks, fileTransferParams.ConnInfo, wksSoapHttpClient =>
                    {
                        // The chunker is disposed when the loop ends or throws.
                        using (var fileChunker = m_FileCache.GetFileChunker(fileTransferParams.FilePath))
                        {
                            int chunkNumber = 0;

                            while (!fileChunker.Finished)
                            {
                                //fetch the next chunk of the file
                                var hexStringOfChunkData = fileChunker.NextChunk();
                                ++chunkNumber; //increment manually since iterator must continue even during exceptions

                                // Each chunk gets up to three attempts: failed attempts 1 and 2
                                // are traced and retried, and a failed attempt 3 deletes the
                                // remote file and throws.
                                var maxRetries = 3;
                                for (int attemptNum = 1; attemptNum <= maxRetries; ++attemptNum)
                                {
                                    // call SendFileAppendChunk to server and get "success" or "fail" response
                                    var invokeMethodParams = new object[]{
                                                            "createdFileFullPath",  "string", remoteFileFullPath,
                                                            "blobArrayAsBase64String",    "string", hexStringOfChunkData
                                                        };

                                    // The configured delay runs before every attempt, so a
                                    // 10-chunk file sent with no failures waits ten times
                                    // SlowAgentWaitTime.
                                    Thread.Sleep(ServerConfig.Instance.SoapComm.SlowAgentWaitTime);
                                    object[] outParams;
                                    CommunicationResult result;
                                    // Encrypted chunks go through the locked WMI path on this same
                                    // client; unencrypted ones go straight to
                                    // UnencryptedFileTransfer. An exception, unlike a failed
                                    // result, skips the retry loop.
                                    if (fileTransferParams.EncryptData)
                                    {
                                        result = InvokeRemoteMethod_UsingSpecificSoapClient(wksSoapHttpClient, fileTransferParams.TargetWks, fileTransferParams.ConnInfo, "root\\Obvilix|ProductUpdater_2|", "SendFileAppendChunk", invokeMethodParams, out outParams);
                                    }
                                    else
                                    {
                                        result = UnencryptedFileTransfer(wksSoapHttpClient, "SendFileAppendChunk", invokeMethodParams, out outParams);
                                    }

                                    if (result.Failed)
                                    {
                                        if (attemptNum == maxRetries)   // the max number of retries failed; throw exception
                                        {
                                            m_tracer.Trace("SecureSoapCommProvider.SendFileInChunks(): The max attempts to send per chunk (" + maxRetries + ") for chunk #" + chunkNumber + "has been reached, the chunk could not be appended. Bailing out and deleting the remote file. ");
                                            // The params are copied so that only FilePath changes,
                                            // pointing the delete at the remote temp file instead
                                            // of the local source.
                                            var deleteFileParams = new FileTransferParams(fileTransferParams);
                                            deleteFileParams.FilePath = remoteFileFullPath;
                                            DeleteFile(deleteFileParams);
                                            // A result that is not a SoapCommunicationResult (for
                                            // example a security result from session negotiation)
                                            // is reported as a SOAP invoke error.
                                            throw new SendFileOverSOAPCommunicationException("Error in SendFileAppendChunk, hr = " + result.ResultCode, (result as SoapCommunicationResult) ?? new SoapCommunicationResult(ESoapCommunicationError.InvokeMethodError));
                                        }
                                        else // retry the chunk send
                                        {
                                            m_tracer.Trace("SecureSoapCommProvider.SendFileInChunks(): Failed to append chunk #" + chunkNumber + ". Retrying. This was attempt #" + attemptNum + " of " + maxRetries + ".");
                                        }
                                    }
                                    else  // exit then retry loop, continue to chunk sending/iterator
                                    {
                                        m_tracer.Trace("SecureSoapCommProvider.SendFileInChunks(): Chunk #" + chunkNumber + "appended successfully. ");
                                        break;
                                    }
                                }
                            }
                        }
                    });
                }
                catch (Exception ex)
                {
                    // Any exception, including address lookup failures, leads to a best-effort
                    // delete of the remote file before it is rethrown to SendFile.
                    m_tracer.Trace("Exception caught in SecureSoapCommProvider.SendFileInChunks(). ", ex);
                    var param = new FileTransferParams(fileTransferParams);
                    param.FilePath = remoteFileFullPath;
                    DeleteFile(param);  // cleanup, on best effort basis, if file couldn't be sent
                    throw;
                }
            }
            else
            {
                throw new InvalidOperationException("Code should not reach here. RemoteFilePath is null but should not be");
            }

            return remoteFileFullPath;
        }

        // Deletes a file on the agent; errors are traced and otherwise ignored
        private void DeleteFile(FileTransferParams fileTransferParams)
        {
            // Every exception is swallowed, including EndpointNotFoundException from connecting,
            // so cleanup never replaces the exception its caller is about to rethrow.
            try
            {
                object[] removeFileParams = { "fileFullPath", "string", fileTransferParams.FilePath };

                // The delete uses the same encryption choice as the transfer: encrypted deletes go
                // through InvokeRemoteMethod, which connects by itself, and unencrypted ones need
                // an explicit ConnectToWorkstation.
                if (fileTransferParams.EncryptData)
                {
                    InvokeRemoteMethod(fileTransferParams.TargetWks, fileTransferParams.ConnInfo, "root\\Obvilix|ProductUpdater_2|", "RemoveFile", removeFileParams, out object[] outParams);
                }
                else
                {
                    ConnectToWorkstation(fileTransferParams.TargetWks, fileTransferParams.ConnInfo, soapClient =>
                    {
                        UnencryptedFileTransfer(soapClient, "RemoveFile", removeFileParams, out object[] outParams);
                    });
                }
            }
            catch (Exception e)
            {
                m_tracer.Trace(String.Format("Updater.DeleteFile got exception, {0}", e.Message));
            }
        }

        // Invokes the first part of send file; namely, the SendFileBegin method.  
        // Throws SendFileOverSOAPCommunicationException any problems invoking the remote method (and also releases the file handle on the remote agent)
        // On success, returns the full path of the temp file that was created on the remote agent as a string
        private string BeginSendFile(FileTransferParams fileTransferParams)
        {
            string tempRemoteFullFilePath = null;

            string requestedFileName = null;
            // When a matching filename is required, only the name part of the local path is sent,
            // e.g. C:\pkg\setup.msi sends setup.msi; otherwise the triple carries null.
            if (fileTransferParams.RequireFilenameToMatch)
                requestedFileName = Path.GetFileName(fileTransferParams.FilePath);

            // The data location is sent as its integer enum value, typed "int".
            object[] invokeMethodParams = {
                "enumObvilixDataLocationCode", "int", (int)fileTransferParams.DataLocation,
                "optRequestedFilename", "string", requestedFileName
            };

            object[] outParams = null;
            // Holds a failure result until one of the branches below assigns the real result.
            CommunicationResult result = new SoapCommunicationResult(ESoapCommunicationError.InvokeMethodError);

            if (fileTransferParams.EncryptData)
            {
                try
                {
                    result = InvokeRemoteMethod(fileTransferParams.TargetWks, fileTransferParams.ConnInfo, "root\\Obvilix|ProductUpdater_2|", "SendFileBegin", invokeMethodParams, out outParams);
                }
                catch (FaultException ex)
                {
                    // Faults whose code name contains "Header." are rethrown unchanged and leave
                    // SendFile as faults; every other fault becomes CannotCreateDestinationFile.
                    if (ex.Code.Name.Contains("Header."))
                    {
                        throw;
                    }
                    else
                    {
                        throw new SendFileOverSOAPCommunicationException("Error occurred while invoking SendFileBegin.", new FileTransferCommunicationResult(EFileTransferCommunicationError.CannotCreateDestinationFile));
                    }
                }
            }
            else
            {
                ConnectToWorkstation(fileTransferParams.TargetWks, fileTransferParams.ConnInfo, soapClient =>
                {
                    result = UnencryptedFileTransfer(soapClient, "SendFileBegin", invokeMethodParams, out outParams);
                });
            }

            // if successful, get the remote create the file path and name
            if (result.Succeeded)
            {
                // The agent must return a createdFileFullPath triple; a success without it throws
                // a plain Exception, which SendFile does not turn into a result.
                tempRemoteFullFilePath = (string)RetrieveParamValue(outParams, "createdFileFullPath");
                if (tempRemoteFullFilePath == null)
                    throw new Exception("Call to workstation 'SendFileBegin' method claimed it succeeded but it did not return expected temp file name.");
                else
                    m_tracer.Trace(String.Format("Updater successfully called {0} on the workstations, got filename {1}", "SendFileBegin", tempRemoteFullFilePath));
            }
            else
            {
                // A failed result is reported as CannotCreateDestinationFile, which SendFile maps
                // through its FileTransferCommunicationResult branch.
                throw new SendFileOverSOAPCommunicationException("Error occurred while invoking SendFileBegin.", new FileTransferCommunicationResult(EFileTransferCommunicationError.CannotCreateDestinationFile));
            }

            return tempRemoteFullFilePath;
        }


        private void UpdateSessionStateLookupTables(WorkstationId targetWorkstation, Guid currentSessionStateHandle, Guid newSessionStateHandle)
        {
            // The old session is removed before the new handle is written, so the lookup never
            // points at a removed session; Guid.Empty means there is nothing to remove.
            if (currentSessionStateHandle != Guid.Empty)
            {
                m_tracer.Trace("Old handle found with handle = " + currentSessionStateHandle.ToString() + ". Removing Handle. ");
                // remove the old sessionState if it is still there
                SessionManager.Instance.RemoveSessionState(currentSessionStateHandle);
            }
            SessionManager.Instance.UpdateInsertHandleLookupEntry(targetWorkstation, newSessionStateHandle);

            m_tracer.Trace("Updated HandleLookup table with new handle = " + newSessionStateHandle.ToString() + ". for target Workstation = " + targetWorkstation);
        }

        #region "Helpers"

        /// <summary>
        /// Applies the same path and command-line checks as CreateRemoteProcess, but calls
        /// CreateProcess on the updater service over the encrypted WMI path with two triples and no
        /// credentials.
        /// </summary>
        private CommunicationResult CreateAndExecuteRemoteProcess_Helper(WorkstationId targetWks, ConnectionInfo cInfo, string remote_PathAndFileNameOfImage, string commandLineOptions)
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

            CommunicationResult retval;

            var invokeMethodParams = new object[] {
                "processFilenameAndPath",      "string", remote_PathAndFileNameOfImage,
                "processCommandLineOptions",    "string", commandLineOptions
            };

            object[] outParams;
            retval = InvokeRemoteMethod(targetWks, cInfo, "root\\Obvilix|ProductUpdater_2|", "CreateProcess", invokeMethodParams, out outParams);
            if (retval.Failed)
            { // .Success() may not be specified in the target method. (the framework will set ResultCode == -1 in this case)
                // Failure is raised as a COMException whose HRESULT is the result code.
                throw new COMException(string.Format("{0} returned failure HRESULT.", "CreateProcess"), retval.ResultCode);
            }

            int createProcessResult = (int)RetrieveParamValue(outParams, "createProcessResult");

            return retval;
        }

        private CommunicationResult InvokeAgainRemoteMethod(WksSoapHttpClient wksSoapHttpClient, WorkstationId targetWorkstation, ConnectionInfo cInfo, string serviceName, string methodName, object[] inputParams, out object[] outputParams, bool useEncryption, bool isRemoteAgentMethod) // is this an InvokeAgentMethod call?
        {
            outputParams = null;

            object[] inputParamsWithMethodName = null;
            // isRemoteAgentMethod picks the SOAP operation, so the retry uses the same operation
            // as the call that failed.
            string method = isRemoteAgentMethod ? "InvokeAgentMethod" : "InvokeWMIMethod";

            // The array is rebuilt with the same base64 conversion as the first attempt.
            inputParamsWithMethodName = GenerateInputParams(serviceName, methodName, inputParams);  // method name at beginning

            // Negotiation here happens whether or not useEncryption is set, and the old handle is
            // read first so that UpdateSessionStateLookupTables can remove its session.
            Guid currentSessionStateHandle = SessionManager.Instance.HandleLookup(targetWorkstation);
            Guid newSessionStateHandle = Guid.Empty;
            try
            {
                // A SecureCommException becomes a security result; faults and
                // InvalidOperationException from negotiation propagate to the caller.
                newSessionStateHandle = NegotiateAndSetSessionKey(wksSoapHttpClient);
            }
            catch (SecureCommException ex)
            {
                m_tracer.Trace("In SecureSoapCommProvider.InvokeAgainRemoteMethod(): A SecureCommException has been caught when trying to retry invoking the remote method while negotiating a new session key");
                return HandleSecureCommException(ex);
            }

            UpdateSessionStateLookupTables(targetWorkstation, currentSessionStateHandle, newSessionStateHandle);

            m_tracer.Trace("SecureSoapCommProvider.InvokeAgainRemoteMethod(): New Session created. Re-executing WMI method Invoke.");

            try
            {
                string exceptionMessage = "";
                // Uses the new handle directly instead of looking it up again, and no use is
                // counted down on this retry path.
                outputParams = wksSoapHttpClient.WksExecFunction(method, inputParamsWithMethodName, ref exceptionMessage, useEncryption ? SessionManager.Instance.GetSessionState(newSessionStateHandle) : null, useEncryption);

                return new SoapCommunicationResult(ESoapCommunicationError.None);
            }
            catch (FaultException ex)
            {
                // Only a second invalid-session fault becomes a result; other faults are rethrown,
                // and a SecureCommException from this call is not caught here.
                if (ex.Code.Name.ToLowerInvariant().EndsWith("securecomm.invalidsession"))
                {
                    m_tracer.Error("Error executing InvokeAgainRemoteMethod(1): Invalid session encountered twice in a row. Check that the agent and server date/time and security encryption settings are the same. ", ex);
                    return new SecurityCommunicationResult(ESecureCommunicationError.InvalidSession);
                }
                else  // report exception
                {
                    throw;
                }
            }
        }

        // Handles a secure message exception and determines the correct portion of the SecurityCommunicationResult to return to the caller
        private CommunicationResult HandleSecureCommException(SecureCommException ex)
        {
            // Maps the two known reasons to matching security results and every other reason to a
            // generic Error result.
            switch (ex.Reason)
            {
                case SecureCommException.ESecureCommReason.PrivatePublicKeyMismatch:
                    m_tracer.Trace("In HandleSecureCommException(): There was a problem decrypting the SessionKeyResponse data from the workstation. ");
                    return new SecurityCommunicationResult(ESecureCommunicationError.PrivatePublicKeyMismatch);
                case SecureCommException.ESecureCommReason.ErrorRetrievingPublicKey:
                    m_tracer.Trace("In HandleSecureCommException(): There was a problem retrieving the public key on the workstation. ");
                    return new SecurityCommunicationResult(ESecureCommunicationError.UnknownPublicKey);
                default:
                    m_tracer.Trace("In HandleSecureCommException(): An unknown SecureCommException is being handled.", ex);
                    return new SecurityCommunicationResult(ESecureCommunicationError.Error);
            }
        }

        #endregion

        /// <summary>
        /// Runs the callback against each candidate address in turn until one call completes
        /// without an endpoint-not-found or bad-target fault. Any other exception from the callback
        /// propagates at once and no later address is tried. Agents at 3.4.1 or newer reject calls
        /// aimed at the wrong machine with a Header.Obvilix.BadTarget fault, so every address can
        /// be tried directly. Older agents get a single address that GetWorkstationAddress has
        /// already checked.
        /// </summary>
        private void ConnectToWorkstation(WorkstationId targetWorkstation, ConnectionInfo connectionInfo, Action<WksSoapHttpClient> callback)
        {
            var emptyVersion = new VersionNumber(0, 0, 0, 0, 0);
            // A missing agent version counts as 0.0.0.0.0, below the header-checking threshold.
            var agentVersion = connectionInfo.CoreAgentVersion == null ? emptyVersion : new VersionNumber(connectionInfo.CoreAgentVersion);
            IEnumerable<string> addresses;
            // From 3.4.1 on, every candidate is tried in order; older agents first go through
            // GetWorkstationAddress, whose probing may throw EndpointNotFoundException before any
            // callback runs.
            if (AgentChecksSoapHeader(agentVersion))
            {
                addresses = GetWorkstationAddresses(targetWorkstation, connectionInfo);
            }
            else
            {
                string address = GetWorkstationAddress(targetWorkstation, connectionInfo);
                addresses = new List<string> { address };
            }

            var comunicated = false; // Flag to see if we even communicated with any of the addresses
            foreach (var address in addresses)
            {
                // A new client per address, disposed after each attempt whether or not the
                // callback completed.
                using (var wksSoapHttpClient = new WksSoapHttpClient(targetWorkstation, address, connectionInfo, "SoapMethodHandler"))
                {
                    try
                    {
                        // The callback runs at most once per address; an exception other than the
                        // two handled kinds leaves the loop, and the remaining addresses are not
                        // tried.
                        callback(wksSoapHttpClient);
                        comunicated = true;
                        // Only a completed callback updates the cached address, which
                        // GetWorkstationAddresses puts first next time.
                        AddressColumn.Update(targetWorkstation, address);
                        break;
                    }
                    catch (EndpointNotFoundException)
                    {
                        string message = string.Format("Handled endpoint not found for workstation {0} on address {1}", targetWorkstation, address);
                        m_tracer.Trace(message);
                    }
                    catch (FaultException ex)
                    {
                        // Matched by substring of the fault code name; any other fault propagates
                        // unchanged.
                        if (ex.Code.Name.Contains("Header.Obvilix.BadTarget"))
                        {
                            string error = string.Format("Caught a fault exception for workstation {0} on address {1}, will try another address", targetWorkstation, address);
                            m_tracer.Trace(error, ex);
                        }
                        else
                        {
                            throw;
                        }
                    }
                }
            }

            // Reached only when each address tried failed with an endpoint-not-found or bad-target
            // fault.
            if (!comunicated)
            {
                string message = string.Format("Could not find address for workstation {0}", targetWorkstation);
                m_tracer.Trace(message);
                throw new EndpointNotFoundException();
            }
        }

        private IEnumerable<string> FilterIpv6Addresses(IEnumerable<string> addresses)
        {
            // Only strings that parse as IPv6 literals are dropped; IPv4 strings and host names,
            // including the placeholder name, pass through in their original order.
            List<string> result = new List<string>();
            foreach (var address in addresses)
            {
                IPAddress tempAddress;
                bool addressIsIpv6 = IPAddress.TryParse(address, out tempAddress) && tempAddress.AddressFamily == AddressFamily.InterNetworkV6;
                if (addressIsIpv6)
                {
                    m_tracer.Trace(String.Format("Removing unsupported IPv6 address {0}", address));
                    continue;
                }
                result.Add(address);
            }

            return result;
        }

        /// <summary>
        /// Holds the last address that worked for each workstation; GetWorkstationAddresses reads
        /// it first and ConnectToWorkstation writes it after a completed call.
        /// </summary>
        private BestAddressColumnManager AddressColumn { get; set; }

        private bool AgentChecksSoapHeader(VersionNumber agentVersion)
        {
            // True when the agent version is not below 3.4.1, e.g. 3.4.1 and 3.5 qualify while
            // 3.4.0 does not.
            return !VersionNumber.LessThan(agentVersion, m_AgentChecksHeaderVersion, false);
        }

        /// <summary>
        /// Threshold that ConnectToWorkstation uses to decide between trying every address and
        /// probing for a single address first.
        /// </summary>
        private VersionNumber m_AgentChecksHeaderVersion = new VersionNumber(3, 4, 1, 0, 0);

    }
}
