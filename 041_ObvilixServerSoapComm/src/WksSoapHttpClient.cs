using System;
using System.IO;
using System.Text;

using System.ServiceModel;

using System.Xml;

using Obvilix.Core;
using Obvilix.Common.Server.Security;
using Obvilix.Server.Common;
using Obvilix.Console.Common;
using System.Runtime.CompilerServices;

namespace Obvilix.Server.SoapComm
{
    [ServiceBehavior(IncludeExceptionDetailInFaults = true)]
    public class WksSoapHttpClient : SoapHttpClient<ISoapMethods>
    {
        #region Fault Sub-Code Constants
        protected static string g_FaultClientPrefix = "Client";
        protected static string g_FaultServerPrefix = "Server";
        protected static string g_Fault_mustUnderstand = "mustUnderstand";
        protected static string g_Fault_EmbeddedSoapMethod = "EmbeddedSoapMethod";
        protected static string g_Fault_NoBody = "NoBody";
        protected static string g_Fault_NoMethod = "NoMethod";
        protected static string g_Fault_MethodName = "MethodName";
        protected static string g_Fault_InvalidArgumentCount = "InvalidArgumentCount";
        protected static string g_Fault_MustUnderstandError = "MustUnderstandError";
        protected static string g_Fault_ClientError = "Client";
        protected static string g_Fault_ServerError = "Server";
        protected static string g_Fault_VersionMismatch = "VersionMismatch";
        protected static string g_Fault_SecureComm_InvalidSession = "SecureComm.InvalidSession";
        protected static string g_Fault_SecureComm_Error = "SecureComm.Error";
        protected static string g_Fault_SecureComm_FailRetrievePublicKey = "SecureComm.FailRetrievePublicKey";
        #endregion

        #region Configuration Options
        protected static SoapSerializer m_SoapRequestSerializer = null;
        protected static SoapSerializer m_SoapResponseSerializer = null;

        protected SoapSerializer SoapRequestSerializer
        {
            get
            {
                if (m_SoapRequestSerializer == null)
                {
                    m_SoapRequestSerializer = new SoapSerializer(typeof(EmbeddedSoapMethod));
                }
                return m_SoapRequestSerializer;
            }
        }

        protected SoapSerializer SoapResponseSerializer
        {
            get
            {
                if (m_SoapResponseSerializer == null)
                {
                    m_SoapResponseSerializer = new SoapSerializer(typeof(EmbeddedSoapMethodResponse));
                }
                return m_SoapResponseSerializer;
            }
        }

        /// <summary>
        /// Tracing object.
        /// </summary>
        static Tracing m_tracer = new Tracing("CoreConsole", "SoapClient");

        #endregion Configuration Options

        #region Properties
        private WorkstationId Id { get; set; }

        private ConnectionInfo ConnectionDetails { get; set; }

        #endregion Properties



        #region Constructor
        /// <summary>
        /// Generic Client Constructor for SoapHttpClient.  The SoapObject type should be an object type that implements ISoapMethods.
        /// 
        /// Note that the ServicePath property is assigned set the 'soapObject' parameter - whatever it is.
        /// </summary>
        /// <param name="workstation"></param>
        /// <param name="address"></param>
        /// <param name="connectionInfo"></param>
        /// <param name="soapObject"></param>
        public WksSoapHttpClient(WorkstationId workstation, String address, ConnectionInfo connectionInfo, string soapObject)
            : base(address, connectionInfo.WksPortNo, soapObject, m_tracer)
        { // just handoff construction
            Id = workstation;
            ConnectionDetails = connectionInfo;
        }
        #endregion


