/*
 * Runs service calls over the session's secure channel and recovers from a broken security
 * session. If a call throws a communication or cryptographic error, the router is asked over a
 * separate negotiate connection whether the session id is still valid. When it is, the error is
 * rethrown; otherwise the session is renegotiated for that address and the action is retried once
 * on the same factory.
 */
using Obvilix.CoreCommon;
using Obvilix.CoreCommon.WindowsServices;
using System;
using System.ServiceModel;
using System.Security.Cryptography;

namespace Obvilix.CoreServer.Communication
{
    internal class SecureWorkstationChannel : WorkstationCommunicationChannel
    {
        public SecureWorkstationChannel(WorkstationSession session) : base(session)
        {
        }

        public override void Using<TService>(Action<TService> action)
        {
            Session.UseSecureChannel<TService>((factory, address, channel) =>
            {
                try
                {
                    action(channel);
                }
                catch (CommunicationException)
                {
                    // A session the router still accepts means the failure is unrelated to
                    // security, so the exception propagates unchanged.
                    if (IsSessionValid(address)) throw;

                    ReNegotiateSession(factory, address, action);
                }
                catch (CryptographicException)
                {
                    if (IsSessionValid(address)) throw;

                    ReNegotiateSession(factory, address, action);
                }
            });
        }

        public void UsingWithAddress<TService>(Action<TService, string> action)
        {
            Session.UseSecureChannel<TService>((factory, address, channel) =>
            {
                try
                {
                    action(channel, address);
                }
                catch (CommunicationException)
                {
                    if (IsSessionValid(address)) throw;

                    // The retry path takes a one-argument action, so the address is captured here
                    // to reach the original action.
                    ReNegotiateSession(factory, address, (TService c) => action(c, address));
                }
                catch (CryptographicException)
                {
                    if (IsSessionValid(address)) throw;

                    ReNegotiateSession(factory, address, (TService c) => action(c, address));
                }
            });
        }

        private bool IsSessionValid(string address)
        {
            var valid = true;

            // Use a new connection bypassing new security session
            var factory = new NegotiateCommunicationFactory(Session.SecureSettings);

            Session.UseChannel<IRouterSecurityContract>(factory, address,
                router =>
                {
                    try
                    {
                        valid = router.IsValid(Session.SecureSessionId);
                    }
                    catch (CommunicationException)
                    {
                        // Assume valid, not a validation error
                        valid = true;
                    }
                    catch (TimeoutException)
                    {
                        // Assume valid, not a validation error
                        valid = true;
                    }
                });
            // Only an explicit false from the router makes the caller renegotiate. Transport
            // failures and timeouts leave this true, so the original exception is rethrown
            // instead.
            return valid;
        }

        private void ReNegotiateSession<TService>(CommunicationFactory factory, string address, Action<TService> action)
        {
            // The retry runs inside the caller's catch block, so a second failure propagates
            // without another renegotiation.
            Session.NegotiateSession(address);

            // Retry
            Session.UseChannel(factory, address, action);
        }
    }

}
