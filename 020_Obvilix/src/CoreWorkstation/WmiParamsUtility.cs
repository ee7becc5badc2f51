/*
 * Carries WMI parameters as name and value pairs, and the result of a method call as its output
 * parameters together with an integer HResult.
 */
using System;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace Obvilix.CoreWorkstation
{
    [DataContract(Namespace = "")]
    public class WmiParam
    {
        [DataMember()]
        public String ParamName { get; set; }

        /// <summary>
        /// Declared as Object, so the serializer writes the runtime type of the value, and the
        /// receiving side must be able to resolve that type.
        /// </summary>
        [DataMember()]
        public Object ParamValue { get; set; }
    }

    [DataContract(Namespace = "")]
    public class WmiMethodInvokeResult
    {
        [DataMember()]
        public WmiParam[] outParams { get; set; }

        [DataMember()]
        public int HResult { get; set; }
    }
}