        #region Overrides
        /// <summary>
        /// Create the channel factory. The reason why this is done in a separate function is to allow 
        /// derived classes (i.e WksSoapHttpClient) to override. These allows us to:
        ///     - Use a different binding based on the http/https protocol option
        ///     - Apply custom behaviour e.g. Applying a custom ObvilixHeader object to the outgoing Soap message.
        /// </summary>
        /// <returns></returns>
        protected override ChannelFactory<ISoapMethods> CreateChannelFactory()
        {
            // bring Binding up to date from ServerConfig
            Binding.ReaderQuotas.MaxStringContentLength = ServerConfig.Instance.SoapComm.MaxStringContentLength;
            Binding.MaxReceivedMessageSize = ServerConfig.Instance.SoapComm.MaxReceivedMessageSize;
            Binding.MaxBufferSize = ServerConfig.Instance.SoapComm.MaxBufferSize;
            Binding.SendTimeout = ServerConfig.Instance.SoapComm.SendTimeout;
            Binding.ReceiveTimeout = ServerConfig.Instance.SoapComm.ReceiveTimeout;

            // initialize Factory
            ChannelFactory<ISoapMethods> channelFactory =
                new ChannelFactory<ISoapMethods>(Binding, UriSoapServiceReceiver);

            // add custom behaviour to insert our custom ObvilixHeader for all outgoing requests.
            ConstantsHeaderInspectorBehaviour behavior =
                new ConstantsHeaderInspectorBehaviour(new ObvilixMessageHeader(Id, ConnectionDetails));
            channelFactory.Endpoint.Behaviors.Add(behavior);

            return channelFactory;
        }

        #endregion

        #region Public functions

        /// <summary>
        /// Calls an unencrypted method on an unencrypted agent.
        /// IMPORTANT: Call this function only after you initialized an agent with WksHelper.InitializeAgent().
        /// </summary>
        /// <param name="sFctName"> Function Name to be invoked at the Client </param>
        /// <param name="objInParams"> Parameters that go along with the Function to be invoked at the Client </param>
        /// <param name="sReturnValue"> String returned from the function, if any.</param>
        /// <returns> Array of Parameters returned from this function (if any) </returns>
        public object[] WksExecUnencryptedMethod(string sFctName, object[] objInParams, ref string sReturnValue)
        {
            sReturnValue = null;

            // build a "dummy" function
            UnencryptedSoapMethod method = new UnencryptedSoapMethod();
            method.FunctionName = sFctName;
            method.Parameters = objInParams;

            // invoke "dummy" function on client, and get return value
            UnencryptedSoapMethodResponse returnValue = null;
            returnValue = ExecuteUnencryptedSoapFunction(method);

            if (returnValue != null)
            {
                if (returnValue.ReturnValue != null)
                {
                    sReturnValue = (string)returnValue.ReturnValue;
                }
                return returnValue.OutParams;
            }
            else
            {
                return null;
            }
        }

        public string NegotiateSessionKey(long numSecsSinceUNIXEpoch)
        {
            string sessionKey = null;
            try
            {
                sessionKey = SoapMethods.NegotiateSessionKey(numSecsSinceUNIXEpoch);
            }
            catch (FaultException e)
            {
                if (e.Code.Name.ToLowerInvariant().EndsWith(g_Fault_SecureComm_FailRetrievePublicKey.ToLowerInvariant())) // means the private key on the server is incompatible with the public key
                {
                    string exceptionMessage = "In WksSoapHttpClient.NegotiateSessionKey(): exception ServiceModel.FaultException caught while executing NegotiateSessionKey. ";
                    WksSoapHttpClient.m_tracer.Error(exceptionMessage, e);
                    throw new SecureCommException(SecureCommException.ESecureCommReason.ErrorRetrievingPublicKey, exceptionMessage);
                }
                else
                {
                    throw;
                }
            }
            catch (TimeoutException e)
            {
                HandleTimeoutException("WksSoapHttpClient.NegotiateSessionKey()", e);
            }
            catch (CommunicationException e)
            {
                if (e.Message != null && !e.Message.Trim().Equals(string.Empty))
                {
                    if (e.Message.Contains("The maximum message size quota for incoming messages"))
                    {
                        string msgText = string.Format("In WksSoapHttpClient.NegotiateSessionKey(): response for NegotiateSessionKey request exceeds maximum buffer size of {0} bytes. ", ServerConfig.Instance.SoapComm.MaxReceivedMessageSize.ToString());
                        m_tracer.Trace(msgText, e);
                        throw new ConsoleCommunicationException(msgText);
                    }
                }
                else
                {
                    string exceptionMessage = "In WksSoapHttpClient.NegotiateSessionKey(): A communication exception was caught while executing NegotiateSessionKey. Re-throwing exception. ";
                    m_tracer.Trace(exceptionMessage, e);
                    throw;
                }
                throw;
            }
            
            return sessionKey;
        }

