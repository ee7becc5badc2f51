using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Description;

namespace Obvilix.Common.ServiceInfrastructure {
   /// <summary>
   /// Builds faults that carry only the method name. The exception's details are not sent to the
   /// client.
   /// </summary>
   public class CoreErrorWrapper : ICoreErrorWrapper {
      /// <summary>
      /// Returns a wrapped exception.
      /// </summary>
      /// <typeparam name="T">Exception type that the wrapper can handle.</typeparam>
      /// <param name="ex">The exception instance.</param>
      /// <param name="methodName">Name of the method.</param>
      /// <returns>The wrapped exception.</returns>
      public virtual FaultException<ExceptionDetail> GetFaultException<T>(T ex, string methodName) where T : Exception {
         string exceptionName = methodName;
         // The method name serves as both the fault reason and the fault code, and the detail is
         // null.
         return new FaultException<ExceptionDetail>(null, exceptionName, new FaultCode(methodName));
      }
   }
}
