namespace Obvilix.Core.Common
{
    /// <summary>
    /// How EmailManager sends a message: through the MAPI client program, the Outlook plug-in or
    /// the SMTP server it was configured with.
    /// </summary>
    public enum SendMethod
    {
        Mapi,
        OutlookPlugin,
        Smtp
    }
}
