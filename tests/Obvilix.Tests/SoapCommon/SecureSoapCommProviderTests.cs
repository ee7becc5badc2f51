/*
 * Tests the SOAP communication provider against an in-process agent, and the parsing of an agent
 * reply. SoapAgent is a WCF service on a free loopback port. It answers NegotiateSessionKey with a
 * fresh session key, and Base64EncodedInvoke by decrypting the request with AgentCipher, recording
 * the function name and parameters, and returning an encrypted reply that carries ProcessResult.
 * The first test runs CreateRemoteProcessAsync against it and checks both the result and what the
 * agent received; the second feeds a reply with an empty out parameter straight to SoapSerializer.
 */
using System;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Obvilix.Common.Server.Security;
using Obvilix.Console.Common;
using Obvilix.Server.SoapComm;
using Obvilix.Tests.Agent;
using Xunit;

namespace Obvilix.Tests.SoapCommon
{
    public class SecureSoapCommProviderTests
    {
        /// <summary>
        /// A legacy SOAP agent on 127.0.0.1: it negotiates a session key and answers
        /// CreateAndExecuteRemoteProcess with the process result it is given.
        /// </summary>
        [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
        class SoapAgent : ISoapMethods
        {
            /// <summary>
            /// Set by NegotiateSessionKey and read by Base64EncodedInvoke, so the provider must
            /// negotiate before it invokes.
            /// </summary>
            SymmetricKey m_Key;
            public int ProcessResult;
            public string FunctionName;
            public string[] Parameters;

            public string NegotiateSessionKey(long clientTime_secsSinceEpoch)
            {
                m_Key = SecureCommCS.GenerateSymmetricKey();
                SessionState state;
                // The client's seconds count is turned into a DateTime by adding it to the Unix
                // epoch before it is passed on.
                string response = SecureCommCS.EncodeNegotiateKeyResponse(m_Key, new DateTime(1970, 1, 1).AddSeconds(clientTime_secsSinceEpoch),
                    TestCertificate.WithPrivateKey(), -1, TimeSpan.FromMinutes(5), out state);
                // The native agent sends the key blob little-endian, as text.
                byte[] blob = Enumerable.Reverse(Convert.FromBase64String(response)).ToArray();
                // The reversed blob is Base64-encoded, turned into UTF-16 bytes and Base64-encoded
                // again, so the provider receives two layers of Base64.
                return Convert.ToBase64String(Encoding.Unicode.GetBytes(Convert.ToBase64String(blob)));
            }

            public string Base64EncodedInvoke(string encodedMethod)
            {
                // Single requires exactly one EmbeddedSoapMethod element in the decrypted request
                // and throws otherwise.
                XElement method = XDocument.Parse(AgentCipher.Decrypt(encodedMethod, m_Key.KeyBytes)).Descendants("EmbeddedSoapMethod").Single();
                FunctionName = (string)method.Element("FunctionName");
                // Keeps every ParameterItem value in document order; the test compares the first
                // seven.
                Parameters = method.Descendants("ParameterItem").Select(item => item.Value).ToArray();
                // The out parameters come as name, type and value triples: createProcessResult,
                // int, then ProcessResult.
                string reply = "<?xml version=\"1.0\"?><s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body>" +
                    "<EmbeddedSoapMethodResponse><EmbeddedSoapMethodResult><HResult>0</HResult><OutParams>" +
                    "<OutParamItem type=\"xsd:string\">createProcessResult</OutParamItem><OutParamItem type=\"xsd:string\">int</OutParamItem>" +
                    "<OutParamItem type=\"xsd:int\">" + ProcessResult + "</OutParamItem>" +
                    "</OutParams></EmbeddedSoapMethodResult></EmbeddedSoapMethodResponse></s:Body></s:Envelope>";
                return AgentCipher.Encrypt(reply, m_Key.KeyBytes);
            }

            public string UnencryptedMethodInvoke(string methodXML)
            {
                throw new NotSupportedException();
            }
        }

        [Fact]
        public void RemoteProcessRequestIsPostedAndItsReplyParsed()
        {
            // The port from TestCore.FreePort is used both in ConnectionInfo and in the agent's
            // endpoint address, so the provider reaches the host opened below.
            var connection = new ConnectionInfo { WorkstationName = "127.0.0.1", WksPortNo = TestCore.FreePort(), CoreAgentVersion = "3.41.0.0" };
            var agent = new SoapAgent { ProcessResult = 7 };
            var host = new ServiceHost(agent);
            host.AddServiceEndpoint(typeof(ISoapMethods), new BasicHttpBinding(), "http://127.0.0.1:" + connection.WksPortNo + "/SoapMethodHandler");
            host.Open();
            try
            {
                int processResult;
                var provider = new SecureSoapCommProvider(new TestCore());
                // The returned status must report Succeeded, and the agent's result comes back
                // through processResult.
                Assert.True(provider.CreateRemoteProcessAsync(new WorkstationId(Guid.NewGuid()), connection, "/bin/true", "-x", out processResult).Succeeded);

                Assert.Equal(7, processResult);
                Assert.Equal("InvokeAgentMethod", agent.FunctionName);
                // The first parameter names the target method, followed by name, type and value
                // triples for the file path and the command-line options.
                Assert.Equal(new[] { "internal\\Obvilix|ObvilixEwi_Internal|CreateAndExecuteRemoteProcess", "filePath", "string", "/bin/true", "commandLineOptions", "string", "-x" },
                    agent.Parameters.Take(7));
            }
            finally
            {
                host.Close();
            }
        }

        [Fact]
        public void AnEmptyOutParamKeepsItsPlaceInTheReply()
        {
            string reply = "<?xml version=\"1.0\"?><s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body>" +
                "<EmbeddedSoapMethodResponse><EmbeddedSoapMethodResult><HResult>0</HResult><OutParams>" +
                "<OutParamItem type=\"xsd:string\">message</OutParamItem><OutParamItem type=\"xsd:string\">string</OutParamItem>" +
                "<OutParamItem type=\"xsd:string\"></OutParamItem>" +
                "<OutParamItem type=\"xsd:string\">createProcessResult</OutParamItem><OutParamItem type=\"xsd:string\">int</OutParamItem>" +
                "<OutParamItem type=\"xsd:int\">7</OutParamItem>" +
                "</OutParams></EmbeddedSoapMethodResult></EmbeddedSoapMethodResponse></s:Body></s:Envelope>";
            // The empty item is expected to come back as null in its own slot, which keeps the
            // triples aligned and 7 in sixth place; the xsd:int value comes back as a boxed int.
            EmbeddedSoapMethodResponse response = new SoapSerializer(typeof(EmbeddedSoapMethodResponse)).DeserializeEmbeddedSoapMethodResponse(XmlReader.Create(new StringReader(reply)));

            Assert.Equal(new object[] { "message", "string", null, "createProcessResult", "int", 7 }, response.OutParams);
        }
    }
}
