using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Collections.ObjectModel;
using Obvilix.CoreWorkstation.MessageInfo;

namespace Obvilix.CoreWorkstation
{
    /// <summary>
    /// The OperationData class allows properly encapsulating data about an operation.  It allows
    /// sending arbitrary key-value pairs, can chain OperationData to define sub-operations data
    /// or more specifically as a response message from Async operations.  It guarantees that any
    /// exception that reaches the user will be serializable, which is very useful when the target  
    /// of an async operation is running on a remote client because it allows the WCF stack to 
    /// properly serialize and marshal responses across the network.  It does not provide the 
    /// actual stack trace from the throw site, but will provide an approximate stack trace at the 
    /// ExceptionDetails property.
    /// </summary>
    [DataContract(Namespace = "http://www.obvilix.com")]
    public sealed class OperationData
    {
        const string FaultDataName = "_fault";

        [DataMember]
        Dictionary<string, string> m_data;

        /// <summary>
        /// Normal OperationData can allow for chaining.
        /// </summary>
        [DataMember]
        OperationData m_InnerData;

        /// <summary>
        /// If an exception is encountered inside the target of an operation, an OperationData 
        /// will be generated in a fault state.  In this case, an OperationData structure is not
        /// required.  That data is represented by the m_FaultDetails member.
        /// </summary>
        [DataMember]
        ExceptionDetail m_FaultDetails;

        /// <summary>
        /// Provides deep information about an unhandled exception in the target of an
        /// operation.  This is only valid if IsFault is true, otherwise it is an
        /// InvalidOperationException.
        /// </summary>
        public ExceptionDetail FaultDetails
        {
            get
            {
                if (IsFault)
                {
                    return m_FaultDetails;
                }

                throw new InvalidOperationException("OperationData is not a fault.  Please use IsFault before using this property");
            }
        }

        /// <summary>
        /// The name of this particular data record.  Useful to allow many different 
        /// records to be sent as a chain via the Inner property to providing a more
        /// describable mechanism than a 'path'.
        /// </summary>
        [DataMember]
        public string Name { get; private set; }


        /// <summary>
        /// For normal OperationData, returns Inner Data information.  For fault data, the inner
        /// data is equivalent to the inner-exception.
        /// </summary>
        public OperationData InnerData
        {
            get
            {
                if (HasInnerData)
                {
                    // result contains fault exception data
                    if (IsFault)
                    {
                        return new OperationData(FaultDetails.InnerException);
                    }
                    // normal Inner data
                    return m_InnerData;
                }
                throw new InvalidOperationException("No inner data found.  You must call HasInnerData before using this property");
            }
        }

        /// <summary>
        /// Indicates wether this OperationData contains a sub-chain of other OperationData
        /// items.  Nesting is supported.
        /// </summary>
        public bool HasInnerData
        {
            get
            {
                return (IsFault && (FaultDetails.InnerException != null)) || (m_InnerData != null);
            }
        }

        /// <summary>
        /// Exceptions must deliver additional information about the STACK trace.  This information will allow a
        /// FaultDetails.StackTrace but can't be used to get the actual exception type or any of the typical exception
        /// information (like Message, Innerexception, etc).
        /// </summary>
        /// <para>
        /// Any unhandled exception in a Async WCF method reaching the caller will be a OperationData
        /// object in a Fault state.  In the Fault State, FaultDetails is the only valid data that can be read
        /// to get the STACK trace information about the fault.
        /// </para>
        public bool IsFault
        {
            get
            {
                return ((Name == FaultDataName) && (m_FaultDetails != null));
            }
        }


        public OperationData()
        {
            m_data = new Dictionary<string, string>();
            this.Name = String.Empty;
        }
        public OperationData(string name)
            : this()
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }
            if (name == String.Empty)
            {
                throw new ArgumentException("OperationData name cannot be empty");
            }
            this.Name = name;
        }
        public OperationData(string name, OperationData innerData)
            : this(name)
        {
            if (innerData == null)
            {
                throw new ArgumentNullException("innerData");
            }
            m_InnerData = innerData;
        }
        private OperationData(ExceptionDetail exceptionDetail)
            : this(FaultDataName)
        {
            m_FaultDetails = exceptionDetail;
        }

        /// <summary>
        /// Creates an OperationData structure from an exception.
        /// </summary>
        /// <param name="ex">The exception to convert to an OperationData</param>
        public OperationData(Exception ex)
            : this(new ExceptionDetail(ex))
        {
        }

        /// <summary>
        /// Indexes the underlying dictionary member of this OperationData for the specified key.
        /// It sets the specified key to the value.  This provides an safe equivalent to using an instance
        /// of System.Collections.Generic.Dictionary. If the specified key exists in the OperationData, 
        /// its value will be overwritten.  Otherwise, a new key-value pair will be created.
        /// </summary>
        /// <param name="index">Search key</param>
        /// <returns>Value from the dictionary</returns>
        /// <exception cref="InvalidOperationException">
        /// A fault operation data has no defined keys, the result is an InvalidOperationException
        /// </exception>
        public string this[string index]
        {

            get
            {
                if (IsFault)
                {
                    throw new InvalidOperationException("Cannot access data for a fault.  Check FaultDetails for more information");
                }
                return m_data[index];
            }
            set
            {
                if (IsFault)
                {
                    throw new InvalidOperationException("Cannot access data for a fault.  Check FaultDetails for more information");
                }
                m_data[index] = value;
            }
        }

        /// <summary>
        /// Returns a ReadOnlyCollection holding a copy of the key-value pairs of the OperationData.
        /// </summary>
        public ReadOnlyCollection<KeyValuePair<string, string>> ReadData()
        {
            if (IsFault)
            {
                throw new InvalidOperationException("Cannot access data for a fault.  Please use IsFault and check FaultDetails instead.");
            }
            return new ReadOnlyCollection<KeyValuePair<string, string>>(m_data.ToList());
        }

        /// <summary>
        /// This method provides a safe mechanism to query OperationData for the existence of a key
        /// as defined by the index parameter.  It returns true if the key exists, false otherwise.
        /// </summary>
        /// <param name="index">The key to query</param>
        /// <returns>bool class object indicating whether the key exists in the OperationData</returns>
        public bool HasData(string index)
        {
            if (IsFault)
            {
                throw new InvalidOperationException("Cannot access data for a fault.  Please use IsFault and check FaultDetails instead.");
            }

            return (m_data.ContainsKey(index));
        }

        /// <summary>
        /// Converts an OperationData to a formatted string of its name and its key-value pairs.
        /// </summary>
        /// <returns>String representation</returns>
        public override string ToString()
        {
            if (IsFault)
            {
                return String.Format("{0}[{1}]", Name, FaultDetails);
            }

            IEnumerable<string> pairs = m_data.Select(pair => (pair.Key + "=" + pair.Value));
            string data = String.Join(",", pairs.ToArray());

            return String.Format("{0}[{1}]", Name, data);
        }
    }
} // Obvilix.CoreWorkstation
