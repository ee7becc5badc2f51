using System;
using System.Linq;

namespace Obvilix.Console.SDK
{
    public static class SystemArrayExtensions
    {
        /// <summary>
        /// Obtains the value from an object[] at a particular index.
        /// </summary>
        /// <typeparam name="T">The expected return type</typeparam>
        /// <param name="parameters">The object[] ActionProcessors use to send specific parameters to DAs.</param>
        /// <param name="index">The index to retrieve.</param>
        /// <returns>The value of type T at the supplied index.</returns>
        public static T GetValueAt<T>(this Array parameters, int index)
        {
            // Parameters are stored in groups of three with the value last, so index 1 reads array
            // slot 5.
            Object returnObj = parameters.GetValue(index * 3 + 2);

            if (returnObj == null)
            {
                // A null value throws ArgumentNullException even though it is an entry, not an
                // argument, that is missing; a wrong type throws InvalidCastException at the cast.
                throw new ArgumentNullException(
                    String.Format("Parameters '{0}' do not contain parameter of type {1} at index {2}",
                    parameters.ToString(),
                    typeof (T),
                    index));
            }

            return (T)returnObj;
        }
    }
}