        /// <summary>
        /// Calls an encrypted or unencrypted method on the agent.  Depending on the method called, it may even return a value.
        /// </summary>
        /// <param name="sFctName"></param>
        /// <param name="objInParams"></param>
        /// <param name="sReturnValue"></param>
        /// <param name="sessionState"></param>
        /// <param name="useEncryption"></param>
        /// <returns>An array of objects, containing the OutParams element returned from the EmbeddedSoapFunction.  This will usually empty or null.</returns>
        public object[] WksExecFunction(string sFctName, object[] objInParams, ref string sReturnValue, SessionState sessionState, bool useEncryption)
        {
            sReturnValue = null;

            // build a "dummy" function
            EmbeddedSoapMethod method = new EmbeddedSoapMethod();
            method.FunctionName = sFctName;
            method.Parameters = objInParams;

            // invoke "dummy" function on client, and get return value
            //
            EmbeddedSoapMethodResponse returnValue;
            if (useEncryption)
            {
                returnValue = ExecuteEncryptedSoapFunction(method, sessionState);
            }
            else
            {
                returnValue = ExecuteSoapFunction(method);
            }


            if (returnValue != null)
            {
                if (returnValue.ReturnValue != null)
                {
                    if(sessionState != null && sessionState.VersionNumber == 100)
                    {
                        sReturnValue = System.Text.Encoding.Unicode.GetString((byte[])returnValue.ReturnValue); 
                    }
                    else
                    {
                        sReturnValue = (string)returnValue.ReturnValue;
                    }
                }
                // copy out messages
                //

                object[] returnValueParams = new object[returnValue.OutParams.Length];
                for (int i = 0; i < returnValueParams.Length; i++)
                {
                    if(sessionState != null && sessionState.VersionNumber == 100)
                    {
                        returnValueParams[i] = System.Text.Encoding.Unicode.GetString((byte[])returnValue.OutParams[i]); 
                    }
                    else
                    {
                        returnValueParams[i] = returnValue.OutParams[i];
                    }
                }


                return returnValueParams;
            }
            else
            {
                return null;
            }
        }        
       
        #endregion

