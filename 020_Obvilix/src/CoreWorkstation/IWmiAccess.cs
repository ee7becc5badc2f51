/*
 * WCF contract that calls a static method by class and method name with string inputs, either
 * synchronously or asynchronously with an AsyncToken, and enables admin mode for a duration.
 */
using System;
using System.ServiceModel;

namespace Obvilix.CoreWorkstation
{
    [ServiceContract(Name = "WMI", Namespace = "http://www.obvilix.com")]
    public interface IWmiAccess : IObvilixWorkstationService
    {
        [OperationContract()]
        int InvokeStaticMethod(string className, string methodName, string[] input, out string[] output);

        [OperationContract()]
        void AsyncInvokeStaticMethod(AsyncToken token, string className, string methodName, string[] input);

        [OperationContract()]
        bool EnableAdminMode(TimeSpan duration);
    }
}
