using System;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// Represents a single email message.
    /// </summary>
    public abstract class EmailMessage
    {
        /// <summary>
        /// Gets the date the email was received.
        /// </summary>
        public abstract DateTime DateReceiver {get;}

        /// <summary>
        /// Gets or sets the subject line of the message.
        /// </summary>
        public String Subject { get; set; }

        /// <summary>
        /// Gets or sets the body of the email message.
        /// </summary>
        public String Body { get; set; }

        /// <summary>
        /// Gets or sets the list of email recipients for the message
        /// </summary>
        public EmailRecipient[] Recipients { get; set; }

        /// <summary>
        /// Gets or sets the list of attachments for the message.
        /// </summary>
        public EmailAttachment[] Attachments { get; set; }

        /// <summary>
        /// Concrete message types derive from this class and supply the received date.
        /// </summary>
        protected EmailMessage()
        {
        }
    }
}