        #region Process Soap Function Calls
        /// <summary>
        /// This function invokes an encrypted function over soap.  It also inspects the functions returned data to ensure it was the method call was invoked successfully.
        /// This function does not process lower level fault messages.
        /// IMPORTANT: Call this function only after you initialized an agent with WksHelper.InitializeAgent().
        /// </summary>
        /// <param name="embeddedSoapMethodFunctionDescription"></param> The function to invoke.
        /// <param name="sessionState"></param> session key
        /// <returns></returns>
        protected override EmbeddedSoapMethodResponse ExecuteEncryptedSoapFunction(EmbeddedSoapMethod embeddedSoapMethodFunctionDescription, SessionState sessionState)
        {
            EmbeddedSoapMethodResponse returnValue = null;
            EmbeddedSoapMethod methodFunctionDescription = embeddedSoapMethodFunctionDescription;

            #region Variable Checking
            // first do some basic sanity checking on arguments
            if (methodFunctionDescription == null)
            {
                throw new ArgumentNullException("The 'EmbeddedSoapMethod' parameter cannot be null.");
            }

            if (methodFunctionDescription.FunctionName == null)
            {
                throw new ArgumentException("The 'FunctionName' property in the 'EmbeddedSoapMethod' cannot be null.");
            }

            if (string.Empty.Equals(methodFunctionDescription.FunctionName.Trim()))
            {
                throw new ArgumentException("The 'FunctionName' property in the 'EmbeddedSoapMethod' cannot be empty.");
            }

            if (methodFunctionDescription.Parameters == null)
            {
                methodFunctionDescription.Parameters = new object[] { };
            }

            if (sessionState == null)
            {
                throw new ArgumentNullException("The 'sessionState' cannot be null.");
            }

            if (sessionState.SessionKey == null)
            {
                throw new ArgumentException("The 'sessionKey' property in the 'sessionState' cannot be null.");
            }

            if (sessionState.SessionKey.KeySizeInBytes == 0)
            {
                throw new ArgumentException("The 'sessionKey' property in the 'sessionState' cannot be empty.");
            }
            
            #endregion variable checking
            

            // build a dummy soap envelope
            string xml = this.GenerateXml(embeddedSoapMethodFunctionDescription);
            bool requestEncrypted = true;
            try
            {
                xml = SecureCommCS.EncryptMessage(xml, sessionState.SessionKey);
            }
            catch (InvalidOperationException)
            {
                requestEncrypted = false;
                m_tracer.Warning("The Session Key is null or is empty; communication for this session will not encrypted.");
            }

            string returnString = string.Empty;

            if(sessionState.VersionNumber == 100)
            {
                returnString = Base64Codec.EncodeString(xml); 
            }
            else 
            {
                returnString = xml; 
            }
         
            // XmlText will be encoded by WCF after. It's no point of using Bas64EncodedInvoke anymore.

            int actualMaxReceiveMessageSize = ServerConfig.Instance.SoapComm.MaxReceivedMessageSize - 1000;
            if (returnString.Length >= actualMaxReceiveMessageSize)
            {
                string msgText = string.Format("WksSoapHttpClient.ExecuteEncryptedSoapFunction: Request message will exceed maximum raw size of {0} bytes.", actualMaxReceiveMessageSize);
                m_tracer.Trace(msgText);
                throw new ConsoleCommunicationException(msgText);
            }

            // converts to the above function signature to an XML style xsd:strings
            String returnStr = null;

            try
            {
                returnStr = SoapMethods.Base64EncodedInvoke(returnString);
            }
            catch (CommunicationException e)
            {
                if (e.Message != null && !e.Message.Trim().Equals(string.Empty))
                {
                    if (e.Message.Contains("The maximum message size quota for incoming messages"))
                    {
                        string msgText = string.Format("WksSoapHttpClient.ExecuteEncryptedSoapFunction: Response message exceeded maximum raw size of {0} bytes.", ServerConfig.Instance.SoapComm.MaxReceivedMessageSize.ToString());
                        m_tracer.Trace(msgText);
                        throw new ConsoleCommunicationException(msgText);
                    }
                    else
                    {
                        throw;
                    }
                }
                else
                {
                    string msgText = "WksSoapHttpClient.ExecuteEncryptedSoapFunction(): A communication exception has been caught and will be rethrown, as nothing can be done at this level.";
                    m_tracer.Trace(msgText, e);
                    throw;
                }

            }
            catch (TimeoutException e)
            {
                HandleTimeoutException("WksSoapHttpClient.ExecuteEncryptedSoapFunction()", e);
            }
            catch (Exception e)
            {
                string msgText = "WksSoapHttpClient.ExecuteEncryptedSoapFunction: Exception caught when executing Base64EncodedInvoke.";
                m_tracer.Trace(msgText, e);
                throw;
            }


            if (returnStr != null)
            {
                string unencryptedString = returnStr;

                FaultException<ExceptionDetail> fe = null;

                if (CheckIfEmbeddedSOAPMessageIsAFaultMessage(unencryptedString, out fe))
                {
                    throw fe;
                }

                XmlReader reader;
                EmbeddedSoapMethodResponse unencryptedReturnContents;
                try
                {
                    unencryptedString = SecureCommCS.DecryptMessage(unencryptedString, sessionState.SessionKey);
                }
                catch (InvalidOperationException)
                {
                    if (requestEncrypted)
                    {
                        string msgText = "Cannot decrypt the message. Session key and/or encrypted text may not be compatible.";
                        m_tracer.Trace(msgText);
                        throw new SecureCommException(SecureCommException.ESecureCommReason.ESecureCommReason_Unknown, msgText);
                    }
                    m_tracer.Warning("The Session Key is null or is empty; data returned to be decrypted is assumed to be not encrypted.");
                }
                catch (SecureCommException)
                {
                    string msgText = "Cannot decrypt the message. Session key and/or encrypted text may not be compatible.";
                    m_tracer.Trace(msgText);
                    throw new SecureCommException(SecureCommException.ESecureCommReason.ESecureCommReason_Unknown, msgText);
                }

                reader = XmlReader.Create(new StringReader(unencryptedString));
                unencryptedReturnContents = SoapResponseSerializer.DeserializeEmbeddedSoapMethodResponse(reader);

                CheckMethodResponseHResult(unencryptedReturnContents);

                returnValue = unencryptedReturnContents;
            }
            else
            {
                m_tracer.Warning("In WksSoapHttpClient.ExecuteEncryptedSoapMethod() [" + methodFunctionDescription.FunctionName + "]: Returned result for \"Base64EncodedInvoke\" is null");
            }
            return returnValue;
        }

