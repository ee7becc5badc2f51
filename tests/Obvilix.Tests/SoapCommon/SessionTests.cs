/*
 * Checks session-key negotiation and session expiry in SecureCommCS and SessionManager. The first
 * test has the agent side encode a key response and the server side decode and store it. It then
 * encrypts in each direction with one side's code and decrypts with the other's. The second test
 * stores SessionState objects directly and checks the use-count and lifetime limits.
 */
using System;
using Obvilix.Common.Server.Security;
using Obvilix.Tests.Agent;
using Xunit;

namespace Obvilix.Tests.SoapCommon
{
    public class SessionTests
    {
        // The server sends UTF-8 text and reads the agent's UTF-16 text (CryptoLibrary.Encrypt3DES/Decrypt3DES).
        [Fact]
        public void NegotiatedSessionKeyReadsWhatTheOtherSideEncrypted()
        {
            // The agent makes a session key and sends it under the server's public key.
            SymmetricKey agentKey = SecureCommCS.GenerateSymmetricKey();
            SessionState agentState;
            string response = SecureCommCS.EncodeNegotiateKeyResponse(agentKey, DateTime.UtcNow, TestCertificate.WithPrivateKey(), 5, TimeSpan.FromMinutes(5), out agentState);

            // The server opens it with its private key and keeps the session.
            SessionState received = SecureCommCS.DecodeNegotiateKeyResponse(response, TestCertificate.WithPrivateKey(), false);
            // SessionManager.Instance is shared, so each test works only through the handle it
            // gets back; this test removes its state at the end.
            Guid handle = SessionManager.Instance.SetSessionState(received);
            Assert.True(SessionManager.Instance.SessionStateIsValid(handle));
            SessionState serverState = SessionManager.Instance.GetSessionState(handle);
            Assert.Equal(agentState.SessionId, serverState.SessionId);

            Assert.Equal("from the server", AgentCipher.Decrypt(SecureCommCS.EncryptMessage("from the server", serverState.SessionKey), agentKey.KeyBytes));
            // Each direction uses one side's code to encrypt and the other's to decrypt, so a
            // text-encoding mismatch between the sides would show here.
            Assert.Equal("from the agent", SecureCommCS.DecryptMessage(AgentCipher.Encrypt("from the agent", agentKey.KeyBytes), serverState.SessionKey));
            SessionManager.Instance.RemoveSessionState(handle);
        }

        [Fact]
        public void SessionEndsWhenItsUsesRunOutOrItsLifetimePasses()
        {
            var state = new SessionState
            {
                SessionKey = SecureCommCS.GenerateSymmetricKey(),
                SessionStartTime = DateTime.UtcNow,
                SessionLifeTime = TimeSpan.FromMinutes(5),
                RemainingUses = 1,
            };
            Guid handle = SessionManager.Instance.SetSessionState(state);
            Assert.True(SessionManager.Instance.SessionStateIsValid(handle));
            // With RemainingUses at 1, a single decrement leaves the session invalid.
            SessionManager.Instance.DecrementNumUses(handle);
            Assert.False(SessionManager.Instance.SessionStateIsValid(handle));

            // The same object is stored again under a new handle, with uses set to -1 and a start
            // six minutes back. Against the five-minute lifetime, that is one minute past its end.
            state.RemainingUses = -1;
            state.SessionStartTime = DateTime.UtcNow.AddMinutes(-6);
            Guid expired = SessionManager.Instance.SetSessionState(state);
            // The expiry check must report the session as expired, and the session must be invalid
            // afterwards.
            Assert.True(SessionManager.Instance.TimeStampCallerAndCheckIfTimeExpired(expired));
            Assert.False(SessionManager.Instance.SessionStateIsValid(expired));
        }
    }
}
