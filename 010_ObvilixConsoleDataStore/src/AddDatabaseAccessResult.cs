/*
 * Lists the outcomes a database-access request can report: success, an unrecognized failure, or a
 * specific principal, password-policy, authentication-mode or role error.
 */
using Obvilix.Common.ServiceInfrastructure;

namespace Obvilix.Console.DataStore
{
    /// <summary>
    /// Result of the AddDatabaseAccess call.
    /// </summary>
    public enum AddDatabaseAccessResult
    {
        Ok,
        UnrecognizedError,
        ServerPrincipalExistsError,
        WindowsPrincipalNotFoundError,
        PasswordPolicyError,
        WindowsAuthOnlyError,
        UserExistsButCouldNotAddRoleError
    }
}
