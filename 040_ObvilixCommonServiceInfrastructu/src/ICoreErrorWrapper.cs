/*
 * Internal contract that turns an exception and its method name into a WCF fault.
 */
using System;
using System.ServiceModel;

namespace Obvilix.Common.ServiceInfrastructure
{
    interface ICoreErrorWrapper
    {
        FaultException<ExceptionDetail> GetFaultException<T>(T ex, String methodName)
            where T : Exception;
    }
}
