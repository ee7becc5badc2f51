/*
 * Concrete attachment type handed out by EmailManager; it adds nothing to its base.
 */
using Obvilix.Console.SDK;
using Obvilix.Core.Common;

namespace Obvilix.Core.Common
{
    public class EmailAttachmentImpl : EmailAttachment
    {
    }
}
