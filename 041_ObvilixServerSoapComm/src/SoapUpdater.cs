/*
 * Drives file upload and MSI install and uninstall on a remote workstation by invoking methods of
 * a WMI class there. Each call goes through WksSoapHttpClient.WksExecFunction, with the WMI
 * namespace, class and method name placed ahead of name/value parameter pairs. A file is sent as
 * SendFileBegin, then one SendFileAppendChunk per base64 chunk, then SendFileFinish; a failure
 * after the begin step removes the remote temporary file before the exception is rethrown. Nonzero
 * HRESULTs from the begin, finish, install and uninstall steps become COMException, a failed chunk
 * raises a plain Exception, and DeleteFile returns false.
 */
using System;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Security;
using System.Diagnostics;
using System.IO;

using Obvilix.Console.Common;

namespace Obvilix.Server.SoapComm
{
    /// <summary>
    /// Manager for updating WMI on remote machine.
    /// Provides a mostly synchronous interface
    /// </summary>
    class SoapUpdater
    {
        Tracing m_tracer;

        /// <summary>
        /// Every WMI call goes through this client, which the caller supplies at construction.
        /// </summary>
        private WksSoapHttpClient m_wksSoapHttpClient;

        /// <summary>
        /// These fields are public, and InvokeWMIMethod reads them on every call, so changing them
        /// retargets all later calls.
        /// </summary>
        public string m_sClassName = "ProductUpdater_2";
        public string m_sNamespace = "root\\Obvilix";


        public SoapUpdater(WksSoapHttpClient wksSoapHttpClient)
        {
            m_tracer = new Tracing("CoreConsole", "SoapUpdater");
            m_wksSoapHttpClient = wksSoapHttpClient;
        }

        ~SoapUpdater()
        {

        }

        public string SendFile(string filePathToSend, bool requireFilenameToMatch)
        { 
            return SendFileInChunks(filePathToSend, requireFilenameToMatch);
        }

        private string SendFileInChunks(string filePathToSend, bool requireFilenameToMatch)
        {
            // BeginSendFile throws unless the workstation reports success with a file name, so a
            // failed begin never reaches the cleanup below.
            string remoteTempFilename = BeginSendFile(filePathToSend, requireFilenameToMatch);

            if (remoteTempFilename != null)
            {
                try
                {
                    using (FileChunker chunker = new FileChunker(filePathToSend))
                    {
                        // Chunks are sent in file order until FileChunker reports no bytes left;
                        // if none are left at the start, no chunk is sent and SendFileFinish still
                        // runs.
                        while (chunker.BytesLeftToRead > 0)
                        {
                            string sNextFileChunk = Convert.ToBase64String(chunker.GetNextFileChunk());

                            // Arguments are name/value pairs; the temp file name from the begin
                            // step tells the workstation which file each chunk is appended to.
                            object[] inParams = new object[] { "createdFileName", remoteTempFilename, "blobArrayAsBase64String", sNextFileChunk };
                            int result = (int)InvokeWMIMethod("SendFileAppendChunk", inParams);
                            if (result != 0)
                            {
                                throw new Exception("Error in SendFileAppendChunk, hr = " + result.ToString());
                            }
                        }
                    }

                    // Finish runs only after every chunk has succeeded; a failure here also
                    // triggers the cleanup below.
                    EndSendFile(remoteTempFilename);
                }

                catch (Exception e)
                {
                    try
                    {
                        // A failed cleanup is only traced, so the caller still receives the
                        // exception that caused it.
                        DeleteFile(remoteTempFilename);
                    }
                    catch (Exception tempDeleteEx)
                    {
                        m_tracer.Trace(String.Format("Updater.DeleteFile got exception, {0}", tempDeleteEx.Message));
                    }

                    throw e;
                }
            }

            return remoteTempFilename;
        }

        private string BeginSendFile(string filePathToSend, bool requireFilenameToMatch)
        {
            string remoteTempFilename = null;

            string optLocalFilename = null;
            // With requireFilenameToMatch set, the bare local name, for example setup.msi from
            // C:\pkg\setup.msi, is sent as the requested name; otherwise null is sent.
            if (requireFilenameToMatch)
            {
                optLocalFilename = Path.GetFileName(filePathToSend);
            }

            object[] inParams = new object[] { "optRequestedFilename", optLocalFilename, "createdFileName", remoteTempFilename };
            // The cast expects WksExecFunction to return a boxed int; any other result throws
            // InvalidCastException.
            int hr = (int)InvokeWMIMethod("SendFileBegin", inParams);

            if (hr == 0)
            {
                // pick off output parameter (last one)
                int lastParamIndex = inParams.Length - 1;
                if (inParams[lastParamIndex] == null)
                {
                    throw new Exception("Call to workstation 'SendFileBegin' method claimed it succeeded but it did not return expected temp file name.");
                }

                remoteTempFilename = (string)(inParams[lastParamIndex]);
                m_tracer.Trace(String.Format("Updater successfully called {0} on the workstations, got filename {1}", "SendFileBegin", remoteTempFilename));
            }
            else
            {
                // The nonzero HRESULT is stored in COMException.ErrorCode, where callers can
                // inspect it.
                throw new System.Runtime.InteropServices.COMException(String.Format("{0} returned failure HRESULT.", "SendFileBegin"), hr);
            }

            return remoteTempFilename;
        }

