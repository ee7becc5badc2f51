namespace Obvilix.Console.SDK
{
    /// <summary>
    /// 
    /// Defines an email recipient.
    /// </summary>
    public abstract class EmailRecipient
    {
        /// <summary>
        /// Gets or sets the email receipient type.
        /// </summary>
        public ERecipientType ERecipientClass { get; set; }

        /// <summary>
        /// 
        /// Gets or sets the email recipient user friendly name.
        /// </summary>
        public string RecipientName { get; set; }

        /// <summary>
        /// 
        /// Gets or sets the email receipient address.
        /// </summary>
        public string RecipientAddress { get; set; }

        /// <summary>
        /// 
        /// Defines the status of the email message on the recipient.
        /// </summary>
        public EEmailMessageStatus EMailFlags { get; set; }

        /// <summary>
        /// Concrete recipient types derive from this class.
        /// </summary>
        protected EmailRecipient ()
        {
        }
    }
}