        /// <summary>
        /// This function invokes an unencrypted function over soap.  It also inspects the functions returned data to ensure it was the method call was invoked successfully.
        /// This function does not process lower level fault messages.
        /// </summary>
        /// <param name="unencryptedSoapMethodFunctionDescription"></param> The method to call on the server
        /// <returns></returns>
        protected override UnencryptedSoapMethodResponse ExecuteUnencryptedSoapFunction(UnencryptedSoapMethod unencryptedSoapMethodFunctionDescription)
        {
            UnencryptedSoapMethodResponse returnValue = null;
            UnencryptedSoapMethod methodFunctionDescription = unencryptedSoapMethodFunctionDescription;

            #region Variable Checking
            //
            // first do some basic sanity checking on arguments
            if (methodFunctionDescription == null)
            {
                throw new ArgumentNullException("The 'UnencryptedSoapMethod' parameter cannot be null.");
            }
            if (methodFunctionDescription.FunctionName == null)
            {
                throw new ArgumentNullException("The 'FunctionName' property in the 'UnencryptedSoapMethod' cannot be null.");
            }
            if (string.Empty.Equals(methodFunctionDescription.FunctionName.Trim()))
            {
                throw new ArgumentNullException("The 'FunctionName' property in the 'UnencryptedSoapMethod' cannot be empty.");
            }
            if (methodFunctionDescription.Parameters == null)
            {
                methodFunctionDescription.Parameters = new object[] { };
            }
            #endregion Variable checking

            // first build a dummy soap envelope
            string xmlStr = this.GenerateXml(methodFunctionDescription);

            // converts to the above function signature to an XML style xsd:strings
            String returnStr = null;
            try
            {
                m_tracer.Trace("Executing UnencryptedMethodInvoke for the function: " + methodFunctionDescription.FunctionName);
                returnStr = SoapMethods.UnencryptedMethodInvoke(xmlStr);
            }
            catch (FaultException)
            {
                throw;
            }
            catch (TimeoutException e)
            {
                HandleTimeoutException("WksSoapHttpClient.ExecuteUnencryptedSoapFunction()", e);
            }
            catch (CommunicationException e)
            {
                if (e.Message != null && !e.Message.Trim().Equals(string.Empty))
                {
                    if (e.Message.Contains("The maximum message size quota for incoming messages"))
                    {
                        string msgText = string.Format("In WksSoapHttpClient.WksExecUnencryptedMethod(): response for UnencryptedMethodInvoke request exceeds maximum buffer size of {0} bytes. ", ServerConfig.Instance.SoapComm.MaxReceivedMessageSize.ToString());
                        m_tracer.Trace(msgText, e);
                        throw new ConsoleCommunicationException(msgText);
                    }
                }
                else
                {
                    string exceptionMessage = "In WksSoapHttpClient.WksExecUnencryptedMethod(): A communication exception was caught while executing UnencryptedMethodInvoke. Re-throwing exception. ";
                    m_tracer.Trace(exceptionMessage, e);
                    throw;
                }
                throw;
            }

            if (returnStr != null)
            {
                XmlReader reader = XmlReader.Create(new StringReader(returnStr));
                UnencryptedSoapMethodResponse unencryptedReturnContents = SoapResponseSerializer.DeserializeUnencryptedSoapMethodResponse(reader);

                returnValue = unencryptedReturnContents;
            }
            else
            {
                m_tracer.Warning("In WksSoapHttpClient.ExecuteUnencryptedSoapFunction() [" + methodFunctionDescription.FunctionName + "]: Returned result for \"UnencryptedMethodInvoke\" is null");
            }
            return returnValue;
        }

