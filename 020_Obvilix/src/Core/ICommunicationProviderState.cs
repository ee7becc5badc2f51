/*
 * Exposes an X.509 certificate and an ICoreBase core to communication code.
 */
using System.Security.Cryptography.X509Certificates;

using Obvilix.Console.SDK;

namespace Obvilix.Core
{
    public interface ICommunicationProviderState
    {
        X509Certificate2 Certificate { get; }
        ICoreBase Core { get; }
    }
}
