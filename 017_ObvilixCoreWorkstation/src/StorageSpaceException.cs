using System;

namespace Obvilix.CoreWorkstation
{
    /// <summary>
    /// This class represents a StorageSpace exception.  It encapsualtes an error code.
    /// </summary>
    [Serializable]
    public sealed class StorageSpaceException : Exception
    {
        /// <summary>
        /// The storage space error number associated with the exception 
        /// </summary>
        public EStorageSpaceResult ErrorNumber
        {
            get { return (EStorageSpaceResult)(this.HResult); }
        }
        /// <summary>
        /// Creates a new instance of StorageSpaceException with the associated error code and message
        /// </summary>
        /// <param name="message">Exception message</param>
        /// <param name="errorCode">The storage space error code</param>
        public StorageSpaceException(string message, EStorageSpaceResult errorCode)
            : base(message)
        {
            if (message == null)
            {
                throw new ArgumentNullException("message");
            }
            this.HResult = (int)errorCode;
        }
    }

} // Obvilix.CoreWorkstation
