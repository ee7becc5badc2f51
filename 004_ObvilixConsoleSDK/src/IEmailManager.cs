using System;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// The core server's e-mail sender (EmailManager); no caller uses a member through this interface.
    /// </summary>
    public interface IEmailManager
    {
    }
}
