using System;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// Represents a file to attach to the email message.
    /// </summary>
    public abstract class EmailAttachment
    {
        /// <summary>
        /// Gets or sets the fully qualified path to a file to insert into the message as an 
        /// attachment.
        /// </summary>
        public String FilePath { get; set; }

        /// <summary>
        /// Concrete attachment types derive from this class.
        /// </summary>
        protected EmailAttachment()
        {
        }
    }
}