        /// <summary>
        /// This function invokes a soap function on a remote client.
        /// IMPORTANT: Call this function only after you initialized an agent with WksHelper.InitializeAgent().
        /// </summary>
        /// <param name="embeddedSoapMethodFunctionDescription"></param>
        /// <returns></returns>
        protected override EmbeddedSoapMethodResponse ExecuteSoapFunction(EmbeddedSoapMethod embeddedSoapMethodFunctionDescription)
        {
            EmbeddedSoapMethodResponse returnValue = null;
            EmbeddedSoapMethod methodFunctionDescription = embeddedSoapMethodFunctionDescription;

            #region Variable Checking
            // first do some basic sanity checking on arguments
            if (methodFunctionDescription == null)
            {
                throw new ArgumentNullException("The 'EmbeddedSoapMethod' parameter cannot be null.");
            }
            if (methodFunctionDescription.FunctionName == null)
            {
                throw new ArgumentNullException("The 'FunctionName' property in the 'EmbeddedSoapMethod' cannot be null.");
            }
            if (string.Empty.Equals(methodFunctionDescription.FunctionName.Trim()))
            {
                throw new ArgumentNullException("The 'FunctionName' property in the 'EmbeddedSoapMethod' cannot be empty.");
            }

            if (methodFunctionDescription.Parameters == null)
            {
                methodFunctionDescription.Parameters = new object[] { };
            }

            #endregion variable checking

            // first build a dummy soap envelope
            string xmlStr = this.GenerateXml(methodFunctionDescription);

            // converts to the above function signature to an XML style xsd:strings
            String returnStr = null;
            try
            {
                m_tracer.Trace("Executing Base64EncodedInvoke for the function: " + methodFunctionDescription.FunctionName);
                returnStr = SoapMethods.Base64EncodedInvoke(xmlStr);
            }
            catch (TimeoutException e)
            {
                HandleTimeoutException("WksSoapHttpClient.ExecuteSoapFunction()", e);
            }

            if (returnStr != null)
            {
                XmlReader reader = XmlReader.Create(new StringReader(returnStr));
                EmbeddedSoapMethodResponse unencryptedReturnContents = SoapResponseSerializer.DeserializeEmbeddedSoapMethodResponse(reader);

                returnValue = unencryptedReturnContents;
            }
            else
            {
                m_tracer.Warning("In WksSoapHttpClient.ExecuteSoapFunction() [" + methodFunctionDescription.FunctionName + "]: Returned result for \"Base64EncodedInvoke\" is null");
            }
            return returnValue;
        }
        #endregion