        private void EndSendFile(string remoteTempFilename)
        {
            object[] inParams = { "createdFileName", remoteTempFilename };
            int hr = (int)InvokeWMIMethod("SendFileFinish", inParams);

            if (hr != 0)
            {
                throw new System.Runtime.InteropServices.COMException(String.Format("{0} returned failure HRESULT.", "SendFileFinish"), hr);
            }
        }

        public int Install(string msiFilenameOnRemoteMachine, string commandLineOptions)
        {
            object[] inParams = new object[] {  "msiFilename", msiFilenameOnRemoteMachine,
                                                "commandLineOptions", commandLineOptions };

            int hr = (int)InvokeWMIMethod(
                "Install",
                inParams);

            int installReturn = 0;

            if (hr == 0)
            {
                // outparam for MSI error code
                installReturn = (int)(inParams[2] ?? -1);
                m_tracer.Trace(String.Format("Updater successfully called 'Install' on the workstations, got msi result = {0}", installReturn));
            }
            else
            {
                // Only a zero HRESULT reaches the return statement; any other value throws
                // COMException instead.
                throw new System.Runtime.InteropServices.COMException("'Install' on the workstation returned failure HRESULT.", hr);
            }

            return installReturn;
        }

        //
        // False return during delete is not fatal...
        //
        public bool DeleteFile(string remoteTempFileName)
        {
            bool ret = true;

            try
            {
                object[] inParams = { "fileName", remoteTempFileName };
                int hr = (int)InvokeWMIMethod("RemoveFile", inParams);

                // ret is true only for a zero HRESULT; any exception, including a failed client
                // call or a result that is not an int, is traced and yields false.
                ret = (hr == 0);
                m_tracer.Trace(String.Format("Error trying to RemoveFile({0}) during upgrade action. HRESULT = {1}", remoteTempFileName, hr.ToString()));
            }
            catch (Exception ex)
            {
                m_tracer.Trace(String.Format("Exception during RemoveFile({0}).\r\n{1}\r\n{2}", remoteTempFileName, ex.Message, ex.StackTrace));
                ret = false;
            }

            return ret;
        }

        public int UninstallByName(string productName)
        {
            object[] inParams = new object[] {  "msiProductName", productName };

            int hr = (int)InvokeWMIMethod("UninstallByName", inParams);

            int ret = 0;

            if (hr == 0)
            {
                // out param for MSI error code
                ret = (int)(inParams[1] ?? -1);
                m_tracer.Trace(String.Format("Updater successfully called UninstallByName on the workstations, got msi result = {0}", ret));
            }
            else
            {
                throw new System.Runtime.InteropServices.COMException(String.Format("UninstallByName on the workstation returned failure HRESULT."), hr);
            }

            return ret;
        }

        public int UninstallByProductCode(Guid productCode)
        {
            // The "B" format sends the code in braces, for example
            // {6f9619ff-8b86-d011-b42d-00c04fc964ff}.
            object[] inParams = new object[] { "msiProductCode", productCode.ToString("B") };

            int hr = (int)InvokeWMIMethod("UninstallProductCode", inParams);

            int ret = 0;

            if (hr == 0)
            {
                // out param for MSI error code
                ret = (int)(inParams[1] ?? -1);
                m_tracer.Trace(String.Format("Updater successfully called UninstallProductCode on the workstations, got msi result = {0}", ret));
            }
            else
            {
                throw new System.Runtime.InteropServices.COMException(String.Format("UninstallProductCode returned failure HRESULT."), hr);
            }

            return ret;
        }

        //
        // Worker functions
        //


        // add WMI information to the InParam list
        private object InvokeWMIMethod(string sMethodName, object[] inParams)
        {
            // The WMI namespace, the class name and the method itself go first in the list of InParams
            object[] aWMIInParams = new object[] { m_sNamespace, m_sClassName, sMethodName };

            // The caller's pairs are appended after the three fixed entries, so RemoveFile with
            // {"fileName", name} becomes {"root\\Obvilix", "ProductUpdater_2", "RemoveFile",
            // "fileName", name} with the default field values.
            int curSize = aWMIInParams.Length;
            Array.Resize(ref aWMIInParams, curSize + inParams.Length);
            Array.Copy(inParams, 0, aWMIInParams, curSize, inParams.Length);

            string outparams = ""; //we don't care about this...
            // The client's own outparams string is thrown away; the method's result reaches the
            // caller only as the returned object.
            return m_wksSoapHttpClient.WksExecFunction("InvokeWMIMethod", aWMIInParams, ref outparams, null, false);
        }
    }
}
