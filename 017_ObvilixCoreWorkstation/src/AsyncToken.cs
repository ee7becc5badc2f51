using System;
using System.Runtime.Serialization;
using System.Linq;
using Obvilix.Console.Common;

namespace Obvilix.CoreWorkstation
{
    /// <summary>
    /// This class represents a unique token to identify a particular request's response so that the
    /// async response can be deserialized correctly.  This is most useful when running multiple assynchronous
    /// requests with similar data.
    /// </summary>
    [DataContract(Namespace = "http://www.obvilix.com")]
    public sealed class AsyncToken : UniqueId
    {
        const string OperationDataElementName = "_token";

        /// <summary>
        /// The name of the token.
        /// </summary>
        [DataMember]
        public string Name { get; private set; }

        /// <summary>
        /// The unique identifier of the token.
        /// </summary>
        public Guid UniqueId
        {
            get { return Id; }
        }

        AsyncToken()
        {
        }

        AsyncToken(Guid id) : base(id)
        {
        }

        public static AsyncToken Parse(string tokenString)
        {
            if (tokenString == null)
            {
                throw new ArgumentNullException("tokenString");
            }

            if (!tokenString.Contains('/'))
            {
                throw new ArgumentException(string.Format("Invalid AsyncToken string {0}", tokenString));
            }

            string[] parts = tokenString.Split('/');

            return new AsyncToken(new Guid(parts[0])) { Name = parts[1] };
        }
        public static AsyncToken Create(string tokenName)
        {
            if (tokenName == null)
            {
                throw new ArgumentNullException("tokenName");
            }
            if (tokenName == string.Empty)
            {
                throw new ArgumentException("tokenName cannot be empty");
            }
            return new AsyncToken() { Name = tokenName };
        }
        public static AsyncToken Create(OperationData data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            if (!data.HasData(OperationDataElementName))
            {
                throw new ArgumentException("data does not contain token information.  Was it creatd with AsyncToken.AppendToken()?");
            }
            return Parse(data[OperationDataElementName]);
        }

        /// <summary>
        /// Appends the AsyncToken to the specified OperationData.  This is useful for service calls that have
        /// optional OperationData that can be sent to a WS using the reporting interface.
        /// </summary>
        /// <param name="data">An OperationData object that will be appended (appending over existing tokens).</param>
        public void AppendToken(OperationData data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            data[OperationDataElementName] = ToString();
        }
        public override string ToString()
        {
            return base.ToString() + "/" + Name;
        }
    }

} // Obvilix.CoreWorkstation