        #region utility functions, constructors
        /// <summary>
        /// This private function allows us to determine if a SOAP message that was expected to contain a method result, 
        /// contains a FaultMessage (exception!!!).  This can occur for mismatched encryption, or if a function was called on the client that
        /// resulted in an exception being thrown.  If the message is a fault, then we'll deserialize it, and throw it up to the caller in the 
        /// callstack.  The presumption is that the remote exception (represented by the FaultException) wants to be handled appropriate (if it can).
        /// </summary>
        /// <param name="messageToCheck"></param>
        /// <param name="faultException"></param>
        /// <returns></returns>
        private bool CheckIfEmbeddedSOAPMessageIsAFaultMessage(string messageToCheck, out FaultException<ExceptionDetail> faultException)
        {
            faultException = null;
            if (messageToCheck.Trim().ToLowerInvariant().StartsWith("<?xml"))
            {
                XmlReader unencryptedReader = XmlReader.Create(new StringReader(messageToCheck));
                SoapSerializer unencryptedSoapMethodResponseDeserializer = new SoapSerializer(typeof(EmbeddedSoapMethodResponse));

                // deserialize the response.  The response can be a FaultException that has been returned by the client, or a response which requires further parsing.
                try
                {
                    // try and deserialize the response, which is in the form of an embedded soap message.
                    unencryptedSoapMethodResponseDeserializer.DeserializeEmbeddedSoapMethodResponse(unencryptedReader);
                }
                catch (FaultException<ExceptionDetail> e)
                {
                    faultException = e;
                    return true;
                }

                return false;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// This function builds a SOAP Envelope with the EmbeddedFunctionDescription within the Body element.  After people finish this function, 
        /// they'll typically try to invoke the soap method on the other end (which is now within the SOAP body).
        /// </summary>
        /// <param name="method"></param>
        /// <returns></returns>
        private String GenerateXml(EmbeddedSoapMethod method)
        {
            using (StringWriter xmlStrWriter = new StringWriterWithEncoding(Encoding.UTF8))
            {
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Encoding = Encoding.UTF8;
                settings.Indent = true;
                settings.IndentChars = "   ";
                using (XmlWriter xmlWriter = XmlWriter.Create(xmlStrWriter, settings))
                {
                    SoapRequestSerializer.SerializeEmbeddedSoapMethod(xmlWriter, method);
                    xmlWriter.Flush();
                    return xmlStrWriter.ToString();
                }
            }
        }

        /// <summary>
        /// This function builds a SOAP Envelope with the UnencryptedFunctionDescription within the Body element.  After people finish this function, 
        /// they'll typically try to invoke the soap method on the other end (which is now within the SOAP body).
        /// </summary>
        /// <param name="method"></param>
        /// <returns></returns>
        private string GenerateXml(UnencryptedSoapMethod method)
        {
            using (StringWriter xmlStrWriter = new StringWriterWithEncoding(Encoding.UTF8))
            {
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Encoding = Encoding.UTF8;
                settings.Indent = false;
                using (XmlWriter xmlWriter = XmlWriter.Create(xmlStrWriter, settings))
                {
                    SoapRequestSerializer.SerializeUnencryptedSoapMethod(xmlWriter, method);
                    xmlWriter.Flush();
                    return xmlStrWriter.ToString();
                }
            }
        }

        /// <summary>
        /// Throw exception due to wbem exception
        /// </summary>
        /// <param name="methodResponse"></param>
        private void CheckMethodResponseHResult(EmbeddedSoapMethodResponse methodResponse)
        {
            if (methodResponse.HResult != 0)
            {
                throw new ConsoleCommunicationException(
                        "Wbem exception handled on the workstation, check the FailureCode for more information. HResult = " + methodResponse.HResult.ToString(),
                        methodResponse.HResult);
            }
        }

        private void HandleTimeoutException(string classandMethodName, TimeoutException ex)
        {
            m_tracer.Trace(classandMethodName + ": TimeoutException caught while executing remote call.");

            // condition where the channel was never opened, RARELY happens - usually an EndPointNotFoundTimeoutException occurs instead
            // also would not happen if we apply the timeout policy at the server level  (as opposed to the channel level)
            if (!ChannelOpened)
            {
                m_tracer.Trace(classandMethodName + ": Channel is closed, but timeoutException occurred. Should not be in this state, since the connection is closed. However, we'll rethrow the TimeoutException anyways.");
                throw ex;
            }

            m_tracer.Trace(classandMethodName + ": Channel is opened, but timeoutException occurred. This might be because the agent is not responding to the request within the timeout (SendTimeout) period, or the Endpoint is likely not found but the system didn't throw EndpointNotFoundException for some reason (potentially due to a bad network configuration state). ");

            if (ServerConfig.Instance.SoapComm.TreatTimeoutAsEndpointNotFound)
            {
                m_tracer.Trace(classandMethodName + ": ServerConfig: TreatTimeoutExceptionAsEndpointNotFoundException is true. ");
                m_tracer.Trace(classandMethodName + ": Manually throwing EndPointNotFoundException to give the benefit of a doubt that the workstation is offline (instead of a busy or hung agent)");
                throw new EndpointNotFoundException("Channel is open but timed out while executing method. Possible reasons include target agent is still busy or hung, or target machine is offlinebut system didn't throw the expected EndPointNotFoundTimeoutException.");
            }
            else
            {
                m_tracer.Trace(classandMethodName + ": ServerConfig: TreatTimeoutExceptionAsEndpointNotFoundException is false. ");
                throw ex;
            }

        }
        #endregion
    }
}
