/*
 * Runs service calls over an unsecured channel. Each call refreshes the session's communication
 * settings, builds a new unsecure factory from them and passes the channel to the action, ignoring
 * the address. No retry or renegotiation is done.
 */
using Obvilix.CoreCommon;
using Obvilix.CoreCommon.WindowsServices;
using System;

namespace Obvilix.CoreServer.Communication
{
    internal class UnsecureWorkstationChannel : WorkstationCommunicationChannel
    {
        public UnsecureWorkstationChannel(WorkstationSession session) : base(session)
        {
        }

        public override void Using<TService>(Action<TService> action)
        {
            Session.RetrieveCommunicationSettings();
            var factory = new UnsecureCommunicationFactory(Session.UnsecureSettings);

            Session.UseChannel<TService>(factory, (address, channel) =>
            {
                action(channel);
            });
        }
    }

}
